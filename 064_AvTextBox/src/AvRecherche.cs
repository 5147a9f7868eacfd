/*
 * Searches a table by the start of a typed value and turns the match into a reference. Valider
 * builds a prefix query, Lire runs it, and the rows decide the result: one becomes the choice at
 * once, several go through the Selection window, and none raises AvNonValidated. Setting Choix
 * reads that row's Champ fields back. Both paths show a row through Afficher and store it with
 * FixeValeur. FixeValeur raises _Chargement so the inner box's change handler ignores text written
 * by code.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Browse;
using Filters;
using Listes;
using MelnoBex;
using Templates;
using TemplateObjet;

namespace AvTextBox
{
    /// <summary>
    /// Zone de recherche : the user types the start of the first field of Champ; on validation
    /// the rows of Table (with SQLAddJointure, SQLAddCondition) whose field starts so are read.
    /// One row becomes the choice (its RefInterne), several open a window to pick one, none
    /// raises AvNonValidated. Setting Choix reads that row and shows its Champ fields, through
    /// ProStyle when there is one. SqlAddTable, SqlAddWhere, SqlChampDeReference, Columns and
    /// FilterComponent describe the list of the selection window.
    /// </summary>
    public class AvRecherche : AvAbstractRecherche
    {
        private readonly VTextBox _Text = new VTextBox();
        /// <summary>
        /// Reference of the current choice; every setter turns null into "".
        /// </summary>
        private string _Choix = "";
        /// <summary>
        /// Set by typing and cleared by FixeValeur and Valider, so leaving the box searches only
        /// after a real edit.
        /// </summary>
        private bool _Modifie;
        /// <summary>
        /// True only inside FixeValeur, while code writes the text.
        /// </summary>
        private bool _Chargement;

        public AvRecherche()
        {
            _Text.Dock = DockStyle.Fill;
            _Text.DataChanged += (sender, e) =>
            {
                // Text written by FixeValeur must neither mark the box as edited nor raise
                // DataChanged, or the next Leave would search again.
                if (_Chargement)
                    return;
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
                // Leaving without an edit since the last validation or load runs no query.
                if (_Modifie)
                    Valider();
            };
            Controls.Add(_Text);
            // Width starts at 150; height follows the inner box's preferred height.
            Size = new Size(150, _Text.PreferredHeight);
        }

        #region Events
        public event EventHandler DataChanged;
        public event EventHandler DataValidated;
        public event EventHandler AvValidated;
        public event EventHandler AvNonValidated;
        public event EventHandler EvAvantAppelleFenetreSelection;
        public event ManagingParent.SelectEventHandler ApresSelectionParBouton;
        #endregion

        #region Properties
        /// <summary>Fields shown for a row, separated by commas; the first is searched.</summary>
        public string Champ { get; set; } = "";
        /// <summary>Table searched, with its alias.</summary>
        public string Table { get; set; } = "";
        /// <summary>Joins added after Table for the search.</summary>
        public string SQLAddJointure { get; set; } = "";
        /// <summary>Condition added to the search, starting with AND.</summary>
        public string SQLAddCondition { get; set; } = "";
        /// <summary>Field of the reference given as Choix.</summary>
        public string RefInterne { get; set; } = "";
        /// <summary>Reference left out of the search, "" for none.</summary>
        public string IgnoreRef { get; set; } = "";
        public bool Distinct { get; set; }
        public ProcStyle ProStyle { get; set; }
        public string SqlAddTable { get; set; } = "";
        public string SqlAddWhere { get; set; } = "";
        public string SqlChampDeReference { get; set; } = "";
        public string BaseModifier { get; set; } = "";
        public string Titre { get; set; } = "";
        public string GuidBrowse { get; set; } = "";
        public bool ModeCreation { get; set; }
        public bool PreActiveRechereche { get; set; }
        public Size FormSize { get; set; } = Size.Empty;
        public FilterComponent FilterComponent { get; set; }

        /// <summary>
        /// Its Columns collection is exposed below, and it is disposed with the control.
        /// </summary>
        private readonly Browse.Browse _Liste = new Browse.Browse();

        /// <summary>Columns of the list of the selection window.</summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public BColumnHeaderCollection Columns { get { return _Liste.Columns; } }

        [DefaultValue(32767)]
        public int MaxLength
        {
            get { return _Text.MaxLength; }
            set { _Text.MaxLength = value; }
        }

        [Browsable(true), EditorBrowsable(EditorBrowsableState.Always), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public override string Text
        {
            get { return _Text.Text; }
            set { _Text.Text = value ?? ""; }
        }

        /// <summary>
        /// Reference of the row chosen, "" for none. Setting it reads the row and shows it; an
        /// unknown reference empties the text.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string Choix
        {
            get { return _Choix; }
            set
            {
                _Choix = value ?? "";
                string text = "";
                if (_Choix != "")
                {
                    // Max 1 keeps the first row only. Casting RefInterne to TEXT lets the string
                    // reference match whatever the column type is.
                    List<object[]> rows = Lire($"SELECT {Champ} FROM {Table} {SQLAddJointure} WHERE CAST({RefInterne} AS TEXT) = @ref {SQLAddCondition}", "ref", _Choix, 1);
                    if (rows.Count > 0)
                        text = Afficher(rows[0]);
                }
                // For an unknown reference, _Choix keeps the value given but the text becomes "".
                FixeValeur(_Choix, text);
                // Raised here because FixeValeur suppresses the inner box's own DataChanged.
                DataChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        #endregion

        /// <summary>
        /// Sets the choice and text without reading the base nor raising events.
        /// </summary>
        public void FixeValeur(string Choix, string Text)
        {
            _Chargement = true;
            // The finally resets the flag even if writing the text throws.
            try
            {
                _Choix = Choix ?? "";
                this.Text = Text;
                _Modifie = false;
            }
            finally
            {
                _Chargement = false;
            }
        }

        public void ResetObject()
        {
            FixeValeur("", "");
        }

        public void SelectAll()
        {
            _Text.SelectAll();
        }

        public new void Focus()
        {
            _Text.Focus();
        }

        /// <summary>
        /// Searches the text typed (see the class).
        /// </summary>
        public void Valider()
        {
            _Modifie = false;
            // For Champ "code, nom" the searched field is "code".
            string premier = Champ.Split(',')[0].Trim();
            // Example: Text "ab" becomes the pattern UPPER('ab') || '%', a case-insensitive prefix
            // match on that first field. An empty text gives '%', which matches every row whose
            // first field is not null.
            string sql = $"SELECT {(Distinct ? "DISTINCT " : "")}CAST({RefInterne} AS TEXT), {Champ} FROM {Table} {SQLAddJointure} WHERE UPPER(CAST({premier} AS TEXT)) LIKE UPPER(@texte) || '%' {SQLAddCondition}";
            // The excluded reference is compared as text, just as RefInterne is cast above.
            if (IgnoreRef != "")
                sql += $" AND CAST({RefInterne} AS TEXT) <> @ignore";
            sql += $" ORDER BY {Champ}";
            // Max 0 reads every row found.
            List<object[]> rows = Lire(sql, "texte", Text, 0);

            if (rows.Count == 0)
            {
                // No match: the choice is emptied but the typed text stays, and DataValidated is
                // not raised.
                _Choix = "";
                AvNonValidated?.Invoke(this, EventArgs.Empty);
                return;
            }
            object[] row = rows[0];
            if (rows.Count > 1)
            {
                // Raised before the window opens, only when more than one row is found.
                EvAvantAppelleFenetreSelection?.Invoke(this, EventArgs.Empty);
                row = Selection(rows);
                if (row == null)
                {
                    // On cancel, _Choix keeps its previous value.
                    AvNonValidated?.Invoke(this, EventArgs.Empty);
                    return;
                }
                // row[0] is the reference column read by the query.
                BrowseEventDataArgs args = new BrowseEventDataArgs { ChampDeReference = row[0] };
                ApresSelectionParBouton?.Invoke(this, args);
            }
            // A single row skips the window and comes straight here. FixeValeur stores the
            // reference and shows the other columns, then DataValidated is raised before
            // AvValidated.
            FixeValeur((string)row[0], Afficher(row.Skip(1).ToArray()));
            DataValidated?.Invoke(this, EventArgs.Empty);
            AvValidated?.Invoke(this, EventArgs.Empty);
        }

        private string Afficher(object[] Valeurs)
        {
            // DBNull becomes "", and other values use invariant culture, so 1.5 shows as "1.5" on
            // any locale.
            object[] valeurs = Valeurs.Select(v => v is DBNull ? "" : Convert.ToString(v, CultureInfo.InvariantCulture)).ToArray();
            // ProStyle receives the current user's parameters, null, and the converted values, and
            // its result replaces the default display.
            if (ProStyle != null)
                return ProStyle(Parametre.CurrentUser.Params, null, valeurs);
            // Empty values are skipped: ["AB", "", "Nike"] gives "AB Nike".
            return string.Join(" ", valeurs.Where(v => (string)v != ""));
        }

        /// <summary>
        /// Window in which the user picks one of the rows found; null when cancelled.
        /// </summary>
        private object[] Selection(List<object[]> Rows)
        {
            // The form and list are disposed when the window closes.
            using (Form form = new Form())
            using (ListBox list = new ListBox())
            {
                form.Text = Titre;
                form.StartPosition = FormStartPosition.CenterParent;
                if (FormSize != Size.Empty)
                    form.Size = FormSize;
                list.Dock = DockStyle.Fill;
                foreach (object[] row in Rows)
                    list.Items.Add(Afficher(row.Skip(1).ToArray()));
                // Preselecting the first row keeps SelectedIndex valid when the user accepts
                // without clicking.
                list.SelectedIndex = 0;
                // Setting DialogResult closes the modal form with OK; closing it any other way
                // returns null.
                list.DoubleClick += (s, e) => form.DialogResult = DialogResult.OK;
                list.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) form.DialogResult = DialogResult.OK; };
                form.Controls.Add(list);
                // The window is owned by the form that contains this control.
                return form.ShowDialog(FindForm()) == DialogResult.OK ? Rows[list.SelectedIndex] : null;
            }
        }

        private List<object[]> Lire(string Sql, string Parametre, string Valeur, int Max)
        {
            List<object[]> rows = new List<object[]>();
            ProgressTraitment traitment = new ProgressTraitment();
            // The connection comes from the shared pool.
            DbConnection connection = LienSGBDM.SGBDM.ListeConnexions.GetConnection(traitment);
            try
            {
                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandText = Sql;
                    AddParameter(command, Parametre, Valeur);
                    // IgnoreRef's parameter is added only when the query uses it, so the query
                    // built by Choix gets no unused parameter.
                    if (IgnoreRef != "" && Sql.Contains("@ignore"))
                        AddParameter(command, "ignore", IgnoreRef);
                    using (DbDataReader reader = command.ExecuteReader())
                        while (reader.Read() && (Max == 0 || rows.Count < Max))
                        {
                            object[] values = new object[reader.FieldCount];
                            // Values come in column order; in Valider's query, index 0 is the
                            // reference.
                            reader.GetValues(values);
                            rows.Add(values);
                        }
                }
            }
            finally
            {
                // Runs in finally, so it happens even when the command throws.
                LienSGBDM.SGBDM.ListeConnexions.Delock(connection);
            }
            return rows;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _Liste.Dispose();
            base.Dispose(disposing);
        }

        private static void AddParameter(DbCommand Command, string Name, string Value)
        {
            DbParameter parameter = Command.CreateParameter();
            parameter.ParameterName = Name;
            parameter.Value = Value;
            Command.Parameters.Add(parameter);
        }
    }
}
