/*
 * Each ULog is a per-context logging handle. Every level method bumps a per-level counter on this
 * instance. It then hands the level, the instance and a formatted text or exception to
 * LogSystem.RecordLogEntry, so the shared ULogSystem does the output while the handle supplies the
 * identity fields (name, user tag, session, remote end point, operation id and context id) that go
 * with every entry. Child handles come from OpenLog or CreateLogOperation: they copy those fields
 * and either share or renew the operation and context ids, which are drawn from one process-wide
 * counter. The counters feed HasErrors, HasWarning, NbEntries and MaxLogLevel until
 * ResetErrorsCount clears them. DEBUG entries are dropped unless debug mode is on for this handle
 * or for its LogSystem.
 */
using LoadResources;
using System;
using System.Diagnostics;
using System.Net;
using System.Text;

namespace logger
{
    public class ULog
    {
        /// <summary>
        /// Guards _GeneralId so that the constructor and StartSession, which may run on different
        /// threads, never hand out the same number twice.
        /// </summary>
        static readonly Object _IdSync = new Object();
        /// <summary>
        /// Static sequence behind both operation ids and context ids; each use takes the current
        /// value and increments it, so numbers are unique across every handle and every LogSystem
        /// in the process.
        /// </summary>
        static Int64 _GeneralId = 0;

        /// <summary>
        /// Default application log
        /// </summary>
        public static ULog AppLog = new ULogSystem().CreateLog("app");

        const int __LOGPROCESS_MAX_DEPTH = 20;

        /// <summary>
        /// Log file controller
        /// </summary>
        public readonly ULogSystem LogSystem;

        /// <summary>
        /// Switch to make debug.
        /// Do not use and here => managed by LogSystem.
        /// </summary>
        bool _DebugMode;

        /// <summary>
        /// Identifiant du contexte global
        /// </summary>
        internal string _LogName;
        /// <summary>
        /// Identification du proprietaire du contexte global
        /// </summary>
        internal string _User;
        /// <summary>
        /// Identifiant de la session
        /// </summary>
        internal string _SessionID;
        /// <summary>
        /// Identifiant de l'entry-point
        /// </summary>
        internal string _RemoteEndPoint;

        /// <summary>
        /// Identifiant of the local operation
        /// </summary>
        internal string _CtxLogId = "";

        /// <summary>
        /// Identifiant of the global context
        /// </summary>
        internal string _CtxId;

        /// <summary>
        /// One counter per log level, indexed by the level's integer value, so the array length
        /// from ULogSystem._LogLevelNumber must cover every LogLevel value; a level beyond it would
        /// throw IndexOutOfRangeException on increment.
        /// </summary>
        int[] _Counters = new int[ULogSystem._LogLevelNumber];

        /// <summary>
        /// Create a log
        /// </summary>
        /// <param name="systemLog"></param>
        /// <param name="logName"></param>
        internal ULog(ULogSystem systemLog, string logName, bool propagate = false, String ctxLogId = null)
        {
            this.LogSystem = systemLog;
            _LogName = logName;
            // A null ctxLogId means a new operation: a fresh number is appended to
            // LogSystem.SystemCtxId, e.g. a prefix "P" and counter value 7 give "P7"; a non-null
            // value makes this handle share an existing operation id.
            if (ctxLogId == null)
            {
                Int64 n;
                lock (_IdSync)
                {
                    // The post-increment returns the old value, so the first id uses 0; n is
                    // copied out so the string is built outside the lock.
                    n = _GeneralId++;
                }
                _CtxLogId = LogSystem.SystemCtxId + n.ToString();
            }
            else
            {
                _CtxLogId = ctxLogId;
            }
            // Stored as given here; OpenLog overwrites it right after construction with either the
            // explicit value or the parent's setting.
            this.Propagate = propagate;
        }

        #region Gestion des niveaux de log

        /// <summary>
        /// Active ou désactive le mode debug
        /// </summary>
        public bool DebugMode { get { return LogSystem._DebugMode || _DebugMode; } set { this._DebugMode = value; } }

