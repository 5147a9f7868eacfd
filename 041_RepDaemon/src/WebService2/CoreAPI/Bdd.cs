/*
 * Web API for database work: per-service sync archives, full backups and maintenance. Sync derives
 * an archive name from the licence, NUR and the service's store groups. If that archive is
 * missing, it starts one background build and answers 503 until the file exists. The build makes
 * or reuses a shared master archive, then copies it while keeping only this service's stock and
 * customer SQL entries. Backup and maintenance allow one run at a time, each through its own lock
 * and in-progress field. Those fields are cleared in finally blocks so a failure never blocks
 * later calls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using EmbeddedHttpServer.Utils;
using EmbeddedHttpServer.Core;
using LoadResources;
using logger.Chiffrement;
using RepClient;
using RepClient.Constantes;
using RepClient.Utilitaires;
using RepDaemon.TachesCron;
using RepDaemon.Utilitaires;
using RepGestionSQL;
using RepGestionBase;
using TemplateObjet;
using WebServiceCore.API;
using InfosReaders;
using norteRo.Metier.BaseSetup;

namespace RepDaemon.WebService2.CoreAPI
{
	public class Bdd : IPHCAPI
	{
		/// <summary>
		/// Handed to the caller at once and then updated by the background backup's progress
		/// events, so GetCurrentBackup can report live progress.
		/// </summary>
		public class BackupResponse
		{
			public string IdProcessus;
			public string NomArchive;
			public int Done;
			public string Doing = "Initialisation";
		}

		/// <summary>
		/// Shared across all Sync calls, so only one archive build runs at a time whatever service
		/// asked.
		/// </summary>
		private bool _PreparingSync = false;
		private readonly object _BddSyncSync = new object();
		private readonly object _BddBackupSync = new object();
		private readonly object _BddMaintenanceSync = new object();
		private bool _MaintenanceInProgress = false;
		/// <summary>
		/// Non-null exactly while a backup is scheduled or running; it doubles as the "already
		/// running" test.
		/// </summary>
		private BackupResponse _CurrentBddBackup = null;

		private static string SqlLiteral(string value)
		{
			// Doubles quotes and wraps the value: O'Brien gives 'O''Brien', and null gives ''.
			return "'" + (value ?? "").Replace("'", "''") + "'";
		}

		private string GetSyncFile(RepDaemon daemon, string prefix)
		{
			// Returns the first existing ".polaris.sav" file whose name starts with the prefix, so
			// a tagged name made by an earlier call is reused.
			foreach (string file in Directory.GetFiles(Path.Combine(daemon.Config.ZonePath, "backups"), prefix + "*.*"))
			{
				if(file.EndsWith(".polaris.sav"))
				{
					return Path.Combine(daemon.Config.ZonePath, "backups", file);
				}
			}
			// With no match, a new name is built from 16 random bytes in Base64 (24 characters)
			// with filename-unsafe characters swapped, making the name hard to guess; the file
			// itself is not created here.
			using (RNGCryptoServiceProvider gen = new RNGCryptoServiceProvider())
			{
				byte[] bytes = new byte[16];
				gen.GetBytes(bytes);
				var tag = Convert.ToBase64String(bytes).Replace("=", "x").Replace("+", "0").Replace("/", "w").Replace("\\", "z");//remove =,+,/,\ => x,0,w,z
				return Path.Combine(daemon.Config.ZonePath, "backups", prefix + "-tag-" + tag + ".polaris.sav");
				
			}
		}

		private string GetSyncFileNameForMasterFile(RepDaemon daemon)
		{
			// Depends only on licence and NUR, so one master archive serves every replication
			// service.
			return string.Format("sync-{0}-nur-{1}-masterfile", daemon.Licence.LicenceID, daemon.Environment.NUR);
		}

		public static string SearchOrCreateGroupForMag(ContexteReplicateur ctx, string no_magasin, string code_magasin)
		{
			string no_groupe_magasin = null;
			// Looks for a group holding this store and no other store; if several rows match, the
			// last one read wins.
			ctx.SQLReader("SELECT l.no_groupe_magasins FROM magasin_groupe l WHERE l.no_magasin = " + SqlLiteral(no_magasin) + " AND (SELECT COUNT(*) FROM magasin_groupe as g WHERE g.no_groupe_magasins = l.no_groupe_magasins) = 1", row =>
			{
				no_groupe_magasin = row.DataReader.GetString(0);
			});
			if (no_groupe_magasin == null)
			{
				// No such group exists, so a one-store group labelled "Magasin <code>" is saved
				// and its new number returned.
				var mgm = new MetierGroupeMagasins();
				mgm.SetGroupeMagasinsLibelle("Magasin " + code_magasin);
				mgm.SetMagasin(new List<string>(new []{no_magasin}));
				mgm.Sauvegarde(ctx, true);
				return mgm.GetNoGroupeMagasins().ToString();
			}
			return no_groupe_magasin;
		}

		private string GetSyncFileNameForNoService(RepDaemon daemon, ProgressTraitment pgtt, string noService, out string no_groupemag_stock, out string no_groupemag_cli)
		{
			// These stay "none" when no replicator row matches or its XML config does not load.
			string l_no_groupemag_stock = "none";
			string l_no_groupemag_cli = "none";
			string id_magasin;
			string code_magasin;
			using (var ctx = daemon.CreateContext(pgtt))
			{
				id_magasin = "";
				code_magasin = "";
				ctx.SQLReader("SELECT r.repconf, r.no_groupe_magasins AS stock, r.no_groupe_magasins_cli AS cli, r.no_magasin, m.code_magasin FROM rep_replicateur AS r LEFT JOIN magasin AS m ON (m.no_magasin = r.no_magasin) WHERE r.no_rep_replicateur = " + SqlLiteral(noService), row =>
				{
					id_magasin = row.DataReader.GetString(3);
					code_magasin = row.DataReader.GetString(4);
					var repClientConfig = SerializableXml<RepRemoteConfig>.LoadFromXML(row.DataReader.GetString(0));
					if (repClientConfig != null)
					{
						// With store filtering on, the service's own stock and customer groups are
						// used; without it both become "all".
						if (repClientConfig.RepFiltreMagasin)
						{
							l_no_groupemag_stock = row.DataReader.GetString(1);
							l_no_groupemag_cli = row.DataReader.GetString(2);
						}
						else
						{
							l_no_groupemag_stock = "all";
							l_no_groupemag_cli = "all";
						}
					}
				});
				// A null group from the row is replaced by a one-store group for the service's
				// store, so the name always carries a group id.
				if (l_no_groupemag_stock == null)
				{
					l_no_groupemag_stock = SearchOrCreateGroupForMag(ctx, id_magasin, code_magasin);
				}
				if (l_no_groupemag_cli == null)
				{
					l_no_groupemag_cli = SearchOrCreateGroupForMag(ctx, id_magasin, code_magasin);
				}
			}

			no_groupemag_stock = l_no_groupemag_stock;
			no_groupemag_cli = l_no_groupemag_cli;
			// Example: licence L, NUR 3, stock group 12 and customer group 15 give
			// "sync-L-nur-3-file-for-12-15".
			return string.Format("sync-{0}-nur-{1}-file-for-{2}-{3}", daemon.Licence.LicenceID, daemon.Environment.NUR, no_groupemag_stock, no_groupemag_cli);
		}

		[PHCAPI(Crypto = "REPSERVICE")]
		[PHCAPIMethodDoc(
			Description = "Obtient le nom d'une archive à télécharger pour déploiement sur le poste local",
			return_ = "Nom de l'archive à télécharger avec Files.Download"
		)]
		public string Sync(RepDaemon daemon, HttpResponse httpResponse, ProgressTraitment pgtt, WebServiceSession session, [PHCAPIParamDoc("Spécifier vrai pour tirer une archive neuve")] bool nocache = false)
		{
			string no_groupemag_stock;
			string no_groupemag_cli;
			pgtt.Logs.Info("Demande de sauvegarde de synchronisation pour {0}", session);
			// With nocache a new sync point is created; otherwise AutoClean runs first and this
			// request thread waits for it.
			if (nocache)//force le recalcul de la sauvegarde
			{
				BddSyncBuilder.CreateNewSyncPoint(daemon);
			}
			else
			{
				BddSyncBuilder.AutoClean(daemon, pgtt).Wait();
			}
			string searchedFile = GetSyncFile(daemon, GetSyncFileNameForNoService(daemon, pgtt, session.No, out no_groupemag_stock, out no_groupemag_cli));

			// A missing archive is built in the background while this request gets 503, so the
			// client must retry until the file is there.
			if (!File.Exists(searchedFile))
			{
				//il faut généré cette archive pour cet utilisateur
				lock (_BddSyncSync)
				{
					// A request arriving while a build runs starts nothing new and also gets 503.
					if (!_PreparingSync)
					{
						_PreparingSync = true;
						daemon.DoThreadedWork((localPGTT) =>
						{
							try
							{
								//premier step, on récupère l'archive générique pour toutes les archives
								string file = GetSyncFile(daemon, GetSyncFileNameForMasterFile(daemon));
								// The master archive is made only when absent, then reused by
								// every later per-service build.
								if (!File.Exists(file))
								{
									using (localPGTT.Doing("Préparation de la base de synchronisation"))
									{
										using (var ctx = daemon.CreateContext(localPGTT))
										{
											BddSyncBuilder.CreateNewSyncPoint(daemon);
											SauvegardeBdd useArchiver = SauvegardeBdd.PourSynchroServiceReplication();
											useArchiver.CreerSauvegarde(ctx, file);
										}
									}
								}

								//step final, on construit notre archive
								using (pgtt.Doing("Construction de l'archive segmentée"))
								{
									// Writing to ".tmp" and renaming at the end keeps the final
									// name absent until the archive is complete, so the
									// File.Exists test above never sees a partial file.
									string tmpFile = searchedFile + ".tmp";
									try
									{
										using (SignedZipOutputStream osout = new SignedZipOutputStream(System.IO.File.Open(tmpFile, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite, System.IO.FileShare.None), true))
										using (ICSharpCode.SharpZipLib.Zip.ZipInputStream osin = new ICSharpCode.SharpZipLib.Zip.ZipInputStream(System.IO.File.Open(file, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read)))
										{
											osout.UseZip64 = ICSharpCode.SharpZipLib.Zip.UseZip64.On;
											ICSharpCode.SharpZipLib.Zip.ZipEntry oentry;
											while ((oentry = osin.GetNextEntry()) != null)
											{
												// The master's signature is dropped here because
												// SignedZipOutputStream writes its own signature for
												// the new content.
												if (oentry.Name == "signature.txt")
												{
													continue;//on écrira la signature juste avant de fermer le fichier, on ne la chopas ici
												}
												bool addIt = true;
												// Only SQL entries named with -stock- or -customer-
												// are filtered. They are kept just when their suffix
												// matches this service: groups 12 and 15 keep
												// "...-stock-12.sql" and "...-customer-15.sql".
												// Every other entry is copied unchanged.
												if(oentry.Name.EndsWith(".sql"))
												{
													if (oentry.Name.Contains("-stock-") || oentry.Name.Contains("-customer-"))
													{
														addIt = false;
														if (oentry.Name.EndsWith("-stock-" + no_groupemag_stock+".sql") || oentry.Name.EndsWith("-customer-" + no_groupemag_cli+".sql"))
														{
															addIt = true;
														}
													}
												}
												if(addIt)
												{
													osout.PutNextEntry(new ICSharpCode.SharpZipLib.Zip.ZipEntry(oentry.Name));
													osin.CopyTo(osout);
												}
											}
										}
										System.IO.File.Move(tmpFile, searchedFile);
									}
									catch
									{
										//si ca fail, on supprime
										System.IO.File.Delete(tmpFile);
										// The partial temp file is removed before the error
										// propagates, so the next attempt starts clean.
										throw;
									}
								}
							}
							finally
							{
								// Reset even on failure, so a later request can start a fresh
								// build.
								_PreparingSync = false;
							}
						}, "core", "préparation bdd-sync");
					}
					// Every request that reaches the missing-archive branch ends here with 503 and
					// a translated status text.
					httpResponse.ConfigureResponse(System.Net.HttpStatusCode.ServiceUnavailable);
					httpResponse.ResponseStatusText = LoadPack.Translate("Construction de l'archive de restauration en cours...");
					return null;
				}
			}
			//l'archive a du être construite, il faut s'assurer que l'utilisateur qui la télécharge aie les droits nécessaires
			//vu que cette archive est sécurisée, on est pas obligé de restreindre la lecture aux utilisateurs de l'archive
			//mais on fait par sureté quand même
			if (ACLHandler.LoadForFile(searchedFile).WhatCanIDo(httpResponse.Request.RemoteEndpoint.Address, session.UnifiedID).HasFlag(ACLHandler.AccessRight.Read) != true)
			{
				//au cas ou l'archive n'aurait plus/pas d'ACL
				ACLHandler aclToUse = new ACLHandler();
				// This runs when the caller cannot read the archive, either because the ACL is
				// missing or because it does not list them. A new ACL granting the caller read and
				// user:16384 full access is then saved for the file.
				aclToUse.AppendLine("allow read for " + session.UnifiedID);
                aclToUse.AppendLine("allow all for user:16384");//trou de sécurité ne permet qu'a quelqu'un en droit superviseur de lire 
				aclToUse.SaveForFile(searchedFile);
			}
			// The relative path is what Files.Download expects.
			return Path.Combine("backups", Path.GetFileName(searchedFile));
		}

		[PHCAPI(Crypto = "ID")]
		[PHCAPIMethodDoc(
			Description = "Obtient le nom et l'id de processus de la sauvegarde en cours s'il y en a une",
			return_ = "Information sur la sauvegarde en cours"
		)]
		public BackupResponse GetCurrentBackup()
		{
			// Null when no backup is running.
			return _CurrentBddBackup;
		}

		[PHCAPI(Crypto = "REPSERVICE OR Droit:Admin_SaveBDD")]
		[PHCAPIMethodDoc(
			Description = "Déclenche la sauvegarde de la base de données et renvoi les informations sur cette future sauvegarde",
			return_ = "Vrai si la sauvegarde a été déclenchée"
		)]
		public BackupResponse LaunchBackup(RepDaemon daemon, HttpResponse httpResponse, WebServiceSession session, ContexteReplicateur ctx, 
			[PHCAPIParamDoc("Configuration de la sauvegarde")] SauvegardeConfig options = SauvegardeConfig.SAV_ALL_INCUDING_BACKUP, [PHCAPIParamDoc("Sauvegarde de maintenance")]bool maintenanceMode = false)
        {
            lock (_BddBackupSync)
			{
				// A second backup is refused, not queued.
				if (_CurrentBddBackup != null)
				{
					throw new Exception("une sauvegarde est déjà en cours, veuillez attendre qu'elle se termine");
				}
                BackupResponse response = new BackupResponse();
                _CurrentBddBackup = response;
				if(session != null && session.IsProfil)
				{
                    WebServiceSessionProfil profilSession = session as WebServiceSessionProfil;
                    if (profilSession != null && profilSession.MaintenanceSessionId == null && options.HasFlag(SauvegardeConfig.SAV_IGNORE_OTHERS))//les sauvegardes automatique se fond via les comptes standard rep, donc pas de maintenanceSessionId defini
                    {
						//les sauvegardes de profils ne prennent en compte que la base _bp
						//peu importe les options choisies :
                        options |= SauvegardeConfig.SAV_DSN | SauvegardeConfig.SAV_CATALOG | SauvegardeConfig.SAV_SETTINGS;
                    }
                }
                try
                {
                // The archive name is computed now so it can be returned before the background
                // work has written anything.
                SauvegardeBdd archiver = maintenanceMode ? SauvegardeBdd.PourMaintenance(options) : SauvegardeBdd.PourSauvegarde(options, null);
                response.NomArchive = Path.Combine("backups", archiver.GetAutoName(ctx));
                // The background work's process id is returned as a string alongside the name.
                response.IdProcessus = daemon.DoThreadedWork((localPGTT) =>
                {
                    try
                    {
                        using (var localctx = daemon.CreateContext(localPGTT))
						{
							// Copies overall progress and the current step title into the shared
							// response each time progression changes.
							localPGTT.Stats.ChangeGeneralProgression += (localStats, done) =>
							{
								response.Done = done;
								response.Doing = localStats.CurrentStep.Title;
							};
                            var storePath = Path.Combine(localctx.Daemon.Config.ZonePath, response.NomArchive);
                            archiver.CreerSauvegarde(localctx, storePath);
							//On met les droits à jour sur le fichier généré;
							ACLHandler aclToUse = new ACLHandler();
							aclToUse.AppendLine("allow all for user:16384");
							aclToUse.AppendLine("allow all for " + session.GetUnifiedID());
							// Rights are written to a ".acl" file next to the archive, granting
							// user:16384 and the requesting session full access.
							aclToUse.SaveTo(storePath + ".acl");
						}
                    }
                    finally
                    {
                        // Cleared when the background work ends, whether it succeeds or fails.
                        _CurrentBddBackup = null;
                    }
                }, "core", null).ToString();
                }
                catch
                {
                    // If setting up the backup fails before the background work starts, the slot
                    // is freed here so later calls are not refused.
                    _CurrentBddBackup = null;
                    throw;
                }
                return response;
            }
		}

		[PHCAPI(Crypto = "Droit:Admin_SaveBDD")]
		[PHCAPIMethodDoc(
			Description = "Déclenche la maintenance de la base de données",
			return_ = "Information sur la future sauvegarde, si elle aboutie"
		)]
		public void Maintenance(RepDaemon daemon, ContexteReplicateur ctx)
		{
			// The lock guards only the flag; maintenance runs outside it, so a concurrent call
			// throws at once instead of waiting.
			lock (_BddMaintenanceSync)
			{
				if (_MaintenanceInProgress)
				{
					throw new Exception("une maintenance est déjà en cours, veuillez attendre qu'elle se termine");
				}
				_MaintenanceInProgress = true;
			}
			try
			{
				// The request thread blocks until the maintenance task finishes, and the flag is
				// then released in finally.
				System.Threading.Tasks.Task.WaitAll(daemon.DoBddMaintenanceAsync(ctx, true, true));
			}
			finally
			{
				_MaintenanceInProgress = false;
			}
		}
	}
}
