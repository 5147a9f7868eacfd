/*
 * Provides the descriptors and converters that let a property grid show and edit
 * OptionClassification values. OptionClassificationPropertyDescriptor stands for one dictionary
 * entry. Reading it wraps the entry in an OptionClassificationDisplayAdapter, and writing it
 * stores the adapter's Value back under the same key. The display adapter exposes each public,
 * read/write, non-indexed property of OptionClassification through
 * OptionClassificationValuePropertyDescriptor, which reads and writes directly on the wrapped
 * object and keeps Key read-only. When an entry is wrapped, its Options array is rewritten into an
 * unescaped form; EscapeValueOptions performs the reverse transformation, producing quoted,
 * lowercased, encoded strings.
 */
using static norteRo.Metier.BaseSetup.MetierClassification;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;

namespace BaseSetup
{
    internal sealed class OptionClassificationPropertyDescriptor : PropertyDescriptor
    {
        /// <summary>
        /// Every entry is given ExpandableObjectConverter, so the grid shows it as an expandable
        /// node whose children come from the display adapter.
        /// </summary>
        private static readonly Attribute[] _attributes = new Attribute[] { new TypeConverterAttribute(typeof(ExpandableObjectConverter)) };
        /// <summary>
        /// This is the same dictionary instance that the grid adapter holds, so SetValue changes
        /// the caller's data.
        /// </summary>
        private readonly Dictionary<string, OptionClassification> _options;
        private readonly Dictionary<string, string> _labelsByKey;
        private readonly string _key;

        public OptionClassificationPropertyDescriptor(Dictionary<string, OptionClassification> options, Dictionary<string, string> labelsByKey, string key)
            : base(key, _attributes)
        {
            _options = options;
            _labelsByKey = labelsByKey ?? new Dictionary<string, string>();
            _key = key;
        }

        public override Type ComponentType
        {
            get { return typeof(OptionClassificationGridAdapter); }
        }

        public override bool IsReadOnly
        {
            get { return false; }
        }

        public override Type PropertyType
        {
            get { return typeof(OptionClassificationDisplayAdapter); }
        }

        public override bool CanResetValue(object component)
        {
            return false;
        }

        public override object GetValue(object component)
        {
            // Builds a new adapter on every read; a key removed from the dictionary after this
            // descriptor was created makes the indexer throw KeyNotFoundException. The adapter's
            // constructor also changes the entry itself, by setting its Key and possibly
            // unescaping its Options.
            return new OptionClassificationDisplayAdapter(_key, _options[_key], _labelsByKey);
        }

        public override void ResetValue(object component) { }

        public override void SetValue(object component, object value)
        {
            // A value that is not a display adapter is ignored, and the dictionary is left
            // unchanged.
            OptionClassificationDisplayAdapter display = value as OptionClassificationDisplayAdapter;
            if (display != null)
            {
                _options[_key] = display.Value;
            }
        }

        public override bool ShouldSerializeValue(object component)
        {
            return true;
        }

        /// <summary>
        /// The row name is the raw key; the friendlier label comes from the display adapter's
        /// ToString.
        /// </summary>
        public override string DisplayName
        {
            get { return _key; }
        }

        public override string Category
        {
            get { return "Options"; }
        }

        public override string Description
        {
            get { return _key; }
        }
    }

    internal sealed class OptionClassificationDisplayAdapter : ICustomTypeDescriptor
    {
        private readonly Dictionary<string, string> _labelsByKey;
        /// <summary>
        /// Records, for each OptionClassification instance, the Options array that was last
        /// produced by unescaping, without keeping the instance alive.
        /// </summary>
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<OptionClassification, string[]> _displayedOptions = new System.Runtime.CompilerServices.ConditionalWeakTable<OptionClassification, string[]>();

        public string Key { get; private set; }
        public OptionClassification Value { get; private set; }

        public OptionClassificationDisplayAdapter(string key, OptionClassification value, Dictionary<string, string> labelsByKey)
        {
            Key = key;
            Value = value;
            _labelsByKey = labelsByKey ?? new Dictionary<string, string>();
            // Overwrites the wrapped object's Key so that it always equals the dictionary key it
            // is stored under.
            value.Key = key;
            string[] displayed;
            // Unescapes only when the current Options array is not, by reference, the one already
            // recorded. On a first wrap nothing is recorded, so the array is unescaped; a second
            // wrap of the same array skips this step, which stops repeated unescaping on each grid
            // read.
            if (Value.Options != null && !(_displayedOptions.TryGetValue(value, out displayed) && ReferenceEquals(displayed, Value.Options)))
            {
                // Works on a clone so that the previous array is never changed in place.
                displayed = UnescapeOptions((string[])Value.Options.Clone());
                Value.Options = displayed;
                // Removes before adding because ConditionalWeakTable.Add throws when the key is
                // already present.
                _displayedOptions.Remove(value);
                _displayedOptions.Add(value, displayed);
            }
        }

