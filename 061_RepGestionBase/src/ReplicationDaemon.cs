using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using logger;
using logger.Chiffrement;
using LoadResources;
using NetworkLayer.Comm;
using NetworkLayer.Stats;
using RepClient;
using RepClient.Api;
using RepCommon;
using RepGestionSQL;
using TemplateObjet;
using TemplateObjet.ParamsControl;

namespace RepGestionBase
{
    /// <summary>
    /// Service de réplication : le service du protocole binaire (VNWDaemon) avec ce que la
    /// réplication y ajoute, à savoir sa configuration, sa licence et son environnement, son pool
    /// de connexions SQL et ses valeurs internes, ses traitements et contextes, ses tâches de fond,
    /// ses notifications aux clients connectés et les déclencheurs de la base.
    /// <para>Le service qui en dérive (RepDaemon) en précise le comportement par ses surcharges :
    /// OnStart, OnStarted, OnStop, ParamsSet, IsTLR, SendUMessage, EnqueueWork, PlanUpdate…</para>
    /// </summary>
    public partial class ReplicationDaemon : VNWDaemon
    {
        /// <summary>
        /// Configuration locale du service.
        /// </summary>
        protected RepConfig _config = new RepConfig();

        /// <summary>
        /// Gardien de la licence installée (NUR, licence, machine) ; le gardien vide tant
        /// qu'aucune licence n'est installée.
        /// </summary>
        protected IOLicence.IOLicenceKeeper _environment = new IOLicence.IOLicenceKeeper();

        /// <summary>
        /// Vrai une fois la licence chargée et le service installé.
        /// </summary>
        protected bool _Installed;

        /// <summary>
        /// Mode de débogage forcé.
        /// </summary>
        protected bool _ForceDebug;

        readonly ParamsSet _DefaultParamsSet = new ParamsSet(null);

        readonly VNWLinkDuplexStats[] _NetPathStats;

        public ReplicationDaemon(ULog logs) : base(logs)
        {
            CoreTraitment = new ProgressTraitment(LString.From("Service de réplication"), null, Logs).NoUserCancel();
            _Env = new RepEnvironment(this);
            _NetPathStats = new VNWLinkDuplexStats[]
            {
                new VNWLinkDuplexStats(MainStats, LoadPack.Translate("Liaisons locales")),
                new VNWLinkDuplexStats(MainStats, LoadPack.Translate("Liaisons réseau local")),
                new VNWLinkDuplexStats(MainStats, LoadPack.Translate("Liaisons internet")),
            };
            _Triggers = new DbTriggersListener(this);
        }

        #region Configuration, licence et environnement

        /// <summary>
        /// Configuration locale du service.
        /// </summary>
        public RepConfig Config
        {
            get { return _config; }
        }

        /// <summary>
        /// Licence du service ; elle n'accorde rien tant qu'aucune n'est chargée.
        /// </summary>
        public IOLicence.IOLicence Licence { get; } = new IOLicence.IOLicence();

        /// <summary>
        /// Gardien de la licence installée : NUR du service, licence, machine.
        /// </summary>
        public IOLicence.IOLicenceKeeper Environment
        {
            get { return _environment; }
        }

        readonly RepEnvironment _Env;

        /// <summary>
        /// Environnement de réplication du service : son numéro de réplicateur et celui du
        /// réplicateur maître, son NUR (celui du gardien de licence), son domaine, son port
        /// sécurisé, l'adresse du maître.
        /// </summary>
        public RepEnvironment Env
        {
            get
            {
                if (_Env != null)
                    _Env.NUR = _environment.NUR;
                return _Env;
            }
        }

        /// <summary>
        /// Le service est installé : sa licence est chargée.
        /// </summary>
        public bool Installed
        {
            get { return _Installed; }
        }

        /// <summary>
        /// La licence permet d'utiliser cette version du logiciel.
        /// </summary>
        public bool LicenceAuthorized { get; set; }

        /// <summary>
        /// La licence a expiré.
        /// </summary>
        public bool LicenceDisallowed { get; set; }

        /// <summary>
        /// Paramètres que le service connaît.
        /// </summary>
        public virtual ParamsSet ParamsSet
        {
            get { return _DefaultParamsSet; }
        }

        /// <summary>
        /// Paramètres généraux en cours (ceux du service, hors profil) ; neutres tant que le service
        /// ne les a pas chargés.
        /// </summary>
        public IParamsValues CurrentGlobalParams { get; protected set; } = new Parametre.DefaultParamsValues();

        /// <summary>
        /// Le service est le maître (TLR) de la chaîne de réplication.
        /// </summary>
        public virtual bool IsTLR
        {
            get { return _config.IsMasterRep; }
        }

        /// <summary>
        /// Le service est relié à son parent de réplication.
        /// </summary>
        public virtual bool Connected
        {
            get { return false; }
        }

        public virtual bool TestingMode
        {
            get { return false; }
        }

        /// <summary>
        /// Des services de réplication fils dépendent de celui-ci.
        /// </summary>
        public virtual bool HaveChild
        {
            get { return false; }
        }

        /// <summary>
        /// Clients des API des autres services ; aucun par défaut.
        /// </summary>
        public virtual ApiClientsManager GetApiManager()
        {
            return null;
        }

        /// <summary>
        /// Les adresses des services se résolvent par leur nom.
        /// </summary>
        public bool UseNameResolution { get; set; }

