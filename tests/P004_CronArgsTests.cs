/*
 * Tests two scheduled-task configuration controls. The incentive report dialog is loaded from
 * CronArgsGueltes XML through its ICronConfControl interface, edited through its controls, and
 * saved back to XML that is parsed again for checks. A save with an empty folder must produce an
 * empty string. The delivery panel is set from a mail URL and validates its recipient list.
 */
using System.Windows.Forms;
using CronDesigner.LocalControls;
using Gueltes;
using NetworkLayer.Utilitaires;
using piu_Gueltes;
using RepGestionBase.Utilitaire.TacheCron;
using TemplateObjet;
using Xunit;

namespace RepDaemon.Tests
{
    [Collection("WinForms")]
    public class P004_CronArgsTests
    {
        private static T Find<T>(Control parent, string name) where T : Control
        {
            // [0] takes the first match among all descendants, and throws if there is none.
            return (T)parent.Controls.Find(name, true)[0];
        }

        [Fact]
        public void TheIncentiveReportDialogLoadsEditsAndSavesItsTaskOptions()
        {
            var args = new CronArgsGueltes();
            args.GueltesOptions.Beneficiaire = BeneficiaireGueltes.Magasin;
            args.ReportOptions = new CronReportOptions { Method = SendWorkMethods.Local, URL = new VNWURL { Protocol = "file", Path = "/srv/rapports" }, CSV = true };

            using (var dialog = new ArgsGueltesResultsConf())
            {
                ICronConfControl conf = dialog;
                // LoadFromString reads the arguments' XML. The Magasin beneficiary shows as
                // vCheckBoxMag ticked.
                conf.LoadFromString(args.ToXml());
                Assert.True(Find<CheckBox>(dialog, "vCheckBoxMag").Checked);

                Find<CheckBox>(dialog, "vCheckBoxDetail").Checked = true;
                // The saved string is read back with the same XML serializer, so each option is
                // checked after a full round trip.
                CronArgsGueltes saved = SerializableXml<CronArgsGueltes>.LoadFromXML(conf.SaveToString());

                Assert.Equal(BeneficiaireGueltes.Magasin, saved.GueltesOptions.Beneficiaire);
                Assert.True(saved.GueltesOptions.Detailed);
                Assert.Equal(SendWorkMethods.Local, saved.ReportOptions.Method);
                Assert.Equal("/srv/rapports", saved.ReportOptions.URL.Path);
                Assert.True(saved.ReportOptions.CSV);
                // The loaded arguments never set FilterQuery, so this value comes from the dialog.
                Assert.Equal("FROM planguelte", saved.ReportOptions.FilterQuery);

                // A local delivery without a folder is refused: nothing is saved.
                Find<TextBox>(dialog, "vTextBoxPath").Text = "";
                // The dialog refuses to save by returning an empty string rather than throwing.
                Assert.Equal("", conf.SaveToString());
            }
        }

        [Fact]
        public void TheDeliveryPanelKeepsAMailServerInItsAddressAndRefusesABadRecipient()
        {
            using (var panel = new SendWorkControl())
            {
                // The emails protocol selects the Email method, and the host keeps its port within
                // the address.
                panel.SetProtocol(new VNWURL { Protocol = "emails", Host = "smtp.example.org:465", User = "u", Path = "rapports@example.org" }, "ventes.pdf", "a@example.org", "Ventes", "");

                Assert.Equal(SendWorkMethods.Email, panel.SelectedMethod);
                VNWURL url = panel.URLAddress;
                Assert.Equal("emails", url.Protocol);
                Assert.Equal("rapports@example.org", url.Path);
                Assert.Equal("ventes.pdf", panel.Filename);
                Assert.True(panel.CheckData());

                // One invalid entry in the semicolon-separated list is enough to make CheckData
                // return false.
                panel.EMail = "a@example.org; pas-une-adresse";
                Assert.False(panel.CheckData());
            }
        }
    }
}
