/*
 * Keeps a queue of attachment downloads, one entry per profile and attachment number, and copies
 * each attachment block by block into the local piece_jointe_data table on a background pass.
 * Callers add, pause, resume or drop entries and read a per-profile XML status. DoWork takes a
 * snapshot of the queue and reads the block count of each new entry from the database. It then
 * copies the next missing block through CmdCOPY.CopyFromMaster and moves finished entries to a
 * completed table, which keeps them until ClearStatus. Each collection is guarded by locking on
 * itself, and entries for the same attachment share one progress object across profiles.
 */
using LoadResources;
using logger;
using NetworkLayer.Utilitaires;
using RepClient.RepMessaging;
using RepGestionSQL;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using TemplateObjet;
using TemplateObjet.Progression;

namespace RepDaemon.Threads
{
    /// <summary>
    /// Download mechanism for the client.
    /// </summary>
    public class RepAttachmentsGrabber : BackgroundTraitment<RepAttachmentsGrabber.WorkKey>
    {
        /// <summary>
        /// Number of tries before signaling non available status
        /// </summary>
        public const int TryBeforeNotAvailable = 10;

        /// <summary>
        /// Time to wait
        /// </summary>
        public const int TimeBeforeRetryInSeconds = 5;

        private RepDaemon _ParentDaemon;

        /// <summary>
        /// Queue of active entries, one PJProfil per profile and attachment pair. Every read and
        /// write happens under a lock on this list, and DoWork iterates a copy so callers can
        /// change it during a pass.
        /// </summary>
        private List<PJProfil> _Works = new List<PJProfil>();
        /// <summary>
        /// Finished entries, keyed by profile and attachment; GetStatus reports them until
        /// ClearStatus removes a profile's entries. WorkKey is a struct, so two keys are equal when
        /// both string fields are equal.
        /// </summary>
        private Dictionary<WorkKey, PJProfil> _CompletedWorks = new Dictionary<WorkKey, PJProfil>();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ParentDaemon">Parent daemon.</param>
        public RepAttachmentsGrabber(RepDaemon ParentDaemon)
        {
            _ParentDaemon = ParentDaemon;
        }

        /// <summary>
        /// Find the Title of the Service.
        /// </summary>
        /// <returns>Title of the Service</returns>
        protected override string GetTitle()
        {
            return "RAG";
        }

        /// <summary>
        /// On error handler.
        /// </summary>
        /// <param name="Error">Exception</param>
        protected override void OnError(Exception Error, bool Critical)
        {
            // Critical and ordinary errors both go to the parent daemon's log, at different
            // levels.
            if (Critical)
            {
                _ParentDaemon.Logs.Critical(Error);
            }
            else
            {
                _ParentDaemon.Logs.Error(Error);
            }
        }
        
        /// <summary>
        /// Drop a Work right here !
        /// </summary>
        /// <param name="Work">Work to drop</param>
        public void DropWork(WorkKey Work)
        {
            lock (_Works)
            {
                PJProfil _PJProfiling = null, _PJProfilingSearch;
                // Linear search on both profile and attachment number; only the first match is
                // taken.
                for (int i = 0; i < _Works.Count; i++)
                {
                    _PJProfilingSearch = _Works[i];
                    if (_PJProfilingSearch.No_Profil == Work.No_Profil && _PJProfilingSearch.PieceJointe.No_PieceJointe == Work.No_PieceJointe)
                    {
                        _PJProfiling = _PJProfilingSearch;
                        break;
                    }
                }

                // When nothing matched, _PJProfiling is still null and List.Remove returns false
                // without changing the list, so dropping an unknown key does nothing.
                _Works.Remove(_PJProfiling);
            }
        }

