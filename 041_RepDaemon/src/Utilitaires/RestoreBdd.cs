/*
 * Stages a database backup in the zone directory and later restores it into the PostgreSQL
 * database. Restore moves or copies the backup to the name built by GetRestoreFilename, writes a
 * ".properties" sidecar holding the restore type, then closes the pool's connections;
 * RestoreBaseDump later finds the staged item by the same name. RestoreBaseDump checks the
 * archive, takes exclusive database access, saves the counter tables, blanks the base tag and
 * disconnects users. It then picks one of three loaders: gzip SQL piped to psql, zip piped to psql
 * plus media and archive files, or a directory dump run through pg_restore. Afterwards it restores
 * the counters, re-tags the base, runs maintenance and removes the staged item. The saved counters
 * sit in two PersistentData stores, so they outlive a crash until a successful restore resets
 * them.
 */
using System;
using LoadResources;
using logger;
using RepGestionBase;
using RepClient.Constantes;
using RepCommon;
using RepCommon.Utilitaires;
using RepDaemon.WebService2;
using RepGestionSQL;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.Threading;
using System.Xml.Serialization;
using TemplateObjet;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Environment = System.Environment;
using NetworkLayer.Utilitaires;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.GZip;

namespace RepDaemon.Utilitaires
{
	/// <summary>
	/// Only static members; the staged path from GetRestoreFilename is the sole link between the
	/// staging call and the later restore call.
	/// </summary>
	class RestoreBdd
	{
		/// <summary>
		/// XML form with root element "restore". Both counter sets are created at declaration, so a
		/// freshly built object never has a null set.
		/// </summary>
		[XmlRoot(ElementName="restore")]
		public class RestoreParams : SerializableXml<RestoreParams>
		{
			public RestoreTypes RestoreType;
			public MaxTableSaveFormat TBL = new MaxTableSaveFormat();
			public MaxTableSaveFormat CB = new MaxTableSaveFormat();
		}
		/// <summary>
		/// The properties sidecar stores the member name, which Enum.Parse reads back. A staged
		/// directory is always treated as IsolationRestoreRapide. Only Standard triggers saving and
		/// reloading of the counter tables.
		/// </summary>
		public enum RestoreTypes
		{
			Standard = 0,
			IsolationRestore = 1,
			IsolationRestoreRapide = 2,
		}

		/// <summary>
		/// The parts are joined without a separator, so ZonePath must already end with one; for
		/// example "/zone/", licence "ABC" and NUR 7 give "/zone/bdd-restore-file-ABC-7". If the
		/// licence or NUR changes between staging and restoring, the two calls look in different
		/// places.
		/// </summary>
		public static string GetRestoreFilename(RepDaemon Daemon)
		{
			return Daemon.Config.ZonePath + "bdd-restore-file-" + Daemon.Environment.LicenceID + "-" + Daemon.Environment.NUR.ToString();
		}

		/// <summary>
		/// Only stages the backup and closes pooled connections; the database itself is not touched
		/// here. A directory source is always moved, and Copy applies only to a single file.
		/// </summary>
		public static void Restore(ProgressTraitment RestoreTraitment, RepDaemon Daemon,
		                           string Filename, RestoreTypes RestoreType, bool Copy)
		{
			string RestoreFilename = GetRestoreFilename(Daemon);

			// A directory source is a directory-format dump; RestoreBaseDump recognises it by the
			// directory's existence, so no properties file is written for it and RestoreType is
			// not recorded.
			if (Directory.Exists(Filename))
			{
				// Directory.Move throws when the target exists, so an older staged directory is
				// deleted with its contents first.
				if (Directory.Exists(RestoreFilename))
					Directory.Delete(RestoreFilename, true);

				Directory.Move(Filename, RestoreFilename);
			}
			else
			{
				// File.Delete is a no-op on a missing file; clearing a leftover stage keeps
				// File.Copy (no overwrite) and File.Move from failing on an existing target.
				File.Delete(RestoreFilename);

                if (Copy)
					File.Copy(Filename, RestoreFilename);
				else
				{
					File.Move(Filename, RestoreFilename);
					// The source's ".acl" companion is removed only when the source itself is
					// moved away; a copy keeps both.
					File.Delete(Filename + ".acl");
				}

				try
				{
					// Writes one line such as "restore-type = IsolationRestore"; RestoreBaseDump
					// splits on the first '=' and trims both sides, so spaces around '=' are
					// harmless.
					StreamWriter sw = new StreamWriter(RestoreFilename + ".properties");
					try
					{
						sw.WriteLine("restore-type = " + RestoreType);
					}
					finally
					{
						sw.Close();
					}
				}
				catch
				{
					// If the properties file cannot be written, a copied staged file is removed
					// and a moved one is put back. A staged file without its type must not later
					// be restored as Standard.
					if (Copy)
						File.Delete(RestoreFilename);
					else
						File.Move(RestoreFilename, Filename);
					// Also removes a partial properties file before the original exception is
					// rethrown to the caller.
					File.Delete(RestoreFilename + ".properties");
					throw;
				}
			}

			// Runs after staging for files and directories alike; the restore itself happens later
			// in RestoreBaseDump.
			Daemon.SqlPool.CloseConnections(RestoreTraitment);

		}

