/*
 * Gives every reply code of the replication protocol one numeric value and a French label, with
 * alias names sharing each value. Values below 250 keep the command open. 250 to 253 close it with
 * success, 301 and 305 report the service state, 401 to 423 the session or the mode of the
 * service, and 500 to 515 errors. Aliases are equal values, so == between two aliases is always
 * true and a switch can hold only one of them as a case.
 */
using System.ComponentModel;

namespace RepClient.RepMessaging
{
    /// <summary>
    /// Codes des lignes de réponse du protocole de réplication.
    /// <para>A code below 250 is an intermediate line: the client keeps reading until a line with
    /// a code of 250 or more ends the command. 1xx are acknowledgements, 200 carries data, 25x
    /// ends a command that succeeded, 3xx/4xx refuse it for the state of the service or of the
    /// session, 5xx report an error. Codes written E&lt;hex&gt;_… carry their value in their name
    /// (E19A = 0x19A = 410).</para>
    /// <para>Every meaning has one code; the other names that the commands use for it are aliases
    /// of that code, and carry the same description so that the text sent with the code does not
    /// depend on the name the runtime picks for the value.</para>
    /// </summary>
    public enum RepProtocol
    {
        /// <summary>No code: never sent on the line.</summary>
        [Description("Autre")] OTHER = 0,

        // ---- Intermediate lines (< 250) ----

        [Description("Commande reçue")] ACK_RECEIVED = 100,
        /// <summary>Data: the ID with which the running command can be cancelled.</summary>
        [Description("Identifiant d'annulation")] ACK_DESC = 101,

        /// <summary>A line of data; the command goes on.</summary>
        [Description("Donnée")] OkCompleted = 200,
        /// <summary>
        /// Each alias equals OkCompleted, so a data line is recognised whichever name a command
        /// uses.
        /// </summary>
        [Description("Donnée")] InBounding = OkCompleted,
        [Description("Donnée")] Compliant = OkCompleted,
        [Description("Donnée")] RETURNFILE = OkCompleted,
        [Description("Donnée")] UPDATED_SYSTEM = OkCompleted,

        // ---- Success (final) ----

        [Description("OK")] CommandOk = 250,
        /// <summary>
        /// Every name from here down to BdOperationSuccessfull equals 250, the plain success that
        /// ends a command.
        /// </summary>
        [Description("OK")] OK = CommandOk,
        [Description("OK")] CmdOK = CommandOk,
        [Description("OK")] REPOK = CommandOk,
        [Description("OK")] CST_REP_OK = CommandOk,
        [Description("OK")] OkReadyForCmds = CommandOk,
        [Description("OK")] ACK_CMD = CommandOk,
        [Description("OK")] CmdTerminatedOK = CommandOk,
        [Description("OK")] CmdSucceded = CommandOk,
        [Description("OK")] SUCCESS = CommandOk,
        [Description("OK")] GENERIC_OK = CommandOk,
        [Description("OK")] PROT_RESPONSE_DONE = CommandOk,
        [Description("OK")] BdOperationSuccessfull = CommandOk,

        /// <summary>
        /// 251 still ends the command, being 250 or more, and unlike 252 it sends no data with it.
        /// </summary>
        [Description("Opération déjà connue")] ReplicationAlreadyKnown = 251,
        /// <summary>Data: the replication map of the service that answers.</summary>
        [Description("Opération déjà connue, voici la carte de réplication")] ReplicationWithCensorship = 252,
        /// <summary>
        /// Alias of 252; both names come with the replication map.
        /// </summary>
        [Description("Opération déjà connue, voici la carte de réplication")] OP_ALREADY_EXIST = ReplicationWithCensorship,
        /// <summary>
        /// 253 is also final and closes the success range.
        /// </summary>
        [Description("Aucun profil n'existe sur ce service")] InBoundingNeverLogFound = 253,

        // ---- State of the service ----

