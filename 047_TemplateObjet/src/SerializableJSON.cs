using System;
using Newtonsoft.Json;

namespace TemplateObjet
{
    /// <summary>
    /// JSON form of T through Newtonsoft.Json, with its default settings.
    /// </summary>
    [Serializable]
    public class SerializableJSON<T>
    {
        public static string ToJSON(T value)
        {
            return JsonConvert.SerializeObject(value);
        }

        /// <summary>
        /// Throws on text that is not JSON of T.
        /// </summary>
        public static T LoadFromJSON(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        public string ToJSON()
        {
            return ToJSON((T)(object)this);
        }
    }
}
