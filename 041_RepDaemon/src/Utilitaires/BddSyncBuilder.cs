/*
 * Prepares and locates the database archives that replication services download to synchronise,
 * kept in sync-<tag> folders under backups/syncs-<licence>-nur-<NUR> in the zone path. At
 * construction each instance settles on one sync folder and one master archive path, reusing the
 * newest folder if it is under 24 hours old. GetArchiveFilename is the entry point. Without store
 * segmentation it hands out the master archive. With segmentation it looks for an archive filtered
 * for the requesting service's stock and customer groups and, when asked, starts BuildArchive in
 * the background, returning null until the file exists. The static semaphore and _PreparingId
 * coordinate preparation across instances, and AutoClean removes old folders.
 */
using EmbeddedHttpServer.Utils;
using ICSharpCode.SharpZipLib.Zip;
using logger.Chiffrement;
using NetworkLayer.Comm;
using norteRo.Metier.BaseSetup;
using RepClient.Utilitaires;
using RepCommon;
using RepGestionBase;
using RepMetier;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TemplateObjet;
using TemplateObjet.API;

namespace RepDaemon.Utilitaires
{
    public class BddSyncBuilder
	{
		/// <summary>
		/// Shared by every instance. It is held while reading a service's store groups and while
		/// deciding whether to launch a build, so only one launch decision is made at a time.
		/// </summary>
		private static readonly SemaphoreSlim _ExclusivePrepare = new SemaphoreSlim(1);
		/// <summary>
		/// Static, so one value covers all instances. 0 means idle, ulong.MaxValue means a build is
		/// being launched, and any other value is the ID of the progress task building the archive.
		/// </summary>
		private static ulong _PreparingId = 0;

		public ulong CurrentPreparingProcessId => _PreparingId;

		/// <summary>
		/// Builds a random tag safe for file names: the 32 hex digits of a new GUID, then the
		/// Base64 of 4 random bytes. That Base64 is 8 characters, and its two '=' padding
		/// characters become 'xx'. '+' and '/' are replaced, so the tag never contains a path
		/// separator.
		/// </summary>
		private static String GetUniqueTag()
		{
			using (var rng = new RNGCryptoServiceProvider())
			{
				var salt = new byte[4];
				rng.GetBytes(salt);

				Guid guid = Guid.NewGuid();
				return guid.ToString().Replace("-", String.Empty) + Convert.ToBase64String(salt).Replace("=", "x").Replace("+", "0").Replace("/", "w").Replace("\\", "z");
			}
		}

		private static String GetBackupPath(RepDaemon service)
		{
			return Path.Combine(service.Config.ZonePath, "backups", String.Format("syncs-{0}-nur-{1}", service.Licence.LicenceID, service.Environment.NUR));
		}

		private readonly String _SyncDirPath;
		private readonly String _MasterFilePath;

		public BddSyncBuilder(RepDaemon service)
		{
			// Détermination du dossier de synchronisation à utiliser
			try
			{
				var backupDir = GetBackupPath(service);
				// Picks the sync-* folder with the latest creation time. CreateNewSyncPoint relies
				// on this to make later instances use a fresh folder.
				var maxd = DateTime.MinValue;
				if (Directory.Exists(backupDir))
				{
					foreach (var syncDir in Directory.GetDirectories(backupDir, "sync-*"))
					{
						var syncd = File.GetCreationTimeUtc(syncDir);
						if (syncd > maxd)
						{
							maxd = syncd;
							_SyncDirPath = syncDir;
						}
					}
				}

				// A folder older than 24 hours is not reused. Example: if the newest folder was
				// created 30 hours ago, maxd is before now minus 24h, so a new sync-<tag> folder
				// is created and its master archive will be rebuilt.
				if (_SyncDirPath == null || maxd < DateTime.UtcNow.AddHours(-24))
				{
					_SyncDirPath = Path.Combine(backupDir, "sync-" + GetUniqueTag());
					Directory.CreateDirectory(_SyncDirPath);
				}

				// Reuses a master archive already in the folder. Here the path is only chosen; the
				// file itself is written later by BuildArchive.
				foreach (var fn in Directory.GetFiles(_SyncDirPath, "*masterfile*"))
				{
					_MasterFilePath = fn;
					break;
				}
				if (_MasterFilePath == null)
				{
					_MasterFilePath = Path.Combine(_SyncDirPath, String.Format("masterfile-{0}.polaris.sav", GetUniqueTag()));
				}
			}
			catch (Exception ex)
            {
				// Failures are only logged, and the path fields may then still be null for later
				// calls.
				service.Logs.Warning(ex);
            }
		}

