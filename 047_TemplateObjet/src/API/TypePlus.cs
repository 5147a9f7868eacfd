using System;

namespace TemplateObjet.API
{
    /// <summary>
    /// Helpers on types.
    /// </summary>
    public static class TypePlus
    {
        /// <summary>
        /// True when type is parent, derives from it or implements it.
        /// </summary>
        public static bool Herites(Type type, Type parent)
        {
            return type != null && parent != null && parent.IsAssignableFrom(type);
        }
    }
}
