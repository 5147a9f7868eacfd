namespace EmbeddedHttpServer.Core
{
    using System;
    using System.IO;
    using System.Net;
    using System.Threading.Tasks;
    using EmbeddedHttpServer.Exceptions;

    /// <summary>
    /// Ressource servie depuis un dossier du disque : la partie du chemin demandé qui suit la partie littérale du
    /// chemin de la ressource désigne un fichier du dossier ; un dossier sert son index.html.
    /// </summary>
    public class HttpResourceFromDirectory : HttpResource
    {
        private readonly string _Directory;
        private readonly bool _UseCache;

        /// <summary>
        /// Construire une ressource servie depuis un dossier
        /// </summary>
        /// <param name="path">chemin avec jokers, par exemple /app/**</param>
        /// <param name="directory">dossier servi</param>
        /// <param name="useCache">vrai pour autoriser le client à garder les fichiers en cache une journée</param>
        public HttpResourceFromDirectory(string path, string directory, bool useCache = false) : base(path)
        {
            _Directory = System.IO.Path.GetFullPath(directory).TrimEnd(System.IO.Path.DirectorySeparatorChar);
            _UseCache = useCache;
        }

        public override Task ExecuteAsync(HttpResponse response)
        {
            string requested = Uri.UnescapeDataString(response.Request.URI.AbsolutePath);
            string relative = requested.Length > PathPrefix.Length ? requested.Substring(PathPrefix.Length) : "";
            string file = System.IO.Path.GetFullPath(System.IO.Path.Combine(_Directory, relative.TrimStart('/').Replace('/', System.IO.Path.DirectorySeparatorChar)));

            // le fichier doit être dans le dossier servi
            if (file != _Directory && !file.StartsWith(_Directory + System.IO.Path.DirectorySeparatorChar, StringComparison.Ordinal))
            {
                throw new HttpErrorException(HttpStatusCode.NotFound);
            }
            if (Directory.Exists(file))
            {
                file = System.IO.Path.Combine(file, "index.html");
            }
            if (!File.Exists(file))
            {
                throw new HttpErrorException(HttpStatusCode.NotFound);
            }

            if (!response.AssureNotModifiedOnResourceFromFilename(file))
            {
                response.ConfigureResponseFile(file, null, HttpStatusCode.OK, _UseCache ? 24 * 3600 : 0);
            }
            return Task.CompletedTask;
        }
    }
}
