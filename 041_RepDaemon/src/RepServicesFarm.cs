/*
 * Cette classe gère une ferme de réplication
Un ferme de réplication peut contenir autant de service de réplication que vous voulez.

Utilisation :
==============
Vous devez construire la ferme de réplication en fournissant le chemin d'accès du fichier de configuration.
Vous appelez la methode Prepare, qui lira le fichier de config, puis instanciera les services de réplication.
Vous appelez ensuite la méthod Run qui démmarre les services.
Vous pouvez appelez ensuite la méthode Stop qui arrête proprement la ferme de réplication.
 */
 
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using System.ServiceProcess;

using logger;
using LoadResources;
using RepClient;
using NetworkLayer.Comm;
using TemplateObjet;
using RepClient.Utilitaires;

namespace RepDaemon
{


    /// <summary>
    /// Gère un ferme de services de réplication
    /// </summary>
    public class RepServicesFarm : IEnumerable {
        /// <summary>
        /// Nom et chemin complet du fichier de configuration
        /// </summary>
        public string ConfigFilename { get { return _ConfigFileName; } }
        private string _ConfigFileName = "";

        /// <summary>
        /// Collection des services de réplication
        /// </summary>
        private RepDaemon[] Services;

        /// <summary>
        /// Collection des configurations des services de réplication
        /// </summary>
        private RepConfigsCollection _ConfigsCollection;

        /// <summary>
        /// Annonceur de la présence des serveurs sur le réseau local
        /// </summary>
        private NewAnnouncer Announcer;

        /// <summary>
        /// Gestion des logs
        /// </summary>
        private readonly VLogger Logs;

        /// <summary>
        /// Nombre de service de réplication
        /// </summary>
        public int Count { get { return Services == null ? 0 : Services.Length; } }




        public RepServicesFarm(string Path, VLogger LogHandler) {
            _ConfigFileName = Path;
            Logs = LogHandler;
            Thread.CurrentThread.Name = "CORE";
        }

        public IEnumerator GetEnumerator()
        {
            RepDaemon[] tmpArray = Services;
            // Services may still be null before Prepare or after Stop, so an empty array is
            // enumerated instead; the local copy keeps a concurrent Stop from nulling the field
            // between the check and the call.
            if (tmpArray == null) {
                tmpArray = new RepDaemon[0];
            }
            return tmpArray.GetEnumerator();
        }


        /// <summary>
        /// Crée un nouveau service de réplication
        /// </summary>
        private RepDaemon CreateNewReplicateur(RepConfig Config) {
            // Each replication service gets its own VLogger, so its entries stay apart from the
            // farm's log passed to the constructor.
            RepDaemon Replicateur = new RepDaemon(this, new VLogger(), Config); //--> Notez le nouveau VLogger ici : chaque serveur à son propre journal
            Replicateur.DaemonStarted += Replicateur_DaemonStarted;
            Replicateur.DaemonStopped += RepService_DaemonStopped;
            Replicateur.RepConfigSaveRequest += Replicateur_RepConfigSaveRequest;
            // A broadcast failure is logged on the service that asked for it, so one bad
            // announcement never propagates back into that service.
            Replicateur.NeedToAnnounce += (obj, args) => {
                try {
                    this.Announcer.BroadcastNow();
                } catch (Exception E) {
                    RepDaemon Self = (RepDaemon)obj;
                    Self.AddLogError(E);
                }
            };
            return Replicateur;
        }

        /// <summary>
        /// A chaque fois qu'un des services demande à sauvegarder
        /// les nouvelles options en mémoire permanente...
        /// </summary>
        private void Replicateur_RepConfigSaveRequest(RepDaemon Daemon, RepConfig Config) {
            // The whole collection is written back, not only the Config passed in, so every
            // service's current options land in the file at once.
            this._ConfigsCollection.SaveToHumanXmlFile(this._ConfigFileName, Encoding.UTF8);
        }

        /// <summary>
        /// Ajoute le service démarré à l'annonceur de sérvices
        /// </summary>
        private void Replicateur_DaemonStarted(VNWDaemon Daemon)
        {
            // Cast is valid because only RepDaemon instances are subscribed to this handler in
            // CreateNewReplicateur.
            RepDaemon Self = (RepDaemon)Daemon;
            this.Announcer.AddService(Self.Licence, Self.Config);
            Self.Announce();
            // A remote change can alter any service's identity, so the announcer is cleared and
            // refilled from every service rather than patched for one.
            Self.Config.RemoteConfigChange += delegate(RepConfig src, RepRemoteConfig oldConf, System.Data.IDbConnection sqlConnection) {
                this.Announcer.Clean();
                // If Stop has already set Services to null, this loop throws inside the change
                // callback.
                foreach (RepDaemon s in this.Services) {
                    Announcer.AddService(s.Licence, s.Config);
                }
            };

        }

        /// <summary>
        /// Gestion des évènements onStop des services de réplication
        /// </summary>
        private void RepService_DaemonStopped(VNWDaemon Daemon)
        {
            // Stop runs on its own thread because it takes the farm lock and sleeps several
            // seconds; the stopping service raised this event and must not block on it. Any single
            // service stopping brings down the whole farm.
            Thread thdStopAll = new Thread(Stop);
            thdStopAll.Name = LoadPack.Translate("STOP");
            thdStopAll.Start();
        }

