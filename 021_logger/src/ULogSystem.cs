/*
 * Central logging hub. It holds the record path, threshold, console mode and signing keys, plus
 * one ULogFile per NUR under <path>/<NUR>. RecordLogEntry flattens an entry to one line and prints
 * it to the console when that is enabled. It appends the tab-separated encoded line to the current
 * NUR's file when the level reaches the threshold, and passes it to LogsCallback. All of this runs
 * under a static lock shared by every instance. InitAudit should run before Init or ChangeNUR,
 * because files receive the public key when they are created and the private key when they become
 * current. Files are only written after Init has been given a path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Reflection;
using logger.Chiffrement;
using System.Text.RegularExpressions;
using ICSharpCode.SharpZipLib.BZip2;
using System.Security.Cryptography;

namespace logger
{
    public class ULogSystem
    {




        /// <summary>
        /// One more than the largest LogLevel value, computed by the static constructor.
        /// </summary>
        internal static int _LogLevelNumber = 0;

        private const string _SignTag = "\t[sign:";
        /// <summary>
        /// Caches ListLogNURs. It is reset to null when any NUR opens a new file, so a newly
        /// created directory is listed again.
        /// </summary>
        private int[] _LogNURCache = null;

        /// <summary>
        /// These fields back GetStaticLocalDate. They are static, so every instance shares them,
        /// and they are read and written without the lock.
        /// </summary>
        static DateTime _cacheLastTime = DateTime.UtcNow;
        static DateTime _cacheLastTimeLocal = DateTime.Now;

        public const char LogItemSeparator = '\t';


        internal bool _DebugMode = false;

        private System.Security.Cryptography.AsymmetricAlgorithm _SignPrivateKey;
        public System.Security.Cryptography.AsymmetricAlgorithm PubKey;


        /// <summary>
        /// Static, so one lock serialises console output, file writes and reconfiguration across
        /// all instances. Monitor locks are reentrant, which lets Init call ChangeNUR while it
        /// holds the lock.
        /// </summary>
        static object _SyncLogObj = new object();


        private logger.ColorConsole.ExtConsole _ColorConsoleOut = null;
        private Boolean _ConsoleOut = false;
        private ULogFile _CurrentFileLog;
        /// <summary>
        /// Stays null until Init receives a path, and Close sets it back to null. While it is null,
        /// OpenFileLogsForNUR returns null and ImportLogs throws.
        /// </summary>
        private Dictionary<int,ULogFile> _FilesLogs;
        private string _LogFilePath;
        private bool _AutoFlush;
        int _NUR = 0;
        public ULogCallbackHandler LogsCallback;

        public delegate void ULogCallbackHandler(LogLine logLine);

        /// <summary>
        /// Returns null when no path is set. With root "logs" and nur 3, it gives "logs" combined
        /// with "3" using the platform separator.
        /// </summary>
        public string GetDirectoryForNUR(int nur)
        {
            string logDir = _LogFilePath;
            if (logDir == "" || logDir == null)
                return null;
            return Path.Combine(logDir, nur.ToString());
        }

        /// <summary>
        /// Only subdirectory names that parse as integers count, and names such as "tmp" are
        /// ignored. An empty path returns an empty array without filling the cache.
        /// </summary>
        public int[] ListLogNURs()
        {
            int[] res = _LogNURCache;
            if (res == null)
            {
                string logDir = _LogFilePath;
                if (logDir == "" || logDir == null)
                    return new int[0];
                List<int> l = new List<int>();
                foreach (string nurDir in Directory.GetDirectories(logDir))
                {
                    int n = 0;
                    if (int.TryParse(Path.GetFileName(nurDir), out n))
                    {
                        l.Add(n);
                    }

                }
                _LogNURCache = res = l.ToArray();
            }
            return res;
        }

        /// <summary>
        /// Accepts names of the form digits, dash, twelve digits, "-NUR", digits, ".log", with an
        /// optional ".bz2". The extension test ignores case, but the regex is case-sensitive, so
        /// ".LOG" is still rejected. A missing or null directory gives an empty list.
        /// </summary>
        public static IEnumerable<string> FetchLogFiles(string directory)
        {
            List<string> param = new List<string>();
            if ((directory != null && Directory.Exists(directory)))
            {
                foreach (string file in Directory.GetFiles(directory))
                {
                    if ((file.EndsWith(".log", StringComparison.InvariantCultureIgnoreCase) || file.EndsWith(".log.bz2", StringComparison.InvariantCultureIgnoreCase)))
                    {
                        if ((Regex.IsMatch(Path.GetFileName(file), "^\\d+-\\d{12}-NUR\\d+\\.log(\\.bz2)?$")))
                        {
                            param.Add(file);
                        }
                    }
                }
            }
            // The sort uses full paths with the default string comparer. The reader relies on this
            // order for both next-file and previous-file searches.
            param.Sort();
            return param;
        }

        /// <summary>
        /// Starts as the default manager. OpenAuditNF525 and CloseAuditNF525 always close the
        /// current manager before replacing it, so this field is never left null by them.
        /// </summary>
        internal IGestionnaireAuditNF525 _AuditNF525Manager = new logger.AuditNF525.GestionnaireAuditNF525ParDefaut();

        public IGestionnaireAuditNF525 NF525Manager
        {
            get
            {
                return this._AuditNF525Manager;
            }
        }



        /// <summary>
        /// Converts to local time only when the UTC clock value has changed since the last call.
        /// Otherwise it returns the cached local value, so calls within one clock tick get an
        /// identical timestamp.
        /// </summary>
        static public DateTime GetStaticLocalDate()
        {
            var utcNow = DateTime.UtcNow;
            if (utcNow != _cacheLastTime)
            {
                _cacheLastTime = utcNow;
                _cacheLastTimeLocal = utcNow.ToLocalTime();
            }
            return _cacheLastTimeLocal;
        }


        public delegate void OpenedLogFileEventHandler(ULogSystem logSystem, OpenedLogFileEventArgs args);
        public event OpenedLogFileEventHandler LogFileOpened;
        public string LogFilePath
        {
            get { return _LogFilePath; }
        }

        /// <summary>
        /// The value is stored here as well, because files opened later for other NURs take their
        /// initial AutoFlush from this field.
        /// </summary>
        public bool AutoFlush
        {
            get { return _CurrentFileLog == null ? this._AutoFlush : _CurrentFileLog.AutoFlush; }
            set
            {
                this._AutoFlush = value;
                if (_CurrentFileLog != null)
                    _CurrentFileLog.AutoFlush = _AutoFlush;
            }
        }
        public int NUR
        {
            get { return _NUR; }
        }

        public class OpenedLogFileEventArgs
        {
            public bool IsNewFile { get; private set; }
            public int NUR { get; private set; }
            public string Filename { get; private set; }

            internal OpenedLogFileEventArgs(bool isNewFile, int nur, string filename)
            {
                this.IsNewFile = isNewFile;
                this.NUR = nur;
                this.Filename = filename;
            }
        }

        public class LogFilesFromDirectoryResponse
        {
            public readonly string[] Files;
            public readonly int[] Indexes;
            public string FirstFile
            {
                get
                {
                    return Files.Length == 0 ? null : Files[0];
                }
            }
            public string LastFile
            {
                get
                {
                    return Files.Length == 0 ? null : Files[Files.Length - 1];
                }
            }

            public readonly int MaxIndex;

            internal LogFilesFromDirectoryResponse(int maxIndex, string[] files, int[] indexes)
            {
                this.Files = files;
                this.Indexes = indexes;
                this.MaxIndex = maxIndex;
            }
        }



        /// <summary>
        /// Entries below this level still reach the console and the callback, but they are not
        /// written to file.
        /// </summary>
        private LogLevel _LogsRecordThresold = LogLevel.INFO;



        /// <summary>
        /// An 8-character context id built by SetSeed.
        /// </summary>
        internal string SystemCtxId = "";


        public ULogSystem()
        {
            this.SetSeed(0);
        }



        /// <summary>
        /// Loads the PEM from the embedded resource "logger.Keys.logs.key". The public key is used
        /// for verification and the private key for signing. Any failure, including a missing
        /// resource, surfaces as one generic exception.
        /// </summary>
        public void InitAudit()
        {
            try
            {
                using (StreamReader stream = new StreamReader(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("logger.Keys.logs.key")))
                {
                    var pem = logger.Chiffrement.PEMUtils.LoadPEMCertificate(stream);
                    this.PubKey = pem.PublicKey.Key;
                    this._SignPrivateKey = pem.PrivateKey;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Impossible de charger la clé de chiffrement des journaux");
            }
        }



        /// <summary>
        /// Closes the current manager before swapping it in, all under the lock. A null argument
        /// installs a fresh default manager.
        /// </summary>
        public void OpenAuditNF525(IGestionnaireAuditNF525 gestionnaire_audit)
        {
            lock (_SyncLogObj)
            {
                if (this._AuditNF525Manager != null)
                    this._AuditNF525Manager.Close();

                if (gestionnaire_audit == null)
                    gestionnaire_audit = new logger.AuditNF525.GestionnaireAuditNF525ParDefaut();

                this._AuditNF525Manager = gestionnaire_audit;
            }
        }

        public void CloseAuditNF525()
        {
            lock (_SyncLogObj)
            {
                if (this._AuditNF525Manager != null)
                    this._AuditNF525Manager.Close();

                this._AuditNF525Manager = new logger.AuditNF525.GestionnaireAuditNF525ParDefaut();
            }
        }



        /// <summary>
        /// Disposes the files if the object is collected without Close. This runs on the finalizer
        /// thread and takes the shared static lock there.
        /// </summary>
        ~ULogSystem()
        {
            this.Close();
        }



        public bool DebugMode
        {
            get { return _DebugMode; }
            set { _DebugMode = value; }
        }
        /// <summary>
        /// Scans every LogLevel value for the largest one. For example, values 0 to 5 give 6.
        /// </summary>
        static ULogSystem()
        {
            _LogLevelNumber = 0;
            foreach (int b in Enum.GetValues(typeof(LogLevel)))
            {
                if (_LogLevelNumber < b)
                    _LogLevelNumber = b;
            }
            _LogLevelNumber++;
        }

        /// <summary>
        /// Switches which NUR's file receives entries. The old file has its signing key withdrawn
        /// through SetAuthoritative(null), so only the current file signs. The new file is reused
        /// or opened and then given the key.
        /// </summary>
        public void ChangeNUR(int NUR)
        {
            lock (_SyncLogObj)
            {
                // A null current file forces a reopen even when the NUR is unchanged. Init depends
                // on this, because Close has just cleared the current file.
                if ((this._NUR == NUR) && (this._CurrentFileLog != null))
                {
                    return;
                }
                if (_CurrentFileLog != null)
                    _CurrentFileLog.SetAuthoritative(null);
                this._NUR = NUR;
                if (this._LogFilePath != null && this._LogFilePath != "")
                {
                    this._CurrentFileLog = this.OpenFileLogsForNUR(this._NUR);
                    if (this._CurrentFileLog != null)
                        this._CurrentFileLog.SetAuthoritative(this._SignPrivateKey);
                }
                else
                {
                    // With no path configured, there is no current file and entries go only to the
                    // console and the callback.
                    this._CurrentFileLog = null;
                }
            }
        }

        /// <summary>
        /// Returns null before Init. Otherwise it keeps exactly one ULogFile per NUR, created
        /// lazily and reused afterwards, with the file name suffix "-NUR&lt;nur&gt;", for example
        /// "-NUR3".
        /// </summary>
        private ULogFile OpenFileLogsForNUR(int nur)
        {
            if (this._FilesLogs == null)
                return null;
            if (this._FilesLogs.ContainsKey(nur))
                return this._FilesLogs[nur];
            ULogFile plf = new ULogFile(Path.Combine(this._LogFilePath, nur.ToString()), string.Format("-NUR{0}", nur), this.PubKey);
            plf.AutoFlush = this._AutoFlush;
            // The handler captures nur, so events from any NUR's file are forwarded with the right
            // number. The audit entry is only recorded when that NUR is the current one.
            plf.LogFileOpened += (ULogFile.OpenedLogFileEventArgs args) =>
            {
                if (args.IsNewFile)
                {
                    this._LogNURCache = null;
                    if (nur == this._NUR)
                    {
                        ULog.AppLog.Audit("Ouverture nouveau fichier de journalisation");
                    }
                }
                if (this.LogFileOpened != null)
                {
                    this.LogFileOpened(this, new OpenedLogFileEventArgs(args.IsNewFile, nur, args.Filename));
                }
            };
            this._FilesLogs.Add(nur, plf);
            return plf;
        }

        public ULog CreateLog(string logName)
        {
            return new ULog(this, logName, false, null);
        }

        /// <summary>
        /// Hashes from the current position to the end of the stream and returns 64 lowercase hex
        /// characters. When restorePosition is true, the position is put back even if hashing
        /// throws, and the stream must then support getting and setting Position.
        /// </summary>
        public static string BuildSHA256(Stream dataStream, bool restorePosition = true)
        {
            long position = 0L;
            if (restorePosition)
            {
                position = dataStream.Position;
            }
            try
            {
                SHA256 sha = SHA256.Create();
                sha.ComputeHash(dataStream);
                StringBuilder builder = new StringBuilder();
                byte[] hash = sha.Hash;
                for (int i = 0; i < hash.Length; i++)
                {
                    byte item = hash[i];
                    builder.Append(item.ToString("x2"));
                }
                return builder.ToString();
            }
            finally
            {
                if (restorePosition)
                {
                    dataStream.Position = position;
                }
            }
        }

        /// <summary>
        /// Encodes 6 bytes: 4 bytes of whole seconds elapsed since a fixed epoch, then the NUR
        /// truncated to 16 bits. For example, NUR 70000 becomes 4464. Six bytes encode to exactly 8
        /// Base64 characters with no padding. Byte order follows the platform's BitConverter.
        /// </summary>
        public void SetSeed(int NUR)
        {
            using (MemoryStream output = new MemoryStream())
            {
                using (CryptoStream target = new CryptoStream(output, new ToBase64Transform(), CryptoStreamMode.Write))
                {
                    byte[] bytes = BitConverter.GetBytes((int)(DateTime.UtcNow.Subtract(new DateTime(2015, 1, 1)).TotalSeconds));
                    target.Write(bytes, 0, bytes.Length);
                    bytes = BitConverter.GetBytes((short)NUR);
                    target.Write(bytes, 0, bytes.Length);
                }
                // ToArray is read only after the CryptoStream is disposed, because disposing
                // flushes the final Base64 block into output.
                this.SystemCtxId = System.Text.Encoding.ASCII.GetString(output.ToArray());
            }
        }



        /// <summary>
        /// Mode 0 turns the console off, mode 1 prints plain text and mode 2 prints in colour.
        /// Colour uses ANSI sequences on Unix or macOS, always bright, and the Win32 console API
        /// elsewhere. Any other value leaves the current settings unchanged.
        /// </summary>
        public void RecordOnConsole(int consoleMode)
        {
            switch (consoleMode)
            {
                case 0:
                    _ConsoleOut = false;
                    _ColorConsoleOut = null;
                    break;

                case 1:
                    _ConsoleOut = true;
                    _ColorConsoleOut = null;
                    break;

                case 2:
                    _ConsoleOut = true;
                    if (System.Environment.OSVersion.Platform == System.PlatformID.MacOSX || System.Environment.OSVersion.Platform == System.PlatformID.Unix)
                        _ColorConsoleOut = new logger.ColorConsole.TermConsole(true);
                    else
                        _ColorConsoleOut = new logger.ColorConsole.WindowsConsole();
                    break;
            }
        }

        /// <summary>
        /// Disposes every NUR file. Setting both fields to null stops file writes and ImportLogs
        /// until Init is called again.
        /// </summary>
        public void Close()
        {
            lock (_SyncLogObj)
            {
                if (this._FilesLogs != null)
                {
                    foreach (var plf in this._FilesLogs.Values)
                    {
                        plf.Dispose();
                    }
                }
                this._FilesLogs = null;
                this._CurrentFileLog = null;
            }
        }

        /// <summary>
        /// Close runs first, so previously opened files are released. With a null path, the
        /// threshold is not changed and _FilesLogs stays null, so ChangeNUR finds no file to open
        /// and nothing is written to disk.
        /// </summary>
        public void Init(string recordPath = null, LogLevel recordThresold = LogLevel.INFO)
        {
            lock (_SyncLogObj)
            {
                this.Close();
                if (recordPath != null)
                {
                    _LogsRecordThresold = recordThresold;
                    this._FilesLogs = new Dictionary<int, ULogFile>();
                    this._LogFilePath = recordPath;
                }
                // Reopens the file for the current NUR under the new path. This works because
                // Close left _CurrentFileLog null, which defeats ChangeNUR's early return.
                this.ChangeNUR(this.NUR);
            }
        }

        public void Flush()
        {
            lock (_SyncLogObj)
            {
                if (_CurrentFileLog != null)
                    _CurrentFileLog.Flush();
                // The current file is also held in the dictionary, so it is flushed twice. Doing
                // so is harmless.
                if (this._FilesLogs != null)
                {
                    foreach (var flog in this._FilesLogs.Values)
                    {
                        flog.Flush();
                    }
                }
            }
        }






        /// <summary>
        /// Writes the innermost exception first and appends each outer one after " =&gt; ". With A
        /// wrapping B, the result is "B message B stack =&gt; A message A stack". Each message is
        /// followed directly by its stack trace, with no separator.
        /// </summary>
        internal void FormatException(StringBuilder result, Exception exception)
        {
            if (exception.InnerException != null)
            {
                this.FormatException(result, exception.InnerException);
                result.Append(" => ");
            }

            result.Append(exception.Message.Replace("\r\n", " "));
            if (exception.StackTrace != null)
            {
                result.Append(exception.StackTrace.Replace("\r\n", " "));
            }

        }

        /// <summary>
        /// Writes a line that was already built into the given NUR's file, using the given date and
        /// level, with no threshold check. The date's offset is dropped by taking .DateTime. It
        /// throws when Init has not opened the store.
        /// </summary>
        public void ImportLogs(int NUR, LogLevel logLineLevel, DateTimeOffset date, string logLine, bool autosign)
        {
            if (this._FilesLogs == null)
                throw new Exception("Journaux non prêts pour l'importation, réssayez plus tard !");

            // NUR 0 means the current NUR.
            if (NUR == 0)
                NUR = this._NUR;

            lock (_SyncLogObj)
            {
                var plf = this.OpenFileLogsForNUR(NUR);
                if (plf != null)
                {
                    plf.Write(date.DateTime, logLineLevel, logLine, autosign);
                }
            }
        }

        /// <summary>
        /// Encode les information d'une ligne de journal pour l'enregistrer sur le disque
        /// </summary>
        public string EncodeLogLine(DateTime logEntryDate, int NUR, string logName, LogLevel logLineLevel, string remoteEndPoint, string sessionID, string ctxLogId, string user, string ctxId, string logEntryStr)
        {
            // Ten fields joined by tabs: date, NUR, log name, level, remote end point, session,
            // context log id, user, context id and message. A tab inside any field would shift the
            // columns. Only the message is stripped of tabs by RecordLogEntry.
            var log = new StringBuilder();
            // Gives four fractional digits plus the UTC offset, for example 2 to 5 digits after
            // the seconds dot and then "+01:00" style text.
            var horodate = logEntryDate.ToString("yyyy-MM-ddTHH:mm:ss.ffffzzz");
            log.Append(horodate);
            log.Append(ULogSystem.LogItemSeparator);
            log.Append(NUR);
            log.Append(ULogSystem.LogItemSeparator);
            log.Append(logName);
            log.Append(ULogSystem.LogItemSeparator);
            log.Append(logLineLevel.ToString());
            log.Append(ULogSystem.LogItemSeparator);
            log.Append(remoteEndPoint);
            log.Append(ULogSystem.LogItemSeparator);
            log.Append(sessionID);
            log.Append(ULogSystem.LogItemSeparator);
            log.Append(ctxLogId);
            log.Append(ULogSystem.LogItemSeparator);
            log.Append(user);
            log.Append(ULogSystem.LogItemSeparator);
            log.Append(ctxId);
            log.Append(ULogSystem.LogItemSeparator);
            log.Append(logEntryStr);
            return log.ToString();
        }

        /// <summary>
        /// Builds one entry and sends it to up to three places: the console, the current file and
        /// the callback. Any exception, whether from formatting, the console, the file or the
        /// callback, is caught and reported on the console, so logging never throws to the caller.
        /// </summary>
        internal void RecordLogEntry(LogLevel logLineLevel, ULog log, string logTxt, Exception exception = null)
        {
            try
            {
                DateTime logEntryDate = GetStaticLocalDate();
                string user = log._User;
                // A missing user, session, end point or context id becomes "-", so the field is
                // never empty in the encoded line.
                if (user == null)
                {
                    user = "-";
                }
                string sessionID = log._SessionID;
                if (sessionID == null)
                {
                    sessionID = "-";
                }
                string remoteEndPoint = log._RemoteEndPoint;
                if (remoteEndPoint == null)
                {
                    remoteEndPoint = "-";
                }
                string ctxId = log._CtxId;
                if (ctxId == null)
                {
                    ctxId = "-";
                }
                StringBuilder logStr = new StringBuilder();
                if (logTxt != null)
                {
                    logStr.Append(logTxt);
                }
                if (exception != null)
                {
                    if (logTxt != null)
                        logStr.Append(" : ");
                    this.FormatException(logStr, exception);
                }
                // Carriage returns are removed, newlines become spaces and tabs become spaces.
                // This keeps one entry on one line and keeps the tab-separated column count fixed.
                var logEntryStr = logStr.Replace("\r", "").Replace("\n", " ").Replace('\t', ' ').ToString();

                /// Console
                lock (_SyncLogObj)
                {
                    // Console output ignores the record threshold.
                    if (_ConsoleOut)
                    {
                        string dateStr = logEntryDate.ToString("yyyy-MM-ddTHH:mm:ss.ffffzzz");
                        // The encoding is set before each console write.
                        Console.OutputEncoding = System.Text.Encoding.UTF8;
                        if (_ColorConsoleOut != null)
                        {
                            _ColorConsoleOut.SetForeGroundColour(logger.ColorConsole.AdConsoleColors.Yellow);
                            Console.Write(dateStr);
                            Console.Write(" ");
                            _ColorConsoleOut.SetForeGroundColour(logger.ColorConsole.AdConsoleColors.Green);
                            Console.Write(log._LogName);
                            Console.Write(" ");
                            _ColorConsoleOut.SetForeGroundColour(logger.ColorConsole.AdConsoleColors.Red);
                            Console.Write(logLineLevel.ToString());
                            Console.Write(" ");
                            _ColorConsoleOut.SetForeGroundColour(logger.ColorConsole.AdConsoleColors.Magenta);
                            Console.Write(remoteEndPoint);
                            Console.Write(" ");
                            Console.Write(sessionID);
                            Console.Write(" ");
                            Console.Write(log._CtxLogId);
                            Console.Write(" ");
                            Console.Write(user);
                            Console.Write(" ");
                            _ColorConsoleOut.SetForeGroundColour(logger.ColorConsole.AdConsoleColors.Cyan);
                            Console.Write(ctxId);
                            _ColorConsoleOut.SetForeGroundColour(logger.ColorConsole.AdConsoleColors.Grey);
                            Console.Write(" : ");
                            // CRITICAL and ERR are bright red, WARN is bright yellow, DEBUG is
                            // green and INFO is grey. Any other level, such as AUDIT, keeps the
                            // grey that was set just above.
                            switch (logLineLevel)
                            {
                                case LogLevel.CRITICAL:
                                    _ColorConsoleOut.SetForeGroundColour(logger.ColorConsole.AdConsoleColors.Red, true);
                                    break;

                                case LogLevel.DEBUG:
                                    _ColorConsoleOut.SetForeGroundColour(logger.ColorConsole.AdConsoleColors.Green, false);
                                    break;

                                case LogLevel.ERR:
                                    _ColorConsoleOut.SetForeGroundColour(logger.ColorConsole.AdConsoleColors.Red, true);
                                    break;

                                case LogLevel.INFO:
                                    _ColorConsoleOut.SetForeGroundColour(logger.ColorConsole.AdConsoleColors.Grey, false);
                                    break;

                                case LogLevel.WARN:
                                    _ColorConsoleOut.SetForeGroundColour(logger.ColorConsole.AdConsoleColors.Yellow, true);
                                    break;
                            }
                            Console.Write(logEntryStr);
                            Console.WriteLine();
                        }
                        else
                        {
                            Console.Write(dateStr);
                            Console.Write(" ");
                            Console.Write(log._LogName);
                            Console.Write(" ");
                            Console.Write(logLineLevel.ToString());
                            Console.Write(" ");
                            Console.Write(remoteEndPoint);
                            Console.Write(" ");
                            Console.Write(sessionID);
                            Console.Write(" ");
                            Console.Write(log._CtxLogId);
                            Console.Write(" ");
                            Console.Write(user);
                            Console.Write(" ");
                            Console.Write(ctxId);
                            Console.Write(" : ");
                            Console.Write(logEntryStr);
                            Console.WriteLine();
                        }
                    }
                    /// Fichier
                    var logItem = this.EncodeLogLine(logEntryDate, this._NUR, log._LogName, logLineLevel, remoteEndPoint, sessionID, log._CtxLogId, user, ctxId, logEntryStr);
                    // The encoded line carries this system's current NUR, and it goes to the
                    // current NUR's file with autosign on.
                    if (this._CurrentFileLog != null && logLineLevel >= _LogsRecordThresold)
                    {
                        this._CurrentFileLog.Write(logEntryDate, logLineLevel, logItem, true);
                    }
                    // The delegate is copied to a local, so a concurrent unsubscribe cannot turn
                    // it null between the check and the call. The callback runs while the static
                    // lock is held.
                    var logCallback = this.LogsCallback;
                    if (logCallback != null)
                    {
                        logCallback(new LogLine(log, exception, logEntryDate, log._LogName, logTxt, logLineLevel, logItem));
                    }
                }
            }
            catch (Exception ex)
            {
                // Reports the failure on the console and drops the entry.
                Console.WriteLine("ERR LOG : " + ex.Message);
            }
        }
    }
}
