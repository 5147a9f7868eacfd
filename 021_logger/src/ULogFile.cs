/*
 * Writes log lines to dated, numbered files in one directory and chains RSA signatures over AUDIT
 * lines. Write takes the lock, opens or switches the file when the day changes and signs AUDIT
 * lines once SetAuthoritative has given a private key. It then queues the line. Queued lines reach
 * the StreamWriter on Flush, which Write triggers when the queue passes BufferSize, for WARN and
 * above, or under AutoFlush. A file that has grown past LogMaxSize after a flush is closed and
 * replaced by the next numbered file for the same day. Each signature covers the previous
 * signature plus the line without its tag, and the static HashLogLine and RemoveSignatureFromLine
 * are shared with ULogParsedLine so verification recomputes the same hash.
 */
using LoadResources;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace logger
{
    /// <summary>
    /// A log file (.log)
    /// </summary>
    public class ULogFile : IDisposable
    {
        /// <summary>   
        /// 100Mo max per log file
        /// </summary>
        public const int LogMaxSize = 1024 * 1024 * 100;

        /// <summary>
        /// Twelve-digit date tag, year to minute, placed after the counter in new file names;
        /// ULogFileDetail.Date parses it back with the same pattern.
        /// </summary>
        public const string LogDateTagFile = "yyyyMMddHHmm";

        /// <summary>
        /// Tag d'entete apposée à la fin de la ligne [:] : signature
        /// </summary>
        public const string SignatureTag = "\t[sign:{0}]";
        /// <summary>
        /// Search markers for the tag made by SignatureTag: it begins at the tab and ends at the
        /// first closing bracket after it.
        /// </summary>
        const string _StartSearchSignatureTag = "\t[sign:";
        const string _EndSearchSignatureTag = "]";

        /// <summary>
        /// Public key authorized to check the chain of signature on a log file
        /// </summary>
        AsymmetricAlgorithm _PubKey;
        /// <summary>
        /// Private key for make signature line
        /// </summary>
        AsymmetricAlgorithm _PrivateKey;

        /// <summary>
        /// Active la possibilité de signer les logs AUDIT
        /// </summary>
        /// <param name="privateKey"></param>
        public void SetAuthoritative(AsymmetricAlgorithm privateKey)
        {
            // Setting a key turns on signing for AUDIT lines from the next Write; null turns it
            // off again.
            this._PrivateKey = privateKey;
        }
        /// <summary>
        /// Authoritative sign AUDIT logs
        /// </summary>
        public bool Authoritative { get { return _PrivateKey != null; } }

        /// <summary>
        /// Le contenu pour le précédent
        /// </summary>
        byte[] _LastSignature;

        /// <summary>
        /// Répertoire des journaux
        /// </summary>
        public string LogsPath { get; private set; }
        /// <summary>
        /// Nom servant à l'identification des fichiers de journaux
        /// </summary>
        public string CanonicalName { get; private set; }
        
        /// <summary>
        /// Force un enoyer immédiat des données dans le seek
        /// </summary>
        public bool AutoFlush { get; set; }
        /// <summary>
        /// Lines tolerated in the queue before Write flushes: the flush happens once the queue
        /// holds more than this, e.g. on the 101st line with the default.
        /// </summary>
        public int BufferSize = 100;

        /// <summary>
        /// Peut-etre appelé par plusieurs thread pour sauvegarder le journal
        /// </summary>
        readonly object _SyncLogObj = new object();

        /// <summary>
        /// Stream de ecriture du journal
        /// </summary>
        StreamWriter _LogOutputStream;
        /// <summary>
        /// Chemin du fichier ouvert en écriture
        /// </summary>
        public string CurrentFilename { get; private set; }
        /// <summary>
        /// Date du fichier ouvert en écriture
        /// </summary>
        /// <remarks>un nouveau fichier est créé chaque jour</remarks>
        DateTime _OpenForWriteDate = new DateTime(2000, 1, 1);

        /// <summary>
        /// Contient les journaux à ecrire sur le disque
        /// </summary>
        Queue<string> _LogOutputData = new Queue<string>();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="path"></param>
        /// <param name="canonicalName"></param>
        /// <param name="pubKey"></param>
        internal ULogFile(string path, string canonicalName, AsymmetricAlgorithm pubKey)
        {
            this.LogsPath = path;
            this.CanonicalName = canonicalName;
            this._PubKey = pubKey;

            // Created up front so that File.Open in OpenForWriteAtDate does not fail on a missing
            // folder.
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
        }

        /// <summary>
        /// Force la sauvegarde sur le disque de tous les buffers memoire
        /// </summary>
        public void Flush()
        {
            lock (_SyncLogObj)
            {
                // With no open stream the queued lines simply stay queued until a file is open.
                if (_LogOutputStream != null)
                {
                    // Dequeued in arrival order, so lines reach the file in the order Write
                    // accepted them.
                    while (_LogOutputData.Count > 0)
                    {
                        _LogOutputStream.WriteLine(_LogOutputData.Dequeue());
                    }
                    _LogOutputStream.Flush();
                }
            }
        }

        /// <summary>
        /// Referme le fichier de log
        /// </summary>
        public void CloseWrite()
        {
            lock (_SyncLogObj)
            {
                if (_LogOutputStream != null)
                {
                    // Flush takes the same lock again, which a C# lock allows on the owning
                    // thread, so the queue is emptied into the file before it closes.
                    Flush();
                    _LogOutputStream.Close();
                    _LogOutputStream = null;
                    // Resetting the open date to its initial value makes the next Write or
                    // OpenForWriteAtDate see a different day and open a file again.
                    _OpenForWriteDate = new DateTime(2000, 1, 1);
                    CurrentFilename = null;
                }
            }
        }

        /// <summary>
        /// Close all properly
        /// </summary>
        public void Dispose()
        {
            CloseWrite();
        }

        public class UlogFileDetailIndexComparer : IComparer<ULogFileDetail>
        {
            public int Compare(ULogFileDetail x, ULogFileDetail y)
            {
                // Orders details by file counter only, ignoring the date tag.
                return x.Counter.CompareTo(y.Counter);
            }
        }

        /// <summary>
        /// Transfert a Filename to a ULogFileDetail. 
        /// Return null if the filename is not a log file.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static ULogFileDetail ConvertFilenameToDetail(string filename)
        {
            if (filename == null)
                return null;
            // Both plain and .log.bz2 names are recognised; anything else yields null.
            if (filename.EndsWith(".log") || filename.EndsWith(".log.bz2"))
            {
                // Splitting on '-' and '.' gives counter, date tag and extension, e.g.
                // "000000005-<tag>app.log" gives {"000000005", "<tag>app", "log"}; infos[1] keeps
                // the date tag as its prefix.
                string[] infos = Path.GetFileName(filename).Split('-', '.');
                if (infos.Length > 2)
                {
                    int iX = 0;
                    // A non-numeric first piece means the name does not follow this scheme, and
                    // null is returned.
                    if (int.TryParse(infos[0], out iX))
                    {
                        return new ULogFileDetail { Counter = iX, DateTag = infos[1], Filename = filename };
                    }
                }
            }
            return null;
        }

        public class ULogFileDetail
        {
            public string DateTag;
            /// <summary>
            /// Stays null until a parse succeeds, so a tag that does not parse is tried again on
            /// each read of Date.
            /// </summary>
            DateTime? _ResolvedDate;
            /// <summary>
            /// Date of the file content
            /// </summary>
            public DateTime Date
            {
                get
                {
                    if (_ResolvedDate == null)
                    {
                        DateTime d = DateTime.MinValue;
                        // Tries the full minute-precision tag first, then a day-only prefix; if
                        // neither parses, Date is DateTime.MinValue.
                        if (DateTag.Length >= 12 && DateTime.TryParseExact(DateTag.Substring(0, 12), LogDateTagFile, CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
                        {
                            _ResolvedDate = d;
                        }
                        else if (DateTag.Length >= 8 && DateTime.TryParseExact(DateTag.Substring(0, 8), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
                        {
                            _ResolvedDate = d;
                        }
                    }
                    return _ResolvedDate ?? DateTime.MinValue;
                }
            }
            public int Counter;
            public string Filename;

            public static int SortByDate(ULogFileDetail d1, ULogFileDetail d2)
            {
                // Compares the raw tags; with the fixed-width digit prefix this follows time
                // order, with the canonical name deciding ties.
                return d1.DateTag.CompareTo(d2.DateTag);
            }
            public static int SortByCounter(ULogFileDetail d1, ULogFileDetail d2)
            {
                return d1.Counter.CompareTo(d2.Counter);
            }
        }

        /// <summary>
        /// Detailed Arg for the overridable action InitLogFile
        /// </summary>
        public class OpenedLogFileEventArgs
        {
            public bool IsNewFile { get; private set; }
            public string Filename { get; private set; }
            internal OpenedLogFileEventArgs(bool isNewFile, string filename)
            {
                IsNewFile = isNewFile;
                Filename = filename;
            }
        }

        /// <summary>
        /// Pour suivi site spécifique uniquement
        /// </summary>
        public event OpenedLogFileEventHandler LogFileOpened;
        public delegate void OpenedLogFileEventHandler(ULogFile.OpenedLogFileEventArgs args);

        /// <summary>
        /// Ouvre le fichier de journal pour la date indiquée
        /// Un nouveau fichier est créé chaque jour, ou sur demande
        /// </summary>
        /// <param name="date"></param>
        /// <param name="newFile"></param>
        public void OpenForWriteAtDate(DateTime date, bool newFile = false)
        {
            // Returns at once when a file for this calendar day is already open, since only the
            // date part is compared; the size rollover reaches the file switch only because
            // CloseWrite has reset the open date beforehand.
            lock (_SyncLogObj)
            {
                /// le même jour attendez !
                if (_OpenForWriteDate == date.Date)
                    return;

                /// Manage a dynamic file switch
                CloseWrite();


                /// Search for opened file for this date marker
                /// -----------------------------------------------
                ULogFileDetail detail = ConvertFilenameToDetail(ULogSystem.FetchLogFiles(LogsPath).LastOrDefault());
                // The last name returned by ULogSystem.FetchLogFiles is reused only when newFile
                // is false, it is an uncompressed .log and its date tag begins with this day's
                // yyyyMMdd; its last signature is read back so new AUDIT lines chain onto those
                // already in the file.
                bool isNewFile = false;
                string filename = null;
                if (!newFile
                    && detail!=null && detail.Filename.EndsWith(".log") && detail.DateTag.StartsWith(date.ToString("yyyyMMdd")))
                {
                    filename = detail.Filename;

                    _LastSignature = ULogReader.SearchSignature(filename, true);
                }
                else
                {
                    isNewFile = true;
                    // Otherwise the counter goes one past the last file's, or 0 when there is
                    // none, padded to nine digits; a last counter of 4 gives a name starting
                    // "000000005-", then the date tag and CanonicalName.
                    filename = Path.Combine(LogsPath, (string.Format("{0:D9}-{1}{2}.log", (detail == null) ? (0) : (detail.Counter + 1), date.ToString(LogDateTagFile), this.CanonicalName)));
                    _LastSignature = ULogReader.SearchSignature(filename, false);
                }
                CurrentFilename = filename;
                // Opened in append mode with read sharing, so readers can open the file while it
                // is being written.
                _LogOutputStream = new StreamWriter(File.Open(CurrentFilename, FileMode.Append, FileAccess.Write, FileShare.Read), Encoding.UTF8);
                // Automatic flushing stays off; the queue and Flush decide when bytes reach the
                // disk.
                _LogOutputStream.AutoFlush = false;
                _OpenForWriteDate = date.Date;

                /// Notification
                /// --------------
                OpenedLogFileEventHandler handle = this.LogFileOpened;
                // The handler is copied to a local before the check so an unsubscribe in between
                // cannot lead to invoking null.
                if (handle != null)
                {
                    handle(new OpenedLogFileEventArgs(isNewFile,filename));
                }
            }
        }

        /// <summary>
        /// HashLog(PreviousSign() + Clean(logLine)) -> Sign
        /// 
        /// Clean=Remove signature tag
        /// </summary>
        /// <param name="logLine"></param>
        /// <returns></returns>
        string SignLine(string logLine)
        {
            /// Remove signature if possible
            logLine = RemoveSignatureFromLine(logLine);

            // Runs under the Write lock, with _LastSignature as both input and output, so signed
            // lines are produced in the same order they are queued and the chain follows file
            // order.
            AsymmetricAlgorithm key = _PrivateKey;
            StringBuilder b = new StringBuilder();
            b.Append(logLine);

            /// set signature
            RSAPKCS1SignatureFormatter f = new RSAPKCS1SignatureFormatter(key);
            f.SetHashAlgorithm("SHA1");
            
            // The signed hash covers the previous signature bytes followed by the cleaned line,
            // linking each AUDIT line to the one signed before it; the tag then appended is
            // "\t[sign:<base64>]".
            byte[] newSignature = f.CreateSignature(HashLogLine(logLine, _LastSignature));
            b.AppendFormat(SignatureTag, Convert.ToBase64String(newSignature));
            _LastSignature = newSignature;
            return b.ToString();
        }

        /// <summary>
        /// Ajoute une ligne au journal, signée si elle est de niveau AUDIT
        /// </summary>
        public void Write(DateTime date, LogLevel logLevel, string logLine, bool autosign = true)
        {
            lock (_SyncLogObj)
            {
                /// if it's a new day, we need a new file
                if (_OpenForWriteDate != date.Date)
                {
                    // The file switch happens before the line is queued, so the line lands in the
                    // file of its own day.
                    OpenForWriteAtDate(date);
                }

                /// every "AUDIT" logs are signed
                if (autosign && _PrivateKey != null && logLevel == LogLevel.AUDIT)
                {
                    // Only AUDIT lines are signed, and only when a private key is set and autosign
                    // is true.
                    logLine = SignLine(logLine);
                }

                _LogOutputData.Enqueue(logLine);

                /// Send log files to disk, if the queue is full or it's a warning or more or auto
                if (_LogOutputData.Count > BufferSize || logLevel >= LogLevel.WARN || AutoFlush)
                {
                    // A full queue, a level at or above WARN in enum order, or AutoFlush forces
                    // this flush, so such entries are written to the stream before Write returns.
                    Flush();

                    /// if the log file is too much big, we have to close it and spread it !
                    if (_LogOutputStream.BaseStream.Length > LogMaxSize)
                    {
                        // Size is checked only after a flush; CloseWrite resets the open date so
                        // OpenForWriteAtDate with newFile true opens the next numbered file
                        // instead of returning early.
                        CloseWrite();
                        OpenForWriteAtDate(date, true);
                    }
                }
            }
        }

        /// <summary>
        /// Signing and ULogParsedLine verification both call this, so they must pass exactly the
        /// same line text and previous signature.
        /// </summary>
        public static byte[] HashLogLine(string logLine, byte[] previousSign)
        {
            using (SHA1Managed hasher = new SHA1Managed())
            {
                // Writing through a CryptoStream into Stream.Null feeds the hasher without keeping
                // data; disposing the CryptoStream finalises the hash, which is why Hash is read
                // only after the inner using block.
                using (var strWr = new CryptoStream(Stream.Null, hasher, CryptoStreamMode.Write))
                {
                    // With no previous signature, as for the first signed line, only the line's
                    // UTF-8 bytes are hashed.
                    if (previousSign != null)
                    {
                        strWr.Write(previousSign, 0, previousSign.Length);
                    }
                    var content = System.Text.Encoding.UTF8.GetBytes(logLine);
                    strWr.Write(content, 0, content.Length);
                }
                return hasher.Hash;
            }
        }

        /// <summary>
        /// Signature sample=....[sign:YAsgnWB5Gefiseeb5vwmpkgVfZAAAA==]
        /// </summary>
        /// <param name="logLine"></param>
        /// <param name="sign"></param>
        /// <returns></returns>
        static bool SignatureTool(string logLine, out byte[] sign, out string lineWithoutSign)
        {
            sign = null;
            lineWithoutSign = logLine;
            try
            {
                /// Detection de la balise de signature en fin de ligne
                var signIdx = logLine.IndexOf(_StartSearchSignatureTag);
                // Only the first "\t[sign:" is considered, and one found at index 0 is ignored
                // just like a missing one.
                if (signIdx > 0)
                {
                    /// Recherche du code de signature
                    signIdx += _StartSearchSignatureTag.Length;
                    var endLine = logLine.IndexOf(_EndSearchSignatureTag, signIdx);
                    if (endLine > 0)
                    {
                        var signStr = logLine.Substring(signIdx, endLine - signIdx);
                        sign = Convert.FromBase64String(signStr);
                        // The tag is cut out and the text on both sides kept, e.g.
                        // "text\t[sign:XXXX]\trest" becomes "text\trest".
                        lineWithoutSign = logLine.Substring(0, signIdx- _StartSearchSignatureTag.Length) + logLine.Substring(endLine+1);
                    }
                }
            }
            catch
            {
            }
            // Any exception, such as tag content that is not valid Base64, is swallowed and leaves
            // the line unchanged with a false result.
            return sign != null;
        }
        /// <summary>
        /// Extrait la signature de la ligne de bloc
        /// </summary>
        /// <param name="logLine"></param>
        /// <returns></returns>
        public static byte[] ExtractSignatureFromLine(string logLine)
        {
            byte[] sign = null;
            string lineWithoutSign;
            if (SignatureTool(logLine, out sign, out lineWithoutSign))
            {
                return sign;
            }
            return null;
        }
        /// <summary>
        /// Remove signature if possible, or return a clone of the original ligne
        /// </summary>
        /// <param name="logLine"></param>
        /// <returns></returns>
        public static string RemoveSignatureFromLine(string logLine)
        {
            byte[] sign = null;
            string lineWithoutSign;
            /// set signature if exists, anyway return lineWithoutSign
            SignatureTool(logLine, out sign, out lineWithoutSign);
            // The stripped line is returned whether or not a signature was found.
            return lineWithoutSign;
        }
    }
}
