using System;
using System.ComponentModel;
using System.Windows.Forms;
using Parametre;
using TemplateObjet;

namespace MelnoBex
{
    /// <summary>
    /// Numeric box with a whole-number view of its value; it raises DataChanged on every change of
    /// Value.
    /// </summary>
    public class VNumericUpDown : NumericUpDown, IHotModifiableCtrl, IUpdateIU
    {
        public VNumericUpDown()
        {
            ValueChanged += (sender, e) => OnDataChanged();
        }

        /// <summary>
        /// The value as a whole number; a value set outside Minimum..Maximum is brought back to
        /// the nearest bound.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int ValueInt
        {
            get { return (int)Value; }
            set { Value = Math.Max(Minimum, Math.Min(Maximum, value)); }
        }

        [Description("Evénement produit lorsque la valeur principale du contrôle change")]
        [Category("Polaris Event")]
        [Browsable(true)]
        public event EventHandler DataChanged = null;

        public void OnDataChanged()
        {
            if (DataChanged != null) DataChanged(this, EventArgs.Empty);
        }

        public void SelectToCorrect()
        {
            Select(0, Text.Length);
            Focus();
        }

        public virtual void UpdateIU(UserConfort UserConfort)
        {
            if (Params.DesignMode || CurrentUser.Params == null || CurrentUser.Params.LocalComportement.Theme.ParamsFontFenetre == null)
                return;
            Font = CurrentUser.Params.LocalComportement.Theme.ParamsFontFenetre;
            ForeColor = CurrentUser.Params.LocalComportement.Theme.ParamsCouleurSaisie;
        }
    }
}
