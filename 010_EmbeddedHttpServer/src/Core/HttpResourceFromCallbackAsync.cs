namespace EmbeddedHttpServer.Core
{
    using System.Threading.Tasks;

    /// <summary>
    /// Ressource dont la réponse est produite par une méthode asynchrone
    /// </summary>
    public class HttpResourceFromCallbackAsync : HttpResource
    {
        /// <summary>
        /// Méthode asynchrone qui produit la réponse
        /// </summary>
        public delegate Task HttpCallbackAsync(HttpResponse response);

        private readonly HttpCallbackAsync _Callback;

        /// <summary>
        /// Construire une ressource servie par une méthode asynchrone
        /// </summary>
        /// <param name="path">chemin, éventuellement avec jokers</param>
        /// <param name="callback">méthode asynchrone qui produit la réponse</param>
        public HttpResourceFromCallbackAsync(string path, HttpCallbackAsync callback) : base(path)
        {
            _Callback = callback;
        }

        public override Task ExecuteAsync(HttpResponse response)
        {
            return _Callback(response);
        }
    }
}
