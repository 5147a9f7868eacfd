/*
 * Exposes HTTP API endpoints for the current session's identity, authentication, moving to SSL,
 * cancelling a running process and listing user profiles. Most methods read the caller's session
 * from response.Request.Session and choose a branch by its runtime type (WebServiceSessionProfil,
 * WebServiceSessionIDialogAccess or WebServiceSession) and by the request's LinkType. Login and
 * Logout hand the real work to WebService, while GetUsersList builds a query on the profil table
 * and collects rows through a callback registered before the reader executes. UsersList is the
 * API-facing wrapper around GetUsersList.
 */
using EmbeddedHttpServer;
using EmbeddedHttpServer.Core;
using System.ComponentModel;
using System;
using WebServiceCore.API;
using TemplateObjet;
using TemplateObjet.API;
using RepGestionBase;
using IOLicence;
using System.Collections.Generic;
using RepGestionSQL;
using System.Dynamic;
using System.Text;

namespace RepDaemon.WebService2.CoreAPI
{
    /// <summary>
    /// Methods tagged PHCAPI receive framework objects such as HttpResponse, WebService or
    /// RepDaemon, and the parameters documented with PHCAPIParamDoc are the values supplied by the
    /// caller.
    /// </summary>
    [PHCAPIDoc("L'API ACL permet de gérer la sécurité des transactions et de la session")]
    public class ACL : IPHCAPI
    {
        /// <summary>
        /// Result of CurrentProfilInfo; the anonymous branch sets only Name and MaintenanceLevel,
        /// so the other fields stay null or false.
        /// </summary>
        public class CurrentProfil
        {
            /// <summary>
            /// Copied from the profile session; CurrentProfilInfo's anonymous branch leaves it
            /// null.
            /// </summary>
            [Description("Identifiant du profil, ou 0 pour session anonyme autorisée (IDialogue)")]
            public string NoProfil;
            [Description("Nom de l'utilisateur")]
            public string Name;
            [Description("Identifiant de diaporama pour l'avatar")]
            public string NoDiaporama;
            [Description("Adresse de contact de l'utilisateur")]
            public string Email;
            /// <summary>
            /// Zero whenever the session has no MaintenanceSessionId, whatever its
            /// MaintenanceLevelAccess.
            /// </summary>
            [Description("Niveau de maintenance (0 = usage régulier")]
            public int MaintenanceLevel;
            [Description("Ce profil est un administrateur")]
            public bool IsAdmin;
            [Description("Ce profil a l'autorisation d'effectuer des sauvegardes de la base de données")]
            public bool CanSaveBdd;
            [Description("Ce profil peut consulter les journaux d'audit")]
            public bool CanAudit;
        }

        /// <summary>
        /// Gives three outcomes: full details for a profile session, an "Anonyme" profile for
        /// iDialogue sessions or local and unknown links, and null otherwise.
        /// </summary>
        [PHCAPI, PHCAPIMethodDoc("Obtient des informations sur la connexion en cours", null, "Informations de connexion s'il s'agit d'une connexion de profil, vide si non identifié", 0, 1)]
        public static CurrentProfil CurrentProfilInfo(HttpResponse response, ContexteReplicateur ctx, WebServiceSession webSession)
        {
            // The "as" cast gives null for every other session type, including a plain
            // WebServiceSession, so only profile sessions reach the detailed branch.
            WebServiceSessionProfil session = response.Request.Session as WebServiceSessionProfil;
            if (session != null)
            {
                CurrentProfil outInfo = new CurrentProfil();
                outInfo.NoProfil = session.NoProfil;
                outInfo.Name = session.Nom;
                // Example: MaintenanceSessionId null and MaintenanceLevelAccess 3 gives 0, and a
                // non-null id with level 3 gives 3.
                outInfo.MaintenanceLevel = (session.MaintenanceSessionId == null) ? 0 : session.MaintenanceLevelAccess;
                outInfo.NoDiaporama = session.NoDiaporama;
                outInfo.Email = session.Email;

                // Rights come from the context rather than the session; the cast throws
                // InvalidCastException if ctx is not a ContexteMetier.
                Rights userRights = ((ContexteMetier)ctx).Rights;
                outInfo.CanSaveBdd = userRights.ContainsAll(CSTRights.PHCSauvegardeBDD);
                outInfo.CanAudit = userRights.ContainsAll(CSTRights.PHCSauvegardeBDD);
                outInfo.IsAdmin = userRights.ContainsAll(CSTRights.PHCAdministrateur);

                return outInfo;
            }
            else if (response.Request.Session is WebServiceSessionIDialogAccess || response.Request.LinkType == LinkType.OpenLocalHost || response.Request.LinkType == LinkType.Unknow)
            {
                // Invité ouverture de session de iDialogue
                return new CurrentProfil() { Name = "Anonyme", MaintenanceLevel = 0 };
            }
            else
            {
                // Reached by a caller with no profile session who is not on a local or unknown
                // link, giving the empty answer the doc describes for unidentified calls.
                return null;
            }
        }

