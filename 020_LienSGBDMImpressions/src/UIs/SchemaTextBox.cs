using System;
using System.ComponentModel;
using MelnoBex;

namespace LienSGBDM.UIs
{
    /// <summary>
    /// Text box of a column (Champs) of the fiche's table (FileSchema). DataChanged is raised on
    /// every change of its text.
    /// </summary>
    public class SchemaTextBox : VTextBox
    {
        /// <summary>
        /// What the box shows of its column's value: nothing more (Vide) or all of it (Tout).
        /// </summary>
        public enum TAffichage
        {
            Vide,
            Tout,
        }

        public SchemaTextBox()
        {
            TextChanged += (sender, e) => OnDataChanged();
        }

        [DefaultValue("")]
        public string Champs { get; set; } = "";

        [DefaultValue(null)]
        public FileSchema FileSchema { get; set; }

        [DefaultValue(TAffichage.Vide)]
        public TAffichage Affichage { get; set; }
    }
}