		/// <summary>
		/// Reads rows of two columns, both with GetString, and replaces Data.Data with the result.
		/// An empty Query skips the read and stores an empty set, so the later Standard cleanup
		/// reinserts nothing. File is used only in progress labels.
		/// </summary>
		static void _SaveMaxRoutine(
				ProgressTraitment Traitment
			,	DbConnection SqlConnection
			,	RepDaemon Daemon
			,	string File
			,	PersistentData<MaxTableSaveFormat> Data
			,	string Query)
		{
			List<MaxTableSaveFormatItem> toSave = new List<MaxTableSaveFormatItem>();

			if (Query != "")
			{
				try
				{
					// A read failure is logged as a warning and rethrown; the callers sit outside
					// the inner try of RestoreBaseDump, so the outer catch logs it and the
					// exclusive lock is released in its finally.
					using(ProgressTraitment.DoLogToken log = Traitment.Doing("Lecture des numéros internes maximum «{0}»", File))
					{
						SQLDirectReader rdr = new SQLDirectReader(SqlConnection, Query);
						// The delegate runs during Execute and fills toSave in query order;
						// nothing reaches Data until the whole read has succeeded.
						rdr.DatasTraitment += delegate(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
						{
							while (SqlDataResult.DataReader.Read())
							{
								MaxTableSaveFormatItem il = new MaxTableSaveFormatItem();
								il.Tbl = SqlDataResult.DataReader.GetString(0);
								il.No = SqlDataResult.DataReader.GetString(1);
								toSave.Add(il);
							}
						};
						rdr.Execute(Traitment);
					}
				}
				catch (Exception e)
				{
					Traitment.Logs.Warning(e);
					throw;
				}
			}

			// An empty toSave still replaces any earlier stored set.
			using (Traitment.Doing("Sauvegarde des numéros internes maximum «{0}»", File))
			{
                MaxTableSaveFormat mf = new MaxTableSaveFormat();
				mf.Items = toSave.ToArray();
				Data.Data = mf;
			}
		}

		/// <summary>
		/// Decompresses the whole stream and throws the data away, so only a corrupt gzip stream
		/// raises an error. Progress uses the compressed stream's position: a 200 MB file read up
		/// to 50 MB reports 25%. count starts at 1 so the loop runs at least once, and it ends when
		/// Read returns 0.
		/// </summary>
		static void ReadToEnd(ProgressTraitment restoreTraitment, Stream raw_flux, Stream flux)
		{
			int lastDone = 0;
			byte[] chunk = new byte[128 * 1024];
			int count = 1;
			long length = raw_flux.Length;
			using (ProgressTraitment.DoLogToken step = restoreTraitment.Doing("Lecture du flux"))
			{
				while (count > 0)
				{
					// Checked before every 128 KB chunk, so a cancellation stops the check between
					// two reads.
					restoreTraitment.CancelCheck();
					count = flux.Read(chunk, 0, chunk.Length);
					int progression = (int)(raw_flux.Position * 100L / length);
					if (progression != lastDone)
					{
						lastDone = progression;
						step.SetProgress("{0}% achevé", lastDone);
					}
				}
			}
		}

        /// <summary>
        /// Runs the whole restore over one connection. The staged item and its sidecar are deleted
        /// only on success or when the archive check fails; after any other failure they stay in
        /// place for another attempt.
        /// </summary>
        internal static void RestoreBaseDump(ProgressTraitment RestoreTraitment, RepDaemon Daemon, DbConnection SqlConnection)
		{
			string RestoreFilename = GetRestoreFilename(Daemon);
			ULog logs = RestoreTraitment.Logs;
			// Lecture des paramètres de sauvegarde
			using (RestoreTraitment.LogDoing("Restauration de la base de données {0}...", RestoreFilename))
			{
				// Neither a staged file nor a staged directory exists, so there is nothing to
				// restore.
				if (!File.Exists(RestoreFilename)
				&&  !Directory.Exists(RestoreFilename))
					throw new FileNotFoundException();

				// The sync point is created before the archive check, so a rejected archive still
				// leaves one behind.
				Utilitaires.BddSyncBuilder.CreateNewSyncPoint(Daemon);
				RestoreTypes RType = RestoreTypes.Standard;
				int restoreFormat = 0;
				if (Directory.Exists(RestoreFilename))
					RType = RestoreTypes.IsolationRestoreRapide;

				if (RType != RestoreTypes.IsolationRestoreRapide)
				{
					// Any read or parse error is swallowed. Lines without '=' are ignored, and an
					// unknown type name makes Enum.Parse throw, which leaves RType as Standard or
					// as a value parsed from an earlier line.
					try
					{
						if (File.Exists(RestoreFilename + ".properties"))
						{
							using(StreamReader reader = new StreamReader(RestoreFilename +  ".properties"))
							{
								while (!reader.EndOfStream)
								{
									string[] Params = reader.ReadLine().Split(new char[]{'='}, 2);
									if (Params.Length > 1)
									{
										if (Params[0].Trim() == "restore-type")
											RType = (RestoreTypes)Enum.Parse(typeof(RestoreTypes), Params[1].Trim());
									}
								}
							}
						}
					}
					catch
					{
					}
				}

				// Picks the loader from the file content and not from RType: a zip sets format 2,
				// anything else is tried as gzip and sets format 1, and a directory sets format 3.
				// An IsolationRestore file is therefore loaded through the zip or gzip path.
				if (RType != RestoreTypes.IsolationRestoreRapide)
				{
					using (RestoreTraitment.Doing("Vérification de l'archive"))
					{
						try
						{
							using (Stream st = File.Open(RestoreFilename, FileMode.Open, FileAccess.Read, FileShare.Read))
							{
								if (global::RepDaemon.WebService2.CoreAPI.Files.IsZip(RestoreFilename)) {
									using (SignedZipInputStream raw = new SignedZipInputStream(st)) {
										// When VerifierArchive fails, the archive is rejected only
										// if the integrity list is empty or holds an entry that is
										// neither "*" nor free of '/'; the rejection is written to
										// the audit log and rethrown.
										if (!raw.VerifierArchive(RestoreTraitment)) {
											try {
												var result = raw.ObtientIntegrites(false);
												if (result.Count == 0) {
													throw new Exception("erreur d'intégrité du fichier signature.txt de l'archive : introuvable ou a été altéré");
												}
												foreach (var resultElt in result) {
													// pour l'instant la vérification des signatures s'attend au préfixe du nom de fichier
													if ((resultElt != "*") && resultElt.Contains("/")) {
														throw new Exception(String.Format("le fichier {0} de l'archive semble avoir été altéré ou est manquant", resultElt));
													}
												}
											} catch (Exception exSign) {
												logs.NF525.Audit90_DefautIntegrite(String.Format("tentative de restauration d'une sauvegarde altérée : {0})", exSign.Message));
												throw;
											}
										}
									}
									restoreFormat = 2;
								} else {
									using (GZipInputStream file = new GZipInputStream(st))
										ReadToEnd(RestoreTraitment,  st, file);
									restoreFormat = 1;
								}
							}
						}
						catch (Exception e)
						{
							// Any check failure removes the staged file and its sidecar, so the
							// backup must be staged again before a retry.
							File.Delete(RestoreFilename);
							if (File.Exists(RestoreFilename + ".properties"))
								File.Delete(RestoreFilename + ".properties");

							throw new Exception("Erreur à la vérification de l'archive de restauration, le fichier est corrompu, effacement!", e);
						}
						// A second pass reads "informations.txt" only to refuse maintenance
						// backups, and every other entry is skipped. Such a backup is allowed only
						// when the upper-cased licence ID contains one of the two listed prefixes
						// or equals the listed development ID.
						using (Stream st = File.Open(RestoreFilename, FileMode.Open, FileAccess.Read, FileShare.Read)) {
							if (global::RepDaemon.WebService2.CoreAPI.Files.IsZip(RestoreFilename)) {
								using (SignedZipInputStream raw = new SignedZipInputStream(st)) {
									ZipEntry currentfile;
									while ((currentfile = raw.GetNextEntry()) != null) {
										if (currentfile.Name == "informations.txt") {
											var infoBackup = SauvegardeBdd.SauvegardeInfo.LoadFromXML(raw);
											// Le jeu PL-ZALVAREN est spécial, car la seule licence autorisée à le restaurer est une licence ZALVAREN (type commençant par PL-ZALVAREN)
											// Ce jeu est une sauvegarde anonymisée et ne DOIT PAS se retrouver en production ou en version de test externe, sinon il va détruire les données valables.
											if ((infoBackup != null) && (infoBackup.Kind == SauvegardeBdd.DumpDBReasons.Maintenance)
											&& !Daemon.Licence.LicenceID.ToUpper().Contains("PL-ZALVAREN-") && !Daemon.Licence.LicenceID.ToUpper().Contains("PL-VTEST")
											&& (Daemon.Licence.LicenceID.ToUpper() != "WS-DEV")) {
												// Both streams are closed before File.Delete,
												// because the staged file is still open here; the
												// enclosing using blocks close them again harmlessly
												// when the exception unwinds.
												raw.Close();
												st.Close();
												File.Delete(RestoreFilename); // on efface pour éviter une corruption par la suite
												if (File.Exists(RestoreFilename + ".properties"))
													File.Delete(RestoreFilename + ".properties");
												throw new Exception("Jeu de sauvegarde refusé ! Il s'agit d'une sauvegarde de maintenance, elle contient des informations anonymisées et pourrait provoquer la perte irrémédiable de données si elle était restaurée en production ! Ce jeu n'est restaurable que sur une licence réservée à ZALVAREN Informatique.");
											}
										}
									}
								}
							}
						}
					}
				}
				else
					restoreFormat = 3;

				DbConnection restoreConnection = SqlConnection;
				SqlAccessLockContext sqlLockContext;
				// Blocks until exclusive access is granted. The try that releases it starts only
				// afterwards, so a failure here leaves nothing to release.
				using (RestoreTraitment.Doing("Attente disponibilité base"))
					sqlLockContext = Daemon.SqlPool.ObtainExclusiveAccess(RestoreTraitment, restoreConnection, SqlMaintenanceOperation.Optimize, null);

				{
					try
					{
						VNWChrono chrono = new VNWChrono();
						chrono.Start();

						PersistentData<MaxTableSaveFormat> MaxTBL = new PersistentData<MaxTableSaveFormat>(Daemon, "MaxTBL", new MaxTableSaveFormat(), false);
						PersistentData<MaxTableSaveFormat> MaxCB = new PersistentData<MaxTableSaveFormat>(Daemon, "MaxCB", new MaxTableSaveFormat(), false);

						using (RestoreTraitment.Doing("Initialisation"))
						{
							// Lock progress moves from 10 here to 33 when a loader starts and to
							// 100 when it finishes.
							sqlLockContext.LockProgress = 10;
							// Counters are saved only for a Standard restore, and only when no
							// earlier saved set is waiting.
							if (RestoreTypes.Standard == RType && MaxTBL.Data.Items.Length == 0)
							{
								// Sauvegarde des maximums !
								bool nurChanged = false;
								try
								{
									// On essaye de retrouver les informations déjà sauvergardées directement dans la base de données.
									// Si c'est possible, il s'agit probablement de PostgreSQL.
									using(RestoreTraitment.Doing("Contrôle du NUR précédent"))
									{
										// Counts counter rows whose masked value differs from the
										// service NUR; a count above zero marks the current
										// database as belonging to another NUR.
										SQLDirectReader nurChecker = new SQLDirectReader(restoreConnection,
											String.Format("SELECT COUNT(*) FROM maxtable WHERE max_no_interne & {0} <> {1}", Convert.ToInt32(RepCommon.Constantes.ConstId.IDNUMMASK), Daemon.Environment.NUR));
										nurChecker.DatasTraitment += delegate(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
										{
											while (SqlDataResult.DataReader.Read())
											{
												if (SqlDataResult.DataReader.GetInt32(0) > 0)
													nurChanged = true;
											}
										};
										nurChecker.Execute(RestoreTraitment);

										// on essaye de mettre l'opid précédent à jour
										if (!nurChanged)
										{
											try
											{
												// Rebuilds the operations counter from the largest
												// op_id carrying this NUR: if op_id>>shift peaks at
												// 41, the stored value is (41<<shift)+NUR, and with
												// no matching rows COALESCE gives 0, so the value is
												// just NUR. If the INSERT throws, the same value is
												// written with an UPDATE.
												SQLDirectReader Reader5 = new SQLDirectReader(restoreConnection,
																String.Format("INSERT INTO maxtable (nomtable, max_no_interne) VALUES ('operations', ((SELECT COALESCE(MAX(op_id>>{0}), 0) FROM operations WHERE (op_id&{1}) = {2}) << {0}) + {2})",
																			  RepCommon.Constantes.ConstId.BITSSHIFT,
																			  RepCommon.Constantes.ConstId.IDNUMMASK, Daemon.Environment.NUR));
												Reader5.Execute(RestoreTraitment);
											}
											catch
											{
												SQLDirectReader Reader5 = new SQLDirectReader(restoreConnection,
																String.Format("UPDATE maxtable SET max_no_interne = ((SELECT COALESCE(MAX(op_id>>{0}), 0) FROM operations WHERE (op_id&{1}) = {2}) << {0}) + {2} WHERE nomtable = 'operations'",
				                                                              RepCommon.Constantes.ConstId.BITSSHIFT,
																			  RepCommon.Constantes.ConstId.IDNUMMASK, Daemon.Environment.NUR));
												Reader5.Execute(RestoreTraitment);
											}
										}
									}
								}
								catch (Exception e)
								{
									// bizarre, au moins on sait que ça existe pas
									logs.Warning(e);
								}

								// With a foreign NUR, empty sets are stored, so after the restore
								// both counter tables are truncated and left empty.
								if (nurChanged)
								{
									logs.Info("Le NUR de l'ancienne base n'est pas le même que celui du service, on ne récupère pas les maximums !");
									_SaveMaxRoutine(RestoreTraitment, restoreConnection, Daemon, "MaxTBL", MaxTBL, "");
									_SaveMaxRoutine(RestoreTraitment, restoreConnection, Daemon, "MaxCB", MaxCB, "");
								}
								else
								{
									// The counters come from the database being replaced and not
									// from the backup, and they are written back once the data has
									// been loaded.
									_SaveMaxRoutine(RestoreTraitment, restoreConnection, Daemon, "MaxBL", MaxTBL, "SELECT nomtable, max_no_interne FROM maxtable");
									_SaveMaxRoutine(RestoreTraitment, restoreConnection, Daemon, "MaxCB", MaxCB, "SELECT type, max_code FROM maxcodebarre");
								}
							}
						}

						try
						{
							// The base's NUR (BDDNUR) is blanked before the database is dropped, so a
							// restore that stops halfway leaves a database without a valid tag.
							// The final tag is written only at the end.
							using (RestoreTraitment.Doing("Invalidation de la base actuelle..."))
							{
								// A failure to blank the tag is ignored, and the restore
								// continues.
								using (ContexteReplicateur ctxInv = new ContexteReplicateur(RestoreTraitment, Daemon.CreateEnvironment(), restoreConnection))
									Daemon.SetInternalValue(ctxInv, InternalDataTypes.BDDNUR, "");
							}
						}
						catch
						{
						}

						// All sessions are dropped and the synchronisation link is disconnected
						// before any schema object is removed.
						using (RestoreTraitment.Doing("Déconnexion des utilisateurs..."))
							Daemon.AdministrativeKick(RestoreTraitment, RepBrokeReason.UserShutdown, SessionType.AllUsers);

						if (Daemon.Synchronoton != null)
							Daemon.Synchronoton.Disconnect(RestoreTraitment);

						using (RestoreTraitment.Doing("Attente de la fin du processus de restauration"))
						{
							// The loaders log under a separate "restore" log operation through
							// this child progress object, while the final info and audit lines
							// below use the outer logger.
							using (ProgressTraitment childRestoreTraitment = new ProgressTraitment("Restauration de base".ToLString()
								, null
								, logger.ULog.AppLog.CreateLogOperation("restore")))
							{
								SauvegardeBdd.SauvegardeInfo backupInfo = null;
								// restoreFormat is always 1, 2 or 3 at this point, since a failed
								// archive check throws earlier. Only the zip loader can return
								// backup information: the classic path leaves it null, and
								// RestoreDossierIsolation returns null.
								switch(restoreFormat) {
								case 1:
									RestoreBackupClassic(childRestoreTraitment, restoreConnection, Daemon, sqlLockContext, RestoreFilename);
									break;
								case 2:
									backupInfo = RestoreBackupFromZip(childRestoreTraitment, restoreConnection, Daemon, sqlLockContext, RestoreFilename);
									break;
								case 3:
									backupInfo = RestoreDossierIsolation(childRestoreTraitment, restoreConnection, Daemon, sqlLockContext, RestoreFilename);
									break;
								}

								using (ContexteReplicateur ctx = new ContexteReplicateur(childRestoreTraitment, Daemon.CreateEnvironment(), restoreConnection)) {
									using (ProgressTraitment.DoLogToken log = childRestoreTraitment.Doing("Nettoyage après restauration")) {
										if (RestoreTypes.Standard == RType)
										{
											// Both counter tables are emptied before the saved
											// rows are inserted, so the values loaded from the
											// backup are discarded.
											foreach (string restoreTable in new string[]{"maxtable", "maxcodebarre"})
											{
												log.SetProgress("Suppression de la table «{0}»", restoreTable);
												SQLDirectReader PgCommand = new SQLDirectReader(restoreConnection, "TRUNCATE " + restoreTable);
												PgCommand.Execute(childRestoreTraitment);
											}

											// Les maximum d'IDs ont été sauvegardés en début de restauration, on les remets à jour maintenant
											log.SetProgress("Restauration des maximums");
											foreach (MaxTableSaveFormatItem fi in MaxTBL.Data.Items)
											{
												// Each value goes through EscapeSqlString, so a name
												// like o'x becomes 'o''x' inside the literal.
												SQLDirectReader insertCommand = new SQLDirectReader(restoreConnection,
													String.Format("INSERT INTO MaxTable (nomtable, max_no_interne) VALUES ('{0}', '{1}')", EscapeSqlString(fi.Tbl), EscapeSqlString(fi.No))
												);
												insertCommand.Execute(childRestoreTraitment);
											}

											foreach (MaxTableSaveFormatItem fi in MaxCB.Data.Items)
											{
												SQLDirectReader insertCommand = new SQLDirectReader(restoreConnection,
													String.Format("INSERT INTO MaxCodeBarre (type, max_code) VALUES ('{0}', '{1}')", EscapeSqlString(fi.Tbl), EscapeSqlString(fi.No))
												);
												insertCommand.Execute(childRestoreTraitment);
											}
											// Le client doit se sync entièrement. On suppose le backup de toutes les opérations...
											if (Daemon.IsTLR)
											{
												Daemon.SetInternalValue(ctx, InternalDataTypes.BaseSyncDate, StringSQL.FormatSQLDateTime(DateTime.Now));

												// suppression des opérations déléguées ou reçues dont on n'a pas besoin en synchronisation
												log.SetProgress("Suppression des opérations");
												// Deletes every operation that has neither the
												// forward flag nor the received flag; forwarded or
												// received operations are kept.
												new SQLDirectReader(restoreConnection, "DELETE FROM operations WHERE (flag & " + Convert.ToString(Convert.ToInt16(OperationFlag.OPFlag_Forward))
												                                    + ") = 0 AND (flag & " + Convert.ToString(Convert.ToInt16(OperationFlag.OPFlag_Received)) + ") = 0")
													.Execute(RestoreTraitment); // on ne peut pas indexer sur les opérations déléguées !
											}
										}

										// invalide la liste des modules, ainsi la restauration du NUR est éclatante aux sync.
										Daemon.RefreshEnv(ctx);

										// envoi dans un flux le temps de la synchronisation, se replacera automatiquement
										// (si on sauvegarde le SBD la base doit être envoyée dans sa totalité)
										Daemon.SetInternalValue(ctx, InternalDataTypes.StartStreamingDate, StringSQL.FormatSQLDateTime(DateTime.Now));
										// Runs for every restore type, after the streaming date is
										// set and before the rights are applied.
										Daemon.SqlPool.ForceRemiseAJour(childRestoreTraitment, restoreConnection, "unaccent", new System.Decimal(8));

										log.SetProgress("Positionnement des droits utilisateurs");
										try
										{
											// The schema is reloaded before ControlDb because the
											// restore has replaced every table. ControlDb gets
											// both the main user and the read-only user, and any
											// failure is wrapped with a translated message.
											Daemon.SqlPool.ReloadSchema(restoreConnection);
											Daemon.ControlDb(childRestoreTraitment, Daemon.SqlPool, restoreConnection, Daemon.Config.SQLServerURL.User, Daemon.Config.SQLServerROURL.User);
										}
										catch (Exception e)
										{
											throw new Exception(LoadPack.Translate("Erreur à la restauration des droits pour l'utilisateur en lecture seule"), e);
										}

										// Enfin un tag quand-même !
										log.SetProgress("Tag de la base");
										// The base gets its NUR tag only here, after loading and
										// rights have succeeded; an earlier failure leaves it
										// blank from the invalidation step.
										Daemon.SetInternalValue(ctx, InternalDataTypes.BDDNUR, Daemon.Environment.NUR.ToString());
										// une sauvegarde de maintenance active immédiatement le mode maintenance SQL
										if (null != backupInfo) {
											if (backupInfo.Kind == SauvegardeBdd.DumpDBReasons.Maintenance) {
												Daemon.SetInternalValue(ctx, InternalDataTypes.SQLMaintenance, "YES");
											}
										}
									}
								}

								try
								{
									using (ContexteReplicateur mctx = new ContexteReplicateur(childRestoreTraitment, Daemon.CreateEnvironment(), restoreConnection))
										Task.WaitAll(Daemon.DoBddMaintenanceAsync(mctx, true, false));
								}
								catch (Exception e)
								{
									logs.Warning(e);
								}

								// Attends la fin de la restauration, pour supprimer le tmp
								if (RType != RestoreTypes.IsolationRestoreRapide)
								{
									File.Delete(RestoreFilename);
									File.Delete(RestoreFilename + ".properties");
								}
								else
								if (Directory.Exists(RestoreFilename))
									Directory.Delete(RestoreFilename, true);

								// Resetting both stores lets the next Standard restore read fresh
								// counters; before this point, a crash would leave them to be
								// reused.
								MaxCB.Data = new MaxTableSaveFormat();
								MaxTBL.Data = new MaxTableSaveFormat();

								using (ContexteReplicateur ctx = new ContexteReplicateur(childRestoreTraitment, Daemon.CreateEnvironment(), restoreConnection))
									Daemon._ReloadRepParams(ctx);

								// Runs after the parameters are reloaded and before the photo
								// repair is planned.
								LastChanceExport Export = new LastChanceExport(Daemon);
								Export.RestoreDone();

								using (ContexteReplicateur ctx = new ContexteReplicateur(childRestoreTraitment, Daemon.CreateEnvironment(), restoreConnection))
									Daemon.PlanPhotoRepair(ctx);

								chrono.Stop();
								logs.Info("Base restaurée en {0}", LoadPack.FormatDuration(chrono.ElapsedTime));

								// information sur la provenance de cette restauration
								if (null == backupInfo) {
									logs.NF525.Audit220_Restauration(DateTime.UtcNow, "aucune information sur la provenance de la sauvegarde restaurée n'a été trouvée");
								} else {
									logs.NF525.Audit220_Restauration(backupInfo.Date, String.Format("restauration de la sauvegarde du NUR {0} (mode: {1})", backupInfo.NUR, backupInfo.Kind));
								}
							}
						}
					}
					catch (Exception E)
					{
						logs.Error(E);
						throw;
					}
					finally
					{
						Daemon.SqlPool.ReleaseExclusiveAccess(sqlLockContext);
					}
				}
			}
		}

		/// <summary>
		/// Doubles single quotes for use inside a '...' literal, so it's becomes it''s. A null
		/// value stays null, which String.Format prints as nothing, giving ''.
		/// </summary>
		static string EscapeSqlString(string value)
		{
			return value == null ? value : value.Replace("'", "''");
		}

		/// <summary>
		/// Wraps the name in double quotes and doubles any quote inside, so my"view becomes
		/// "my""view"; a null name becomes "".
		/// </summary>
		static string QuoteSqlIdentifier(string name)
		{
			return "\"" + (name ?? "").Replace("\"", "\"\"") + "\"";
		}

		/// <summary>
		/// Empties the public schema in order: views, then tables, then functions, then one named
		/// type. Each pass collects all names first and drops them afterwards, so no drop runs
		/// while the catalog query is still being read. Any failure is wrapped in one translated
		/// exception.
		/// </summary>
		private static void CleanBaseForRestore(ProgressTraitment RestoreTraitment, DbConnection SqlConnection) {
			using (ProgressTraitment.DoLogToken step = RestoreTraitment.Doing("Nettoyage de la base pour restauration"))
			{
				try
				{
					List<string> sqlElements = new List<string>();

					ULog logs = RestoreTraitment.Logs;

					step.SetProgress("Suppression des vues existantes...");
					{
						SQLDirectReader reader = new SQLDirectReader(SqlConnection, 
							"select viewname from pg_views where schemaname = 'public'");
						reader.DatasTraitment += delegate(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
						{
							while (SqlDataResult.DataReader.Read())
							{
								sqlElements.Add(SqlDataResult.DataReader.GetString(0));
							}
						};
						reader.Execute(RestoreTraitment);

						// IF EXISTS is needed because CASCADE on one view can already have dropped
						// views that come later in the list.
						foreach (string name in sqlElements)
						{
							new SQLDirectReader(SqlConnection,
								string.Format("DROP VIEW IF EXISTS {0} CASCADE", QuoteSqlIdentifier(name))).Execute(RestoreTraitment);
						}

						sqlElements.Clear();
					}


					step.SetProgress("Suppression des tables existantes...");
					{
						SQLDirectReader reader = new SQLDirectReader(SqlConnection,
							"select tablename from pg_tables where schemaname = 'public'");
						reader.DatasTraitment += delegate(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
						{
							while (SqlDataResult.DataReader.Read())
							{
								sqlElements.Add(SqlDataResult.DataReader.GetString(0));
							}
						};

						reader.Execute(RestoreTraitment);

						foreach (string name in sqlElements)
						{
							new SQLDirectReader(SqlConnection,
												string.Format("DROP TABLE {0} CASCADE", QuoteSqlIdentifier(name))).Execute(RestoreTraitment);
						}

						sqlElements.Clear();
					}

					step.SetProgress("Suppression des fonctions existantes...");
					{
						string proquery;

						// A non-Npgsql connection or a server whose major version is below 10 uses
						// the proisagg filter, and newer ones use prokind; both skip aggregates
						// and functions that have a non-empty probin.
						Npgsql.NpgsqlConnection cnn = SqlConnection as Npgsql.NpgsqlConnection;
						if (cnn == null || cnn.PostgreSqlVersion.Major < 10)
							proquery = "SELECT proname, oidvectortypes(proargtypes) FROM pg_proc INNER JOIN pg_namespace ns ON (pg_proc.pronamespace = ns.oid) WHERE ns.nspname = 'public' AND proisagg = false AND (probin = '' OR probin IS NULL) ORDER BY proname";
						else
							proquery = "SELECT proname, oidvectortypes(proargtypes) FROM pg_proc INNER JOIN pg_namespace ns ON (pg_proc.pronamespace = ns.oid) WHERE ns.nspname = 'public' AND prokind != 'a' AND (probin = '' OR probin IS NULL) ORDER BY proname";

						SQLDirectReader reader = new SQLDirectReader(SqlConnection, proquery);
						reader.DatasTraitment += delegate(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
						{
							while (SqlDataResult.DataReader.Read())
							{
								// Only the name is quoted; the argument types are kept as listed,
								// for example "calc"(integer, text), so each overload is dropped
								// by its own signature.
								sqlElements.Add(string.Format("{0}({1})", QuoteSqlIdentifier(SqlDataResult.DataReader.GetString(0)), SqlDataResult.DataReader.GetString(1)));
							}
						};

						reader.Execute(RestoreTraitment);

						foreach (string name in sqlElements)
						{
							new SQLDirectReader(SqlConnection,
												string.Format("DROP FUNCTION {0} CASCADE", name))
								.Execute(RestoreTraitment);
						}

						sqlElements.Clear();
					}

					step.SetProgress("Suppression des types existants...");
                    {
                        new SQLDirectReader(SqlConnection, "DROP TYPE IF EXISTS dcounttype").Execute(RestoreTraitment);
                    }
				}
				catch (Exception e)
				{
					throw new Exception(LoadPack.Translate("Impossible de nettoyer le schéma existant !"), e);
				}
			}
		}

		/// <summary>
		/// Pipes a gzip SQL dump into psql. The -e option echoes each statement, which lets the
		/// output handlers know the current query. A non-zero exit code raises an exception
		/// carrying the caller's context data.
		/// </summary>
		private static void RestoreBackupClassic(ProgressTraitment restoreTraitment, DbConnection SqlConnection, RepDaemon Daemon, SqlAccessLockContext lc, string BddPath) {
			using (ProgressTraitment.DoLogToken step = restoreTraitment.Doing("Restauration legacy"))
			{
				CleanBaseForRestore(restoreTraitment, SqlConnection);

				ULog logs = restoreTraitment.Logs;
				step.SetProgress("Utilitaire de restauration");
				VNWURL ServerURL = Daemon.Config.SQLServerURL;
				string args = "";
				string runProgram = "";
				runProgram = "psql";
				string Port = "";
				if (ServerURL.Port > 0)
					Port = " -p " + ServerURL.Port.ToString();

				args = " -e -d " + ServerURL.Path + " -q -h " + ServerURL.Host + Port;

				Thread currentThread = Thread.CurrentThread;
				ProcessCaller Caller = new ProcessCaller(Daemon.Config.BddSaveUtilities + runProgram, args, ".", null);
				string currentQuery = "";
				// A line containing ERREUR or ERROR is logged against the last echoed query,
				// unless that query starts with "drop " or is an "alter ... drop ..." statement.
				// For example, an error after "DROP TABLE x;" is not logged. Any other line
				// becomes the current query.
				Caller.StdOutReceived += delegate(ProcessCaller Caller2, string Text)
				{
					if (Text.IndexOf("ERREUR") >= 0 || Text.IndexOf("ERROR") >= 0) {
						var low = currentQuery.ToLower().Trim();
						if ((!low.StartsWith("drop ")) && (!(low.StartsWith("alter ") && low.Contains(" drop ")))) {
							logs.Error("Erreur sur la requête «{0}» : {1}", currentQuery, Text);
						}
					} else { 
						currentQuery = Text;
						step.SetProgress("Query: {0}", currentQuery);
						logs.Log(logger.LogLevel.DEBUG, "{0}", currentQuery);
					}
				};

				Caller.StdErrReceived += delegate(ProcessCaller Caller2, string Text)
				{
					if (Text.IndexOf("ERREUR") >= 0 || Text.IndexOf("ERROR") >= 0) {
						var low = currentQuery.ToLower().Trim();
						if ((!low.StartsWith("drop ")) && (!(low.StartsWith("alter ") && low.Contains(" drop ")))) {
							logs.Error("Erreur sur la requête «{0}» : {1}", currentQuery, Text);
						}
					} else {
						currentQuery = Text;
						step.SetProgress("Query: {0}", currentQuery);
						logs.Log(logger.LogLevel.DEBUG, "{0}", currentQuery);
					}
				};

				Caller.OutputErrorEncoding = Encoding.Default;

				// va taper dans la base (jusqu'à la chiée) il faut dont positionner les variables d'environnement pour l'accès à la base (au moins le user et le password)
				Environment.SetEnvironmentVariable("PGUSER", ServerURL.User);
				Environment.SetEnvironmentVariable("PGPASSWORD", ServerURL.Password);

				lc.LockProgress = 33;
				Caller.Run(); // commence le processus

				// Everything goes through the filter, which passes each complete line to psql's
				// stdin unless it is a REFRESH MATERIALIZED VIEW line.
				Stream input = File.Open(BddPath, FileMode.Open);
				try {
					GZipInputStream gzi = new GZipInputStream(input);

					RefreshMatViewSqlFilter filter = new RefreshMatViewSqlFilter(Caller.WriteBytes);

					byte[] chunk = new byte[64 * 1024];
					// count starts non-zero so the loop runs at least once, and a zero-byte Read
					// ends it; Flush then sends a last line that has no newline.
					int count = chunk.Length;
					while (count > 0) {
						restoreTraitment.CancelCheck();
						count = gzi.Read(chunk, 0, chunk.Length);
						if (count > 0) {
							filter.Feed(chunk, 0, count);
						}
					}
					filter.Flush();
					if (filter.RemovedCount > 0) {
						logs.Info("{0} instruction(s) REFRESH MATERIALIZED VIEW ignorée(s) lors de la restauration.", filter.RemovedCount);
					}
				} finally {
					input.Close();
				}

				// \q is sent only after all data has been written, and WaitForExit then waits for
				// psql to finish running it.
				Caller.WriteLine(@"\q");

				Caller.WaitForExit();
				lc.LockProgress = 100;
				if (Caller.ExitCode != 0)
					throw new Exception(LoadPack.StringFormat("Le processus de restauration a échoué ({0})!", (string)Caller.ContextReturnData));
			}
		}

		/// <summary>
		/// Resolves an archive entry name under ZonePath, or under the current directory when
		/// ZonePath is empty. A result outside that directory throws, so "../x" is rejected. The
		/// trailing separator in the prefix keeps "/zone-other/f" from matching the zone "/zone".
		/// </summary>
		private static string CheminDansZone(RepDaemon daemon, string nom) {
			string zone = daemon.Config.ZonePath;
			string baseDir = Path.GetFullPath(String.IsNullOrEmpty(zone) ? "." : zone);
			string cible = Path.GetFullPath(Path.Combine(baseDir, nom));
			string prefixe = baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? baseDir : baseDir + Path.DirectorySeparatorChar;
			if (!cible.StartsWith(prefixe, StringComparison.OrdinalIgnoreCase))
				throw new InvalidDataException(String.Format("Entrée d'archive hors de la zone : {0}", nom));
			return cible;
		}

		/// <summary>
		/// Creates any missing directories and always overwrites, since FileMode.Create truncates
		/// an existing file. flux is the archive stream positioned at the entry, and CopyTo reads
		/// it to the entry's end.
		/// </summary>
		private static void RestoreMedia(ProgressTraitment restoreTraiment, RepDaemon daemon, string nom, Stream flux) {
			var electron = CheminDansZone(daemon, nom);
			var dir = Path.GetDirectoryName(electron);
			if (!Directory.Exists(dir)) {
				Directory.CreateDirectory(dir);
			}

			using (var fileDump = File.Open(electron, FileMode.Create, FileAccess.Write, FileShare.Read)) {
				flux.CopyTo(fileDump);
			}
		}

		/// <summary>
		/// Writes the entry only when no file exists at that path, so audit files already on disk
		/// are kept as they are.
		/// </summary>
		private static void RestoreAuditArchive(ProgressTraitment restoreTraiment, RepDaemon daemon, string nom, Stream flux) {
			var electron = CheminDansZone(daemon, nom);
			if (!File.Exists(electron)) {
				var dir = Path.GetDirectoryName(electron);
				if (!Directory.Exists(dir)) {
					Directory.CreateDirectory(dir);
				}

				using (var fileDump = File.Open(electron, FileMode.Create, FileAccess.Write, FileShare.Read)) {
					flux.CopyTo(fileDump);
				}
			}
		}

		/// <summary>
		/// Same rule as the audit files: a log file already on disk is never replaced.
		/// </summary>
		private static void RestoreLogsArchive(ProgressTraitment restoreTraiment, RepDaemon daemon, string nom, Stream flux) {
			var electron = CheminDansZone(daemon, nom);
			if (!File.Exists(electron)) {
				var dir = Path.GetDirectoryName(electron);
				if (!Directory.Exists(dir)) {
					Directory.CreateDirectory(dir);
				}

				using (var fileDump = File.Open(electron, FileMode.Create, FileAccess.Write, FileShare.Read)) {
					flux.CopyTo(fileDump);
				}
			}
		}

		/// <summary>
		/// Same rule again: an existing archive file is left untouched, and only missing ones are
		/// written from the backup.
		/// </summary>
		private static void RestoreArchiveFiscale(ProgressTraitment restoreTraiment, RepDaemon daemon, string nom, Stream flux) {
			var electron = CheminDansZone(daemon, nom);
			if (!File.Exists(electron)) {
				var dir = Path.GetDirectoryName(electron);
				if (!Directory.Exists(dir)) {
					Directory.CreateDirectory(dir);
				}

				using (var fileDump = File.Open(electron, FileMode.Create, FileAccess.Write, FileShare.Read)) {
					flux.CopyTo(fileDump);
				}
			}
		}

		/// <summary>
		/// Empties the schema, starts psql, then walks the zip entries in archive order. Every
		/// ".sql" entry is streamed through the REFRESH filter into stdin, while the other entries
		/// are dispatched by name prefix to files in the zone. It returns the backup information,
		/// or null when "informations.txt" is absent.
		/// </summary>
		private static SauvegardeBdd.SauvegardeInfo RestoreBackupFromZip(ProgressTraitment restoreTraitment, DbConnection SqlConnection, RepDaemon daemon, SqlAccessLockContext lc, string bddPath) {
			using (ProgressTraitment.DoLogToken step = restoreTraitment.Doing("Restauration depuis ZIP"))
			{
				CleanBaseForRestore(restoreTraitment, SqlConnection);

				ULog logs = restoreTraitment.Logs;
				step.SetProgress("restauration");
				VNWURL ServerURL = daemon.Config.SQLServerURL;
				string args = "";
				string runProgram = "";
				runProgram = "psql";

				string Port = "";
				if (ServerURL.Port > 0)
					Port = " -p " + ServerURL.Port.ToString();

				args = " -e -d " + ServerURL.Path + " -q -h " + ServerURL.Host + Port;
				ProcessCaller Caller = new ProcessCaller(daemon.Config.BddSaveUtilities + runProgram, args, ".", null);
				Caller.OutputEncoding = System.Text.Encoding.UTF8;
				Caller.OutputErrorEncoding = System.Text.Encoding.UTF8;
				string currentQuery = "";
				bool warnInsteadError = false;
				System.Text.StringBuilder errorMsg = new System.Text.StringBuilder();
				Caller.StdOutReceived += delegate(ProcessCaller Caller2, string Text)
				{
					currentQuery = Text;
					step.SetProgress("{0}", currentQuery);
					logs.Debug("{0}", currentQuery);
				};

				// stderr lines are gathered into one message. When a new line starts with "err"
				// (any case), the gathered message is logged, unless one of the three tolerated
				// phrases appears in it past its first character, and a new message begins. Errors
				// seen during an entry whose name contains "validates" are logged as warnings.
				Caller.StdErrReceived += delegate(ProcessCaller Caller2, string Text)
				{
					if (Text.ToLower().StartsWith("err")) {
						var st = errorMsg.ToString();
						if ((st.Length > 0)
						&& (st.IndexOf("doit être le propriétaire du schéma public", StringComparison.InvariantCultureIgnoreCase) <= 0)  // ALTER SCHEMA public OWNER TO ...
						&& (st.IndexOf(" n'existe pas", StringComparison.InvariantCultureIgnoreCase) <= 0)  // DROP FUNCTION x($1) ; // $1 -> pas idéal à détecter
						&& (st.IndexOf(" existe déjà", StringComparison.InvariantCultureIgnoreCase) <= 0)) {
							if (warnInsteadError) {
								logs.Warning("Erreur de restauration : {0}", st);
							} else {
								logs.Error("Erreur de restauration : {0}", st);
							}
						}
						errorMsg.Clear();
					}
					errorMsg.AppendLine(Text);
				};

				// va taper dans la base (jusqu'à la chiée) il faut dont positionner les variables d'environnement pour l'accès à la base (au moins le user et le password)
				Environment.SetEnvironmentVariable("PGUSER", ServerURL.User);
				Environment.SetEnvironmentVariable("PGPASSWORD", ServerURL.Password);

				SauvegardeBdd.SauvegardeInfo backupInfo = null; // on alimente si possible pendant la restauration.

				lc.LockProgress = 33;
				Caller.Run(); // commence le processus

				bool restoredPhotos = false;
				bool restoredAttachments = false;
				// stdin is taken only after Run, and the filter writes to it directly, so each
				// complete line reaches psql as soon as it is fed.
				Stream stdin = Caller.GetWriteStream();
				using (Stream input = File.Open(bddPath, FileMode.Open, FileAccess.Read, FileShare.Read)) {
					using (ZipInputStream zi = new ZipInputStream(input)) {
						ZipEntry currentfile;
						while ((currentfile = zi.GetNextEntry()) != null) {
							step.SetProgress("Restauration de {0}", currentfile.Name);
							if (currentfile.Name.EndsWith(".sql")) {
								// The warning mode follows the current entry, and stderr lines are
								// handled asynchronously, so a message is logged with the mode in
								// force when the next "err" line arrives.
								warnInsteadError = currentfile.Name.Contains("validates");
								using (restoreTraitment.Doing("restauration données")) {
									RefreshMatViewSqlFilter filter = new RefreshMatViewSqlFilter(stdin.Write);
									byte[] chunk = new byte[128 * 1024];
									int count;
									while ((count = zi.Read(chunk, 0, chunk.Length)) > 0) {
										restoreTraitment.CancelCheck();
										filter.Feed(chunk, 0, count);
									}
									filter.Flush();
									// Flushing after each entry pushes that file's last statements
									// to psql before the next entry begins.
									stdin.Flush();
									if (filter.RemovedCount > 0) {
										logs.Info("{0} instruction(s) REFRESH MATERIALIZED VIEW ignorée(s) lors de la restauration.", filter.RemovedCount);
									}
								}
							}
							else if(currentfile.Name=="informations.txt") {
								backupInfo = SauvegardeBdd.SauvegardeInfo.LoadFromXML(zi);
							} else if (currentfile.Name.StartsWith("audit-nf525")) {// audit-nf525/piste-audit-fiable.jet, audit-nf525/piste-audit.jet ou si vraiment trop peu de place sur une partition audit-nf525/index.txt
								using (restoreTraitment.Doing("restauration piste JET {0}", currentfile.Name)) {
									RestoreAuditArchive(restoreTraitment, daemon, currentfile.Name, zi);
								}
							} else if (currentfile.Name.StartsWith("medias")) {
								// The photos directory and its web cache are wiped only on the
								// first photos entry, and the attachments directory only on the
								// first attachments entry. Later entries just add files, and other
								// media folders are overwritten without being wiped.
								if (currentfile.Name.Contains("photos")) {
									if (!restoredPhotos) {
										using (restoreTraitment.Doing("Nettoyage des photos")) {
											if (Directory.Exists(Path.Combine(daemon.Config.ZonePath, "medias", "photos"))) {
												Directory.Delete(Path.Combine(daemon.Config.ZonePath, "medias", "photos"), true);
											}
										}
										using (restoreTraitment.Doing("Nettoyage des caches photos")) {
											if (Directory.Exists(Path.Combine(daemon.Config.ZonePath, "web-cache", "medias", "photos"))) {
												Directory.Delete(Path.Combine(daemon.Config.ZonePath, "web-cache", "medias", "photos"), true);
											}
										}
										restoredPhotos = true;
									}
								} else if (currentfile.Name.Contains("attachments")) {
									if (!restoredAttachments) {
										using (restoreTraitment.Doing("Nettoyage des PJ")) {
											if (Directory.Exists(Path.Combine(daemon.Config.ZonePath, "medias", "attachments"))) {
												Directory.Delete(Path.Combine(daemon.Config.ZonePath, "medias", "attachments"), true);
											}
										}
										restoredAttachments = true;
									}
								}
								RestoreMedia(restoreTraitment, daemon, currentfile.Name, zi);
							} else if (currentfile.Name.StartsWith("logs")) {
								RestoreLogsArchive(restoreTraitment, daemon, currentfile.Name, zi);
							} else if (currentfile.Name.StartsWith("archives")) {
								RestoreArchiveFiscale(restoreTraitment, daemon, currentfile.Name, zi);
							}
						}
					}
				}

				// \q is written after every entry has been handled, so psql quits only once all
				// SQL has been sent.
				Caller.WriteLine(@"\q");
				stdin.Flush();

				Caller.WaitForExit();
				lc.LockProgress = 100;
				if (Caller.ExitCode != 0)
					throw new Exception(LoadPack.StringFormat("Le processus de restauration a échoué ({0})!", (string)Caller.ContextReturnData));

				return backupInfo;
			}
		}

		/// <summary>
		/// Checks the dump's hashes, empties the schema, then runs pg_restore in directory format
		/// with --clean and as many jobs as there are processors. When possible, it uses a list
		/// that skips materialized view refreshes. It always returns null, so a directory restore
		/// never sets the maintenance flag.
		/// </summary>
		private static SauvegardeBdd.SauvegardeInfo RestoreDossierIsolation(
			ProgressTraitment restoreTraitment
			, DbConnection SqlConnection
			, RepDaemon daemon
			, SqlAccessLockContext lc
			, string bddPath)
		{
			using (var step = restoreTraitment.Doing("Restauration de la base vers {0}", bddPath)) {
				ULog logs = restoreTraitment.Logs;

				ControleSavThread controlHash = new ControleSavThread();
				try {
					// A false result and an exception from the check both end up in the catch,
					// which logs them and rethrows.
					if (!controlHash.ControlHash(bddPath)) {
						logs.Error(String.Format("L'archive \"{0}\" est corrompue", bddPath));
						throw new Exception(String.Format("L'archive \"{0}\" est corrompue", bddPath));
					}
				} catch (Exception FileException) {
					logs.Error(FileException);
					logs.Error("L'archive \"{0}\" est corrompue", bddPath);
					throw FileException;
				}

				CleanBaseForRestore(restoreTraitment, SqlConnection);

				var ServerURL = daemon.Config.SQLServerURL;
				string Port = "";
				if (ServerURL.Port > 0) {
					Port = " --port=" + ServerURL.Port.ToString();
				}

				var cpt = 0;
				var lastDone = 0;
				// Progress is reset to a single step with a fixed total, and each non-empty
				// verbose stderr line counts as one done. For example, 11000 lines out of 22000
				// show 50%.
				restoreTraitment.Stats.ClearSteps();
				restoreTraitment.Stats.AddStep(new ProgressStep("Traitement", "", true));
				restoreTraitment.Stats.ChangeToStep(0, 22000);
				string listFilePath = GenererListeRestoreSansRefreshMatViews(daemon, bddPath, logs);
				// For example, host h, port 5432, 8 processors and database db give "--clean
				// --verbose --host=h --port=5432 --jobs=8 --format=d --dbname=db" followed by the
				// quoted path, with --use-list added before --format when a list exists.
				var runArgs = " --clean --verbose --host=" + ServerURL.Host + Port
					+ " --jobs=" + Environment.ProcessorCount.ToString()
					+ (listFilePath != null ? " --use-list=\"" + listFilePath + "\"" : "")
					+ " --format=d --dbname=" + ServerURL.Path + " \"" + bddPath + "\"";

				try {
					using (Process process = new Process()) {
						process.ErrorDataReceived += new DataReceivedEventHandler((sender, e) =>
						{
							if (!String.IsNullOrEmpty(e.Data)) {
								logs.Info(e.Data);

								restoreTraitment.Stats.CurrentNbMade++;
								cpt++;
								var progression = (int)((restoreTraitment.Stats.CurrentNbMade * 100) / restoreTraitment.Stats.CurrentNbToDo);
								if (progression != lastDone) {
									step.SetProgress("{0}% - {1}", progression, e.Data);
								}
							}
						});
						ProcessStartInfo Info = new ProcessStartInfo();
						Info.FileName = Path.Combine(daemon.Config.BddSaveUtilities, "pg_restore");
						Info.UseShellExecute = false;
						Info.Arguments = runArgs;
						Info.StandardErrorEncoding = System.Text.Encoding.UTF8;
						Info.RedirectStandardError = true;
						Environment.SetEnvironmentVariable("PGUSER", ServerURL.User);
						Environment.SetEnvironmentVariable("PGPASSWORD", ServerURL.Password);
						// timeout en cas de sauvegarde très concurrencée...
						Environment.SetEnvironmentVariable("PGOPTIONS", "-c lock_timeout=5min -c statement_timeout=2h");
						step.SetProgress("Attente fin du processus");
						process.StartInfo = Info;
						process.Start();
						// Asynchronous reading must start after Start, and the WaitForExit
						// overload without a timeout also waits for the redirected stderr lines to
						// be delivered.
						process.BeginErrorReadLine();
						process.WaitForExit();
					}
				} finally {
					// The temporary list is removed whether or not pg_restore succeeded, and a
					// failed delete is ignored.
					if (listFilePath != null && File.Exists(listFilePath)) {
						try { File.Delete(listFilePath); } catch { }
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Produit un fichier de liste (format --use-list de pg_restore) identique à pg_restore --list
		/// mais sans les lignes <c>MATERIALIZED VIEW DATA</c> (rafraîchissement REFRESH MATERIALIZED VIEW).
		/// Retourne null si aucune ligne n'a été retirée ou en cas d'erreur (fallback = restauration standard).
		/// </summary>
		private static string GenererListeRestoreSansRefreshMatViews(RepDaemon daemon, string bddPath, ULog logs) {
			try {
				var lines = new List<string>();
				using (Process listProc = new Process()) {
					// Lines arrive on another thread; the WaitForExit overload without a timeout
					// returns only after the last one has been added.
					listProc.OutputDataReceived += new DataReceivedEventHandler((sender, e) =>
					{
						if (e.Data != null) {
							lines.Add(e.Data);
						}
					});
					ProcessStartInfo listInfo = new ProcessStartInfo();
					listInfo.FileName = Path.Combine(daemon.Config.BddSaveUtilities, "pg_restore");
					listInfo.UseShellExecute = false;
					listInfo.Arguments = " --list \"" + bddPath + "\"";
					listInfo.StandardOutputEncoding = System.Text.Encoding.UTF8;
					listInfo.RedirectStandardOutput = true;
					listProc.StartInfo = listInfo;
					listProc.Start();
					listProc.BeginOutputReadLine();
					listProc.WaitForExit();
					if (listProc.ExitCode != 0) {
						logs.Error("Impossible de générer la liste des objets pour la restauration (pg_restore --list a échoué). Restauration standard (avec REFRESH des vues matérialisées).");
						return null;
					}
				}
				var kept = new List<string>();
				int removed = 0;
				foreach (var line in lines) {
					// A plain ordinal substring test on each listed line. For example, "3456; 0
					// 16789 MATERIALIZED VIEW DATA public mv owner" is dropped, and every other
					// line is kept in its original order.
					if (line.IndexOf("MATERIALIZED VIEW DATA", StringComparison.Ordinal) >= 0) {
						removed++;
					} else {
						kept.Add(line);
					}
				}
				if (removed == 0) {
					return null;
				}
				// A GUID name in the temp directory gives each restore its own file; the caller
				// deletes it after pg_restore ends.
				string listFilePath = Path.Combine(Path.GetTempPath(), "pg_restore_" + Guid.NewGuid().ToString("N") + ".list");
				File.WriteAllLines(listFilePath, kept, System.Text.Encoding.UTF8);
				logs.Info(String.Format("{0} rafraîchissement(s) de vue matérialisée exclus de la restauration.", removed));
				return listFilePath;
			} catch (Exception e) {
				logs.Error(e);
				logs.Error("Erreur lors de la génération de la liste de restauration : restauration standard (avec REFRESH des vues matérialisées).");
				return null;
			}
		}

		/// <summary>
		/// Filtre de flux SQL : supprime les lignes qui commencent par
		/// "REFRESH MATERIALIZED VIEW" (insensible à la casse, espaces/TAB en tête ignorés).
		/// </summary>
		private sealed class RefreshMatViewSqlFilter {
			/// <summary>
			/// The sink that receives every kept byte; written blocks are slices of the caller's
			/// buffer or of the carry buffer.
			/// </summary>
			readonly System.Action<byte[], int, int> _write;
			/// <summary>
			/// Holds the start of a line cut off at the end of a chunk, up to its newline. It grows
			/// when needed and is never shrunk; only the first _carryLen bytes are valid.
			/// </summary>
			byte[] _carry = new byte[0];
			int _carryLen = 0;
			int _removed = 0;

			static readonly byte[] Prefix = Encoding.ASCII.GetBytes("REFRESH MATERIALIZED VIEW");

			public RefreshMatViewSqlFilter(System.Action<byte[], int, int> write) {
				_write = write;
			}

			public int RemovedCount { get { return _removed; } }

			/// <summary>
			/// Sends complete lines onward and keeps any unfinished line in the carry buffer.
			/// Example: "SELECT 1;\nREFRESH MAT" writes "SELECT 1;\n" and keeps "REFRESH MAT"; the
			/// next chunk "ERIALIZED VIEW v;\nX" completes that line, drops it (count 1) and keeps
			/// "X" until Flush.
			/// </summary>
			public void Feed(byte[] buf, int offset, int count) {
				if (count <= 0) {
					return;
				}
				int end = offset + count;
				int pos = offset;

				// première phase : finir une ligne entamée dans l'appel précédent
				if (_carryLen > 0) {
					int nlRel = IndexOf(buf, pos, end, (byte)'\n');
					// stop includes the newline, so the finished line carries its '\n' when
					// emitted or dropped.
					int stop = nlRel >= 0 ? nlRel + 1 : end;
					AppendCarry(buf, pos, stop - pos);
					if (nlRel < 0) {
						return; // on a besoin de plus de chunks pour valider la ligne complète
					}
					EmitLine(_carry, 0, _carryLen);
					_carryLen = 0;
					pos = stop;
				}

				// phase rapide : recopie en bloc les passages sans REFRESH,
				// écarte (en notant les sauts) les lignes matched
				int writeStart = pos;
				while (pos < end) {
					int nl = IndexOf(buf, pos, end, (byte)'\n');
					if (nl < 0) {
						break;
					}
					int next = nl + 1;
					// A dropped line closes the pending block: the bytes before it are written in
					// one call, and the next block starts after its newline.
					if (IsRefreshLine(buf, pos, next)) {
						if (writeStart < pos) {
							_write(buf, writeStart, pos - writeStart);
						}
						writeStart = next;
						_removed++;
					}
					pos = next;
				}

				// carry : fin de dernière ligne (pas de '\n' trouvé dans ce chunk)
				if (writeStart < pos) {
					_write(buf, writeStart, pos - writeStart);
				}
				if (pos < end) {
					AppendCarry(buf, pos, end - pos);
				}
			}

			/// <summary>
			/// Must be called after the last Feed; otherwise a final line without a newline would
			/// never be written or counted.
			/// </summary>
			public void Flush() {
				if (_carryLen > 0) {
					EmitLine(_carry, 0, _carryLen);
					_carryLen = 0;
				}
			}

			void EmitLine(byte[] buf, int start, int len) {
				if (IsRefreshLine(buf, start, start + len)) {
					_removed++;
					return;
				}
				_write(buf, start, len);
			}

			void AppendCarry(byte[] buf, int offset, int count) {
				if (count <= 0) {
					return;
				}
				if (_carryLen + count > _carry.Length) {
					// Doubles from 256 bytes, or grows to the exact size when doubling is not
					// enough: 256 bytes held plus 300 new gives 512, which is too small, so the
					// buffer grows to 556.
					int newSize = _carry.Length == 0 ? 256 : _carry.Length * 2;
					if (newSize < _carryLen + count) {
						newSize = _carryLen + count;
					}
					Array.Resize(ref _carry, newSize);
				}
				Array.Copy(buf, offset, _carry, _carryLen, count);
				_carryLen += count;
			}

			static int IndexOf(byte[] buf, int start, int end, byte val) {
				for (int i = start; i < end; i++) {
					if (buf[i] == val) return i;
				}
				return -1;
			}

			/// <summary>
			/// A line matches only when, once spaces, tabs, CR and LF are trimmed at both ends, it
			/// begins with the prefix in any case and ends with ';'. For example, "  refresh
			/// materialized view mv;\r\n" matches, while a statement split over lines or followed
			/// by "-- note" does not.
			/// </summary>
			static bool IsRefreshLine(byte[] buf, int start, int endExcl) {
				int i = start;
				while (i < endExcl && IsSpace(buf[i])) i++;
				int j = endExcl;
				while (j > i && IsSpace(buf[j - 1])) j--; // inclut le \n final pour l'ignorer
				if (j <= i) return false;
				if (buf[j - 1] != (byte)';') return false;
				int lenTrim = j - i;
				// Rejecting short lines keeps the prefix comparison inside the trimmed range.
				if (lenTrim < Prefix.Length) return false;
				for (int k = 0; k < Prefix.Length; k++) {
					if (ToUpperAscii(buf[i + k]) != Prefix[k]) return false;
				}
				return true;
			}

			static bool IsSpace(byte b) {
				return b == (byte)' ' || b == (byte)'\t' || b == (byte)'\r' || b == (byte)'\n';
			}

			static byte ToUpperAscii(byte b) {
				// Seul le code ASCII compte (les termes SQL mots-clés sont en ASCII)
				if (b >= (byte)'a' && b <= (byte)'z') {
					// Subtracting 32 maps 'a'..'z' onto 'A'..'Z'; bytes of multibyte UTF-8
					// characters are left unchanged.
					return (byte)(b - 32);
				}
				return b;
			}
		}
	}
}
