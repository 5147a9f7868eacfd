using IOLicence;
using NetworkLayer.Comm;
using RepGestionSQL;
using TemplateObjet.ParamsControl;

namespace RepGestionBase
{
    /// <summary>
    /// Environnement dans lequel s'exécutent les opérations et les contextes : the service, its
    /// NUR (the low bits of the numbers it gives), its place in the replication network, and the
    /// user on whose behalf the work is done (profile, store, parameters, rights).
    /// </summary>
    public class RepEnvironment
    {
        private bool? _IsTLR;

        /// <summary>
        /// Environnement du service lui-même : its place in the network is that of the service's
        /// own environment (Daemon.Env), its parameters the general ones. Daemon may be null, for
        /// an environment outside a running service.
        /// </summary>
        public RepEnvironment(ReplicationDaemon Daemon)
        {
            this.Daemon = Daemon;
            RepEnvironment service = Daemon?.Env;
            if (service != null)
            {
                NUR = service.NUR;
                NoReplicateur = service.NoReplicateur;
                NoReplicateurTLR = service.NoReplicateurTLR;
                Domain = service.Domain;
                SecuredPort = service.SecuredPort;
                TLRUrl = service.TLRUrl;
            }
            if (Daemon != null)
                UserParams = Daemon.CurrentGlobalParams;
        }

        /// <summary>
        /// Environnement d'un travail demandé par une liaison : that of the service, with the
        /// parameters, rights and profile of the user logged on the link, if any.
        /// </summary>
        public RepEnvironment(ReplicationDaemon Daemon, VNWSlot Slot)
            : this(Daemon)
        {
            dynamic session = Slot?.ContextData;
            if (session == null)
                return;
            if (session.UserParams != null)
                UserParams = session.UserParams;
            if (session.UserRights != null)
                Rights = session.UserRights;
            if (session.TA != null)
                NoProfil = session.TA.NoProfil;
        }

        public ReplicationDaemon Daemon { get; private set; }

        /// <summary>
        /// NUR du service : its numbers end with it
        /// </summary>
        public long NUR { get; set; }

        /// <summary>
        /// Numéro du réplicateur de ce service dans rep_replicateur
        /// </summary>
        public string NoReplicateur { get; set; } = "";

        /// <summary>
        /// Numéro du réplicateur principal (the top of the network)
        /// </summary>
        public string NoReplicateurTLR { get; set; } = "";

        /// <summary>
        /// Nom de domaine du service
        /// </summary>
        public string Domain { get; set; } = "";

        /// <summary>
        /// Port sécurisé du service
        /// </summary>
        public int SecuredPort { get; set; }

        /// <summary>
        /// Adresse du réplicateur principal
        /// </summary>
        public string TLRUrl { get; set; } = "";

        /// <summary>
        /// Profil de l'utilisateur ; null for the service itself
        /// </summary>
        public string NoProfil { get; set; }

        /// <summary>
        /// Magasin de l'utilisateur
        /// </summary>
        public string NoMagasin { get; set; }

        public IParamsValues UserParams { get; set; }

        /// <summary>
        /// Droits de l'utilisateur ; by default all of them (the service itself)
        /// </summary>
        public Rights Rights { get; set; } = new Rights(true);

        /// <summary>
        /// True on the top replicator of the network; by default what the service says
        /// </summary>
        public bool IsTLR
        {
            get { return _IsTLR ?? (Daemon != null && Daemon.IsTLR); }
            set { _IsTLR = value; }
        }

        private SqlConnectionsPool _Pool;

        /// <summary>
        /// Pool des connexions : the one given (a front end's link to its base), else the
        /// service's.
        /// </summary>
        public SqlConnectionsPool Pool
        {
            get { return _Pool ?? Daemon?.SqlPool; }
            set { _Pool = value; }
        }

        public IOLicence.IOLicence Licence
        {
            get { return Daemon?.Licence; }
        }
    }
}