        [Description("Base de données inaccessible")] E12D_SQL_CONNEXION_REQUIRED = 0x12D,
        /// <summary>
        /// A test for any one of these names matches all of them, since each is 301.
        /// </summary>
        [Description("Base de données inaccessible")] SGBDNotReady = E12D_SQL_CONNEXION_REQUIRED,
        [Description("Base de données inaccessible")] SQLERROR = E12D_SQL_CONNEXION_REQUIRED,
        [Description("Base de données inaccessible")] OkDatabaseOffline = E12D_SQL_CONNEXION_REQUIRED,
        [Description("Base de données inaccessible")] CONNEXION_DB_FAILED = E12D_SQL_CONNEXION_REQUIRED,
        [Description("Base de données inaccessible")] BdConnectionRefuse = E12D_SQL_CONNEXION_REQUIRED,
        [Description("Base de données inaccessible")] ERR_DATABASE = E12D_SQL_CONNEXION_REQUIRED,
        [Description("Base de données inaccessible")] DatabaseLocked = E12D_SQL_CONNEXION_REQUIRED,
        [Description("Base de données inaccessible")] CST_REP_SERVICEINDISPOSITIVE = E12D_SQL_CONNEXION_REQUIRED,
        [Description("Base de données inaccessible")] REPORTBUSY = E12D_SQL_CONNEXION_REQUIRED,
        [Description("Base de données inaccessible")] SERV_TEMP_UNAVAILABLE = E12D_SQL_CONNEXION_REQUIRED,
        [Description("Base de données inaccessible")] STILL_REPLICATING = E12D_SQL_CONNEXION_REQUIRED,
        [Description("Base de données inaccessible")] PROT_SEARCHUPDATE_SGBDM_NOT_AVAILABLE_FOR_DAEMON = E12D_SQL_CONNEXION_REQUIRED,

        /// <summary>Data: «hôte:port» of the address to use instead.</summary>
        [Description("Reconnectez-vous à une autre adresse")] ReconnectHereInstead = 305,
        /// <summary>
        /// Alias of 305. A data line srv:5432 names host srv and port 5432.
        /// </summary>
        [Description("Reconnectez-vous à une autre adresse")] RedirectToOtherPort = ReconnectHereInstead,

        // ---- State of the session, request ----

        [Description("Commande HELLO attendue")] NeedHello = 401,
        [Description("Commande HELLO attendue")] HelloRequired = NeedHello,
        [Description("Commande HELLO attendue")] NOTHELLOWED = NeedHello,
        [Description("Commande HELLO attendue")] CST_REP_NOTSUPPORTED = NeedHello,

        /// <summary>
        /// 402 has no alias.
        /// </summary>
        [Description("Déjà identifié")] WasLoggued = 402,

        /// <summary>
        /// 403; every name down to COMMAND_NOT_KNOW equals it.
        /// </summary>
        [Description("Identification nécessaire")] UNAUTHORIZED = 403,
        [Description("Identification nécessaire")] ProtocolAuthenticationRequired = UNAUTHORIZED,
        [Description("Identification nécessaire")] REPNOTLOGGED = UNAUTHORIZED,
        [Description("Identification nécessaire")] NOTLOGGEDIN = UNAUTHORIZED,
        [Description("Identification nécessaire")] NotLoggegIn = UNAUTHORIZED,
        [Description("Identification nécessaire")] NOT_LOGGUED = UNAUTHORIZED,
        [Description("Identification nécessaire")] ERR_LOGON = UNAUTHORIZED,
        [Description("Identification nécessaire")] CmdLogIn = UNAUTHORIZED,
        [Description("Identification nécessaire")] NOTAUTHORIZED = UNAUTHORIZED,
        [Description("Identification nécessaire")] NOT_AUTORIZED = UNAUTHORIZED,
        [Description("Identification nécessaire")] BAD_SESSION = UNAUTHORIZED,

        [Description("Commande inconnue")] COMMAND_NOT_KNOW = 404,
        /// <summary>
        /// Alias of 404.
        /// </summary>
        [Description("Commande inconnue")] NoMethodInP = COMMAND_NOT_KNOW,

