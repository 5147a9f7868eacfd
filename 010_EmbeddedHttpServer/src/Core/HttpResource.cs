namespace EmbeddedHttpServer.Core
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Ressource servie par le serveur HTTP sous un chemin. Le chemin peut contenir des jokers : « * » pour une
    /// partie de chemin (sans « / »), « ** » pour n'importe quelle suite (y compris vide).
    /// </summary>
    public abstract class HttpResource
    {
        private static readonly Dictionary<string, string> _ContentTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "html", "text/html; charset=utf-8" },
            { "htm", "text/html; charset=utf-8" },
            { "css", "text/css; charset=utf-8" },
            { "js", "application/javascript; charset=utf-8" },
            { "json", "application/json; charset=utf-8" },
            { "xml", "text/xml; charset=utf-8" },
            { "txt", "text/plain; charset=utf-8" },
            { "md", "text/markdown; charset=utf-8" },
            { "yml", "application/x-yaml" },
            { "yaml", "application/x-yaml" },
            { "csv", "text/csv; charset=utf-8" },
            { "png", "image/png" },
            { "jpg", "image/jpeg" },
            { "jpeg", "image/jpeg" },
            { "gif", "image/gif" },
            { "svg", "image/svg+xml" },
            { "ico", "image/x-icon" },
            { "webp", "image/webp" },
            { "pdf", "application/pdf" },
            { "zip", "application/zip" },
            { "gz", "application/gzip" },
            { "woff", "font/woff" },
            { "woff2", "font/woff2" },
            { "ttf", "font/ttf" },
            { "mp4", "video/mp4" },
        };

        private readonly Regex _Pattern;

        /// <summary>
        /// Chemin (éventuellement avec jokers) sous lequel la ressource est servie
        /// </summary>
        public string Path { get; private set; }

        /// <summary>
        /// Vrai si le chemin contient des jokers
        /// </summary>
        public bool IsPattern => _Pattern != null;

        /// <summary>
        /// Construire une ressource
        /// </summary>
        /// <param name="path">chemin, éventuellement avec jokers</param>
        protected HttpResource(string path)
        {
            Path = path;
            if (path.Contains("*"))
            {
                string regex = Regex.Escape(path).Replace(@"\*\*", "\u0001").Replace(@"\*", "[^/]*").Replace("\u0001", ".*");
                _Pattern = new Regex("^" + regex + "$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            }
        }

        /// <summary>
        /// Partie littérale du chemin, avant le premier joker
        /// </summary>
        protected string PathPrefix => IsPattern ? Path.Substring(0, Path.IndexOf('*')) : Path;

        /// <summary>
        /// Vrai si le chemin demandé correspond à celui de la ressource
        /// </summary>
        public bool Matches(string path)
        {
            return IsPattern ? _Pattern.IsMatch(path) : string.Equals(Path, path, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Répondre à une requête sur cette ressource
        /// </summary>
        public abstract Task ExecuteAsync(HttpResponse response);

        /// <summary>
        /// Type de contenu d'après l'extension d'un fichier (avec ou sans le point)
        /// </summary>
        public static string GetContentTypeFromFileExtension(string extension)
        {
            if (extension != null && _ContentTypes.TryGetValue(extension.TrimStart('.'), out string type))
            {
                return type;
            }
            return "application/octet-stream";
        }

        /// <summary>
        /// Extension de fichier (sans le point) d'un type de contenu, « bin » s'il est inconnu
        /// </summary>
        public static string GetExtensionFromContentType(string contentType)
        {
            string mediaType = (contentType ?? "").Split(';')[0].Trim();
            var entry = _ContentTypes.FirstOrDefault(kv => kv.Value.Split(';')[0].Equals(mediaType, StringComparison.OrdinalIgnoreCase));
            return entry.Key ?? "bin";
        }

        /// <summary>
        /// Enregistre une réduction d'une image qui tient dans la taille donnée (proportions gardées, jamais agrandie),
        /// au format de l'extension du fichier de destination (JPEG par défaut)
        /// </summary>
        public static Task BuildThumbnailAsync(string sourceFilename, string destinationFilename, Size maxSize, CancellationToken cancellationToken)
        {
            return Task.Run(() =>
            {
                using (var source = Image.FromFile(sourceFilename))
                {
                    double ratio = Math.Min(1.0, Math.Min((double)maxSize.Width / source.Width, (double)maxSize.Height / source.Height));
                    int width = Math.Max(1, (int)Math.Round(source.Width * ratio));
                    int height = Math.Max(1, (int)Math.Round(source.Height * ratio));
                    using (var thumbnail = new Bitmap(width, height))
                    {
                        using (var graphics = Graphics.FromImage(thumbnail))
                        {
                            graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                            graphics.DrawImage(source, 0, 0, width, height);
                        }
                        cancellationToken.ThrowIfCancellationRequested();

                        ImageFormat format;
                        switch (System.IO.Path.GetExtension(destinationFilename).ToLowerInvariant())
                        {
                            case ".png": format = ImageFormat.Png; break;
                            case ".gif": format = ImageFormat.Gif; break;
                            case ".bmp": format = ImageFormat.Bmp; break;
                            default: format = ImageFormat.Jpeg; break;
                        }
                        thumbnail.Save(destinationFilename, format);
                    }
                }
            }, cancellationToken);
        }

        public override string ToString()
        {
            return Path;
        }
    }
}
