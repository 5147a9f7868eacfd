using Newtonsoft.Json;

namespace TemplateObjet
{
    public static class JSONExtensions
    {
        /// <summary>
        /// JSON indenté de l'objet.
        /// </summary>
        public static string ToPrettyJSON(this object value)
        {
            return JsonConvert.SerializeObject(value, Formatting.Indented);
        }

        /// <summary>
        /// JSON de l'objet, sur une ligne.
        /// </summary>
        public static string ToJSON(this object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        /// <summary>
        /// Objet T lu du JSON ; default(T) for an empty text, throws on text that is not JSON of T.
        /// </summary>
        public static T LoadFromJSON<T>(this string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