        /// <summary>
        /// 405; all names down to ProtocolError are aliases of it, whatever the kind of bad input
        /// they name.
        /// </summary>
        [Description("Erreur de syntaxe ou paramètres incorrects")] CmdParamSyntaxError = 405,
        [Description("Erreur de syntaxe ou paramètres incorrects")] ReqParamsError = CmdParamSyntaxError,
        [Description("Erreur de syntaxe ou paramètres incorrects")] ProtocolSyntaxError = CmdParamSyntaxError,
        [Description("Erreur de syntaxe ou paramètres incorrects")] SYNTAX_ERR = CmdParamSyntaxError,
        [Description("Erreur de syntaxe ou paramètres incorrects")] SYNTAXERR = CmdParamSyntaxError,
        [Description("Erreur de syntaxe ou paramètres incorrects")] REPSYNTAX = CmdParamSyntaxError,
        [Description("Erreur de syntaxe ou paramètres incorrects")] WRONGARGS = CmdParamSyntaxError,
        [Description("Erreur de syntaxe ou paramètres incorrects")] ERR_BAD_PARAMETERS = CmdParamSyntaxError,
        [Description("Erreur de syntaxe ou paramètres incorrects")] INVALID_ARGS = CmdParamSyntaxError,
        [Description("Erreur de syntaxe ou paramètres incorrects")] INVALID_CMM_PARAMETERS = CmdParamSyntaxError,
        [Description("Erreur de syntaxe ou paramètres incorrects")] PROT_RESPONSE_INVALID_PARAMETERS = CmdParamSyntaxError,
        [Description("Erreur de syntaxe ou paramètres incorrects")] CST_REP_BADINPUT = CmdParamSyntaxError,
        [Description("Erreur de syntaxe ou paramètres incorrects")] CST_REP_INVALIDVALUE = CmdParamSyntaxError,
        [Description("Erreur de syntaxe ou paramètres incorrects")] BAD_FORMAT = CmdParamSyntaxError,
        [Description("Erreur de syntaxe ou paramètres incorrects")] WrongNumberOfParams = CmdParamSyntaxError,
        [Description("Erreur de syntaxe ou paramètres incorrects")] WrongOrderForm = CmdParamSyntaxError,
        [Description("Erreur de syntaxe ou paramètres incorrects")] CmdDataError = CmdParamSyntaxError,

        /// <summary>
        /// 406 and its two aliases.
        /// </summary>
        [Description("Erreur de protocole")] ProtocolError = 406,
        [Description("Erreur de protocole")] CmdProtocolError = ProtocolError,
        [Description("Erreur de protocole")] ProtocolInternalError = ProtocolError,

        /// <summary>
        /// The hex values follow on from 406: 0x197 = 407, 0x199 = 409, 0x19A = 410, 0x19B = 411
        /// and 0x19E = 414. 408, 412, 413 and 415 have no name in this enum.
        /// </summary>
        [Description("Service en cours de démarrage")] E197_WAIT_FOR_READY = 0x197,
        [Description("Service en synchronisation")] E199_SYNC_MODE = 0x199,
        [Description("Service en resynchronisation")] E19A_RESYNC_MODE = 0x19A,
        [Description("Service en vérification")] E19B_CHECK_MODE = 0x19B,
        [Description("Service en sauvegarde")] E19E_SNAPSHOT_MODE = 0x19E,

        /// <summary>
        /// 0x1A0 = 416; ISOLATED, IsolatedService and BusyDoing equal it.
        /// </summary>
        [Description("Service isolé")] E1A0_ISOLATION_MODE = 0x1A0,
        [Description("Service isolé")] ISOLATED = E1A0_ISOLATION_MODE,
        [Description("Service isolé")] IsolatedService = E1A0_ISOLATION_MODE,
        [Description("Service isolé")] BusyDoing = E1A0_ISOLATION_MODE,

        /// <summary>
        /// 0x1A1 = 417, with SLAVEBASECORRUPT as its alias.
        /// </summary>
        [Description("Base de données incohérente")] E1A1_CHECK_VERSION = 0x1A1,
        [Description("Base de données incohérente")] SLAVEBASECORRUPT = E1A1_CHECK_VERSION,

        /// <summary>
        /// 418 and 419 are written in decimal and fit between 0x1A1 (417) and 421, so every value
        /// stays unique.
        /// </summary>
        [Description("Service déjà isolé")] REPALREADYISOLATED = 418,
        [Description("Service non isolé")] REPNOTISOLATED = 419,

        /// <summary>
        /// 421 and its two aliases; 420 has no name.
        /// </summary>
        [Description("Le service ferme la connexion")] SERVICE_IS_STOPPING = 421,
        [Description("Le service ferme la connexion")] LOCAL_BE_DISCONNECT = SERVICE_IS_STOPPING,
        [Description("Le service ferme la connexion")] INFO_LOG_CLOSED = SERVICE_IS_STOPPING,

        /// <summary>
        /// 0x1A7 = 423, the highest value below 500, with no alias.
        /// </summary>
        [Description("Sauvegarde des bases d'administration en cours")] E1A7_DUMPING_ADMIN_DBS = 0x1A7,

        // ---- Errors and refusals ----

