using System;
using System.Drawing;
using System.Windows.Forms;
using AvForm;
using Browse;
using LienSGBDM;
using LoadResources;
using MelnoBex;
using RepGestionBase.Replication;
using RepGestionSQL;
using TemplateObjet;

namespace BaseSetup
{
    /// <summary>
    /// Entry form of a season (table saison), opened by the seasons' list (ParamSaisons) on a row
    /// or for a new one: its label is required; saving sends the insert or update to the
    /// replicator, then closes the form.
    /// </summary>
    public class ParamSaisonsModif : VForm, IFormLier
    {
        readonly VLabel vLabelLibelle = new VLabel { Text = "Libellé", Location = new Point(8, 12), AutoSize = true };
        readonly VTextBox vTextBoxLibelle = new VTextBox { Name = "vTextBoxLibelle", Location = new Point(80, 8), Width = 220, MaxLength = 50 };
        readonly VButton vButtonOK = new VButton { Text = "OK", Location = new Point(144, 40) };
        readonly VButton vButtonCancel = new VButton { Text = "Annuler", Location = new Point(224, 40) };

        string _NoSaison = "";

        public ParamSaisonsModif()
        {
            Text = LoadPack.Translate("Saison");
            ClientSize = new Size(310, 72);
            vLabelLibelle.Text = LoadPack.Translate("Libellé");
            Controls.AddRange(new Control[] { vLabelLibelle, vTextBoxLibelle, vButtonOK, vButtonCancel });
            AcceptButton = vButtonOK;
            CancelButton = vButtonCancel;
            vButtonOK.Click += (s, e) => Enregistrer();
            vButtonCancel.Click += (s, e) => Close();
        }

        public void SetBrowseContext(object Data)
        {
        }

        /// <summary>
        /// Shows the season of the number (a new one when null).
        /// </summary>
        public void Ouvrir(Form Owner, object ChampDeReference)
        {
            _NoSaison = ChampDeReference == null ? "" : Convert.ToString(ChampDeReference);
            if (_NoSaison != "")
            {
                long no = Convert.ToInt64(_NoSaison);
                new SQLDirectReader(SGBDM.ListeConnexions, new SQLQuery(0, TypeQuery.EasyScalar, "SELECT libelle FROM saison WHERE no_saison = " + no))
                    .OnData((reader, result) => vTextBoxLibelle.Text = Convert.ToString(result.ScalarResult))
                    .Execute(new ProgressTraitment());
            }
            if (Owner != null)
                Owner.AddOwnedForm(this);
            Show();
        }

        /// <summary>
        /// Saves the season; refused while its label is empty.
        /// </summary>
        private bool Enregistrer()
        {
            string libelle = vTextBoxLibelle.Text.Trim();
            if (libelle == "")
            {
                new VCtrlHotSpot(vTextBoxLibelle, 150994945);
                return false;
            }
            Instruction instruction = _NoSaison == ""
                ? (Instruction)new InstructionInsert("saison", new Field("libelle", libelle))
                : new InstructionUpdate("saison", new Field("libelle", libelle), _NoSaison);
            SGBDM.Action(this, contexte => contexte.SendToReplicateur(instruction), traitement => Close());
            return true;
        }
    }
}