        private static string[] UnescapeOptions(string[] options)
        {
            if (options == null)
            {
                return null;
            }

            for (int i = 0; i < options.Length; i++)
            {
                string option = options[i];
                // Only strings of at least two characters that start and end with a quote are
                // stripped, and all leading and trailing quotes are removed. For example, "'abc'"
                // becomes "abc" and "''x''" becomes "x", while a lone "'" is kept as it is.
                if (!string.IsNullOrEmpty(option) && option.Length > 1 && option.StartsWith("'") && option.EndsWith("'"))
                {
                    option = option.Trim().Trim(new[] { '\'' }).Trim();
                }
                // Every element goes through DecoSlash, whether or not it was quoted.
                option = RepCommon.StringSQL.DecoSlash(option);
                options[i] = option;
            }
            return options;
        }

        private static string[] EscapeOptions(string[] options)
        {
            if (options == null)
            {
                return null;
            }

            for (int i = 0; i < options.Length; i++)
            {
                string option = options[i];
                if (!string.IsNullOrEmpty(option))
                {
                    // Any surrounding spaces and quotes are stripped first, so already quoted
                    // input is not quoted twice.
                    option = option.Trim().Trim(new[] { '\'' }).Trim();
                }
                // For example, " 'Abc' " becomes "Abc", then "'" + EncodeSlash("Abc") + "'", and
                // the whole result, including the encoded part, is then lowercased.
                option = "'" + RepCommon.StringSQL.EncodeSlash(option) + "'";
                options[i] = option.ToLower();
            }
            return options;
        }

        internal static void EscapeValueOptions(OptionClassification value)
        {
            if (value == null || value.Options == null)
            {
                return;
            }

            // Assigns a new array, so it no longer matches the one recorded in _displayedOptions;
            // the next display adapter over this value will unescape it again.
            value.Options = EscapeOptions((string[])value.Options.Clone());
        }

        public AttributeCollection GetAttributes()
        {
            return TypeDescriptor.GetAttributes(this, true);
        }

        public string GetClassName()
        {
            return TypeDescriptor.GetClassName(this, true);
        }

        public string GetComponentName()
        {
            return TypeDescriptor.GetComponentName(this, true);
        }

        public TypeConverter GetConverter()
        {
            // Returns an ExpandableObjectConverter directly, so the nested parameters can always
            // be expanded in the grid.
            return new ExpandableObjectConverter();
        }

        public EventDescriptor GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(this, true);
        }

        public PropertyDescriptor GetDefaultProperty()
        {
            return null;
        }

        public object GetEditor(Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(this, editorBaseType, true);
        }

        public EventDescriptorCollection GetEvents()
        {
            return TypeDescriptor.GetEvents(this, true);
        }

