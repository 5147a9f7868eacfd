using System;
using System.ComponentModel;

namespace TemplateObjet.ParamsControl.TypeParametre
{
    /// <summary>
    /// Base of the option groups held in the settings: a property grid shows such a group as an
    /// entry that unfolds into its properties.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public abstract class AutoObject
    {
        /// <summary>
        /// Empty, so that a folded group shows no text beside its name.
        /// </summary>
        public override string ToString()
        {
            return "";
        }
    }
}
