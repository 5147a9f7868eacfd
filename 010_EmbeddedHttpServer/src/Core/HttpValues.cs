namespace EmbeddedHttpServer.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Valeurs nommées d'une requête (paramètres, en-têtes, cookies). Les noms ne tiennent pas compte de la casse.
    /// </summary>
    public class HttpValues
    {
        private readonly Dictionary<string, List<string>> _Values = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Première valeur portant ce nom, null s'il n'y en a pas
        /// </summary>
        public string this[string name]
        {
            get
            {
                return (name != null && _Values.TryGetValue(name, out List<string> values)) ? values[0] : null;
            }
        }

        /// <summary>
        /// Les noms présents
        /// </summary>
        public string[] AllKeys => _Values.Keys.ToArray();

        /// <summary>
        /// Nombre de noms présents
        /// </summary>
        public int Count => _Values.Count;

        /// <summary>
        /// Toutes les valeurs portant ce nom, null s'il n'y en a pas
        /// </summary>
        public string[] GetValues(string name)
        {
            return (name != null && _Values.TryGetValue(name, out List<string> values)) ? values.ToArray() : null;
        }

        /// <summary>
        /// Ajoute une valeur
        /// </summary>
        public void Add(string name, string value)
        {
            if (!_Values.TryGetValue(name, out List<string> values))
            {
                _Values[name] = values = new List<string>();
            }
            values.Add(value);
        }

        /// <summary>
        /// Lit des valeurs encodées pour une URL (a=1&amp;b=2), le « + » valant une espace
        /// </summary>
        public static HttpValues ParseUrlEncoded(string data, HttpValues values = null)
        {
            values = values ?? new HttpValues();
            if (string.IsNullOrEmpty(data))
            {
                return values;
            }

            foreach (string pair in data.TrimStart('?').Split('&'))
            {
                if (pair == "")
                {
                    continue;
                }
                int eq = pair.IndexOf('=');
                string name = eq < 0 ? pair : pair.Substring(0, eq);
                string value = eq < 0 ? "" : pair.Substring(eq + 1);
                values.Add(Uri.UnescapeDataString(name.Replace('+', ' ')), Uri.UnescapeDataString(value.Replace('+', ' ')));
            }
            return values;
        }
    }
}
