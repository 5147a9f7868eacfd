using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Listes
{
    /// <summary>
    /// Liste en mémoire : one row per object of Liste, each filled by the AppelLigneParLigne
    /// handlers and referring to its object (GetChampDeReference). The rows are built when the
    /// list is first shown, and again at each GeneListe or new Liste once it is.
    /// </summary>
    public class BrowseMem<T> : BListView
    {
        public delegate void PAppelLigneParLigne(List<T> Liste, T DonneeDansListe, BListViewItem Ligne);

        /// <summary>
        /// Raised for each row built, to fill its cells from its object.
        /// </summary>
        public event PAppelLigneParLigne AppelLigneParLigne;

        private List<T> _Liste = new List<T>();

        /// <summary>
        /// The objects shown; null is taken as none.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public List<T> Liste
        {
            get { return _Liste; }
            set
            {
                _Liste = value ?? new List<T>();
                if (IsHandleCreated)
                    GeneListe();
            }
        }

        /// <summary>
        /// Builds the rows again from Liste, the selected object kept selected.
        /// </summary>
        public void GeneListe()
        {
            object selected = ChampDeReference;
            var rows = new List<BListViewItem>();
            foreach (T donnee in _Liste)
            {
                var row = new BListViewItem(Columns.Count) { ChampDeReference = donnee };
                AppelLigneParLigne?.Invoke(_Liste, donnee, row);
                rows.Add(row);
            }
            Items.Clear();
            Items.AddRange(rows);
            SelectedIndex = selected == null ? -1 : rows.FindIndex(r => Equals(r.ChampDeReference, selected));
        }

        /// <summary>
        /// Builds the rows again from Liste at once, in the calling thread (as GeneListe).
        /// </summary>
        public void GeneListeNonThread()
        {
            GeneListe();
        }

        /// <summary>
        /// Fills a row again from its object (after the object changed), then repaints; nothing
        /// for no row.
        /// </summary>
        public void OnAppelLigneParLigne(List<T> Liste, T DonneeDansListe, BListViewItem Ligne)
        {
            if (Ligne == null)
                return;
            AppelLigneParLigne?.Invoke(Liste, DonneeDansListe, Ligne);
            Invalidate();
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            GeneListe();
        }
    }
}
