/*
 * Handles the client's "pass" command, which checks a password against a stored profile and, on
 * success, turns the slot's session into a logged-in front-office session. ValidateQuery splits
 * the packet into a method, the user's entry and an optional mode flag (1 for local maintenance, 2
 * for urgency), in the shape ExecuteQuery reads from args. ExecuteQuery loads the profile row
 * through a pooled SQL connection and hands the comparison to _CheckPassword, which handles three
 * cases: a plain hash, a challenge response, or a signed reply from a remote maintenance server. A
 * successful login then either binds the machine to a till with BindCaisse and takes a licence
 * token, or enters maintenance or urgency mode. Failed attempts raise a per-session counter that
 * adds growing delays and closes the slot past a configured limit. Every pooled connection taken
 * is given back with Delock in a finally block.
 */
using System;
using System.Linq;
using System.Text;
using RepCommon;
using NetworkLayer.Comm;
using logger;
using RepClient;
using System.Net;
using System.IO;
using TemplateObjet;
using RepCommon.Utilitaires;
using IOLicence;
using RepClient.Constantes;
using RepClient.RepMessaging;
using System.Threading;
using LoadResources;
using RepGestionBase;
using RepGestionSQL;
using System.Data.Common;
using RepDaemon.WebService2;
using System.Security.Cryptography;
using NetworkLayer.Utilitaires;

namespace RepDaemon.Cmds
{
    /// <summary>
    /// Command object for the "pass" keyword; its ValidateQuery builds the args array that
    /// ExecuteQuery indexes, so the two must agree on positions 0, 1 and the optional 2.
    /// </summary>
    class CmdPASS : CmdGeneric
    {
        /// <summary>
        /// Server that grants maintenance-access logins (a setting, so that it can point elsewhere).
        /// </summary>
        public static string MaintenanceAccessURL = "https://licensing.example/licence-validation/";

        public override bool Cancelable
        {
            get { return true; }
        }

        #region _CheckPassword()
        /// <summary>
        /// Returns 1 when a plaintext or challenge entry matches, -1 when maintenance-access is
        /// asked for but remote maintenance is off, the server-given level on a verified
        /// maintenance reply, and 0 in every other case; callers treat any value above 0 as
        /// success. maintenanceSessionId is non-null only after a verified maintenance reply.
        /// </summary>
        private int _CheckPassword(ProgressTraitment cpTraitment, RepDaemon daemon, VNWSlot slot, DbConnection sqlConnection,
            string UserName, TokenKind tkKind, string AuthentificationMethod, string ProfilPassword, string Challenge, string UserEntry, out string maintenanceSessionId)
        {
            // Stored passwords not starting with '_' are treated as clear text and turned into "_"
            // plus the hex MD5 of their UTF-8 bytes, so both storage forms compare the same way
            // below. Indexing [0] needs a non-empty string, which both callers ensure before
            // calling.
            if (ProfilPassword[0] != '_') ProfilPassword = "_" + Md5Hash.HexaHash(Encoding.UTF8.GetBytes(ProfilPassword));
            // Set before the switch so every non-maintenance path leaves it null; ExecuteQuery
            // relies on null to tell a normal session from a remote maintenance one.
            maintenanceSessionId = null;
            switch (AuthentificationMethod)
            {
                case "plaintext":
                    // The entry is hashed exactly as the stored value was normalised, so a
                    // clear-text entry matches either storage form.
                    if ("_" + Md5Hash.HexaHash(Encoding.UTF8.GetBytes(UserEntry)) == ProfilPassword) return 1;
                    break;
                case "challenge":
                    // The client must send the response computed from the normalised stored value
                    // and the challenge held in the session; the test is exact string equality.
                    if (UserEntry == NetworkLayer.Utilitaires.VNWAuthChallengeResponse.GetResponse(ProfilPassword, Challenge)) return 1;
                    break;
                case "maintenance-access":
                    // A distinct -1, not 0, lets callers answer "remote maintenance disabled"
                    // instead of a bad-password message.
                    if (!daemon.CurrentGlobalParams.GetBool("ParamsRemoteMaintenance")) return -1;
                    WebClient webClient = new WebClient();
                    webClient.Encoding = Encoding.UTF8;
                    // Uses the daemon's configured proxy when one is set, otherwise the WebClient
                    // default.
                    if (daemon.Config.Proxy != null) webClient.Proxy = daemon.Config.Proxy.CreateProxyFromURL();
                    // The cache bypass makes each start request reach the server; the empty catch
                    // keeps the request going if setting the policy throws.
                    try { webClient.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.BypassCache); }
                    catch { }
                    Guid gCheck = Guid.NewGuid();
                    string check = gCheck.ToString();
                    // Builds the start request as a query string; free-text values are escaped
                    // with Uri.EscapeUriString, while the check GUID, NUR and slot id are appended
                    // as they are.
                    StringBuilder sbAccessLocker = new StringBuilder();
                    sbAccessLocker.Append(MaintenanceAccessURL);
                    sbAccessLocker.Append("?action=maintenance-access-start&licence_id=");
                    sbAccessLocker.Append(Uri.EscapeUriString(daemon.Licence.LicenceID));
                    sbAccessLocker.Append("&passphrase=");
                    sbAccessLocker.Append(Uri.EscapeUriString(daemon.Licence.Passphrase));
                    sbAccessLocker.Append("&check=");
                    sbAccessLocker.Append(check);
                    sbAccessLocker.Append("&nur=");
                    sbAccessLocker.Append(daemon.Environment.NUR);
                    sbAccessLocker.Append("&ip_user=");
                    sbAccessLocker.Append(Uri.EscapeUriString(slot.RemoteHostIP));
                    sbAccessLocker.Append("&password=");
                    sbAccessLocker.Append(Uri.EscapeUriString(UserEntry));
                    sbAccessLocker.Append("&slot_id=");
                    sbAccessLocker.Append(slot.Id);
                    // DownloadString throws on network or HTTP errors and this call sits outside
                    // the try below, so the exception reaches the caller; on the normal login path
                    // ExecuteQuery's catch logs it and the login fails.
                    string response = webClient.DownloadString(sbAccessLocker.ToString());
                    // Replies over 10000 characters are refused with 0 before any parsing.
                    if (response.Length > 10000) return 0;
                    if (response.StartsWith("OK"))
                        try
                        {
                            // Carriage returns are dropped so "\r\n" and "\n" replies split alike;
                            // expected lines are "OK", an unchecked line, the licence id, the
                            // check GUID, an integer level, a base64 signature, then the session
                            // id.
                            string[] pars = response.Replace("\r", "").Split('\n');
                            if (pars.Length >= 6)
                                if (pars[0] == "OK" && pars[2].ToLower() == daemon.Licence.LicenceID.ToLower() && pars[3] == check)
                                {
                                    // A non-numeric level throws here, and the empty catch below
                                    // turns that into a return of 0.
                                    int v = Convert.ToInt32(pars[4]);
                                    // The signature covers the first five lines joined with no
                                    // separator, verified with SHA-512 against the public key held
                                    // by IOLicence; only then are the level and session id used.
                                    if (IOLicence.IOLicence.ZALVARENPublicKey.VerifyData(Encoding.ASCII.GetBytes(pars[0] + pars[1] + pars[2] + pars[3] + pars[4]), SHA512.Create(), Convert.FromBase64String(pars[5])))
                                    {
                                        maintenanceSessionId = pars[6];
                                        // Reports the maintenance session to the daemon with the
                                        // user and token kind before the level is returned.
                                        daemon.AccesMaintenance(cpTraitment, sqlConnection, UserName, tkKind, maintenanceSessionId);
                                        // The level is returned as sent; a level of 0 or below
                                        // makes ExecuteQuery refuse the login, and -1 would be
                                        // reported as remote maintenance disabled.
                                        return v;
                                    }
                                }
                        }
                        catch { }
                    break;
            }
            // Reached on any mismatch, a refused or malformed maintenance reply, or a method not
            // handled above.
            return 0;
        }
        #endregion
        #region GetMainUser()

