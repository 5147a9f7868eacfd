namespace EmbeddedHttpServer.Core
{
    using System.Threading.Tasks;

    /// <summary>
    /// Ressource dont la réponse est produite par une méthode
    /// </summary>
    public class HttpResourceFromCallback : HttpResource
    {
        /// <summary>
        /// Méthode qui produit la réponse
        /// </summary>
        public delegate void HttpCallback(HttpResponse response);

        private readonly HttpCallback _Callback;

        /// <summary>
        /// Construire une ressource servie par une méthode
        /// </summary>
        /// <param name="path">chemin, éventuellement avec jokers</param>
        /// <param name="callback">méthode qui produit la réponse</param>
        public HttpResourceFromCallback(string path, HttpCallback callback) : base(path)
        {
            _Callback = callback;
        }

        public override Task ExecuteAsync(HttpResponse response)
        {
            _Callback(response);
            return Task.CompletedTask;
        }
    }
}
