using System;
using System.ComponentModel;
using System.Windows.Forms;
using MelnoBex;

namespace AvControl
{
    /// <summary>
    /// Choix d'un fichier du disque: its path typed, or chosen with the "..." button.
    /// </summary>
    public class AvFichier : VUserControl
    {
        private readonly VTextBox _Text = new VTextBox { Dock = DockStyle.Fill };
        private readonly Button _Choisir = new Button { Dock = DockStyle.Right, Text = "...", Width = 30 };

        public AvFichier()
        {
            _Choisir.Click += (sender, e) =>
            {
                using (var dialog = new OpenFileDialog { FileName = Fichier })
                    if (dialog.ShowDialog(FindForm()) == DialogResult.OK)
                        Fichier = dialog.FileName;
            };
            Controls.Add(_Text);
            Controls.Add(_Choisir);
            Height = _Text.PreferredHeight;
        }

        /// <summary>
        /// Chemin du fichier choisi, "" for none.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string Fichier
        {
            get { return _Text.Text.Trim(); }
            set { _Text.Text = value ?? ""; }
        }
    }
}
