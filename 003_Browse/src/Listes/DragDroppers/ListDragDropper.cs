using System.ComponentModel;
using System.Windows.Forms;

namespace Listes.DragDroppers
{
    /// <summary>
    /// Lets the user move a row of ParentListView by dragging it onto another row, where it is
    /// put, the rows between shifting by one.
    /// </summary>
    public class ListDragDropper : Component
    {
        /// <summary>
        /// What may be dragged: ItemsOnly, rows of the list onto rows of the same list.
        /// </summary>
        public enum RestrictMode
        {
            ItemsOnly,
        }

        private BListView _Parent;
        private int _From = -1;

        public RestrictMode Restriction { get; set; }

        public BListView ParentListView
        {
            get { return _Parent; }
            set
            {
                if (_Parent != null)
                {
                    _Parent.MouseDown -= Parent_MouseDown;
                    _Parent.MouseUp -= Parent_MouseUp;
                }
                _Parent = value;
                if (_Parent != null)
                {
                    _Parent.MouseDown += Parent_MouseDown;
                    _Parent.MouseUp += Parent_MouseUp;
                }
            }
        }

        /// <summary>
        /// Moves row From to place To, and selects it there; nothing when either is not a row.
        /// </summary>
        public void Deplacer(int From, int To)
        {
            if (_Parent == null || From < 0 || To < 0 || From >= _Parent.Items.Count || To >= _Parent.Items.Count || From == To)
                return;
            BListViewItem item = _Parent.Items[From];
            _Parent.Items.RemoveAt(From);
            _Parent.Items.Insert(To, item);
            _Parent.SelectedIndex = To;
        }

        void Parent_MouseDown(object sender, MouseEventArgs e)
        {
            _From = e.Button == MouseButtons.Left ? _Parent.LigneA(e.Location) : -1;
        }

        void Parent_MouseUp(object sender, MouseEventArgs e)
        {
            if (_From >= 0 && e.Button == MouseButtons.Left)
                Deplacer(_From, _Parent.LigneA(e.Location));
            _From = -1;
        }
    }
}
