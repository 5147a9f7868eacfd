/*
 * Holds the state of one connection to the daemon, which may be a replication service (Service
 * part), a user session (TA part) or neither. It also keeps password challenge data, maintenance
 * mode, login observations and the session's parameters and rights. SessionName and LoadUsersEnv
 * both check the TA part first, so it decides how the session is named and which profile drives
 * its parameters and rights. Without a TA part, LoadUsersEnv loads the default cached parameters.
 */
using System;

using NetworkLayer;

using RepDaemon.WebService2;

using TemplateObjet;
using TemplateObjet.ParamsControl;

namespace RepDaemon
{
    /// <summary>
    /// Indique les infos sur la session de réplication
    /// </summary>
    public class RepSessionData
    {
        public RepSessionData()
        {
        }

        /// <summary>
        /// Falls back from the TA username to the service name, then to an empty string when
        /// neither part is set.
        /// </summary>
        public string SessionName
        {
            get
            {
                if (TA != null)
                    return TA.Username;
                if (Service != null)
                    return Service.ServiceName;
                return "";
            }
        }

        public WebServiceSession WebSession = null;

        /// <summary>
        /// Indique les variables utilisateur du service
        /// </summary>
        public IParamsValues UserParams = null;

        /// <summary>
        /// Starts as a Rights built with false until LoadUsersEnv replaces it.
        /// </summary>
        public IOLicence.Rights UserRights = new IOLicence.Rights(false);

        /// <summary>
        /// Without a TA part, loads the cached parameters with no profile and rights built with
        /// true. With one, loads parameters and rights for TA.NoProfil, and when a slot is passed
        /// it may notify the peer of the new rights.
        /// </summary>
        public void LoadUsersEnv(RepGestionBase.ContexteMetier ctx, NetworkLayer.Comm.VNWSlot slot = null)
        {
            if (TA == null)
            {
                UserParams = norroZo.Parametre.MetierParametre.GetCacheParameters(ctx);
                UserRights = new IOLicence.Rights(true);
            }
            else
            {
                string oldrights = "";
                if (UserRights != null)
                    oldrights = UserRights.SaveToString();

                string temp = TA.NoProfil;
                UserParams = norroZo.Parametre.MetierParametre.GetCacheParameters(ctx, temp);
                UserRights = norroZo.Right.MetierParametreRight.GetCacheRights(ctx, temp);

                if (slot != null)
                {
                    string newrights = UserRights.SaveToString();
                    // Comparing the serialized forms means the notice is planned only on a real
                    // change. A previous null UserRights counts as an empty string, so the first
                    // load sends a notice unless the new rights serialize to empty.
                    if (newrights != oldrights)
                        slot.PlanPacket(ctx.ProgressTraitment,NetworkLayer.Comm.VNWPacket.BuildNotice("RIGHTS_CHANGED", newrights));
                }
            }
        }

        public class RepPart
        {
            public RepPart(RepGestionBase.ReplicationDaemon Daemon)
            {
                // Each RepPart gets its own sender cache bound to the daemon passed in.
                SendSupplier = new Threads.RepUtils.RepJobsSenderCache(Daemon);
            }

            public string ServiceName = "";
            public int RemoteNUR = -1;
            public string NoInterne = "";

            /// <summary>
            /// Le cache des opérations autorisées en SND par le service (mode push)
            /// </summary>
            public Threads.RepUtils.RepJobsSenderCache SendSupplier;

            /// <summary>
            /// Incoming and outgoing operations are counted in separate NWStats instances.
            /// </summary>
            public NetworkLayer.Stats.NWStats OpInStats = new NetworkLayer.Stats.NWStats(5);                // Stats adaptées au socket de communication
            public NetworkLayer.Stats.NWStats OpOutStats = new NetworkLayer.Stats.NWStats(5);               // Stats adaptées au socket de communication

            public RepCommon.Constantes.RepActions Actions;
        }

        public class TAPart
        {
            public TAPart()
            {
            }

            public string Username = "";
            public string ProfilIcon = "";                              // icone descriptive du profil
            public string NoProfil = "";                                // au login

            public string Email = "";

            public IOLicence.Token UsedToken = null;                           // pour temporisation, appel contexte d'execution (informations dans message)

            public string StartPlugin = "";

            public IOLicence.TokenKind WorkingAs = IOLicence.TokenKind.Nothing;
            public RepClient.RepMessaging.RepProfilAttribute ProfilProperties = RepClient.RepMessaging.RepProfilAttribute.NoAccess;
        }

        public class PasswordPart
        {
            public PasswordPart()
            {
            }
            public int nbConsecutiveBadPasswords = 0;       //Permet de compter le nombre d'essais successifs de mots de passe érronés lors d'une connexion

            public string mdpChallenge = "";                // mot de passe challenge pour la connexion du service (liaison solidaire)
            public string mdpChallengeResponse = "";        // en attente du mot de passe

            public string No = "";
        }

        public string macHash = "";

        public RepPart Service = null;
        public TAPart TA = null;
        public PasswordPart Password = null;

        public RepCommon.Utilitaires.SessionType SessionMode = RepCommon.Utilitaires.SessionType.NOK;

        public bool bHaveHellowed = false;
        public bool bIsLoggued = false;

        public TypeMaintenance MaintenanceMode = TypeMaintenance.None;
        public LoginObservations LoginNotes;

        public int MaintenanceLevelAccess = 0;
        public string MaintenanceSessionId = null;

        public int LogSessionID = -1;

        public enum TypeMaintenance
        {
            None = 0,
            Urgency = 1,
            Complete = 2,
        }

        /// <summary>
        /// Values can be combined bitwise; BadLicence uses bit 0x2 and no member is defined for
        /// 0x1.
        /// </summary>
        [Flags]
        public enum LoginObservations
        {
            Nothing = 0x0,
            BadLicence = 0x2,
        }
    }


}
