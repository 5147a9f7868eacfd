using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Text;
using System.Windows.Forms;
using DesignProgress;
using LienSGBDM;
using TemplateObjet;
using Listes;

namespace Browse
{
    /// <summary>
    /// Liste lue en base : GeneListe reads "SELECT (the columns' ChampSQL), SqlAddColSelect,
    /// SqlChampDeReference FROM SqlAddTable WHERE SqlAddWhere ORDER BY (the sort column)" in the
    /// background through the program's database link (SGBDM.Action), then shows one row per
    /// record, the selected row kept by its reference. A click on a header sorts by that column
    /// in the query.
    /// </summary>
    public class Browse : BListView
    {
        /// <summary>
        /// Raised before the query is built, so the host can set its conditions.
        /// </summary>
        public event EventHandler EventAvantGesliste;

        public delegate void PAppelTraitement(Traitment Source, ProgressStats Stats, ref BListViewItem IndexDeSelection, BListViewItemCollection Items);

        /// <summary>
        /// Raised in the background once the rows are read, before they are shown: the handlers
        /// may change them, and the row to select (the one of the reference selected before, if
        /// read again).
        /// </summary>
        public event PAppelTraitement AppelTraitement;

        /// <summary>
        /// Raised once the rows read are shown.
        /// </summary>
        public event EventBrowse ApresConstructionListe;

        /// <summary>
        /// Right the changes of the rows need, for the host to check.
        /// </summary>
        public IOLicence.CSTRights Rights { get; set; }

        /// <summary>
        /// True when the icons of the rows are kept with the user's layout of the list.
        /// </summary>
        [DefaultValue(false)]
        public bool SauveIcone { get; set; }

        /// <summary>
        /// Tables read, as after FROM ("entmvt AS e LEFT JOIN collection AS c ON ...").
        /// </summary>
        [DefaultValue("")]
        public string SqlAddTable { get; set; } = "";

        /// <summary>
        /// Extra fields read for each row, kept in BListViewItem.CustomData; "" for none.
        /// </summary>
        [DefaultValue("")]
        public string SqlAddColSelect { get; set; } = "";

        /// <summary>
        /// Field giving each row's reference (BListViewItem.ChampDeReference); "" for none.
        /// </summary>
        [DefaultValue("")]
        public string SqlChampDeReference { get; set; } = "";

        /// <summary>
        /// Condition on the rows, without "WHERE"; "" for all.
        /// </summary>
        [DefaultValue("")]
        public string SqlAddWhere { get; set; } = "";

        /// <summary>
        /// Condition linking the rows to the host's current record, added to SqlAddWhere; "" for
        /// none.
        /// </summary>
        [DefaultValue("")]
        public string SQLLien { get; set; } = "";

        /// <summary>
        /// Identity of the list, under which the user's layout is kept.
        /// </summary>
        [DefaultValue("")]
        public string GuidBrowse { get; set; } = "";

        /// <summary>
        /// Tabs of the host whose forms show the selected row; null for none.
        /// </summary>
        public TabControl LinkedTabForms { get; set; }

        /// <summary>
        /// True when the rows' texts go through the translation of the program.
        /// </summary>
        public bool SupportLocalization { get; set; }

        /// <summary>
        /// True while a reading is under way.
        /// </summary>
        [Browsable(false)]
        public bool EnLecture { get; private set; }

        /// <summary>
        /// Reads the rows again and shows them. Nothing is read in the designer or without
        /// tables; a reading asked for while another runs is done when it ends.
        /// </summary>
        public void GeneListe()
        {
            if (Parametre.Params.DesignMode || IsDisposed)
                return;
            if (EnLecture)
            {
                _Relire = true;
                return;
            }
            EventAvantGesliste?.Invoke(this, EventArgs.Empty);
            if (SqlAddTable.Trim() == "")
                return;
            string sql = ConstruireRequete();
            object reference = ChampDeReference;
            var lues = new List<BListViewItem>();
            BListViewItemCollection rows = null;
            BListViewItem selection = null;
            EnLecture = true;
            SGBDM.Action(FindForm(),
                c =>
                {
                    c.SQLReader(sql, r => lues.Add(LireLigne(r.DataReader)));
                    rows = new BListViewItemCollection(lues);
                    selection = reference == null ? null : lues.Find(i => Equals(i.ChampDeReference, reference));
                    AppelTraitement?.Invoke((Traitment)c.ProgressTraitment, ((Traitment)c.ProgressTraitment).Stats, ref selection, rows);
                },
                t => Afficher(rows, selection));
        }

        private bool _Relire;

        void Afficher(BListViewItemCollection Lues, BListViewItem Selection)
        {
            EnLecture = false;
            if (IsDisposed)
                return;
            var lues = new List<BListViewItem>(Lues);
            Items.Clear();
            Items.AddRange(lues);
            SelectedIndex = Selection == null ? -1 : lues.IndexOf(Selection);
            ApresConstructionListe?.Invoke(this, new EventBrowseArgs(Items));
            if (_Relire)
            {
                _Relire = false;
                GeneListe();
            }
        }

