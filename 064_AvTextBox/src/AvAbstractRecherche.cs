using System;
using MelnoBex;

namespace AvTextBox
{
    /// <summary>
    /// Base of the search boxes: a box whose choice is the reference of a row found in the base.
    /// </summary>
    public abstract class AvAbstractRecherche : VUserControl
    {
        /// <summary>
        /// Handler of a click on the box's search button.
        /// </summary>
        public delegate void OnClick_vBRecherche(object sender, EventArgs e);
    }
}