        [PHCAPI, PHCAPIMethodDoc("Obtient des informations sur la connexion en cours", null, "Identifiant de session si identifié, vide si non identifié", 0, 1)]
        public static string WhoAmI(HttpResponse response, WebServiceSession webSession)
        {
            // Any WebServiceSession subtype passes, profile sessions included, and the text
            // returned depends on that type's ToString.
            WebServiceSession session = response.Request.Session as WebServiceSession;
            if (session != null)
            {
                return session.ToString();
            }

            return "";
        }

        /// <summary>
        /// Already-connected callers return at once, missing credentials trigger an HTTP
        /// authentication challenge, and otherwise WebService decides.
        /// </summary>
        [PHCAPI, PHCAPIMethodDoc("Provoque une connexion à l'API si l'appelant n'est pas déjà connecté. \r\n                Si l'utilisateur ou le mot de passe est vide ou non renseigné, l'API provoque une erreur 401 pour identification via le protocole HTTP.", null, "OK si la connexion a réussi. Erreur 401 si redirection ou mauvais mot de passe.", 0, 1)]
        public static string Login(HttpResponse response, WebService webService, [PHCAPIParamDoc("Nom d'utilisateur. Préfixez par {app} pour connecter une application, {service} pour un service. Dans ces deux derniers cas, utilisez le GUID pour vous identifier.", false)] string user = null, [PHCAPIParamDoc("Mot de passe. Pour {app} ou {service}, préfixez le mot de passe par {date-hash} pour transmettre un hash signé par date du mot de passe plutôt que le mot de passe directement.", false)] string password = null, [PHCAPIParamDoc("Rediriger vers cette page en cas de connexion réussie", false)] string redirect = null)
        {
            // Credentials and redirect are ignored here, so a connected caller is never
            // re-authenticated or redirected.
            if (response.Request.Session is WebServiceSession)
            {
                return "Vous êtes connecté !";
            }

            // Only null is tested; an empty user or password goes on to RequestAuthorizationAsync.
            if (user == null || password == null)
            {
                response.ConfigureResponseAuth("Une connexion est requise pour accéder à cette fonction.");
            }
            else
            {
                // .Result blocks the request until the check completes, and an exception thrown
                // inside it surfaces wrapped in an AggregateException.
                if (webService.RequestAuthorizationAsync(response, user, password).Result)
                {
                    if (redirect != null)
                    {
                        // The redirection is configured and the Location header is also set
                        // explicitly to the same target.
                        response.ConfigureResponseRedirection(redirect);
                        response.Location = redirect;
                    }
                    return "OK";
                }
                else
                {
                    // A rejected login gets status 401 and an empty body from the final return.
                    response.ConfigureResponse(System.Net.HttpStatusCode.Unauthorized);
                }
            }

            return "";
        }