        /// <summary>
        /// Détermine si le niveau de log est possible pour envisager une commande de remise à zéro des indicateurs
        /// </summary>
        public bool HasErrors
        {
            get
            {
                // True as soon as any ERR or CRITICAL entry has been counted on this handle;
                // entries logged through a child from OpenLog do not count here, since each handle
                // owns its own counter array.
                return (_Counters[(int)LogLevel.ERR] + _Counters[(int)LogLevel.CRITICAL]) > 0;
            }
        }

        /// <summary>
        /// Détermine si le niveau de log est possible pour envisager une commande de remise à zéro des indicateurs
        /// </summary>
        public bool HasWarning { get { return (_Counters[(int)LogLevel.WARN] > 0); } }

        /// <summary>
        /// Détermine le niveau de la log afn d'envisager une commande de remise à zéro des indicateurs
        /// </summary>
        public bool HasEntry
        {
            get
            {
                // Built on the sum of all counters, so any counted level, DEBUG included, makes
                // this true.
                return NbEntries > 0;
            }
        }

        /// <summary>
        /// Nombre d'entrées
        /// </summary>
        public int NbEntries
        {
            get
            {
                // Sums every level slot; DEBUG slots only grow when debug mode let the entry
                // through.
                int count = 0;
                foreach (int n in _Counters)
                {
                    count += n;
                }
                return count;
            }
        }

        /// <summary>
        /// Retourne le niveau de criticilé le plus haut rencontre pour ce log
        /// </summary>
        public LogLevel MaxLogLevel
        {
            get
            {
                // Checks from most to least severe and returns the first level with a nonzero
                // count; with no entries at all, or only DEBUG ones, the result is DEBUG.
                if (_Counters[(int)LogLevel.CRITICAL] > 0)
                    return LogLevel.CRITICAL;
                if (_Counters[(int)LogLevel.ERR] > 0)
                    return LogLevel.ERR;
                if (_Counters[(int)LogLevel.WARN] > 0)
                    return LogLevel.WARN;
                if (_Counters[(int)LogLevel.AUDIT] > 0)
                    return LogLevel.AUDIT;
                if (_Counters[(int)LogLevel.INFO] > 0)
                    return LogLevel.INFO;
                return LogLevel.DEBUG;
            }
        }
        #endregion

        /// <summary>
        /// Profil proprietaire de l'operation de log
        /// </summary>
        public string User { get { return this._User; } }

        /// <summary>
        /// Adresse du poste d'execution
        /// </summary>
        public string RemoteEndPoint{get{return _RemoteEndPoint;}}

        AccesAuditNF525 _NF525;
        /// <summary>
        /// Retourne le service d'audit du journal
        /// </summary>
        public AccesAuditNF525 NF525
        {
            get
            {
                // Created on first access with this handle and then reused on later reads.
                AccesAuditNF525 audit = _NF525;
                if (audit == null)
                {
                    audit = new AccesAuditNF525(this);
                    _NF525 = audit;
                }
                return _NF525;
            }
        }

        /// <summary>
        /// Determine if all entries of this log context 
        /// Must be have on console as same as go on other SYSLOG sinks,
        /// for example to have the entries on console Window and save them also on a logging file.
        /// </summary>
        public bool Propagate { get; set; }

        public string Name { get { return _LogName; } }
        /// <summary>
        /// Stays null until StartSession runs on this handle or on an ancestor it was copied from,
        /// since the constructor never sets it.
        /// </summary>
        public string CtxID { get { return _CtxId; } }
        public string CtxLogId { get { return _CtxLogId; } }

        public int NUR
        {
            get
            {
                // Read through from LogSystem on every access rather than kept per handle.
                return LogSystem.NUR;
            }
        }


        #region Controle du contexte

        /// <summary>
        /// Create a context as a branch of ourself
        /// 
        /// this log is not modified
        /// the returned log have a new "operation" Id,
        /// 
        /// it's a new log with the sames settings than the provided container ULog, with a new CtxLogId
        /// 
        /// the CtxID is kept the same: it's the same user or the same session...
        /// </summary>
        public ULog CreateLogOperation(String logName = null)
        {
            // newOperation true gives the child a fresh CtxLogId while newCtx false keeps CtxId; a
            // null name keeps this log's name and the propagate setting is inherited.
            return OpenLog(logName, null, false, true, null);
        }

