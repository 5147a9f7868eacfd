using System;
using System.Linq;
using System.Windows.Forms;
using AvForm;
using LienSGBDM;
using MelnoBex;
using piu_Referencier2020.Importateur;
using piu_Referencier2020.Utilitaire;

namespace Referencier2020.Importateur
{
    /// <summary>
    /// Import manuel des modèles du fichier qui sont déjà dans la base (IModele.DicListeModele):
    /// the user ticks those that take the file's values; "Importer" writes them, then the window
    /// closes.
    /// </summary>
    public class ImportManuel : VForm
    {
        private readonly IModele _Modele;
        private readonly CheckedListBox vListe = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
        private readonly VButton vImporter = new VButton { Dock = DockStyle.Bottom, Text = "&Importer les modèles cochés" };

        public ImportManuel(IModele Modele, OptionImp OptionImp)
        {
            _Modele = Modele;
            Text = "Modèles déjà présents";
            foreach (string code in Modele.DicListeModele.Keys)
                vListe.Items.Add(code);
            vImporter.Click += vImporter_Click;
            Controls.Add(vListe);
            Controls.Add(vImporter);
        }

        private void vImporter_Click(object sender, EventArgs e)
        {
            var codes = vListe.CheckedItems.Cast<string>().ToList();
            SGBDM.Action(this, c => _Modele.ImporterManuel(c, codes), t => Close());
        }
    }
}
