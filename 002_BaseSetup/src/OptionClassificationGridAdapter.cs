/*
 * Presents a dictionary of OptionClassification entries to a property grid, with one dynamic
 * property for each dictionary key, sorted by key. The constructor builds a map from each key to a
 * label using InfoPropriete items. GetProperties wraps each key in an
 * OptionClassificationPropertyDescriptor that receives the same Options dictionary and label map,
 * so edits made in the grid are written into that dictionary. The remaining ICustomTypeDescriptor
 * members use TypeDescriptor's default answers for this instance.
 */
using static norteRo.Metier.BaseSetup.MetierClassification;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace BaseSetup
{
    internal sealed class OptionClassificationGridAdapter : ICustomTypeDescriptor
    {
        /// <summary>
        /// Holds one label per key: the first non-blank DisplayLabel among the InfoPropriete items
        /// with that key, or else the key itself.
        /// </summary>
        private readonly Dictionary<string, string> _labelsByKey;

        public Dictionary<string, OptionClassification> Options { get; private set; }

        public OptionClassificationGridAdapter(Dictionary<string, OptionClassification> options, IEnumerable<InfoPropriete> listKey)
        {
            // A null dictionary becomes an empty one, so GetProperties returns an empty collection
            // instead of failing.
            Options = options ?? new Dictionary<string, OptionClassification>();
            // Grouping first lets duplicate keys through without ToDictionary throwing. Because
            // DisplayLabel already falls back to Key, the first item in a group usually wins. For
            // example, ("A", Libelle null) followed by ("A", Libelle "Alpha") maps "A" to "A", not
            // "Alpha".
            _labelsByKey = (listKey ?? Enumerable.Empty<InfoPropriete>())
                .GroupBy(x => x.Key)
                .ToDictionary(x => x.Key, x => x.Select(y => y.DisplayLabel).FirstOrDefault(y => !string.IsNullOrWhiteSpace(y)) ?? x.Key);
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
            return TypeDescriptor.GetConverter(this, true);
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
            // The attributes filter is ignored. Each descriptor gets the dictionary reference
            // itself, and keys are ordered with the default string comparer.
            PropertyDescriptor[] descriptors = Options
                .OrderBy(x => x.Key)
                .Select(x => new OptionClassificationPropertyDescriptor(Options, _labelsByKey, x.Key))
                .ToArray();
            return new PropertyDescriptorCollection(descriptors);
        }

        /// <summary>
        /// The descriptors are handed this adapter as their component, but they reach the data
        /// through their own dictionary reference.
        /// </summary>
        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            return this;
        }
    }
}
