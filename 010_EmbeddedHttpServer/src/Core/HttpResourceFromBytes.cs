namespace EmbeddedHttpServer.Core
{
    using System.Net;
    using System.Threading.Tasks;

    /// <summary>
    /// Ressource servie depuis un contenu en mémoire (fichiers lus dans une archive zip)
    /// </summary>
    internal class HttpResourceFromBytes : HttpResource
    {
        private readonly byte[] _Content;
        private readonly string _ContentType;

        public HttpResourceFromBytes(string path, byte[] content, string contentType) : base(path)
        {
            _Content = content;
            _ContentType = contentType;
        }

        public override Task ExecuteAsync(HttpResponse response)
        {
            response.ConfigureResponseBytes(_Content, _ContentType, HttpStatusCode.OK);
            return Task.CompletedTask;
        }
    }
}
