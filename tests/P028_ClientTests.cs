/*
 * Drives the daemon's customer endpoints over HTTP with a profile cookie and checks the rows they
 * leave in membre, familleclient, adresses, cachemembre, carte and mappage. Put posts a JSON
 * customer to Client.PutClient for store code 1 with key prefix web and returns the member number
 * the response carries. Every test makes its own customers with distinct mails and keys, because
 * all tests share the BusinessBase collection fixture and its base. Two tests also call
 * MetierClient directly on a context taken from that base, after changing family links with plain
 * SQL.
 */
using System.Linq;
using System.Net;
using torbeZo;
using Xunit;

namespace RepDaemon.Tests
{
    /// <summary>
    /// Customers of 028 torbeZo.MetierClient, reached through the business API of the
    /// running daemon: creation and update, external keys, merge, GDPR anonymisation, duplicates.
    /// </summary>
    [Collection("BusinessBase")]
    public class P028_ClientTests
    {
        private readonly BusinessBase _Base;

        public P028_ClientTests(BusinessBase b)
        {
            _Base = b;
        }

        private long Put(string cookie, string json)
        {
            // The assertion message carries the status and the body, so a failure shows what the
            // daemon answered.
            var (code, body) = _Base.Call("POST", "/core/api/Client.PutClient?CodeMagasin=1&prefixCle=web&output=json", cookie, json);
            Assert.True(code == HttpStatusCode.OK, code + " " + body);
            // The body is a quoted or bare number, so whitespace and quotes are trimmed first; a
            // body that is not a number makes long.Parse throw FormatException.
            return long.Parse(body.Trim().Trim('"'));
        }

        [Fact]
        public void PutClientUpdatesByMailThenMergesTheCustomersSharingTheKeysSent()
        {
            string cookie = _Base.ProfileCookie();
            long kept = Put(cookie, "{\"Nom\":\"Morel\",\"Prenom\":\"Luc\",\"Email\":\"luc@mode.test\",\"Cles\":[\"M-1\"]}");
            long merged = Put(cookie, "{\"Nom\":\"Morel\",\"Prenom\":\"Lucas\",\"Email\":\"lucas@mode.test\",\"Tel\":\"0698765432\",\"Cles\":[\"M-2\"]}");
            // Different mails and keys give two members; kept is the one the later merge keeps.
            Assert.NotEqual(kept, merged);

            // Without a known key, the customer is found by his mail and only the fields sent change.
            Assert.Equal(kept, Put(cookie, "{\"Email\":\"LUC@mode.test\",\"Ville\":\"Lyon\",\"Cles\":[\"M-9\"]}"));
            // The mail was sent in upper case and still matched kept, so the lookup ignores case.
            // The first name sent at creation survives the partial update, and both values come
            // back lower-cased as luc:lyon.
            Assert.Equal("luc:lyon", _Base.Scalar($"SELECT m.prenom || ':' || a.ville FROM membre m JOIN familleclient f USING (no_familleclient) JOIN adresses a ON (a.no_adresses = f.no_adresses) WHERE m.no_membre = {kept}"));

            // Sent with the keys of both, the second customer is merged into the first one found:
            // his keys, his card and his phone go to the kept one, a mapping row records it.
            Assert.Equal(kept, Put(cookie, "{\"Cles\":[\"M-1\",\"M-2\"]}"));
            // The merged member no longer exists as a row with quarantaine 0.
            Assert.Equal(0L, _Base.Scalar($"SELECT count(*) FROM membre WHERE no_membre = {merged} AND quarantaine = 0"));
            // M-1 and M-2 come from the two creations and M-9 from the mail-matched update;
            // DISTINCT collapses any repeated key rows.
            Assert.Equal("M-1,M-2,M-9", _Base.Scalar($"SELECT string_agg(DISTINCT cle, ',' ORDER BY cle) FROM cachemembre WHERE no_membre = {kept}"));
            Assert.Equal("0698765432", _Base.Scalar($"SELECT tel1 FROM membre WHERE no_membre = {kept}"));
            // The carte row now belongs to kept, as the card that moved from the merged member.
            Assert.Equal(1L, _Base.Scalar($"SELECT count(*) FROM carte WHERE no_membre = {kept}"));
            // The mapping row leads from the merged number in vno_interne to the kept number in
            // rno_interne.
            Assert.Equal(1L, _Base.Scalar($"SELECT count(*) FROM mappage WHERE nomtable = 'membre' AND vno_interne = {merged} AND rno_interne = {kept}"));
        }

