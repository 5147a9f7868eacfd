/*
 * Lets a type-descriptor consumer turn a SerializableXml object into its XML string and back,
 * through the class's own ToXml and LoadFromXMLWithError.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace TemplateObjet
{
    /// <summary>
    /// Convertisseur d'un SerializableXml vers et depuis son texte XML (used, for example, by
    /// Json.NET to store such an object as one string).
    /// </summary>
    public class XmlConvertor<T> : TypeConverter where T : SerializableXml<T>
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var xml = value as string;
            if (xml != null)
                return xml == "" ? null : SerializableXml<T>.LoadFromXMLWithError(xml);
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
                return value == null ? "" : SerializableXml<T>.ToXml((T)value);
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
