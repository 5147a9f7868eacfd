/*
 * Queued work item that installs a Polaris update package at its scheduled time. Run borrows a
 * pooled SQL connection, builds a replication context and reads the package version. If the run is
 * more than an hour late it mails the profiles holding the update right; if the package is newer
 * than the running product it installs it while holding the shared download mutex; otherwise it
 * only logs. The connection goes back to the pool in every case.
 */
using System;
using System.Linq;
using LoadResources;
using RepCommon;

namespace RepDaemon
{
    /// <summary>
    /// tache dans la queue des mises à jour non remontées
    /// </summary>
    public class UpdatePolaris : RepQueuedWork
    {
        /// <summary>
        /// APn du fichier pml de mise à jour
        /// </summary>
        public string FileToInstall;

        /// <summary>
        /// Nom de la queue dédiée aux mises à jour
        /// </summary>
        public const string UpdateWorkTitle = "POLARIS_UPDATE_WORK";

        public UpdatePolaris()
        {

        }

        public UpdatePolaris(string FileToInstall)
        {
            this.FileToInstall = FileToInstall;
        }

        /// <summary>
        /// Every instance reports the same title, so all update tasks share one queue.
        /// </summary>
        public override string GetWorkTitle()
        {
            return UpdateWorkTitle;
        }

        public override void Run(TemplateObjet.ProgressTraitment traitment, NetworkLayer.Comm.VNWDaemon daemon,
            DateTime ExecutionDate)
        {
            // The daemon must be a RepDaemon; any other type makes this cast throw.
            RepDaemon m_Daemon = (RepDaemon)daemon;
            var conn = m_Daemon.SqlPool.GetConnection(traitment);
            try
            {
                RepGestionBase.ContexteReplicateur ctx = new RepGestionBase.ContexteReplicateur(traitment,
                    m_Daemon.CreateEnvironment(), conn);

                Version Ver = global::RepDaemon.Utilitaires.GestionMiseAJour.GetVersion(FileToInstall);
                // DateTime.MinValue means no schedule and never expires; otherwise a run planned
                // for 10:00 UTC and started at 11:30 UTC is more than an hour late and is reported
                // instead of installed.
                if (ExecutionDate.AddHours(1) < DateTime.UtcNow && ExecutionDate != DateTime.MinValue)
                {
                    // délai expiré
                    var l = global::RepDaemon.Utilitaires.MiseAJour.ConversionTable.GetProfilesWhoHaveRight(traitment, conn,
                        IOLicence.CSTRights.ProfilMise);
                    norroZo.IMail.MetierMsg _msg = new norroZo.IMail.MetierMsg(LoadPack.Translate("Le système de mise à jour"),
                        LoadPack.Translate("Mise à jour échouée"));
                    _msg.AppendLine(string.Format("L'installation de la mise à jour {0} a échouée, l'heure planifiée à été dépassée !",
                        Ver.ToString()));
                    _msg.AddDestinataireNos(l.ToArray());
                    _msg.Sauvegarde(ctx);
                }
                else if (Ver > LoadPack.ProductVersion)
                {
                    using (traitment.LogDoing("Installation de la mise à jour {0}", FileToInstall))
                    {
                        try
                        {
                            // The mutex keeps the copy and install from running alongside any
                            // other holder of _UpdateDownloadMutex; it is released in the finally
                            // block.
                            traitment.CancelableWaitOne(RepDaemon._UpdateDownloadMutex);
                            global::RepDaemon.Utilitaires.GestionMiseAJour.ForceCopy(m_Daemon, traitment, FileToInstall);
                            m_Daemon.InstallUpdates(ctx, 10000, true);
                        }
                        finally
                        {
                            RepDaemon._UpdateDownloadMutex.ReleaseMutex();
                        }
                    }
                }
                else
                {
                    // Reached when the package version is not greater than
                    // LoadPack.ProductVersion.
                    traitment.Logs.Info("L'installation de la mise à jour {0} a étée planfiée, mais Polaris est déjà à jour !", FileToInstall);
                }
            }
            finally
            {
                // The borrowed connection is released here whatever happened above.
                m_Daemon.SqlPool.Delock(conn);
            }
        }
    }
}
