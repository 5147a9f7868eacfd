// Stand-in for the RazorEngine template library: renders @Model.Member(.Member...) expressions
// (values encoded by the configured factory) and @@; any other Razor construct is not supported.
namespace RazorEngine.Templating
{
    using System;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using RazorEngine.Configuration;

    /// <summary>
    /// The template service
    /// </summary>
    public class RazorEngineService : IRazorEngineService
    {
        private static readonly Regex Expression = new Regex(@"@@|@Model((?:\.[A-Za-z_][A-Za-z0-9_]*)+)", RegexOptions.Compiled);

        private readonly TemplateServiceConfiguration _Configuration;

        private RazorEngineService(TemplateServiceConfiguration configuration)
        {
            _Configuration = configuration;
        }

        /// <summary>
        /// Creates a template service
        /// </summary>
        public static IRazorEngineService Create(TemplateServiceConfiguration configuration)
        {
            return new RazorEngineService(configuration);
        }

        /// <summary>
        /// Unlike RazorEngine, which compiles the template and caches it under key, this ignores
        /// modelType and viewBag, and on a null link in a member chain it passes null to the
        /// factory where Razor would throw.
        /// </summary>
        public string RunCompile(string templateSource, string key, Type modelType, object model, DynamicViewBag viewBag)
        {
            return Expression.Replace(templateSource, m =>
            {
                if (m.Value == "@@")
                {
                    return "@";
                }
                object value = model;
                foreach (string member in m.Groups[1].Value.Substring(1).Split('.'))
                {
                    if (value == null)
                    {
                        break;
                    }
                    Type type = value.GetType();
                    PropertyInfo property = type.GetProperty(member, BindingFlags.Public | BindingFlags.Instance);
                    FieldInfo field = property == null ? type.GetField(member, BindingFlags.Public | BindingFlags.Instance) : null;
                    if (property == null && field == null)
                    {
                        throw new InvalidOperationException($"{type.Name} has no member {member} (template {key})");
                    }
                    value = property != null ? property.GetValue(value) : field.GetValue(value);
                }
                return _Configuration.EncodedStringFactory.CreateEncodedString(value);
            });
        }
    }
}
