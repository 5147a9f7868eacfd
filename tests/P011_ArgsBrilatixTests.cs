/*
 * Round-trips delivery arguments through the ArgsBrilatix dialog. The arguments' XML is loaded
 * into the dialog, saved back and parsed again, and every field is expected to survive, the
 * mailing address included, alongside a file URL.
 */
using Jaldadex;
using NetworkLayer.Utilitaires;
using piu_Jaldadex;
using TemplateObjet;
using Xunit;

namespace RepDaemon.Tests
{
    [Collection("WinForms")]
    public class P011_ArgsBrilatixTests
    {
        [Fact]
        public void AFileDeliveryKeepsTheMailingAddressOfTheLoadedOptions()
        {
            var args = new CronArgsBrilatix { URL = new VNWURL { Protocol = "file", Path = "/srv/brilatix" }, EmailAddress = "achats@example.org", CheminFichier = "/srv/in", ListCode = "A1" };
            using (var dialog = new ArgsBrilatix())
            {
                dialog.LoadFromString(args.ToXml());
                // The saved text is parsed with the same serializer that ToXml writes for, so the
                // checks compare field by field.
                CronArgsBrilatix saved = SerializableXml<CronArgsBrilatix>.LoadFromXML(dialog.SaveToString());

                Assert.Equal("file", saved.URL.Protocol);
                Assert.Equal("/srv/brilatix", saved.URL.Path);
                Assert.Equal("achats@example.org", saved.EmailAddress);
                Assert.Equal("/srv/in", saved.CheminFichier);
                Assert.Equal("A1", saved.ListCode);
            }
        }
    }
}