        /// <summary>
        /// Ouvre un contexte OPERATIONNEL de log ou l'on peut l'ordre d'exécution variable
        /// Le context est actif jusqu'à la fin d'execution.
        /// 
        /// Si l'operation en cours de log génère une erreur, le code d'appel doit expliciter le niveau de trace
        /// pour que l'operation soit faite correctement (et la dernière operation de log soit très probablement d'un niveau d'exception ou d'erreur)
        /// 
        /// Bien que les journaux successifs soient des transactions indépendantes et sans lien sauf l'identifiant du contexte;
        /// il arrive parfois que l'on souhaite que la présence d'une erreur masque les opérations de log suivant la fin de la méthode.
        /// </summary>
        /// <param name="logName"></param>
        /// <returns></returns>
        public ULog OpenLog(string logName = null, bool? propagate = null, bool newCtx = false, bool newOperation = false, String logTxt = null, params Object[] args)
        {
            // Passing null as ctxLogId when newOperation is set makes the constructor draw a new
            // operation id; otherwise the child shares this handle's CtxLogId. The child starts
            // with its own zeroed counters.
            ULog xlog = new ULog(LogSystem, logName, false, (newOperation) ? null : this._CtxLogId);
            // Only the handle's own debug flag is copied; the LogSystem flag is read live wherever
            // debug mode is tested.
            xlog._DebugMode = this._DebugMode;
            xlog._User = _User;
            xlog._RemoteEndPoint = _RemoteEndPoint;
            xlog._SessionID = _SessionID;
            xlog._CtxId = _CtxId;
            if (logName == null)
                xlog._LogName = this._LogName;
            else
                xlog._LogName = logName;
            // An explicit propagate value wins; null means the child takes this handle's Propagate
            // as it is at this moment.
            if (propagate.HasValue)
                xlog.Propagate = propagate.Value;
            else
                xlog.Propagate = Propagate;
            // A new context replaces the copied CtxId with a freshly numbered one, while user,
            // session and end point stay as copied from the parent.
            if (newCtx)
                xlog.StartSession();
            if (logTxt != null)
                Info(logTxt, args);
            return xlog;
        }

        /// <summary>
        /// Remise à niveau des erreurs ou alertes d'un context
        /// </summary>
        public void ResetErrorsCount()
        {
            // Replaces the whole array rather than only the error slots, so every level, INFO and
            // DEBUG included, restarts at zero and HasEntry becomes false.
            _Counters = new int[ULogSystem._LogLevelNumber];
        }

        /// <summary>
        /// Initialise la Session Operation
        /// </summary>
        void StartSession()
        {
            Int64 n;
            lock (_IdSync)
            {
                n = _GeneralId++;
            }
            // Same numbering as operation ids and drawn from the same counter, so a context id
            // never reuses a number already given to an operation id in this process.
            _CtxId = LogSystem.SystemCtxId + n.ToString();
        }

        /// <summary>
        /// Initialise les informations d'accès pour le suivi du log
        /// </summary>
        /// <param name="no_profil">Identifiant du login même faux</param>
        /// <param name="no_service">Identifiant du service auquel est associé cet accès</param>
        /// <param name="no_app">Identifiant de l'application auquel est associé cet accès</param>
        /// <param name="sessionID">Identifiant de session</param>
        /// <param name="endPoint">Adresse du poste client</param>
        public void SetInformation(string no_profil = null, long no_app = 0, string no_service = null, int sessionID = 0, IPEndPoint endPoint = null)
        {
            // Each argument is applied only when supplied; null or zero leaves the stored value as
            // it was.
            if (endPoint != null)
                _RemoteEndPoint = endPoint.ToString();

            // The three identity kinds write the same field in turn, so when several are passed
            // the last one applied wins: an application number overrides a service, which
            // overrides a profile. Example: no_profil "12" with no_app 3 leaves "app:3".
            if (no_profil != null)
                _User = "user:" + no_profil;
            if (no_service != null)
                _User = "rep:" + no_service;
            if (no_app != 0)
                _User = "app:" + no_app.ToString();

            // Only positive session numbers are stored; zero or a negative value keeps any earlier
            // session id.
            if (sessionID>0)
                _SessionID = sessionID.ToString();
        }

