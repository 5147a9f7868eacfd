/*
 * Drives the ArgsExportationEDI dialog through ICronConfControl. It loads CronArgsExportEDI XML
 * naming one of two stores, edits the second store's code in its grid cell, chooses a supplier and
 * reads back the saved arguments. A cleared sender then makes SaveToString return an empty string.
 * The store cache loader and the replicator link are shared state, so they are replaced for the
 * test and restored in finally.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Listes;
using norteRo.Classes.ExportationEDI;
using piu_Referencier.ExportationEDI;
using piu_Referencier.TacheCron;
using Referencier.Utilitaires;
using RepGestionBase.Utilitaire.TacheCron;
using TemplateObjet;
using TemplateObjet.SystemCaches;
using Xunit;

namespace RepDaemon.Tests
{
    [Collection("WinForms")]
    public class P038_ArgsExportationEDITests
    {
        private static T Find<T>(Control parent, string name) where T : Control
        {
            // Searches all descendants and casts the first match; a missing control throws and
            // fails the test.
            return (T)parent.Controls.Find(name, true)[0];
        }

        [Fact]
        public void TheEdiExportDialogEditsAStoreCodeInPlaceAndRefusesAnEmptySender()
        {
            var magasins = Parametre.CurrentUser.Params.SystemCache.Magasins;
            // Two stores are loaded but the args name only 16387, so 16388 appears with an empty
            // code.
            magasins.SetLoader(() => new[] { new Magasin { NoMagasin = 16387, Code = 7, Nom = "Lyon" }, new Magasin { NoMagasin = 16388, Code = 8, Nom = "Nice" } });
            LienSGBDM.LienReplicateur before = LienSGBDM.SGBDM.Replicateur;
            // An unlicensed link: a licence for one store or less, so every store is exported.
            LienSGBDM.SGBDM.Replicateur = new LienSGBDM.LienReplicateur { CurrentLicence = new IOLicence.IOLicence() };
            try
            {
                var args = new CronArgsExportEDI { IdentificationDeLEmetteur = "EM1", IdentificationDuDestinataire = "RC1", TypeExportEdit = TypeExportEdit.ModeCondition };
                args.Magasins.Add(new CronArgsExportEDI.DonneParMagasin { No_Magasin = "16387", Code = "L07", PQ = "P1" });
                using (var dialog = new ArgsExportationEDI())
                {
                    ICronConfControl conf = dialog;
                    conf.LoadFromString(args.ToXml());
                    var stores = Find<BMagasin>(dialog, "bMagasin1");
                    Assert.Equal(new[] { "L07", "" }, stores.Liste.Select(m => m.Magasin.Code));

                    // The second store's code is typed in its cell; the supplier is chosen.
                    stores.EditerCellule(1, 1);
                    stores.Controls.OfType<TextBox>().Single().Text = "N08";
                    stores.FermerSaisie(true);
                    Find<AvTextBox.AvRechFile>(dialog, "avFounisseur").Choix = "12";

                    CronArgsExportEDI saved = SerializableXml<CronArgsExportEDI>.LoadFromXML(conf.SaveToString());
                    Assert.Equal("12", saved.No_Fournisseur);
                    Assert.Equal(TypeExportEdit.ModeCondition, saved.TypeExportEdit);
                    // Store 16388 comes back with its typed code, no PQ and active, though the
                    // loaded args never listed it.
                    Assert.Equal(new[] { "16387:L07:P1:True", "16388:N08::True" }, saved.Magasins.Select(m => m.No_Magasin + ":" + m.Code + ":" + m.PQ + ":" + m.Actif));

                    Find<TextBox>(dialog, "vEmetteur").Text = "";
                    // An empty sender makes SaveToString return an empty string instead of XML.
                    Assert.Equal("", conf.SaveToString());
                }
            }
            finally
            {
                // The link is restored even when an assertion fails, since later tests read the
                // same global.
                LienSGBDM.SGBDM.Replicateur = before;
                magasins.SetLoader(null);
            }
        }
    }
}
