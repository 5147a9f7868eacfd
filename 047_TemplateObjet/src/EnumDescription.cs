/*
 * Looks up attributes placed on enum members through reflection. The value's runtime type gives
 * the enum type, Enum.GetName gives the member name, and the FieldInfo of that name gives its
 * custom attributes. Description and Category texts go through LoadPack.Translate. A missing
 * attribute or any failure in the lookup falls back to the value's ToString or to an empty string,
 * depending on the method, so reflection exceptions do not reach the caller. Overloads without a
 * CultureInfo forward LoadPack.CurrentCulture.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Globalization;
using LoadResources;

namespace TemplateObjet
{
	/// <summary>
    /// Classe regroupant les méthodes permettant de retourner les Descriptions associés à des types Enum
    /// </summary>
    public static class EnumDescription
	{
        public static string ReturnDescription(Object value) { return ReturnDescription(LoadPack.CurrentCulture, value); }
        /// <summary>
        /// Extension form, so any enum value can call it directly. The cast to Object selects the
        /// CultureInfo overload instead of calling this one again.
        /// </summary>
        public static string ReturnDescription(this Enum value) { return ReturnDescription(LoadPack.CurrentCulture, (Object)value); }
        /// <summary>
        /// Keeps only the first matching attribute, and gives null when none is found or when the
        /// lookup failed.
        /// </summary>
        public static Object ReturnAttribute(Type AttributeType, Object value)
        {
            Object[] attr = ReturnAttributes(AttributeType, value);
            if (attr != null && attr.Length != 0)
                return attr[0];
            return null;
        }
        public static Object[] ReturnAttributes(Type AttributeType, Object value)
        {
            try
            {
                Type ent = value.GetType();
                // GetName yields null for a value that matches no named member, such as a
                // combination of flags; GetField(null) then throws and the catch returns null. A
                // value that is not an enum fails inside GetName and ends the same way.
                string valueString = System.Enum.GetName(ent, value);
                // With inherit set to false, only attributes declared directly on the enum field
                // are returned.
                return ent.GetField(valueString).GetCustomAttributes(AttributeType, false);
            }
            catch { return null; }
        }
        public static string ReturnDescription(CultureInfo Culture, Object value)
        {
            try
            {
                Type ent = value.GetType();
                string valueString = System.Enum.GetName(ent, value);
                Object[] attr = ent.GetField(valueString).GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (attr.Length != 0)
                    return LoadPack.Translate(((DescriptionAttribute)attr[0]).Description);
                // Without a DescriptionAttribute the member name is returned; for example, a
                // member Open with no attribute yields "Open".
                return value.ToString();
            }
            catch { return value.ToString(); }
        }
        /// <summary>
        /// The enum type is passed explicitly, so value may also be a number of the underlying
        /// type. For example, (typeof(MyEnum), 2) describes the member whose value is 2 and falls
        /// back to "2" when no member has that value.
        /// </summary>
        public static string ReturnDescription(Type type, Object value)
        {
            try
            {
                string valueString = System.Enum.GetName(type, value);
                Object[] attr = type.GetField(valueString).GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (attr.Length != 0)
                    return LoadPack.Translate(((DescriptionAttribute)attr[0]).Description);
                return value.ToString();
            }
            catch { return value.ToString(); }
        }
        /// <summary>
        /// Same lookup as ReturnDescription, but it gives "" instead of the member name, so a
        /// caller can tell whether a description exists.
        /// </summary>
        public static string ReturnDescriptionIfExists(CultureInfo Culture, Object value)
        {
            try
            {
                Type ent = value.GetType();
                string valueString = System.Enum.GetName(ent, value);
                Object[] attr = ent.GetField(valueString).GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (attr != null && attr.Length != 0)
                    return LoadPack.Translate(((DescriptionAttribute)attr[0]).Description);
                return "";
            }
            catch { return ""; }
        }
        public static string ReturnCategory(Object value) { return ReturnCategory(LoadPack.CurrentCulture, value); }
        /// <summary>
        /// Reads the CategoryAttribute text, translated, or "" when the member has none or the
        /// lookup fails.
        /// </summary>
        public static string ReturnCategory(CultureInfo Culture, Object value)
        {
            try
            {
                Type ent = value.GetType();
                string valueString = System.Enum.GetName(ent, value);
                Object[] attr = ent.GetField(valueString).GetCustomAttributes(typeof(CategoryAttribute), false);
                if (attr.Length != 0)
                    return LoadPack.Translate(((CategoryAttribute)attr[0]).Category);
                return "";
            }
            catch { return ""; }
        }
        /// <summary>
        /// The icon name is returned as written in the attribute, without translation.
        /// </summary>
        public static string ReturnIcon(Object value)
        {
            try
            {
                Type ent = value.GetType();
                string valueString = System.Enum.GetName(ent, value);
                Object[] attr = ent.GetField(valueString).GetCustomAttributes(typeof(IconAttribute), false);
                if (attr != null && attr.Length != 0)
                    return ((IconAttribute)attr[0]).IconName;
                return "";
            }
            catch { return ""; }
        }
        public static string[] ReturnDescriptions(Type type) { return ReturnDescriptions(LoadPack.CurrentCulture, type); }
        public static string[] ReturnDescriptions(CultureInfo Culture, Type type)
        {
            var list = Enum.GetValues(type);
            var result = new List<string>();
            foreach (var item in list)
                result.Add(ReturnDescription(Culture, item));
            // Sorting happens after translation, so the order follows the translated texts and not
            // the declaration or numeric order of the members.
            result.Sort();
            return result.ToArray();
        }

    }
}
