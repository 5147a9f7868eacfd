/*
 * Edits one Arrondi rule with a numeric box for its step and an enum combo for its direction. Each
 * control writes straight into the current rule through its change handler. The Arrondi property
 * swaps in a rule and shows it, and the constructor ends by showing the default rule this way.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using MelnoBex;
using TemplateObjet;
using TemplateObjet.ParamsControl.TypeParametre;

namespace Parametrage.Controls
{
    /// <summary>
    /// Saisie d'une règle d'arrondi (Arrondi): its step and its direction.
    /// </summary>
    public class ControlArrondi : VUserControl
    {
        /// <summary>
        /// The box takes steps from its minimum, 0 by default, up to 1000, in hundredths.
        /// </summary>
        private readonly VNumericUpDown vPas = new VNumericUpDown { DecimalPlaces = 2, Increment = 0.01m, Maximum = 1000, Left = 120, Top = 8, Width = 100 };
        private readonly AvComboBoxEnum avSens = new AvComboBoxEnum { Left = 120, Top = 36, Width = 160 };
        private Arrondi _Arrondi = new Arrondi();

        public ControlArrondi()
        {
            avSens.Enumeration = typeof(Arrondi.TSens).FullName;
            Controls.Add(new VLabel { Text = "Pas", Left = 8, Top = 10, AutoSize = true });
            Controls.Add(vPas);
            Controls.Add(new VLabel { Text = "Sens", Left = 8, Top = 38, AutoSize = true });
            Controls.Add(avSens);
            vPas.ValueChanged += (sender, e) => _Arrondi.Pas = vPas.Value;
            avSens.SelectedIndexChanged += (sender, e) =>
            {
                if (avSens.SelectedItem != null)
                    _Arrondi.Sens = (Arrondi.TSens)avSens.SelectedItem;
            };
            Arrondi = _Arrondi;
        }

        /// <summary>
        /// La règle saisie; null sets the default rule.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Arrondi Arrondi
        {
            get { return _Arrondi; }
            set
            {
                // Step and direction are saved before the controls are set, because setting the
                // controls fires the handlers, which write into the new rule.
                Arrondi arrondi = value ?? new Arrondi();
                decimal pas = arrondi.Pas;
                Arrondi.TSens sens = arrondi.Sens;
                _Arrondi = arrondi;
                // The value is clamped because NumericUpDown throws outside its range, so a step
                // of 1500 shows as 1000.
                vPas.Value = Math.Max(vPas.Minimum, Math.Min(vPas.Maximum, pas));
                avSens.SelectedItem = sens;
                // Writing the saved values back undoes what the handlers wrote, so the rule keeps
                // its own step, 1500 in that example, whatever the box shows.
                _Arrondi.Pas = pas;
                _Arrondi.Sens = sens;
            }
        }
    }
}