        /// <summary>
        ///  Test for a DB user 'user:noProfil'
        /// </summary>
        /// <param name="noProfil"></param>
        /// <returns></returns>
        public bool IsForUser(string noProfil)
        {
            // Empty or null never matches, even when no user has been set; otherwise the exact
            // "user:" tag written by SetInformation is compared.
            if (noProfil == "" || noProfil == null)
                return false;
            return _User == "user:" + noProfil;
        }

        /// <summary>
        /// Test for a DB service 'rep:noService'
        /// </summary>
        /// <param name="noService"></param>
        /// <returns></returns>
        public bool IsForService(string noService)
        {
            // Same rule as IsForUser, against the "rep:" tag.
            if (noService == "" || noService == null)
                return false;
            return _User == "rep:" + noService;
        }

        /// <summary>
        /// Test for a DB application 'app:noApp'
        /// </summary>
        /// <param name="noApp"></param>
        /// <returns></returns>
        public bool IsForApp(long noApp)
        {
            // Zero is the "not given" value in SetInformation, so it never matches.
            if (noApp == 0)
                return false;
            return _User == "app:" + noApp.ToString();
        }
        #endregion

        #region Méthodes d'appel pour les différents niveaux de logs

        /// <summary>
        /// Affiche le contenu du journal en cours de debug, ne doit exister que dans la version debug 
        /// </summary>
        /// <param name="logTxt"></param>
        /// <param name="args"></param>
        [Conditional("DEBUG")]
        public void Assert(string logTxt, params object[] args)
        {
            // Calls to this method are removed from builds without the DEBUG symbol because of the
            // Conditional attribute; where kept, it still records only in debug mode, counting the
            // entry first.
            if (LogSystem._DebugMode || this._DebugMode)
            {
                _Counters[(int)LogLevel.DEBUG]++;
                LogSystem.RecordLogEntry(LogLevel.DEBUG, this, LoadPack.StringFormat(logTxt != null ? logTxt : "", args), null);
            }
        }

        /// <summary>
        /// Niveau ERR implicite pour l'exception
        /// </summary>
        /// <param name="exception"></param>
        public void Log(Exception exception)
        {
            // Counted and recorded as ERR with no text; the exception alone carries the entry.
            _Counters[(int)LogLevel.ERR]++;
            LogSystem.RecordLogEntry(LogLevel.ERR, this, null, exception);
        }

        /// <summary>
        /// Journalise une exception
        /// </summary>
        /// <param name="logLevel"></param>
        /// <param name="exception"></param>
        public void Log(LogLevel logLevel, Exception exception)
        {
            // Unlike the text overloads of Log, this one has no debug-mode check, so even a DEBUG
            // level is counted and recorded.
            _Counters[(int)logLevel]++;
            LogSystem.RecordLogEntry(logLevel, this, null, exception);
        }

