namespace EmbeddedHttpServer.Core
{
    using System.IO;
    using System.Net;
    using System.Reflection;
    using System.Threading.Tasks;
    using EmbeddedHttpServer.Constants;
    using EmbeddedHttpServer.Exceptions;

    /// <summary>
    /// Ressource servie depuis une ressource incorporée d'un assembly
    /// </summary>
    public class HttpResourceFromManifest : HttpResource
    {
        private readonly string _ResourceName;
        private readonly Assembly _Assembly;
        private readonly string _ContentType;
        private readonly bool _UseCache;
        private readonly HttpZipTransferPolicy _ZipPolicy;

        /// <summary>
        /// Construire une ressource servie depuis une ressource incorporée
        /// </summary>
        /// <param name="path">chemin, éventuellement avec jokers</param>
        /// <param name="resourceName">nom de la ressource incorporée</param>
        /// <param name="assembly">assembly qui la contient, celui de l'appelant s'il n'est pas donné</param>
        /// <param name="contentType">type du contenu, déduit de l'extension du nom s'il n'est pas donné</param>
        /// <param name="useCache">vrai pour autoriser le client à garder la ressource en cache une journée</param>
        /// <param name="zipPolicy">politique de compression</param>
        public HttpResourceFromManifest(string path, string resourceName, Assembly assembly = null, string contentType = null, bool useCache = false,
            HttpZipTransferPolicy zipPolicy = HttpZipTransferPolicy.Auto) : base(path)
        {
            _ResourceName = resourceName;
            _Assembly = assembly ?? Assembly.GetCallingAssembly();
            _ContentType = contentType ?? GetContentTypeFromFileExtension(System.IO.Path.GetExtension(resourceName));
            _UseCache = useCache;
            _ZipPolicy = zipPolicy;
        }

        public override Task ExecuteAsync(HttpResponse response)
        {
            Stream stream = _Assembly.GetManifestResourceStream(_ResourceName);
            if (stream == null)
            {
                throw new HttpErrorException(HttpStatusCode.NotFound);
            }
            response.ZipPolicy = _ZipPolicy;
            response.ConfigureResponseStream(stream, _ContentType, HttpStatusCode.OK);
            if (_UseCache)
            {
                response.MaxAge = 24 * 3600;
            }
            return Task.CompletedTask;
        }
    }
}
