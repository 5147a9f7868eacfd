using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using MelnoBex;

namespace AvForm
{
    /// <summary>
    /// Saisie d'une date : a date picker in the profile's short date format, that raises
    /// DataChanged on every change of Date and keeps dates from DateMin on.
    /// </summary>
    public class AvDate : VUserControl
    {
        private readonly DateTimePicker _Picker = new DateTimePicker();
        private DateTime? _DateMin;

        public AvDate()
        {
            _Picker.Format = DateTimePickerFormat.Short;
            _Picker.Dock = DockStyle.Fill;
            _Picker.ValueChanged += (sender, e) => DataChanged?.Invoke(this, EventArgs.Empty);
            Controls.Add(_Picker);
            Size = new Size(100, _Picker.PreferredHeight);
        }

        /// <summary>
        /// Raised on every change of Date, by the user or by code.
        /// </summary>
        [Description("Evénement produit lorsque la valeur principale du contrôle change")]
        [Category("Polaris Event")]
        public event EventHandler DataChanged;

        /// <summary>
        /// The date entered, without its time; a date set before DateMin is brought to DateMin.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DateTime Date
        {
            get { return _Picker.Value.Date; }
            set
            {
                DateTime date = value.Date;
                if (date < _Picker.MinDate)
                    date = _Picker.MinDate;
                if (date > _Picker.MaxDate)
                    date = _Picker.MaxDate;
                _Picker.Value = date;
            }
        }

        /// <summary>
        /// First date that may be entered; null for none.
        /// </summary>
        [DefaultValue(null)]
        public DateTime? DateMin
        {
            get { return _DateMin; }
            set
            {
                _DateMin = value;
                _Picker.MinDate = value.HasValue ? value.Value.Date : DateTimePicker.MinimumDateTime;
            }
        }

        /// <summary>
        /// Puts the focus in the date, for the user to type over it.
        /// </summary>
        public void SelectAll()
        {
            _Picker.Focus();
        }
    }
}
