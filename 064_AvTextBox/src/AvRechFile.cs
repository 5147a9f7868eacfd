using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using MelnoBex;

namespace AvTextBox
{
    /// <summary>
    /// Zone de recherche dans une table : the code of a row of the table TableToUse, typed by the
    /// user. DataChanged is raised on every change of the text; DataValidated when the user
    /// validates it (Enter, or leaving the box after a change).
    /// The row chosen in the lookup (its number), and the check that one is.
    /// </summary>
    public partial class AvRechFile : VUserControl
    {
        /// <summary>
        /// Tables in which a code is looked up. The extra names are those other versions of the
        /// callers use; ModPropriete{n} and CritPropriete{n} are the tables of the models' and
        /// criteria's custom properties of type Table.
        /// </summary>
        public enum table
        {
            fournisseur,
            Fournisseur = fournisseur,
            FOURNISSEUR = fournisseur,
            Frn_Fournisseurs,
            magasin,
            MAGASIN = magasin,
            societe,
            modereglem,
            Saison,
            SAISON = Saison,
            COLLECTION,
            MARQUE,
            PAYS,
            RFS,
            GRILLETAILLE,
            Grille_Taille_Parametre,
            CATEGORIE1,
            CATEGORIE2,
            CATEGORIE3,
            CATEGORIE4,
            NIVEAU1,
            NIVEAU2,
            NIVEAU3,
            NIVEAU4,
            Famille_Modele,
            Etiquette,
            TypeTaxe,
            Website,
            ParamReferencier,
            Param_Referencier = ParamReferencier,
            T_GESTION_SPLIO,
            ModPropriete1,
            ModPropriete2,
            ModPropriete3,
            ModPropriete4,
            ModPropriete5,
            ModPropriete6,
            ModPropriete7,
            ModPropriete8,
            ModPropriete9,
            ModPropriete10,
            ModPropriete11,
            ModPropriete12,
            ModPropriete13,
            ModPropriete14,
            ModPropriete15,
            ModPropriete16,
            ModPropriete17,
            ModPropriete18,
            ModPropriete19,
            ModPropriete20,
            ModPropriete21,
            ModPropriete22,
            ModPropriete23,
            ModPropriete24,
            ModPropriete25,
            ModPropriete26,
            ModPropriete27,
            ModPropriete28,
            ModPropriete29,
            ModPropriete30,
            ModPropriete31,
            ModPropriete32,
            ModPropriete33,
            ModPropriete34,
            ModPropriete35,
            ModPropriete36,
            ModPropriete37,
            ModPropriete38,
            ModPropriete39,
            ModPropriete40,
            ModPropriete41,
            ModPropriete42,
            ModPropriete43,
            ModPropriete44,
            ModPropriete45,
            ModPropriete46,
            ModPropriete47,
            ModPropriete48,
            ModPropriete49,
            ModPropriete50,
            ModPropriete51,
            ModPropriete52,
            ModPropriete53,
            ModPropriete54,
            ModPropriete55,
            ModPropriete56,
            ModPropriete57,
            ModPropriete58,
            ModPropriete59,
            ModPropriete60,
            CritPropriete1,
            CritPropriete2,
            CritPropriete3,
            CritPropriete4,
            CritPropriete5,
            CritPropriete6,
            CritPropriete7,
            CritPropriete8,
            CritPropriete9,
            CritPropriete10,
            CritPropriete11,
            CritPropriete12,
            CritPropriete13,
            CritPropriete14,
            CritPropriete15,
            CritPropriete16,
            CritPropriete17,
            CritPropriete18,
            CritPropriete19,
            CritPropriete20,
            CritPropriete21,
            CritPropriete22,
            CritPropriete23,
            CritPropriete24,
            CritPropriete25,
            CritPropriete26,
            CritPropriete27,
            CritPropriete28,
            CritPropriete29,
            CritPropriete30,
            CritPropriete31,
            CritPropriete32,
            CritPropriete33,
            CritPropriete34,
            CritPropriete35,
            CritPropriete36,
            CritPropriete37,
            CritPropriete38,
            CritPropriete39,
            CritPropriete40,
        }

