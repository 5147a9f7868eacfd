/*
 * Web API endpoints that start a database backup in a background task and run database maintenance
 * within the request. Only one backup runs at a time. _CurrentBddBackup holds the response of the
 * running backup under _BddBackupSync, and the task clears it when it ends, whether it succeeded
 * or failed. GetCurrentBackup returns that response, or null when no backup is running.
 * Maintenance uses a separate flag so it cannot be entered twice at once.
 */
using EmbeddedHttpServer.Exceptions;
using RepDaemon.Utilitaires;
using RepDaemon.Utilitaires.MiseAJour;
using RepGestionBase;
using RepGestionSQL;
using System;
using System.IO;
using TemplateObjet;
using WebServiceCore.API;

namespace RepDaemon.WebService2.CoreAPI
{
    public class BddBackup : IPHCAPI
    {
        private object _BddBackupSync = new object();
        private object _BddMaintenanceSync = new object();
        private bool _MaintenanceInProgress;
        private BackupResponse _CurrentBddBackup;

        [PHCAPI("ID")]
        [PHCAPIMethodDoc("Obtient le nom et l'id de processus de la sauvegarde en cours s'il y en a une", null, "Information sur la sauvegarde en cours")]
        public BackupResponse GetCurrentBackup()
        {
            return _CurrentBddBackup;
        }

        [PHCAPI("Droit:Admin_SaveBDD")]
        [PHCAPIMethodDoc("Déclenche la sauvegarde de la base de données et renvoi les informations sur cette future sauvegarde", null, "Information sur la future sauvegarde, si elle aboutie")]
        public BackupResponse Backup(RepDaemon daemon, WebServiceSession session, ContexteReplicateur ctx, [PHCAPIParamDoc("Vrai pour ne pas inclure les journaux dans la sauvegarde. Nécessite un accès maintenance.")] bool skipLogs = false, [PHCAPIParamDoc("Vrai pour ne pas inclure la définition des photos et des pièces jointes dans la sauvegarde. Nécessite un accès maintenance.")] bool skipPhotos = false)
        {
            lock (_BddBackupSync)
            {
                // The check and the assignment below happen under the same lock the task uses to
                // clear the slot, so only one backup is started at a time.
                if (_CurrentBddBackup != null)
                {
                    throw new Exception("une sauvegarde est déjà en cours, veuillez attendre qu'elle se termine");
                }

                var response = new BackupResponse();

                var sb = SauvegardeBdd.PourSauvegarde(daemon, ctx.ProgressTraitment, ctx.SqlConnection, "va-etre-recalcule");
                sb.UseModernSave = true;

                if (skipLogs || skipPhotos)
                {
                    // Skipping logs or photos needs a profile session with maintenance level 2 or
                    // more; otherwise the request fails with 403 before anything starts.
                    var psession = session as WebServiceSessionProfil;
                    if (psession == null || psession.MaintenanceLevelAccess < 2)
                    {
                        throw new HttpErrorException(EmbeddedHttpServer.Constants.HttpResponseCode.Forbidden);
                    }
                    sb.SkipPhotos = skipPhotos;
                    sb.SkipLogs = skipLogs;
                }
                    
                sb.RecalculNomAuto(ctx.ProgressTraitment, ctx.SqlConnection, "backups");

                // Only the file name of FinalName is kept, joined under backups; it is read after
                // RecalculNomAuto.
                response.NomArchive = Path.Combine("backups", Path.GetFileName(sb.FinalName));

                response.IdProcessus = daemon.DoThreadedWork(delegate (ProgressTraitment tt)
                {
                    try
                    {
                        // The backup reports to the task's own progress object, not the request's.
                        sb.CreerSauvegarde(tt, null);
                    }
                    finally
                    {
                        // Runs whether the backup succeeds or throws, so a failed backup does not
                        // block later ones.
                        lock (_BddBackupSync)
                        {
                            _CurrentBddBackup = null;
                        }
                    }
                }, "core").ToString();

                // Set after the thread is started; the thread's finally waits for this lock, so it
                // clears the slot only after this assignment.
                _CurrentBddBackup = response;

                return response;
            }
        }

        [PHCAPI("Droit:Admin_SaveBDD")]
        [PHCAPIMethodDoc("Déclenche la maintenance de la base de données", null, "Information sur la future sauvegarde, si elle aboutie")]
        public void Maintenance(RepDaemon daemon, ContexteReplicateur ctx)
        {
            lock(_BddMaintenanceSync)
            {
                if (_MaintenanceInProgress)
                {
                    throw new Exception("une maintenance est déjà en cours, veuillez attendre qu'elle se termine");
                }
                // The flag is set under the lock, but maintenance itself runs outside it, on the
                // request's thread, so the caller waits until it ends.
                _MaintenanceInProgress = true;
            }

            try
            {
                global::RepDaemon.TachesCron.BDDMaintenance.DoMaintenance(ctx.ProgressTraitment, ctx.RepEnvironment, ctx.SqlConnection, false);
            }
            finally
            {
                // Reset even when maintenance throws.
                _MaintenanceInProgress = false;
            }
        }

        public class BackupResponse
        {
            public string IdProcessus;
            public string NomArchive;
        }
    }
}
