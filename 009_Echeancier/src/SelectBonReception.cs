/*
 * A dialog that lists reception notes from a table joined to its collection and store, limited by
 * a condition, and returns the reference of the chosen row. Subclasses use the protected
 * constructor to point it at another table, reference field, code field and title. The list is
 * generated on Load. OK reads the reference only when the browse reports a valid selection, and
 * ApresParentReactive fires on every close, whatever the result.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using AvForm;
using Browse;
using LoadResources;
using MelnoBex.Templates;

namespace Echeancier
{
    /// <summary>
    /// Choix d'un bon de réception (entmvt AS e, with its collection c and store mag) among
    /// those of the condition given; OK gives its number in NoBonReceptionSelected.
    /// ApresParentReactive is raised once the picker is closed, with its DialogResult.
    /// </summary>
    public class SelectBonReception : VForm
    {
        /// <summary>
        /// Protected so subclasses can reach the same list.
        /// </summary>
        protected readonly Browse.Browse browse = new Browse.Browse { Name = "browse" };
        private readonly string _Condition;

        public event EventHandler ApresParentReactive;

        public SelectBonReception(string Condition) : this(Condition, "entmvt", "e.no_entmvt", "e.code_entete", "Bons de réception")
        {
        }

        protected SelectBonReception(string Condition, string Table, string Reference, string Code, string Titre)
        {
            _Condition = Condition;
            SauvePos = false;
            Text = LoadPack.Translate(Titre);
            ClientSize = new Size(460, 300);
            // The aliases e, c and mag are the names the column fields, the reference and the
            // condition must use.
            browse.SqlAddTable = Table + " AS e LEFT JOIN collection AS c ON (c.no_collection = e.no_collection) LEFT JOIN magasin AS mag ON (e.no_magasin = mag.no_magasin)";
            browse.SqlChampDeReference = Reference;
            browse.Columns.AddRange(new[]
            {
                new BrowseColumnHeader { Text = LoadPack.Translate("Numéro"), ChampSQL = Code, Width = 90 },
                new BrowseColumnHeader { Text = LoadPack.Translate("Date"), ChampSQL = "e.date_ent", Width = 90 },
                new BrowseColumnHeader { Text = LoadPack.Translate("Collection"), ChampSQL = "c.libelle", Width = 120 },
            });
            // Set just before each list generation, so every refresh keeps the condition.
            browse.EventAvantGesliste += (s, e) => browse.SqlAddWhere = _Condition;
            browse.Location = new Point(8, 8);
            browse.Size = new Size(444, 244);
            browse.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            var ok = new VButtonTemplate { Name = "vButtonOK", ButtonTemplate = VButtonTemplateType.Select, Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            var annuler = new VButtonTemplate { Name = "vButtonCancel", ButtonTemplate = VButtonTemplateType.Annuler, Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            // Cancel sits 8 pixels from the bottom right corner and OK 8 pixels to its left; their
            // anchors keep them there on resize.
            annuler.Location = new Point(ClientSize.Width - annuler.Width - 8, ClientSize.Height - annuler.Height - 8);
            ok.Location = new Point(annuler.Left - ok.Width - 8, annuler.Top);
            Controls.AddRange(new Control[] { browse, ok, annuler });
            AcceptButton = ok;
            CancelButton = annuler;
            ok.Click += (s, e) =>
            {
                // Without a valid selection the dialog stays open and NoBonSelected keeps its
                // value.
                if (!browse.SelectValide())
                    return;
                NoBonSelected = Convert.ToString(browse.ChampDeReference);
                DialogResult = DialogResult.OK;
                Close();
            };
            annuler.Click += (s, e) =>
            {
                DialogResult = DialogResult.Cancel;
                Close();
            };
            // The query runs when the dialog loads, not when it is constructed.
            Load += (s, e) => browse.GeneListe();
            // Handlers read the outcome from the sender's DialogResult, since the event carries no
            // data.
            FormClosed += (s, e) => ApresParentReactive?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Empty until OK succeeds.
        /// </summary>
        protected string NoBonSelected { get; private set; } = "";

        /// <summary>
        /// Number of the bon chosen.
        /// </summary>
        public string NoBonReceptionSelected
        {
            get { return NoBonSelected; }
        }
    }
}