        public EventDescriptorCollection GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(this, attributes, true);
        }

        public PropertyDescriptorCollection GetProperties()
        {
            return GetProperties(null);
        }

        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            // The attributes filter is ignored. Key is included whenever it is read/write, but it
            // is shown as read-only.
            PropertyDescriptor[] descriptors = typeof(OptionClassification)
                .GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0)
                .Select(p => new OptionClassificationValuePropertyDescriptor(p))
                .ToArray();
            return new PropertyDescriptorCollection(descriptors);
        }

        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            return this;
        }

        public override string ToString()
        {
            string label;
            // Gives the text shown for the entry: the mapped label when it is non-blank, otherwise
            // the key.
            return _labelsByKey.TryGetValue(Key, out label) && !string.IsNullOrWhiteSpace(label)
                ? label
                : (Key ?? string.Empty);
        }
    }

    internal sealed class OptionClassificationValuePropertyDescriptor : PropertyDescriptor
    {
        private readonly System.Reflection.PropertyInfo _propertyInfo;

        public OptionClassificationValuePropertyDescriptor(System.Reflection.PropertyInfo propertyInfo)
            : base(propertyInfo.Name, BuildAttributes(propertyInfo))
        {
            _propertyInfo = propertyInfo;
        }

        public override Type ComponentType
        {
            get { return typeof(OptionClassificationDisplayAdapter); }
        }

        public override bool IsReadOnly
        {
            // Key is matched case-insensitively. This check, BuildAttributes and SetValue all
            // treat it the same way.
            get { return string.Equals(_propertyInfo.Name, "Key", StringComparison.OrdinalIgnoreCase) || !_propertyInfo.CanWrite; }
        }

        public override Type PropertyType
        {
            get { return _propertyInfo.PropertyType; }
        }

        public override bool CanResetValue(object component)
        {
            return false;
        }

        public override object GetValue(object component)
        {
            OptionClassificationDisplayAdapter display = component as OptionClassificationDisplayAdapter;
            // Reads from the wrapped OptionClassification; any other component yields null.
            return display == null ? null : _propertyInfo.GetValue(display.Value, null);
        }

        public override void ResetValue(object component) { }

        public override void SetValue(object component, object value)
        {
            // Writes to Key are dropped, so the entry's Key stays equal to its dictionary key.
            if (string.Equals(_propertyInfo.Name, "Key", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            OptionClassificationDisplayAdapter display = component as OptionClassificationDisplayAdapter;
            if (display != null)
            {
                // OptionClassification is a reference type, since it is the key of a
                // ConditionalWeakTable, so this writes into the same object that the dictionary
                // holds.
                _propertyInfo.SetValue(display.Value, value, null);
            }
        }

        public override bool ShouldSerializeValue(object component)
        {
            return true;
        }

        public override string DisplayName
        {
            get { return Humanize(_propertyInfo.Name); }
        }

        public override string Category
        {
            get { return "Paramètres"; }
        }

        public override string Description
        {
            get { return GetDescription(_propertyInfo); }
        }

        /// <summary>
        /// Copies the property's own attributes but drops a Browsable(false) marker, so such a
        /// property is still listed. A DisplayName or Category attribute is added only if none is
        /// present, although the DisplayName and Category overrides return their own values
        /// regardless.
        /// </summary>
        private static Attribute[] BuildAttributes(System.Reflection.PropertyInfo propertyInfo)
        {
            List<Attribute> attributes = propertyInfo.GetCustomAttributes(true)
                .OfType<Attribute>()
                .Where(a => !(a is BrowsableAttribute) || ((BrowsableAttribute)a).Browsable)
                .ToList();

            if (!attributes.OfType<DisplayNameAttribute>().Any())
            {
                attributes.Add(new DisplayNameAttribute(Humanize(propertyInfo.Name)));
            }

            if (!attributes.OfType<CategoryAttribute>().Any())
            {
                attributes.Add(new CategoryAttribute("Paramètres"));
            }

            if (string.Equals(propertyInfo.Name, "Key", StringComparison.OrdinalIgnoreCase))
            {
                attributes.RemoveAll(a => a is ReadOnlyAttribute);
                attributes.Add(new ReadOnlyAttribute(true));
            }

            // Any existing converter on an array property is replaced. The collapsed text then
            // becomes a fixed word, while ArrayConverter still lets the elements be expanded.
            if (propertyInfo.PropertyType.IsArray)
            {
                attributes.RemoveAll(a => a is TypeConverterAttribute);
                attributes.Add(new TypeConverterAttribute(typeof(FriendlyArrayConverter)));
            }

            return attributes.ToArray();
        }

        private static string Humanize(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return string.Empty;
            }

            string text = value.Replace("_", " ");
            // Example: "MaxValue_ID" becomes "MaxValue ID" at the underscore step, then "Max Value
            // ID" here. The next regex splits an acronym from the word after it, turning
            // "XMLParser" into "XML Parser".
            text = Regex.Replace(text, "([a-z0-9])([A-Z])", "$1 $2");
            text = Regex.Replace(text, "([A-Z])([A-Z][a-z])", "$1 $2");
            return text.Trim();
        }

        private static string GetDescription(System.Reflection.PropertyInfo propertyInfo)
        {
            DescriptionAttribute description = propertyInfo
                .GetCustomAttributes(typeof(DescriptionAttribute), true)
                .OfType<DescriptionAttribute>()
                .FirstOrDefault();
            // A non-blank Description attribute takes precedence; otherwise the humanized property
            // name is used.
            return description != null && !string.IsNullOrWhiteSpace(description.Description)
                ? description.Description
                : Humanize(propertyInfo.Name);
        }
    }

    internal sealed class FriendlyArrayConverter : ArrayConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                // Every array shows this fixed text, whatever its length or contents; other target
                // types are handled by ArrayConverter.
                return "Tableau";
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    internal class InfoPropriete
    {
        public string Libelle { get; set; }
        public string Key { get; set; }
        public string DisplayLabel
        {
            // When Libelle is blank, the key is used as the label.
            get { return string.IsNullOrWhiteSpace(Libelle) ? Key : Libelle; }
        }
    }
}
