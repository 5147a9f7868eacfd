namespace TemplateObjet.ParamsControl
{
    /// <summary>
    /// Description of one parameter: its key, its texts, its type, its default value and where
    /// it is stored.
    /// </summary>
    public class Param
    {
        /// <summary>
        /// Group the parameter is shown in, for example "Network".
        /// </summary>
        public string Category { get; private set; }

        /// <summary>
        /// Key of the parameter, by which values are read and written.
        /// </summary>
        public string Name { get; private set; }

        public string Title { get; private set; }
        public ParamType Type { get; private set; }

        /// <summary>
        /// Value in force until one is set; its type is the type of the values.
        /// </summary>
        public object DefaultValue { get; private set; }

        public ParamLocation SaveMethod { get; private set; }
        public string Description { get; private set; }

        public Param(string category, string name, string title, ParamType type, object defaultValue, ParamLocation saveMethod, string description)
        {
            Category = category;
            Name = name;
            Title = title;
            Type = type;
            DefaultValue = defaultValue;
            SaveMethod = saveMethod;
            Description = description;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
