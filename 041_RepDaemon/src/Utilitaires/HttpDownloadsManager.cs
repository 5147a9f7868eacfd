/*
 * Keeps an in-memory registry of pending HTTP downloads keyed by a random ID, which callers later
 * fetch with GetDownload. AddDownload turns a zone-relative file name, or a '|'-separated
 * multi-file spec, into an HttpDownloadArgs through _ZoneFile. _ZoneFile rejects paths that
 * resolve outside the configured zone directory. Every lookup and insert first drops entries at
 * least one hour old, and all dictionary access happens under a lock on the dictionary.
 */
using RepClient.Utilitaires;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.IO;

namespace RepDaemon.Utilitaires
{
    public class HttpDownloadsManager
    {
        RepDaemon _ParentDaemon;

        public HttpDownloadsManager(RepDaemon ParentDaemon)
        {
            this._ParentDaemon = ParentDaemon;
        }

        #region Gestion téléchargement http étendue

        Dictionary<string, HttpDownloadArgs> _CurrentHttpDownloads = new Dictionary<string, HttpDownloadArgs>();

        public HttpDownloadArgs GetDownload(string DownloadID)
        {
            lock (_CurrentHttpDownloads)
            {
                // Expired entries are purged before the lookup, so an ID older than an hour
                // returns null.
                _CleanHttpDownloads();
                if (_CurrentHttpDownloads.ContainsKey(DownloadID))
                    return _CurrentHttpDownloads[DownloadID];
                else
                    return null;
            }
        }

        void _CleanHttpDownloads()
        {
            List<string> ToDelete = new List<string>();
            // Monitor locks are reentrant, so this works when called alone and from inside the
            // lock held by GetDownload or AddDownload.
            lock (_CurrentHttpDownloads)
            {
                foreach (HttpDownloadArgs Item in _CurrentHttpDownloads.Values)
                    if (Item.Age.TotalHours >= 1)
                        ToDelete.Add(Item.DownloadID);

                foreach (string Delete in ToDelete)
                    _CurrentHttpDownloads.Remove(Delete);
            }
        }

        public HttpDownloadArgs AddDownload(SymmetricAlgorithm Crypto, string Filename)
        {

            RandomNumberGenerator R = RandomNumberGenerator.Create();
            byte[] Bytes = new byte[1024];
            R.GetBytes(Bytes);

            // The 1024 random bytes encode to 1368 Base64 characters. Replacing '/' keeps the ID
            // free of path separators, while '+' and '=' remain.
            String ID = DateTime.Now.Ticks.ToString() + Convert.ToBase64String(Bytes).Replace('/', '-');

            HttpDownloadArgs NewElement = null;
            if (MultiFileStreamMaker.IsMultiFileStream(Filename))
            {
                
                // The expected form is folder|files|third part. For example, "dir|a.txt*b.sql|x"
                // gives folder "dir" and the files zone+"dir/a.txt" and zone+"dir/b.sql". Any
                // other part count throws.
                string[] Files = Filename.Split('|');
                if (Files.Length == 3 && Directory.Exists(_ZoneFile(Files[0])))
                {
                    String[] FilesToAdd = Files[1].Split('*');
                    String[] FilesArray = new String[FilesToAdd.Length];
                    for (int i = 0;  i < FilesToAdd.Length; i++)
                        FilesArray[i] = _ZoneFile(Files[0] + Path.DirectorySeparatorChar + FilesToAdd[i]);
                    
                    if (FilesToAdd.Length > 0)
                        NewElement = HttpDownloadArgs.CreateArgsForFolder(ID, Crypto,
                            Files[0], Files[0] + ".pmpf", FilesArray);
                    else
                        throw new ArgumentException();
                }
                else
                    throw new ArgumentException();
            }
            else if (NeedToCompress(Filename.Substring(Math.Max(0, Filename.LastIndexOf('.')))))
                NewElement = HttpDownloadArgs.CreateArgsForFile(
                    ID,
                    Crypto,
                    _ZoneFile(Filename),
                    true);
            else
                NewElement = HttpDownloadArgs.CreateArgsForFile(
                    ID,
                    Crypto,
                    _ZoneFile(Filename),
                    false);

            

            lock (_CurrentHttpDownloads)
            {
                _CleanHttpDownloads();
                _CurrentHttpDownloads.Add(NewElement.DownloadID, NewElement);
            }

            return NewElement;
        }

        string _ZoneFile(string RelPath)
        {
            string Zone = _ParentDaemon.Config.ZonePath ?? "";
            // This is plain concatenation with no separator added, so "/srv/zone" + "f" gives
            // "/srv/zonef", which the check below rejects.
            string Combined = Zone + RelPath;
            string Base = Path.GetFullPath(Zone == "" ? "." : Zone);
            string BaseTrimmed = Base.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string BaseWithSep = BaseTrimmed + Path.DirectorySeparatorChar;
            string Full = Path.GetFullPath(Combined == "" ? "." : Combined);
            StringComparison Cmp = Path.DirectorySeparatorChar == '\\' ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            // A path is accepted only if it resolves to the zone directory itself or somewhere
            // below it. For example, zone "/srv/zone/" with "../x" resolves to "/srv/x" and
            // throws. The comparison ignores case when the separator is a backslash, and the
            // unresolved Combined string is returned.
            if (!Full.StartsWith(BaseWithSep, Cmp) &&
                !string.Equals(Full.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar), BaseTrimmed, Cmp))
                throw new ArgumentException();
            return Combined;
        }

        public static bool NeedToCompress(string FileExt)
        {
            switch (FileExt)
            {
                case ".txt": return true;
                case ".sql": return true;
                case ".pdf": return true;
            }
            return false;
        }
        #endregion
    }
}
