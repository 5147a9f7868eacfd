namespace WebServiceCore.RestApi
{
    using System.IO;
    using System.Net;
    using System.Xml.Serialization;
    using EmbeddedHttpServer.Core;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    /// <summary>
    /// Ecrit un objet en JSON ou en XML dans une réponse d'API REST
    /// </summary>
    internal static class RestApiSerializer
    {
        /// <summary>
        /// Le format demandé par l'appelant : XML si l'en-tête Accept vaut application/xml, JSON sinon
        /// </summary>
        public static ReturnDataCoding GetCoding(HttpRequest request)
        {
            return request.Accept == "application/xml" ? ReturnDataCoding.XML : ReturnDataCoding.JSON;
        }

        /// <summary>
        /// Sérialiseur JSON des réponses : dates ISO, texte indenté, énumérations en texte si l'agent de l'appelant
        /// contient « enum_as_str; »
        /// </summary>
        public static JsonSerializer CreateJsonSerializer(HttpRequest request)
        {
            var serializer = new JsonSerializer();
            serializer.DateFormatHandling = DateFormatHandling.IsoDateFormat;
            serializer.Formatting = Formatting.Indented;
            if (request.UserAgent.Contains("enum_as_str;"))
            {
                serializer.Converters.Add(new StringEnumConverter());
            }
            return serializer;
        }

        /// <summary>
        /// Configure la réponse avec l'objet sérialisé dans le format donné
        /// </summary>
        public static void Write(HttpResponse response, HttpStatusCode code, ReturnDataCoding coding, object result)
        {
            if (coding == ReturnDataCoding.XML)
            {
                using (Stream stream = response.ConfigureResponseStream("text/xml; charset=utf-8", code))
                {
                    new XmlSerializer(result?.GetType() ?? typeof(RestApiError)).Serialize(stream, result);
                }
            }
            else
            {
                using (var writer = new StreamWriter(response.ConfigureResponseStream("application/json; charset=utf-8", code)))
                {
                    CreateJsonSerializer(response.Request).Serialize(writer, result);
                }
            }
        }
    }
}
