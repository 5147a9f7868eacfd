using System;
using System.Drawing;
using System.Windows.Forms;

namespace Listes.DragDroppers
{
    /// <summary>
    /// Deux boutons, monter et descendre, that move the selected row of Liste one place up or
    /// down; each is enabled when the selected row can move that way.
    /// </summary>
    public class BoutonSwap : UserControl
    {
        private readonly Button _Monter = new Button { Text = "\u25B2", Dock = DockStyle.Top };
        private readonly Button _Descendre = new Button { Text = "\u25BC", Dock = DockStyle.Bottom };
        private BListView _Liste;

        public BoutonSwap()
        {
            Size = new Size(20, 100);
            _Monter.Height = 40;
            _Descendre.Height = 40;
            _Monter.Click += (s, e) => Deplacer(-1);
            _Descendre.Click += (s, e) => Deplacer(1);
            Controls.Add(_Monter);
            Controls.Add(_Descendre);
            Actualise();
        }

        /// <summary>
        /// The list whose rows are moved; null for none.
        /// </summary>
        public BListView Liste
        {
            get { return _Liste; }
            set
            {
                if (_Liste != null)
                    _Liste.SelectedIndexChanged -= Liste_SelectedIndexChanged;
                _Liste = value;
                if (_Liste != null)
                    _Liste.SelectedIndexChanged += Liste_SelectedIndexChanged;
                Actualise();
            }
        }

        /// <summary>
        /// Moves the selected row by Sens places (-1 up, 1 down); nothing when it cannot.
        /// </summary>
        public void Deplacer(int Sens)
        {
            if (_Liste == null || !_Liste.SelectValide())
                return;
            int from = _Liste.SelectedIndex;
            int to = from + Sens;
            if (to < 0 || to >= _Liste.Items.Count)
                return;
            _Liste.Items.Swap(from, to);
            _Liste.SelectedIndex = to;
            Actualise();
        }

        void Liste_SelectedIndexChanged(object sender, EventArgs e)
        {
            Actualise();
        }

        void Actualise()
        {
            bool selection = _Liste != null && _Liste.SelectValide();
            _Monter.Enabled = selection && _Liste.SelectedIndex > 0;
            _Descendre.Enabled = selection && _Liste.SelectedIndex < _Liste.Items.Count - 1;
        }
    }
}