        [Fact]
        public void MergingTwoMembersOfOneFamilyKeepsTheFamilysTotals()
        {
            string cookie = _Base.ProfileCookie();
            long kept = Put(cookie, "{\"Nom\":\"Garnier\",\"Prenom\":\"Paul\",\"Email\":\"paul@mode.test\",\"Cles\":[\"G-1\"]}");
            long merged = Put(cookie, "{\"Nom\":\"Garnier\",\"Prenom\":\"Anne\",\"Email\":\"anne@mode.test\",\"Cles\":[\"G-2\"]}");
            object famille = _Base.Scalar($"SELECT no_familleclient FROM membre WHERE no_membre = {kept}");
            // Both members are put into kept's family, and the family total is set to 10, a value
            // the merge below must leave as it is.
            _Base.Scalar($"UPDATE membre SET no_familleclient = {famille} WHERE no_membre = {merged}; UPDATE familleclient SET t_totalavoir = 10 WHERE no_familleclient = {famille}");

            // Both keys are sent together, so the second member is merged into kept inside the
            // same family.
            Assert.Equal(kept, Put(cookie, "{\"Cles\":[\"G-1\",\"G-2\"]}"));
            Assert.Equal(10m, _Base.Scalar($"SELECT t_totalavoir FROM familleclient WHERE no_familleclient = {famille}"));
        }

        [Fact]
        public void AnExternalKeyLoadsItsOwnMemberOfTheFamily()
        {
            string cookie = _Base.ProfileCookie();
            long chef = Put(cookie, "{\"Nom\":\"Fabre\",\"Prenom\":\"Louis\",\"Email\":\"louis@mode.test\",\"Cles\":[\"F-1\"]}");
            long enfant = Put(cookie, "{\"Nom\":\"Fabre\",\"Prenom\":\"Emma\",\"Email\":\"emma@mode.test\",\"Cles\":[\"F-2\"]}");
            // The second member is moved into the first one's family, so both keys now lead to one
            // familleclient.
            _Base.Scalar($"UPDATE membre SET no_familleclient = (SELECT no_familleclient FROM membre WHERE no_membre = {chef}) WHERE no_membre = {enfant}");
            using (var ctx = _Base.Context())
            {
                // Each key gives its own member even though the family is shared: F-1 gives chef
                // and F-2 gives enfant.
                Assert.Equal(chef, MetierClient.LoadCleExterne(ctx, "web", "F-1").GetMembreNoMembre());
                Assert.Equal(enfant, MetierClient.LoadCleExterne(ctx, "web", "F-2").GetMembreNoMembre());
            }
        }

        [Fact]
        public void DeleteCustomersAnonymisesTheCustomer()
        {
            string cookie = _Base.ProfileCookie();
            long no = Put(cookie, "{\"Nom\":\"Petit\",\"Prenom\":\"Jeanne\",\"Email\":\"jeanne@mode.test\",\"Tel\":\"0611223344\"}");
            // Customers are named by mail in a JSON array; the daemon reports the outcome inside
            // the body, so the status and err 0 are both checked.
            var (code, body) = _Base.Call("POST", "/core/api/LorroTec.DeleteCustomers?output=json", cookie, "[{\"mail\":\"jeanne@mode.test\"}]");
            Assert.True(code == HttpStatusCode.OK && body.Contains("\"err\": 0"), code + " " + body);
            // In PostgreSQL, || with NULL gives NULL, so this expected string proves that name,
            // first name, mail and phone are empty strings, not NULL, and that quarantaine is 1.
            Assert.Equal("||||1", _Base.Scalar($"SELECT nom || '|' || prenom || '|' || mail || '|' || tel1 || '|' || quarantaine FROM membre WHERE no_membre = {no}"));
        }

        [Fact]
        public void RetourClientEnDoublonPairsTwoLookalikeCustomers()
        {
            string cookie = _Base.ProfileCookie();
            // The two customers differ only in the spelling of the name and the accents of the
            // first name, and they share street, postcode and town.
            long a = Put(cookie, "{\"Nom\":\"Lefebvre\",\"Prenom\":\"Hélène\",\"Email\":\"helene@mode.test\",\"Adresse1\":\"3 rue des lilas\",\"CodePostal\":\"69003\",\"Ville\":\"Lyon\"}");
            long b = Put(cookie, "{\"Nom\":\"Lefevre\",\"Prenom\":\"Helene\",\"Email\":\"helene.l@mode.test\",\"Adresse1\":\"3 rue des lilas\",\"CodePostal\":\"69003\",\"Ville\":\"Lyon\"}");
            using (var ctx = _Base.Context())
            {
                // Both criteria flags are combined bitwise into one search.
                var doubles = MetierClient.RetourClientEnDoublon(ctx, MetierClient.RechercheCorrespondance.NomPrenom | MetierClient.RechercheCorrespondance.CodePostalVille);
                // Either member may be reported as the main one, so the check accepts the pair in
                // both directions through MembreFusion.
                Assert.Contains(doubles, d => (d.No_Membre == a && d.MembreFusion.Any(i => i.No_Membre == b)) || (d.No_Membre == b && d.MembreFusion.Any(i => i.No_Membre == a)));
            }
        }
    }
}
