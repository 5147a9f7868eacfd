/*
 * Prepares and validates the replication daemon's PostgreSQL database each time the connection
 * pool opens its original connection. SqlPool_PrepareOriginalSqlConnection first restores a
 * pending dump. SqlPool_OriginalSqlConnection then checks the licence and server version, ensures
 * the system tables exist, sets the boot tag and the BDDNUR value, runs conversions and cache
 * loads, and finishes with grants, administrator rights and cron tasks. The steps share state
 * through internal values (TagBoot, BDDNUR), SqlPool.IsBaseOkay and the Args flags
 * CancelConnection and EmergencyDone. Any step may lower IsBaseOkay, which steers the rest towards
 * emergency mode or a cancelled connection.
 */
using System;
using System.CodeDom.Compiler;
using System.CodeDom;
using System.Text;
using System.IO;
using System.Data;
using System.Data.Common;
using System.Reflection;
using System.Linq;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;

using norroZo.Utilitaire;

using TemplateObjet;

using RepCommon;

using RepClient;

using IDaemon;

using NetworkLayer;

using IOLicence;

using RepGestionBase;
using RepGestionBase.Replication;

using RepGestionSQL;

using logger;

using EmbeddedHttpServer;

using LoadResources;
using Parametre;
using System.Threading.Tasks;
using System.Runtime.ConstrainedExecution;
using System.Security.Cryptography.X509Certificates;

namespace RepDaemon
{
	public sealed partial class RepDaemon : ReplicationDaemon, IServiceDaemon
	{
		#region Gestion des BDD SQL

