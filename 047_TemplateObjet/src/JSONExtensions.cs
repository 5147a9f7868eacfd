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
    }
}