        /// <summary>
        /// Drop a Work right here !
        /// </summary>
        /// <param name="Work">New Work to do</param>
        protected override void OnAddWork(WorkKey Work)
        {
            lock (_Works)
            {
                PJProgress _PJProgress = null;
                PJProfil _PJProfil;
                // One pass does two things: it detects an exact duplicate, and it remembers the
                // progress object of any other profile already fetching the same attachment.
                for (int i = 0; i < _Works.Count; i++)
                {
                    _PJProfil = _Works[i];
                    if (_PJProfil.PieceJointe.No_PieceJointe == Work.No_PieceJointe)
                    {
                        if (_PJProfil.No_Profil == Work.No_Profil)
                        {
                            // Found it, already registered ! Remove Pause flag !
                            _PJProfil.Pause = false;
                            // An existing entry is reused rather than added twice, so submitting a
                            // paused key again acts as a resume.
                            return;
                        }
                        // Keep scanning, because an exact match for this profile may still come
                        // later in the list.
                        _PJProgress = _PJProfil.PieceJointe;
                    }
                }

                // The new entry shares the PJProgress found above. Blocks copied for one profile
                // therefore advance NbBlockDone for every profile waiting on that attachment.
                _PJProfil = new PJProfil();
                _PJProfil.PieceJointe = _PJProgress;
                if (_PJProfil.PieceJointe == null)
                {
                    // First request for this attachment: a fresh progress object carrying only the
                    // number; DoWork fills in its block counts.
                    _PJProfil.PieceJointe = new PJProgress { No_PieceJointe = Work.No_PieceJointe };
                }
                _PJProfil.No_Profil = Work.No_Profil;
                _Works.Add(_PJProfil);
            }
        }

        /// <summary>
        /// Pause a job.
        /// </summary>
        /// <param name="Work">Work to pause.</param>
        public void PauseJob(WorkKey Work)
        {
            lock (_Works)
            {
                PJProfil _PJProgressing;
                for (int i = 0; i < _Works.Count; i++)
                {
                    _PJProgressing = _Works[i];
                    if (_PJProgressing.No_Profil == Work.No_Profil && _PJProgressing.PieceJointe.No_PieceJointe == Work.No_PieceJointe)
                    {
                        // A paused entry stays queued and visible in status, but DoWork skips it
                        // and HasFinished ignores it.
                        _PJProgressing.Pause = true;
                        return;
                    }
                }
            }
        }
        
        /// <summary>
        /// Resume a job.
        /// </summary>
        /// <param name="Work">Work to pause.</param>
        public void ResumeJob(WorkKey Work)
        {
            // Resuming resubmits the key through the base class WorkOn. When OnAddWork is given a
            // key that is already queued, it clears that entry's pause flag instead of adding a
            // duplicate.
            WorkOn(Work);
        }
        
        /// <summary>
        /// Clear all status.
        /// </summary>
        /// <param name="No_Profil">Profile number.</param>
        public void ClearStatus(string No_Profil)
        {
            // Keys are gathered first and removed in a second loop, because removing from a
            // Dictionary while enumerating its Values throws.
            List<WorkKey> _Keys = new List<WorkKey>();
            lock (_CompletedWorks)
            {
                // Find PJP concerned by this profile number
                foreach (PJProfil PJPs in _CompletedWorks.Values)
                {
                    if (PJPs.No_Profil == No_Profil)
                    {
                        _Keys.Add(new WorkKey { No_Profil = No_Profil, No_PieceJointe = PJPs.PieceJointe.No_PieceJointe });
                    }
                }

                // Do clear it
                foreach (WorkKey _WPJ in _Keys)
                {
                    _CompletedWorks.Remove(_WPJ);
                }
            }
        }

        /// <summary>
        /// Get the XML status of the specified user profile.
        /// </summary>
        /// <param name="No_Profil">Profile number.</param>
        /// <returns>XML status.</returns>
        public string GetStatus(string No_Profil)
        {
            List<PJProfil> _LPJProgression = new List<PJProfil>();

            // Active entries come first, then completed ones; each collection is read under its
            // own lock, taken one after the other.
            lock (_Works)
            {
                foreach (PJProfil PJProgressing in _Works)
                {
                    // Entries with NbBlockTotal still at zero or below are skipped unless they carry
                    // an error, so they do not show up as in progress until their size is known.
                    if (PJProgressing.No_Profil == No_Profil && (PJProgressing.PieceJointe.NbBlockTotal > 0 || !String.IsNullOrEmpty(PJProgressing.PieceJointe.Erreur)))
                    {
                        _LPJProgression.Add(PJProgressing);
                    }
                }
            }
            lock (_CompletedWorks)
            {
                foreach (PJProfil PJDone in _CompletedWorks.Values)
                {
                    if (PJDone.No_Profil == No_Profil)
                    {
                        _LPJProgression.Add(PJDone);
                    }
                }
            }

            // The live PJProfil objects are placed in the result, so the XML shows their counters
            // as they are when ToXml runs.
            return new PJProgression { Progressions = _LPJProgression.ToArray() }.ToXml();
        }