        /// <summary>
        /// Prépare la ferme de services de réplication
        /// </summary>
        public void Prepare()
        {
            /*
             * Chargeons le fichier de configuration
             */
            RepConfig[] Configs;
            lock (this) {
                try {
                    // A missing file is first created as an empty collection, so the load below
                    // succeeds and ends with "no service defined" instead of a file error.
                    if (!File.Exists(_ConfigFileName)) {
                        new RepConfigsCollection().SaveToXmlFile(_ConfigFileName);
                    }
                    _ConfigsCollection = SerializableXml<RepConfigsCollection>.LoadFromXmlFileWithError(_ConfigFileName);
                    Configs = _ConfigsCollection.RepServices;
                } catch (Exception Ex) {
                    Logs.AddCritical(new Exception(LoadPack.Translate("Erreur au chargement de la configuration !") + Ex.Message));
                    // On a load failure Services stays null, so Run starts no service;
                    // Count and the enumerator still report zero.
                    return;
                }

                /*
                 * Lance l'annonceur réseau
                 */
                this.Announcer = new NewAnnouncer(Logs);
                try {
                    // The announcer is optional: a start failure is only logged and the services
                    // are still created.
                    this.Announcer.Start();
                } catch (Exception ex) {
                    Logs.AddError(ex);
                }
            
                /*
                 * Crée tous les services de réplication actifs
                 */
                var services = new List<RepDaemon>();
                foreach (var conf in Configs)
                {
                    // Null entries and inactive configurations are skipped; a service whose
                    // creation throws is logged with its host name and left out, so the others
                    // still get built.
                    if (conf != null && conf.Active)
                    {
                        try
                        {
                            services.Add(CreateNewReplicateur(conf));
                        }
                        catch (Exception ex)
                        {
                            Logs.AddCritical(new UEG_Exception(ex, 0x0200005C, conf.HostName));
                        }
                    }
                }
                this.Services = services.ToArray();

                /*
                 * Est-ce que le tableau est vide ?
                 */
                if (this.Services.Length == 0) {
                    Logs.AddCritical(new Exception(LoadPack.Translate("Aucun service défini !")));
                }
            }
        }

        /// <summary>
        /// Roule la ferme de réplication
        /// </summary>
        public void Run() {
            lock (this) {

                // Only on Windows, Run waits up to 20 seconds for the WMI service; if it is not
                // running by then, or cannot be queried, the whole farm refuses to start.
                if (Environment.OSVersion.VersionString.Contains("Windows"))
                {
                    try
                    {
                        var svcWMI = new ServiceController("winmgmt");
                        if (svcWMI.Status != ServiceControllerStatus.Running)
                        {
                            svcWMI.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 20));
                        }
                    }
                    catch
                    {
                        Logs.AddCritical(new InvalidOperationException(LoadPack.Translate("Démarrage impossible ! Veuillez vous assurez que le service \"Infrastructure de gestion Windows\" soit bien démarré !")));
                        return;
                    }
                }

                /*
                 * Vérification des pré-requis
                 */
                try
                {
                    // A UEG_Exception means the prerequisites are missing and aborts the start;
                    // any other exception is treated as a failed check and startup continues with
                    // a warning.
                    RepStream.CheckPreRequisite(1);
                }
                catch (UEG_Exception Ex)
                {
                    //--> Pas du tout de pré-requis : là, on arrête immédiatement tout
                    Logs.AddEntry(LogType.EMERGENCY, Ex);
                    return;
                }
                catch (Exception Ex)
                {
                    //--> Erreur inconnue qu'on n'a pas pu repérer : 
                    Logs.AddWarning(new Exception(LoadPack.Translate("Erreur à la vérification des pré-requis, on assume que tout est bon !"), Ex));
                }

                /*
                 * Démarre les sérvices de chaque serveur...
                 */
                foreach(RepDaemon srv in Services ?? new RepDaemon[0]) {
                    try {
                        Logs.AddEntry(LogType.INFO, string.Format("Démarrage du service «{0}»...", srv.Config.HostName));
                        // Each service starts independently: a failure is logged to that service's
                        // own log and the loop goes on to the next one.
                        srv.Start();
                    }
                    catch(Exception Ex) {
                        //--> Une erreur est survenue à cette étape ?
                        //--> Le message porte le nom du serveur concerné
                        srv.AddLogCritical(new UEG_Exception(Ex, 0x0200005C, srv.Config.HostName));
                    }
                }
            }
        }

        /// <summary>
        /// Arrête toute la ferme de réplication
        /// </summary>
        public void Stop() {
            lock (this) {
                // Delay is in seconds: every service is asked to close within 8 seconds, then the
                // farm sleeps 8 × 1000 ms before dropping them.
                int Delay = 8;
                if (Announcer != null) {
                    Announcer.Stop();
                }
                if (Services != null) {
                    ProgressTraitment thdStopping = new ProgressTraitment();
                    foreach (RepDaemon srv in Services)
                    {
                        if (srv != null)
                        {
                            // One shared ProgressTraitment is passed to every service so their
                            // closing is tracked together.
                            srv.PlanifyClose(thdStopping, Delay);
                        }
                    }
                }

                // The sleep holds the lock, so Prepare, Run or a second Stop wait until the
                // services have had their full delay to close.
                Thread.Sleep(Delay * 1000);
                Services = null;

                Logs.AddEntry(LogType.INFO, LoadPack.Translate("Arrêt de la ferme de réplication terminé !"));
            }
        }
    }
}
