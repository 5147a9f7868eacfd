namespace EmbeddedHttpServer.Core
{
    using System.Threading.Tasks;

    /// <summary>
    /// Ressource qui redirige vers une autre adresse, en gardant les paramètres de la requête
    /// </summary>
    public class HttpResourceRedirection : HttpResource
    {
        private readonly string _Target;
        private readonly bool _Permanent;

        /// <summary>
        /// Construire une redirection
        /// </summary>
        /// <param name="path">chemin redirigé</param>
        /// <param name="target">adresse de destination</param>
        /// <param name="permanent">vrai pour une redirection permanente (301), temporaire sinon (302)</param>
        public HttpResourceRedirection(string path, string target, bool permanent = false) : base(path)
        {
            _Target = target;
            _Permanent = permanent;
        }

        public override Task ExecuteAsync(HttpResponse response)
        {
            response.ConfigureResponseRedirection(_Target + response.Request.URI.Query, _Permanent);
            return Task.CompletedTask;
        }
    }
}
