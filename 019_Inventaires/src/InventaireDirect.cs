using System;
using System.Drawing;
using System.Windows.Forms;
using AvForm;
using Filters;
using LienSGBDM;
using LoadResources;
using MelnoBex;
using Parametre;
using PlugIns;
using RepGestionBase.Replication;

namespace Inventaires
{
    /// <summary>
    /// Inventory over a model selection: the plug-in's selection action launches it with
    /// { TypeDonnees, filter control, control }. It makes a new inventory (invent) of the current
    /// user's store, dated today, under the label entered, over the models' criteria (invcritmod)
    /// the filter selects, read as the model picker reads them. The label is required.
    /// </summary>
    public class InventaireDirect : VForm, IPluggable
    {
        public event EventHandler EvPlugIn;

        readonly VLabel vLabelLibelle = new VLabel { Location = new Point(8, 12), AutoSize = true };
        readonly VTextBox vTextBoxLibelle = new VTextBox { Name = "vTextBoxLibelle", Location = new Point(80, 8), Width = 220, MaxLength = 50 };
        readonly VButton vButtonOK = new VButton { Text = "OK", Location = new Point(144, 40) };
        readonly VButton vButtonCancel = new VButton { Location = new Point(224, 40) };

        FilterComponent _Filtre;

        public InventaireDirect()
        {
            Text = LoadPack.Translate("Inventaires");
            ClientSize = new Size(310, 72);
            vLabelLibelle.Text = LoadPack.Translate("Libellé");
            vButtonCancel.Text = LoadPack.Translate("Annuler");
            Controls.AddRange(new Control[] { vLabelLibelle, vTextBoxLibelle, vButtonOK, vButtonCancel });
            AcceptButton = vButtonOK;
            CancelButton = vButtonCancel;
            vButtonOK.Click += (s, e) => Enregistrer();
            vButtonCancel.Click += (s, e) => Close();
        }

        public void RunPlug(PluginEntry Options, object Param)
        {
            object[] args = Param as object[];
            if (args != null && args.Length > 1)
                _Filtre = args[1] as FilterComponent;
            Show();
            if (EvPlugIn != null) EvPlugIn(this, EventArgs.Empty);
        }

        /// <summary>
        /// Saves the inventory, in the currency of its store, and its criteria, then closes the
        /// window; refused while its label is empty.
        /// </summary>
        private void Enregistrer()
        {
            string libelle = vTextBoxLibelle.Text.Trim();
            if (libelle == "")
            {
                new VCtrlHotSpot(vTextBoxLibelle, 150994945);
                return;
            }
            string noMagasin = CurrentUser.Params.No_Magasin;
            string condition = "";
            if (_Filtre != null)
            {
                _Filtre.FilterQuery(PluginSelectModele.SQL);
                condition = _Filtre.SQLFilter;
            }
            SGBDM.Action(this, contexte =>
            {
                Instruction instruction = new InstructionInsert("invent",
                    new Field("no_magasin", noMagasin),
                    new Field("date_inv", DateTime.Today),
                    new Field("libelle", libelle),
                    new Field("no_monnaies", contexte.SqlGet<string>("SELECT no_monnaies FROM magasin WHERE no_magasin = {0}", noMagasin)),
                    new Field("no_entmvt"));
                // As the picker reads its models: the filter, else the non-quarantined ones.
                foreach (string noCritMod in contexte.SqlList<string>("SELECT c.no_critmod " + PluginSelectModele.SQL + " WHERE " + (condition != "" ? condition : "c.quarantaine = 0 AND m.quarantaine = 0")))
                    instruction.Instructions.Add(new InstructionInsert("invcritmod", new Field("no_invent", ""), new Field("no_critmod", noCritMod)));
                contexte.SendToReplicateur(instruction);
            }, traitement => Close());
        }
    }
}
