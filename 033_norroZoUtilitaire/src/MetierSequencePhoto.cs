/*
 * Manages one ordered photo slideshow: a root sequencephoto row whose child listesequencephoto
 * rows each own a photo subtable, which the instance methods add, replace, reorder, delete and
 * read in memory. The constructor hooks the base class's load and save events: loading counts rows
 * to report progress and then fetches each image at the chosen size, and saving renumbers row
 * indexes, sends the replication instructions and optionally writes the sequence number onto a
 * linked record. The static helpers find photo files on disk under a tree with one directory per
 * digit of the photo number, keeping originals apart from cached resized copies. When a file is
 * missing they resize it from the original, extract it from the database's base64 data, or
 * download it through the files API. A single static semaphore serializes these fetches and writes
 * across all instances.
 */
using logger;
using LoadResources;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using RepMetier;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using EmbeddedHttpServer.Core;
using Newtonsoft.Json;
using RepClient.Api;
using TemplateObjet;
using TemplateObjet.API;
using TemplateObjet.ParamsControl;

namespace norroZo.Utilitaire
{
    public class MetierSequencePhoto:CMetier
    {
        /// <summary>
        /// Read-only view over one listesequencephoto row and its photo subtable, handed out by
        /// GetPhotos and GetPhoto; the typeMedia setter is its only member that writes back to the
        /// row.
        /// </summary>
        public class Photo
        {
            /// <summary>
            /// Photo subtable of the wrapped row, read for every column and image property below.
            /// </summary>
            private TPhoto _Photo;
            private RepMetier.TClassTable _ListeSequencePhoto;
            /// <summary>
            /// Magic number of the list row, not of the photo subtable; GetPhoto,
            /// DeletePhoto(MagicNumber) and SetSequencePhotoPhoto expect this value.
            /// </summary>
            public MagicNumber MagicRef
            {
                get { return _ListeSequencePhoto.MagicNumber; }
            }
            /// <summary>
            /// The wrapped row must have been built by Ref_ListeSequencePhoto, so that its photo
            /// subtable is a TPhoto and the cast succeeds.
            /// </summary>
            internal Photo(RepMetier.TClassTable listesequencephoto)
            {
                _ListeSequencePhoto = listesequencephoto;
                _Photo = (TPhoto)listesequencephoto.GetTable("photo");
            }
            public string MD5
            {
                get { return (string)_Photo["md5"]; }
            }
            public int Size
            {
                get { return (int)_Photo["size"]; }
            }
            public string Data
            {
                get { return (string)_Photo["data"]; }
            }
            public Image Image
            {
                get { return _Photo.Image; }
            }
            /// <summary>
            /// Donne à la photo l'image lue auprès du service quand ses données sont passées dans
            /// les fichiers du service.
            /// </summary>
            internal void InjectImage(Image img)
            {
                _Photo.InjectImage(img);
            }
            public ImageFormat ImageFormat
            {
                get { return _Photo.ImageFormat; }
            }
            /// <summary>
            /// A photo that has no number yet, such as one added from an image and not yet saved,
            /// reports 0 here instead of throwing on the cast.
            /// </summary>
            public Int64 No_Photo
            {
                get { return _Photo["no_photo"] == null ? 0 : (Int64)_Photo["no_photo"]; }
            }
            public TypeQuarantaine Quarantaine
            {
                get { return (TypeQuarantaine)_Photo["quarantaine"]; }
            }
            /// <summary>
            /// Stored as a nullable int column; a null column maps to a null enum, and assigning
            /// null writes null back.
            /// </summary>
            public TypeMedia? typeMedia
            {
                get
                {
                    Int32? typeMedia = (Int32?)_Photo["typemedia"];
                    return !typeMedia.HasValue ? null : (TypeMedia?)typeMedia.GetValueOrDefault();
                }
                set { _Photo["typemedia"] = (int?)value; }
            }
        }

        /// <summary>
        /// Alias of the root table, used in load conditions and also to build Ref_SequencePhoto.
        /// </summary>
        private const string AliasSequencePhoto = "sequencephoto";
        /// <summary>
        /// Root row created by NewClass; every instance method reads or edits the list rows through
        /// it, so it must exist before any of them is called.
        /// </summary>
        private TClassTable _SequencePhoto;
        /// <summary>
        /// Cached result of CountPhoto; -1 means stale, and each method that adds, deletes, loads
        /// or saves rows sets it back to -1.
        /// </summary>
        private int _CacheCountPhoto = -1;
        /// <summary>
        /// When true, the AddPhoto overloads that take an image or bytes overwrite the last visible
        /// row instead of appending a new one.
        /// </summary>
        private bool _OnePictureOnly = false;
        /// <summary>
        /// Table of the linked record set by SetLien; it is read in the pre-commit handler.
        /// </summary>
        private string _TableLien = "";
        private string _NomRefLien = "";
        private IParamsValues _ParamsValues;
        /// <summary>
        /// Maximum image size given to SetImage; 0 means the size comes from the user parameters,
        /// as GetPhotoMaxSize shows.
        /// </summary>
        private int _PhotosSizeMax = 0;
        private int _PercentageLoad;
        /// <summary>
        /// Number of rows expected during a load, the divisor of the progress percentage; it is
        /// kept at 1 or more so that the division never fails.
        /// </summary>
        private int _NbPhoto;
        /// <summary>
        /// Rows read so far during the current load, incremented by the read-context event.
        /// </summary>
        private int _CptPhoto;
        /// <summary>
        /// Set during pre-save when an index changes or a row is deleted; it decides whether the
        /// pre-commit handler sends the block that rewrites the order of all rows.
        /// </summary>
        private bool _ModifOrdre = false;
        private PhotoSize _PhotoSize;
        private bool _PhotoLoaded = false;
        /// <summary>
        /// Number of a sequence this one replaces; when set, the save puts that sequence in
        /// quarantine if at most one critmod still refers to it.
        /// </summary>
        private long? _NoOLDSequencePhoto;
        /// <summary>
        /// Number of the linked record; 0 means no link, so no link instruction is sent.
        /// </summary>
        private long _NoRefLien = 0;
        /// <summary>
        /// Static, so it is shared by every instance and thread: it serializes the checks,
        /// extraction, resizing and downloads of photo files. SemaphoreSlim is not reentrant, so
        /// code that already holds it must not call a method that waits on it again.
        /// </summary>
        private static readonly SemaphoreSlim _FetchPhotoMutex = new SemaphoreSlim(1);
        /// <summary>
        /// Kernel semaphore shared by all instances that lets at most two holders in at once.
        /// </summary>
        internal static readonly Semaphore _DownloadPhotoFromParentSync = new Semaphore(2, 2);

        /// <summary>
        /// Force le recalcul des index lors de la sauvegarde.
        /// </summary>
        public bool ForceCalculIndex { get; set; } = true;

        /// <summary>
        /// Maps a named size to the square bounding box used for cached thumbnails; ORIGINAL and
        /// any value not listed fall to the 8192 by 8192 default.
        /// </summary>
        public static Size GetSizeFromType(PhotoSize type)
        {
            switch (type) {
                case PhotoSize.EXTRA_SMALL:
                    return new Size(64, 64);
                case PhotoSize.SMALL:
                    return new Size(128, 128);
                case PhotoSize.MEDIUM:
                    return new Size(256, 256);
                case PhotoSize.BIG:
                    return new Size(512, 512);
                case PhotoSize.EXTRA_BIG:
                    return new Size(1024, 1024);
                default:
                    return new Size(8192, 8192);
            }
        }

        /// <summary>
        /// Builds a directory with one level per decimal digit of the number. For example photo
        /// 1234 at SMALL gives ZonePath/web-cache/medias/photos/128x128/1/2/3/4, and at ORIGINAL it
        /// gives ZonePath/medias/photos/1/2/3/4.
        /// </summary>
        public static string GetPhotoPathFor(ReplicationDaemon system, long noPhoto, PhotoSize type)
        {
            var size = GetSizeFromType(type);
            // Only ORIGINAL goes under medias; every resized size goes under web-cache in a folder
            // named after its width and height.
            string photoPath = type == PhotoSize.ORIGINAL ? Path.Combine(system.Config.ZonePath, "medias", "photos") : Path.Combine(system.Config.ZonePath, "web-cache", "medias", "photos", $"{size.Width}x{size.Height}");
            var noPhotoStr = noPhoto.ToString();
            // One directory per digit keeps each folder small; files of photos 12 and 123 land in
            // .../1/2 and .../1/2/3 respectively.
            foreach (char c in noPhotoStr)
                photoPath = Path.Combine(photoPath, c.ToString());
            return photoPath;
        }