		/// <summary>
		/// Contrôle les données de la base
		/// </summary>
		public void ControlDb(ProgressTraitment ControlTraitment, SqlConnectionsPool SqlPool, DbConnection SqlConnection, string Owner, string ReaderUser) {
			// Everything runs under one progress step. Public schema rights are granted first,
			// then every BaseSchema entry is granted rights and may get the split index. An
			// ownership mismatch throws, which stops the loop and leaves the remaining tables
			// without grants.
			using (var Doing = ControlTraitment.Doing("Contrôle avançé de la base de données")) {
				Doing.SetProgress("Vérification schéma publique");
				var DO = new SQLDirectReader(SqlConnection, "GRANT ALL ON SCHEMA public TO public");
				DO.Execute(ControlTraitment);

				// Walks the cached schema, so SqlPool.ReloadSchema must already have run on this
				// connection, as SqlPool_OriginalSqlConnection does.
				foreach (InfoTable Table in SqlPool.BaseSchema) {
					Doing.SetProgress("Vérification table {0}", Table.Table);
					if (Table.TypeTable == TypeTable.TABLE) {
						// Only plain tables are checked for ownership; other entry kinds still
						// receive the grants below.
						if (Table.Owner != Owner) {
							throw new Exception(LoadPack.StringFormat("L'utilisateur «{0}» n'est pas le propriétaire de la table «{1}» !", Owner, Table.Table));
						}
					}
					// The table name comes from InfoTable's string conversion, not from
					// Table.Table.
					SQLDirectReader Direct = new SQLDirectReader(SqlConnection, string.Format("GRANT ALL PRIVILEGES ON TABLE {0} TO {1}", Table, Owner));
					Direct.Execute(ControlTraitment);
					// An empty reader user name skips the read-only grant.
					if (ReaderUser != "") {
						Direct = new SQLDirectReader(SqlConnection, string.Format("GRANT SELECT ON TABLE {0} TO {1}", Table, ReaderUser));
						Direct.Execute(ControlTraitment);
					}
					if (Table.TypeTable == TypeTable.TABLE) {
						// Index name is built from the table name, e.g. table "magasin" gives
						// "ix_magasin_id_nur".
						string sIndexColumHex = "ix_" + Table.Table + "_id_nur";
						// The index is created only when the cached schema lacks it and the table
						// has a "no_<table>" column.
						if (Table.Index.ReturnPos(sIndexColumHex) < 0 && Table.Champs.ReturnPos("no_" + Table.Table) >= 0) {
							using (ControlTraitment.LogDoing("Calcul de l'index ID/NUR de la table «{0}»", Table.Table)) {
								try {
									// The btree has two expressions: the low 14 bits of the number
									// and the remaining high bits. For no_magasin = 16390 the keys
									// are (6, 16384).
									Direct = new SQLDirectReader(SqlConnection, string.Format("CREATE INDEX {0} ON {1} USING btree ((no_{1} & 16383), (no_{1} & ~16383));", sIndexColumHex, Table));
									Direct.Execute(ControlTraitment);
								}
								catch (Exception Ex) {
									// An "index already exists" database error is treated as
									// success and not logged. Any other failure is logged, and the
									// loop goes on to the next table.
									var doLog = UEG_Exception.ContainsDbError(Ex);
									bool instruct = true;
									if (doLog != null) {
										if (StringSQL.GetSqlCommonError(doLog) == StringSQL.SqlCommonError.IndexAlreadyExist) {
											instruct = false;
										}
									}
									if (instruct) {
										ControlTraitment.Logs.Error(Ex);
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Writes a default TagBoot only when none is stored, so an existing tag is never
		/// overwritten. A master gets the current SQL-formatted timestamp, while any other
		/// replicator gets "need-download".
		/// </summary>
		void _ProceedReadBDDTag(ContexteReplicateur ctx) {
			string DefTag;
			if (_config.IsMasterRep) {
				DefTag = StringSQL.FormatSQLDateTime(DateTime.Now);
			}
			else {
				DefTag = "need-download";
			}
			// A whitespace-only tag counts as missing.
			if (GetInternalValue(InternalDataTypes.TagBoot, "").Trim() == "") {
				SetInternalValue(ctx, InternalDataTypes.TagBoot, DefTag);
			}
		}

		/// <summary>
		/// Returns false when the stored BDDNUR differs from the environment NUR, unless it can
		/// adopt the current NUR. It also returns false when a non-master base is still tagged
		/// "need-download".
		/// </summary>
		bool CheckBaseIntegrity(ContexteReplicateur ctx) {
			if (GetInternalValue(InternalDataTypes.BDDNUR) != _environment.NUR.ToString()) {
				var bExitNUR = false;
				try {
					SQLDirectReader dr;
					var conn = ctx.SqlConnection;
					var pt = ctx.ProgressTraitment;
					// An empty tableversion (count 0) leaves bExitNUR false, so the base is
					// reported as not intact.
					dr = new SQLDirectReader(conn, "SELECT COUNT(version) FROM tableversion");
					dr.ContextReturnData = null;
					dr.DatasTraitment += SQLDirectReader.ReadScalarDataTraitment;
					dr.Execute(pt);
					if (Convert.ToInt32(dr.ContextReturnData) > 0) {
						dr = new SQLDirectReader(conn, "SELECT version FROM tableversion WHERE nomtable = 'internaldatas'");
						dr.ContextReturnData = null;
						dr.DatasTraitment += SQLDirectReader.ReadScalarDataTraitment;
						dr.Execute(pt);
						// A missing internaldatas row counts as version 0, which is below 1.14, so
						// the NUR is adopted. A version of 1.13 adopts it; 1.14 or higher does
						// not.
						decimal vInternalDatas = 0;
						if (dr.ContextReturnData != null) {
							vInternalDatas = Convert.ToDecimal(dr.ContextReturnData);
						}
						if (vInternalDatas < 1.14m) {
							SetInternalValue(ctx, InternalDataTypes.BDDNUR, Env.NUR.ToString());
							bExitNUR = true;
						}
					}
				}
				catch { }
				// Any exception from the queries above also leaves bExitNUR false, so a failed
				// check counts as a non-intact base.
				if (bExitNUR == false) {
					ctx.Logs.Warning("La base a été détectée comme n'étant pas intègre !");
					return bExitNUR;
				}
			}
			if (_config.IsMasterRep == false && GetInternalValue(InternalDataTypes.TagBoot, "") == "need-download") {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Returns true only when every listed table exists. Otherwise it runs the embedded
		/// emergency script, tags the base "need-download" and reloads the schema. It returns false
		/// even on success. A script failure is rethrown unless emergencyAccepted.
		/// </summary>
		bool SqlPool_AssureSystemsTableExists(ContexteReplicateur ctx, bool emergencyAccepted) {
			string[] TablesCheck = {
				"societe", "magasin", "pays", "profil", "rep_replicateur", "rep_token", "maxtable", "mappage", "operations" ,
				"params_magasin_profil", "params_magasin", "params_profil", "params_base",
				"rep_wanted_token"
			};
			bool Exists = true;
			// Stops at the first missing table; one absence is enough to trigger the emergency
			// script.
			foreach (var t in TablesCheck) {
				if (!ctx.SqlTableExists(t)) {
					Exists = false;
					break;
				}
			}
			if (!Exists) {
				try {
					ctx.Logs.Warning("Certaines tables systèmes sont introuvables, création d'une base SOS ...");
					// The last argument 1 matches the stopOnError == false mode used by
					// CheckBaseOnErrorCall.
					Utilitaires.MiseAJour.ConversionTable.ExecuteSQLFromResourcesScript(
						ctx.ProgressTraitment,
						this,
						ctx.SqlConnection,
						"RepDaemon.Utilitaires.MiseAJour.Formats.SqlScripts.baseSOS.sql",
						1
					);
					// Forcing the tag makes the caller treat the base as absent and makes
					// CheckBaseIntegrity fail on non-master replicators.
					SetInternalValue(ctx, InternalDataTypes.TagBoot, "need-download");
					// Reloads the schema so that later checks and ControlDb see the newly created
					// tables.
					SqlPool.ReloadSchema(ctx.SqlConnection);
				}
				catch {
					if (!emergencyAccepted) { throw; }
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// Runs query as a probe and runs sqlScript only when the probe fails with a DbException as
		/// inner exception. A successful probe does nothing, and other exceptions are swallowed.
		/// stopOnError maps to script mode 0, otherwise 1.
		/// </summary>
		private void CheckBaseOnErrorCall(ProgressTraitment checkTraitment, DbConnection sqlConnection, string query, string sqlScript, bool stopOnError, string log) {
			try {
				var TestColStruct = new SQLDirectReader(sqlConnection, query);
				TestColStruct.Execute(checkTraitment);
			}
			catch (Exception ex) {
				if (ex != null && ex.InnerException is DbException) {
					// A null or empty log uses a generic progress step; otherwise the text is
					// logged through LogDoing.
					using (log == null || log == "" ? checkTraitment.Doing("Exécution d'une requête de mise à jour") : checkTraitment.LogDoing("{0}", log)) {
						Utilitaires.MiseAJour.ConversionTable.ExecuteSQLFromResourcesScript(checkTraitment, this, sqlConnection, sqlScript, stopOnError ? 0 : 1);
					}
				}
			}
		}

		/// <summary>
		/// Two separate probes of UPPER, one on an integer and one on a double precision value,
		/// install the same script. The script can therefore run twice when both probes fail.
		/// </summary>
		private void FixBaseCompatibilities(ProgressTraitment fixTraitment, SqlConnectionsPool sqlPool, DbConnection sqlConnection) {
			// Édition/reconstruction des UPPER
			CheckBaseOnErrorCall(fixTraitment, sqlConnection, "SELECT UPPER(0)",
				"RepDaemon.Utilitaires.MiseAJour.Formats.SqlScripts.BaseModifs.UPPERs.sql", false,
				"Installation des fonctions UPPERs sur la base...");
			CheckBaseOnErrorCall(fixTraitment, sqlConnection, "SELECT UPPER(0::double precision)",
				"RepDaemon.Utilitaires.MiseAJour.Formats.SqlScripts.BaseModifs.UPPERs.sql", false,
				"Ré-installation des fonctions UPPERs sur la base...");
		}

		/// <summary>
		/// Does nothing without a replicator number. It counts this replicator's non-quarantined
		/// crontab rows for the operation and creates the task only when the count is zero. Every
		/// error is logged as a warning and never thrown.
		/// </summary>
		private void _AssureTaskExists(ProgressTraitment CheckTraitment, DbConnection SqlConnection, string TaskName, string TaskType, string TaskExecute) {
			string noReplica = Env.NoReplicateur;
			if (noReplica == null || noReplica == "")
				return;

			using (CheckTraitment.Doing("Vérification tâche automatisée «{0}»", TaskName)) {
				try {
					int nb = 0;
					SQLDirectReader drTaskExists = new SQLDirectReader(SqlConnection, string.Format("SELECT count(*) FROM crontab WHERE no_rep_replicateur = '{0}' AND operation = '{1}' AND quarantaine = 0", noReplica, TaskType));
					// The handler keeps the last row read; count(*) returns a single row.
					drTaskExists.DatasTraitment += new SQLDirectReader.DataTraitmentEventHandler((SQLDirectReader Reader, SQLReaderResult SqlDataResult) => {
						while (SqlDataResult.DataReader.Read()) {
							nb = SqlDataResult.DataReader.GetInt32(0);
						}
					});
					drTaskExists.Execute(CheckTraitment);
					if (nb == 0) {
						using (CheckTraitment.Doing("Création tâche non trouvée")) {
							CronTache taskCreated = CronTache.CreateFromOperation(TaskType);
							taskCreated.Libelle = TaskName;
							taskCreated.Flags = CronTabOptions.SENTINELLE_ENABLED | CronTabOptions.ENABLED;
							taskCreated.ExecutionPlan = TaskExecute;
							// The first run is computed from the execution plan relative to now.
							taskCreated.NextExecution = taskCreated.GetNextExecution(DateTime.Now);
							// Uses the same administrator profile 16384 whose rights
							// SqlPool_OriginalSqlConnection rewrites. The report recipient is read
							// from that profile's utilisateur column.
							taskCreated.NoProfil = "16384";
							taskCreated.NoReplicateur = noReplica;
							var ctx = new ContexteReplicateur(CheckTraitment, CreateEnvironment(), SqlConnection);
							ctx.SQLReader($"SELECT utilisateur FROM profil WHERE no_profil = {taskCreated.NoProfil}", r => {
								taskCreated.SendReportTo = r.DataReader.GetString(0);
							});
							// The task is saved by running its save instruction as an Operation,
							// not by a direct INSERT.
							new Operation(new RepJob(taskCreated.InstructionSave())).TraitementOperation(ctx);
						}
					}
				}
				catch (Exception Ex) {
					CheckTraitment.Logs.Warning(Ex);
				}
			}
		}

		/// <summary>
		/// Restores a dump when a restore file or directory exists. The restore is logged under
		/// "bdd-restore", and its errors are logged, not rethrown. The operations cache reset and
		/// the post-restore hook run whether or not a restore happened.
		/// </summary>
		void SqlPool_PrepareOriginalSqlConnection(SqlConnectionsPool SqlPool, SqlConnectionsPool.OriginalSqlConnectionEventArgs Args) {
			if (System.IO.File.Exists(Utilitaires.RestoreBdd.GetRestoreFilename(this)) || System.IO.Directory.Exists(Utilitaires.RestoreBdd.GetRestoreFilename(this))) {
				try {
					using (Args.ConnectionTraitment.UseLog(ULog.AppLog.CreateLogOperation("bdd-restore"), false)) {
						Utilitaires.RestoreBdd.RestoreBaseDump(Args.ConnectionTraitment, this, Args.SqlConnection);
					}
				}
				catch (Exception Ex) {
					Logs.Error(new Exception(LoadPack.StringFormat("Erreur durant la restauration de la base de données : {0}", Ex.Message)));
				}
			}
			base.ResetCacheOperations(Args.ConnectionTraitment);
			Instructions.AppeleMoiApresRestauration();
		}

		/// <summary>
		/// Mirrors the 20-byte COFF file header of the PE format. Sequential layout lets
		/// Marshal.PtrToStructure map the bytes field by field.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct _IMAGE_FILE_HEADER {
			public ushort Machine;
			public ushort NumberOfSections;
			public uint TimeDateStamp;
			public uint PointerToSymbolTable;
			public uint NumberOfSymbols;
			public ushort SizeOfOptionalHeader;
			public ushort Characteristics;
		}

		/// <summary>
		/// Reads the linker timestamp from the assembly file's PE header. It returns
		/// default(DateTime) when Assembly.Location does not name an existing file.
		/// </summary>
		private static DateTime GetBuildDateTime(Assembly assembly) {
			if (System.IO.File.Exists(assembly.Location)) {
				// Sized to the header (20 bytes) and at least 4, so the same buffer also serves
				// the offset and signature reads.
				var buffer = new byte[Math.Max(Marshal.SizeOf(typeof(_IMAGE_FILE_HEADER)), 4)];
				using (var fileStream = new System.IO.FileStream(assembly.Location, System.IO.FileMode.Open, System.IO.FileAccess.Read)) {
					// In the PE format, offset 0x3C holds the 4-byte file position of the "PE\0\0"
					// signature.
					fileStream.Position = 0x3C;
					fileStream.Read(buffer, 0, 4);
					fileStream.Position = BitConverter.ToUInt32(buffer, 0); // COFF header offset
					fileStream.Read(buffer, 0, 4); // "PE\0\0"
					// The header immediately follows the signature, so it is read in one block
					// into the buffer.
					fileStream.Read(buffer, 0, buffer.Length);
				}
				// Pinned so the buffer's address stays fixed while PtrToStructure reads it.
				var pinnedBuffer = GCHandle.Alloc(buffer, GCHandleType.Pinned);
				try {
					var coffHeader = (_IMAGE_FILE_HEADER)Marshal.PtrToStructure(pinnedBuffer.AddrOfPinnedObject(), typeof(_IMAGE_FILE_HEADER));
					// TimeDateStamp is seconds since the Unix epoch. A stamp of 3600 gives the
					// epoch plus one hour, which is then shifted to local time.
					return TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1) + new TimeSpan(coffHeader.TimeDateStamp * TimeSpan.TicksPerSecond));
				}
				finally {
					pinnedBuffer.Free();
				}
			}
			return default(DateTime);
		}

		public string GetCurrentPolarisBuildDate() {
			// Formatted with the "u" sortable pattern. SqlPool_OriginalSqlConnection stores it as
			// the BuildDate internal value.
			return GetBuildDateTime(Assembly.GetExecutingAssembly()).ToString("u");
		}

		/// <summary>
		/// Recharche le cache de PREFETCH
		/// </summary>
		/// <param name="ctx">Contexte de réplication</param>
		void ReloadPrefetchCache(ContexteReplicateur ctx, bool passIfInconsistent = false) {
			// With passIfInconsistent, a cache invalidation failure is only logged at debug level.
			// Otherwise the failure is wrapped and thrown.
			try {
				Caches.InvalidateAll(ctx);
			}
			catch (Exception Ex) {
				if (passIfInconsistent) {
					ctx.Logs.Debug("Erreur au chargement des caches systèmes (prefetch)");
				}
				else {
					throw new Exception("Erreur au chargement des caches systèmes (prefetch)", Ex);
				}
			}
		}

		void SqlPool_OriginalSqlConnection(SqlConnectionsPool SqlPool, SqlConnectionsPool.OriginalSqlConnectionEventArgs Args) {
			// Starts optimistic; every later check can only lower IsBaseOkay.
			this.SqlPool.IsBaseOkay = true;
			SqlPool.ReloadSchema(Args.SqlConnection);
			if (Args.SqlConnection != null && Args.SqlConnection is DbConnection) {
				IOLicence.MetricsManager.App.Collect("sgbdm_version", "PostgreSQL " + Args.SqlConnection.ServerVersion);
			}

			// TryAdd keeps any child already registered under key 0.
			_RepChildrens.TryAdd(0, new RepChild());
			using (Args.ConnectionTraitment.UseLog(ULog.AppLog.CreateLogOperation("bdd"), false)) {
				ULog Logs = Args.ConnectionTraitment.Logs;
				bool SchemaChange = false;
				using (Args.ConnectionTraitment.Doing("Connexion SQL sur {0}", SqlPool.DbURL.ToSecureString())) {
					// Licence checks cancel the connection before anything is written to the base.
					if (Installed == false) {
						Logs.Error("Connexion SQL abandonnée : le service n'est pas licencié!");
						Args.CancelConnection = true;
						return;
					}
					if (LicenceAuthorized == false) {
						Logs.Error("Connexion SQL abandonnée : vous ne pouvez pas utiliser cette version du logiciel!");
						Args.CancelConnection = true;
						return;
					}
					bool BaseExists = false;
					using (var ctx = new ContexteReplicateur(Args.ConnectionTraitment, CreateEnvironment(), Args.SqlConnection)) {
						// Internal values must be loaded before any GetInternalValue call below.
						Task.WaitAll(base.InitInternalValuesAsync(ctx));
						// BaseExists ends up false when system tables were missing or the base is
						// tagged "need-download".
						BaseExists = SqlPool_AssureSystemsTableExists(ctx, Args.EmergencyAccepted);
						if (BaseExists) {
							BaseExists = (GetInternalValue(InternalDataTypes.TagBoot, "") != "need-download");
						}
					}
					// Compatibility repair runs even when the base is marked as absent.
					FixBaseCompatibilities(Args.ConnectionTraitment, SqlPool, Args.SqlConnection);
					Logs.Info("Version serveur SQL : {0}", SqlPool.VersionSGBDM != null ? SqlPool.VersionSGBDM.ToString() : "n/a");
					Version vPgRecomandee = LoadPack.PostgreSQL_Conseillee;
					if (vPgRecomandee != null) {
						// An older server than recommended only produces a warning; major versions
						// below 9 cancel the connection below.
						if (vPgRecomandee > SqlPool.VersionSGBDM) {
							Logs.Warning("Le serveur de bases de données devrait être mis à jour en version {0} !", vPgRecomandee.ToString());
						}
					}
					if (SqlPool.VersionSGBDM.Major < 9) {
						string Motif = LoadPack.Translate("Cette version de Polaris nécessite une version 9.x ou supérieure de PostgreSQL !");
						Logs.Error("Connexion SQL abandonnée : {0}", Motif);
						this._RequirementError = Motif;
						Args.CancelConnection = true;
						return;
					}
					// On a new master installation BDDNUR is stamped with the current NUR, so
					// CheckBaseIntegrity passes. The flag is cleared on every replicator type.
					if (_NewInstallation) {
						if (_config.IsMasterRep) {
							using (var ctx = new ContexteReplicateur(Args.ConnectionTraitment, CreateEnvironment(), Args.SqlConnection)) {
								SetInternalValue(ctx, InternalDataTypes.BDDNUR, this._environment.NUR.ToString());
							}
						}
						_NewInstallation = false;
					}
					if (!IsTLR) {
						//  POSE DES NO_REPLICATEUR ET NO_NOMADIQUE
						using (var ctx = new ContexteReplicateur(Args.ConnectionTraitment, this.CreateEnvironment(), Args.SqlConnection)) {
							RefreshEnv(ctx);
							// A non-TLR base without a replicator number is forced to
							// "need-download".
							if (Env.NoReplicateur == "") {
								SetInternalValue(ctx, InternalDataTypes.TagBoot, "need-download");
							}
						}
					}
					using (var ctx = new ContexteReplicateur(Args.ConnectionTraitment, CreateEnvironment(), Args.SqlConnection)) {
						// Runs after the forced tag above, so the default does not replace
						// "need-download".
						_ProceedReadBDDTag(ctx);
					}
					// A missing base skips the integrity check and is marked not okay directly.
					if (BaseExists && SqlPool.IsBaseOkay) {
						using (var ctx = new ContexteReplicateur(Args.ConnectionTraitment, CreateEnvironment(), Args.SqlConnection)) {
							SqlPool.IsBaseOkay = CheckBaseIntegrity(ctx);
						}
					}
					else {
						SqlPool.IsBaseOkay = false;
					}
					using (var ctx = new ContexteReplicateur(Args.ConnectionTraitment, CreateEnvironment(), Args.SqlConnection)) {
						RefreshEnv(ctx);
					}
					using (var ctx = new ContexteReplicateur(Args.ConnectionTraitment, CreateEnvironment(), Args.SqlConnection)) {
						try {
							PrepareSegmentationCache(ctx);
						}
						catch { }
					}

					using (var ctx = new ContexteReplicateur(Args.ConnectionTraitment, CreateEnvironment(), Args.SqlConnection)) {
						try {
							// Runs only when the replicator number parses as an integer. A missing
							// or different bddnur in rep_replicateur is pushed as a high-priority
							// ordered job, then the environment is refreshed. Failures are only
							// warned.
							if (Int32.TryParse(ctx.NoReplicateur, out int noReplicateur)) {
								using (ctx.Doing("Vérification du NUR de la base")) {
									string bddNUR = ctx.SqlGet<string>("SELECT data_value FROM internaldatas WHERE data_name = {0}", "BDDNUR");
									if (bddNUR != null) {
										string nurReplica = ctx.SqlGet<string>("SELECT bddnur::VARCHAR FROM rep_replicateur WHERE no_rep_replicateur = {0}", noReplicateur);
										if (nurReplica == null || nurReplica != bddNUR) {
											// Uniquement dans une base d'un réplica, donc forcément «master»
											ctx.SendToReplicateur(new InsUpdateMagic("rep_replicateur",
												new Field("bddnur", bddNUR), noReplicateur
											), RepCommon.Constantes.RepPriorities.High, RepCommon.Constantes.JobTypes.Ordered_Paquet);
											Logs.Info(LoadPack.StringFormat("Le nouveau NUR est : {0}", bddNUR));
											RefreshEnv(ctx);
										}
									}
								}
							}
						}
						catch (Exception Ex) {
							Logs.Warning(Ex, "Erreur à la propagation du NUR dans rep_replicateur");
						}
					}
					using (var ctx = new ContexteReplicateur(Args.ConnectionTraitment, CreateEnvironment(), Args.SqlConnection)) {
						ReloadPrefetchCache(ctx, true /* On accepte le cache incohérent uniquement au premier chargement (suspicion) */);
						try {
							using (ctx.Doing("Calcul de la carte de réplication locale")) {
								// Maps built here are best-effort, and failure is only warned.
								// They are rebuilt after the conversions below.
								LocalReplicationMap = RepGestionBase.Replication.Utilities.RepMap.BuildFromBase(ctx);
								LocalOldOpsReplicationMap = RepGestionBase.Replication.Utilities.RepMap.CreateFromString(GetInternalValue(InternalDataTypes.OldCatalog));
							}
						}
						catch (Exception Ex) {
							Logs.Warning(Ex);
						}

						// Only on an intact base: it requires a replicator number on non-TLR, then
						// checks replicators, converts and auto-updates the base, and records the
						// build date.
						if (this.SqlPool.IsBaseOkay) {
							try {
								if (IsTLR == false) {
                                    if (string.IsNullOrEmpty(Env.NoReplicateur))
                                    {
										throw new Exception("Service de réplication introuvable dans la base de données !");
                                    }
								}
								CheckReplicateurs(ctx);
								Utilitaires.MiseAJour.ConversionTable.ConversionBase(this, Args.ConnectionTraitment, Args.SqlConnection);
								PrepareSegmentationCache(ctx);
								Utilitaires.MiseAJour.AutoUpdateDefinitions.AutoUpdate(ctx);
								SetInternalValue(ctx, InternalDataTypes.BuildDate, GetCurrentPolarisBuildDate());
								if (Caches.Inconsistent) {
									ReloadPrefetchCache(ctx);
								}
							}
							catch (Exception Ex) {
								// IsBaseOkay is lowered only when GetBaseIntegrity judges the
								// exception to be an integrity problem. Emergency mode continues
								// with EmergencyDone set; otherwise the connection is cancelled.
								Logs.Error(Ex, "Erreur durant le contrôle ou la mise à jour des bases !");
								SqlPool.SignalConversionError();
								if (SqlPool.GetBaseIntegrity(Ex, Args.SqlConnection)) {
									SqlPool.IsBaseOkay = false;
								}
								if (Args.EmergencyAccepted) {
									Args.EmergencyDone = true;
								}
								else {
									Args.CancelConnection = true;
									return;
								}
							}
							//===========================
							// REFONTE SECURITAIRE DU RECHARGEMENT DU CACHE POUR COHÉRENCE
							if (this.SqlPool.BaseSchema.SanityChecks.Length > 0 && _config.IsMasterRep) {
								foreach (string v in this.SqlPool.BaseSchema.SanityChecks) {
									Logs.Critical(v);
								}
								throw new Exception(LoadPack.Translate("Connexion abandonnée par suite d'erreurs permanentes dans la base de données"));
							}
							try {
								// Unlike the earlier load, any failure here aborts the connection
								// handler.
								Caches.InvalidateAll(ctx);
							}
							catch (Exception Ex) {
								throw new Exception("Erreur au chargement des caches systèmes (prefetch)", Ex);
							}
							using (var Doing = ctx.Doing("Chargement de la carte de la réplication")) {
								LocalReplicationMap = RepGestionBase.Replication.Utilities.RepMap.BuildFromBase(ctx);
								LocalOldOpsReplicationMap = RepGestionBase.Replication.Utilities.RepMap.CreateFromString(GetInternalValue(InternalDataTypes.OldCatalog));
							}
						}
						else {
							// A non-intact base gets the same choice: emergency mode or a
							// cancelled connection.
							if (Args.EmergencyAccepted) {
								Args.EmergencyDone = true;
							}
							else {
								Args.CancelConnection = true;
								return;
							}
						}
						// Jobs resume whenever the connection survives, including in emergency
						// mode.
						QueuedWorker.BeginResumeJobs();
						try {
							Utilitaires.CorbeilleSearch.ControlDeLACorbeille(new ContexteReplicateur(Args.ConnectionTraitment, CreateEnvironment(), Args.SqlConnection));
						}
						catch (Exception Ex) {
							Args.ConnectionTraitment.Logs.Warning(Ex);
						}
						try {
							// Ownership and grants use the main SQL user and the read-only URL's
							// user; errors are only logged.
							ControlDb(Args.ConnectionTraitment, SqlPool, Args.SqlConnection, _config.SQLServerURL.User, _config.SQLServerROURL.User);
						}
						catch (Exception Ex) {
							Logs.Error(Ex);
						}
						// The remaining steps run only outside emergency mode.
						if (Args.EmergencyDone == false) {
							if (Installed) {
								CheckReplicateurs(ctx);
								RefreshChild(ctx);
								try {
									// These cache initialisations are grouped so that one failure
									// skips the rest with a single warning.
									ReInitializeOPIDCache(Args.ConnectionTraitment, Args.SqlConnection);
									ReInitializePKIDCache(Args.ConnectionTraitment, Args.SqlConnection);
									ReInitializeOACache(Args.ConnectionTraitment, Args.SqlConnection);
								}
								catch (Exception Ex) {
									Logs.Warning(Ex, "Impossible d'initialiser les caches ID/OA !!");
								}
							}
							Logs.Info("Tag de la base : {0}", GetInternalValue(InternalDataTypes.TagBoot));

							try {
								// POSE DES DROITS COMPLETS ADMINISTRATEUR EN BASE REPLICATEUR
								SQLDirectReader drr = new SQLDirectReader(Args.SqlConnection, "SELECT rights FROM profil WHERE no_profil = '16384'");
								drr.DatasTraitment += new SQLDirectReader.DataTraitmentEventHandler(SQLDirectReader.ReadScalarDataTraitment);
								drr.ContextReturnData = "";
								drr.Execute(Args.ConnectionTraitment);
								string r = (string)drr.ContextReturnData;
								var rAdmin = new Rights(true);
								// Any difference from the full administrator rights, once
								// serialised, rewrites profile 16384.
								if (r != rAdmin.SaveToString()) {
									using (ctx.Doing("Correction des droits locaux de l'administrateur !")) {
										SQLDirectReader dr = new SQLDirectReader(Args.SqlConnection, "UPDATE profil SET rights = '" + rAdmin.SaveToString() + "' WHERE no_profil = '16384'");
										dr.Execute(Args.ConnectionTraitment);
									}
								}
							}
							catch (Exception Ex) {
								Logs.Warning(Ex, "Impossible de positionner les droits administrateurs !");
							}

							// Each maintenance task is created only when this replicator lacks a
							// non-quarantined one.
							_AssureTaskExists(Args.ConnectionTraitment, Args.SqlConnection, LoadPack.Translate("Repassage des opérations en erreur"), "RepDaemon|RepDaemon.TachesCron.RepostOperations", "0 0 * * * *");
							_AssureTaskExists(Args.ConnectionTraitment, Args.SqlConnection, LoadPack.Translate("Maintenance de la base"), "RepDaemon|RepDaemon.TachesCron.BDDMaintenance", "0 0 * * * 0");

							Announce(ctx.ProgressTraitment);

							_ReloadRepParams(ctx);
							// _Ready is set before tokens load. A token failure is only logged on
							// non-TLR but rethrown on TLR, with _Ready already true.
							_Ready = true;
							try {
								LoadTokens(Args.ConnectionTraitment, Args.SqlConnection);
							}
							catch (Exception Ex) {
								if (IsTLR == false) {
									Logs.Error(Ex);
								}
								else {
									throw Ex;
								}
							}
							ReloadRemoteConf(Args.ConnectionTraitment, Args.SqlConnection);

							// Pending sales imports run only when no database sync is active or a
							// re-import is in progress.
							if (SyncInProgress == SyncBddStep.None || SyncInProgress == SyncBddStep.ReImporting) {
								try {
									new Utilitaires.LastChanceExport(this).ExecutePendingImports(Args.ConnectionTraitment, Args.SqlConnection);
								}
								catch (Exception Ex) {
									Logs.Warning(Ex, "Impossible de réimporter les ventes !");
								}
							}

							CronTabExe.InvalidateCronTab();

							RefreshQueueStats();
							// On décharge pendant la phase de chargement pour accélérer
							if (Config.SkipMaxTablePreLoading == false) {
								// Preloading maximums runs as a background task that is not
								// awaited, and config can disable it.
								BackgroundTaskRun(async (c) => {
									await PreloadNoMaximums(c).ConfigureAwait(false);
								}, null);
							}
						}
					}
				}
			}
		}
		#endregion
	}
}
