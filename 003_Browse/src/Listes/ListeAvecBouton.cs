using System;
using System.Collections.Generic;
using System.ComponentModel;
using DesignProgress;

namespace Listes
{
    /// <summary>
    /// Liste construite par son hôte : ThreadStart fills the rows (and may name the one to
    /// select), in the background with GeneListe or at once with GeneListeNonThread. The row that
    /// was selected stays selected when it is built again (same reference).
    /// </summary>
    public class ListeAvecBouton : BListView
    {
        public delegate void PThreadStart(ref BListViewItem Selected, BListViewItemCollection Items);

        /// <summary>
        /// Builds the rows; null for none.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public PThreadStart ThreadStart { get; set; }

        /// <summary>
        /// Builds the rows in the calling thread and shows them.
        /// </summary>
        public void GeneListeNonThread()
        {
            BListViewItem selection;
            BListViewItemCollection rows = Construire(out selection);
            Afficher(rows, selection);
        }

        /// <summary>
        /// Builds the rows in the background, then shows them.
        /// </summary>
        public Traitment GeneListe()
        {
            BListViewItem selection = null;
            BListViewItemCollection rows = null;
            var traitment = new Traitment();
            traitment.OnDo((source, stats) => rows = Construire(out selection))
                .OnNoError(source => Afficher(rows, selection));
            traitment.BeginExecute(FindForm());
            return traitment;
        }

        BListViewItemCollection Construire(out BListViewItem Selection)
        {
            object reference = ChampDeReference;
            var rows = new BListViewItemCollection(new List<BListViewItem>());
            Selection = null;
            ThreadStart?.Invoke(ref Selection, rows);
            if (Selection == null && reference != null)
                foreach (BListViewItem row in rows)
                    if (Equals(row.ChampDeReference, reference))
                        Selection = row;
            return rows;
        }

        void Afficher(BListViewItemCollection Rows, BListViewItem Selection)
        {
            if (IsDisposed)
                return;
            var list = new List<BListViewItem>(Rows);
            Items.Clear();
            Items.AddRange(list);
            SelectedIndex = Selection == null ? -1 : list.IndexOf(Selection);
        }
    }
}
