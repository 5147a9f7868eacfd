/*
 * Builds a labelled editor for a VNWURL and maps it both ways through the URL property. The
 * constructor fills the protocol list and lays out one label and one field per row. The getter
 * assembles a new VNWURL from whatever the fields hold at that moment. The setter writes every
 * part back into the fields, extending the protocol list when it has to.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using LoadResources;
using MelnoBex;
using NetworkLayer.Utilitaires;

namespace AvControl
{
    /// <summary>
    /// Edits the address of a file server: protocol (ftp, ftps, sftp...), host, port, user,
    /// password and folder.
    /// </summary>
    public class FTPConfigurator : VUserControl
    {
        readonly ComboBox _Protocol = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        readonly TextBox _Host = new TextBox();
        /// <summary>
        /// A maximum of 65535, with the default minimum of 0, keeps the (ushort) cast in the getter
        /// in range.
        /// </summary>
        readonly NumericUpDown _Port = new NumericUpDown { Maximum = ushort.MaxValue };
        readonly TextBox _User = new TextBox();
        readonly TextBox _Password = new TextBox { UseSystemPasswordChar = true };
        readonly TextBox _Path = new TextBox();

        public FTPConfigurator()
        {
            _Protocol.Items.AddRange(new object[] { "ftp", "ftps", "pftp", "pftps", "sftp", "imap", "imaps" });
            // Starting on the first entry means a control never set through URL still reports ftp.
            _Protocol.SelectedIndex = 0;
            var grid = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2 };
            Add(grid, "Protocole", _Protocol);
            Add(grid, "Serveur", _Host);
            Add(grid, "Port", _Port);
            Add(grid, "Utilisateur", _User);
            Add(grid, "Mot de passe", _Password);
            Add(grid, "Dossier", _Path);
            Controls.Add(grid);
        }

        /// <summary>
        /// With two columns, each call fills one row, label on the left and field on the right, so
        /// the order of the calls in the constructor is the row order.
        /// </summary>
        private static void Add(TableLayoutPanel grid, string label, Control field)
        {
            field.Dock = DockStyle.Fill;
            grid.Controls.Add(new Label { Text = LoadPack.Translate(label), AutoSize = true });
            grid.Controls.Add(field);
        }

        /// <summary>
        /// The address as edited; setting it fills the fields (an unknown protocol is added to
        /// the list).
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public VNWURL URL
        {
            get
            {
                var url = new VNWURL();
                url.Protocol = Convert.ToString(_Protocol.SelectedItem);
                // Only the host is trimmed; user, password and folder are returned exactly as
                // typed.
                url.Host = _Host.Text.Trim();
                url.Port = (ushort)_Port.Value;
                url.User = _User.Text;
                url.Password = _Password.Text;
                url.Path = _Path.Text;
                return url;
            }
            set
            {
                if (value == null)
                    value = new VNWURL();
                // An empty protocol falls back to ftp. An unlisted one, such as http, is appended
                // so it can be selected, and it stays in the list afterwards.
                string protocol = value.Protocol == "" ? "ftp" : value.Protocol;
                if (!_Protocol.Items.Contains(protocol))
                    _Protocol.Items.Add(protocol);
                _Protocol.SelectedItem = protocol;
                _Host.Text = value.Host;
                _Port.Value = value.Port;
                _User.Text = value.User;
                _Password.Text = value.Password;
                _Path.Text = value.Path;
            }
        }
    }
}
