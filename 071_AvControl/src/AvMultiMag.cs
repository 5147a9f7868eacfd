using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using LienSGBDM;
using MelnoBex;
using RepGestionSQL;
using TemplateObjet;

namespace AvControl
{
    /// <summary>
    /// Choice of several stores among those in service (magasin), by number. The list is read
    /// from the client's database the first time it is needed; BrowseGenerated is raised once it
    /// is read. A selection given before that is applied when it is read.
    /// </summary>
    public class AvMultiMag : VUserControl
    {
        readonly CheckedListBox _List = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
        readonly List<string> _Numbers = new List<string>();
        List<string> _Selection = new List<string>();
        bool _Generated;

        public event EventHandler BrowseGenerated;

        /// <summary>
        /// Filter the list is linked to (none: every store in service).
        /// </summary>
        [Browsable(false)]
        [DefaultValue(null)]
        public object LiaisonFiltre { get; set; }

        public AvMultiMag()
        {
            Controls.Add(_List);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Generate();
        }

        /// <summary>
        /// Reads the stores once the client is linked to its database.
        /// </summary>
        private void Generate()
        {
            if (_Generated || SGBDM.ListeConnexions == null)
                return;
            _Generated = true;
            var rows = new List<KeyValuePair<string, string>>();
            new SQLDirectReader(SGBDM.ListeConnexions, "SELECT no_magasin, code_magasin, nom FROM magasin WHERE quarantaine = 0 ORDER BY code_magasin")
                .OnData((reader, result) =>
                {
                    while (result.DataReader.Read())
                        rows.Add(new KeyValuePair<string, string>(Convert.ToString(result.DataReader.GetValue(0)),
                            Convert.ToString(result.DataReader.GetValue(1)) + " - " + result.DataReader.GetString(2)));
                })
                .Execute(new ProgressTraitment());
            _List.Items.Clear();
            _Numbers.Clear();
            foreach (var row in rows)
            {
                _Numbers.Add(row.Key);
                _List.Items.Add(row.Value, _Selection.Contains(row.Key));
            }
            BrowseGenerated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Selects every store.
        /// </summary>
        public void SelectTousMagasin()
        {
            Generate();
            _Selection = new List<string>(_Numbers);
            for (int i = 0; i < _List.Items.Count; i++)
                _List.SetItemChecked(i, true);
        }

        /// <summary>
        /// Selects the stores of the list (numbers), and only them.
        /// </summary>
        public void IncludeListMags(List<string> Magasins)
        {
            Generate();
            _Selection = new List<string>(Magasins ?? new List<string>());
            for (int i = 0; i < _List.Items.Count; i++)
                _List.SetItemChecked(i, _Selection.Contains(_Numbers[i]));
        }

        /// <summary>
        /// Numbers of the stores selected.
        /// </summary>
        public List<string> GetListMags()
        {
            if (!_Generated)
                return new List<string>(_Selection);
            var result = new List<string>();
            for (int i = 0; i < _List.Items.Count; i++)
                if (_List.GetItemChecked(i))
                    result.Add(_Numbers[i]);
            return result;
        }
    }
}
