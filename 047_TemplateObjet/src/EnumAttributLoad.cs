using System;
using System.ComponentModel;

namespace TemplateObjet
{
    /// <summary>
    /// Read by EnumDescription.ReturnIcon from enum fields.
    /// </summary>
    public class IconAttribute : Attribute
    {
        public string IconName = "";
        public IconAttribute(string IconName) { this.IconName = IconName; }

    }

    /// <summary>Uses this attribute if it's not afficable in the database</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class EnumDisplayNameAttribute : DisplayNameAttribute
    {
        /// <summary>
        /// The display text is passed unchanged to DisplayNameAttribute.
        /// </summary>
        public EnumDisplayNameAttribute(string data) : base(data) { }
    }

}