		/// <summary>
		/// Creates an empty sync folder newer than the others. Builders constructed afterwards
		/// choose it, so they produce a new master archive.
		/// </summary>
		public static void CreateNewSyncPoint(RepDaemon service)
        {
			try
            {
				Directory.CreateDirectory(Path.Combine(GetBackupPath(service), "sync-" + GetUniqueTag()));
			}
			catch (Exception ex)
            {
				service.Logs.Warning(ex);
            }
        }
		/// <summary>
		/// Returns the group whose only member is this store. When there is none, it creates one
		/// labelled "Magasin &lt;code&gt;" through MetierGroupeMagasins, whose synchronous
		/// Sauvegarde runs on the thread pool.
		/// </summary>
		private async Task<String> SearchOrCreateGroupForMag(ContexteReplicateur ctx, Int64 no_magasin, Int32 code_magasin)
		{
			using (ctx.Doing("Recherche du groupe de magasin pour le magasin {0}", code_magasin))
			{
				// The COUNT(*) = 1 subquery keeps only groups with exactly one store, so a group
				// shared with other stores is never returned.
				var no_groupe_magasin = await ctx.SqlGetAsync<String>(@"SELECT l.no_groupe_magasins::VARCHAR
					FROM magasin_groupe l
					WHERE l.no_magasin = {0}
						AND (SELECT COUNT(*)
							FROM magasin_groupe as g
							WHERE g.no_groupe_magasins = l.no_groupe_magasins) = 1", no_magasin).ConfigureAwait(false);

				if (no_groupe_magasin == null)
				{
					using (ctx.Doing("Groupe non trouvé, création"))
					{
						await Task.Run(() =>
						{
							var mGrpCreate = new MetierGroupeMagasins();
							mGrpCreate.SetGroupeMagasinsLibelle(String.Format("Magasin {0}", code_magasin));
							mGrpCreate.SetMagasin(new List<String> { no_magasin.ToString() });
							mGrpCreate.Sauvegarde(ctx, true);
							no_groupe_magasin = mGrpCreate.GetNoGroupeMagasins().ToString();
						}).ConfigureAwait(false);
					}
				}
				return no_groupe_magasin;
			}
		}
		private Boolean? _CacheIsSegmented;
		/// <summary>
		/// True when any non-quarantined replicator's configuration has RepFiltreMagasin set; rows
		/// whose XML does not load count as not filtered. Once computed, the answer is cached for
		/// the lifetime of the instance.
		/// </summary>
		private async Task<Boolean> GetIfSegmentation(ContexteReplicateur ctx)
        {
			if (_CacheIsSegmented.HasValue)
            {
				return _CacheIsSegmented.Value;
            }
			await ctx.SqlForEachAsync(@"SELECT r.repconf
				FROM rep_replicateur AS r
				WHERE r.quarantaine = 0", row =>
				{
					var xmlconf = SerializableXml<RepRemoteConfig>.LoadFromXML(row.GetString(0));
					if (xmlconf != null)
					{
						if (xmlconf.RepFiltreMagasin)
						{
							_CacheIsSegmented = true;
						}
					}

				}).ConfigureAwait(false);

			_CacheIsSegmented = _CacheIsSegmented ?? false;
			return _CacheIsSegmented.Value;
        }

		/// <summary>
		/// Fonction permettant de récupérer les informations du magasin pour un service de réplication donné
		/// Les informations sont des doublets :
		/// - Groupe de magasin pour la table de stock
		/// - Groupe de magasin pour les clients
		/// (Notes : 1°) Dans le cas général, les deux groupes sont identiques ; 2°) dans le cas d'une synchro non segmentée, "all" est renvoyé)
		/// </summary>
		/// <param name="ctx">Le contexte du service traité</param>
		/// <param name="noService">Le numéro du service de replication</param>
		/// <returns></returns>
		private async Task<Tuple<String, String>> GetInfoMagasinForService(ContexteReplicateur ctx, Int64 noService)
		{
			// Waiting on the shared semaphore means the group lookup and creation for two services
			// never run at the same time.
			using (ctx.Doing("Attente de l'exclusivité sur la préparation"))
			{
				await _ExclusivePrepare.WaitAsync().ConfigureAwait(false);
			}
			try
			{
				String no_groupemag_stock = null;
				String no_groupemag_cli = null;
				Int64 id_magasin = 0;
				Int32 code_magasin = 0;

				await ctx.SqlForEachAsync(@"SELECT
						r.repconf,
                        r.no_groupe_magasins::VARCHAR AS stock,
                        r.no_groupe_magasins_cli::VARCHAR AS cli,
						r.no_magasin,
						m.code_magasin
					FROM rep_replicateur AS r
					LEFT JOIN magasin AS m ON (m.no_magasin = r.no_magasin)
					WHERE r.no_rep_replicateur = {0}", row =>
				{
					id_magasin = row.GetInt64("no_magasin");
					code_magasin = row.GetInt32("code_magasin");

					// When the XML does not load, both groups stay null and are filled in below
					// from the store's own group.
					var xmlconf = SerializableXml<RepRemoteConfig>.LoadFromXML(row.GetString(0));
					if (xmlconf != null)
					{
						if (xmlconf.RepFiltreMagasin)
						{
							// Cas segmenté
							no_groupemag_stock = row.GetString("stock");
							no_groupemag_cli = row.GetString("cli");
						}
						else
						{
							// Cas non segmenté
							no_groupemag_stock = "all";
							no_groupemag_cli = "all";
						}
					}
				}, noService).ConfigureAwait(false);

				// When id_magasin is still 0, null groups are returned as they are.
				if (id_magasin != 0)
				{
					// Augmentation paresseuse des lignes nulles
					if (no_groupemag_stock == null)
					{
						no_groupemag_stock = await SearchOrCreateGroupForMag(ctx, id_magasin, code_magasin).ConfigureAwait(false);
                    }
					if (no_groupemag_cli == null)
					{
						// This second call finds the single-store group that the first call just
						// created, so stock and customer then share one group.
						no_groupemag_cli = await SearchOrCreateGroupForMag(ctx, id_magasin, code_magasin).ConfigureAwait(false);
					}
				}

				// Résultats
				return new Tuple<String, String>(no_groupemag_stock, no_groupemag_cli);
			}
			finally
			{
				_ExclusivePrepare.Release();
			}
        }

        private async Task BuildArchive(ContexteReplicateur ctx, String no_groupemag_stock, String no_groupemag_cli)
        {
			using (ctx.Doing("Préparation d'une archive de synchronisation"))
			{
				// Publishing the task ID makes GetArchiveFilename report a build in progress. The
				// finally below resets it to 0 on success, failure or early return.
				_PreparingId = ctx.ProgressTraitment.ID;

				try
                {
                    // Préparation d'une archive maîtresse si elle n'existe pas
					if (!File.Exists(_MasterFilePath))
					{
						using (ctx.LogDoing("Préparation de l'archive de synchronisation principale"))
						    await Task.Run(() => SauvegardeBdd.PourSynchroServiceReplication().CreerSauvegarde(ctx, _MasterFilePath)).ConfigureAwait(false);
					}

					// Si c'est pas segmenté, on s'arrête là : on utilisera la principale sans regénération.
					if (!await GetIfSegmentation(ctx).ConfigureAwait(false))
                    {
						return;
                    }

					// GetArchiveFilename searches for the -for-<stock>-<cli> suffix. The random
					// tag in front keeps each name unique.
					var archivePath = Path.Combine(_SyncDirPath, GetUniqueTag() + String.Format("-for-{0}-{1}", no_groupemag_stock, no_groupemag_cli));

					using (ctx.Doing("Construction de l'archive segmentée pour groupe {0}/{1}", no_groupemag_stock, no_groupemag_cli))
                    {
						// Préparation d'une archive filtrée pour le magasin spécifié
						var tmpFileName = archivePath + ".tmp";
						try
						{
							using (var childArchive = new SignedZipOutputStream(File.Open(tmpFileName, FileMode.Create, FileAccess.ReadWrite, FileShare.None), true))
							{
								childArchive.UseZip64 = UseZip64.On;

								using (var masterArchive = new ZipInputStream(File.Open(_MasterFilePath, FileMode.Open, FileAccess.Read, FileShare.Read)))
								{
									ZipEntry entry;
									while ((entry = masterArchive.GetNextEntry()) != null)
									{
										// The master's signature entry is not copied into the
										// child archive.
										if (entry.Name == "signature.txt")
										{
											continue;
										}
										// Quelques filtres pour alléger les archives
										var keepable = true;
										// Only .sql entries whose names contain -stock- or
										// -customer- are filtered, and only those for the
										// service's groups are kept. Example with groups 12/12:
										// x-stock-12.sql and x-customer-12.sql are kept,
										// x-stock-7.sql is dropped, and x-base.sql or any non-.sql
										// entry is copied.
										if (entry.Name.EndsWith(".sql"))
										{
											if (entry.Name.Contains("-stock-") || entry.Name.Contains("-customer-"))
											{
												keepable = false;
												if (entry.Name.EndsWith(String.Format("-stock-{0}.sql", no_groupemag_stock)) || entry.Name.EndsWith(String.Format("-customer-{0}.sql", no_groupemag_cli)))
												{
													keepable = true;
												}
											}
										}

										if (keepable)
                                        {
											// Each copy runs on the thread pool with the task's
											// cancellation token. A cancelled token makes the
											// await throw, which deletes the temp file.
											await Task.Run(() =>
											{
												childArchive.PutNextEntry(new ZipEntry(entry.Name));
												masterArchive.CopyTo(childArchive);

											}, ctx.ProgressTraitment.CancellationToken).ConfigureAwait(false);
                                        }
									}
								}
							}
							File.Move(tmpFileName, archivePath);
						}
						catch
                        {
							File.Delete(tmpFileName);
							throw;
						}
					}
				}
				finally
				{
					_PreparingId = 0;
				}
			}
		}

		/// <summary>
		/// Returns the path of a ready archive, or null when none is ready yet, so callers must ask
		/// again later. While a build is being launched or running (_PreparingId non-zero), it
		/// returns null at once.
		/// </summary>
		public async Task<string> GetArchiveFilename(ContexteReplicateur ctx, Int64 noService, Boolean buildIfNotFound = false)
        {
            if (_PreparingId != 0)
            {
                return null;
            }

			using (ctx.Doing("Recherche de l'archive de synchronisation"))
			{
				// If the master is missing here, the code falls through. The groups come back as
				// all/all, no -for-all-all file exists, and a requested build then only creates
				// the master archive.
				if (!await GetIfSegmentation(ctx).ConfigureAwait(false))
				{
					if (File.Exists(_MasterFilePath))
					{
						return _MasterFilePath;
					}
				}

                // Récupération des filtres magasins du service demandeur
                var magInfo = await GetInfoMagasinForService(ctx, noService).ConfigureAwait(false);

                // Recherche si une archive existe déjà pour ce magasin
                foreach (var fn in Directory.GetFiles(_SyncDirPath, String.Format("*{0}", String.Format("-for-{0}-{1}", magInfo.Item1, magInfo.Item2))))                    
				{
					return fn;
				}

				if (buildIfNotFound)
				{
					var service = ctx.Daemon as RepDaemon;

					await _ExclusivePrepare.WaitAsync().ConfigureAwait(false);
					try
					{
						// Checked again under the semaphore, so two callers who both passed the
						// first check start only one build.
						if (_PreparingId == 0)
						{
							// Placeholder until the task records its own ID; the task clears it when done.
							_PreparingId = ulong.MaxValue;
							try
							{
								// The build runs in the background, and this call still returns
								// null below.
								service.BackgroundTaskRun(async lctx =>
								{
									await BuildArchive(lctx, magInfo.Item1, magInfo.Item2).ConfigureAwait(false);
								}, "bdd-sync");
							}
							catch
							{
								// If the task cannot be started, the placeholder is cleared so
								// later calls are not blocked forever.
								_PreparingId = 0;
								throw;
							}
						}
					}
					finally
					{
						_ExclusivePrepare.Release();
					}
                }
				return null;
			}
		}

		public static async Task AutoClean(RepDaemon daemon, ProgressTraitment tt)
		{
			// Nettoyage de l'ensemble des dossiers plus anciens que 48 heures
			using (tt.Doing("Nettoyage des fichiers de synchronisation"))
			{
				try
				{
					var backupDir = GetBackupPath(daemon);
					if (Directory.Exists(backupDir))
					{
						foreach (var syncDir in Directory.GetDirectories(backupDir, "sync-*"))
						{
							// Ages come from folder creation times, the same clock the constructor
							// uses. A folder therefore stops being reused at 24 hours and is
							// deleted after 48. Task.Yield lets other work run between folders.
							if (File.GetCreationTimeUtc(syncDir) < DateTime.UtcNow.AddHours(-48))
                            {
								Directory.Delete(syncDir, true);
                            }
							await Task.Yield();
						}
					}
				}
				catch (Exception ex)
				{
					daemon.Logs.Warning(ex);
				}
			}
		}
	}
}
