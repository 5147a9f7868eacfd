using System;
using System.ComponentModel;

namespace AvTextBox
{
    /// <summary>
    /// The row chosen in the lookup (its number), and the check that one is.
    /// </summary>
    public partial class AvRechFile
    {
        /// <summary>
        /// Number of the row chosen, "" for none.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string Choix
        {
            get { return ChoixNo; }
            set { ChoixNo = value ?? ""; }
        }

        /// <summary>
        /// Number of the row chosen, null for none.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public long? NextGenChoix
        {
            get { long no; return long.TryParse(Choix, out no) ? no : (long?)null; }
            set { Choix = value?.ToString() ?? ""; }
        }

        /// <summary>
        /// Raised when a row is validated as the choice.
        /// </summary>
        public event EventHandler AvValidated;

        /// <summary>
        /// Raised when the choice is validated empty.
        /// </summary>
        public event EventHandler AvNonValidated;

        /// <summary>
        /// Empties the lookup.
        /// </summary>
        public void ResetObject()
        {
            Choix = "";
            Text = "";
        }

        /// <summary>
        /// Validates the current choice as if the user had: DataValidated, then AvValidated or
        /// AvNonValidated.
        /// </summary>
        public void OnDataChanged()
        {
            Valider();
            if (Choix != "")
                AvValidated?.Invoke(this, EventArgs.Empty);
            else
                AvNonValidated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// False when no row is chosen; Show marks the lookup with "Ce champ doit être renseigné".
        /// </summary>
        public bool CheckMustExist(bool Show = true)
        {
            if (Choix != "")
                return true;
            if (Show)
                new AvForm.VCtrlHotSpot(this, 150994945);
            return false;
        }
    }
}
