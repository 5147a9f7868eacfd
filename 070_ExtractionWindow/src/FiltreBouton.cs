using System;
using System.Drawing;
using Filters;
using MelnoBex;

namespace ExtractionWindow
{
    /// <summary>
    /// Bouton de filtre : shows whether its FilterComponent holds a filter of the user. The
    /// window that edits filters is not in the tree; a click on the button while a filter is set
    /// removes it, and SelectedFilter tells the owner the filter changed.
    /// </summary>
    public class FiltreBouton : VUserControl
    {
        public enum FilterButtonType
        {
            Standard,
            Compact,
        }

        private readonly VButton _Button = new VButton();

        public FiltreBouton()
        {
            _Button.Dock = System.Windows.Forms.DockStyle.Fill;
            _Button.Click += (sender, e) => OnClickFiltre();
            Controls.Add(_Button);
            Size = new Size(97, 33);
            MiseAJour();
        }

        public event EventHandler SelectedFilter;

        public FilterButtonType ButtonType { get; set; } = FilterButtonType.Standard;

        private FilterComponent _FilterComponent;
        public FilterComponent FilterComponent
        {
            get { return _FilterComponent; }
            set { _FilterComponent = value; MiseAJour(); }
        }

        /// <summary>
        /// The user has a filter in FilterComponent.
        /// </summary>
        public bool IsFiltre
        {
            get { return _FilterComponent != null && _FilterComponent.RAWFilter.Count > 0; }
        }

        private void OnClickFiltre()
        {
            if (!IsFiltre)
                return;
            _FilterComponent.XMLFilter = "";
            MiseAJour();
            SelectedFilter?.Invoke(this, EventArgs.Empty);
        }

        private void MiseAJour()
        {
            _Button.Text = IsFiltre ? LoadResources.LoadPack.Translate("Filtré") : LoadResources.LoadPack.Translate("Filtre");
        }
    }
}
