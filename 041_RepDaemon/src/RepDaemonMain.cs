/*
 * Runs this daemon's maintenance transitions: a general resynchronisation coordinated through the
 * rep_sync table, entry into and exit from isolation mode and cashier training mode ("mode
 * école"), and background jobs. _GeneralResyncHandler only raises a flag. Each call of
 * ExecuteGeneralResync moves the field _ResyncStep forward by at most one step, from None to
 * Started to Running, once counts in rep_sync show every replicator at the required state. On the
 * master it then calls GeneralResyncPostTraitmentOnMaster and GeneralResyncEnd. Isolation and
 * training modes follow one pattern: test the flag, raise subscriber events, set the flag, notify
 * services and write a file at a derived path, undoing all of it when writing fails.
 * DoThreadedWork runs a callback on the thread pool with its own ProgressTraitment, and
 * SyncArchivesFiscales uses it to upload zipped archives.
 */
using IDaemon;
using logger;
using NetworkLayer.Comm;
using piu_Ventes;
using RepClient;
using RepClient.Constantes;
using RepCommon;
using RepCommon.Utilitaires;
using RepDaemon.Utilitaires;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using RepMetier;
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using TemplateObjet;

namespace RepDaemon
{
    public sealed partial class RepDaemon : ReplicationDaemon, IServiceDaemon
    {
        /// <summary>
        /// Final step of a general resync on the master. It records the time of the last fold,
        /// empties the replication bookkeeping tables, runs the sweeper and refreshes queue
        /// statistics. The instruction buffer is cleared and AppeleMoiApresRestauration is called
        /// in a finally, so both happen even when truncation throws. Callers first kick the service
        /// sessions and always follow this with GeneralResyncEnd.
        /// </summary>
        private void GeneralResyncPostTraitmentOnMaster(ProgressTraitment SyncTraitment, DbConnection SqlConnection, RepEnvironment repEnv)
        {
            using (var doing = SyncTraitment.LogDoing("Finalisation de la synchronisation générale"))
            {
                try
                {
                    doing.SetProgress("Sauvegarde de la version de la base");
                    // The replicator context is scoped to this single write and is disposed before
                    // the tables are truncated.
                    using (ContexteReplicateur ctx = new ContexteReplicateur(SyncTraitment, repEnv, SqlConnection))
                    {
                        // Uses local time (DateTime.Now), whereas the date_modif values written to
                        // rep_sync elsewhere in this method are converted to UTC.
                        SetInternalValue(ctx, InternalDataTypes.DateDernierRepliement, RepCommon.StringSQL.FormatSQLDateTime(DateTime.Now));
                    }
                    doing.SetProgress("Purge du contenu de la table de réplication");
                    // All five TRUNCATE statements go to one reader and run in the order given
                    // when Execute is called.
                    var sqlReader = new SQLDirectReader(SqlConnection, new SQLQuery(SQLQuery.SQLQueryTypes.Instruction, "TRUNCATE rep_sync"), new SQLQuery(SQLQuery.SQLQueryTypes.Instruction, "TRUNCATE operations"), new SQLQuery(SQLQuery.SQLQueryTypes.Instruction, "TRUNCATE mappage"), new SQLQuery(SQLQuery.SQLQueryTypes.Instruction, "TRUNCATE maxtable"), new SQLQuery(SQLQuery.SQLQueryTypes.Instruction, "TRUNCATE maxcodebarre"));
                    sqlReader.Execute(SyncTraitment);
                    // The tables are already emptied at this point, so a sweep failure is only
                    // logged as a warning and does not stop the finalisation.
                    try
                    {
                        new Utilitaire.Balai().Balayage(SyncTraitment, SqlConnection, repEnv, SqlPool.BaseSchema);
                    }
                    catch (Exception ex)
                    {
                        SyncTraitment.Logs.Warning(ex, "Erreur au nettoyage de la base");
                    }
                    // Statistics are reread after the truncation so that they reflect the emptied
                    // tables.
                    RefreshQueueStats();
                }
                finally
                {
                    Instruction.ClearBuffer();
                    Instructions.AppeleMoiApresRestauration();
                }
            }
            // Logged only when no exception left the block above, since the finally does not
            // catch.
            SyncTraitment.Logs.Info("Opération de maintenance de la base terminé !");
        }

