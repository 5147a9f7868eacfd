/*
 * Stacks titled group boxes, each wrapping a caller-supplied control with up and down arrow
 * buttons, and lets the user or caller reorder them. The order is kept in two places that must
 * agree: each group box's Tag holds its position, and _ItemsByOrder maps that position to the
 * wrapped control. _ItemsByTitle finds a control by title. Every reorder updates both places and
 * then calls ComputeControlsHeight, which splits this control's height evenly and lays the boxes
 * out top to bottom by position. Arrow clicks, UpItem and DownItem raise OrderChanged, while
 * AddItem, RemoveItem and SetOrdre do not.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace MelnoBex
{
    public class VControlSorter : VUserControl 
    {
        /// <summary>
        /// Left inset of every box; integer half of it (2) is the top offset of the first box.
        /// </summary>
        const int _Margin = 5;
        const int _ButtonWidth = 20;
        const int _NewItemHeight = 60;

        public EventHandler OrderChanged = null;

        Dictionary<int, Control> _ItemsByOrder = new Dictionary<int, Control>();
        Dictionary<string, Control> _ItemsByTitle = new Dictionary<string, Control>();
        /// <summary>
        /// Item count and next free position; loops walk 0 to _LastOrder - 1 and expect every key
        /// in that range to be present in _ItemsByOrder.
        /// </summary>
        int _LastOrder = 0;

        private IContainer components = null;

        public VControlSorter()
        {
            InitializeComponent();
        }

        public void AddItem(Control Ctrl, string Title)
        {
            // A repeated title is ignored, so the control passed in is never shown.
            if (_ItemsByTitle.ContainsKey(Title))
                return;

            VGroupBox g = new VGroupBox();
            g.Text = Title;
            g.Width = Width - 10;
            g.Location = new System.Drawing.Point(_Margin, 5);
            g.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            // Post-increment gives the first item position 0 and the next 1, so new items go to
            // the bottom.
            g.Tag = _LastOrder++;
            _ItemsByOrder.Add((int)g.Tag, Ctrl);
            _ItemsByTitle.Add(Title, Ctrl);
 
            // Leaves room on the right for the arrow button column.
            Ctrl.Width = g.Width - _ButtonWidth - 14;
            Ctrl.Height=28;
            Ctrl.Anchor = AnchorStyles.Top | AnchorStyles.Left  | AnchorStyles.Right;
            Ctrl.Location = new System.Drawing.Point(6, 16);
            g.Controls.Add(Ctrl);

            VButton b = new VButton();
            b.ImageFromIconPack = "FlecheUp";
            b.Location = new System.Drawing.Point(g.Width - 4 - _ButtonWidth, 15);
            b.Size = new System.Drawing.Size(_ButtonWidth, 24);
            b.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            b.Click += new EventHandler(buttonUp_Click);

            VButton b2 = new VButton();
            // Placed from the box's height at creation; the bottom anchor keeps it at the bottom
            // as ComputeControlsHeight resizes the box.
            b2.Location = new System.Drawing.Point(g.Width - 4 - _ButtonWidth, g.Height - 30);
            b2.ImageFromIconPack = "FlecheDown";
            b2.Size = new System.Drawing.Size(_ButtonWidth, 24);
            b2.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            b2.Click += new EventHandler(buttonDown_Click);

            g.Controls.Add(b);
            g.Controls.Add(b2);

            Controls.Add(g);

            Ctrl.Refresh();

            ComputeControlsHeight();
        }

        public void SetOrdre(List<string> OrderedTitles)
        {
            // The copy keeps the old position-to-control map so that unlisted items can be
            // re-placed after the clear.
            Dictionary<int, Control> previous = new Dictionary<int, Control>(_ItemsByOrder);
            _ItemsByOrder.Clear();

            int o = 0;

            // Unknown titles are skipped; known ones take positions 0, 1, 2 in list order.
            foreach (string T in OrderedTitles)
            {
                if (_ItemsByTitle.ContainsKey(T))
                {
                    Control ctrl = _ItemsByTitle[T];
                    ctrl.Parent.Tag = o++;
                    _ItemsByOrder.Add((int)ctrl.Parent.Tag, ctrl);
                }
            }

            // Items not named keep their previous relative order after the named ones.
            for (int i = 0; i < _LastOrder; i++)
            {
                // ContainsValue scans the rebuilt map to find items the list did not name.
                if (!_ItemsByOrder.ContainsValue(previous[i]))
                {
                    previous[i].Parent.Tag = o++;
                    _ItemsByOrder.Add((int)previous[i].Parent.Tag, previous[i]);
                }
            }

            ComputeControlsHeight();
        }

        void buttonDown_Click(object sender, EventArgs e)
        {
            VButton b = (VButton)sender;
            // The button's parent is the group box, whose Tag is its position.
            int o = (int)b.Parent.Tag;

            if (o < _LastOrder - 1)
            {
                b.Parent.Tag = o + 1; 
                Control ctrl=_ItemsByOrder[o+1];
                // Controls[0] is the wrapped control because it was added to the box before the
                // buttons. With three items and o = 1, the items at positions 1 and 2 trade keys
                // and Tags.
                _ItemsByOrder[o+1]=b.Parent.Controls[0];
                _ItemsByOrder[o]=ctrl;
                ctrl.Parent.Tag=o;

                ComputeControlsHeight();

                if (OrderChanged != null)
                    OrderChanged(this, new EventArgs());
            }
        }

        void buttonUp_Click(object sender, EventArgs e)
        {
            VButton b = (VButton)sender;
            int o = (int)b.Parent.Tag;

            // The top item has no position above it, so the click does nothing.
            if (o > 0)
            {
                b.Parent.Tag = o - 1;
                Control ctrl = _ItemsByOrder[o - 1];
                _ItemsByOrder[o - 1] = b.Parent.Controls[0];
                _ItemsByOrder[o] = ctrl;
                ctrl.Parent.Tag = o;
                ComputeControlsHeight();

                if (OrderChanged != null)
                    OrderChanged(this, new EventArgs());
            }
        }

        public void RemoveItem(string Title)
        {

            if (_ItemsByTitle.ContainsKey(Title))
            {
                Control ctrl = _ItemsByTitle[Title];
                // The position is read before the box is removed from this control.
                int o = (int)ctrl.Parent.Tag;
                Controls.Remove(ctrl.Parent);
                _ItemsByTitle.Remove(Title);
                _ItemsByOrder.Remove(o);
                // Shifts each later item down one key to keep keys contiguous; removing position 1
                // of 4 moves 2 to 1 and 3 to 2, then _LastOrder becomes 3.
                for(int i=o+1; i<_LastOrder;i++)
                {
                    Control tmp = _ItemsByOrder[i];
                    _ItemsByOrder.Remove(i);
                    _ItemsByOrder.Add(i - 1, tmp);
                    tmp.Parent.Tag = i - 1;
                }
                _LastOrder--;

                ComputeControlsHeight();
            }   
        }

        /// <summary>
        /// Same swap as the up arrow, found by title; an unknown title or the top item does
        /// nothing.
        /// </summary>
        public void UpItem(string Title)
        {

            if (_ItemsByTitle.ContainsKey(Title))
            {
                Control ctrl = _ItemsByTitle[Title];
                int o = (int)ctrl.Parent.Tag;

                if (o > 0)
                {
                    Control ctrl2 = _ItemsByOrder[o - 1];
                    _ItemsByOrder[o - 1] = ctrl;
                    ctrl.Parent.Tag = o - 1;
                    _ItemsByOrder[o] = ctrl2;
                    ctrl2.Parent.Tag = o;
                    ComputeControlsHeight();

                    if (OrderChanged != null)
                        OrderChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Same swap as the down arrow, found by title; an unknown title or the bottom item does
        /// nothing.
        /// </summary>
        public void DownItem(string Title)
        {

            if (_ItemsByTitle.ContainsKey(Title))
            {
                Control ctrl = _ItemsByTitle[Title];
                int o = (int)ctrl.Parent.Tag;

                if (o < _LastOrder-1)
                {
                    Control ctrl2 = _ItemsByOrder[o + 1];
                    _ItemsByOrder[o + 1] = ctrl;
                    ctrl.Parent.Tag = o + 1;
                    _ItemsByOrder[o] = ctrl2;
                    ctrl2.Parent.Tag = o;
                    ComputeControlsHeight();

                    if (OrderChanged != null)
                        OrderChanged(this, new EventArgs());
                }
            }
        }

        public List<string> GetTitlesByOrder()
        {
            List<string> titles = new List<string>();

            for (int t = 0; t < _LastOrder; t++)
                titles.Add(_ItemsByOrder[t].Parent.Text);
            return titles;
        }

        void ComputeControlsHeight()
        {
            if (_ItemsByOrder.Count == 0)
                return;

            // Integer division: a height of 397 with 3 items gives 132 per box, leaving 1 pixel
            // unused at the bottom.
            int height=Height/_ItemsByOrder.Count;

            int pos = _Margin/2;
            for (int c = 0; c < _LastOrder; c++)
            {
                Control ctrl = _ItemsByOrder[c];
                ctrl.Parent.Height = height;
                // The wrapped control is kept 22 pixels shorter than its box.
                ctrl.Height = height - 22;
                ctrl.Invalidate();
                ctrl.Parent.Location = new System.Drawing.Point(_Margin, pos);
                pos += height;
            }
        }

        /// <summary>
        /// Each resize spreads the boxes over the new height.
        /// </summary>
        private void VControlSorter_Resize(object sender, EventArgs e)
        {
            ComputeControlsHeight();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Wires Resize so the layout follows size changes.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Name = "VControlSorter";
            this.Size = new System.Drawing.Size(326, 397);
            this.Resize += new EventHandler(this.VControlSorter_Resize);
            this.ResumeLayout(false);
        }
    }
}