        /// <summary>
        /// The query GeneListe runs.
        /// </summary>
        public string ConstruireRequete()
        {
            var champs = new List<string>();
            foreach (BColumnHeader c in Columns)
            {
                var b = c as BrowseColumnHeader;
                if (b != null && b.ChampSQL.Trim() != "")
                    champs.Add(b.ChampSQL.Trim());
            }
            if (SqlAddColSelect.Trim() != "")
                champs.Add(SqlAddColSelect.Trim());
            if (SqlChampDeReference.Trim() != "")
                champs.Add(SqlChampDeReference.Trim());
            if (champs.Count == 0)
                champs.Add("1");
            var sql = new StringBuilder("SELECT ");
            sql.Append(string.Join(", ", champs));
            sql.Append(" FROM ").Append(SqlAddTable.Trim());
            var conditions = new List<string>();
            if (SqlAddWhere.Trim() != "")
                conditions.Add("(" + SqlAddWhere.Trim() + ")");
            if (SQLLien.Trim() != "")
                conditions.Add("(" + SQLLien.Trim() + ")");
            if (conditions.Count > 0)
                sql.Append(" WHERE ").Append(string.Join(" AND ", conditions));
            var tri = TriColonne as BrowseColumnHeader;
            if (tri != null && tri.ChampSQL.Trim() != "")
            {
                var ordre = new List<string>();
                foreach (string champ in Champs(tri.ChampSQL))
                    ordre.Add(champ + (TriDescendant ? " DESC" : " ASC"));
                sql.Append(" ORDER BY ").Append(string.Join(", ", ordre));
            }
            return sql.ToString();
        }

        /// <summary>
        /// A row from the record read: each column's fields, then SqlAddColSelect's, then the
        /// reference, in the query's order.
        /// </summary>
        BListViewItem LireLigne(DbDataReader Reader)
        {
            var item = new BListViewItem(Columns.Count);
            int f = 0;
            for (int i = 0; i < Columns.Count; i++)
            {
                var b = Columns[i] as BrowseColumnHeader;
                if (b == null || b.ChampSQL.Trim() == "")
                    continue;
                int n = Champs(b.ChampSQL).Count;
                var values = new object[n];
                for (int k = 0; k < n; k++)
                    values[k] = Valeur(Reader, f++);
                item.data[i].donnee = n > 1 ? values : values[0];
                item.data[i].Donnees = values;
            }
            if (SqlAddColSelect.Trim() != "")
            {
                int n = Champs(SqlAddColSelect).Count;
                item.CustomData = new object[n];
                for (int k = 0; k < n; k++)
                    item.CustomData[k] = Valeur(Reader, f++);
            }
            if (SqlChampDeReference.Trim() != "")
                item.ChampDeReference = Valeur(Reader, f);
            return item;
        }

        static object Valeur(DbDataReader Reader, int Index)
        {
            return Index < Reader.FieldCount && !Reader.IsDBNull(Index) ? Reader.GetValue(Index) : null;
        }

        /// <summary>
        /// The fields of a list separated by commas, a comma inside brackets or quotes not
        /// counting: "coderef(m.coderef, c.coderef), m.libelle" gives two fields.
        /// </summary>
        public static List<string> Champs(string ChampSQL)
        {
            var list = new List<string>();
            int depth = 0;
            bool quote = false;
            int start = 0;
            for (int i = 0; i < ChampSQL.Length; i++)
            {
                char ch = ChampSQL[i];
                if (ch == '\'')
                    quote = !quote;
                else if (!quote && ch == '(')
                    depth++;
                else if (!quote && ch == ')')
                    depth--;
                else if (!quote && depth == 0 && ch == ',')
                {
                    list.Add(ChampSQL.Substring(start, i - start).Trim());
                    start = i + 1;
                }
            }
            string last = ChampSQL.Substring(start).Trim();
            if (last != "" || list.Count > 0)
                list.Add(last);
            return list;
        }

        /// <summary>
        /// Reads the rows again, the columns having changed.
        /// </summary>
        public override void RefreshColumns()
        {
            base.RefreshColumns();
            GeneListe();
        }

        /// <summary>
        /// Sorts by a column: in the query when it reads fields, else the rows shown.
        /// </summary>
        public override void Trier(BColumnHeader Colonne)
        {
            var b = Colonne as BrowseColumnHeader;
            if (b == null || b.ChampSQL.Trim() == "" || SqlAddTable.Trim() == "")
            {
                base.Trier(Colonne);
                return;
            }
            SetTri(Colonne, TriColonne == Colonne && !TriDescendant);
            GeneListe();
        }
    }
}