        /// <summary>
        /// Do we have finished to do the job ?
        /// </summary>
        /// <returns>Yes/No</returns>
        protected override bool HasFinished()
        {
            try
            {
                // Any exception from CancelCheck on the daemon's general progress object is taken
                // as a stop and ends the worker loop.
                _ParentDaemon._GeneralRepDaemonTraitment.CancelCheck();
            }
            catch
            {
                return true;
            }
            lock (_Works)
            {
                // We don't want to do a simple Count == 0, items may be Paused !
                foreach (PJProfil _PJProgression in _Works)
                {
                    // A single unpaused entry keeps the worker running; a queue holding only
                    // paused entries counts as finished.
                    if (!_PJProgression.Pause)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Do some work.
        /// </summary>
        protected override void DoWork()
        {
            // Every database call, sleep and cancel check in the pass goes through the daemon's
            // general progress object.
            ProgressTraitment _TraitmentLocked = _ParentDaemon._GeneralRepDaemonTraitment;

            try
            {
                List<PJProfil> _Worked;
                bool _UnableToWork;

                while (!HasFinished())
                {
                    lock (_Works)
                    {
                        // Snapshot under the lock; the pass then runs without holding it, so
                        // OnAddWork, PauseJob and DropWork are not blocked by slow copies. Entries
                        // added meanwhile wait for the next pass.
                        _Worked = new List<PJProfil>(_Works);
                    }

                    // Stays true only if every entry in the snapshot is still in its retry delay;
                    // the loop then sleeps instead of spinning.
                    _UnableToWork = true;
                    foreach (PJProfil work in _Worked)
                    {
                        _TraitmentLocked.CancelCheck();

                        #region CheckIfDataExists
                        // -1 marks an entry whose size has not yet been read from the database.
                        if (work.PieceJointe.NbBlockTotal == -1)
                        {
                            long _NoPieceJointe;
                            // A non-numeric attachment number skips the query and falls through to
                            // the not-found error below.
                            if (long.TryParse(work.PieceJointe.No_PieceJointe, out _NoPieceJointe))
                            {
                                // Returns the total block count and the next block order to copy:
                                // one past the highest stored ordre, or 0 when no block is stored.
                                // Example: blocks 0 to 4 present and total_block 10 gives
                                // NbBlockTotal 10 and NbBlockDone 5, so copying resumes at block
                                // 5.
                                StringBuilder _FastQuery = new StringBuilder("SELECT pj.total_block, COALESCE(MAX(pjd.ordre) + 1, 0) ");
                                _FastQuery.Append("FROM piece_jointe as pj ");
                                _FastQuery.Append("LEFT JOIN piece_jointe_data as pjd ON (pj.no_piece_jointe = pjd.no_piece_jointe) ");
                                _FastQuery.AppendFormat("WHERE pj.no_piece_jointe = {0} ", _NoPieceJointe);
                                _FastQuery.Append("GROUP BY pj.no_piece_jointe, pj.total_block");

                                SQLDirectReader _Reader = new SQLDirectReader(_ParentDaemon.SqlPool, _FastQuery.ToString());
                                _Reader.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult)
                                {
                                    while (SqlDataResult.DataReader.Read())
                                    {
                                        work.PieceJointe.NbBlockTotal = SqlDataResult.DataReader.GetInt32(0);
                                        work.PieceJointe.NbBlockDone = SqlDataResult.DataReader.GetInt32(1);
                                    }
                                };
                                _Reader.Execute(_TraitmentLocked);
                            }

                            // Still -1 after the lookup means no piece_jointe row matched. The
                            // entry is paused with a translated error that GetStatus will report.
                            if (work.PieceJointe.NbBlockTotal == -1)
                            {
                                work.Pause = true;
                                work.PieceJointe.Erreur = LoadPack.Translate("La pièce jointe demandée n'existe pas !");
                            }
                        }
                        #endregion

                        // Avoid server abort because too many requests !
                        if (work.ErrorWait)
                        {
                            // Example: a failure at 12:00:00 is retried on the first pass after
                            // 12:00:05.
                            if ((DateTime.Now - work.ErrorDate).TotalSeconds > TimeBeforeRetryInSeconds)
                            {
                                work.ErrorWait = false;
                            }
                        }
                        if (!work.ErrorWait)
                        {
                            // A paused entry also clears this flag, so only entries waiting out a
                            // retry delay can make the loop sleep.
                            _UnableToWork = false;
                            if (!work.Pause)
                            {
                                #region TestCloseTheGap
                                // Also true right after the lookup when total_block is 0 or all
                                // blocks are already stored locally; such entries complete without
                                // any copy.
                                if (work.PieceJointe.NbBlockDone >= work.PieceJointe.NbBlockTotal)
                                {
                                    // This work is done, move it.
                                    lock (_CompletedWorks)
                                    {
                                        // The key check keeps the first recorded entry if the same
                                        // pair finishes again after being queued anew.
                                        if (!_CompletedWorks.ContainsKey(new WorkKey { No_Profil = work.No_Profil, No_PieceJointe = work.PieceJointe.No_PieceJointe }))
                                        {
                                            _CompletedWorks.Add(new WorkKey { No_Profil = work.No_Profil, No_PieceJointe = work.PieceJointe.No_PieceJointe }, work);
                                        }
                                    }

                                    // After it is recorded as completed, the entry leaves the
                                    // active queue; DropWork takes the _Works lock itself.
                                    DropWork(new WorkKey { No_Profil = work.No_Profil, No_PieceJointe = work.PieceJointe.No_PieceJointe });
                                }
                                else
                                {
                                    #endregion
                                    // Work 
                                    IDbConnection _IDB = _ParentDaemon.SqlPool.GetConnection(_TraitmentLocked);
                                    try
                                    {
                                        // Copies one block, the piece_jointe_data row whose ordre
                                        // equals NbBlockDone, over the pooled connection. The
                                        // counter advances only when the copy returns normally, so
                                        // a failed block is retried at the same order.
                                        Cmds.Utils.CmdCOPY.CopyFromMaster(_TraitmentLocked, _ParentDaemon, _IDB, "piece_jointe_data", String.Format("piece_jointe_data.no_piece_jointe = {0} AND piece_jointe_data.ordre = {1} ", work.PieceJointe.No_PieceJointe, work.PieceJointe.NbBlockDone), true);
                                        work.PieceJointe.NbBlockDone++;
                                    }
                                    catch (FileNotFoundException)
                                    {
                                        // A missing source file is final: the entry is paused with
                                        // an error and not retried.
                                        work.Pause = true;
                                        work.PieceJointe.Erreur = LoadPack.Translate("Pièce jointe introuvable sur le service de réplication superviseur !");
                                    }
                                    catch (Cmds.Utils.CmdCOPY.NotAvailableException)
                                    {
                                        // Unavailability is treated as temporary: the entry waits
                                        // TimeBeforeRetryInSeconds. Once Tries exceeds
                                        // TryBeforeNotAvailable, at the 11th such failure, it is
                                        // paused with an error.
                                        work.ErrorWait = true;
                                        work.ErrorDate = DateTime.Now;
                                        work.Tries++;
                                        if (work.Tries > TryBeforeNotAvailable)
                                        {
                                            work.Pause = true;
                                            work.PieceJointe.Erreur = LoadPack.Translate("Impossible de rappatrier la pièce jointe depuis le service de réplication superviseur !");
                                        }
                                    }
                                    finally
                                    {
                                        // The pooled connection is released on every path,
                                        // including exceptions that escape to the outer catch.
                                        _ParentDaemon.SqlPool.Delock(_IDB);
                                    }
                                }
                            }
                        }
                    }

                    if (_UnableToWork)
                    {
                        // Cancelable one-second pause, taken when every entry was waiting to
                        // retry.
                        _TraitmentLocked.CancelableSleep(1000);
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception escaping the pass, whether from CancelCheck, the lookup or the
                // copy, is logged and ends this run; queued entries keep their counters.
                _TraitmentLocked.Logs.Error(e);
            }
        }

        /// <summary>
        /// For complete work tracking.
        /// </summary>
        public struct WorkKey
        {
            /// <summary>
            /// Profile
            /// </summary>
            public string No_Profil;

            /// <summary>
            /// Attachment number
            /// </summary>
            public string No_PieceJointe;

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="NoProfil">Profile number</param>
            /// <param name="NoPieceJointe">Attachment number.</param>
            public WorkKey(string NoProfil, string NoPieceJointe)
            {
                No_PieceJointe = NoPieceJointe;
                No_Profil = NoProfil;
            }
        }
    }
}