        [Description("Erreur interne")] CmdInternalError = 500,
        [Description("Erreur interne")] ERROR = CmdInternalError,
        [Description("Erreur interne")] ERR_INTERNAL = CmdInternalError,
        [Description("Erreur interne")] SERVERERROR = CmdInternalError,
        [Description("Erreur interne")] ServerError = CmdInternalError,
        [Description("Erreur interne")] EXCEPTION_RAISED = CmdInternalError,
        [Description("Erreur interne")] PROT_RESPONSE_ERROR = CmdInternalError,
        [Description("Erreur interne")] SERV_BROKEN = CmdInternalError,
        [Description("Erreur interne")] ERR_DESC = CmdInternalError,
        [Description("Erreur interne")] WAR_DESC = CmdInternalError,
        [Description("Erreur interne")] PROBLEM_SRC = CmdInternalError,

        /// <summary>Data: the OA of the operation, now recorded as in error.</summary>
        [Description("L'opération a échoué")] JOB_EXECUTION_FAILED = 502,

        /// <summary>
        /// 503, with UnavailableResources as its alias.
        /// </summary>
        [Description("Plus de jetons disponibles")] TokenNotFound = 503,
        [Description("Plus de jetons disponibles")] UnavailableResources = TokenNotFound,

        /// <summary>
        /// 504 and its aliases: identification was attempted and refused, unlike 403 where it is
        /// missing.
        /// </summary>
        [Description("Identification refusée")] CmdAuthError = 504,
        [Description("Identification refusée")] BAD_PASSWORD = CmdAuthError,
        [Description("Identification refusée")] MAINTENANCE_ACCESSDENIED = CmdAuthError,
        [Description("Identification refusée")] ServiceRefused = CmdAuthError,

        /// <summary>
        /// 505 and its two aliases.
        /// </summary>
        [Description("Service désactivé")] ServiceDisabled = 505,
        [Description("Service désactivé")] ReplicationUnlicenced = ServiceDisabled,
        [Description("Service désactivé")] Disabled = ServiceDisabled,

        /// <summary>
        /// 506; the names down to PROT_REPLICATE_NOT_CONFIGURED_TO_MASTER all equal it.
        /// </summary>
        [Description("Permission refusée")] CST_REP_NOTPERMISSION = 506,
        [Description("Permission refusée")] FORBIDDEN = CST_REP_NOTPERMISSION,
        [Description("Permission refusée")] CMDFORBIDDEN = CST_REP_NOTPERMISSION,
        [Description("Permission refusée")] REPNOTALLOWED = CST_REP_NOTPERMISSION,
        [Description("Permission refusée")] UserUnAuthorized = CST_REP_NOTPERMISSION,
        [Description("Permission refusée")] ERR_ACCESS_DENIED = CST_REP_NOTPERMISSION,
        [Description("Permission refusée")] CmdRefused = CST_REP_NOTPERMISSION,
        [Description("Permission refusée")] INVALID_USER = CST_REP_NOTPERMISSION,
        [Description("Permission refusée")] PROT_REPLICATE_NOT_CONFIGURED_TO_MASTER = CST_REP_NOTPERMISSION,

        /// <summary>
        /// 507 has no alias, and 508 to 510 have no name.
        /// </summary>
        [Description("Commande interrompue")] ERR_INTERRUPTED = 507,

        /// <summary>
        /// 511 and its two aliases.
        /// </summary>
        [Description("Ressource introuvable")] RESOURCENOTREACHABLE = 511,
        [Description("Ressource introuvable")] REPUNKNOWNFILE = RESOURCENOTREACHABLE,
        [Description("Ressource introuvable")] PROT_CMDSEARCHFORUPDATEVERSIONNOTFOUND = RESOURCENOTREACHABLE,

        /// <summary>
        /// 0x203 = 515, the highest value in the enum; the four names below share it.
        /// </summary>
        [Description("Installation du service nécessaire")] E203_INSTALLATION_REQUIRED = 0x203,
        [Description("Installation du service nécessaire")] ServiceInInstall = E203_INSTALLATION_REQUIRED,
        [Description("Installation du service nécessaire")] INIT_NEEDED = E203_INSTALLATION_REQUIRED,
        [Description("Installation du service nécessaire")] NO_LICENCE = E203_INSTALLATION_REQUIRED,
        [Description("Installation du service nécessaire")] MASTER_BASECORRUPT_ERR = E203_INSTALLATION_REQUIRED,
    }
}
