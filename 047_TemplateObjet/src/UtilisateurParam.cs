using System;
using System.Collections.Concurrent;

namespace TemplateObjet
{
    /// <summary>
    /// Comfort settings of one user (window sizes, display options...), grouped by the screen or
    /// object they belong to. They are kept for the life of the program.
    /// </summary>
    public class UtilisateurParam
    {
        readonly ConcurrentDictionary<string, string> _Values = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// The user the settings belong to.
        /// </summary>
        public string User { get; private set; }

        public UtilisateurParam(string user)
        {
            User = user;
        }

        /// <summary>
        /// The value kept for this owner and key, or defaultValue when none was set.
        /// </summary>
        public string GetParam(string owner, string key, string defaultValue)
        {
            string value;
            return _Values.TryGetValue(owner + "|" + key, out value) ? value : defaultValue;
        }

        public void SetParam(string owner, string key, string value)
        {
            _Values[owner + "|" + key] = value;
        }
    }
}