        /// <summary>
        /// Returns the first file named after the photo number with any extension, or null when the
        /// folder or the file is missing; the extension is not fixed because it depends on the
        /// stored image format.
        /// </summary>
        public static string CheckPhotoFileExists(ReplicationDaemon system, long noPhoto, PhotoSize type)
        {
            var photoPath = GetPhotoPathFor(system, noPhoto, type);
            if (Directory.Exists(photoPath))
                foreach (var filename in Directory.EnumerateFiles(photoPath, noPhoto + ".*"))
                    return Path.Combine(photoPath, filename);
            return null;
        }

        /// <summary>
        /// Walks every PhotoSize value, so both the original and all cached thumbnails of the photo
        /// are removed before a fresh copy is written.
        /// </summary>
        public static void DeletePhotoFiles(ReplicationDaemon system, long noPhoto)
        {
            foreach (PhotoSize ps in Enum.GetValues(typeof(PhotoSize)))
            {
                var photoPath = GetPhotoPathFor(system, noPhoto, ps);
                // Only files matching number.* are removed, so photos with longer numbers, which
                // live in deeper digit folders, are untouched.
                if (Directory.Exists(photoPath))
                    foreach (var filename in Directory.EnumerateFiles(photoPath, noPhoto + ".*"))
                    {
                        var fullpath = Path.Combine(photoPath, filename);
                        if (File.Exists(fullpath))
                            File.Delete(fullpath);
                    }
            }
        }

        /// <summary>
        /// Creates the folder and any missing parents, since Directory.CreateDirectory builds the
        /// whole path.
        /// </summary>
        private static void AssureDirectoryExists(string path)
        {
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
        }

        /// <summary>
        /// Récupère une image du contenu de la photo
        /// </summary>
        /// <param name="ctx">Contexte metier</param>
        /// <param name="noPhoto">Numéro de la photo</param>
        /// <param name="photoSize">Taille de la photo</param>
        /// <returns>L'image correspondante</returns>
        public static Image GetPhotoImage(ContexteMetier ctx, long noPhoto, PhotoSize photoSize = PhotoSize.ORIGINAL)
        {
            // The source stream is disposed when the block ends, which is why the image is built
            // from a separate copy.
            using (var stream = GetPhotoStream(ctx, noPhoto, photoSize)) {
                if (stream != null) {
                    // The image keeps reading from its stream, so it gets its own in-memory copy.
                    var buffer = new MemoryStream();
                    // Copies the whole source, whether a file stream or the memory stream from the
                    // API, then rewinds so that decoding starts at byte 0.
                    stream.CopyTo(buffer);
                    buffer.Seek(0, SeekOrigin.Begin);
                    return Image.FromStream(buffer);
                }
            }
            // Returned both when the photo has no file and when the API sends back an empty body.
            return null;
        }

        /// <summary>
        /// Récupère une image du contenu de la photo
        /// </summary>
        /// <param name="ctx">Contexte metier</param>
        /// <param name="noPhoto">Numéro de la photo</param>
        /// <param name="photoSize">Taille de la photo</param>
        /// <returns>L'image correspondante</returns>
        public static Image GetPhotoImage(ContexteMetier ctx, string noPhoto, PhotoSize photoSize = PhotoSize.ORIGINAL) =>
            GetPhotoImage(ctx, Convert.ToInt64(noPhoto), photoSize);

        /// <summary>
        /// Récupère le stream du contenu de la photo
        /// </summary>
        /// <param name="ctx">Contexte metier</param>
        /// <param name="noPhoto">Numéro de la photo</param>
        /// <param name="photoSize">Taille de la photo</param>
        /// <returns>Le stream correspondant</returns>
        public static Stream GetPhotoStream(ContexteMetier ctx, ulong noPhoto, PhotoSize photoSize = PhotoSize.ORIGINAL) =>
            GetPhotoStream(ctx, Convert.ToInt64(noPhoto), photoSize);

        /// <summary>
        /// Récupère le stream du contenu de la photo
        /// </summary>
        /// <param name="ctx">Contexte metier</param>
        /// <param name="noPhoto">Numéro de la photo</param>
        /// <param name="photoSize">Taille de la photo</param>
        /// <returns>Le stream correspondant</returns>
        public static Stream GetPhotoStream(ContexteMetier ctx, string noPhoto, PhotoSize photoSize = PhotoSize.ORIGINAL) =>
            GetPhotoStream(ctx, Convert.ToInt64(noPhoto), photoSize);

        /// <summary>
        /// Récupère le stream du contenu de la photo
        /// </summary>
        /// <param name="ctx">Contexte metier</param>
        /// <param name="noPhoto">Numéro de la photo</param>
        /// <param name="photoSize">Taille de la photo</param>
        /// <returns>Le stream correspondant</returns>
        public static Stream GetPhotoStream(ContexteMetier ctx, long noPhoto, PhotoSize photoSize = PhotoSize.ORIGINAL)
        {
            // A replication context reads the local file, fetching or building it first through
            // GetPhotoFile; any other context asks the remote files API.
            if (ctx is ContexteReplicateur strctx) {
                var photoFile = GetPhotoFile(strctx, noPhoto, photoSize);
                // GetPhotoFile returns null when the photo is not in the database and an empty
                // string when it could not be obtained; both end in a null result here.
                if (photoFile != null && photoFile != "")
                    return File.Open(photoFile, FileMode.Open, FileAccess.Read, FileShare.Read);
            } else {
                var photoStream = new MemoryStream();
                // The API call streams the response body into memory and gives up after 20000
                // milliseconds.
                ctx.APIs.GetApi<ClientFiles>().MediaGetPhoto(a => a.ResponseStream.CopyTo(photoStream), noPhoto, photoSize, args: new RestJsonApiArgs { Timeout = 20000 });
                // An empty body means no photo, so null is returned instead of a zero-length
                // stream.
                if (photoStream.Length > 0) {
                    photoStream.Seek(0, SeekOrigin.Begin);
                    return photoStream;
                }
            }
            return null;
        }

        /// <summary>
        /// Writes a stream as the file of one size of a photo, named number plus the given
        /// extension, which must include its leading dot.
        /// </summary>
        public static async Task SavePhotoFileFromStream(ReplicationDaemon system, long noPhoto, Stream src, string fileExtension, PhotoSize photoSize = PhotoSize.ORIGINAL)
        {
            var file = Path.Combine(GetPhotoPathFor(system, noPhoto, photoSize), noPhoto + fileExtension);
            // All sizes of this photo are removed first so that no stale thumbnail stays beside
            // the new file; this step runs before the semaphore is taken.
            DeletePhotoFiles(system, noPhoto);
            // Blocks the calling thread even though the method is async, and holds the shared
            // semaphore while the folder is created and the bytes are copied.
            _FetchPhotoMutex.Wait();
            try
            {
                AssureDirectoryExists(Path.GetDirectoryName(file));
                using (var dst = File.OpenWrite(file)) {
                    await src.CopyToAsync(dst).ConfigureAwait(false);
                }
            }
            finally
            {
                _FetchPhotoMutex.Release();
            }
        }

        /// <summary>
        /// Retourne le chemin du fichier photo
        /// </summary>
        /// <param name="ctx">Contexte metier</param>
        /// <param name="noPhoto">No de la photo</param>
        /// <param name="photoSize"></param>
        /// <returns>Chemin de la photo</returns>
        public static string GetPhotoFile(ContexteReplicateur ctx, long noPhoto, PhotoSize? photoSize = null) => GetPhotoFileAsync(ctx, noPhoto, photoSize).ConfigureAwait(false).GetAwaiter().GetResult();

        /// <summary>
        /// Synchronous wrapper that takes the shared semaphore itself; code already holding it
        /// calls _RetrieveFromDbAsync directly instead.
        /// </summary>
        public static string RetrieveFromDb(ContexteReplicateur ctx, long noPhoto)
        {
            _FetchPhotoMutex.Wait();
            try
            {
                return _RetrieveFromDbAsync(ctx, noPhoto).ConfigureAwait(false).GetAwaiter().GetResult();
            }
            finally
            {
                _FetchPhotoMutex.Release();
            }
        }

        /// <summary>
        /// Async twin of RetrieveFromDb, waiting on the semaphore without blocking a thread.
        /// </summary>
        public static async Task<string> RetrieveFromDbAsync(ContexteReplicateur ctx, long noPhoto)
        {
            await _FetchPhotoMutex.WaitAsync().ConfigureAwait(false);
            try
            {
                return await _RetrieveFromDbAsync(ctx, noPhoto).ConfigureAwait(false);
            }
            finally
            {
                _FetchPhotoMutex.Release();
            }
        }