        /// <summary>
        /// Journal de débogage intensif.
        /// </summary>
        public bool UltraDebugLog { get; set; }

        public bool ForceDebug
        {
            get { return _ForceDebug; }
        }

        /// <summary>
        /// Un environnement de réplication pour un traitement du service : celui du service (Env),
        /// avec son magasin et ses paramètres généraux.
        /// </summary>
        public virtual RepEnvironment CreateEnvironment()
        {
            return new RepEnvironment(this) { NoMagasin = _config.RemoteConfiguration?.NoMagasin };
        }

        /// <summary>
        /// Un environnement de réplication pour un traitement demandé par une liaison : celui du
        /// service, au nom de l'utilisateur connecté sur la liaison.
        /// </summary>
        public virtual RepEnvironment CreateEnvironment(VNWSlot slot)
        {
            return new RepEnvironment(this, slot) { NoMagasin = _config.RemoteConfiguration?.NoMagasin };
        }

        /// <summary>
        /// Certificat du service : lu dans un fichier PKCS#12 (.p12, .pfx) avec son mot de passe,
        /// ou dans un fichier PEM avec sa clé privée ; aucun quand le nom est vide.
        /// </summary>
        public void SetCertificate(string fileName, string password)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                ServiceCertificate = null;
                return;
            }
            string extension = Path.GetExtension(fileName).ToLowerInvariant();
            if (extension == ".p12" || extension == ".pfx")
            {
                ServiceCertificate = new X509Certificate2(fileName, password, X509KeyStorageFlags.Exportable);
                return;
            }
            using (var reader = new StreamReader(fileName))
                ServiceCertificate = PEMUtils.LoadPEMCertificate(reader);
        }

        /// <summary>
        /// Statistiques des liaisons selon leur chemin réseau, comptées aussi dans celles du service.
        /// </summary>
        public VNWLinkDuplexStats GetStatAppropriateCollector(VNWTypeNetPath netPath)
        {
            switch (netPath)
            {
                case VNWTypeNetPath.CST_VTNETP_ENDPOINT:
                    return _NetPathStats[0];
                case VNWTypeNetPath.LAN:
                    return _NetPathStats[1];
                default:
                    return _NetPathStats[2];
            }
        }

        #endregion

        #region Cycle de vie

        /// <summary>
        /// Rouvre le pool SQL et rend ses traitements au service (un arrêt précédent les a fermés
        /// et annulés).
        /// </summary>
        protected override bool OnStart()
        {
            CoreTraitment.ResetCancel();
            SqlPool.IsOpen = true;
            return base.OnStart();
        }

        /// <summary>
        /// Met en route l'écoute des déclencheurs de la base, s'il y en a d'enregistrés : ils sont
        /// posés, et écoutés, après chaque première connexion acceptée du pool (une fois la base
        /// mise à jour).
        /// </summary>
        protected override void OnStarted()
        {
            base.OnStarted();
            SqlPool.OriginalSqlConnection -= SqlPool_OriginalSqlConnection;
            SqlPool.OriginalSqlConnection += SqlPool_OriginalSqlConnection;
            if (SqlPool.Connected)
                _Triggers.PoolAccepted();
            _Triggers.Start();
        }

        /// <summary>
        /// Arrête l'écoute des déclencheurs, annule les traitements du service et attend (un temps)
        /// ses tâches de fond, ferme les connexions SQL puis les liaisons.
        /// </summary>
        protected override bool OnStop()
        {
            using (var tt = new ProgressTraitment(LString.From("Arrêt du service de réplication"), null, Logs))
            {
                _Triggers.Stop();
                CoreTraitment.SystemCancel();
                WaitBackgroundTasks(tt, BackgroundTasksStopWait);
                SqlPool.IsOpen = false;
                SqlPool.CloseConnections(tt);
            }
            return base.OnStop();
        }

        void SqlPool_OriginalSqlConnection(SqlConnectionsPool pool, SqlConnectionsPool.OriginalSqlConnectionEventArgs args)
        {
            if (!args.CancelConnection && !args.EmergencyDone)
                _Triggers.PoolAccepted();
        }

        #endregion

        #region Services rendus par le service dérivé

        /// <summary>
        /// Planifie (ou annule) une mise à jour du logiciel.
        /// </summary>
        public virtual void PlanUpdate(ParamMajPolaris UpdateJob, ProgressTraitment Traitment)
        {
            throw new LException("Le service «{0}» ne sait pas planifier de mise à jour", this);
        }

        /// <summary>
        /// Appelé quand des opérations différées ont été enregistrées, pour que le service les
        /// exécute ; le service de base n'en exécute pas.
        /// </summary>
        public virtual void OnNewDelayedOperations()
        {
        }

        /// <summary>
        /// Envoie un message interne (messagerie du logiciel) aux destinataires.
        /// </summary>
        public virtual void SendUMessage(ContexteMetier ctx, string subject, string msgBody, string[] destinataires, string targetDirectory = null, Utilitaire.IMessage.UMessageAttachment[] Attachements = null, string expediteur = null)
        {
            throw new LException("Le service «{0}» ne sait pas envoyer de message", this);
        }

        /// <summary>
        /// Enfile un travail à exécuter à la date donnée.
        /// </summary>
        public virtual void EnqueueWork(ContexteReplicateur ctx, RepQueuedWork Work, DateTime executionDate)
        {
            throw new LException("Le service «{0}» ne sait pas différer de travail", this);
        }

        #endregion
    }
}
