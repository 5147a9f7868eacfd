using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Listes.DragDroppers
{
    /// <summary>
    /// Lets the user drag the selected rows of ListFrom onto a row of ListTo: ListDragDropDone
    /// then tells the host which rows were dropped on which row. Nothing moves by itself.
    /// </summary>
    public class ListDragDropper2 : Component
    {
        public class ListDragDropDoneEventArgs
        {
            /// <summary>
            /// Rows dragged from ListFrom.
            /// </summary>
            public readonly List<BListViewItem> DroppedItems;

            /// <summary>
            /// Row of ListTo they were dropped on.
            /// </summary>
            public readonly BListViewItem DroppedOnItem;

            public ListDragDropDoneEventArgs(List<BListViewItem> DroppedItems, BListViewItem DroppedOnItem)
            {
                this.DroppedItems = DroppedItems;
                this.DroppedOnItem = DroppedOnItem;
            }
        }

        public delegate void ListDragDropDoneEventHandler(ListDragDropper2 Source, ListDragDropDoneEventArgs Args);

        public event ListDragDropDoneEventHandler ListDragDropDone;

        private BListView _From;
        private bool _Glisse;

        public BListView ListFrom
        {
            get { return _From; }
            set
            {
                if (_From != null)
                {
                    _From.MouseDown -= From_MouseDown;
                    _From.MouseUp -= From_MouseUp;
                }
                _From = value;
                if (_From != null)
                {
                    _From.MouseDown += From_MouseDown;
                    _From.MouseUp += From_MouseUp;
                }
            }
        }

        public BListView ListTo { get; set; }

        /// <summary>
        /// Drops Items on the row of ListTo at that place: raises ListDragDropDone, nothing when
        /// there are no rows or no such row.
        /// </summary>
        public void Deposer(List<BListViewItem> Items, int LigneCible)
        {
            if (ListTo == null || Items == null || Items.Count == 0 || LigneCible < 0 || LigneCible >= ListTo.Items.Count)
                return;
            ListDragDropDone?.Invoke(this, new ListDragDropDoneEventArgs(Items, ListTo.Items[LigneCible]));
        }

        void From_MouseDown(object sender, MouseEventArgs e)
        {
            _Glisse = e.Button == MouseButtons.Left && _From.LigneA(e.Location) >= 0;
        }

        void From_MouseUp(object sender, MouseEventArgs e)
        {
            bool glisse = _Glisse;
            _Glisse = false;
            if (!glisse || ListTo == null || !ListTo.IsHandleCreated)
                return;
            // The rows selected by the press (the list selects before it is released).
            Point point = ListTo.PointToClient(_From.PointToScreen(e.Location));
            if (ListTo.ClientRectangle.Contains(point))
                Deposer(_From.GetMultiSelect(), ListTo.LigneA(point));
        }
    }
}