        /// <summary>
        /// Reads the user name and password of profile 16384 on the given connection; with no row
        /// the ref arguments keep their incoming values, and with several rows the last one read
        /// wins.
        /// </summary>
        private void GetMainUser(ProgressTraitment seekTraitment, DbConnection sqlConnection, ref string username, ref string password)
        {
            // Locals are needed because a C# anonymous method cannot capture ref parameters; they
            // start as the incoming values so an empty result changes nothing.
            string newusername = username;
            string newpassword = password;
            SQLDirectReader Reader = new SQLDirectReader(sqlConnection, "SELECT p.Utilisateur, p.password FROM profil AS p WHERE p.no_profil = 16384");
            Reader.OnData(delegate(SQLDirectReader reader, SQLReaderResult result)
            {
                while (result.DataReader.Read())
                {
                    newusername = result.DataReader.GetString(0);
                    newpassword = result.DataReader.GetString(1);
                }
            });
            // The locals are copied back to the ref parameters only after Execute returns.
            Reader.Execute(seekTraitment);
            username = newusername;
            password = newpassword;
        }
        #endregion

        /// <summary>
        /// args[0] is the method, args[1] the user's entry, and args[2], when present, the mode
        /// flag. Returns the response packet, or null when the method has already sent its own
        /// packets or closed the slot.
        /// </summary>
        public override VNWPacket ExecuteQuery(
            VNWSlot slot,
            ProgressTraitment OperationTraitment,
            RepSessionData SessionData,
            VNWPacket ReceivedPacket,
            object[] args)
        {
            using (ProgressTraitment.DoLogToken tg = OperationTraitment.Doing("Authentification"))
            {
                RepDaemon Daemon = (RepDaemon)slot.ParentDaemon;
                bool maintenanceAccess = false;
                bool emergencyAccess = false;
                // Lower-cased so method names are case-insensitive; the same lower-cased value is
                // passed on to _CheckPassword.
                string method = ((string)args[0]).ToLower();
                switch (method)
                {
                    case "plaintext":
                        // The Crypted flag only changes the debug text; plaintext is accepted on
                        // both kinds of link.
                        if ((ReceivedPacket.Properties & VNWPacket.PacketProperty.Crypted) > 0) OperationTraitment.Logs.Debug("Identification par mot de passe brut sur liaison chiffrée");
                        else OperationTraitment.Logs.Debug("Identification par mot de passe brut sur liaison non sécurisée");
                        break;
                    case "challenge":
                        if ((ReceivedPacket.Properties & VNWPacket.PacketProperty.Crypted) > 0) OperationTraitment.Logs.Debug("Identification par défi sur liaison chiffrée");
                        else OperationTraitment.Logs.Debug("Identification par défi sur liaison non sécurisée");
                        break;
                    case "maintenance-access":
                        OperationTraitment.Logs.Audit("Tentative de connexion via terminal de maintenance");
                        break;
                    default:
                        // An unknown method gets a 500 answer straight away, without touching the
                        // bad-password counter.
                        OperationTraitment.Logs.Error(new UEG_Exception(0x0200006f, args[0]));
                        return VNWPacket.BuildResponse(ReceivedPacket, 500,
                            LoadPack.Translate(
                            slot.SlotCulture,
                            "Méthode inconnue pour l'authentification, utilisez 'plaintext' ou 'challenge'!"));
                }
                // args[2] exists only when ValidateQuery saw one of the mode prefixes.
                if (args.Length > 2 && (int)args[2] == 1) maintenanceAccess = true;
                if (args.Length > 2 && (int)args[2] == 2) emergencyAccess = true;
                // These defaults stay in place when the profile query returns no row; an empty
                // PasswordToHave then skips the check and the attempt counts as a bad password.
                string PasswordToHave = "";
                TokenKind wantToken = TokenKind.Administrator;
                string wantRights = "";
                string no_profil = "";
                int flag = 0;
                RepProfilAttribute pprop = 0;
                // Cleared before any check so a previous successful login on this session cannot
                // carry over to a failed attempt.
                SessionData.bIsLoggued = false;
                DbConnection sqlConnection = null;
                // With a damaged base only maintenance or urgency requests go further; others get
                // the master or slave corruption code depending on the daemon's role.
                if (!Daemon.SqlPool.IsBaseOkay && !(maintenanceAccess || emergencyAccess))
                {
                    if (Daemon.Config.IsMasterRep) return GetResponsePacket(slot, ReceivedPacket, RepProtocol.MASTER_BASECORRUPT_ERR);
                    return GetResponsePacket(slot, ReceivedPacket, RepProtocol.SLAVEBASECORRUPT);
                }
                try
                {
                    // Urgency needs a master daemon, a damaged base and a connection from inside
                    // the LAN, tested in that order, each with its own 504 message.
                    if (emergencyAccess)
                    {
                        if (Daemon.Config.IsMasterRep)
                        {
                            if (!Daemon.SqlPool.IsBaseOkay)
                            {
                                if (!slot.EndPointCaps.IsOutsideLAN)
                                {
                                    // MODE URGENCE !
                                    SessionData.bIsLoggued = false;
                                    SessionData.SessionMode = SessionType.FrontOffice;
                                    // The urgency session holds no token and only the system and
                                    // urgency rights set just below.
                                    SessionData.TA.UsedToken = null; SessionData.TA.WorkingAs = TokenKind.NotApplicable;
                                    SessionData.MaintenanceMode = RepSessionData.TypeMaintenance.Urgency;
                                    SessionData.UserRights = new Rights(false);
                                    SessionData.UserRights[CSTRights.UG_System] = true; SessionData.UserRights[CSTRights.UG_UrgencyAccess] = true;
                                    string username = "";
                                    string password = "";
                                    tg.SetProgress("Initialisation mode d'urgence");
                                    // Uses the pool's emergency connection rather than
                                    // GetConnection, and gives it back with Delock in the finally
                                    // below.
                                    DbConnection customConnection = Daemon.SqlPool.GetEmergencyConnection(OperationTraitment);
                                    try
                                    {
                                        // Loads profile 16384's user name and password into the
                                        // two empty locals.
                                        GetMainUser(OperationTraitment, customConnection, ref username, ref password);
                                        // The check runs only when both a user name and a password
                                        // were found.
                                        if (username != "" && password != "")
                                        {
                                            // Checks the client's entry against the main user's
                                            // password, passing the NotApplicable working kind set
                                            // above.
                                            SessionData.MaintenanceLevelAccess = _CheckPassword(OperationTraitment, Daemon, slot, customConnection,
                                                username, SessionData.TA.WorkingAs, method, password,
                                                SessionData.Password.mdpChallenge, (string)args[1], out SessionData.MaintenanceSessionId);
                                            if (SessionData.MaintenanceLevelAccess == -1)
                                            {
                                                slot.ParentDaemon.MainStats.LoginError.Collect(1);
                                                return VNWPacket.BuildResponse(ReceivedPacket, 504,
                                                    LoadResources.LoadPack.Translate("La télémaintenance est désactivée sur ce système.")
                                                    );
                                            }
                                            else
                                            {
                                                // Besides a positive result, the name the client
                                                // identified with must equal the main user's name;
                                                // otherwise access is refused and counted as a login
                                                // error.
                                                if (username != SessionData.TA.Username || SessionData.MaintenanceLevelAccess <= 0)
                                                {
                                                    slot.ParentDaemon.MainStats.LoginError.Collect(1);
                                                    return GetResponsePacket(slot, ReceivedPacket, RepProtocol.MAINTENANCE_ACCESSDENIED);
                                                }
                                            }
                                        }
                                    }
                                    finally { Daemon.SqlPool.Delock(customConnection); }
                                    // Records profile 16384 in the slot's log information.
                                    slot.Logs.SetInformation("16384", 0, null, 0, null);
                                    OperationTraitment.Logs.Audit("L'accès à été autorisé en MODE URGENCE pour restauration de la base...");
                                    // Returns 250 with bIsLoggued still false and the urgency
                                    // rights in place.
                                    return VNWPacket.BuildResponse(ReceivedPacket, 250,
                                        LoadResources.LoadPack.Translate(
                                        slot.SlotCulture, "MODE URGENCE activé... bienvenue et faîtes attention !"));
                                }
                                return VNWPacket.BuildResponse(ReceivedPacket, 504,
                                    LoadResources.LoadPack.Translate(
                                    slot.SlotCulture, "Par sécurité, le mode urgence est restreint aux connexions locales !"));
                            }
                            return VNWPacket.BuildResponse(ReceivedPacket, 504,
                                LoadResources.LoadPack.Translate(
                                slot.SlotCulture, "Le mode d'urgence n'est pas disponible lorsque la base est intègre ?!"));
                        }
                        return VNWPacket.BuildResponse(ReceivedPacket, 504,
                            LoadResources.LoadPack.Translate(
                            slot.SlotCulture, "Le mode urgence n'est disponible que sur un TLR !"));
                    }
                    // Login permission is checked before any SQL work; a non-null result is the
                    // protocol error sent back as it is.
                    ExtendedRepProtocol canLoginError = Daemon.CanLogIn(SessionType.FrontOffice);
                    if (canLoginError != null) return GetResponsePacket(slot, ReceivedPacket, canLoginError);
                    tg.SetProgress("Chargement du profil");
                    // If no connection can be had the answer is SQLERROR and sqlConnection stays
                    // null for the Delock in the finally.
                    try { sqlConnection = Daemon.SqlPool.GetConnection(OperationTraitment, -1); }
                    catch { return GetResponsePacket(slot, ReceivedPacket, RepProtocol.SQLERROR); }
                    try
                    {
                        bool outsideAllowed = false;
                        // Column order matters: the reader below reads these by index 0 to 10.
                        string sqlGetUserAndPassword = "SELECT p.no_profil, p.utilisateur, p.password, p.type_prog, p.rights, p.flag, p.startprog, p.icon, p.no_magasin, p.email, Outside_Allowed FROM profil AS p WHERE ";
                        if (method != "maintenance-access")
                        {
                            // Normal logins match the user name, escaped with AddSlash, and the
                            // valid-profile filter from CmdPROFILES.
                            sqlGetUserAndPassword += string.Format("p.utilisateur = '{0}' AND {1}", StringSQL.AddSlash(SessionData.TA.Username), CmdPROFILES.GetWHEREForValidProfil(slot, "p", false));
                        }
                        else
                        {
                            // For maintenance-access the name "admin" selects profile 16384
                            // directly; any other name matches by name alone, without the validity
                            // filter.
                            if (SessionData.TA.Username == "admin") sqlGetUserAndPassword += string.Format("p.no_profil = 16384");
                            else sqlGetUserAndPassword += string.Format("p.utilisateur = '{0}'", StringSQL.AddSlash(SessionData.TA.Username));
                        }
                        SQLDirectReader Reader = new SQLDirectReader(sqlConnection, sqlGetUserAndPassword);
                        Reader.OnData(delegate(SQLDirectReader reader, SQLReaderResult result)
                        {
                            // If several rows match, the values of the last one read are kept.
                            while (result.DataReader.Read())
                            {
                                no_profil = result.DataReader.GetString(0);
                                // Replaces the name the client sent with the name stored in the
                                // profile.
                                SessionData.TA.Username = result.DataReader.GetString(1);
                                PasswordToHave = result.DataReader.GetString(2).Trim();
                                wantToken = (TokenKind)result.DataReader.GetValue(3);
                                // Profile 16384 always works as NotApplicable, whatever its
                                // type_prog column holds.
                                if (no_profil == "16384") wantToken = TokenKind.NotApplicable;
                                wantRights = result.DataReader.GetString(4);
                                flag = Convert.ToInt32(result.DataReader.GetValue(5));
                                SessionData.TA.StartPlugin = result.DataReader.GetString(6);
                                SessionData.TA.ProfilIcon = result.DataReader.GetString(7);
                                SessionData.TA.Email = result.DataReader.GetString(9);
                                // Profile attributes come from the daemon's configured shop
                                // number, the row's no_magasin and its flag.
                                pprop = RepConnectedUser.GetAttributes(Daemon.Config.RemoteConfiguration.NoMagasin, result.DataReader.GetString(8), flag);
                                outsideAllowed = (bool)result.DataReader.GetBoolean(10);
                            }
                        });
                        Reader.Execute(OperationTraitment);
                        // An empty stored password skips the check entirely, so the attempt fails.
                        if (PasswordToHave != null && PasswordToHave != "")
                        {
                            SessionData.MaintenanceLevelAccess = _CheckPassword(OperationTraitment, Daemon, slot, sqlConnection, SessionData.TA.Username,
                                wantToken, method, PasswordToHave,
                                SessionData.Password.mdpChallenge, (string)args[1], out SessionData.MaintenanceSessionId);
                            if (SessionData.MaintenanceLevelAccess > 0)
                            {
                                // A connection from outside the LAN to a profile without
                                // Outside_Allowed gets the same text as a bad password, unless it
                                // came through remote maintenance; this return leaves the
                                // bad-password counter unchanged.
                                if (!outsideAllowed && SessionData.MaintenanceSessionId == null && slot.EndPointCaps.IsOutsideLAN)
                                    return VNWPacket.BuildResponse(ReceivedPacket, 504,
                                        LoadResources.LoadPack.Translate(
                                            slot.SlotCulture, "Nom d'utilisateur ou mot de passe incorrect."));
                                // Licence checks run only after the password has been accepted.
                                if (!Daemon.LicenceAuthorized)
                                {
                                    OperationTraitment.Logs.Info("Connexion interrompue : Votre licence ne vous autorise pas à utiliser cette version du logiciel !");
                                    return VNWPacket.BuildResponse(ReceivedPacket, 500,
                                        LoadResources.LoadPack.Translate(
                                        slot.SlotCulture, "Votre licence ne vous autorise pas à utiliser cette version du logiciel !"));
                                }
                                if (Daemon.LicenceDisallowed)
                                {
                                    OperationTraitment.Logs.Info("La licence d'utilisation du logiciel semble erronée. Contactez votre revendeur pour obtenir une nouvelle copie.");
                                    return VNWPacket.BuildResponse(ReceivedPacket, 500,
                                        LoadResources.LoadPack.Translate(
                                        slot.SlotCulture, "La licence d'utilisation du logiciel a expiré. Contactez votre revendeur pour connaître les modalités de suspension de cette licence."));
                                }
                                // The slot is renamed after the user and marked so its
                                // disconnection is logged.
                                slot.SlotName = "FE " + SessionData.TA.Username;
                                slot.LogDisconnect = true;
                                SessionData.bIsLoggued = true;
                            }
                            else if (SessionData.MaintenanceLevelAccess == -1)
                            {
                                // Counted as a login error in the daemon stats, but not in the
                                // session's bad-password counter.
                                slot.ParentDaemon.MainStats.LoginError.Collect(1);
                                return VNWPacket.BuildResponse(ReceivedPacket, 504,
                                    LoadResources.LoadPack.Translate("La télémaintenance est désactivée sur ce système.")
                                    );
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Any failure while loading or checking leaves the session not logged in,
                        // which leads to the bad-password branch below.
                        OperationTraitment.Logs.Error(new UEG_Exception(e, 0x02000070));
                        SessionData.bIsLoggued = false;
                    }
                }
                finally { Daemon.SqlPool.Delock(sqlConnection); }
                // The local maintenance flag is only honoured for profile 16384; any other profile
                // that passed the password check is turned back into a failure here.
                if (SessionData.bIsLoggued && maintenanceAccess && no_profil != "16384") SessionData.bIsLoggued = false;
                try
                {
                    if (SessionData.bIsLoggued)
                    {
                        tg.SetProgress("Initialisation de la session");
                        // CONNECTES
                        SessionData.Password = null;
                        // Unless the profile may hold several sessions, other sessions of the same
                        // user are kicked; remote maintenance sessions skip this.
                        if ((pprop & RepProfilAttribute.CanHaveMultipleSession) == 0 && SessionData.MaintenanceSessionId == null)
                            Daemon.KickUser(OperationTraitment, RepBrokeReason.MultipleConnectionDetected, SessionData.TA.Username, slot);
                        slot.Logs.SetInformation(no_profil, 0, null, 0, null);
                        OperationTraitment.Logs.Audit("Accès autorisé pour {0}", SessionData.TA.Username);
                        if (SessionData.MaintenanceSessionId != null) OperationTraitment.Logs.Audit("L'accès a été autorisé en MODE TELEMAINTENANCE !");
                        if (maintenanceAccess) OperationTraitment.Logs.Audit("L'accès à été autorisé en MODE MAINTENANCE LOCAL !");
                        // Ralenti pour eviter des bruteforce
                        if (slot.EndPointCaps.IsOutsideLAN) Thread.Sleep(new Random().Next(1000));
                        // Local maintenance takes no token and binds no till; it only loads the
                        // user's environment on a new connection.
                        if (maintenanceAccess)
                        {
                            using (OperationTraitment.Doing("Chargement des paramètres du profil utilisateur"))
                            {
                                SessionData.MaintenanceMode = RepSessionData.TypeMaintenance.Complete;
                                SessionData.TA.NoProfil = no_profil;
                                SessionData.TA.ProfilProperties = pprop;
                                SessionData.SessionMode = SessionType.FrontOffice;
                                SessionData.TA.UsedToken = null;
                                SessionData.TA.WorkingAs = TokenKind.NotApplicable;
                                // The first connection was already given back in the finally
                                // above, so a new one is taken here; the normal branch does the
                                // same.
                                try { sqlConnection = Daemon.SqlPool.GetConnection(OperationTraitment, -1); }
                                catch { return GetResponsePacket(slot, ReceivedPacket, RepProtocol.SQLERROR); }
                                try
                                {
                                    try
                                    {
                                        // The replication context is disposed as soon as the user
                                        // environment is loaded.
                                        using (ContexteReplicateur ctxRep = new ContexteReplicateur(OperationTraitment, Daemon.CreateEnvironment(), sqlConnection))
                                            SessionData.LoadUsersEnv(ctxRep, null);
                                    }
                                    catch (Exception e)
                                    {
                                        OperationTraitment.Logs.Error(e);
                                        return VNWPacket.BuildResponse(ReceivedPacket, 500,
                                            LoadResources.LoadPack.Translate(
                                            slot.SlotCulture,
                                            "Erreur au chargement des paramètres de votre profil !"));
                                    }
                                }
                                finally { Daemon.SqlPool.Delock(sqlConnection); }
                            }
                            return VNWPacket.BuildResponse(ReceivedPacket, 250,
                                LoadResources.LoadPack.Translate(
                                slot.SlotCulture, "MODE MAINTENANCE activé... bienvenue et faîtes attention !"));
                        }
                        else
                        {
                            try { sqlConnection = Daemon.SqlPool.GetConnection(OperationTraitment, -1); }
                            catch { return GetResponsePacket(slot, ReceivedPacket, RepProtocol.SQLERROR); }
                            try
                            {
                                // Returns 0 when the machine hash is not registered for this shop,
                                // which leads to the 508 answer asking for registration.
                                int noCaisse = BindCaisse(OperationTraitment, SessionData, slot, sqlConnection);
                                if (noCaisse > 0)
                                {
                                    SessionData.TA.WorkingAs = wantToken;
                                    // "Grab a token"
                                    Token token = null;
                                    try
                                    {
                                        // For a remote maintenance session every later query on
                                        // the slot is appended, with a timestamp, to a log file
                                        // named after the session id under the zone's system
                                        // folder.
                                        if (SessionData.MaintenanceSessionId != null)
                                        {
                                            slot.BeforeQueryExecution += delegate (VNWSlot.BeforeQueryExecutionArgs msg)
                                            {
                                                string log = DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + " >> " + msg.Packet.Query + " " + msg.Packet.Data + "\r\n";
                                                File.AppendAllText(Daemon.Config.ZonePath + "system" + Path.DirectorySeparatorChar + "maintenance-access-log-" + SessionData.MaintenanceSessionId + ".log", log);
                                            };
                                            // The token is built from the licence's original token
                                            // of the working kind rather than taken from the pool;
                                            // with no match it stays null and the 503 answer
                                            // follows.
                                            if (Daemon.Licence != null && Daemon.Licence.OriginalTokens != null)
                                                foreach (OriginalToken ot in Daemon.Licence.OriginalTokens)
                                                    if (ot.Kind == SessionData.TA.WorkingAs) { token = new Token(ot); break; }
                                        }
                                        else
                                        {
                                            // Normal sessions take a token from the daemon's pool;
                                            // null means none is free for this kind.
                                            token = Daemon.GetAvailableToken(OperationTraitment, wantToken);
                                        }
                                    }
                                    catch (Exception e) { OperationTraitment.Logs.Error(e); }
                                    if (token != null)
                                    {
                                        SessionData.TA.NoProfil = no_profil;
                                        SessionData.TA.ProfilProperties = pprop;
                                        SessionData.SessionMode = SessionType.FrontOffice;
                                        SessionData.TA.UsedToken = token;
                                        using (ContexteReplicateur ctxRep = new ContexteReplicateur(OperationTraitment, Daemon.CreateEnvironment(), sqlConnection))
                                        {
                                            // Creates a legacy web-service session profile
                                            // carrying the slot id, user name, profile number and
                                            // maintenance data, and registers it with the session
                                            // manager.
                                            WebServiceSessionProfil wssProfil = WebServiceSessionProfil.CreateLegacy(ctxRep, $"Trans./slot #{slot.Id} ({SessionData.TA.Username})", no_profil, SessionData.MaintenanceSessionId, SessionData.MaintenanceLevelAccess);
                                            wssProfil.PreventDisconnect = true;
                                            Daemon._SessionsManager.RegisterSession(wssProfil, null);
                                            SessionData.WebSession = wssProfil;
                                        }
                                        // The connection counter is shared across slots, so it is
                                        // increased under its mutex.
                                        lock (Daemon._NbConnexionsTAMutex) Daemon._NbConnexionsTA++;
                                        SessionData.TA.UsedToken.NoMagasin = Daemon.Config.RemoteConfiguration.NoMagasin;
                                        // The till number found by BindCaisse is stored on the
                                        // token as text, for example 7 becomes "7".
                                        SessionData.TA.UsedToken.CodeCaisse = noCaisse.ToString();
                                        // Login permission is checked again at this point, after
                                        // the session has been registered and counted.
                                        ExtendedRepProtocol canLoginError = Daemon.CanLogIn(SessionType.FrontOffice);
                                        if (canLoginError != null) return GetResponsePacket(slot, ReceivedPacket, canLoginError);
                                        try
                                        {
                                            using (ContexteReplicateur ctxRep = new ContexteReplicateur(OperationTraitment, Daemon.CreateEnvironment(), sqlConnection))
                                                SessionData.LoadUsersEnv(ctxRep, null);
                                        }
                                        catch (Exception e)
                                        {
                                            OperationTraitment.Logs.Error(e);
                                            return VNWPacket.BuildResponse(ReceivedPacket, 500,
                                                LoadResources.LoadPack.Translate(
                                                slot.SlotCulture,
                                                "Erreur au chargement des paramètres de votre profil !"));
                                        }
                                        try
                                        {
                                            // A failure to log the login is only a warning; the
                                            // login still goes ahead.
                                            SessionData.LogSessionID = LogLogin(Daemon, slot, SessionData, OperationTraitment);
                                        }
                                        catch (Exception e)
                                        {
                                            OperationTraitment.Logs.Warning(new UEG_Exception(e, 0x02000078));
                                        }
                                        // The service state notice is sent before the 250
                                        // response, so the client has it once it is told it is
                                        // connected.
                                        slot.SendPacket(OperationTraitment, VNWPacket.BuildNotice("REPSTAT",
                                            Daemon._CurrentServiceState.ToXml()));
                                        DateTime sd = Daemon.PlanifiedClosing;
                                        // A year after 2000 is taken to mean a closing is planned;
                                        // the notice carries the seconds left, e.g. a closing 90 s
                                        // away sends "90", and a past date gives a negative
                                        // number.
                                        if (sd.Year > 2000)
                                        {
                                            int sc = Convert.ToInt32((sd - DateTime.Now).TotalSeconds);
                                            VNWPacket planifiedClosing = VNWPacket.BuildNotice("PLANIFIED_CLOSE", sc.ToString());
                                            slot.TrySendPacket(OperationTraitment, planifiedClosing);
                                        }
                                        else
                                            if (!Daemon.Config.IsMasterRep && Daemon.SyncInProgress != RepDaemon.SyncBddStep.None)
                                            slot.SendPacket(OperationTraitment, VNWPacket.BuildNotice("FREEMSG",
                                                LoadResources.LoadPack.Translate(
                                                slot.SlotCulture, "Une resynchronisation de la base a été programmée et va se déclencher sous peu, vous devriez repasser plus tard !")));
                                        // connexion
                                        slot.SendPacket(OperationTraitment, VNWPacket.BuildResponse(ReceivedPacket, 250,
                                            LoadResources.LoadPack.Translate(
                                            slot.SlotCulture, "Mot de passe correct, bienvenue!")));
                                        // Checks for new mail for this profile on the connection
                                        // still held.
                                        Daemon.CheckNewMailForProfil(OperationTraitment, sqlConnection, new[] { no_profil });
                                        // Null because the 250 response has already been sent with
                                        // SendPacket.
                                        return null;
                                    }
                                    else
                                    {
                                        // No token was available or the lookup threw; the session
                                        // is marked not logged in before the 503 answer.
                                        SessionData.bIsLoggued = false;
                                        OperationTraitment.Logs.Warning(new UEG_Exception(0x02000079, wantToken.ToString()));
                                        return VNWPacket.BuildResponse(ReceivedPacket, 503,
                                        LoadResources.LoadPack.Translate(
                                            slot.SlotCulture, "Plus de jetons disponibles pour votre type de session!"));
                                    }
                                }
                                else
                                {
                                    // The unknown machine hash is logged so that it can be
                                    // associated; the session stays not logged in.
                                    SessionData.bIsLoggued = false;
                                    OperationTraitment.Logs.Info("Nouvelle machine détectée ({0}), demande d'association !", SessionData.macHash);
                                    return VNWPacket.BuildResponse(ReceivedPacket, 508, 
                                        LoadResources.LoadPack.Translate(
                                            slot.SlotCulture, "Machine inconnue, merci de vous enregistrer !"));
                                }
                            }
                            finally { Daemon.SqlPool.Delock(sqlConnection); }
                        }
                    }
                    else
                    {
                        // Clearing the challenge makes ValidateQuery refuse the next attempt until
                        // a new challenge is set on the session.
                        SessionData.Password.mdpChallenge = "";
                        OperationTraitment.Logs.Audit("Accès refusé pour {0} : utilisateur ou mot de passe incorrect !", SessionData.TA.Username);
                        SessionData.Password.nbConsecutiveBadPasswords++;
                        // A strict greater-than: with BadPasswordAccepted at 3, the fourth
                        // consecutive failure closes the slot.
                        if (SessionData.Password.nbConsecutiveBadPasswords > Daemon.Config.RemoteConfiguration.BadPasswordAccepted)
                        {
                            OperationTraitment.Logs.Info("Nb d'essais atteints, déconnexion!");
                            slot.SendPacket(OperationTraitment, VNWPacket.BuildResponse(ReceivedPacket, 500,
                                LoadResources.LoadPack.Translate(
                                    slot.SlotCulture, "Trop d'erreurs dans la saisie du mot de passe!")));
                            // The slot is closed after the error is sent, and null is returned
                            // because the answer has already gone out.
                            slot.Close();
                            return null;
                        }
                        if (Daemon.Config.RemoteConfiguration.BadPasswordDelay > 0)
                        {
                            tg.SetProgress("Attente anti-bruteforce");
                            // The wait grows linearly with the failures: a 500 ms setting makes
                            // the third failure wait 1500 ms.
                            Thread.Sleep(Daemon.Config.RemoteConfiguration.BadPasswordDelay * (SessionData.Password.nbConsecutiveBadPasswords));
                        }
                        return VNWPacket.BuildResponse(ReceivedPacket, 504,
                            LoadResources.LoadPack.Translate(
                                slot.SlotCulture, "Nom d'utilisateur ou mot de passe incorrect."));
                    }
                }
                catch (Exception e)
                {
                    // Any other exception during session setup gets the generic ERROR code.
                    OperationTraitment.Logs.Error(e);
                    return GetResponsePacket(slot, ReceivedPacket, RepProtocol.ERROR);
                }
            }
        }
        #region readNbOp_DatasTraitment()
        /// <summary>
        /// Reads each row, checking for cancellation between rows, and stores the row's int and
        /// long columns in ContextReturnData, so the last row's values are what remains.
        /// </summary>
        private void readNbOp_DatasTraitment(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
        {
            while (SqlDataResult.DataReader.Read())
            {
                Reader.CancelCheck();
                Reader.ContextReturnData = new object[] { SqlDataResult.DataReader.GetInt32(0), SqlDataResult.DataReader.GetInt64(1) };
            }
        }
        #endregion
        #region GetQueryCmd()
        /// <summary>
        /// Keyword this command answers to.
        /// </summary>
        public override string GetQueryCmd()
        {
            return "pass";
        }
        #endregion
        #region ValidateQuery()
        /// <summary>
        /// Refuses the command unless a password record with a challenge and a user name were set
        /// on the session earlier, or when the daemon reports a requirement error. The data is then
        /// split into method and entry; with a mode prefix, e.g. "with_enable_urgency_mode", sep,
        /// "plaintext", sep, "xyz", args becomes {"plaintext", "xyz", 2}.
        /// </summary>
        public override VNWPacket ValidateQuery(VNWSlot slot, RepSessionData SessionData, VNWPacket ReceivedPacket, out object[] args)
        {
            args = null;
            if (SessionData.Password == null ||
                SessionData.Password.mdpChallenge == "" ||
                SessionData.TA == null ||
                SessionData.TA.Username == "")
            {
                return VNWPacket.BuildResponse(ReceivedPacket, 500,
                    LoadResources.LoadPack.Translate(
                    slot.SlotCulture, "Merci de vous identifier avant toute chose !"));
            }
            if ((slot.ParentDaemon as RepDaemon).RequirementError != null)
            {
                return VNWPacket.BuildResponse(ReceivedPacket, 500, (slot.ParentDaemon as RepDaemon).RequirementError);
            }
            // A limit of 2 parts keeps any separator characters inside the entry instead of
            // splitting it further.
            args = ReceivedPacket.Data.Split(QueryStdSep, 2);
            if (args.Length != 2) return GetResponsePacket(slot, ReceivedPacket, RepProtocol.SYNTAX_ERR);
            if ((string)args[0] == "with_enable_maintenance_mode")
            {
                // Split again with a limit of 3 so the prefix, the method and the entry each get
                // their own part.
                args = ReceivedPacket.Data.Split(QueryStdSep, 3);
                if (args.Length != 3) return GetResponsePacket(slot, ReceivedPacket, RepProtocol.SYNTAX_ERR);
                args = new object[] { args[1], args[2], 1 };
            }
            else if ((string)args[0] == "with_enable_urgency_mode")
            {
                args = ReceivedPacket.Data.Split(QueryStdSep, 3);
                if (args.Length != 3) return GetResponsePacket(slot, ReceivedPacket, RepProtocol.SYNTAX_ERR);
                args = new object[] { args[1], args[2], 2 };
            }
            return null;
        }
        #endregion
        /// <summary>
        /// Looks up the till number registered for the session's machine hash and the configured
        /// shop, only among tills below 100; returns the last match, or 0 when none is found.
        /// </summary>
        private int BindCaisse(ProgressTraitment BindTraitment, RepSessionData SessionData, VNWSlot slot, DbConnection SqlConnection)
        {
            int no_caisse = 0;
            using (BindTraitment.Doing("Vérification enregistrement de la machine"))
            {
                SQLDirectReader Reader = new SQLDirectReader(SqlConnection,
                    string.Format("SELECT caisse FROM caisses_log c WHERE machash = '{0}' AND c.no_magasin = '{1}' and caisse < 100",
                        StringSQL.AddSlash(SessionData.macHash ?? ""), (slot.ParentDaemon as RepDaemon).Config.RemoteConfiguration.NoMagasin));
                Reader.OnData(delegate(SQLDirectReader reader, SQLReaderResult result)
                {
                    while (result.DataReader.Read())
                    {
                        no_caisse = result.DataReader.GetInt32(0);
                    }
                });
                Reader.Execute(BindTraitment);
            }
            return no_caisse;
        }
        #region LogLogin()
        /// <summary>
        /// Writes two info lines to the "Connexion" log and always returns 0, which becomes the
        /// session's LogSessionID. It reads UsedToken.OriginalToken, so it must run after the token
        /// has been assigned.
        /// </summary>
        private int LogLogin(RepDaemon Daemon, VNWSlot Slot, RepSessionData SessionData, ProgressTraitment OperationTraitment)
        {
            using (OperationTraitment.Doing("Enregistrement de la connexion dans le journal"))
            {
                using (OperationTraitment.UseLog("Connexion"))
                {
                    OperationTraitment.Logs.Info(LoadResources.LoadPack.StringFormat("Connexion de {0}", SessionData.TA.Username));
                    OperationTraitment.Logs.Info(LoadResources.LoadPack.StringFormat("DNS : {0}, Port : {1}, WorkingAs : {2}, OriginalToken : {3}, magasin : {4}",
                        Slot.RemoteDNSName, Slot.RemoteHostPort, SessionData.TA.WorkingAs,
                        SessionData.TA.UsedToken.OriginalToken.Kind.ToString(), Daemon.Environment.NUR, Daemon.Config.RemoteConfiguration.InfoMagasin));
                }
            }
            return 0;
        }
        #endregion
    }
}
