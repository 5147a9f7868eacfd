/*
 * Keeps a non-master replication service linked to its parent service: a dedicated thread connects
 * to one of the configured parent addresses, logs in, and then loops, exchanging operations in
 * both directions until the link drops or a stop is requested, before waiting a configured delay
 * and reconnecting. Login proves identity through a certificate challenge, compares product
 * versions (installing an update when the parent is newer), decides whether the local database
 * must be replaced by a download from the parent, and publishes the local replication map. The
 * propagation loop peeks the next local operation to send, asks the parent for the next one to
 * receive, and handles whichever wins on priority, while review mode instead rechecks every local
 * operation against the parent. The link, the session data, the pause flags and the parent's
 * shared service state are written by the sync thread and read or changed by outside callers, and
 * Start and Stop serialize on a mutex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Threading;
using System.ServiceProcess;
using System.Security.Cryptography.X509Certificates;

using LoadResources;

using logger;

using TemplateObjet;

using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionBase.Replication.Utilities;
using RepGestionSQL;

using RepDaemon.Threads.RepUtils;
using RepClient;
using RepClient.RepMessaging;

using NetworkLayer;
using NetworkLayer.Comm;
using NetworkLayer.Stats;
using NetworkLayer.Utilitaires;

using RepCommon.Utilitaires;
using Constantes = RepCommon.Constantes;
using RepActions = RepCommon.Constantes.RepActions;

using RepDaemon.Utilitaires;
using System.IO;

using RepClient.Api;
using IOLicence;

namespace RepDaemon
{
	/// <summary>
	/// One instance per owning daemon; only the sync thread creates and replaces the parent link,
	/// while public members read it or close it from other threads.
	/// </summary>
	public class RepSynchro
	{
		/// <summary>
		/// Serves both as the SQL LIMIT for one review-mode batch and as the
		/// milliseconds-per-second factor for waits: a 30 s reconnect delay waits 30 * 1000 ms, and
		/// the idle wait in Propagate is 5 * 1000 ms.
		/// </summary>
		private const int _OpSearchNb = 1000;

		/// <summary>
		/// Replaced by a fresh stream on every connection attempt, so readers on other threads copy
		/// or null-check it before use.
		/// </summary>
		private RepStream _RemoteRepLink;
		private RepDaemon _RepParent;
		private Thread _SyncThread;
		/// <summary>
		/// Set by Stop and polled by the sync loop and the propagation loop; Start clears it before
		/// creating a new thread.
		/// </summary>
		private bool _stopping;
		/// <summary>
		/// Recreated at construction, at each login and after each disconnection, so queued send
		/// state and received-operation acknowledgements never carry over from one session to the
		/// next.
		/// </summary>
		private RepRemoteSessionData _SessionData;

		public RepDaemon RepParent
		{
			get { return _RepParent; }
		}

		public bool Connected
		{
			get
			{
                // The link state is read without a lock while the sync thread may be closing or
                // replacing the link, so any exception here is reported as not connected.
                try
                {
                    return (_RemoteRepLink != null) && (_RemoteRepLink.LinkState & RepStream.StreamState.Connected) > 0;
                }
                catch
                {
                    return false;
                }
			}
		}

		public VNWLinkDuplexStats Stats
		{
			get
			{
				// Copies the field first so a concurrent replacement of the link cannot make it
				// null between the check and the read.
				RepStream remote = _RemoteRepLink;
				if (remote == null)
					return null;
				return remote.StatsCollector;
			}
		}

		public int RemoteNUR
		{
			get { return _SessionData.RemoteNUR; }
		}
		public string RemoteNURName
		{
			get { return _SessionData.RemoteServiceName; }
		}
		public int RemoteNURPort
		{
			// Reports port 0 when no link exists yet.
			get { return _RemoteRepLink?.Port ?? 0; }
		}

		/// <summary>
		/// Start of the wait for terminals to close during a resync; the initial value is only a
		/// placeholder until the first switch to WaitTAClose overwrites it.
		/// </summary>
		private DateTime _LocalBaseSyncDate = new DateTime(2000, 01, 01);

		public bool Propagating
		{
			get { return PropagatingDataSend || PropagatingDataReceive; }
		}

		/// <summary>
		/// True only while a session is up and sending is not paused; the sync loop forces it false
		/// at the top of each attempt and again when the link ends.
		/// </summary>
		private bool _PropagateSend = true;
		public bool PropagatingDataSend
		{
			get { return _PropagateSend; }
		}

		/// <summary>
		/// Same rule as the send flag, for operations pulled from the parent.
		/// </summary>
		private bool _PropagateReceive = true;
		public bool PropagatingDataReceive
		{
			get { return _PropagateReceive; }
		}

		/// <summary>
		/// Sending to the parent (or receiving from it) is paused (cron task RepCtrl) until resumed,
		/// across reconnections.
		/// </summary>
		private bool _SendingPaused, _ReceivingPaused;

		/// <summary>
		/// Clears the live flag at once; the separate paused flag is what survives reconnections,
		/// because after each successful login the loop sets the send flag to the negation of it.
		/// </summary>
		public void PauseSending(ProgressTraitment tt)
		{
			tt.Logs.Info("Envoi des opérations au service parent suspendu");
			_SendingPaused = true;
			_PropagateSend = false;
			// A reconnection time of 0 only republishes the propagation flags and leaves the
			// next-connection date unchanged.
			OnChangeState(tt, 0);
		}

		public void PauseReceiving(ProgressTraitment tt)
		{
			tt.Logs.Info("Réception des opérations du service parent suspendue");
			_ReceivingPaused = true;
			_PropagateReceive = false;
			OnChangeState(tt, 0);
		}

		public void ResumeSending(ProgressTraitment tt)
		{
			tt.Logs.Info("Envoi des opérations au service parent repris");
			_SendingPaused = false;
			// Resuming while disconnected leaves the flag false; the next successful login applies
			// the cleared pause flag instead.
			_PropagateSend = Connected;
			OnChangeState(tt, 0);
		}

		public void ResumeReceiving(ProgressTraitment tt)
		{
			tt.Logs.Info("Réception des opérations du service parent reprise");
			_ReceivingPaused = false;
			_PropagateReceive = Connected;
			OnChangeState(tt, 0);
		}

		public ModeRevueArgs ModeRevue { get { return _ModeRevue; } }
		/// <summary>
		/// Only starts when no review is running, the persistent container already exists (it is
		/// created when the sync thread begins) and this service is not the master; storing the new
		/// state in the container lets a review resume after a restart.
		/// </summary>
		public void StartModeRevue(ProgressTraitment modeRevueTraitment)
		{
			if (_ModeRevue == null && _ModeRevueContainer != null && !_RepParent.Config.IsMasterRep)
			{
				_ModeRevue = new ModeRevueArgs();
				_ModeRevueContainer.Data = _ModeRevue;
				modeRevueTraitment.Logs.Info("Mode revue activé !");
			}
		}

		/// <summary>
		/// Guards creation, stopping and replacement of the sync thread so Start and Stop calls
		/// from different threads never overlap.
		/// </summary>
		private readonly object _SyncThreadMutex = new object();

		private ModeRevueArgs _ModeRevue;
		/// <summary>
		/// Auto-reset event that cuts short the 5 s idle wait in Propagate;
		/// SignalNewOperations-style producers and Stop can set it.
		/// </summary>
		public readonly EventWaitHandle WaitingOpQueueSync = new EventWaitHandle(false, EventResetMode.AutoReset);
		/// <summary>
		/// Auto-reset event that cuts short the wait before reconnecting, as Stop does so the
		/// thread sees the stop flag without sitting out the full delay.
		/// </summary>
		public readonly EventWaitHandle WaitingOpConnectSync = new EventWaitHandle(false, EventResetMode.AutoReset);
		public DateTime NextReconnectionDate = DateTime.UtcNow;
		/// <summary>
		/// Empty means the last attempt raised no error; the finally block of each attempt only
		/// fills it in when still empty.
		/// </summary>
		public string LastConnectError = "";
		private PersistentData<ModeRevueArgs> _ModeRevueContainer;
		public RepSynchro(RepDaemon Parent)
		{
			_RepParent = Parent;
            _SessionData = new RepRemoteSessionData(_RepParent);
		}

		/// <summary>
		/// Idempotent: a second call while a thread exists does nothing, and isolated or master
		/// services never get a thread at all.
		/// </summary>
		public void Start(ProgressTraitment tt)
		{
			lock (_SyncThreadMutex)
			{
				if (_SyncThread == null)
				{
					var cnfg = _RepParent.Config;
					if (_RepParent.IsIsolated)
					{
						tt.Logs.Info("Fonctionnement en mode isolé : pas de réplication !");
						return;
					}

					if (cnfg.IsMasterRep) // Maitre -> rien !!
						return;

					tt.Logs.Info("Démarrage du service de propagation...");

					// Cleared before the new thread starts so a stop flag left by an earlier Stop
					// does not end it at once.
					_stopping = false;

					_SyncThread = new Thread(ThreadSynchro);
					_SyncThread.Name = LoadPack.Translate("MRL");
					_SyncThread.Start();
				}
			}
		}

		/// <summary>
		/// Stop joins the old thread before Start creates a new one, so two sync threads never run
		/// together.
		/// </summary>
		public void Restart(ProgressTraitment restartTraitment)
		{
			using (restartTraitment.LogDoing("Redémarrage du service de propagation"))
			{
				Stop(restartTraitment);
				Start(restartTraitment);
			}
		}

		/// <summary>
		/// Holding the mutex across Join means a concurrent Start waits until the old thread has
		/// fully left its loop.
		/// </summary>
		public void Stop(ProgressTraitment tt)
		{
			lock (_SyncThreadMutex)
			{
				if (_SyncThread != null)
				{
					using (tt.LogDoing("Arrêt du service de propagation"))
					{
						_stopping = true;
						// Both waits are woken so the thread reaches a stop check within one loop
						// turn whether it is idle-pinging or waiting to reconnect.
						WaitingOpQueueSync.Set();
						WaitingOpConnectSync.Set();
						_SyncThread.Join();
						_SyncThread = null;
					}
				}
			}
		}

		/// <summary>
		/// Closing the link is enough: the propagation loop sees the connected bit gone, leaves,
		/// and the sync loop then waits the configured delay before reconnecting.
		/// </summary>
		public void Disconnect(ProgressTraitment discoTraitment)
		{
			if (_RemoteRepLink != null)
			{
				discoTraitment.Logs.Info("Déconnexion du service superviseur demandée par un sous-système!");
				_RemoteRepLink.Close(RepClient.Constantes.RepBrokeReason.Nothing);
			}
		}

		public void SignalNewOperations(Constantes.RepPriorities Priority)
		{
			// The session data is replaced after each disconnection, so signals always go to the
			// supplier of the current or next session.
			_SessionData?.SendSupplier.SignalNewOperation(Priority);
		}

		// Gestion du traitement
		public RepMessage Send(ProgressTraitment SendTraitment, VNWPacket Packet)
		{
			RepStream Parent = _RemoteRepLink;
			RepMessage rep = null;
			if (Parent != null)
			{
				using (SendTraitment.Doing("Envoi paquet réseau au service parent"))
				{
					try
					{
						if ((Parent.LinkState & RepStream.StreamState.Connected) > 0)
						{
							rep = Parent.Send(SendTraitment, Packet);
						}
					}
					catch (Exception e)
					{
						SendTraitment.Logs.Warning(e);
					}
				}
            }

			return rep;
		}

		/// <summary>
		/// Mirrors the two propagation flags into the daemon's shared state as the InProgressIn
		/// (receive) and InProgressOut (send) bits, and copies the current special action; a
		/// positive delay also sets the next try date, for example 30 gives now plus 30 seconds in
		/// UTC.
		/// </summary>
		void OnChangeState(ProgressTraitment Traitment, int ReconnectionTime)
		{
            if(ReconnectionTime > 0)
            {
                _RepParent._CurrentServiceState.NextTryConnectDate = DateTime.Now.AddSeconds(ReconnectionTime).ToUniversalTime();
            }

			if (_PropagateReceive)
				_RepParent._CurrentServiceState.IsPropagating = _RepParent._CurrentServiceState.IsPropagating | RepState.PropagateWay.InProgressIn;
			else
				_RepParent._CurrentServiceState.IsPropagating = _RepParent._CurrentServiceState.IsPropagating & ~RepState.PropagateWay.InProgressIn;

			if (_PropagateSend)
				_RepParent._CurrentServiceState.IsPropagating = _RepParent._CurrentServiceState.IsPropagating | RepState.PropagateWay.InProgressOut;
			else
				_RepParent._CurrentServiceState.IsPropagating = _RepParent._CurrentServiceState.IsPropagating & ~RepState.PropagateWay.InProgressOut;

			_RepParent._CurrentServiceState.ActionInProgress = _ActionWithParent;
		}

		/// <summary>
		/// Throws rather than returning null while no link exists, so callers fail fast instead of
		/// working on a missing client.
		/// </summary>
		public ApiClientsManager ApiManager
		{
			get { return (_RemoteRepLink != null) ? _RemoteRepLink.APIs : throw new Exception("Non connecté au service superviseur"); }
		}

		public RepClient.WebAPI WebAPI
		{
			get { return (_RemoteRepLink != null) ? _RemoteRepLink.WebAPI : throw new Exception("Non connecté au service superviseur"); }
		}

		/// <summary>
		/// Bit flags ClonePending and UpdatePending, each set for the duration of a database
		/// download or an update install and removed in a finally block.
		/// </summary>
		private RepState.SpecialAction _ActionWithParent;

		/// <summary>
		/// When set, an unknown-certificate error during connection registers the presented
		/// certificate and retries immediately instead of logging a connection error.
		/// </summary>
		public bool AutoValidCertificate;

		/// <summary>
		/// Carries expected outcomes (redirect, immediate reconnect, general stop) out of Login and
		/// Propagate up to the sync loop; Propagate rethrows it untouched so its generic handler
		/// never swallows it.
		/// </summary>
		class RepSoftException : Exception
		{
			public readonly RepSoftKind SoftError;
			public readonly VNWURL RedirectURL;

			public RepSoftException(RepSoftKind Kind)
			{
				this.SoftError = Kind;
			}
			public RepSoftException(VNWURL NewURL)
			{
				this.SoftError = RepSoftKind.Redirect;
				this.RedirectURL = NewURL;
			}

			public enum RepSoftKind
			{
				/// <summary>
				/// Raised when the parent answers that another address should be used; the sync
				/// loop rewrites the configured address list.
				/// </summary>
				Redirect,
                /// <summary>
                /// Permet d'enchainer la connexion pour envoyer les reliquats
                /// </summary>
                ImmediateReconnect,
				/// <summary>
				/// Makes the sync loop schedule the whole service to close after 5 seconds.
				/// </summary>
				GeneralStop
			}
		}

        [System.ComponentModel.TypeConverter(typeof(XmlConvertor<ModeRevueArgs>))]
		public class ModeRevueArgs : SerializableXml<ModeRevueArgs>
		{
			public Constantes.RepPriorities CurrentPriority;
			public ulong[] MaxOA;
			public ulong LOA;
            public int Done = 0;
            public int ToDo = 0;
            public int Sens = 0;
		}

        /// <summary>
        /// Read position in one local audit file being streamed to the parent; Position is the
        /// offset already handed over.
        /// </summary>
        class JETSyncInfo
        {
            public Int64 Position = 0;
            public string Fichier = "";
            public readonly System.IO.Stream Flux;

            public JETSyncInfo(string fichier, Int64 position = 0)
            {
                Fichier = fichier;
                Position = position;
                // Opened with shared read-write access so the file can keep being appended while
                // it is read, then moved to the resume offset.
                Flux = System.IO.File.Open(System.IO.Path.Combine(Fichier), System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
                Flux.Seek(Position, System.IO.SeekOrigin.Begin);
            }
        }

        /// <summary>
        /// Reset to null at each connection attempt, at disconnection and on any failed post, so
        /// the next JET synchronization asks the parent where to resume.
        /// </summary>
        private JETSyncInfo _JETSync = null;

        /// <summary>
        /// Outer loop of the sync thread: one pass per connection attempt, with a wait between
        /// attempts; it only ends on stop, on a fatal exception, or when Login returns false after
        /// installing an update.
        /// </summary>
        private void ThreadSynchro()
		{
            using (ProgressTraitment repSynchroTraitment = RepParent.CreateTraitment("Réplication".ToLString(), "rep-sync"))
			{
				try
				{
					// Short start-up pause before the first connection attempt.
					using (repSynchroTraitment.Doing("Attente démarrage"))
						Thread.Sleep(2000);

                    // Loads any review-mode state saved before the restart; until this runs,
                    // StartModeRevue has no container and does nothing.
                    _ModeRevueContainer = new PersistentData<ModeRevueArgs>(
                        _RepParent,
                        "review_mode",
                        null,
                        false
                    );

                    _ModeRevue = _ModeRevueContainer.Data;

                    try
                    {
                        // Early check that the SQL pool can hand out a connection; any failure is
                        // ignored here and surfaces later in Login.
                        using (repSynchroTraitment.Doing("Vérification liaison base"))
                        {
                            var buf = _RepParent.SqlPool.GetConnection(repSynchroTraitment);
                            _RepParent.SqlPool.Delock(buf);
                        }
                    }
                    catch { }

					// Becomes false when an update or database download fails, so retries keep the
					// failure text in LastConnectError instead of overwriting it with a
					// "downloading" status; reset to true after each successful login.
					bool logDownloads = true;

					while (!_stopping)
					{
						// During the purge-done step and during re-import or later steps (the
						// comparison depends on the enum order), every operation except this
						// thread's is blocked.
						if (_RepParent.SyncInProgress == RepDaemon.SyncBddStep.PurgeOK || _RepParent.SyncInProgress >= RepDaemon.SyncBddStep.ReImporting)
							Operation.BlockAllOpExceptThisThread(_RepParent.Environment.NUR, Thread.CurrentThread);

						_PropagateSend = false;
						_PropagateReceive = false;

						// Pour ne pas tout péter si pas connecté à un père
						int ReconnectionTimeOnEXit = RepParent.Config.RemoteConfiguration.SyncReconnectWait;

						_JETSync = null;
                        
                        IOLicence.MetricsManager.App.Collect("parent_url", _RepParent.Config.MasterAddresses == "" ? "auto" : _RepParent.Config.MasterAddresses);

                        using (repSynchroTraitment.Doing("{0}", _RepParent.Config.MasterAddresses))
						{
							VNWURL Connected = null;
							// A brand-new stream per attempt, so handlers and stats from a dropped
							// connection are not reused.
							_RemoteRepLink = new RepStream();
							try
							{
                                _RemoteRepLink.CertificateApprove += _RemoteRepLink_CertificateApprove;
								/*
								 * L'envoi de messages doit être interceptée pour propager event
								 */
								_RemoteRepLink.InterceptNotice("WANTREPSSTATUS",
									(NetworkLayer.Comm.VNWClient Client, string NoticeHead, string NoticeData) =>
									{
										ThreadPool.QueueUserWorkItem((object o) =>
										{
											try
											{
												Send(new ProgressTraitment("Propagation état".ToLString(), repSynchroTraitment), VNWPacket.BuildQuery("CTRLREP PUTREPSSTATUS " + NoticeData + " " + _RepParent.RepStatus));
											}
											catch { }
										});
										return true;
									});

								_RemoteRepLink.InterceptNotice("GRREPSTAT",
									(NetworkLayer.Comm.VNWClient Client, string NoticeHead, string NoticeData) =>
									{
										// Status responses are handed straight to the CTRLREP
										// command handler.
										Cmds.CmdCTRLREP.HandleRepsStatusResponse(repSynchroTraitment, _RepParent, NoticeData);
										return true;
									});

								_RemoteRepLink.InterceptNotice("CHK_UPDTS",
                                    (NetworkLayer.Comm.VNWClient Client, string NoticeHead, string NoticeData) =>
									{
										// The notice data is passed as the name of the update to
										// download.
										_RepParent.DownloadUpdate(repSynchroTraitment, NoticeData);
										return true;
									});

								// The stats collector is chosen by the network type the server
								// reports, so LAN and Internet traffic are counted separately.
								_RemoteRepLink.StatsCollector = new VNWLinkDuplexStats(
									_RepParent.GetStatAppropriateCollector(_RemoteRepLink.ServerCaps.TypeNetwork),
									LoadPack.Translate("Lien réplication parent")
								);

								// Tries the configured addresses and returns the one actually
								// reached; its host and port feed the web API, and the redirect
								// handler compares against it.
								Connected = _RemoteRepLink.OpenMultiHosts(repSynchroTraitment, _RepParent.Config.MasterAddresses);
                                
								var curService = _RemoteRepLink.CurrentService;

                                // This client only serves to derive the web service URI; the
                                // session id is supplied to the link's own web API after login.
                                var wapi = new WebAPI(Connected.Host, Connected.Port);
                                wapi.UpdateSessionId("");

                                _RemoteRepLink.APIs.Init(wapi.WebServiceURI);
                                _RemoteRepLink.APIs.SetCredentials(currentTrentCertificateFingerPrint: curService.CertificateFingerPrint);

                                /*
                                 * Login
                                 */
                                if (!Login(repSynchroTraitment, ref logDownloads))
                                    break;

								// Successful login: error text cleared, next-reconnect date set
								// back to its placeholder, and the pause flags reapplied to the
								// propagation flags before the state is published.
								LastConnectError = "";
								logDownloads = true;
								NextReconnectionDate = new DateTime(2000, 01, 01);
								_PropagateSend = !_SendingPaused;
								_PropagateReceive = !_ReceivingPaused;
								OnChangeState(repSynchroTraitment, 0);
								/*
								 * Connexion établie !!
								 */

								// On signale qu'on est utilisateur de la base
								_RepParent.SignalUsing(repSynchroTraitment);

								// Traitement propagation
								using (repSynchroTraitment.Doing("Propagation"))
									Propagate(repSynchroTraitment);
							}
							catch (logger.UEG_Exception e)
							{
                                // This specific error id, with automatic validation enabled,
                                // registers the presented certificate so the immediate retry
                                // passes the approval callback.
                                if (e.UError.IdErr == 0x2000_92 && AutoValidCertificate)
                                {
                                    repSynchroTraitment.Logs.Info("Le certificat présenté {0} est inconnu, ajout aux certificats reconnus", _RemoteRepLink.ServiceCertificate.Thumbprint);

                                    RepStream.ValidateCertificate(repSynchroTraitment, _RemoteRepLink.ServiceCertificate);

                                    ReconnectionTimeOnEXit = 0;
                                }
                                else
                                {
                                    repSynchroTraitment.Logs.Error(new logger.UEG_Exception(e, 0x2000_24));
                                    LastConnectError = e.Message;
                                }
                            }
							catch (RepSoftException rse)
                            {
                                if (rse.SoftError == RepSoftException.RepSoftKind.Redirect)
                                {
                                    repSynchroTraitment.Logs.Info("Le service n'a pas la bonne adresse, redirection...");
                                    if (rse.RedirectURL != null)
                                    {
                                        // Example: configured [A, B], connected to A, redirected
                                        // to C gives [C, B] and an immediate reconnect; redirected
                                        // to B instead gives [B] and the normal delay, since B was
                                        // already known.
                                        var oldURLs = _RepParent.Config.GetMasterAddressesList();
                                        var newURLs = new List<VNWURL>();
                                        bool found = false;

                                        foreach (var oldURL in oldURLs)
                                        {
                                            // Addresses are compared by their ToString(false)
                                            // form; the connected one is dropped unless it is
                                            // itself the redirect target.
                                            if (oldURL.ToString(false) == rse.RedirectURL.ToString(false))
                                                found = true;
                                            else if (oldURL.ToString(false) == Connected.ToString(false))
                                                newURLs.Add(oldURL);
                                        }

                                        foreach (var removeUrl in newURLs)
                                            oldURLs.Remove(removeUrl);

                                        if (!found) {
                                            oldURLs.Insert(0, rse.RedirectURL);

                                            ReconnectionTimeOnEXit = 0;
                                        }

                                        // The configuration is written only when something changed
                                        // and the joined address string differs from the current
                                        // one.
                                        if ((newURLs.Count > 0 || !found) && _RepParent.Config.MasterAddresses != RepConfig.IntoMasterAddressesString(oldURLs))
                                        {
                                            // on met à jour la config déja en mémoire pour ne pas se retrouver avec la même erreur lors d'une prochaine tentative de connexion
                                            _RepParent.Config.MasterAddresses = RepConfig.IntoMasterAddressesString(oldURLs);
                                            _RepParent.SaveConfig();
                                        }


                                    }
                                }
                                else if(rse.SoftError == RepSoftException.RepSoftKind.ImmediateReconnect)
                                {
                                    // si Master en mode ack resync n'accepte plus nos propagations
                                    // reconnexion immédiate pour envoi des datas
                                    ReconnectionTimeOnEXit = 0;
                                }
                                else if(rse.SoftError == RepSoftException.RepSoftKind.GeneralStop)
                                {
                                    // A general stop ends this attempt and schedules the whole
                                    // service to close after 5 seconds.
                                    _RepParent.PlanifyClose(repSynchroTraitment, 5);
                                }
                            }
                            catch (Exception e)
							{
								repSynchroTraitment.Logs.Error(new logger.UEG_Exception(e, 0x2000_24));
								LastConnectError = e.Message;
							}
							finally
							{
								// A link already down is only reported, keeping any more specific
								// error text; a link still up is closed here so no attempt leaves
								// it open.
								if ((_RemoteRepLink.LinkState & RepStream.StreamState.Connected) == 0)
								{
                                    if(LastConnectError == "")
									    LastConnectError = LoadPack.Translate("Déconnexion du service de réplication supérieur détectée!");
									repSynchroTraitment.Logs.Info("Déconnexion du service de réplication supérieur détectée!");
								}
								else
								{
									repSynchroTraitment.Logs.Debug("Fermeture du lien du service de réplication supérieur !");
									_RemoteRepLink.Close();
								}
                                
								// Resets per-session state in one place so the next attempt starts
								// with a fresh send supplier and no JET cursor.
								_SessionData = new RepRemoteSessionData(_RepParent);
								_PropagateSend = false;
								_PropagateReceive = false;
								_JETSync = null;
							}

							// while (Connected) ==> Donc déconnecté maintenant
							// On attend
							// reconnexion après SyncReconnectWait secondes en cas de déconnexion (si pas arret / pas reliquat)
							if (!_stopping && ReconnectionTimeOnEXit > 0)
							{
								_RepParent.SignalUsing(repSynchroTraitment);

								OnChangeState(repSynchroTraitment, ReconnectionTimeOnEXit);
                                NextReconnectionDate = DateTime.UtcNow.AddSeconds(ReconnectionTimeOnEXit);
								using (repSynchroTraitment.Doing("Attente de {0} secondes avant reconnexion", ReconnectionTimeOnEXit))
									WaitingOpConnectSync.WaitOne(ReconnectionTimeOnEXit * _OpSearchNb, false);
							}
							else
								OnChangeState(repSynchroTraitment, 0);
						}
					}
				}
				catch (Exception e)
				{
					// Any exception escaping a pass ends the thread after logging; the stop
					// message is logged in every case.
					repSynchroTraitment.Logs.Error(e);
				}
				finally
				{
					repSynchroTraitment.Logs.Info("Service arrêté!");
				}
			}
		}

        /// <summary>
        /// Approves only certificates previously registered through ValidateCertificate.
        /// </summary>
        private void _RemoteRepLink_CertificateApprove(RepStream Source, X509Certificate2 Certificate, OpenConfig Config, ref bool Approved)
        {
            Approved = RepStream.LookValidatedCertificate(Certificate);
        }

        /// <summary>
        /// Returns true once no anonymous or front-end session is online, or once more than 120 s
        /// have passed since DateWantClose; for example, starting at 10:00:00 and calling at
        /// 10:02:01 gives 121 s, which returns true even with terminals still connected.
        /// </summary>
        public bool CloseForResync(ProgressTraitment tt, DateTime DateWantClose, bool First)
        {
            var WaitMaxBeforeDisco = 120; // secondes
            var KickFrontEnd = (DateTime.Now - DateWantClose);

            // Terminal users are warned only on the first call of a wait, not on every loop turn.
            if (First)
            {
                tt.Logs.Info("Demande resynchronisation base sur celle du parent : attente fermeture terminaux...");
                RepParent.AlertFrontEnds(tt, LoadPack.StringFormat("La base va bientôt être invalidée, vous devez disposez de {0} pour vous déconnecter !", LoadPack.FormatDuration(TimeSpan.FromSeconds(WaitMaxBeforeDisco))));
                RepParent.AlertFrontEnds(tt, LoadPack.Translate("Après ce délai, vous serez déconnecté automatiquement !"));
            }

            if (RepParent.HowManyOnline(RepCommon.Utilitaires.SessionType.Anonymous |
                RepCommon.Utilitaires.SessionType.FrontEnd) == 0)
                return true;

            if (KickFrontEnd.TotalSeconds > WaitMaxBeforeDisco)
                return true;

            return false;
        }

		/// <summary>
		/// Runs one step of the review per call; Propagate calls it repeatedly while review mode is
		/// active, and the state is saved at the end of each step of phases 0 and 1.
		/// </summary>
		private void ReviewModePropagate(ProgressTraitment PropagateTraitment)
		{
			var oneDone = false;
			var Log = PropagateTraitment.Logs;

			if (_ModeRevue.Sens == 0)
			{
				using (var revueSent = PropagateTraitment.Doing("Ré-expédition des opérations"))
				{
					var conn = _RepParent.SqlPool.GetConnection(PropagateTraitment);
					try
					{
						if (_ModeRevue.ToDo == 0)
						{
							revueSent.SetProgress("Initialisation");
							// Indexed by the priority column, so stored priorities must lie
							// between 0 and the enum count minus one.
							_ModeRevue.MaxOA = new ulong[Enum.GetValues(typeof(Constantes.RepPriorities)).Length];
							new SQLDirectReader(conn, "SELECT priority, MAX(oa), COUNT(op_id) FROM operations GROUP BY priority")
							{
								DatasTraitment = (Reader, SqlDataResult) =>
								{
									while (SqlDataResult.DataReader.Read())
                                    {
										_ModeRevue.MaxOA[SqlDataResult.DataReader.GetInt32(0)] = Convert.ToUInt64(SqlDataResult.DataReader.GetValue(1));
										_ModeRevue.ToDo += SqlDataResult.DataReader.GetInt32(2);
                                    }
								}
							}.Execute(PropagateTraitment);
						}

						// hypothése
						// 20 cycles par seconde (en moyenne en fonctionnement normal)
						// 5 opérations rapatriées par cycle (12 max puis 7 min fonctionnement normal)
						// 100 opérations par seconde
						// donc pour chaque "ask" 1000 opérations ...
						List<PriorityOPID> opToScan = new List<PriorityOPID>();
						int nbOps = 0;
						ulong lastOA = 0;
						while (true)
						{
							revueSent.SetProgress("Recherche opérations de priorité {0} à envoyer", _ModeRevue.CurrentPriority.ReturnDescription());
							// Next batch of at most 1000 operations of the current priority above
							// the cursor; the third column is true only for operations with a
							// non-empty instruction, and only those are checked with the parent.
							new SQLDirectReader(conn,
								$"SELECT op_id, oa, (instruction <> '' AND instruction IS NOT NULL) FROM operations WHERE priority = '{(int)_ModeRevue.CurrentPriority}' AND oa > '{_ModeRevue.LOA}' ORDER BY priority, oa LIMIT {_OpSearchNb}"
							)
							{
                                DatasTraitment = (Reader, SqlDataResult) =>
                                {
                                    var lnbOps = 0;
									while (SqlDataResult.DataReader.Read())
									{
                                        lastOA = Convert.ToUInt64(SqlDataResult.DataReader.GetValue(1));
                                        // Rows come ordered by oa, so the first one past the
                                        // snapshot ends the batch; lastOA then holds that value,
                                        // and the next query for this priority returns nothing.
                                        if (lastOA > _ModeRevue.MaxOA[(int)_ModeRevue.CurrentPriority])
                                            break;

									    lnbOps++;
                                        if(SqlDataResult.DataReader.GetBoolean(2))
										    opToScan.Add(new PriorityOPID(_ModeRevue.CurrentPriority, Convert.ToUInt64(SqlDataResult.DataReader.GetValue(0))));
									}
									nbOps = lnbOps;
								}
                            }.Execute(PropagateTraitment);

							// An exhausted priority moves the cursor to the next one, back to oa
							// 0, until Low; an empty batch at Low leaves nbOps at 0 and ends phase
							// 0.
							if (nbOps == 0 && _ModeRevue.CurrentPriority < Constantes.RepPriorities.Low)
							{
								_ModeRevue.CurrentPriority += 1;
                                _ModeRevue.LOA = 0;
								continue;
							}
							break;
						}

						if (nbOps > 0)
						{
							oneDone = true;
							revueSent.SetProgress("Interrogation superviseur");
							var nonExistents = new List<ulong>();
							var message = new StringBuilder();
							// Builds "CHKJOBS chk" followed by each operation to check; the parent
							// replies in StrErr with the space-separated ids it does not have.
							message.Append("CHKJOBS");
							message.Append(" chk");
							foreach (var op in opToScan)
							{
								message.Append(" ");
								message.Append(op.ToString());
							}

							// Skips the query when no operation in the batch had an instruction.
							if (message.Length > ("CHKJOBS" + " chk").Length)
							{
								var AnswerList = Send(PropagateTraitment, VNWPacket.BuildQuery(message.ToString()));
								if (AnswerList.AnswerCode != RepProtocol.CommandOk)
									throw new RepException(AnswerList);

								foreach (var missingOpId in AnswerList.StrErr.Split(' '))
									if (missingOpId != "")
										nonExistents.Add(Convert.ToUInt64(missingOpId));

								AnswerList = null;
                                message = null;
								opToScan = null;

								if (nonExistents.Count > 0)
								{
									revueSent.SetProgress("Envoi opérations manquantes");
									foreach (var opToSent in nonExistents)
									{
										// Each missing operation is reloaded from the base and
										// pushed with the usual ADDJOB path; an id no longer
										// present is only warned about.
										var missingJob = RepJob.LoadFromBase(PropagateTraitment, conn, opToSent);
										if (missingJob != null)
										{
											using (PropagateTraitment.LogDoing("Opération {0} manquante", OpIdUtils.Format(opToSent)))
												_AddJob(PropagateTraitment, missingJob);
										}
										else
											Log.Warning("Opération n°{0} introuvable ?!", OpIdUtils.Format(opToSent));
									}
								}
							}
							_ModeRevue.Done += nbOps;
							if (_ModeRevue.Done > _ModeRevue.ToDo)
								_ModeRevue.ToDo = _ModeRevue.Done;

							// The cursor moves even when nothing was sent, so each call advances
							// by at most one batch.
							_ModeRevue.LOA = lastOA;
						}
					}
					finally
					{
						_RepParent.SqlPool.Delock(conn);
					}
				}

				// A call that found no batch in any priority switches to phase 1.
				if (!oneDone)
					// On va voir si l'on a pas des opérations manquantes
					_ModeRevue.Sens = 1;
			}
			else if (_ModeRevue.Sens == 1)
			{
				using (var revueSent = PropagateTraitment.Doing("Recherche des opérations manquantes"))
				{
					// Phase 1: the parent's operation list is compared with the local base, and
					// each operation missing locally is fetched and applied as if received with
					// SendForLog priority.
					var AnswerList = Send(PropagateTraitment, VNWPacket.BuildQuery("CHKJOBS list"));
					if (AnswerList.AnswerCode != RepProtocol.CommandOk)
						throw new RepException(AnswerList);

					List<ulong> nonExistents = null;
					var conn = _RepParent.SqlPool.GetConnection(PropagateTraitment);
					try
					{
						revueSent.SetProgress("Analyse");
						nonExistents = Cmds.CmdCHKJOBS.GetNonExistentOpList(PropagateTraitment, _RepParent, conn, AnswerList.StrErr);
					}
					finally
					{
						_RepParent.SqlPool.Delock(conn);
					}
					revueSent.SetProgress("Récupération opérations manquantes");
				
					foreach (ulong missingOps in nonExistents)
					{
						var cacheItem = new RepJobsSenderCacheItem
						{
							Priority = Constantes.RepPriorities.SendForLog,
							OpId = missingOps
						};

						oneDone = true;
						this._ProcessDistantJob(PropagateTraitment, cacheItem);
					}
				}

				// Repeats phase 1 until a pass finds nothing missing, then moves to phase 2.
				if (!oneDone)
					_ModeRevue.Sens = 2;
			}
			else if (_ModeRevue.Sens == 2)
			{
				// Phase 2 closes SQL connections, re-imports every operation under the ReImporting
				// step, republishes rules and planning, marks the status, clears the saved review
				// and forces an immediate reconnect.
				PropagateTraitment.Logs.Info("Mode revue terminé !");
				_RepParent.SqlPool.CloseConnections(PropagateTraitment);
				_RepParent.SyncInProgress = RepDaemon.SyncBddStep.ReImporting;
				var conn = _RepParent.SqlPool.GetConnection(PropagateTraitment);
				try
				{
					var result = new StringBuilder();
					TachesCron.RepostOperations.RepostAllOperations(PropagateTraitment, _RepParent.CreateEnvironment(), conn, result);
					_RepParent.SignalRepActions(PropagateTraitment, conn, Constantes.RepActions.PublishReplicationRegles | Constantes.RepActions.PublishPlanning);
					_RepParent.MarkReplicationStatus(PropagateTraitment, conn);
				}
				finally
				{
					_RepParent.SqlPool.Delock(conn);
				}
				_RepParent.SyncInProgress = RepDaemon.SyncBddStep.None;
				_ModeRevue = null;
				_ModeRevueContainer.Data = _ModeRevue;
				throw new RepSoftException(RepSoftException.RepSoftKind.ImmediateReconnect);
			}

			_ModeRevueContainer.Data = _ModeRevue;
		}
		/// <summary>
		/// Consumes a pending mark date: when a replicator id exists, a low-priority update writes
		/// the date into rcv_mark_all of that replicator row; the date is cleared either way so it
		/// is applied at most once.
		/// </summary>
		private void ControlRepMarkEnd(ProgressTraitment PropagateTraitment)
		{
			var repMark = _RepParent._RepMarkDate;
			if (repMark != null)
			{
				string replicateurUserId = _RepParent.Env.NoReplicateur;
				if (replicateurUserId != "")
				{
					using (PropagateTraitment.Doing("Marquage de fin de la réplication"))
					{
						var conn = _RepParent.SqlPool.GetConnection(PropagateTraitment);
						try
						{
							new Operation(new RepJob(
								new InstructionUpdate(
									"rep_replicateur",
									new Field("rcv_mark_all", repMark),
									replicateurUserId)))
							{
								Priority = Constantes.RepPriorities.Low
							}
								.TraitementOperation(PropagateTraitment, _RepParent.CreateEnvironment(), conn);
						}
						finally
						{
							_RepParent.SqlPool.Delock(conn);
						}
					}
				}

				_RepParent._RepMarkDate = null;
			}
		}
		/// <summary>
		/// Runs while connected and not stopping; each turn either sends one local operation,
		/// receives one remote operation, advances a resync step, or pings and idles up to 5 s.
		/// </summary>
		private void Propagate(ProgressTraitment PropagateTraitment)
		{
			var Log = PropagateTraitment.Logs;
			using (PropagateTraitment.Doing("Propagation"))
			{
					// Holds ASK, SND or RCV so an error log names the stage that failed.
					string command = "";
					if(_ModeRevue != null)
						Log.Info("Mode revue des opérations en cours !");
					while (!_stopping && (_RemoteRepLink.LinkState & RepStream.StreamState.Connected) > 0)
					{
						bool Done = false;

						var step = _RepParent.SyncInProgress;
						// en mode réliquat on ne demande plus d'opérations en retour
						bool WasReliquat = step == RepDaemon.SyncBddStep.SendReliquatRetard || step == RepDaemon.SyncBddStep.WaitTAClose || step == RepDaemon.SyncBddStep.SendReliquatFinal;

						try
						{
                            if (_ModeRevue == null)
                            {
                                if (_RepParent._RepMarkDate != null)
                                    ControlRepMarkEnd(PropagateTraitment);

                                command = "ASK";
                                RepJob job = null;
                                var jobToSend = RepJobsSenderCacheItem.Empty;
                                var jobAskResponse = RepJobsSenderCacheItem.Empty;

                                if (!_stopping && (_RemoteRepLink.LinkState & RepStream.StreamState.Connected) > 0)
                                {
                                    // Reliquat sending ignores the send pause, so remaining
                                    // operations leave even while sending is paused.
                                    if (WasReliquat || _PropagateSend)
                                        jobToSend = _SessionData.SendSupplier.Peek(PropagateTraitment, _RepParent);

                                    if (!WasReliquat && _PropagateReceive)
                                    {
                                        // No ask is made when the next local operation has
                                        // SendForLog priority.
                                        if(jobToSend.OpId == 0 || jobToSend.Priority != Constantes.RepPriorities.SendForLog)
                                            jobAskResponse = _AskJob(PropagateTraitment, jobToSend);
                                    }
                                }

                                if(jobToSend.OpId != 0)
                                {
                                    // Lower numeric priority wins; on a tie the local operation
                                    // goes first only when SendBeforeReceive is set. Example: send
                                    // at 2 and receive at 2 chooses send with the option on and
                                    // receive with it off.
                                    if ((jobAskResponse.OpId == 0) || (_RepParent.Config.RemoteConfiguration.SendBeforeReceive && jobToSend.Priority <= jobAskResponse.Priority)
                                            ||
                                        (!_RepParent.Config.RemoteConfiguration.SendBeforeReceive && jobToSend.Priority < jobAskResponse.Priority))
                                    {
                                        using (PropagateTraitment.Doing("Chargement du travail local {0}", OpIdUtils.Format(jobToSend.OpId)))
                                        {
                                            var conn = _RepParent.SqlPool.GetConnection(PropagateTraitment);
                                            try
                                            {
                                                job = RepJob.LoadFromBase(PropagateTraitment, conn, jobToSend.OpId);
                                                // An operation missing from the base is marked done
                                                // so it is not peeked again; one still flagged
                                                // WaitingSent is skipped this turn, which lets a
                                                // pending receive run instead.
                                                if (job == null)
                                                {
                                                    Log.Warning("Opération n°{0} introuvable ?!", OpIdUtils.Format(jobToSend.OpId));
                                                    _SessionData.SendSupplier.Done(PropagateTraitment, new PriorityOPID(jobToSend.Priority, jobToSend.OpId));
                                                }
                                                else if (((job.F & RepJobFlags.WaitingSent) == RepJobFlags.WaitingSent))
                                                    job = null;
                                            }
                                            finally
                                            {
                                                _RepParent.SqlPool.Delock(conn);
                                            }
                                        }
                                    }
                                }

                                if (job != null)
                                {
                                    command = "SND";
                                    _AddJob(PropagateTraitment, job);
                                    Done = true;
                                }
                                else if (jobAskResponse.OpId != 0)
                                {
                                    command = "RCV";
                                    _ProcessDistantJob(PropagateTraitment, jobAskResponse);
                                    Done = true;
                                }
                                else if (WasReliquat)
                                {
                                    if (step == RepDaemon.SyncBddStep.SendReliquatFinal)
                                    {
                                        _RepParent.SyncInProgress = RepDaemon.SyncBddStep.PurgeOK;
                                        if (_RepParent.StopAfterReliquatSended)
                                        {
                                            // Asks the parent for a backup before the general
                                            // stop.
                                            this.Send(PropagateTraitment, VNWPacket.BuildQuery("BACKUP"));
                                            throw new RepSoftException(RepSoftException.RepSoftKind.GeneralStop);
                                        }
                                        else
                                            throw new RepSoftException(RepSoftException.RepSoftKind.ImmediateReconnect);
                                    }

                                    PropagateTraitment.Logs.Info("Resynchronisation base : les reliquats ont tous été envoyés, attente fermeture des TA !");
                                    var isFirst = false;
                                    // The first turn records when the wait began; later turns keep
                                    // the same date so the 120 s limit counts from that point.
                                    if (step != RepDaemon.SyncBddStep.WaitTAClose)
                                    {
                                        isFirst = true;
                                        _LocalBaseSyncDate = DateTime.Now;
                                        _RepParent.SyncInProgress = RepDaemon.SyncBddStep.WaitTAClose;
                                    }

                                    // Once terminals are gone or the delay has expired, the final
                                    // reliquat step starts and front-end, reserved and compute
                                    // sessions are kicked so nothing new is written.
                                    if (CloseForResync(PropagateTraitment, _LocalBaseSyncDate, isFirst))
                                    {
                                        _RepParent.SyncInProgress = RepDaemon.SyncBddStep.SendReliquatFinal;
                                        _RepParent.AdministrativeKick(PropagateTraitment, RepClient.Constantes.RepBrokeReason.HandFront, SessionType.FrontEnd | SessionType.Reserved | SessionType.Compute);
                                    }
                                }

                                // Idle turn: PING keeps the link alive and any non-OK answer
                                // throws, which closes the link; then the thread sleeps up to 5 s
                                // unless WaitingOpQueueSync is set.
                                if (!Done)
                                {
                                    var pingResponse = _RemoteRepLink.Send(PropagateTraitment, VNWPacket.BuildQuery("PING"));
                                    if (pingResponse.AnswerCode != RepProtocol.CommandOk)
                                        throw new Exception(LoadPack.StringFormat("Erreur au maintient de la connexion, le service superviseur a répondu : {0} - {1}", pingResponse.AnswerCode, pingResponse.StrErr));

                                    WaitingOpQueueSync.WaitOne(5 * RepSynchro._OpSearchNb, false);
                                }
                            }
                            else
                            {
                                ReviewModePropagate(PropagateTraitment);
                            }
						}
						catch (IOException)
						{
							_RemoteRepLink.Close();
						}
						catch (RepSoftException)
						{
							throw;
						}
						catch (Exception ex)
						{
							// Any other error is logged with the stage name and closes the link,
							// ending this session.
							PropagateTraitment.Logs.Error(new UEG_Exception(ex, 0x2000_72, command));
							_RemoteRepLink.Close();
						}

                    }

					// The link is always closed when propagation ends, whatever stopped the loop.
					if (_RemoteRepLink != null)
						_RemoteRepLink.Close();
			}
		}

		/// <summary>
		/// The check outside the lock is only a shortcut; Start checks again under the mutex.
		/// </summary>
		public void AssureStarted(ProgressTraitment tt)
		{
			if (_SyncThread == null && _RepParent.Installed)
				Start(tt);
		}

        /// <summary>
        /// Walks the local audit subfolders and their files in sorted path order and returns the
        /// first file with no anchor, otherwise the file right after the anchor, crossing folder
        /// boundaries; for folders d1{a, b} and d2{c}, after b comes c, and after c comes null.
        /// </summary>
        private string SynchroJET_ProchainFichierApres(string apres_fichier = null)
        {
            var nfRoot = System.IO.Path.Combine(_RepParent.Config.ZonePath, "audit-nf525", "local");

            var needFileWasFound = apres_fichier == null || apres_fichier == "";

            foreach(var dir in System.IO.Directory.EnumerateDirectories(nfRoot).OrderBy(k => k))
            {
                foreach(var file in System.IO.Directory.EnumerateFiles(dir).OrderBy(k => k))
                {
                    if (needFileWasFound)
                        return file;
                    if (file == apres_fichier)
                        needFileWasFound = true;
                    continue;
                }
            }
            return null;
        }
		/// <summary>
		/// Matches on the file name only and returns the first match in sorted order, or null.
		/// </summary>
		private string SynchroJET_Chercher(string recherche)
		{
			var nfRoot = System.IO.Path.Combine(_RepParent.Config.ZonePath, "audit-nf525", "local");

			foreach (var dir in System.IO.Directory.EnumerateDirectories(nfRoot).OrderBy(k => k))
			{
				foreach (var file in System.IO.Directory.EnumerateFiles(dir).OrderBy(k => k))
				{
					if (recherche == System.IO.Path.GetFileName(file))
						return file;
					continue;
				}
			}
			return null;
		}

        /// <summary>
        /// Serializes JET synchronization runs so a single worker owns _JETSync at a time.
        /// </summary>
        object _SyncJETObj = new object();

        /// <summary>
        /// note : peut être appelé depuis la méthode de connexion, ce n'est donc pas réentrant ,on utilise par conséquent un thread de travail !
        /// </summary>
        internal void SynchroJET()
        {
            // Work is done on a pool thread because Login calls this method during connection;
            // waiting callers queue on the lock.
            ThreadPool.QueueUserWorkItem((o) =>
            {
                using (var tt = new ProgressTraitment(LString.From("Synchro JET"), null, ULog.AppLog.CreateLogOperation("sync-jet")))
                {
                    // pour se simplifier la tâche on ne fait qu'un seul traitement à la fois
                    // on en profite pour rester avec l'état d'avancement (_JETSync)
                    var step = tt.Step;
                    step.SetProgress("Attente fin synchro précédente");

                    lock (_SyncJETObj)
                    {
                        step.SetProgress("");

                        // on peut se retrouver dans le cas où le serveur a été déconnecté entre-temps
                        try
                        {
                            // The link may have dropped between queueing and taking the lock, in
                            // which case the run exits without doing anything.
                            if (!Connected)
                                return;

                            var link = _RemoteRepLink;
                            if (link == null)
                                return;

                            var sjet = _JETSync;
                            using (var pr = tt.Doing("Détermination du point d'arrêt"))
                            {
                                if (sjet == null)
                                {
                                    // The parent answers with a file name and an offset separated
                                    // by a tab; when both are present, sending resumes in the
                                    // matching local file at that offset.
                                    var lastSynchronized = link.WebAPI.GetString(tt, "Logs.RetrieveNF525JetPosition").Split('\t');
                                    if(lastSynchronized.Length > 1 && lastSynchronized[0] != "")
                                    {
                                        try
                                        {
                                            var chercheFichierLocal = SynchroJET_Chercher(lastSynchronized[0]);
                                            if (chercheFichierLocal == null)
                                                throw new System.IO.FileNotFoundException();
                                            sjet = new JETSyncInfo(chercheFichierLocal, Convert.ToInt64(lastSynchronized[1]));
                                            _JETSync = sjet;
                                        }
                                        catch(Exception ex)
                                        {
                                            // A missing or unreadable local file is only warned
                                            // about, and sending restarts from the first local
                                            // file.
                                            tt.Logs.Warning(ex, "positionnement archive à envoyer incorrecte");
                                        }
                                    }
                                    if(sjet == null)
                                    {
                                        var first = SynchroJET_ProchainFichierApres(null);
                                        if (first != null)
                                        {
                                            sjet = new JETSyncInfo(first);
                                            _JETSync = sjet;
                                        }
                                        else
                                        {
                                            // rien à envoyer
                                            return;
                                        }
                                    }
                                }
                            }

                            for (; ; )
                            {
                                // A file fully sent moves on to the next one in sorted order; with
                                // no next file the run ends, keeping the cursor so a later run
                                // continues where this one stopped.
                                if (sjet.Flux.Length <= sjet.Position) {
                                    var nf = SynchroJET_ProchainFichierApres(sjet.Fichier);
                                    if(nf == null)
                                    {
                                        break;
                                    }
                                    sjet = new JETSyncInfo(nf);
                                    _JETSync = sjet;
                                }
                                using (var pr = tt.Doing("Archivage JET {0} sur le TLR", System.IO.Path.GetFileName(sjet.Fichier)))
                                {
                                    try
                                    {
                                        // Posts the stream from the current offset along with the
                                        // file name and offset; afterwards, the stream's read
                                        // position becomes the new offset.
                                        link.WebAPI.Post(tt, "Logs.PropagateNF525", sjet.Flux, "filename", Path.GetFileName(sjet.Fichier), "position", sjet.Position.ToString());
                                    }
                                    catch
                                    {
                                        // Any failed post drops the cursor so the next run asks
                                        // the parent again instead of trusting a local offset.
                                        _JETSync = null;
                                        throw;
                                    }
                                    sjet.Position = sjet.Flux.Position;
                                }
                            }
                        }
                        catch(Exception ex)
                        {
                            // erreur de transmission ! -> pas besoin d'interrompre tout le système de réplication pour la synchro
                            tt.Logs.Warning(ex, "impossible d'archiver le JET auprès du parent");
                            // Transmission errors are only warned about; replication carries on
                            // without the JET synchronization.
                            return;
                        }
                    }
                }
            });
        }


		/// <summary>
		/// Replaces the local database with the parent's: asks the parent to build a backup,
		/// downloads it, restores it under exclusive SQL access, and always releases the lock,
		/// deletes the temporary archive and clears ClonePending.
		/// </summary>
		private void DownloadBase(ProgressTraitment downloadProgress, bool useProxy)
		{
			try
			{
				_ActionWithParent |= RepState.SpecialAction.ClonePending;
				OnChangeState(downloadProgress, 0);

				var archiveFileName = _RepParent.GetNewTmpFilename();

				SqlAccessLockContext lck = null;

				// Exclusive access keeps other SQL users out for the whole download and restore.
				lck = _RepParent.SqlPool.ObtainExclusiveAccess(downloadProgress, null, SqlMaintenanceOperation.Restore);
				try
				{
					using (var downloadStep = downloadProgress.Doing("Téléchargement de la base de données"))
					{
						downloadStep.SetProgress("construction jeu de sauvegarde");
						_RepParent.Announce(downloadProgress);

						try
						{
                            // The parent's replication API builds the backup and returns the
                            // archive name to fetch.
                            var reponse = ApiManager.GetApi<global::RepDaemon.Replication.Client.ClientReplication>().ReplicationPostBddSync(new global::RepDaemon.Replication.Api.Models.BddSyncOptions(), default(System.Threading.CancellationToken));

                            if (useProxy)
							{
                                downloadStep.SetProgress("via proxy");
								downloadProgress.Logs.Info("Utilisation du proxy pour le téléchargement");
                                // A null result from the proxy attempt falls back to a direct
                                // download.
                                if (WebAPI.TryDownloadFileWithSyncProxy(downloadProgress,
                                        _RepParent.Licence,
                                        reponse.ArchiveName,
                                        archiveFileName, true, 20) == null)
                                {
									downloadStep.SetProgress("direct (proxy non dispo)");
									downloadProgress.Logs.Info("Proxy non disponible, téléchargement direct...");
                                    WebAPI.DownloadFile(downloadProgress, reponse.ArchiveName, archiveFileName, true, 20);
                                }
							}
							else
							{
								downloadStep.SetProgress("direct");
                                WebAPI.DownloadFile(downloadProgress, reponse.ArchiveName, archiveFileName, true, 20);
                            }
						}
						catch (WebException ex)
						{
							var pageEx = ex.Response as HttpWebResponse;
							if (pageEx != null)
							{
								// Rewraps HTTP errors with the status code and description in the
								// message while keeping the same status and response.
								throw new WebException(LoadPack.StringFormat("Le serveur a renvoyé une erreur {0} : {1}", (int)pageEx.StatusCode, pageEx.StatusDescription), ex.InnerException, ex.Status, ex.Response);
							}
							throw;
						}
					}
					downloadProgress.Logs.Info("Téléchargement terminé !");
					using (downloadProgress.LogDoing("Déploiement de la base"))
					{
						lck.LockProgress = 33;
						if (!_RepParent.Config.IsMasterRep)
						{
                            // Gives the last-chance export a chance to save local data before the
                            // restore overwrites it.
                            var exp = new Utilitaires.LastChanceExport(_RepParent);
							if (exp.NeedExport())
								exp.Export(downloadProgress);
						}
                        Utilitaires.RestoreBdd.Restore(downloadProgress, _RepParent, archiveFileName, Utilitaires.RestoreBdd.RestoreTypes.Standard, false);
					}
				}
				finally
				{
					_RepParent.SqlPool.ReleaseExclusiveAccess(lck);
					if (File.Exists(archiveFileName))
						File.Delete(archiveFileName);
				}
			}
			catch (Exception ex)
			{
				// Every failure is wrapped in a generic "database synchronization" error that
				// keeps the original as the inner exception.
				throw new Exception(LoadPack.Translate("Erreur à la synchronisation de la base"), ex);
			}
			finally
			{
				try
				{
                    _ActionWithParent &= ~RepState.SpecialAction.ClonePending;
					OnChangeState(downloadProgress, 0);
				}
				catch { }
			}
		}

		/// <summary>
		/// Performs the full handshake on an already-opened link; returns true when propagation may
		/// start and false after an update was installed, and throws (plain or soft exceptions) for
		/// every other outcome.
		/// </summary>
		private bool Login(ProgressTraitment LoginTraitment, ref bool logDownloads)
		{
			// Key exchange comes first so the login packets that follow can be encrypted.
			_RemoteRepLink.ExchangeDESKey(LoginTraitment);

			_SessionData = new RepRemoteSessionData(_RepParent);

			RepMessage Answer;
			var Params = new InterRepLoginParams();
			Params.HostName = _RepParent.Config.HostName;
			Params.Port = _RepParent.Config.ListenPort;

			try
			{
				// The boot tag is read through an emergency connection; an unreadable base aborts
				// login, and an empty tag is rejected just below.
				var conn = _RepParent.SqlPool.GetEmergencyConnection(LoginTraitment);
				try
				{
					Params.BDDTag = _RepParent.GetInternalValue(InternalDataTypes.TagBoot);
                }
                finally
				{
					_RepParent.SqlPool.Delock(conn);
				}
			}
			catch (Exception ex)
			{
				throw new Exception(LoadPack.Translate("Base de données inaccessible, connexion au service de réplication impossible"), ex);
			}

			Params.NUR = _RepParent.Environment.NUR;
            Params.LicenceSign = _RepParent.Licence.LicenceID;
            Params.LicenceMD5 = _RepParent.Licence.LicenceMD5;

            if (Params.BDDTag == "")
				throw new Exception(LoadPack.Translate("Connexion SQL inexistante, impossible de se connecter au service superviseur sans base de données accessible !"));

			// Only the public certificate is sent; the private key later answers the challenge.
			Params.Certificat = Convert.ToBase64String(_RepParent.ServiceCertificate.Export(X509ContentType.Cert));

			VNWPacket commandToSend = VNWPacket.BuildQuery("REPLOGIN", Params.ToXml());

			Answer = _RemoteRepLink.Send(LoginTraitment, commandToSend);

			if (Answer.AnswerCode != RepProtocol.CommandOk)
			{
                // An unlicensed answer first switches to the final reliquat step and throws, so
                // the next session sends the remaining operations; when already in that step it
                // schedules the service to close, then still throws below.
                if(Answer.AnswerCode == RepProtocol.ReplicationUnlicenced)
                {
                    if (_RepParent.SyncInProgress != RepDaemon.SyncBddStep.SendReliquatFinal)
                    {
                        LoginTraitment.Logs.Info("Ce service est désactivé : comdamnation des accès et extinction.");
                        _RepParent.SyncInProgress = RepDaemon.SyncBddStep.SendReliquatFinal;
                        throw new Exception(Answer.AnswerCode.ToString() + " - " + Answer.StrErr);
                    }
                    else
                    {
                         _RepParent.PlanifyClose(LoginTraitment);
                    }
                }
                // The parent names another host in StrErr; it becomes a redirect URL that the sync
                // loop puts into the address list.
                if (Answer.AnswerCode == RepProtocol.ReconnectHereInstead)
					throw new RepSoftException(VNWURL.FromString("null://" + Answer.StrErr));
				else
					throw new Exception(Answer.AnswerCode.ToString() + " - " + Answer.StrErr);
			}

			// The second data string is the challenge, resolved with the service certificate's RSA
			// private key and returned with REPPASS.
			var resp = Answer.StringDatas[1];
			var cryptedResponse = VNWAuthChallengeResponse.ResolveChallenge((System.Security.Cryptography.RSACryptoServiceProvider)((X509Certificate2)_RepParent.ServiceCertificate).PrivateKey, resp);

			var PassCommand = VNWPacket.BuildQuery("REPPASS", cryptedResponse);
			Answer = _RemoteRepLink.Send(LoginTraitment, PassCommand);
			if (Answer.AnswerCode != RepProtocol.CommandOk)
				throw new Exception(Answer.AnswerCode.ToString() + " - " + Answer.StrErr);

			// Récup NUR, Nom
			RepExchangeInfos RemoteConfig = null;
			try
			{
				// The second answer carries the parent's identity, replication map and web session
				// id; a parse failure is only warned about, leaving RemoteConfig null.
				RemoteConfig = SerializableXml<RepExchangeInfos>.LoadFromXMLWithError(Answer.StrErr);

				_SessionData.RemoteNUR = RemoteConfig.RemoteNUR;
				_SessionData.RemoteServiceName = RemoteConfig.ServiceName;
				_SessionData.SendSupplier.RemoteMap = RepMap.CreateFromString(RemoteConfig.ReplicationMap);
				// Starts the received-id tracking at the highest id the parent's map records for
				// the parent's own NUR.
				_SessionData.LastIDReceived = _SessionData.SendSupplier.RemoteMap.GetMaxIDForNUR(_SessionData.RemoteNUR);
                _RemoteRepLink.WebAPI.UpdateSessionId(RemoteConfig.WebAccessSessionID);

                _RemoteRepLink.APIs.SetCredentials(RemoteConfig.WebAccessSessionID, _RemoteRepLink.CurrentService.CertificateFingerPrint);
            }
			catch (Exception ex)
			{
				LoginTraitment.Logs.Warning(ex);
			}

			// A licence pushed by the parent is saved, reloaded and applied, and replication
			// sessions below this one are kicked so they pick it up; each failure here is only
			// logged.
			if(RemoteConfig != null && RemoteConfig.UseThisLicence != null && RemoteConfig.UseThisLicence != "")
            {
                try
                {
                    Cmds.CmdINSTALL.SaveLicenceToDisk(_RepParent, _RepParent.Environment.NUR, RemoteConfig.UseThisLicence, _RepParent.Environment.GetSign());
                }
                catch (Exception ex)
                {
                    LoginTraitment.Logs.Error(ex, "Impossible de mettre à jour le fichier de licence");
                }

                try
                {
                    _RepParent.LoadLicence(LoginTraitment);
                    _RepParent.StartServices();

                    try
                    {
                        var conn = _RepParent.SqlPool.GetConnection(LoginTraitment);
                        try
                        {
                            _RepParent.LoadTokens(LoginTraitment, conn);
                            _RepParent.SetMaximumSlots(_RepParent.Config);
                        }
                        finally
                        {
                            _RepParent.SqlPool.Delock(conn);
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(LoadPack.Translate("Base de données inaccessible, renouvellement de la licence impossible"), ex);
                    }

                    try
                    {
                        _RepParent.AdministrativeKick(LoginTraitment, RepClient.Constantes.RepBrokeReason.TerminalsChangeLicence, SessionType.Replication);
                    }
                    catch(Exception ex)
                    {
                        LoginTraitment.Logs.Warning(ex, "Erreur lors de la déconnexion des services de réplication sous-jacent pour propager une nouvelle licence");
                    }
                }
                catch(Exception ex)
                {
                    LoginTraitment.Logs.Warning(ex, "Impossible de réinitialiser la licence");
                }
            }

			// Rejects a negative remote NUR and a parent whose NUR equals this service's own.
			if (_SessionData.RemoteNUR < 0)
				throw new UEG_Exception(0x2000_1F);

			if (_SessionData.RemoteNUR == _RepParent.Environment.NUR)
				throw new UEG_Exception(0x2000_75);

			LoginTraitment.Logs.Info("Connecté à {0} (NUR {1})", _SessionData.RemoteServiceName, _SessionData.RemoteNUR);

			// Vérifier les versions : Synchro DLL : pas sur la version dans le package, mais sur celle actuelement connetéeOn doit synchro des 2 répertoires !
			var NeedCloneToTravel = false;

			// A parent older than this service is refused; a newer parent forces an update install
			// before any replication.
			var remoteProductRevision = Version.Parse(_RemoteRepLink.CurrentService.ProductRevision);
			if (remoteProductRevision != LoadPack.ProductVersion)
			{
				if (remoteProductRevision.CompareTo(LoadPack.ProductVersion) < 0)
				{
                    LoginTraitment.Logs.Warning("Ce service est d'une génération plus récente que le service superviseur !");
                    throw new UEG_Exception(0x2000_8F, LoadPack.ProductVersionToString(), _RemoteRepLink.CurrentService.ProductRevisionToString);
                }

                LoginTraitment.Logs.Warning("Le service superviseur est d'une génération plus récente que ce service !");
				NeedCloneToTravel = true;
			}

			if (NeedCloneToTravel)
			{
				using (var updateStep = LoginTraitment.LogDoing("Mise à jour du service de réplication"))
				{
					try
					{
						_ActionWithParent |= RepState.SpecialAction.UpdatePending;
						OnChangeState(LoginTraitment, 0);

						var status = LoadPack.Translate("Téléchargement des fichiers de mises à jour...");
						updateStep.SetProgress("Téléchargement des fichiers");
						if (logDownloads)
							LastConnectError = status;

                        _RepParent.PurgesUpdates(LoginTraitment, remoteProductRevision);

						// A pre-staged archive in next-update is moved into updates with its .acl
						// file; otherwise it is downloaded, from the Internet first then from the
						// parent on an Internet link, and from the parent only on a LAN link.
						string source = RepParent.Config.ZonePath + "next-update" + Path.DirectorySeparatorChar + "polaris_" + _RemoteRepLink.CurrentService.ProductRevision + ".zip";
						string destination = RepParent.Config.ZonePath + "updates" + Path.DirectorySeparatorChar + "polaris_" + _RemoteRepLink.CurrentService.ProductRevision + ".zip";

						if (!File.Exists(destination))
						{
							if (File.Exists(source))
							{
								File.Move(source, destination);
								try
								{
									File.Move(source + ".acl", destination + ".acl");
                                }
								catch { }
							}
							else
							{
								destination = RepParent.Config.ZonePath + "updates/polaris_" + _RemoteRepLink.CurrentService.ProductRevision + ".zip";
								if (_RemoteRepLink.ServerCaps.TypeNetwork == VNWTypeNetPath.Internet)
								{
									try
									{
                                        if(!_RepParent.DownloadUpdate(LoginTraitment, "polaris_" + _RemoteRepLink.CurrentService.ProductRevision + ".zip"))
                                            throw new Exception("404");

                                        // On essaye sur Internet en premier vu qu'on à accès avec ce lien (si pas en LAN)
                                    }
									catch (Exception ex)
									{
										LoginTraitment.Logs.Warning(ex, "Archive non disponible sur Internet, rapatriement de l'archive via service de réplication superviseur...");
										try
										{
											_RemoteRepLink.DownloadFile(
                                                LoginTraitment,
                                                "updates/polaris_" + _RemoteRepLink.CurrentService.ProductRevision + ".zip",
											    RepParent.Config.ZonePath + "updates",
                                                true, 10);
                                        }
										catch (Exception fileNotFoundException)
										{
											LoginTraitment.Logs.Warning(fileNotFoundException, "Archive non disponible sur le service de réplication parent, rapatriement de l'archive via internet...");
										}
									}
								}
								else
								{
									try
									{
										_RemoteRepLink.DownloadFile(
                                            LoginTraitment,
                                            "updates/polaris_" + _RemoteRepLink.CurrentService.ProductRevision + ".zip",
                                            RepParent.Config.ZonePath + "updates",
                                            true, 10);
                                    }
									catch (Exception fileNotFoundException)
									{
										LoginTraitment.Logs.Warning(fileNotFoundException, "Archive non disponible sur le service de réplication parent, rapatriement de l'archive via internet...");
									}
								}
							}
							// Marque le fichier 
                            Utilitaires.GestionMiseAJour.PrepareACLForUpdate(destination);
						}

                        var parentReplic = new RepGestionBase.ContexteReplicateur(LoginTraitment, _RepParent.CreateEnvironment());
                        // Install failure throws, which also sets logDownloads false so later
                        // retries keep that error in LastConnectError.
                        if (!_RepParent.InstallUpdates(
                                parentReplic,
                                30000,
                                true))
                            throw new Exception(LoadPack.Translate("Le service n'a pas les archives de mise à jour, impossible de mettre à jour !"));

					}
					catch
					{
						logDownloads = false;
						throw;
					}
					finally
					{
                        _ActionWithParent &= ~RepState.SpecialAction.UpdatePending;
                        OnChangeState(LoginTraitment, 0);
					}
				}
                // Tells the sync loop to stop after the update was installed.
                return false;
 			}
			else
			{
				// An advertised release that is not present yet is downloaded on a separate thread
				// without delaying login.
				if (_RemoteRepLink.CurrentService.ReleaseToInstall != "" &&
					!_RepParent.HaveUpdate(_RemoteRepLink.CurrentService.ReleaseToInstall))
				{
					new Thread(() =>
					{
						using (ProgressTraitment updateReplicationTraitment = _RepParent.CreateTraitment("Mise à jour".ToLString(), "update"))
							_RepParent.DownloadUpdate(updateReplicationTraitment, _RemoteRepLink.CurrentService.ReleaseToInstall);
					}).Start();
				}

				// A resync is needed when the parent asks for it or for a reload, when a purge has
				// just completed, when no profile exists locally, or when the base is not marked
				// fully restored.
				bool needSync =
					(RemoteConfig.Actions & (RepActions.NeedSyncDB | RepActions.ReloadDB)) > 0 // envoi commande sur le serveur par le serveur
					;

				if (_RepParent.SyncInProgress == RepDaemon.SyncBddStep.PurgeOK // accepter que la synchro avec le pére soit en cours pour pouvoir choisir cette base
					|| (RemoteConfig.Actions & RepActions.ReloadDB) == RepActions.ReloadDB)
				{
					LastChanceExport exp = new LastChanceExport(_RepParent);
					// Disables the last-chance export next time when the local base is knowingly
					// discarded.
					exp.DontDoExportNextTime();
                    needSync = true;
				}

				if (needSync == false)
				{
					/* Test des profils : s'il n'y a plus de profils : copie nécessaire */
					try
					{
						int profLocalCount = 0;
						var conn = _RepParent.SqlPool.GetEmergencyConnection(LoginTraitment);
						try
						{
							new SQLDirectReader(conn, "SELECT * FROM profil")
							{
								DatasTraitment = (Reader, SqlDataResult) =>
								{
									while (SqlDataResult.DataReader.Read())
										profLocalCount++;
								}
							}
							.Execute(LoginTraitment);

							// Zero profiles means a resync only when the connector answers a test;
							// otherwise the connections are reset and login fails.
							if (profLocalCount == 0)
							{
								if (_RepParent.SqlPool.TestConnector(LoginTraitment, conn))
								{
									LoginTraitment.Logs.Critical(new Exception(LoadPack.Translate("Aucun profil trouvé !!!")));

									needSync = true;
								}
								else
								{
									_RepParent.SqlPool.CloseConnections(LoginTraitment);
									throw new Exception(LoadPack.Translate("Connecteur SQL dans un état instable !! Réinitialisation !!"));
								}
							}
						}
						finally
						{
							_RepParent.SqlPool.Delock(conn);
						}
					}
					catch (Exception e)
					{
						// Errors are rethrown unless a resync was already decided, which takes
						// over anyway.
						if (needSync == false)
							throw e;
					}
				}

                if (!needSync)
                {
                    if (!_RepParent.SqlPool.IsBaseOkay)
                    {
                        LoginTraitment.Logs.Warning("La base de données n'a visiblement pas été entièrement restaurée, il est nécessaire de la remettre à jour depuis le service parent !!");
                        needSync = true;
                    }
                }

                if (needSync)
				{
					LoginTraitment.Logs.Warning("La base locale doit être remplaçée par celle du parent !");
                    var lockEmerg = _RepParent.SqlPool.GetEmergencyConnection(LoginTraitment);
                    try
                    {
                        using (var emerComm = new RepGestionBase.ContexteReplicateur(LoginTraitment, _RepParent.CreateEnvironment(), lockEmerg))
                        {
                            // Writes "need-download" into the boot tag before the download begins.
                            _RepParent.SetInternalValue(emerComm, InternalDataTypes.TagBoot, "need-download");
                        }
                    }
                    finally
                    {
                        _RepParent.SqlPool.Delock(lockEmerg);
                    }

                    _RepParent.SyncInProgress = RepDaemon.SyncBddStep.Finishing;

                    // Starts a review so that, after the restore, local operations are rechecked
                    // against the parent.
                    this.StartModeRevue(LoginTraitment);

                    if (logDownloads)
						LastConnectError = LoadPack.Translate("Téléchargement de la base de données du parent...");

					using (LoginTraitment.LogDoing("Resynchronisation de la base de données"))
					{
						try
						{
							this.DownloadBase(LoginTraitment, RemoteConfig.UseProxySync);
						}
						catch (WebException ex) when ((ex.Response is System.Net.HttpWebResponse) && ((System.Net.HttpWebResponse)ex.Response).StatusCode == System.Net.HttpStatusCode.ServiceUnavailable)
                        {
							// A 503 from the parent means the backup is still being built: it
							// waits 2 minutes, cancelably, then reconnects at once.
							using (LoginTraitment.LogDoing("La base de données est en préparation sur le service superviseur, attente de 2 minutes..."))
                                LoginTraitment.CancelableSleep(120 * 1000);

							throw new RepSoftException(RepSoftException.RepSoftKind.ImmediateReconnect);
						}
                        catch(Exception ex)
                        {
							logDownloads = false;
                            throw ex;
                        }

					}
					LoginTraitment.Logs.Info("Reconnexion demandée...");
					// After a successful restore the session is dropped and reopened immediately
					// on the new base.
					throw new RepSoftException(RepSoftException.RepSoftKind.ImmediateReconnect);
				}

				/*
                /* Envoi à l'autre de mon replicateur binaire
                /* 
				/* */
				Answer = _RemoteRepLink.Send(LoginTraitment, VNWPacket.BuildQuery("PUBLISHREPMAP", _RepParent.LocalReplicationMap.SaveToString()));
				if (Answer.AnswerCode != RepProtocol.CommandOk)
					throw new Exception(Answer.AnswerCode.ToString() + " - " + Answer.StrErr);

				// Called after the map is published and before resync acknowledgements are sent.
				_RemoteRepLink.StartReplicateLogs();

				if ((RemoteConfig.Actions & (RepActions.NeedResync | RepActions.NeedRepair)) != 0)
				{
					string Actions = "";

					// A requested resync is only honoured when no other sync step is running; it
					// starts the reliquat sequence handled in Propagate.
					if ((RemoteConfig.Actions & RepActions.NeedResync) == RepActions.NeedResync
						&& _RepParent.SyncInProgress == RepDaemon.SyncBddStep.None)
					{
						LoginTraitment.Logs.Info(LoadPack.Translate("Une resynchronisation locale a été demandée !"));
						_RepParent.SyncInProgress = RepDaemon.SyncBddStep.SendReliquatRetard;
						Actions += " syncing";
					}

					if ((RemoteConfig.Actions & RepActions.NeedRepair) == RepActions.NeedRepair)
						Actions += " repairing";

					// The parent is told which of syncing and repairing was accepted, and the
					// repair runs only after that acknowledgement.
					Answer = _RemoteRepLink.Send(LoginTraitment, VNWPacket.BuildQuery("ACKRESYNC", Actions));
					if (Answer.AnswerCode != RepProtocol.CommandOk)
						throw new Exception(Answer.AnswerCode.ToString() + " - " + Answer.StrErr);

					// Et on y va

					if ((RemoteConfig.Actions & RepActions.NeedRepair) == RepActions.NeedRepair)
						_RepParent.RepairRep(LoginTraitment, true);
				}


                // Runs in the background, so login does not wait for the audit files.
                SynchroJET();

				return true;
			}
		}

		#region Gestion travaux

		/// <summary>
		/// Pushes one local operation with ADDJOB using the job's own encryption; OK and
		/// already-known mark it done, censorship replaces the remote map from StrErr and marks it
		/// done, and any other answer throws, leaving it queued. The size shown is integer
		/// kilobytes, so 3000 bytes shows 2.
		/// </summary>
		private void _AddJob(ProgressTraitment JobTraitment, RepJob Job)
		{
			using (JobTraitment.Doing("Envoi travail {0} ({1} ko.)", Job.ToString(), Job.InstructionSize / 1024))
			{
				var PushJobToParentCommand = VNWPacket.BuildQuery("ADDJOB", Job.ToXml());
				PushJobToParentCommand.SetEncryption(Job.RS);

				var addJobRep = _RemoteRepLink.Send(JobTraitment, PushJobToParentCommand);

				_RepParent.RepStats.NbOpPushedToParent.Collect(1, PushJobToParentCommand.Data.Length);

				switch (addJobRep.AnswerCode)
				{
					case RepProtocol.CommandOk:
					case RepProtocol.ReplicationAlreadyKnown:
						_SessionData.SendSupplier.Done(JobTraitment, new PriorityOPID(Job.Priority, Job.Id));
						break;
					case RepProtocol.ReplicationWithCensorship:
						_SessionData.SendSupplier.RemoteMap = RepMap.CreateFromString(addJobRep.StrErr);
						_SessionData.SendSupplier.Done(JobTraitment, new PriorityOPID(Job.Priority, Job.Id));
						break;
					default:
						throw new RepException(addJobRep);
				}
			}
		}

		/// <summary>
		/// Sends "ASKJOB priority [last integrated op]", the priority being Logs when nothing waits
		/// to be sent, else that operation's priority; the acknowledgement is cleared only after an
		/// OK answer, and an empty answer means nothing to receive.
		/// </summary>
		private RepJobsSenderCacheItem _AskJob(ProgressTraitment JobTraitment, RepJobsSenderCacheItem JobWaitingToBeSent)
		{
			using (JobTraitment.Doing("Récupération du n° de la prochaine opération à recevoir"))
			{
				var askJobCommand = new StringBuilder();
				askJobCommand.Append("ASKJOB ");

				// Initialiser avec la priorité la plus basse par défaut
				if (JobWaitingToBeSent.OpId == 0)
					askJobCommand.Append(((int)Constantes.RepPriorities.Logs).ToString());
				else
					askJobCommand.Append(((int)JobWaitingToBeSent.Priority).ToString());

				if (_SessionData.OpIdReceivedUpdate.OpId != 0)
				{
					askJobCommand.Append(" ");
					askJobCommand.Append(_SessionData.OpIdReceivedUpdate.ToString());
				}

				var askJob = VNWPacket.BuildQuery(askJobCommand.ToString());
				askJob.SetEncryption(VNWCrypting.None);

				var queryResult = _RemoteRepLink.Send(JobTraitment, askJob);
				if (queryResult.AnswerCode == RepProtocol.CommandOk)
				{
					_SessionData.OpIdReceivedUpdate = PriorityOPID.Empty;

					var receivedJob = RepJobsSenderCacheItem.Empty;
					if (queryResult.StrErr != "")
						receivedJob = new RepJobsSenderCacheItem(queryResult.StrErr);

					if (receivedJob.OpId == 0)
					{
						return receivedJob;
					}

					// Records the received id in the remote map under its priority and origin NUR.
					_SessionData.SendSupplier.RemoteMap[receivedJob.Priority, OpIdUtils.NUR(receivedJob.OpId)] = OpIdUtils.ID(receivedJob.OpId);
					return receivedJob;
				}

				throw new RepException(queryResult);
			}
		}

		/// <summary>
		/// Fetches one operation with RETRJOB, deserializes it and applies it as a distant
		/// operation; both success and non-overload failures (saved as operation errors) set the
		/// acknowledgement for the next ASKJOB, while a database overload throws without
		/// acknowledging.
		/// </summary>
		private void _ProcessDistantJob(ProgressTraitment JobTraitment, RepJobsSenderCacheItem Op)
		{
			using (var processDistantJob = JobTraitment.Doing("Récupération de l'opération {0}:{1} ({2} ko.)", Op.Priority.ReturnDescription().Substring(0,2).ToUpper(), OpIdUtils.Format(Op.OpId), Op.Size))
			{
				processDistantJob.SetProgress("Réception");
				var retrieveJobCommand = VNWPacket.BuildQuery("RETRJOB", Op.OpId.ToString());
                retrieveJobCommand.SetEncryption(VNWCrypting.None);

				var retrieveJobAnswer = _RemoteRepLink.Send(JobTraitment, retrieveJobCommand);

				RepJob receivedJob = null;
				if (retrieveJobAnswer.AnswerCode == RepProtocol.CommandOk)
				{
					processDistantJob.SetProgress("Décodage");
					try
					{
						receivedJob = SerializableXml<RepJob>.LoadFromXMLWithError(retrieveJobAnswer.StrErr);

						if (receivedJob == null)
						{
							throw new NotSupportedException(LoadPack.Translate("Valeur vide !"));
						}
					}
					catch (Exception ex)
					{
						throw new Exception(LoadPack.Translate("Impossible de désérialiser le travail qui vient d'être téléchargé du service superviseur !"), ex);
					}
				}
				else
				{
					throw new RepException(retrieveJobAnswer);
				}

				// Donc receivedJob n'est pas null
				var beginApply = DateTime.Now;
				var endApply = DateTime.Now;
				try
				{
					// travail reçu du maître
					var env = _RepParent.CreateEnvironment();

					processDistantJob.SetProgress("Intégration (attente base)");
					var conn = _RepParent.SqlPool.GetConnection(JobTraitment);
					try
					{
						processDistantJob.SetProgress("Intégration");

						new Operation(receivedJob).TraitementOperation(JobTraitment, env, conn, RepGestionBase.Replication.RepJob.OperationWay.Distance);

						// On le marque comme étant reçu
						endApply = DateTime.Now;
						_SessionData.OpIdReceivedUpdate = new PriorityOPID(receivedJob.Priority, receivedJob.Id);
					}
					catch (Exception ex)
					{
						endApply = DateTime.Now;
						if (!(_RepParent.SqlPool).IsSGBDMOverloaded(ex))
						{
							JobTraitment.Logs.Warning(ex);
							_RepParent.SaveOperationErr(JobTraitment, receivedJob, env, conn, ex);
							_SessionData.OpIdReceivedUpdate = new PriorityOPID(receivedJob.Priority, receivedJob.Id);
						}
						else
							throw new Exception(LoadPack.Translate("Surcharge détectée de base de données lors de la mise à jour de l'opération, le SGBDM a l'air trop occupé !"), ex);
					}
					finally
					{
                        _RepParent.SqlPool.Delock(conn);
					}
				}
				finally
				{
					// L'intégration est terminé à ce niveau là
					_RepParent.RepStats.NbOpReceivedFromParent.Collect(1, Op.Size * 1024);
					_RepParent.RetainReplicationCharge(JobTraitment, endApply - beginApply);
				}
			}
		}
		#endregion

		#region Méthodes accessibles de l'extérieur
		/// <summary>
		/// Runs the query over the parent link when it exists and has any state bit set; returns
		/// null otherwise.
		/// </summary>
		public RepGestionBase.Utilitaires.LiveQuery.LiveResults LiveQuery(ProgressTraitment QueryTraitment, RepGestionBase.Utilitaires.LiveQuery Query)
		{
			if (_RemoteRepLink != null && _RemoteRepLink.LinkState > 0)
			{
				return Query.Query(QueryTraitment, _RemoteRepLink);
			}
			return null;
		}
		#endregion
	}
}