        /// <summary>
        /// Resynchronisation avec toutes les opérations déjà reçues
        /// </summary>
        private void ExecuteGeneralResync()
        {
            // This outer catch turns any remaining error, including one from the error-handling
            // path inside, into a critical log entry, so nothing propagates to the caller.
            try
            {
                using (ProgressTraitment SyncTraitment = CreateTraitment(LoadResources.LString.From("Synchronisation générale")))
                {
                    using (SyncTraitment.UseLog("Resynchronisation"))
                    {
                        RepEnvironment repEnv = CreateEnvironment();

                        // The pooled connection is returned with SqlPool.Delock in the finally at
                        // the end of this block, on every path.
                        System.Data.Common.DbConnection SqlConnection = SqlPool.GetConnection(SyncTraitment);
                        try
                        {
                            // Only the master calls CountReplicateurs before _NbReplicateurs is
                            // tested below.
                            if (_config.IsMasterRep)
                            {
                                CountReplicateurs(SyncTraitment, SqlConnection);
                            }

                            // A master that is the only replicator needs no state coordination and
                            // completes the whole resync in this one call. If post-processing
                            // throws here, GeneralResyncEnd runs in this finally and runs again in
                            // the catch below.
                            if (_config.IsMasterRep && _NbReplicateurs == 1)
                            {
                                SyncTraitment.Logs.Info("Les opérations ont toutes été rapatriées !");

                                try
                                {
                                    AdministrativeKick(SyncTraitment, RepBrokeReason.ServiceInitialized, SessionType.Service);
                                    GeneralResyncPostTraitmentOnMaster(SyncTraitment, SqlConnection, repEnv);
                                }
                                finally
                                {
                                    GeneralResyncEnd(SyncTraitment, repEnv, SqlConnection);
                                }
                                SyncTraitment.Logs.Info("Resynchronisation générale finie, sans erreur...");
                            }
                            else
                            {
                                SQLDirectReader askState_directreader;
                                // Reads this replicator's own rep_sync row. The handler stores
                                // no_rep_sync as a string in ContextData and state as an int in
                                // ContextReturnData, and keeps the last row read.
                                askState_directreader = new SQLDirectReader(SqlConnection, string.Format("SELECT no_rep_sync, state FROM rep_sync WHERE no_rep_replicateur = '{0}'", Env.NoReplicateur));
                                askState_directreader.DatasTraitment += new SQLDirectReader.DataTraitmentEventHandler(askState_DatasTraitment);
                                askState_directreader.Execute(SyncTraitment);

                                // When ContextData is null or DBNull, all coordination is skipped
                                // for this call.
                                if (askState_directreader.ContextData != null && !(askState_directreader.ContextData is DBNull))
                                {
                                    string no_repsync = (string)askState_directreader.ContextData;
                                    RepSyncStates state = (RepSyncStates)askState_directreader.ContextReturnData;
                                    // A row still in NotSync means the supervisor asked for a
                                    // resync. This replicator answers by moving its own row to
                                    // ReadyForResync, stamped with UTC, by running the update as
                                    // an Operation. The local variable state is not reread
                                    // afterwards, and the switch below does not use it.
                                    if (state == RepSyncStates.NotSync)
                                    {
                                        SyncTraitment.Logs.Info("Demande de resynchronisation générale reçue par le superviseur !");
                                        Instruction action = new InstructionUpdateWithCondition("rep_sync", new Field[] { new Field("date_modif", RepCommon.StringSQL.FormatSQLDateTime(DateTime.Now.ToUniversalTime())), new Field("state", Convert.ToString(Convert.ToInt32(RepSyncStates.ReadyForResync))) }, "no_rep_replicateur = '{0}'", new Field[] { new Field("no_rep_replicateur", Env.NoReplicateur) }, false);
                                        Operation action_operation = new Operation();
                                        action_operation.Instructions.Add(action);
                                        action_operation.TraitementOperation(SyncTraitment, repEnv, SqlConnection);
                                    }

                                    int nbchilds = 0;
                                    int nb_services_in_resync_mode = 0;
                                    // _ResyncStep is a field, so it persists between calls. Only
                                    // None and Started have cases, so once it is Running the
                                    // switch does nothing.
                                    switch (_ResyncStep)
                                    {
                                        case ResyncSteps.None:
                                            // Returns the total row count and the count of rows in
                                            // ReadyForResync. Example: 4 rows with 3 ready gives 4
                                            // != 3, so nothing happens and a later call checks
                                            // again.
                                            var askGState_directreader_notstarted = new SQLDirectReader(SqlConnection, string.Format("SELECT COUNT(no_rep_replicateur), SUM(CASE WHEN state = '{0}' THEN 1 ELSE 0 END) FROM rep_sync", Convert.ToInt32(RepSyncStates.ReadyForResync)));
                                            askGState_directreader_notstarted.DatasTraitment += new SQLDirectReader.DataTraitmentEventHandler(askGState_DatasTraitment);
                                            askGState_directreader_notstarted.Execute(SyncTraitment);

                                            nbchilds = (int)askGState_directreader_notstarted.ContextData;
                                            nb_services_in_resync_mode = (int)askGState_directreader_notstarted.ContextReturnData;

                                            // Si tous les services sont prêts
                                            if (nbchilds == nb_services_in_resync_mode)
                                            {
                                                SyncTraitment.Logs.Info("Tous les services de réplications sont en ligne, démarrage de la synchronisation générale !");
                                                // The step is set before terminals are notified, so
                                                // the next call evaluates the Started case whatever
                                                // happens afterwards in this branch.
                                                _ResyncStep = ResyncSteps.Started;

                                                // The same value is sent to terminals as text ("30")
                                                // and is slept as milliseconds (30 * 1000 = 30000).
                                                int waitdelay = 30;

                                                using (SyncTraitment.Doing("Notification de fermeture aux terminaux d'accès et attente de 30 secondes..."))
                                                {
                                                    Notify(SyncTraitment, NotifyAction.PLANIFIED_RESYNC, waitdelay.ToString(), SessionType.MobileTerminal, null);
                                                    SyncTraitment.CancelableSleep(waitdelay * 1000);  // il faut le temps aux terminaux de se fermer
                                                }

                                                // Only non-master replicators drop their token
                                                // tables and mark DateDernierRepliement as
                                                // "need-download". The marker is written in a
                                                // finally, so it is set even when a DELETE fails.
                                                if (!Config.IsMasterRep)
                                                {
                                                    try
                                                    {
                                                        var remove_wanted_reader = new SQLDirectReader(SqlConnection, new SQLQuery(SQLQuery.SQLQueryTypes.ReaderNone, "DELETE FROM rep_wanted_token"), new SQLQuery(SQLQuery.SQLQueryTypes.ReaderNone, "DELETE FROM rep_token"));
                                                        remove_wanted_reader.Execute(SyncTraitment);
                                                    }
                                                    finally
                                                    {
                                                        using (ContexteReplicateur ctx = new ContexteReplicateur(SyncTraitment, repEnv, SqlConnection))
                                                        {
                                                            // A la prochaine connexion à l’env impacté, le fichier est téléchargé (changement de méthode)
                                                            SetInternalValue(ctx, InternalDataTypes.DateDernierRepliement, "need-download");
                                                        }
                                                    }
                                                }

                                                SyncTraitment.Logs.Info("Attente écoulée, déconnexion des terminaux d'accès...");
                                                // Mobile terminals are disconnected only after the
                                                // cancelable wait, giving them the announced delay
                                                // to close.
                                                AdministrativeKick(SyncTraitment, RepBrokeReason.ServiceInitialized, SessionType.MobileTerminal);

                                                SyncTraitment.CancelableSleep(5000);  // Attente 5s que tout soit close(genre Lanceur)

                                                // ReplicatorsOKToSend, mise à ready for send
                                                Instruction action = new InstructionUpdateWithCondition("rep_sync", new Field[] { new Field("date_modif", RepCommon.StringSQL.FormatSQLDateTime(DateTime.Now.ToUniversalTime())), new Field("state", Convert.ToString(Convert.ToInt32(RepSyncStates.ReadyForSend))) }, "no_rep_replicateur = '{0}'", new Field[] { new Field("no_rep_replicateur", Env.NoReplicateur) }, false);
                                                // Same update pattern as the ReadyForResync step,
                                                // with state ReadyForSend. This is the "ready"
                                                // message that the logs below describe.
                                                Operation action_operation = new Operation();
                                                action_operation.Instructions.Add(action);
                                                action_operation.TraitementOperation(SyncTraitment, repEnv, SqlConnection);

                                                if (!Config.IsMasterRep)
                                                {
                                                    // si le child est prêt il part
                                                    SyncTraitment.Logs.Info("Message «ready» envoyé au parent, attente déconnexion !");
                                                }
                                                else
                                                {
                                                    // Sinon il le garde
                                                    SyncTraitment.Logs.Info("Message «ready» stocké, attente de la réponse des services enfants !");
                                                }
                                            }
                                            break;
                                        case ResyncSteps.Started:
                                            // Started step: same count query, this time counting
                                            // rows already in ReadyForSend.
                                            var askGState_directreader_started = new SQLDirectReader(SqlConnection, string.Format("SELECT COUNT(no_rep_replicateur), SUM(CASE WHEN state = '{0}' THEN 1 ELSE 0 END) FROM rep_sync", Convert.ToInt32(RepSyncStates.ReadyForSend)));
                                            askGState_directreader_started.DatasTraitment += new SQLDirectReader.DataTraitmentEventHandler(askGState_DatasTraitment);
                                            askGState_directreader_started.Execute(SyncTraitment);

                                            nbchilds = (int)askGState_directreader_started.ContextData;
                                            nb_services_in_resync_mode = (int)askGState_directreader_started.ContextReturnData;

                                            // Example: 3 rows, all ReadyForSend, gives 3 == 3, so
                                            // the step becomes Running. A non-master does nothing
                                            // further in this method, while the master runs
                                            // post-processing and GeneralResyncEnd.
                                            if (nbchilds == nb_services_in_resync_mode)
                                            {
                                                _ResyncStep = ResyncSteps.Running;
                                                // Si la request arrive c'est que l'operation_ordinale a été reçue et traité par le service et par toutes ses dépendances !
                                                // Le service ne travaillera au déclenchement de la resync qu'en leur absence.

                                                if (_config.IsMasterRep)
                                                {
                                                    try
                                                    {
                                                        SyncTraitment.Logs.Info("Les opérations ont toutes été rapatriées !");

                                                        AdministrativeKick(SyncTraitment, RepBrokeReason.ServiceInitialized, SessionType.Service);
                                                        GeneralResyncPostTraitmentOnMaster(SyncTraitment, SqlConnection, repEnv);
                                                    }
                                                    finally
                                                    {
                                                        GeneralResyncEnd(SyncTraitment, repEnv, SqlConnection);
                                                    }
                                                    SyncTraitment.Logs.Info("Resynchronisation générale terminée, sans erreur...");
                                                }
                                            }
                                            break;
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // On any error the resync is ended and Synchronoton is disconnected if
                            // it exists. The disconnect sits in a finally, so it runs even if
                            // GeneralResyncEnd throws, and that exception then reaches the outer
                            // critical catch.
                            SyncTraitment.Logs.Error(ex, "Erreur à la resynchronisation générale, annulation !");
                            try
                            {
                                GeneralResyncEnd(SyncTraitment, repEnv, SqlConnection);
                            }
                            finally
                            {
                                if (Synchronoton != null)
                                    Synchronoton.Disconnect(SyncTraitment);
                            }
                        }
                        finally
                        {
                            // Runs after the catch above, so the connection is unlocked before any
                            // exception from the error path reaches the outer handler.
                            SqlPool.Delock(SqlConnection);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logs.Critical(ex, "Erreur à la resynchronisation générale !");
            }
        }

        /// <summary>
        /// Only raises _NeedHandleGeneralResync. The resync work itself is done by
        /// ExecuteGeneralResync.
        /// </summary>
        internal void _GeneralResyncHandler()
        {
            _NeedHandleGeneralResync = true;
        }

        /// <summary>
        /// Handler for the count queries. Each row is read after a cancellation check, and the two
        /// columns are stored as ints, so both the COUNT and the SUM must be non-null integers.
        /// </summary>
        private void askGState_DatasTraitment(RepGestionSQL.SQLDirectReader Reader, RepGestionSQL.SQLReaderResult SqlDataResult)
        {
            while (SqlDataResult.DataReader.Read())
            {
                Reader.CancelCheck();
                Reader.ContextData = SqlDataResult.DataReader.GetInt32(0);
                Reader.ContextReturnData = SqlDataResult.DataReader.GetInt32(1);
            }
        }

        /// <summary>
        /// Handler for the own-row query. Column 0 is read with GetString, so no_rep_sync must come
        /// back as text, and column 1 is the state as an int.
        /// </summary>
        private void askState_DatasTraitment(RepGestionSQL.SQLDirectReader Reader, RepGestionSQL.SQLReaderResult SqlDataResult)
        {
            while (SqlDataResult.DataReader.Read())
            {
                Reader.CancelCheck();
                Reader.ContextData = SqlDataResult.DataReader.GetString(0);
                Reader.ContextReturnData = SqlDataResult.DataReader.GetInt32(1);
            }
        }

        /// <summary>
        /// New delayed operations are handled by signalling Doenoton's job from here.
        /// </summary>
        public override void OnNewDelayedOperations()
        {
            Doenoton.SignalJob();
        }

        // context metier event
        public event ContextMetierEventHandler EnterIsolationMode;
        /// <summary>
        /// EnterIsolationMode is raised before the backup is made. ExitIsolationMode is raised when
        /// entry fails and when isolation ends by Commit or Rollback, but not by Retry.
        /// </summary>
        public event ContextMetierEventHandler ExitIsolationMode;

        /// <summary>
        /// Example: with LicenceID "L1" and NUR 7, this gives ZonePath +
        /// "L1-7-isolation-point.polaris.sav". The path is built by plain concatenation, so
        /// ZonePath must end with a separator. Entry and rejoin both call this method, so they must
        /// see the same environment to refer to the same backup.
        /// </summary>
        private string GetIsolationFile()
        {
            // point d’entrée mode isolation
            if (_environment != null)
                return base.Config.ZonePath + _environment.LicenceID + "-" + _environment.NUR.ToString() + "-isolation-point.polaris.sav";
            else
                return base.Config.ZonePath + "na-isolation-point.polaris.sav";
        }

        // context metier event
        public event ContextMetierEventHandler EnterModeEcole;
        public event ContextMetierEventHandler ExitModeEcole;

        /// <summary>
        /// Same naming scheme as the isolation file, with a "ModeEcoleCaisse" suffix; "na-" is used
        /// when there is no environment.
        /// </summary>
        private string GetModeEcoleCaisseFile()
        {
            if (_environment != null)
                return base.Config.ZonePath + _environment.LicenceID + "-" + _environment.NUR.ToString() + "-ModeEcoleCaisse-point.polaris.sav";
            else
                return base.Config.ZonePath + "na-ModeEcoleCaisse-point.polaris.sav";
        }

        /// <summary>
        /// Enters isolation mode with a full database backup. _IsolationMode is tested three times:
        /// before logging, inside the log scope, and once exclusive access is held. A return from
        /// inside the try still releases the exclusive access through the finally.
        /// </summary>
        public void IsolationIsolate(ContexteReplicateur ctx)
        {
            if (_IsolationMode)
                return;

            using (var doing = ctx.LogDoing("Entrée en mode isolation"))
            {
                if (_IsolationMode)
                    return;

                doing.SetProgress("Attente usage exclusif");
                // Exclusive access is held across the events, the notification and the backup, and
                // is released in the finally on every path.
                var AccessLockCtx = SqlPool.ObtainExclusiveAccess(ctx.ProgressTraitment, ctx.SqlConnection, SqlMaintenanceOperation.Isolate, LoadResources.LoadPack.PseudoTranslate("Préparation du mode isolé"));
                try
                {
                    if (_IsolationMode)
                        return;

                    if (EnterIsolationMode != null)
                    {
                        doing.SetProgress("Arrêt des services annexes nécessitant le mode connecté");
                        EnterIsolationMode(ctx);
                    }

                    doing.SetProgress("sauvegarde base");
                    var finalName = GetIsolationFile();
                    // The flag is set and services are told before the backup starts. If the
                    // backup throws, the inner catch deletes any partial file, clears the flag,
                    // writes the end audit and notifies again. The outer catch then raises
                    // ExitIsolationMode before rethrowing.
                    _IsolationMode = true;
                    InformIsolationMode(ctx.ProgressTraitment);
                    try
                    {
                        ctx.Logs.NF525.Audit100_FonctionSpeciale("Début du mode isolé (mode école)");
                        Utilitaires.SauvegardeBdd.PourArchiveIsolation().CreerSauvegarde(ctx, finalName);
                    }
                    catch
                    {
                        deleteFileIso(finalName, ctx.Logs);
                        _IsolationMode = false;
                        ctx.Logs.NF525.Audit105_FinFonctionSpeciale("Fin du mode isolé");
                        InformIsolationMode(ctx.ProgressTraitment);
                        throw;
                    }
                }
                catch
                {
                    if (ExitIsolationMode != null)
                    {
                        doing.SetProgress("Restauration des services annexes nécessitant le mode connecté");
                        ExitIsolationMode(ctx);
                    }
                    throw;
                }
                finally
                {
                    SqlPool.ReleaseExclusiveAccess(AccessLockCtx);
                }
            }
        }

        /// <summary>
        /// Same sequence as IsolationIsolate, except that the backup is built with
        /// PourArchiveIsolationRapide. Any change to the entry or rollback order should be mirrored
        /// in both methods.
        /// </summary>
        public void IsolationIsolateRapide(ContexteReplicateur ctx)
        {
            if (_IsolationMode)
                return;

            using (var doing = ctx.LogDoing("Entrée en mode isolation rapide"))
            {
                if (_IsolationMode)
                    return;

                doing.SetProgress("Attente usage exclusif");
                var AccessLockCtx = SqlPool.ObtainExclusiveAccess(ctx.ProgressTraitment, ctx.SqlConnection, SqlMaintenanceOperation.Isolate, LoadResources.LoadPack.PseudoTranslate("Préparation du mode isolé"));
                try
                {
                    if (_IsolationMode)
                        return;

                    if (EnterIsolationMode != null)
                    {
                        doing.SetProgress("Arrêt des services annexes nécessitant le mode connecté");
                        EnterIsolationMode(ctx);
                    }

                    doing.SetProgress("sauvegarde base");
                    var finalName = GetIsolationFile();
                    _IsolationMode = true;
                    InformIsolationMode(ctx.ProgressTraitment);
                    try
                    {
                        ctx.Logs.NF525.Audit100_FonctionSpeciale("Début du mode isolé (mode école)");
                        Utilitaires.SauvegardeBdd.PourArchiveIsolationRapide().CreerSauvegarde(ctx, finalName);
                    }
                    catch
                    {
                        deleteFileIso(finalName, ctx.Logs);
                        _IsolationMode = false;
                        ctx.Logs.NF525.Audit105_FinFonctionSpeciale("Fin du mode isolé");
                        InformIsolationMode(ctx.ProgressTraitment);
                        throw;
                    }
                }
                catch
                {
                    if (ExitIsolationMode != null)
                    {
                        doing.SetProgress("Restauration des services annexes nécessitant le mode connecté");
                        ExitIsolationMode(ctx);
                    }
                    throw;
                }
                finally
                {
                    SqlPool.ReleaseExclusiveAccess(AccessLockCtx);
                }
            }
        }

        /// <summary>
        /// The backup path may be either a file or a directory, and a directory is removed
        /// recursively. A deletion error is logged instead of thrown, so it does not replace the
        /// exception that callers are handling.
        /// </summary>
        private void deleteFileIso(string finalName, logger.ULog Logs)
        {
            try
            {
                if (File.Exists(finalName))
                    File.Delete(finalName);
                else if (Directory.Exists(finalName))
                    Directory.Delete(finalName, true);
            }

            catch (Exception ex)
            {
                Logs.Error(ex);
            }
        }

        /// <summary>
        /// Commit only writes an audit entry and keeps the data from isolation. Rollback restores
        /// the backup. Retry restores with the last argument true and leaves isolation mode in
        /// place. For every method except Retry, the finally clears the flag, raises
        /// ExitIsolationMode, deletes the backup and notifies. This cleanup happens even when
        /// Restore throws.
        /// </summary>
        public void IsolationRejoin(ContexteReplicateur ctx, IsolationRejoinMethods RejoinMethod)
        {
            if (!_IsolationMode)
                return;

            using (var doing = ctx.LogDoing("Sortie du mode isolation (mode {0})", RejoinMethod.ToString()))
            {
                // The file name is computed before the flag is rechecked. Nothing is touched if
                // another caller has already left isolation.
                var finalName = GetIsolationFile();
                if (!_IsolationMode)
                    return;

                try
                {
                    switch (RejoinMethod)
                    {
                        case (IsolationRejoinMethods.Commit):
                            ctx.Logs.NF525.Audit100_FonctionSpeciale("Fin du mode isolé (mode école), en conservant les opérations effectuées durant le mode");
                            break;
                        case (IsolationRejoinMethods.Rollback):
                            ctx.Logs.NF525.Audit100_FonctionSpeciale("Fin du mode isolé (mode école), en restaurant les données d'origine");
                            break;
                        case (IsolationRejoinMethods.Retry):
                            break;
                    }
                    // Commit skips the restore entirely. Only Rollback and Retry read the backup
                    // file.
                    if ((RejoinMethod == IsolationRejoinMethods.Rollback) || (RejoinMethod == IsolationRejoinMethods.Retry))
                        RestoreBdd.Restore(ctx.ProgressTraitment, this, finalName, RestoreBdd.RestoreTypes.IsolationRestore, RejoinMethod == IsolationRejoinMethods.Retry);
                }
                finally
                {
                    if (RejoinMethod != IsolationRejoinMethods.Retry)
                    {
                        _IsolationMode = false;
                        if (ExitIsolationMode != null)
                        {
                            doing.SetProgress("Restauration des services annexes nécessitant le mode connecté");
                            ExitIsolationMode(ctx);
                        }
                        deleteFileIso(finalName, ctx.Logs);
                        InformIsolationMode(ctx.ProgressTraitment);
                    }
                }
            }
        }

        /// <summary>
        /// When IsIsolated is true, local daemon replicator sessions are kicked first. Services
        /// then receive the flag as invariant text, "True" or "False".
        /// </summary>
        private void InformIsolationMode(ProgressTraitment IsolationInfosPropagate)
        {
            var mode = IsIsolated;
            if (mode)
            {
                AdministrativeKick(IsolationInfosPropagate, RepBrokeReason.ServiceInitialized, SessionType.DaemonReplicateur_Local);
            }
            Notify(IsolationInfosPropagate, NotifyAction.ISOLATION_MODE, Convert.ToString(mode, System.Globalization.CultureInfo.InvariantCulture), SessionType.Service);
        }
        /// <summary>
        /// Same as InformIsolationMode, but driven by ModeEcoleCaisse and sent as MODEECOLE_MODE.
        /// </summary>
        private void InformModeEcoleMode(ProgressTraitment IsolationInfosPropagate)
        {
            var mode = ModeEcoleCaisse;
            if (mode)
            {
                AdministrativeKick(IsolationInfosPropagate, RepBrokeReason.ServiceInitialized, SessionType.DaemonReplicateur_Local);
            }
            Notify(IsolationInfosPropagate, NotifyAction.MODEECOLE_MODE, Convert.ToString(mode, System.Globalization.CultureInfo.InvariantCulture), SessionType.Service);
        }

        /// <summary>
        /// Enters training mode with no exclusive access and no backup, only an empty marker file.
        /// On failure the inner catch undoes the file, flag, audit and notification, and the outer
        /// catch raises ExitModeEcole before rethrowing.
        /// </summary>
        public void ModeEcoleActive(ContexteReplicateur ctx)
        {
            if (_ModeEcoleCaisse)
                return;

            using (ctx.LogDoing("Entrée en mode école (caisse)"))
            {
                if (_ModeEcoleCaisse)
                    return;

                try
                {
                    if (_ModeEcoleCaisse)
                        return;

                    if (EnterModeEcole != null)
                    {
                        EnterModeEcole(ctx);
                    }

                    var fich = GetModeEcoleCaisseFile();
                    _ModeEcoleCaisse = true;
                    InformModeEcoleMode(ctx.ProgressTraitment);
                    FileStream s = null;
                    try
                    {

                        ctx.Logs.NF525.Audit100_FonctionSpeciale("Début du mode école (caisse)");
                        // File.Create overwrites any existing file. The stream is closed in the
                        // finally without being written to, so the marker is empty.
                        s = File.Create(fich);
                    }
                    catch
                    {
                        deleteFileIso(fich, ctx.Logs);
                        _ModeEcoleCaisse = false;
                        ctx.Logs.NF525.Audit105_FinFonctionSpeciale("Fin du mode école (caisse)");
                        InformModeEcoleMode(ctx.ProgressTraitment);
                        throw;
                    }
                    finally
                    {
                        if (s != null)
                            s.Close();
                    }
                }
                catch
                {
                    if (ExitModeEcole != null)
                    {
                        ExitModeEcole(ctx);
                    }
                    throw;
                }
            }
        }

        /// <summary>
        /// Leaves training mode by cancelling the sales lines and invoices entered in it for this
        /// NUR. It then deletes the marker, clears the flag, notifies and raises ExitModeEcole.
        /// This all runs in a finally, so it proceeds even if the audit call throws. If a
        /// cancellation throws, the remaining steps are skipped and the flag stays set.
        /// </summary>
        public void ModeEcoleDesactive(ContexteReplicateur ctx)
        {
            if (!_ModeEcoleCaisse)
                return;

            using (ctx.LogDoing("Sortie du mode école (caisse)"))
            {
                var fich = GetModeEcoleCaisseFile();
                if (!_ModeEcoleCaisse)
                    return;

                try
                {
                    ctx.Logs.NF525.Audit105_FinFonctionSpeciale("Fin du mode école caisse, en annulant les ventes et les factures saisies dans ce mode");
                }
                finally
                {
                    // Selects sales lines that are not cancelled and are flagged modeecole, whose
                    // number masked with 16383 equals ctx.NUR. Example: no_ligvte 16387 gives
                    // 16387 & 16383 = 3, so the line is kept when NUR is 3.
                    var ligsvte = ctx.SqlList<long>($"SELECT no_ligvte FROM ligvte WHERE annulation = false AND modeecole = true and no_ligvte & 16383 = {ctx.NUR}");

                    foreach (var lignevte in ligsvte)
                    {
                        // Each line is loaded, cancelled with the reason "Mode école", and saved
                        // on its own. A failure partway through leaves the earlier lines already
                        // cancelled.
                        var ventec = MetierDebit.LoadLigVte(ctx, lignevte, true, true).Annulation(ctx, "Mode école",null);
                        ventec.SetNomLogiciel("");
                        ventec.Sauvegarde(ctx, false);
                    }


                    // Invoices use the same masking rule, and must also have at least one linked
                    // row in ligvtefacture or mvtmagasinfacture.
                    var facturesmode = ctx.SqlList<long>($"SELECT no_facture FROM facture WHERE t_annulation = false AND modeecole = true and no_facture & 16383 = {ctx.NUR} and ((SELECT count(*) FROM ligvtefacture as l where l.no_facture =  facture.no_facture) != 0 or (SELECT count(*) FROM mvtmagasinfacture as l where l.no_facture =  facture.no_facture) != 0)");

                    foreach (var facture in facturesmode)
                    {
                        // ModifyFromNoFacture takes the invoice number as a string, hence the
                        // ToString.
                        var factc = norteRo.Metier.Mouvement.MetierFacture.ModifyFromNoFacture(ctx, facture.ToString());
                        factc.AnnulationFacture(ctx, false);
                    }


                    deleteFileIso(fich, ctx.Logs);
                    _ModeEcoleCaisse = false;
                    InformModeEcoleMode(ctx.ProgressTraitment);
                    if (ExitModeEcole != null)
                    {
                        ExitModeEcole(ctx);
                    }
                }
            }
        }

        /// <summary>
        /// Creates the ProgressTraitment on the calling thread so its ID can be returned at once,
        /// before the work has started. The callback runs on the thread pool and the traitment is
        /// disposed when it ends. Exceptions are logged on the traitment and never reach the
        /// caller.
        /// </summary>
        public ulong DoThreadedWork(DoThreadWorkHandler callback, string log = "core", string operation_name = null, params string[] args)
        {
            // The label is operation_name, or "Travail asynchrone" when none is given, and log
            // selects the log to use.
            ProgressTraitment tt = CreateTraitment(LoadResources.LString.From("{0}", operation_name ?? "Travail asynchrone", log));
            ThreadPool.QueueUserWorkItem(o =>
            {
                using (tt)
                {
                    try
                    {
                        if (operation_name == null)
                        {
                            callback(tt);
                        }
                        else
                        {
                            // With a name given, the callback runs inside a Doing scope whose text
                            // is operation_name formatted with args.
                            using (tt.Doing(operation_name, args))
                            {
                                callback(tt);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        tt.Logs.Error(ex);
                    }
                }
            });
            return tt.ID;
        }

        /// <summary>
        /// Queues the upload of zipped fiscal archives. Outside TLR it first waits for the
        /// supervisor connection, for at most 100 × 30 s = 3000 s (50 minutes), using sleeps that
        /// can be cancelled. This method neither deletes nor moves the files it sends.
        /// </summary>
        public void SyncArchivesFiscales()
        {
            DoThreadedWork(tt =>
            {
                if (!IsTLR)
                {
                    // The countdown ends early as soon as Synchronoton reports Connected, and ends
                    // after 100 sleeps otherwise.
                    for (int i = 100; (i > 0) && (!Synchronoton.Connected); i--)
                        tt.CancelableSleep(30000);
                }
                foreach (string subdir in new string[] { "Journee", "Mois", "Annee" })
                {
                    // Creates each of the three folders if it is missing, so the enumeration below
                    // does not fail on a fresh zone.
                    Directory.CreateDirectory(Path.Combine(Config.ZonePath, "archives", subdir));

                    // Subfolders are searched too, because AllDirectories is used.
                    foreach (string file in Directory.EnumerateFiles(Path.Combine(Config.ZonePath, "archives", subdir), "*.zip", SearchOption.AllDirectories))
                    {
                        using (tt.Doing("Envoi {0}", Path.GetFileName(file)))
                        {
                            // In TLR mode the file is only stored through WebService2, with no
                            // post to the supervisor.
                            if (IsTLR)  // n'est pas possible directement avec le log alors on met une copie...
                            {
                                WebService2.CoreAPI.Replication.StoreArchive(this, Environment.NUR, Path.GetFileName(file), file);
                            }
                            else
                            {
                                try
                                {
                                    // When the connection has dropped, the file is skipped without
                                    // a log entry. A failed send is logged as a warning and the
                                    // loop moves on to the next file.
                                    if (Synchronoton.Connected)
                                    {
                                        // The read stream is closed before StoreArchive runs,
                                        // because the using covers only the Post.
                                        using (FileStream s = File.OpenRead(file))
                                            Synchronoton.WebAPI.Post(tt, "Replication.SendArchive", s, "filename", Path.GetFileName(file));
                                        WebService2.CoreAPI.Replication.StoreArchive(this, Environment.NUR, Path.GetFileName(file), file); //on archive que si ça a été envoyé correctement au superviseur
                                    }
                                }
                                catch (Exception ex)
                                {
                                    tt.Logs.Warning(ex, "erreur au stockage de l'archive {0}", Path.GetFileName(file));
                                }
                            }
                        }
                    }
                }
            }, "core", "Envoi des archives fiscales au service superviseur");
        }

        #region IDaemon
        /// <summary>
        /// Explicit IServiceDaemon implementation that forwards to the base Start and returns its
        /// result.
        /// </summary>
        bool IServiceDaemon.Start()
        {
            return base.Start();
        }
        #endregion
    }
}
