/*
 * Shows a folder path in a text box that fills the control, with a narrow button docked at its
 * right. The button opens a folder picker and writes the chosen folder back into the box.
 */
using System.ComponentModel;
using System.Windows.Forms;
using LoadResources;
using MelnoBex;

namespace AvTextBox
{
    /// <summary>
    /// A folder path typed in, or chosen with the button beside it.
    /// </summary>
    public class AvRepertoire : VUserControl
    {
        readonly TextBox _Path = new TextBox { Dock = DockStyle.Fill };
        readonly Button _Choose = new Button { Dock = DockStyle.Right, Width = 24, Text = "..." };

        public AvRepertoire()
        {
            Controls.Add(_Path);
            // The box is added before the button, so the right-docked button takes its strip and
            // the box fills the rest.
            Controls.Add(_Choose);
            _Choose.Click += (s, e) =>
            {
                // The picker starts at the typed path and is owned by the containing form; only OK
                // changes the text.
                using (var dialog = new FolderBrowserDialog { SelectedPath = _Path.Text, Description = LoadPack.Translate("Choisir un dossier") })
                    if (dialog.ShowDialog(FindForm()) == DialogResult.OK)
                        _Path.Text = dialog.SelectedPath;
            };
        }

        [DefaultValue("")]
        public string Repertoire
        {
            get { return _Path.Text; }
            // Null is stored as an empty string, matching the designer default.
            set { _Path.Text = value ?? ""; }
        }
    }
}