        /// <summary>
        /// Journalise rapidement une information de creuilage de programme en version debug
        /// Pour les journalisations prévues en fonctionnalités de production, utiliser une des autres méthodes du Log (Warning, Info, Error, Critical)
        /// </summary>
        /// <param name="logTxt"></param>
        public void Debug(string logTxt)
        {
            // Neither counted nor recorded when debug mode is off for both this handle and
            // LogSystem. This overload passes the text through LoadPack.Translate with no
            // arguments instead of StringFormat.
            if (LogSystem._DebugMode || this._DebugMode)
            {
                _Counters[(int)LogLevel.DEBUG]++;
                LogSystem.RecordLogEntry(LogLevel.DEBUG, this, LoadPack.Translate(logTxt != null ? logTxt : ""), null);
            }
        }
        /// <summary>
        /// Journalise rapidement une information de d'aide à la recherche d'erreurs de fonctionnalités en version debug
        /// Les lignes affichées en DEBUG version apparaissent dans un bloc (et une couleur de fond différente)
        /// 
        /// Pour les journalisations prévues en fonctionnalités de production, utiliser une des autres méthodes du Log (Warning, Info, Error, Critical)
        /// </summary>
        /// <param name="logTxt"></param>
        /// <param name="arg"></param>
        public void Debug(string logTxt, object arg)
        {
            if (LogSystem._DebugMode || this._DebugMode)
            {
                _Counters[(int)LogLevel.DEBUG]++;
                // The single argument is wrapped in a one-element array for StringFormat; a null
                // text becomes the empty string first, as in every text overload.
                LogSystem.RecordLogEntry(LogLevel.DEBUG, this, LoadPack.StringFormat(logTxt != null ? logTxt : "", new object[] { arg }), null);
            }
        }
        /// <summary>
        /// Journalise rapidement une information de d'aide à la recherche d'erreurs de fonctionnalités en version debug
        /// Les lignes affichées en DEBUG version apparaissent dans un bloc (et une couleur de fond différente)
        /// 
        /// Pour les journalisations prévues en fonctionnalités de production, utiliser une des autres méthodes du Log (Warning, Info, Error, Critical)
        /// </summary>
        /// <param name="logTxt"></param>
        /// <param name="arg1"></param>
        /// <param name="arg2"></param>
        public void Debug(string logTxt, object arg1, object arg2)
        {
            if (LogSystem._DebugMode || this._DebugMode)
            {
                _Counters[(int)LogLevel.DEBUG]++;
                LogSystem.RecordLogEntry(LogLevel.DEBUG, this, LoadPack.StringFormat(logTxt != null ? logTxt : "", new object[] { arg1, arg2 }), null);
            }
        }
        /// <summary>
        /// Journalise rapidement une information de d'aide à la recherche d'erreurs de fonctionnalités en version debug
        /// Les lignes affichées en DEBUG version apparaissent dans un bloc (et une couleur de fond différente)
        /// Pour les journalisations prévues en fonctionnalités de production, utiliser une des autres méthodes du Log (Warning, Info, Error, Critical)
        /// </summary>
        /// <param name="logTxt"></param>
        /// <param name="args"></param>
        public void Debug(string logTxt, params object[] args)
        {
            if (LogSystem._DebugMode || this._DebugMode)
            {
                _Counters[(int)LogLevel.DEBUG]++;
                LogSystem.RecordLogEntry(LogLevel.DEBUG, this, LoadPack.StringFormat(logTxt != null ? logTxt : "", args), null);
            }
        }

        /// <summary>
        /// Journalise une information d'avertissement, la position et l'heure sont systématiquement prélevées
        /// </summary>
        /// <param name="logTxt"></param>
        /// <param name="args"></param>
        public void Warning(string logTxt, params object[] args)
        {
            // Warnings, errors and criticals are counted and recorded whatever the debug mode.
            _Counters[(int)LogLevel.WARN]++;
            LogSystem.RecordLogEntry(LogLevel.WARN, this, LoadPack.StringFormat(logTxt != null ? logTxt : "", args), null);
        }

        /// <summary>
        /// Journalise une information d'erreur, la position et l'heure sont systématiquement prélevées
        /// </summary>
        /// <param name="logTxt"></param>
        /// <param name="args"></param>
        public void Error(string logTxt, params object[] args)
        {
            _Counters[(int)LogLevel.ERR]++;
            LogSystem.RecordLogEntry(LogLevel.ERR, this, LoadPack.StringFormat(logTxt != null ? logTxt : "", args), null);
        }

        /// <summary>
        /// Journalise une information de d'erreur critique, la position et l'heure sont systématiquement prélevées
        /// </summary>
        /// <param name="logTxt"></param>
        /// <param name="args"></param>
        public void Critical(string logTxt, params object[] args)
        {
            _Counters[(int)LogLevel.CRITICAL]++;
            LogSystem.RecordLogEntry(LogLevel.CRITICAL, this, LoadPack.StringFormat(logTxt != null ? logTxt : "", args), null);
        }

        /// <summary>
        /// Journalise une exception en information d'avertissement, la position et l'heure sont systématiquement prélevées
        /// </summary>
        public void Warning(Exception ex)
        {
            _Counters[(int)LogLevel.WARN]++;
            // Exception-only entries pass a null text typed as string; the entry's content comes
            // from the exception.
            LogSystem.RecordLogEntry(LogLevel.WARN, this, (string)null, ex);
        }
        /// <summary>
        /// Journalise une exception en information d'erreur, la position et l'heure sont systématiquement prélevées
        /// </summary>
        /// <param name="ex"></param>
        public void Error(Exception ex)
        {
            _Counters[(int)LogLevel.ERR]++;
            LogSystem.RecordLogEntry(LogLevel.ERR, this, (string)null, ex);
        }

