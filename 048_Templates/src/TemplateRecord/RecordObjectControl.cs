using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using AvForm;
using Browse;
using LienSGBDM.UIs;
using MelnoBex;
using MelnoBex.Templates;

namespace TemplateRecord
{
    /// <summary>
    /// Fiche d'un enregistrement (the entry form of a list's row): a control that a list opens
    /// through IFormLier, in a window of its own with the buttons Save and Cancel. The row is the
    /// one of _Reference ("" for a new one); Save calls SaveData, which the fiche writes.
    /// </summary>
    public class RecordObjectControl : VUserControl, IFormLier
    {
        /// <summary>
        /// Tooltips of the fiche's controls.
        /// </summary>
        protected VTooltip vToolTip = new VTooltip();

        /// <summary>
        /// Schema of the fiche's table (GetSQLTableName), to which its schema controls are bound.
        /// </summary>
        protected FileSchema TableSchema = new FileSchema();

        /// <summary>
        /// Number of the row shown, as the list gave it; "" for a creation.
        /// </summary>
        protected string _Reference = "";

        /// <summary>
        /// True while the fiche creates a row.
        /// </summary>
        protected bool _CreationMode = true;

        /// <summary>
        /// Whether the window of the fiche may be resized.
        /// </summary>
        [DefaultValue(false)]
        public bool ParentResizable { get; set; }

        [Browsable(false)]
        public bool IsInCreation
        {
            get { return _CreationMode; }
        }

        /// <summary>
        /// Table of the fiche.
        /// </summary>
        protected virtual string GetSQLTableName()
        {
            return "";
        }

        protected virtual string GetTitleOnCreate()
        {
            return "";
        }

        protected virtual string GetTitleOnUpdate()
        {
            return "";
        }

        /// <summary>
        /// What the list hands on before the fiche opens.
        /// </summary>
        public virtual void SetBrowseContext(object Data)
        {
        }

        /// <summary>
        /// Checks the input before a save; false refuses it.
        /// </summary>
        protected virtual bool CheckData()
        {
            return true;
        }

        /// <summary>
        /// Saves the row (Save button).
        /// </summary>
        public virtual void SaveData()
        {
        }

        /// <summary>
        /// Called once the window is open on a new row.
        /// </summary>
        protected virtual void OnOpeningCreation()
        {
        }

        /// <summary>
        /// Called once the window is open on the row of _Reference.
        /// </summary>
        protected virtual void OnOpeningModification()
        {
        }

        /// <summary>
        /// Opens the fiche in its window in front of Owner, on the row of ChampDeReference (a new
        /// row when null).
        /// </summary>
        public void Ouvrir(Form Owner, object ChampDeReference)
        {
            _Reference = ChampDeReference == null ? "" : Convert.ToString(ChampDeReference);
            _CreationMode = _Reference == "";
            if (TableSchema.Table == "")
                TableSchema.Table = GetSQLTableName() ?? "";
            var fenetre = new RecordWindow(this);
            UpdateIU(fenetre.UserConfort);
            fenetre.Text = _CreationMode ? GetTitleOnCreate() : GetTitleOnUpdate();
            fenetre.ShowOwned(Owner);
            if (_CreationMode)
                OnOpeningCreation();
            else
                OnOpeningModification();
        }

        /// <summary>
        /// Window of a fiche: the fiche above the buttons Save (AcceptButton) and Cancel.
        /// </summary>
        internal class RecordWindow : VForm
        {
            public RecordWindow(RecordObjectControl Fiche)
            {
                SauvePos = false;
                var enregistrer = new VButtonTemplate { Name = "vButtonOK", ButtonTemplate = VButtonTemplateType.OK, Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
                var annuler = new VButtonTemplate { Name = "vButtonCancel", ButtonTemplate = VButtonTemplateType.Annuler, Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
                ClientSize = new Size(Math.Max(Fiche.Width, 200), Fiche.Height + 40);
                Fiche.Location = Point.Empty;
                Fiche.Size = new Size(ClientSize.Width, Fiche.Height);
                Fiche.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                annuler.Location = new Point(ClientSize.Width - annuler.Width - 8, ClientSize.Height - annuler.Height - 6);
                enregistrer.Location = new Point(annuler.Left - enregistrer.Width - 8, annuler.Top);
                Controls.Add(Fiche);
                Controls.Add(enregistrer);
                Controls.Add(annuler);
                AcceptButton = enregistrer;
                CancelButton = annuler;
                FormBorderStyle = Fiche.ParentResizable ? FormBorderStyle.Sizable : FormBorderStyle.FixedDialog;
                MaximizeBox = false;
                MinimizeBox = false;
                StartPosition = FormStartPosition.CenterParent;
                enregistrer.Click += (s, e) => Fiche.SaveData();
                annuler.Click += (s, e) => Close();
            }
        }
    }
}
