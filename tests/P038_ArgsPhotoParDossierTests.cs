/*
 * Round-trips CronArgsPhotoParDossier through the ArgsPhotoParDossier dialog, checking that the
 * media kind and name pattern survive LoadFromString and SaveToString. With vTextBox1 cleared,
 * SaveToString returns an empty string instead of XML.
 */
using System.Windows.Forms;
using norroZo.Utilitaire;
using piu_Referencier.TacheCron;
using Referencier.Utilitaires;
using TemplateObjet;
using Xunit;

namespace RepDaemon.Tests
{
    [Collection("WinForms")]
    public class P038_ArgsPhotoParDossierTests
    {
        [Fact]
        public void ThePhotoImportDialogKeepsItsMediaKindAndRefusesAnEmptyNamePattern()
        {
            var args = new CronArgsPhotoParDossier { NameFiles = "*.jpg", FormeNom = "<Modele>*.jpg", TypeMedia = TypeMedia.WEB };
            using (var dialog = new ArgsPhotoParDossier())
            {
                dialog.LoadFromString(args.ToXml());
                CronArgsPhotoParDossier saved = SerializableXml<CronArgsPhotoParDossier>.LoadFromXML(dialog.SaveToString());
                Assert.Equal(TypeMedia.WEB, saved.TypeMedia);
                Assert.Equal("<Modele>*.jpg", saved.FormeNom);

                ((TextBox)dialog.Controls.Find("vTextBox1", true)[0]).Text = "";
                Assert.Equal("", dialog.SaveToString());
            }
        }
    }
}