        /// <summary>
        /// Journalise une exception en information d'erreur critique, la position et l'heure sont systématiquement prélevées
        /// </summary>
        /// <param name="ex"></param>
        public void Critical(Exception ex)
        {
            _Counters[(int)LogLevel.CRITICAL]++;
            LogSystem.RecordLogEntry(LogLevel.CRITICAL, this, (string)null, ex);
        }

    /// <summary>
    /// Journalise une information d'avertissement, la position et l'heure sont systématiquement prélevées
    /// </summary>
    public void Warning(Exception ex,string logTxt, params object[] args)
        {
            // Text and exception go into one entry, counted once as WARN.
            _Counters[(int)LogLevel.WARN]++;
            LogSystem.RecordLogEntry(LogLevel.WARN, this, LoadPack.StringFormat(logTxt != null ? logTxt : "", args), ex);
        }
        /// <summary>
        /// Journalise une information d'erreur, la position et l'heure sont systématiquement prélevées
        /// </summary>
        /// <param name="logTxt"></param>
        /// <param name="args"></param>
        public void Error(Exception ex,string logTxt, params object[] args)
        {
            _Counters[(int)LogLevel.ERR]++;
            LogSystem.RecordLogEntry(LogLevel.ERR, this, LoadPack.StringFormat(logTxt != null ? logTxt : "", args), ex);
        }
        /// <summary>
        /// Journalise une information de d'erreur critique, la position et l'heure sont systématiquement prélevées
        /// </summary>
        /// <param name="logTxt"></param>
        /// <param name="args"></param>
        public void Critical(Exception ex,string logTxt, params object[] args)
        {
            _Counters[(int)LogLevel.CRITICAL]++;
            LogSystem.RecordLogEntry(LogLevel.CRITICAL, this, LoadPack.StringFormat(logTxt != null ? logTxt : "", args), ex);
        }

        /// <summary>
        /// Journalise une information, la position et l'heure sont systématiquement prélevées
        /// </summary>
        /// <param name="logTxt"></param>
        /// <param name="args"></param>
        public void Info(string logTxt, params object[] args)
        {
            // Counted on every call, including the two entries each Do step writes.
            _Counters[(int)LogLevel.INFO]++;
            LogSystem.RecordLogEntry(LogLevel.INFO, this, LoadPack.StringFormat(logTxt != null ? logTxt : "", args), null);
        }
        /// <summary>
        /// Journalise une étape : its text now, then again with the time it took (in ms) when the
        /// returned object is disposed, as a using block around the step.
        /// </summary>
        public IDisposable Do(string logTxt, params object[] args)
        {
            // The text is formatted once and reused for both entries, so the closing line repeats
            // exactly what was written at the start.
            string text = LoadPack.StringFormat(logTxt != null ? logTxt : "", args);
            // Passed as an argument of "{0}", so the already formatted text is not used as a
            // format string a second time.
            Info("{0}", text);
            // Started after the opening entry is written, so the reported time does not include
            // it.
            var watch = Stopwatch.StartNew();
            // The closure captures text and watch; the closing entry, e.g. "load x (42 ms)" after
            // "load x", is written only when the token is disposed, so each Do counts two INFO
            // entries.
            return new DoToken(() => Info("{0} ({1} ms)", text, watch.ElapsedMilliseconds));
        }

        private class DoToken : IDisposable
        {
            private Action _End;

            public DoToken(Action End)
            {
                _End = End;
            }

            public void Dispose()
            {
                // The action is dropped after its first run, so disposing the token twice writes
                // the closing entry only once.
                _End?.Invoke();
                _End = null;
            }
        }

        /// <summary>
        /// Journalise une information d'audit, la position et l'heure sont systématiquement prélevées
        /// </summary>
        /// <param name="logTxt"></param>
        /// <param name="args"></param>
        public void Audit(string logTxt, params object[] args)
        {
            // AUDIT is counted apart from INFO, so MaxLogLevel reports it above INFO.
            _Counters[(int)LogLevel.AUDIT]++;
            LogSystem.RecordLogEntry(LogLevel.AUDIT, this, LoadPack.StringFormat(logTxt != null ? logTxt : "", args), null);
        }

