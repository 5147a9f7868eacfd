/*
 * A plug-in window collects a plan label, start and end dates and a list of tiers, then saves them
 * as one planguelte insert that carries a palierguelte insert for each tier. RunPlug takes the
 * selection kind and filter from its launch argument, shows the window and raises EvPlugIn. The
 * tiers live only in the list view until OK. Enregistrer runs the duplicate-label check and the
 * send inside one SGBDM.Action, and a second callback then closes the window or reports the
 * duplicate.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using AvForm;
using AvForm.HotSpot;
using Filters;
using LienSGBDM;
using LoadResources;
using MelnoBex;
using PlugIns;
using RepGestionBase.Replication;

namespace Gueltes
{
    /// <summary>
    /// Defines an incentive plan over a selection of models or customers: the selection actions of
    /// the plug-in launch it with { TypeDonnees, filter control, control }. The plan (planguelte)
    /// takes its label, its period and the XML filter of the selection; its tiers (palierguelte)
    /// a value and a gain. The label is required and two plans cannot share one.
    /// </summary>
    public class DefinePlan : VForm, IPluggable
    {
        /// <summary>
        /// Raised at the end of RunPlug, after Show, so subscribers receive a window that is
        /// already visible.
        /// </summary>
        public event EventHandler EvPlugIn;

        /// <summary>
        /// The kind of selection it was launched on (models or customers).
        /// </summary>
        public PluginSelectList.TypeParam TypeDonnees;

        /// <summary>
        /// The controls are created with fixed positions here; the constructor only sets their
        /// translated texts and adds them to the form.
        /// </summary>
        readonly VLabel vLabelLibelle = new VLabel { Location = new Point(8, 12), AutoSize = true };
        readonly VTextBox vTextBoxLibelle = new VTextBox { Name = "vTextBoxLibelle", Location = new Point(90, 8), Width = 220, MaxLength = 50 };
        readonly VLabel vLabelDebut = new VLabel { Location = new Point(8, 42), AutoSize = true };
        readonly AvDate avDateDebut = new AvDate { Name = "avDateDebut", Location = new Point(90, 38) };
        readonly VLabel vLabelFin = new VLabel { Location = new Point(200, 42), AutoSize = true };
        readonly AvDate avDateFin = new AvDate { Name = "avDateFin", Location = new Point(240, 38) };
        readonly VListView vListViewPaliers = new VListView { Name = "vListViewPaliers", Location = new Point(8, 72), Size = new Size(332, 120), View = View.Details, FullRowSelect = true };
        /// <summary>
        /// The maximum of int.MaxValue keeps every value within range of the (int) cast in
        /// Enregistrer.
        /// </summary>
        readonly VNumericUpDown vNumericUpDownValeur = new VNumericUpDown { Name = "vNumericUpDownValeur", Location = new Point(8, 200), Width = 100, Maximum = int.MaxValue };
        readonly VNumericUpDown vNumericUpDownGain = new VNumericUpDown { Name = "vNumericUpDownGain", Location = new Point(116, 200), Width = 100, Maximum = 1000000000, DecimalPlaces = 2 };
        readonly VButton vButtonAjouter = new VButton { Name = "vButtonAjouter", Location = new Point(260, 198) };
        readonly VButton vButtonOK = new VButton { Text = "OK", Location = new Point(180, 236) };
        readonly VButton vButtonCancel = new VButton { Location = new Point(260, 236) };

        /// <summary>
        /// Stays null when RunPlug gets no FilterComponent as its second argument; the plan is then
        /// saved with an empty filter.
        /// </summary>
        FilterComponent _Filtre;

        public DefinePlan()
        {
            Text = LoadPack.Translate("Plan de gueltes");
            ClientSize = new Size(350, 268);
            vLabelLibelle.Text = LoadPack.Translate("Libellé");
            vLabelDebut.Text = LoadPack.Translate("Début");
            vLabelFin.Text = LoadPack.Translate("Fin");
            vButtonAjouter.Text = LoadPack.Translate("Ajouter");
            vButtonCancel.Text = LoadPack.Translate("Annuler");
            vListViewPaliers.Columns.Add(LoadPack.Translate("Valeur"), 120);
            vListViewPaliers.Columns.Add(LoadPack.Translate("Gain"), 120);
            Controls.AddRange(new Control[] { vLabelLibelle, vTextBoxLibelle, vLabelDebut, avDateDebut, vLabelFin, avDateFin, vListViewPaliers, vNumericUpDownValeur, vNumericUpDownGain, vButtonAjouter, vButtonOK, vButtonCancel });
            // Both dates start at today.
            avDateDebut.Date = avDateFin.Date = DateTime.Today;
            // Enter and Escape act like clicking OK and Cancel, so Enter also runs Enregistrer.
            AcceptButton = vButtonOK;
            CancelButton = vButtonCancel;
            vButtonAjouter.Click += (s, e) => AjouterPalier();
            vButtonOK.Click += (s, e) => Enregistrer();
            vButtonCancel.Click += (s, e) => Close();
        }

        public void RunPlug(PluginEntry Options, object Param)
        {
            // Any Param that is not an object[] leaves TypeDonnees and _Filtre unchanged; a second
            // element that is not a FilterComponent sets _Filtre to null.
            object[] args = Param as object[];
            if (args != null && args.Length > 0 && args[0] is PluginSelectList.TypeParam)
                TypeDonnees = (PluginSelectList.TypeParam)args[0];
            if (args != null && args.Length > 1)
                _Filtre = args[1] as FilterComponent;
            Show();
            if (EvPlugIn != null) EvPlugIn(this, EventArgs.Empty);
        }

        /// <summary>
        /// Adds the tier of the value and gain entered to the plan's list.
        /// </summary>
        private void AjouterPalier()
        {
            // The text columns are only for display; Enregistrer reads the Tag, which keeps the
            // decimal values and needs no parsing.
            ListViewItem item = new ListViewItem(new[] { vNumericUpDownValeur.Value.ToString(), vNumericUpDownGain.Value.ToString() });
            item.Tag = new[] { vNumericUpDownValeur.Value, vNumericUpDownGain.Value };
            vListViewPaliers.Items.Add(item);
        }

        /// <summary>
        /// Saves the plan and its tiers, then closes the window; refused while its label is empty
        /// or names a plan already there.
        /// </summary>
        private void Enregistrer()
        {
            // Trimmed, so a label of only spaces counts as empty and is refused.
            string libelle = vTextBoxLibelle.Text.Trim();
            if (libelle == "")
            {
                new VCtrlHotSpot(vTextBoxLibelle, 150994945);
                return;
            }
            // Each tier is added as a child of this instruction, so the plan and its tiers travel
            // in a single SendToReplicateur call.
            Instruction instruction = new InstructionInsert("planguelte",
                new Field("libelle", libelle),
                new Field("datedebut", avDateDebut.Date),
                new Field("datefin", avDateFin.Date),
                new Field("filtre", _Filtre != null ? _Filtre.XMLFilter : ""));
            foreach (ListViewItem item in vListViewPaliers.Items)
            {
                decimal[] palier = (decimal[])item.Tag;
                // The value is cast to int, which truncates any fraction, so 12.7 becomes 12; the
                // gain keeps its decimals.
                instruction.Instructions.Add(new InstructionInsert("palierguelte", new Field("no_planguelte", ""), new Field("valeur", (int)palier[0]), new Field("gain", palier[1])));
            }
            // Shared by the two lambdas: the first sets it, and the second reads it to choose
            // between closing and warning.
            bool existe = false;
            SGBDM.Action(this, contexte =>
            {
                // Only an exact label match counts. If a plan "Printemps" already exists, a second
                // "Printemps" gives a count of 1, so nothing is sent.
                existe = contexte.SqlGet<long>("SELECT count(*) FROM planguelte WHERE libelle = {0}", libelle) > 0;
                if (!existe)
                    contexte.SendToReplicateur(instruction);
            }, traitement =>
            {
                // On a duplicate the window stays open with the typed tiers, so the user can
                // change the label and retry.
                if (existe)
                    new VCtrlHotSpot(vTextBoxLibelle, LoadPack.Translate("Saisie incorrecte"), LoadPack.Translate("Un plan de gueltes porte déjà ce libellé"), VCtrlHotSpotMode.Bulle);
                else
                    Close();
            });
        }
    }
}