        private readonly VTextBox _Text = new VTextBox();
        private bool _Modifie;

        public AvRechFile()
        {
            _Text.Dock = DockStyle.Fill;
            _Text.DataChanged += (sender, e) =>
            {
                _Modifie = true;
                DataChanged?.Invoke(this, EventArgs.Empty);
            };
            _Text.KeyDown += (sender, e) =>
            {
                if (e.KeyCode == Keys.Enter)
                {
                    e.Handled = true;
                    Valider();
                }
            };
            _Text.Leave += (sender, e) =>
            {
                if (_Modifie)
                    Valider();
            };
            Controls.Add(_Text);
            Size = new Size(150, _Text.PreferredHeight);
        }

        /// <summary>
        /// Raised on every change of the text, by the user or by code.
        /// </summary>
        [Description("Evénement produit lorsque la valeur principale du contrôle change")]
        [Category("Polaris Event")]
        public event EventHandler DataChanged;

        /// <summary>
        /// Raised when the user validates the text.
        /// </summary>
        [Description("Evénement produit lorsque la saisie est validée")]
        [Category("Polaris Event")]
        public event EventHandler DataValidated;

        /// <summary>
        /// The code typed.
        /// </summary>
        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public override string Text
        {
            get { return _Text.Text; }
            set { _Text.Text = value ?? ""; }
        }

        [DefaultValue(32767)]
        public int MaxLength
        {
            get { return _Text.MaxLength; }
            set { _Text.MaxLength = value; }
        }

        /// <summary>
        /// Table in which the code is looked up.
        /// </summary>
        public table TableToUse { get; set; }

        /// <summary>
        /// Size of the window in which a row is chosen; empty for its own.
        /// </summary>
        public Size FormSize { get; set; } = Size.Empty;

        /// <summary>
        /// Reference of a row left out of the lookup (the row being edited); "" for none.
        /// </summary>
        [DefaultValue("")]
        public string IgnoreRef { get; set; } = "";

        /// <summary>
        /// Validates the text: raises DataValidated.
        /// </summary>
        public void Valider()
        {
            _Modifie = false;
            DataValidated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Number of the row chosen in TableToUse ("" for none).
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string ChoixNo { get; set; } = "";

        /// <summary>
        /// Number of the row chosen, "" for none.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string Choix
        {
            get { return ChoixNo; }
            set { ChoixNo = value ?? ""; }
        }

        /// <summary>
        /// Number of the row chosen, null for none.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public long? NextGenChoix
        {
            get { long no; return long.TryParse(Choix, out no) ? no : (long?)null; }
            set { Choix = value?.ToString() ?? ""; }
        }

        /// <summary>
        /// Raised when a row is validated as the choice.
        /// </summary>
        public event EventHandler AvValidated;

        /// <summary>
        /// Raised when the choice is validated empty.
        /// </summary>
        public event EventHandler AvNonValidated;

        /// <summary>
        /// Empties the lookup.
        /// </summary>
        public void ResetObject()
        {
            Choix = "";
            Text = "";
        }

        /// <summary>
        /// Validates the current choice as if the user had: DataValidated, then AvValidated or
        /// AvNonValidated.
        /// </summary>
        public void OnDataChanged()
        {
            Valider();
            if (Choix != "")
                AvValidated?.Invoke(this, EventArgs.Empty);
            else
                AvNonValidated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// False when no row is chosen; Show marks the lookup with "Ce champ doit être renseigné".
        /// </summary>
        public bool CheckMustExist(bool Show = true)
        {
            if (Choix != "")
                return true;
            if (Show)
                new AvForm.VCtrlHotSpot(this, 150994945);
            return false;
        }

        /// <summary>
        /// Row the lookup is limited to the links of (the supplier whose brands are looked up);
        /// "" for none.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string Filtre { get; set; } = "";

        /// <summary>
        /// SQL condition ("AND ...") added to the lookup's query; "" for none.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string SQLAddCondition { get; set; } = "";
    }
}