        [PHCAPI, PHCAPIMethodDoc("Ferme la session courante sur le WebService. Cette fonction provoque un 401")]
        public void Logout(HttpResponse response, WebService webService)
        {
            // Only profile sessions can carry PreventDisconnect; every other kind of session goes
            // straight to webService.Logout.
            WebServiceSessionProfil profilSession = response.Request.Session as WebServiceSessionProfil;
            if (profilSession != null && profilSession.PreventDisconnect)
            {
                // The session stays open and the caller gets 403 with an explanatory status text.
                response.ResponseCode = System.Net.HttpStatusCode.Forbidden;
                response.ResponseStatusText = "Vous n'êtes pas autorisé à vous déconnecter";
                return;
            }

            webService.Logout(response.Request.Session);
        }

        /// <summary>
        /// Drops everything from the first '?' onward, so "page?a=1&amp;b=2" becomes "page"; a null
        /// url throws NullReferenceException.
        /// </summary>
        static string cleanURL(string url)
        {
            if (url.Contains("?"))
            {
                return url.Substring(0, url.IndexOf("?"));
            }
            return url;
        }

        [PHCAPI, PHCAPIMethodDoc("Provoque une redirection vers l'accès au service sécurisé si l'appelant est situé sur un accès non protégé.", null, "OK quand la connexion sécurisée est établie, sinon redirection, sauf si onlyGetAddress = vrai, dans ce cas, contient l'adresse de redirection", 0, 1)]
        public static string SSL(HttpResponse response, [PHCAPIParamDoc("Indiquez vrai pour générer une redirection seulement si elle est nécessaire. Ainsi un appel sur localhost ou sur le poste en local ne vas pas générer une connexion SSL si elle est nécessaire.", false)]bool onlyIfUnsecure = false, [PHCAPIParamDoc("Indiquez vrai pour obtenir simplement l'adresse à laquelle rediriger, et non le faire.", false)]bool onlyGetAddress = false)
        {
            // A request already on SSL skips to the end and gets "OK", or "" when onlyGetAddress
            // is set.
            if (!response.Request.IsSSL)
            {
                // A redirect is needed unless onlyIfUnsecure is set and the link is OpenLocalHost
                // or Unknow. Example: onlyIfUnsecure true from localhost returns "OK" without
                // redirecting.
                if (!onlyIfUnsecure || (response.Request.LinkType != LinkType.OpenLocalHost && response.Request.LinkType != LinkType.Unknow))
                {
                    if (onlyGetAddress)
                    {
                        // The SSL address is returned without its query string.
                        return cleanURL(response.GetSSLRedirectURL());
                    }
                    else
                    {
                        // The redirection is configured on the response, so the body is left
                        // empty.
                        response.ConfigureResponseRedirectToSSL(true);
                        return string.Empty;
                    }
                }
            }

            // With onlyGetAddress an empty string means no redirection is needed, and a non-empty
            // one is the address to use.
            if (onlyGetAddress)
                return "";
            else
                return "OK";
        }

        /// <summary>
        /// The access expression lets a service or a connected caller in, but only profile sessions
        /// can actually cancel a process.
        /// </summary>
        [PHCAPI("(REPSERVICE OR DROIT:Connected)", null, true), PHCAPIMethodDoc("Annule le traitement spécifié s'il existe et s'il appartient au profil qui appelle cette fonction")]
        public static void TraitmentCancel(RepDaemon daemon, WebServiceSession session, HttpResponse response, [PHCAPIParamDoc("Nom du traitement à annuler", false)]string traitmentName)
        {
            ulong tn;
            // A null traitmentName throws NullReferenceException at Trim; ulong.TryParse accepts
            // surrounding spaces, but a negative or non-numeric name fails.
            if (traitmentName.Trim() != "" && ulong.TryParse(traitmentName, out tn))
            {
                // A non-profile session, such as a service, falls through to the final exception.
                WebServiceSessionProfil profy = session as WebServiceSessionProfil;
                if (profy != null)
                {
                    // Looks up the running process by its numeric identifier.
                    ProgressTraitment traitment = ProgressTraitment.Search(tn);
                    if (traitment != null)
                    {
                        // The profile whose NoProfil is the literal "16384" may cancel any
                        // process; any other profile must own the process logs according to
                        // CheckLogOwner.
                        if (profy.NoProfil == "16384" || session.CheckLogOwner(traitment.Logs))
                        {
                            // The request is logged before UserCancel is called, so it is recorded
                            // even if cancelling throws.
                            response.Request.Logs.Info("Annulation du traitement {0} demandée !", traitmentName);

                            traitment.UserCancel();

                            return;
                        }
                    }
                }
            }

            // Every failure (bad name, non-profile session, unknown process, other owner) gives
            // this same message, so the caller cannot tell which one applied.
            throw new Exception("La tâche n'a pas été trouvée");
        }

