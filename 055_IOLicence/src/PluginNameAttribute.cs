using System;

namespace IOLicence
{
    /// <summary>
    /// Names the plug-in that a type or an enum value belongs to.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Field | AttributeTargets.Enum, AllowMultiple = false)]
    public class PluginNameAttribute : Attribute
    {
        public readonly string PluginName;

        public PluginNameAttribute(string pluginName)
        {
            PluginName = pluginName;
        }
    }
}
