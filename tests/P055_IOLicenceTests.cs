/*
 * Checks edge cases of Rights. With no rights, an empty request or one holding only the default
 * CSTRights value still matches, while Admin or SuperUser do not; Rights(true) holds every right
 * asked for.
 */
using IOLicence;
using Xunit;

namespace RepDaemon.Tests
{
    public class P055_IOLicenceTests
    {
        [Fact]
        public void RightsWithoutAnyRightStillHoldRightOkAndAnEmptyRequest()
        {
            var none = new Rights(false);
            Assert.True(none.ContainsAtLeastOne());
            Assert.True(none.ContainsAtLeastOne(new CSTRights[1]));
            Assert.False(none.ContainsAtLeastOne(CSTRights.Admin, CSTRights.SuperUser));
            Assert.True(new Rights(true).ContainsAll(CSTRights.Admin, CSTRights.Pujou_AfficherPA));
        }
    }
}