        /// <summary>
        /// Moves a photo's base64 data out of the database into an original file and then blanks
        /// the column, so a later call finds empty data and returns null. Callers must hold the
        /// shared semaphore.
        /// </summary>
        private static async Task<string> _RetrieveFromDbAsync(ContexteReplicateur ctx, long noPhoto)
        {
            // Takes only the first row; no row and an empty data column are treated the same way.
            var photo = (await ctx.SqlListAsync<string>("SELECT data FROM photo WHERE no_photo = {0}", noPhoto).ConfigureAwait(false)).FirstOrDefault();
            if (photo == null || photo == "")
                return null;

            // Removes every existing size of the photo so that thumbnails built from an older
            // image are not served again.
            DeletePhotoFiles(ctx.Daemon, noPhoto);
            var basePath = GetPhotoPathFor(ctx.Daemon, noPhoto, PhotoSize.ORIGINAL);
            if (!Directory.Exists(basePath))
                Directory.CreateDirectory(basePath);
                    
            // The column holds base64 text, so the bytes written to disk are the original encoded
            // file, not a re-encoded image.
            var imgBytes = Convert.FromBase64String(photo);
            string imgOriginal;
            using (var image = Image.FromStream(new MemoryStream(imgBytes)))
            {
                // Finds the GDI+ encoder that matches the decoded image's raw format; its
                // FilenameExtension is a semicolon list of patterns such as *.JPG;*.JPEG.
                var imageExt = ImageCodecInfo.GetImageEncoders().FirstOrDefault(x => x.FormatID == image.RawFormat.Guid)
                    .FilenameExtension.Split(';');
                var imgExtension = ".jpg";
                // The loop keeps only the first pattern: *.JPG becomes .JPG after the leading star
                // is dropped, then .jpg. The .jpg default applies only if the list is empty.
                for (int i = 0; i < imageExt.Length; ++i)
                {
                    imgExtension = imageExt[i].Substring(1).ToLower();
                    break;
                }
                imgOriginal = Path.Combine(basePath, noPhoto + imgExtension);
                AssureDirectoryExists(Path.GetDirectoryName(imgOriginal));
                // The bytes are written unchanged while the decoded image is still open; decoding
                // was needed only to learn the format.
                using (var photoFile = File.Create(imgOriginal)) {
                    await photoFile.WriteAsync(imgBytes, 0, imgBytes.Length).ConfigureAwait(false);
                }
            }

            // Data is cleared only after the file is written, so if writing fails the database
            // still holds the photo.
            await ctx.SqlExecuteAsync("UPDATE photo SET data = '' WHERE no_photo = {0}", noPhoto);
            return imgOriginal;
        }

        /// <summary>
        /// Returns the local path of the photo at the requested size, or the user's configured size
        /// when none is given: null if the photo row does not exist, an empty string if it could
        /// not be obtained, otherwise a file path.
        /// </summary>
        public static async Task<string> GetPhotoFileAsync(ContexteReplicateur ctx, long noPhoto, PhotoSize? photoSize = null)
        {
            var resolvedPhotoSize = photoSize ?? ((PhotoSize)ctx.UserParams.GetInt32("ParamsDiversLocalPhotoSize"));
            var photoPath = GetPhotoPathFor(ctx.Daemon, noPhoto, resolvedPhotoSize);
            // Fast path without the semaphore when the file is already cached.
            var filename = CheckPhotoFileExists(ctx.Daemon, noPhoto, resolvedPhotoSize);
            if (filename != null)
                return filename;

            // Confirms the photo row exists before any work, so unknown numbers return null
            // without waiting on the semaphore.
            var nophotos = await ctx.SqlListAsync<long>("SELECT no_photo FROM photo WHERE no_photo = {0}", noPhoto).ConfigureAwait(false);
            if (nophotos.Count == 0)
                return null;

            await _FetchPhotoMutex.WaitAsync().ConfigureAwait(false);
            try
            {

                // Checked again under the semaphore because another caller may have created the
                // file while this one was waiting.
                filename = CheckPhotoFileExists(ctx.Daemon, noPhoto, resolvedPhotoSize);
                if (filename != null)
                    return filename;

                // A resized size is built from the original file on disk when that file exists; if
                // building fails, it is logged and the code goes on to the other sources.
                if (resolvedPhotoSize != PhotoSize.ORIGINAL) {
                    var originalFile = CheckPhotoFileExists(ctx.Daemon, noPhoto, PhotoSize.ORIGINAL);
                    if (originalFile != null) {
                        try {
                            if (!Directory.Exists(photoPath))
                                Directory.CreateDirectory(photoPath);
                            // The thumbnail keeps the extension of the original, for example
                            // 1234.png in the 128x128 tree for a PNG original.
                            filename = Path.Combine(photoPath, noPhoto + Path.GetExtension(originalFile));
                            await HttpResource.BuildThumbnailAsync(originalFile, filename, GetSizeFromType(resolvedPhotoSize),
                                ctx.ProgressTraitment.CancellationToken).ConfigureAwait(false);
                            return filename;
                        } catch (Exception ex) {
                            ctx.Logs.Warning(ex, "impossible de retailler la photo n°{0} à partir de l'originale", noPhoto);
                        }
                    }
                }

                // On this kind of context the photo can be extracted from the database column;
                // other contexts must download it from the supervising service.
                if (ctx.IsTLR)
                {
                    // Called in its private form because the semaphore is already held here.
                    var db_filename = await _RetrieveFromDbAsync(ctx, noPhoto).ConfigureAwait(false);
                    if (db_filename != null) {
                        // After extraction a resize is tried; if it fails, the original file path
                        // is returned instead of the requested size.
                        if (resolvedPhotoSize != PhotoSize.ORIGINAL) {
                            try {
                                if (!Directory.Exists(photoPath))
                                    Directory.CreateDirectory(photoPath);
                                filename = Path.Combine(photoPath, noPhoto + Path.GetExtension(db_filename));
                                await HttpResource.BuildThumbnailAsync(db_filename, filename, GetSizeFromType(resolvedPhotoSize),
                                    ctx.ProgressTraitment.CancellationToken).ConfigureAwait(false);
                                return filename;
                            } catch (Exception ex) {
                                ctx.Logs.Warning(ex, "impossible de retailler la photo n°{0} à partir de l'originale", noPhoto);
                            }
                        }
                        return db_filename;
                    }
                }
                else
                {
                    // Without a connection there is no source left, so the empty string is
                    // returned at once.
                    if (!ctx.RepEnvironment.Daemon.Connected)
                        return "";
                    // Asks the API to report transfer details so that the response content type
                    // can choose the file extension.
                    RestJsonApiArgs apiArgs = new RestJsonApiArgs().WantXferInfo();
                    try
                    {
                        var photoStream = new MemoryStream();
                        try {
                            await ctx.APIs.GetApi<ClientFiles>().MediaGetPhotoAsync(
                                async a =>
                                {
                                    await (a.ResponseStream.CopyToAsync(photoStream).ConfigureAwait(false));
                                }, noPhoto, resolvedPhotoSize, args: apiArgs).ConfigureAwait(false);
                        }
                        catch (System.Net.WebException wex) when ((wex.Response as System.Net.HttpWebResponse)?.StatusCode == System.Net.HttpStatusCode.NotFound) {
                            // A 404 becomes a plain Exception, which is not an ApiException, so it
                            // is not caught below and reaches the caller.
                            throw new Exception("la photo est introuvable !");
                        }
                        // An empty body writes no file and falls through to the final empty-string
                        // result.
                        if (photoStream.Length > 0)
                        {
                            photoStream.Seek(0, SeekOrigin.Begin);
                            // The extension comes from the response content type, not from the
                            // requested size, and is joined to the number with a dot.
                            filename = Path.Combine(photoPath, noPhoto + "." + HttpResource.GetExtensionFromContentType(apiArgs.XferInfo.ContentType));
                            AssureDirectoryExists(Path.GetDirectoryName(filename));
                            using (var localFile = File.Create(filename))
                                await photoStream.CopyToAsync(localFile).ConfigureAwait(false);
                            return filename;
                        }
                    }
                    catch (ApiException ex) {
                        // Download failures reported as ApiException are logged and end in the
                        // empty-string result.
                        ctx.Logs.Warning(ex, "impossible de télécharger la photo n°{0} depuis le service superviseur", noPhoto);
                    }
                }
            }
            finally
            {
                _FetchPhotoMutex.Release();
            }
            // Reached when every source failed or gave nothing; this differs from null, which
            // means the photo row does not exist.
            return "";
        }

        public PhotoSize PhotoSize
        {
            get { return _PhotoSize; }
        }

        public bool OnePictureOnly
        {
            get { return _OnePictureOnly; }
            set { _OnePictureOnly = value; }
        }

        public int PercentageLoad
        {
            get { return _PercentageLoad; }
        }

        public int PhotosSizeMax
        {
            get { return _PhotosSizeMax; }
            set { _PhotosSizeMax = value; }
        }

        /// <summary>
        /// Stores the size used by later image loads; the images already in memory are fetched
        /// again at once only when _PhotoLoaded is true.
        /// </summary>
        public void ChangePhotoSize(ContexteMetier ctx, PhotoSize photoSize)
        {
            _PhotoSize = photoSize;
            if (_PhotoLoaded)
                _ReloadPhotos(ctx);
        }

