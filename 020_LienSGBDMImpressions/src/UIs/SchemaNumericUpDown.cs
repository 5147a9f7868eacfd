using System.ComponentModel;
using MelnoBex;

namespace LienSGBDM.UIs
{
    /// <summary>
    /// Amount box of a column (Champs) of the fiche's table (FileSchema): two decimals, any
    /// amount; DataChanged is raised on every change of its value.
    /// </summary>
    public class SchemaNumericUpDown : VNumericUpDown
    {
        public SchemaNumericUpDown()
        {
            DecimalPlaces = 2;
            Minimum = -999999999999m;
            Maximum = 999999999999m;
            ValueChanged += (sender, e) => OnDataChanged();
        }

        [DefaultValue("")]
        public string Champs { get; set; } = "";

        [DefaultValue(null)]
        public FileSchema FileSchema { get; set; }
    }
}