        [Description("Description d'un utilisateur du système")]
        public class UserInfo
        {
            [Description("Identifiant unique de l'utilisateur")]
            public string ID;
            [Description("Nom de l'utilisateur")]
            public string Name;
            [Description("Type de programme associé à cet utilisateur")]
            public IOLicence.TokenKind TokenType;
            [Description("Diaporama associé à cet utilisateur")]
            public string NoDiaporama;
            [Description("Magasin de référence pour cet utilisateur")]
            public string NoMagasin;
            [Description("Adresse de contact de l'utilisateur")]
            public string Mail;
            [Description("Connexion autorisée depuis l'extérieur")]
            public bool AllowedFromOutside;

            /// <summary>
            /// Holds the stored password after GetUsersList normalises it to the "_"-prefixed form,
            /// and unlike the other fields it carries no Description.
            /// </summary>
            internal string _Password;

            /// <summary>
            /// Now is only a default from construction; GetUsersList overwrites both hours from the
            /// row.
            /// </summary>
            [Description("Heures de connexion (début)")]
            public DateTime FromHour = DateTime.Now;
            [Description("Heures de connexion (fin)")]
            public DateTime ToHour = DateTime.Now;

            /// <summary>
            /// Index 0 is January, because GetUsersList subtracts one from each month number it
            /// stores.
            /// </summary>
            [Description("Mois de connexion autorisés")]
            public bool[] AllowedMonths = new bool[12];
            /// <summary>
            /// Indexed by the 0 to 6 values found in WorkStrDays, taken as they are.
            /// </summary>
            [Description("Jour de la semaine de connexion autorisés")]
            public bool[] AllowedDaysOfTheWeek = new bool[7];
        }