        /// <summary>
        /// Fetches each visible row's image at the current size and injects it into the photo so
        /// that the base64 data is not decoded. Rows with no number, or number 0, keep their
        /// in-memory image.
        /// </summary>
        private void _ReloadPhotos(ContexteMetier ctx)
        {
            foreach (TClassTable listePhoto in ((TClassTable)_SequencePhoto.GetTables("listesequencephoto")).A_Afficher)
            {
                TPhoto photo = listePhoto.GetTable("photo") as TPhoto;
                if (photo != null && photo["no_photo"] != null)
                {
                    long noPhoto = Convert.ToInt64(photo["no_photo"]);
                    if (noPhoto != 0)
                    {
                        try
                        {
                            // Errors are swallowed for each photo so that one missing file does
                            // not stop the others from being refreshed.
                            Image img = GetPhotoImage(ctx, noPhoto, _PhotoSize);
                            if (img != null)
                                photo.InjectImage(img);
                        }
                        catch { }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the preferred display size from the user parameters and attaches the load and save
        /// handlers that carry most of the behaviour.
        /// </summary>
        public MetierSequencePhoto(IParamsValues ParamsValues) : base()
        {
            _ParamsValues = ParamsValues;
            _PhotoSize = (PhotoSize) ParamsValues.GetInt32("ParamsDiversLocalPhotoSize");
            TransactionClient = true;
            RepPriorities = RepCommon.Constantes.RepPriorities.SEQUENCEPHOTO;
            TailleBlockInstructions = 1;
            // Before a load: resets the counters, then counts the rows the load condition will
            // return so that progress can be reported as a percentage.
            EvAvantLoad += delegate (object sender, CMetier.ContexteMetierForLoadEventArgs e)
            {
                _CacheCountPhoto = -1;
                _PercentageLoad = 0;
                _NbPhoto = 1;
                _CptPhoto = 0;
                // An empty condition skips the count, and the divisor stays at 1.
                string cond_Sequencephoto = e.ReturnCondition(AliasSequencePhoto);
                if (cond_Sequencephoto != "")
                {
                    // Reuses the root table's condition on listesequencephoto by renaming the
                    // sequencephoto. prefix to the l alias of the counting query.
                    SQLDirectReader sql_nbPhoto = new SQLDirectReader(e.ContexteMetier.Pool, string.Format("SELECT COUNT(no_photo) FROM listesequencephoto AS l WHERE {0}", cond_Sequencephoto.Replace("sequencephoto.", "l.")));
                    sql_nbPhoto.DatasTraitment += delegate(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
                    {
                        if (SqlDataResult.DataReader.Read())
                        {
                            _NbPhoto = SqlDataResult.DataReader.GetInt32(0);
                        }
                    };
                    sql_nbPhoto.Execute(e.ContexteMetier.ProgressTraitment);
                }
                // A sequence with no rows would make the percentage divide by zero, so the divisor
                // is forced back to 1.
                if (_NbPhoto == 0)
                    _NbPhoto = 1;
                // Raised once for each photo read, through TPhoto's implementation handler. With 4
                // rows the percentage goes 25, 50, 75, 100.
                e.ContexteDeLecture.EvContexteDeLecture += delegate(object sender2, EventArgs e2)
                {
                    _CptPhoto++;
                    _PercentageLoad = _CptPhoto * 100 / _NbPhoto;
                };
            };

            // After a load the count cache is stale, and the images are fetched again at the
            // chosen size instead of being decoded from data.
            EvApresLoad += delegate(object sender, CMetier.ContexteMetierForLoadEventArgs e)
            {
                _CacheCountPhoto = -1;
                _ReloadPhotos(e.ContexteMetier);
            };

            // Before a save: renumbers the list rows, removes duplicate or conflicting rows, and
            // deletes the whole sequence when no row is kept.
            EvAvantSauvegarde += delegate(object sender, ContexteMetierEventArgs e)
            {
                // Next position handed out; it also counts the kept rows, and the empty-sequence
                // test at the end relies on that count.
                long TempIndex = 0;
                HashSet<Int64> hash_noPhoto = new HashSet<Int64>();
                List<TClassTable> listTodel = new List<TClassTable>();
                HashSet<Int64> alreadyIndex = new HashSet<Int64>();
                // Maps the index of each live row that has a photo number to that row, so that
                // unnumbered rows which claim one of these indexes can be dropped.
                Dictionary<Int64, TClassTable> indexPhotoDejaAuto = new Dictionary<long, TClassTable>();
                foreach (TClassTable table1 in (TClassTable)_SequencePhoto.GetTables("listesequencephoto"))
                {
                    if (!table1.A_Supprimer && table1["no_photo"] != null && table1["index"] != null && !indexPhotoDejaAuto.ContainsKey((Int64)table1["index"]))
                        indexPhotoDejaAuto.Add((long)table1["index"], table1);
                }
                foreach (TClassTable table in (TClassTable)_SequencePhoto.GetTables("listesequencephoto"))
                {
                    if (!table.A_Supprimer)
                    {
                        TClassTable photo = table.GetTable("photo");
                        // Only the first row for each photo number is renumbered; later rows with
                        // the same number go to the ForceCalculIndex branch below.
                        if (table["no_photo"] == null || !hash_noPhoto.Contains((Int64)table["no_photo"]))
                        {
                            if (table["no_photo"] != null)
                                hash_noPhoto.Add((Int64)table["no_photo"]);

                            // Either every row is numbered again in list order, or only rows
                            // without an index get one. External videos are shifted by 100 so they
                            // sort after the photos: photo, photo, video gives 0, 1, 102.
                            if (ForceCalculIndex || table["index"] == null)
                            {
                                table["index"] = TempIndex++ + (TypeMedia.VIDEOEXTERNAL == (TypeMedia?)(Int32?)photo["typemedia"] ? 100 : 0);
                            }
                            else
                            {
                                // An existing index is kept but the counter still moves, so the
                                // row is counted as kept.
                                TempIndex++;
                                // A row without a photo number whose index is already held by a
                                // numbered row is dropped in favour of that row.
                                if (table["no_photo"] == null && !ForceCalculIndex && indexPhotoDejaAuto.ContainsKey((Int64)table["index"])) 
                                    listTodel.Add(table);
                            }
                            if (table.GetIsModifDonnee("index"))
                                _ModifOrdre = true;
                        }
                        else if (ForceCalculIndex)
                        {
                            // With forced renumbering, a second row for the same photo number is
                            // deleted.
                            listTodel.Add(table);
                        }
                        
                        // External videos must sit at 100 or above; an index such as 3 becomes
                        // 103.
                        if (TypeMedia.VIDEOEXTERNAL == (TypeMedia?)(Int32?)photo["typemedia"] && ((Int64?)table["index"]).GetValueOrDefault() < 100)
                        {
                            table["index"] = ((Int64?)table["index"]).GetValueOrDefault() + 100;
                            if (table.GetIsModifDonnee("index"))
                                _ModifOrdre = true;
                        }
                        
                        // Indexes seen so far in this pass; a row whose index is taken is moved to
                        // one past it, plus 100 for external video, and the new value is not
                        // checked again.
                        var currentIndex = ((Int64?)table["index"]).GetValueOrDefault();
                        if (alreadyIndex.Contains(currentIndex)) {
                            table["index"] = currentIndex + 1 + (TypeMedia.VIDEOEXTERNAL == (TypeMedia?)(Int32?)photo["typemedia"] ? 100 : 0);
                            if (table.GetIsModifDonnee("index"))
                                _ModifOrdre = true;
                        }
                        else {
                            alreadyIndex.Add(currentIndex);
                        }
                    }
                    else
                    {
                        // Deleting a row changes the order, so the order block will be sent.
                        _ModifOrdre = true;
                    }
                }
                // Deletion happens after both loops so that the collection is not changed while it
                // is being read.
                foreach (TClassTable del in listTodel)
                    del.Delete();

                // TempIndex stays 0 when no row was kept, so the empty sequence itself is marked
                // for deletion.
                if (TempIndex == 0)
                    DeleleSequencePhoto();
            };
            // Inside the save transaction, builds one instruction batch for the replicator: row
            // order, link to another record, and quarantine of a replaced sequence.
            EvApresSauvegardeAvantCommit += delegate(object sender, ContexteMetierNoReturnsEnTransactionEventArgs e)
            {
                // On enregistre les modifications des images
                Instructions tableInstructions = new Instructions();
                List<Fields> listFields = new List<Fields>();
                int nb_sequence = 0;
                foreach (TClassTable listsequencephoto in (TClassTable)_SequencePhoto.GetTables("listesequencephoto"))
                {
                    if (!listsequencephoto.A_Supprimer)
                    {
                        nb_sequence++;
                        listFields.Add(listsequencephoto.AutoFields(e.ContexteDeSauvegarde, true));
                    }
                }

                // The order block is sent only when an index changed or a row was deleted, and
                // only if at least one row remains.
                if (_ModifOrdre && nb_sequence > 0)
                {
                    // Carries the fields of every kept row, tied by magic number to
                    // no_sequencephoto so that rows of a sequence not yet inserted get its number.
                    InstBlockLienMagic blocMagic = new InstBlockLienMagic("listesequencephoto", listFields.ToArray(), "no_sequencephoto");
                    tableInstructions.Add(blocMagic);
                }

                //ajout de la référence aux autres objet (critère modèle par exemple)
                if (_NoRefLien != 0)
                {
                    // The link always writes the no_sequencephoto column of the linked table, on
                    // the row identified by _NoRefLien.
                    Instruction instLienCritmod = null;
                    // A deleted sequence clears the link with the %nil% marker.
                    if (_SequencePhoto.A_Supprimer)
                    {
                        instLienCritmod = new InsUpdateMagic(_TableLien, new Field[] { new Field("no_sequencephoto", "%nil%") }, _NoRefLien.ToString());
                        tableInstructions.Add(instLienCritmod);
                    }
                    else
                    {
                        Fields fields = new Fields();
                        long? noSequencePhoto = (long?)_SequencePhoto["no_sequencephoto"];
                        // A magic field is present when the sequence number will only be known
                        // after replication, so it is linked by magic ID instead of by value.
                        MagicField MagicField = _SequencePhoto.GetMagicField("no_sequencephoto");
                        if (MagicField != null)
                        {
                            fields.Add(MagicField);
                            instLienCritmod = new InsUpdateMagic(_TableLien, fields, _NoRefLien.ToString());
                            tableInstructions.Add(instLienCritmod);
                            // For critmod links, the JSON copy in tmpmodele is also updated on
                            // non-quarantined rows. After String.Format the text holds the
                            // doubled-brace path and a literal {0} placeholder, which is paired
                            // with the magic ID.
                            if(_TableLien == "critmod")
                                tableInstructions.Add(new InsUpdateConditionMagic("tmpmodele", new Field[] { new FieldJSON("modele", String.Format("jsonb_set(modele, '{{{{No_SequencePhoto}}}}', '{0}', false)", "{0}" ), MagicField.MagicID) }, "no_critmod = '{0}' and quarantaine = 0", new Field("no_critmod", _NoRefLien)));
                        }
                        else
                        {
                            // A known number is written directly, or %nil% when the sequence has
                            // none.
                            fields.Add(new Field("no_sequencephoto", !noSequencePhoto.HasValue ? "%nil%" : noSequencePhoto.Value.ToString()));
                            instLienCritmod = new InsUpdateMagic(_TableLien, fields, _NoRefLien.ToString());
                            tableInstructions.Add(instLienCritmod);
                            if (_TableLien == "critmod")
                                tableInstructions.Add(new InsUpdateConditionMagic("tmpmodele", new Field[] { new FieldJSON("modele", String.Format("jsonb_set(modele, '{{{{no_sequencephoto}}}}', '{0}', false)", !noSequencePhoto.HasValue ? "%nil%" : noSequencePhoto.Value.ToString())) }, "no_critmod = '{0}' and quarantaine = 0", new Field("no_critmod", _NoRefLien)));
                        }
                    }
                }
                //suppression des SequencePhotos non utilisées
                if (_NoOLDSequencePhoto.HasValue)
                {
                    // Puts the replaced sequence in quarantine only when at most one critmod still
                    // refers to it, so a sequence shared by several records is kept.
                    InstructionUpdateWithCondition instSequencePhoto = new InstructionUpdateWithCondition("SequencePhoto", new Field[] { new Field("quarantaine", 1) }, "no_sequencephoto = '{0}' AND (SELECT count(*) FROM critmod WHERE no_sequencephoto = '{0}') <= 1", new Field[] { new Field("No_SequencePhoto", _NoOLDSequencePhoto.Value) }, false);
                    instSequencePhoto.Erreur = false;
                    tableInstructions.Add(instSequencePhoto);
                }
                //envoi des instructions
                e.NoReturns.Add(e.ContexteMetier.SendToReplicateur(tableInstructions, RepPriorities, JobTypes));
            };

            // After the save, rows marked for deletion are removed from the in-memory list, since
            // their instructions have already been built and sent.
            EvApresSauvegarde += delegate(object sender, ContexteMetierNoReturnsEventArgs e)
            {
                //on supprime dans la liste des photos les instructions qui ont déjà été fabriqué pour la replication
                List<TClassTable> listTodel = new List<TClassTable>();
                // Deleted rows are gathered first and removed in one call, which avoids changing
                // the list while iterating over it.
                TClassTables listePhoto = (TClassTables)_SequencePhoto.GetTables("listesequencephoto");
                foreach (TClassTable listsequencephoto in listePhoto)
                {
                    if (listsequencephoto.A_Supprimer)
                        listTodel.Add(listsequencephoto);
                }
                if (listTodel.Count > 0)
                    listePhoto.RemoveRange(listTodel);
                _CacheCountPhoto = -1;
            };
        }

        #region override

        /// <summary>
        /// Called by the base class to create the root row; its construction event also creates the
        /// child list through Ref_SequencePhoto.
        /// </summary>
        protected override TClassTable[] NewClass(TClassTable Parent, CMetier.ContexteCMetier ContexteCMetier)
        {
            _SequencePhoto = new TClassTable(Parent, new Ref_SequencePhoto(), ContexteCMetier);
            _CacheCountPhoto = -1;
            return new TClassTable[] { _SequencePhoto };
        }
        /// <summary>
        /// Ajoute une condition à la coupure des instructions
        /// </summary>
        /// <param name="InsTemp"></param>
        /// <param name="InsEnCours"></param>
        /// <param name="ConditionCoupureInstruction"></param>
        /// <returns></returns>
        protected override bool ConditionCoupureInstruction(Instructions InsTemp, Instruction InsEnCours, int ConditionCoupureInstruction)
        {
            //les photos sont sur une instruction associée spécifique, on force la coupure d'instructions si on en a déjà une
            return InsEnCours.Table == "photo";
        }

        #endregion

        #region Instruction only

        /// <summary>
        /// Returns the explicit maximum when one is set, otherwise the maximum insertion size from
        /// the local behaviour parameters.
        /// </summary>
        public int GetPhotoMaxSize()
        {
            if (_PhotosSizeMax == 0)
                return _ParamsValues.LocalComportement.DiaporamaInsertPhotoMaxSize;
            return _PhotosSizeMax;
        }
        #endregion

        #region Read Write Photos
        public string GetSequencePhotoNom()
        {
            return (string)_SequencePhoto["nom"];
        }

        /// <summary>
        /// Returns 0 for a sequence that has no number yet, such as one that has not been saved.
        /// </summary>
        public Int64 GetSequencePhotoNoSequencePhoto()
        {
            return _SequencePhoto["no_sequencephoto"] == null ? 0 : (Int64)_SequencePhoto["no_sequencephoto"];
        }

        /// <summary>
        /// Lists visible rows whose photo is not in quarantine; a row already marked for deletion
        /// is skipped and its photo subtable is deleted too, so this getter can change state.
        /// </summary>
        public List<Photo> GetPhotos()
        {
            List<Photo> photos = new List<Photo>();
            foreach (TClassTable liste_sequencephoto in ((TClassTable)_SequencePhoto.GetTables("listesequencephoto")).A_Afficher)
            {
                TClassTable photo = liste_sequencephoto.GetTable("photo");
                // A null quarantine column counts as not in quarantine.
                if (photo["quarantaine"] == null || (TypeQuarantaine)photo["quarantaine"] == TypeQuarantaine.NON)
                {
                    if (!liste_sequencephoto.A_Supprimer)
                    {
                        photos.Add(new Photo(liste_sequencephoto));
                    }
                    else
                        photo.Delete(); //on supprime les instructions sur la photo
                }
            }
            return photos;
        }

        /// <summary>
        /// Wraps the row with this magic number; the argument must be a list row's magic number,
        /// such as Photo.MagicRef.
        /// </summary>
        public Photo GetPhoto(MagicNumber MagicPhoto)
        {
            return new Photo(((TClassTable)_SequencePhoto.GetTables("listesequencephoto"))[MagicPhoto]);
        }

        /// <summary>
        /// Returns the number of every visible row as text, without filtering by media type or
        /// quarantine. A call with no arguments binds to this overload, because C# prefers a
        /// candidate that needs no default arguments.
        /// </summary>
        public List<string> GetNoPhotos()
        {
            List<string> noPhotos = new List<string>();
            foreach (TClassTable liste_sequencephoto in ((TClassTable)_SequencePhoto.GetTables("listesequencephoto")).A_Afficher)
            {
                noPhotos.Add(((TClassTable)liste_sequencephoto.GetTable("photo"))["no_photo"].ToString());
            }
            return noPhotos;
        }

        /// <summary>
        /// The requested type only separates external video from everything else: asking for WEB or
        /// PHOTO returns all photos that are not external videos, and asking for VIDEOEXTERNAL
        /// returns only those videos.
        /// </summary>
        public List<Int64> GetNoPhotos(TypeMedia typeMedia = TypeMedia.PHOTO)
        {
            List<Int64> noPhotos = new List<Int64>();
            foreach (TClassTable liste_sequencephoto in ((TClassTable)_SequencePhoto.GetTables("listesequencephoto")).A_Afficher)
            {
                TClassTable tableListeSequencePhoto = liste_sequencephoto.GetTable("photo");
                if ((tableListeSequencePhoto["typemedia"] == null || (int?)tableListeSequencePhoto["typemedia"] != (int)TypeMedia.VIDEOEXTERNAL) &&
                    typeMedia != TypeMedia.VIDEOEXTERNAL)
                    noPhotos.Add((Int64)tableListeSequencePhoto["no_photo"]);
                else if ((int?)liste_sequencephoto.GetTable("photo")["typemedia"] == (int)TypeMedia.VIDEOEXTERNAL &&
                    typeMedia == TypeMedia.VIDEOEXTERNAL)
                    noPhotos.Add((Int64)tableListeSequencePhoto["no_photo"]);
            }
            return noPhotos;
        }

        /// <summary>
        /// Counts visible rows not marked for deletion whose photo is not in quarantine, and caches
        /// the result until a change resets it to -1.
        /// </summary>
        public int CountPhoto()
        {           
            if (_CacheCountPhoto < 0)
            {
                int count = 0;
                try
                {
                    foreach (TClassTable liste_sequencephoto in ((TClassTable)_SequencePhoto.GetTables("listesequencephoto")).A_Afficher)
                    {
                        if (!liste_sequencephoto.A_Supprimer)
                        {
                            TClassTable photo = liste_sequencephoto.GetTable("photo");
                            if (photo["quarantaine"] == null || (TypeQuarantaine)photo["quarantaine"] == TypeQuarantaine.NON)
                                count++;
                        }
                    }
                    _CacheCountPhoto = count;
                }
                catch
                {
                    // On any error the cache stays invalid, so the next call tries again, and this
                    // call returns 0.
                    _CacheCountPhoto = -1;
                }
            }
            return _CacheCountPhoto > 0 ? _CacheCountPhoto : 0; //avant la lecture count plantait à -1 si null
        }

        /// <summary>
        /// Adds a row that refers to a photo number already saved, without image data. A given
        /// index replaces a visible row that has the same index and media type.
        /// </summary>
        public MagicNumber AddPhoto(Int64 No_Photo, TypeMedia TypeMedia = TypeMedia.PHOTO, long? index = null)
        {
            // MutexRead is a Monitor lock, which the same thread can enter again, so the overloads
            // that call one another under it do not block themselves.
            lock (MutexRead)
            {
                var liste_photos =_SequencePhoto.GetTables("listesequencephoto");
                var photo = liste_photos.AddNewClassTable();

                photo.SetTableWrite("photo");
                photo["no_photo"] = No_Photo;
                if (index.HasValue) {
                    // Compares the photo subtable's media type of other rows with this new row's
                    // own typemedia value.
                    var previousIndex = liste_photos.FirstOrDefault(t => t["index"] != null && Convert.ToInt32(t["index"]) == index.Value && (int?) t.GetTable("photo")["typemedia"] == (int?) photo["typemedia"]);
                    if (previousIndex != null)
                        previousIndex.Delete();
                    photo["index"] = index.Value;
                }

                return photo.MagicNumber;
            }
        }

        /// <summary>
        /// Adds an empty row whose media type is decided in order: the base default, then the
        /// profile default over it, then any explicit type other than PHOTO over both. With base 2,
        /// profile 0 and PHOTO passed, the type is 2.
        /// </summary>
        public MagicNumber AddPhoto(TypeMedia TypeMedia = TypeMedia.PHOTO, long? index = null)
        {
            lock (MutexRead)
            {
                var liste_photos = _SequencePhoto.GetTables("listesequencephoto");
                var photo_classe = liste_photos.AddNewClassTable();
                _CacheCountPhoto = -1;
                var photo = (TPhoto)photo_classe.GetTable("photo");

                // Comportement par défault dans le cadre d'une base
                if (_ParamsValues.GetInt32("ParamsPhotoTypeMediaCurrentBase") != 0)
                    photo["typemedia"] = _ParamsValues.GetInt32("ParamsPhotoTypeMediaCurrentBase");

                // Comportement par défault dans le cadre d'un profil
                if (_ParamsValues.GetInt32("ParamsPhotoTypeMediaCurrentProfil") != 0)
                    photo["typemedia"] = _ParamsValues.GetInt32("ParamsPhotoTypeMediaCurrentProfil");

                // On force le comportement par défault
                if (TypeMedia != TypeMedia.PHOTO)
                    photo["typemedia"] = (int)TypeMedia;

                // A row at the same index with the same media type is marked for deletion, so the
                // new row takes its place.
                if (index.HasValue) {
                    var previousIndex = liste_photos.FirstOrDefault(t => t["index"] != null && Convert.ToInt32(t["index"]) == index.Value && (int?) t.GetTable("photo")["typemedia"] == (int?) photo["typemedia"]);
                    if (previousIndex != null)
                        previousIndex.Delete();
                    photo_classe["index"] = index.Value;
                }
                return photo_classe.MagicNumber;
            }
        }

        /// <summary>
        /// An empty file name adds nothing and returns null. Decoding goes through the Image
        /// overload, with the format guessed from the extension.
        /// </summary>
        public MagicNumber AddPhoto(string FileName, TypeMedia TypeMedia = TypeMedia.PHOTO, long? index = null)
        {
            lock (MutexRead)
            {
                if (FileName == "")
                    return null;
                try
                {
                    using (Image img = Image.FromFile(FileName, true))
                    {
                        return AddPhoto(img, GetImageFormat(FileName), TypeMedia, index);
                    }
                }
                catch (OutOfMemoryException)
                {
                    throw new UEG_Exception(16777379, LoadPack.Translate("Fichier incompatible"));
                }
            }
        }

        /// <summary>
        /// Chooses the format from the file extension alone, ignoring case; an unknown extension
        /// such as .tif or .webp falls back to JPEG.
        /// </summary>
        public static ImageFormat GetImageFormat(string FileName)
        {
            ImageFormat ImageFormat;
            switch (new FileInfo(FileName).Extension.ToLower())
            {
                case ".gif":
                    ImageFormat = ImageFormat.Gif;
                    break;
                case ".png":
                    ImageFormat = ImageFormat.Png;
                    break;
                case ".bmp":
                    ImageFormat = ImageFormat.Bmp;
                    break;
                case ".jpg":
                case ".jpeg":
                    ImageFormat = ImageFormat.Jpeg;
                    break;
                case ".exif":
                    ImageFormat = ImageFormat.Exif;
                    break;
                case ".tiff":
                    ImageFormat = ImageFormat.Tiff;
                    break;
                default:
                    ImageFormat = ImageFormat.Jpeg;
                    break;
            }
            return ImageFormat;
        }

        /// <summary>
        /// Stores a resized and re-encoded copy of the image, so the stored bytes can differ from
        /// the source file. In single-picture mode the last visible row is reused instead of a new
        /// one being added.
        /// </summary>
        public MagicNumber AddPhoto(Image Photo, ImageFormat ImageFormat, TypeMedia TypeMedia = TypeMedia.PHOTO, long? index = null)
        {
            lock (MutexRead)
            {
                var liste_photos = _SequencePhoto.GetTables("listesequencephoto");
                TClassTable liste_sequencephoto = null;
                // The loop leaves the last visible row in the variable; when there is none a new
                // row is created below.
                if(_OnePictureOnly)
                    foreach (TClassTable t in ((TClassTable)liste_photos).A_Afficher)
                        liste_sequencephoto = t;

                if (liste_sequencephoto == null)
                    liste_sequencephoto = liste_photos.AddNewClassTable();

                TPhoto photo = (TPhoto)liste_sequencephoto.GetTable("photo");

                // Comportement par défault dans le cadre d'une base
                if(_ParamsValues.GetInt32("ParamsPhotoTypeMediaCurrentBase") != 0)
                    photo["typemedia"] = _ParamsValues.GetInt32("ParamsPhotoTypeMediaCurrentBase");

                // Comportement par défault dans le cadre d'un profil
                if (_ParamsValues.GetInt32("ParamsPhotoTypeMediaCurrentProfil") != 0)
                    photo["typemedia"] = _ParamsValues.GetInt32("ParamsPhotoTypeMediaCurrentProfil");

                // On force le comportement par défault
                if (TypeMedia != TypeMedia.PHOTO)
                    photo["typemedia"] = (int)TypeMedia;

                if (index.HasValue) {
                    TClassTable previousIndex = liste_photos.FirstOrDefault(t => t["index"] != null && Convert.ToInt32(t["index"]) == index.Value && (int?) t.GetTable("photo")["typemedia"] == (int?) photo["typemedia"]);
                    if (previousIndex != null)
                        previousIndex.Delete();
                    liste_sequencephoto["index"] = index.Value;
                }

                // Resizes to GetPhotoMaxSize before encoding; the source image stays owned by the
                // caller.
                photo.SetImage(Photo, ImageFormat, GetPhotoMaxSize());
                _CacheCountPhoto = -1;
                return liste_sequencephoto.MagicNumber;
            }
        }

        /// <summary>
        /// Stores the bytes exactly as given, with the caller's MD5, without decoding or resizing.
        /// It follows the same single-picture, media type and index rules as the Image overload.
        /// </summary>
        public MagicNumber AddPhoto(string MD5, byte[] PhotoBytes, TypeMedia TypeMedia = TypeMedia.PHOTO, long? index = null)
        {
            lock (MutexRead)
            {
                var liste_photos = _SequencePhoto.GetTables("listesequencephoto");
                TClassTable liste_sequencephoto = null;
                if (_OnePictureOnly)
                    foreach (TClassTable t in ((TClassTable)liste_photos).A_Afficher)
                        liste_sequencephoto = t;

                if (liste_sequencephoto == null)
                    liste_sequencephoto = liste_photos.AddNewClassTable();

                TPhoto photo = (TPhoto)liste_sequencephoto.GetTable("photo");

                // Comportement par défault dans le cadre d'une base
                if (_ParamsValues.GetInt32("ParamsPhotoTypeMediaCurrentBase") != 0)
                    photo["typemedia"] = _ParamsValues.GetInt32("ParamsPhotoTypeMediaCurrentBase");

                // Comportement par défault dans le cadre d'un profil
                if (_ParamsValues.GetInt32("ParamsPhotoTypeMediaCurrentProfil") != 0)
                    photo["typemedia"] = _ParamsValues.GetInt32("ParamsPhotoTypeMediaCurrentProfil");

                // On force le comportement par défault
                if (TypeMedia != TypeMedia.PHOTO)
                    photo["typemedia"] = (int)TypeMedia;

                if (index.HasValue) {
                    TClassTable previousIndex = liste_photos.FirstOrDefault(t => t["index"] != null && Convert.ToInt32(t["index"]) == index.Value && (int?) t.GetTable("photo")["typemedia"] == (int?) photo["typemedia"]);
                    if (previousIndex != null)
                        previousIndex.Delete();
                    liste_sequencephoto["index"] = index.Value;
                }

                photo.SetImage(MD5, PhotoBytes);
                _CacheCountPhoto = -1;
                return liste_sequencephoto.MagicNumber;
            }
        }

        /// <summary>
        /// Looks at every row, including rows not displayed, and deletes only the first row with
        /// that photo number.
        /// </summary>
        public void DeletePhoto(Int64 No_Photo)
        {
            lock (MutexRead)
            {
                MagicNumber Magic = null;
                foreach (TClassTable liste_sequencephoto in (TClassTable)_SequencePhoto.GetTables("listesequencephoto"))
                {
                    if ((long?)liste_sequencephoto["no_photo"] == No_Photo)
                    {
                        Magic = liste_sequencephoto.MagicNumber;
                        break;
                    }
                }

                if(Magic != null)
                {
                    ((TClassTable)_SequencePhoto.GetTables("listesequencephoto")).Delete(Magic);
                    _CacheCountPhoto = -1;
                }
            }
        }

        /// <summary>
        /// Deletes the list row with this magic number, a value such as Photo.MagicRef.
        /// </summary>
        public void DeletePhoto(MagicNumber MagicListPhoto)
        {
            lock (MutexRead)
            {
                ((TClassTable)_SequencePhoto.GetTables("listesequencephoto")).Delete(MagicListPhoto);
                _CacheCountPhoto = -1;
            }
        }

        /// <summary>
        /// Marks every list row for deletion; the sequence itself stays unless the pre-save handler
        /// then finds no kept row.
        /// </summary>
        public void DeleteAllPhoto()
        {
            lock (MutexRead)
            {
                ((TClassTable)_SequencePhoto.GetTables("listesequencephoto")).Delete();
                _CacheCountPhoto = -1;
            }
        }

        /// <summary>
        /// Marks the root row, and so the whole sequence, for deletion; the pre-save handler calls
        /// it when no row is kept.
        /// </summary>
        public void DeleleSequencePhoto()
        {
            lock (MutexRead)
            {
                _SequencePhoto.Delete();
                _CacheCountPhoto = -1;
            }
        }

        /// <summary>
        /// The name is trimmed and lowercased before it is stored.
        /// </summary>
        public void SetSequencePhotoNom(string Nom)
        {
            _SequencePhoto["nom"] = Nom.Trim().ToLower();
        }

        /// <summary>
        /// Loads the file and replaces the image of an existing row; as in AddPhoto, an unreadable
        /// file becomes a translated error.
        /// </summary>
        public void SetSequencePhotoPhoto(MagicNumber MagicListPhoto, string FileName)
        {
            try
            {
                using (Image img = Image.FromFile(FileName, true))
                {
                    SetSequencePhotoPhoto(MagicListPhoto, img, GetImageFormat(FileName));
                }
            }
            catch (OutOfMemoryException)
            {
                throw new UEG_Exception(16777379, LoadPack.Translate("Fichier incompatible"));
            }
        }

        /// <summary>
        /// Replaces the image in place through SetImage, resized to the current maximum; the count
        /// cache is not touched because no row is added.
        /// </summary>
        public void SetSequencePhotoPhoto(MagicNumber MagicListPhoto, System.Drawing.Image Photo, ImageFormat ImageFormat)
        {
            ((TPhoto)((TClassTable)_SequencePhoto.GetTables("listesequencephoto"))[MagicListPhoto].GetTable("photo")).SetImage(Photo, ImageFormat, GetPhotoMaxSize());
        }

        public void SetSequencePhotoPhotoPosition(MagicNumber MagicListPhoto, int Pos, Boolean Fixe)
        {
            ((TClassTable)_SequencePhoto.GetTables("listesequencephoto")).SetTablePosition(MagicListPhoto, Pos, Fixe);
        }

        /// <summary>
        /// Moves web photos to the front in the given order, then purchase photos, and sets their
        /// media type. Web [5, 7] and purchase [9] end at positions 0, 1 and 2 as WEB, WEB and
        /// ACHAT.
        /// </summary>
        public void Aligment(Int64[] no_photoWeb, Int64[] no_photoAchat)
        {
            TClassTables Listess = (TClassTables)_SequencePhoto.GetTables("listesequencephoto");
            // On charge dans un tableau associatif
            Dictionary<Int64, TClassTable> tableAssoc = new Dictionary<Int64, TClassTable>();
            foreach (TClassTable liste_sequencephoto in Listess)
            {
                // Reads every row's number as a non-nullable value; when two rows share a number,
                // the first one wins in the map.
                Int64 no_photo = (Int64)liste_sequencephoto["no_photo"];
                if (!tableAssoc.ContainsKey(no_photo))
                {
                    tableAssoc.Add(no_photo, liste_sequencephoto);
                }
            }

            // Maintenant on aligne avec Web
            Int32 pos = 0;
            // Numbers that match no row are skipped and take no position.
            foreach (Int64 no_photo in no_photoWeb)
            {
                if (tableAssoc.ContainsKey(no_photo))
                {
                    Listess.SetTablePosition(tableAssoc[no_photo].MagicNumber, pos++, true);
                    tableAssoc[no_photo].GetTable("photo")["typemedia"] = (int)TypeMedia.WEB;
                }
            }

            // Puis avec Achat
            foreach (Int64 no_photo in no_photoAchat)
            {
                if (tableAssoc.ContainsKey(no_photo))
                {
                    Listess.SetTablePosition(tableAssoc[no_photo].MagicNumber, pos++, true);
                    tableAssoc[no_photo].GetTable("photo")["typemedia"] = (int)TypeMedia.ACHAT;
                }
            }
        }

        /// <summary>
        /// Records the sequence this one replaces; the next save sends the quarantine instruction
        /// for it.
        /// </summary>
        public void SetOldNoSequencePhoto(Int64? NoSequencePhoto)
        {
            _NoOLDSequencePhoto = NoSequencePhoto;
        }
        public void SetOldNoSequencePhoto(string NoSequencePhoto)
        {
            // An empty string and the %nil% marker both mean no previous sequence.
            if(NoSequencePhoto == "" || NoSequencePhoto == "%nil%")
                SetOldNoSequencePhoto((Int64?)null);
            else
                SetOldNoSequencePhoto(Convert.ToInt64(NoSequencePhoto));
        }

        /// <summary>
        /// Permet de lier a un autre objet en fin de sauvegarde les modifs.
        /// </summary>
        /// <param name="Table">nom de la table avec lavaleur d'index</param>
        /// <param name="NomRef">nom du champ stockant la valeur</param>
        /// <param name="NoRef">no de la valeur en vérité pour les champs JSONB</param>
        public void SetLien(string Table,string NomRef, Int64 NoRef)
        {
            // The link is stored only and applied by the pre-commit handler; a NoRef of 0 turns it
            // off.
            _TableLien = Table;
            _NomRefLien = NomRef;
            _NoRefLien = NoRef;
        }

        public void SetLien(string Table, string NomRef, string NoRef)
        {
            SetLien(Table, NomRef, Convert.ToInt64(NoRef));
        }

        /// <summary>
        /// Parses the number with Convert.ToInt64, so text that is not a number throws before any
        /// load.
        /// </summary>
        public static MetierSequencePhoto LoadFromSequencePhoto(ContexteMetier Contexte, string No_SequencePhoto)
        {
            return LoadFromSequencePhoto(Contexte, Convert.ToInt64(No_SequencePhoto));
        }

        /// <summary>
        /// Loads this instance with one sequence and its rows sorted by index ascending, the order
        /// the pre-save renumbering keeps.
        /// </summary>
        public void Load(ContexteMetier Contexte,string No_SequencePhoto)
        {
            Int64 noSequencePhoto = Convert.ToInt64(No_SequencePhoto);
            base.Load(Contexte, new ChampWhere(AliasSequencePhoto, string.Format("sequencephoto.no_sequencephoto = {0}", noSequencePhoto)
                , "", ""), new ChampWhere("listesequencephoto", "", "listesequencephoto.index ASC", ""));
        }

        /// <summary>
        /// Builds a fresh instance with the context's user parameters and loads the sequence into
        /// it.
        /// </summary>
        public static MetierSequencePhoto LoadFromSequencePhoto(ContexteMetier Contexte, Int64 No_SequencePhoto)
        {
            MetierSequencePhoto Metier = new MetierSequencePhoto(Contexte.UserParams);
            Metier.Load(Contexte, new ChampWhere(AliasSequencePhoto, string.Format("sequencephoto.no_sequencephoto = {0}", No_SequencePhoto)
                , "", ""), new ChampWhere("listesequencephoto", "", "listesequencephoto.index ASC", ""));
            return Metier;
        }

        /// <summary>
        /// Clone le métier dans un nouveau
        /// </summary>
        /// <returns></returns>
        public MetierSequencePhoto Clone()
        {
            // The copy gets new rows and a new sequence number on save, and takes the parameters
            // of this instance.
            MetierSequencePhoto Clone = new MetierSequencePhoto(_ParamsValues);

            // On ne clone PAS no sequence !

            var Photos = GetPhotos();
            // Each image goes through AddPhoto(Image) again, so it is resized and re-encoded.
            // Indexes are not copied, and a null media type becomes the enum's zero value.
            foreach (Photo photo in Photos)
            {
                Clone.AddPhoto(photo.Image, photo.ImageFormat, photo.typeMedia.GetValueOrDefault());
            }
            // Goes through the setter, so the copied name is trimmed and lowercased again.
            Clone.SetSequencePhotoNom(GetSequencePhotoNom());
            return Clone;
        }
        #endregion

        /// <summary>
        /// Always returns an empty list.
        /// </summary>
        public override List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            List<int> l = new List<int>();
            return l;
        }

        /// <summary>
        /// Replaces the replication priority set by the constructor; it affects instructions sent
        /// by later saves.
        /// </summary>
        public void SetRepPriorities(RepCommon.Constantes.RepPriorities RepPriorities)
        {
            this.RepPriorities = RepPriorities;
        }

        #region Tables
        /// <summary>
        /// Describes the root table: building a row also builds its list of child rows and sets the
        /// default name.
        /// </summary>
        private class Ref_SequencePhoto : TRefTable
        {
            public Ref_SequencePhoto()
                : base(AliasSequencePhoto)
            {
                this.EvConstruction += delegate(object sender, EventArgsConstruction e)
                {
                    new TClassTables(e.Parent, new Ref_ListeSequencePhoto());
                    // Puts the quarantaine column in the LECTURE mode of TypeRW on the root row.
                    e.Parent.Comportement.Force(TypeRW.LECTURE, new string[] { "quarantaine" });
                    //On personnalise le nom par défaut par "Diaporama"
                    e.Parent.SetLecture("nom", LoadPack.Translate("Diaporama"));
                };
            }
        }

        /// <summary>
        /// Describes a list row; each built row gets its own TPhoto subtable, so every row can
        /// reach its photo through GetTable("photo").
        /// </summary>
        private class Ref_ListeSequencePhoto : TRefTable
        {
            public Ref_ListeSequencePhoto()
                : base("listesequencephoto")
            {
                base.TypeInsWrite = TypeInsWrite.INSERT_WITH_ID_FROM_TABLE_WITH_COND_AND_UPDATE;
                this.EvConstruction += delegate(object sender, EventArgsConstruction e)
                {
                    new TPhoto(e.Parent);
                };
            }
        }

        /// <summary>
        /// Photo subtable that also keeps a decoded image in memory beside the base64 data column.
        /// </summary>
        private class TPhoto : TClassTable
        {
            private Image _Image;

            /// <summary>
            /// Decoded from the data column on first access and cached; an image injected before
            /// that access means no decoding happens.
            /// </summary>
            public Image Image
            {
                get 
                {
                    if (_Image == null)
                        _Image = StringSQL.ImgFromBase64((string)this["data"]);
                    return _Image;
                }
            }

            public TPhoto(RepMetier.TClassTable Parent)
                : base(Parent, new Ref_Photo())
            {
                // Raises the read-context event each time a photo is read, which drives the load
                // progress counter.
                this.EvImplementation += delegate(object sender, RepMetier.ContexteDeLecture.ContexteDeLectureEventArgs e)
                {
                    e.ContexteDeLecture.OnEvContexteDeLecture();
                };
            }

            /// <summary>
            /// Replaces the cached image without changing the stored data, MD5 or size.
            /// </summary>
            internal void InjectImage(Image img)
            {
                _Image = img;
            }

            /// <summary>
            /// Resizes to TailleMax, encodes in the given format, then fills data, MD5, size,
            /// format and quarantine from the encoded bytes.
            /// </summary>
            public void SetImage(Image Image, ImageFormat ImageFormat, int TailleMax)
            {
                this._Image = LoadPack.RetailImg(Image, TailleMax);
                byte[] tableau = LoadPack.HiResSaveImg(this._Image, ImageFormat, null);
                // The hash is taken over the encoded bytes, the same bytes stored as base64.
                string md5 = IOLicence.Md5Hash.HexaHash(tableau);

                this["data"] = Convert.ToBase64String(tableau);
                this["md5"] = md5;
                // Size is the length of the encoded bytes, not of the base64 text, which is about
                // a third longer.
                this["size"] = tableau.Length;
                this["imageformat"] = ImageFormat;
                this["quarantaine"] = 0;

                this.SetCreation();
            }

            /// <summary>
            /// Hides the inherited member; a row with no stored format reports JPEG.
            /// </summary>
            public new ImageFormat ImageFormat
            {
                get 
                {
                    if (this["imageformat"] == null)
                        return ImageFormat.Jpeg;
                    else
                        return (ImageFormat)this["imageformat"];
                }
            }

            /// <summary>
            /// Stores caller-supplied bytes and hash as they are; the format column is left
            /// unchanged.
            /// </summary>
            public void SetImage(string Md5, byte[] PhotoBytes)
            {
                this["data"] = Convert.ToBase64String(PhotoBytes);
                this["md5"] = Md5;
                this["size"] = PhotoBytes.Length;
                this["quarantaine"] = 0;

                this.SetCreation();
            }
        }

        /// <summary>
        /// Describes the photo table; manual writes go through an InsertPhoto instruction built
        /// from the row's fields.
        /// </summary>
        private class Ref_Photo : TRefTable
        {
            public override Instruction OnCreateInstructionForManual(TClassTable obj, string table, Fields fields)
            {
                return new InsertPhoto(fields);
            }

            public Ref_Photo()
                : base("photo")
            {
                // Sets the insert mode of photo rows to INSERT_WITH_ID_REPLACE, while list rows
                // use their own mode.
                base.TypeInsWrite = TypeInsWrite.INSERT_WITH_ID_REPLACE;
                this.EvConstruction += delegate(object sender, EventArgsConstruction e)
                {
                };
            }
        }
        #endregion
    }
}