        /// <summary>
        /// Journalise en passant le niveau de journalisation par paramètre
        /// </summary>
        /// <param name="typeLog"></param>
        /// <param name="logTxt"></param>
        public void Log(LogLevel typeLog, string logTxt)
        {
            // A DEBUG level is filtered like the Debug methods; any other level is always counted
            // and recorded.
            if (typeLog != LogLevel.DEBUG || LogSystem._DebugMode || this._DebugMode)
            {
                _Counters[(int)typeLog]++;
                LogSystem.RecordLogEntry(typeLog, this, LoadPack.Translate(logTxt != null ? logTxt : ""), null);
            }
        }

        /// <summary>
        /// Journalise en passant le niveau de journalisation par paramètre
        /// </summary>
        /// <param name="typeLog"></param>
        /// <param name="logTxt"></param>
        /// <param name="arg"></param>
        public void Log(LogLevel typeLog, string logTxt, Object arg)
        {
            if (typeLog != LogLevel.DEBUG || LogSystem._DebugMode || this._DebugMode)
            {
                _Counters[(int)typeLog]++;
                // A caller holding an argument array in an object-typed variable reaches this
                // overload; the array is then used as the whole argument list rather than as one
                // argument, e.g. arg holding {a, b} fills {0} and {1}.
                if (arg is Object[])
                    LogSystem.RecordLogEntry(typeLog, this, LoadPack.StringFormat(logTxt != null ? logTxt : "", (Object[])arg), null);
                else
                    LogSystem.RecordLogEntry(typeLog, this, LoadPack.StringFormat(logTxt != null ? logTxt : "", new object[] { arg }), null);
            }
        }

        /// <summary>
        /// Journalise en passant le niveau de journalisation par paramètre
        /// </summary>
        /// <param name="typeLog"></param>
        /// <param name="logTxt"></param>
        /// <param name="arg1"></param>
        /// <param name="arg2"></param>
        public void Log(LogLevel typeLog, string logTxt, Object arg1, Object arg2)
        {
            if (typeLog != LogLevel.DEBUG || LogSystem._DebugMode || this._DebugMode)
            {
                _Counters[(int)typeLog]++;
                LogSystem.RecordLogEntry(typeLog, this, LoadPack.StringFormat(logTxt != null ? logTxt : "", new object[] { arg1, arg2 }), null);
            }
        }

        /// <summary>
        /// Journalise en passant le niveau de journalisation par paramètre
        /// </summary>
        /// <param name="typeLog"></param>
        /// <param name="logTxt"></param>
        /// <param name="args"></param>
        public void Log(LogLevel typeLog, string logTxt, params Object[] args)
        {
            if (typeLog != LogLevel.DEBUG || LogSystem._DebugMode || this._DebugMode)
            {
                _Counters[(int)typeLog]++;
                LogSystem.RecordLogEntry(typeLog, this, LoadPack.StringFormat(logTxt != null ? logTxt : "", args), null);
            }
        }

        /// <summary>
        /// Journalise en passant le niveau de journalisation par paramètre
        /// </summary>
        /// <param name="typeLog"></param>
        /// <param name="logTxt"></param>
        /// <param name="exception"></param>
        /// <param name="args"></param>
        public void Log(LogLevel typeLog, string logTxt, Exception exception, params Object[] args)
        {
            // Same filter as the other Log overloads, with the exception attached to the formatted
            // text.
            if (typeLog != LogLevel.DEBUG || this._DebugMode || LogSystem._DebugMode)
            {
                _Counters[(int)typeLog]++;
                LogSystem.RecordLogEntry(typeLog, this, LoadPack.StringFormat(logTxt != null ? logTxt : "", args), exception);
            }
        }

        #endregion

        /// <summary>
        /// Uniquement pour la méthode Log (masque le contexte interne)
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="title"></param>
        /// <returns></returns>
        public string FormatException(Exception ex, string title = null)
        {
            StringBuilder b = new StringBuilder();
            // A title is followed by " : " before the exception text, e.g. title "Load" gives
            // "Load : " and then whatever LogSystem.FormatException appends.
            if (title != null)
            {
                b.Append(title);
                b.Append(" : ");
            }
            LogSystem.FormatException(b, ex);
            return b.ToString();
        }
    }
}