        /// <summary>
        /// localStore and remoteStore are accepted but play no part in the query built below.
        /// </summary>
        public static List<UserInfo> GetUsersList(ProgressTraitment userListTraitment, ISqlConnectionsPool sqlPool, string userName = null, bool localStore = true, bool remoteStore = true)
        {
            List<UserInfo> users = new List<UserInfo>();

            StringBuilder query = new StringBuilder();
            // Only profiles with quarantaine = 0 and work = 1 are listed, and the callback reads
            // columns by position, so this column order must match the reads below.
            query.Append("SELECT no_profil, utilisateur, password, type_prog, no_sequencephoto, no_magasin, email, Outside_Allowed, WorkHourStart, WorkHourEnd, WorkStrDays, WorkStrMonths FROM profil WHERE quarantaine = 0 AND work = 1");
            if (userName != null)
            {
                // The name is escaped and lowercased, then matched with LIKE, so a pattern such as
                // 'u%' can return several users, as UsersList documents.
                query.AppendFormat(" AND utilisateur LIKE '{0}'", FormatString.SqlEscape(userName).ToLower());
            }
            query.Append(" ORDER BY utilisateur ASC");

            SQLDirectReader reader = new SQLDirectReader(sqlPool, query.ToString());
            // The callback reads every row of the result and appends one UserInfo per row to the
            // list that is returned.
            reader.OnData((SQLDirectReader _reader, SQLReaderResult result) =>
            {
                while (result.DataReader.Read())
                {
                    UserInfo user = new UserInfo();
                    user.ID = result.DataReader.GetString(0);
                    user.Name = result.DataReader.GetString(1);

                    user._Password = result.DataReader.GetString(2);
                    // A stored value not starting with '_' is turned into "_" plus the hex MD5 of
                    // its UTF-8 bytes, while one already prefixed is kept. An empty value is also
                    // hashed, because Length < 1 takes the same branch.
                    if (user._Password.Length < 1 || user._Password[0] != '_')
                    {
                        user._Password = "_" + IOLicence.Md5Hash.HexaHash(Encoding.UTF8.GetBytes(user._Password));
                    }
                    // The integer is cast to TokenKind without checking that it names a defined
                    // member.
                    user.TokenType = (TokenKind)result.DataReader.GetInt32(3);
                    user.NoDiaporama = result.DataReader.GetString(4);
                    user.NoMagasin = result.DataReader.GetString(5);
                    user.Mail = result.DataReader.GetString(6);
                    user.AllowedFromOutside = result.DataReader.GetBoolean(7);
                    user.FromHour = result.DataReader.GetDateTime(8);
                    user.ToHour = result.DataReader.GetDateTime(9);
                    
                    string strDays = result.DataReader.GetString(10);
                    if (strDays != null)
                    {
                        // Example: "1, 3,5" sets indexes 1, 3 and 5, while 7 or -1 is skipped; a
                        // non-numeric entry makes Convert.ToInt32 throw FormatException.
                        string[] days = strDays.Split(',');
                        foreach (string d in days)
                        {
                            string dayOfWeekStr = d.Trim();
                            if (dayOfWeekStr != "")
                            {
                                int dayOfWeek = Convert.ToInt32(dayOfWeekStr);
                                if (dayOfWeek >= 0 && dayOfWeek < 7)
                                    user.AllowedDaysOfTheWeek[dayOfWeek] = true;
                            }
                        }
                    }
                    // Months are stored 1-based: "1,12" sets indexes 0 and 11, while 0 or 13 is
                    // ignored after subtracting one.
                    strDays = result.DataReader.GetString(11);
                    if (strDays != null)
                    {
                        string[] days = strDays.Split(',');
                        foreach (string d in days)
                        {
                            string dayOfYear = d.Trim();
                            if (dayOfYear != "")
                            {
                                int dayOfYearInt = Convert.ToInt32(dayOfYear) - 1;
                                if (dayOfYearInt >= 0 && dayOfYearInt < 12)
                                    user.AllowedMonths[dayOfYearInt] = true;
                            }
                        }
                    }

                    users.Add(user);
                }
            });

            // The rows are gathered by the OnData callback when the query runs here under the
            // given process.
            reader.Execute(userListTraitment);

            return users;
        }

        [PHCAPI, PHCAPIMethodDoc("Obtient la liste les utilisateurs autorisés sur le système", null, "Liste des utilisateurs", 0, 1)]
        public List<UserInfo> UsersList(RepDaemon daemon, ProgressTraitment tt, [PHCAPIParamDoc("Si précisé, renvoi les informations de l'utilisateur spécifié, utilisez le terme '%' pour préciser des noms d'utilisateurs à trou. (exemple : 'u%' pour renvoyer tous les utilisateurs dont le nom commence par la lettre 'u'.", false)]string userName = null,[PHCAPIParamDoc("Inclure dans les résultats les utilisateurs du magasin que gère ce service", false)]bool localStore = true,[PHCAPIParamDoc("Inclure dans les résultats les utilisateurs des magasins que ce service ne gère pas", false)]bool remoteStore = true)
        {
            // Uses the daemon's SQL pool and passes the caller's filters and the current process
            // to GetUsersList unchanged.
            return GetUsersList(tt, daemon.SqlPool, userName, localStore, remoteStore);
        }
    }
}
