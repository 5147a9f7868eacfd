/*
 * Upgrades the database schema step by step and records each table's reached version in the
 * tableversion table. ConversionBase takes exclusive migration access, loads the recorded
 * versions, instantiates every ConversionTable found in the Formats namespace of this assembly and
 * those supplied by licensed plugins, sorts them, and runs each through DemandeConversion, which
 * runs the subclass's Conversion and writes the new version. It then adds missing t_lastmodif
 * columns, recreates views, writes a statistics log and starts a background thread for the
 * conversions marked as delayed. The static delayed list and thread are shared between runs, and
 * Init must be called on an instance before DemandeConversion or the SQL helpers use its
 * connection and progress object.
 */
using System;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Threading;
using System.Collections.Generic;
using logger;
using RepCommon;
using TemplateObjet;
using PlugIns;
using RepGestionSQL;
using RepGestionBase;
using RepGestionBase.Replication;
using LoadResources;
using IOLicence;
using System.Text;
using System.Linq;
using System.Data.Common;

namespace RepDaemon.Utilitaires.MiseAJour
{
	/// <summary>
	/// Classe de Base pour les conversions de tables
	/// </summary>
	public abstract class ConversionTable
	{
		public class ProgressConversion
		{
			/// <summary>
			/// _Max and _NbSteps start at 1 because both are part of the divisor in CalculPerc.
			/// </summary>
			private int _Made = 0;
			private int _Max = 1;
			private int _Step = 0;
			private int _NbSteps = 1;

			private SqlAccessLockContext _LockContext;

			public ProgressConversion(SqlAccessLockContext LockContext, int Step, int NbSteps)
			{
				_LockContext = LockContext;
				_Step = Step;
				// A step count of zero or less is forced to 1 so that CalculPerc never divides by
				// zero.
				if (NbSteps > 0)
				{
					_NbSteps = NbSteps;
				}
				else
				{
					_NbSteps = 1;
				}
			}

			public int Todo
			{
				get
				{
					return _Max;
				}
				set
				{
					// Zero is stored as 1 to keep the divisor in CalculPerc non-zero.
					if (value == 0)
					{
						_Max = 1;
					}
					else
					{
						_Max = value;
					}
					CalculPerc();
				}
			}

			public int Done
			{
				get
				{
					return _Made;
				}
				set
				{
					if (_Max < value)
					{
						_Max = value;
					}

					_Made = value;
					CalculPerc();
				}
			}

			private void CalculPerc()
			{
				// The delayed thread passes a null context, so its progress updates change
				// nothing.
				if (_LockContext != null)
				{
					// Integer arithmetic, so the percentage is truncated toward zero.
					_LockContext.LockProgress = (_Max * _Step + _Made) * 100 / (_Max * _NbSteps);
				}
			}
		}

		/// <summary>
		/// One row of the tableversion table; the dictionary that holds these is keyed by the
		/// lower-cased table name.
		/// </summary>
		protected internal class TableVersion
		{
			public string Table;
			public decimal Version;
		}

		/// <summary>
		/// Opened by DemandeConversion only when DoTransaction returns true; subclasses can use it
		/// during Conversion, and it is committed or rolled back after the version row is written.
		/// </summary>
		protected IDbTransaction _SqlTransaction = null;

		/// <summary>
		/// Exception pour la rémise à plus tard d'une conversion !
		/// </summary>
		public class PlusTard : Exception
		{

		}

		/// <summary>
		/// Conversions whose DoDelayed returns true; cleared at the start of each ConversionBase
		/// run and read later by the background thread.
		/// </summary>
		private static List<ConversionTable> _ListDelayed = new List<ConversionTable>();

		/// <summary>
		/// Suivi de la progression
		/// </summary>
		private ProgressTraitment _ConversionTraitment;

		/// <summary>
		/// Background thread running the delayed conversions; a run that finds a previous thread
		/// still set aborts it before starting a new one.
		/// </summary>
		private static Thread traidDelayed = null;

		protected RepDaemon _RepDaemon;

		protected InfoTables _InfoTables;

		protected Dictionary<string, TableVersion> _DicTableVersion;

		protected DbConnection _SqlConnection;

		protected abstract string Table { get; }

		protected abstract decimal Version { get; }

		/// <summary>
		/// Recorded version of Table, looked up by its lower-cased name, or 0.1 when tableversion
		/// has no row for it. The dictionary is loaded once per ConversionBase run and is not
		/// updated when a conversion writes its new version.
		/// </summary>
		public decimal CurrentVersion
		{
			get
			{
				if (_DicTableVersion.ContainsKey(Table.ToLower()))
				{
					return _DicTableVersion[Table.ToLower()].Version;
				}
				else
				{
					return 0.1m;
				}
			}
		}

		/// <summary>
		/// permet de copier les informations systemes tout neuf pour faire la conversion
		/// </summary>
		internal void Init(RepDaemon RepDaemon, ProgressTraitment tt, InfoTables InfoTables, Dictionary<string, TableVersion> DicTableVersion, DbConnection SqlConnection)
		{
			// Init stores the shared state that DemandeConversion, the SQL helpers and
			// CurrentVersion read; the same dictionary and schema objects are given to every
			// conversion of a run.
			_ConversionTraitment = tt;
			_RepDaemon = RepDaemon;
			_InfoTables = InfoTables;
			_DicTableVersion = DicTableVersion;
			_SqlConnection = SqlConnection;
		}

		/// <summary>
		/// Adds a t_lastmodif timestamp column and a trigger to each plain table that lacks the
		/// column; views and other table types are skipped. The first failure is wrapped with the
		/// table name and stops the loop.
		/// </summary>
		public static void CheckTLastModif(ProgressTraitment source, RepDaemon daemon, InfoTables schema, DbConnection sqlConnection)
		{
			using (source.Doing("Vérification des champs de modification"))
			{
				foreach (InfoTable t in schema)
				{
					try
					{
						// ReturnObject returning null means the column is absent from the schema
						// that was passed in.
						if (t.TypeTable == TypeTable.Table && t.Champs.ReturnObject("t_lastmodif") == null)
						{
							using (source.LogDoing("Création du champ {0}.t_lastmodif", t.Table))
							{
								new SQLDirectReader(sqlConnection, string.Format("ALTER TABLE {0} ADD COLUMN t_lastmodif TIMESTAMP NOT NULL DEFAULT CURRENT_TIMESTAMP", t.Table)).Execute(source);
								// The trigger name is built from the table name, so table "stock"
								// gets "tgstocklastmodif"; it calls the database function
								// ilastmodif(), which must already exist.
								new SQLDirectReader(sqlConnection, string.Format("CREATE TRIGGER tg{0}lastmodif BEFORE INSERT OR UPDATE ON {0} FOR EACH ROW EXECUTE PROCEDURE ilastmodif();", t.Table)).Execute(source);
							}
						}
					}
					catch (Exception ex)
					{
						throw new LException(ex, "Impossible de créer le champ «{0}.t_lastmodif»", t.Table);
					}
				}
			}
		}

		/// <summary>
		/// Sets or clears the given rights in the rights string of every profile that belongs to no
		/// active group, and of every active group whose rights are not '*'.
		/// </summary>
		public void ChangeRightsForEveryone(ProgressTraitment Source, bool RightValue, params CSTRights[] RightToChange)
		{
			// The extra join condition turns membership of a '*' group into NULL group columns, so
			// such a membership does not count as being in a group.
			string Sql = "SELECT p.rights, p.no_profil, gp.quarantaine, p.* FROM profil AS p \r\n" +
				"LEFT JOIN groupe_profils_composition AS gpc ON (p.no_profil = gpc.no_profil) LEFT JOIN groupe_profils AS gp ON" +
				"(gpc.no_groupe_profils = gp.no_groupe_profils and (gp.rights <> '*' or gp.rights is null))";

			// A profile appears once per group it belongs to; usersRights keeps the rights of its
			// first row, and userGroups marks profiles with at least one group whose quarantaine
			// is 0.
			Dictionary<string, string> usersRights = new Dictionary<string, string>();
			Dictionary<string, bool> userGroups = new Dictionary<string, bool>();
			SQLDirectReader reader = new SQLDirectReader(_SqlConnection, Sql);
			reader.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult)
			{
				while (SqlDataResult.DataReader.Read())
				{
					string rights = SqlDataResult.DataReader.GetString(0);
					string id = SqlDataResult.DataReader.GetString(1);
					object gpQuarant = SqlDataResult.DataReader.GetValue(2);

					if (!usersRights.ContainsKey(id))
					{
						usersRights.Add(id, rights);
					}

					// The (int) cast requires the quarantaine column to be read as a 32-bit
					// integer.
					if (!(gpQuarant is System.DBNull) && gpQuarant != null && (int)gpQuarant == 0 && !userGroups.ContainsKey(id))
					{
						userGroups.Add(id, true);
					}
				}
			};

			reader.Execute(Source);

			List<string> updates = new List<string>();

			foreach (var kvp in usersRights)
			{
				// Profiles that belong to an active group are left unchanged here; only their
				// groups are rewritten below.
				if (!userGroups.ContainsKey(kvp.Key))
				{
					updates.Add(string.Format("UPDATE profil SET rights = '{0}' WHERE no_profil = '{1}'", Rights.ChangeStringRight(kvp.Value, RightValue, RightToChange), kvp.Key));
				}
			}


			// Only groups with quarantaine 0 and rights other than '*' are rewritten.
			SQLDirectReader readerRight = new SQLDirectReader(_SqlConnection, "SELECT rights, no_groupe_profils FROM groupe_profils WHERE quarantaine = 0 AND rights != '*'");
			readerRight.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult)
			{
				while (SqlDataResult.DataReader.Read())
				{
					string rights = SqlDataResult.DataReader.GetString(0);
					string id = SqlDataResult.DataReader.GetString(1);
					updates.Add(string.Format("UPDATE groupe_profils SET rights = '{0}' WHERE no_groupe_profils = '{1}'", Rights.ChangeStringRight(rights, RightValue, RightToChange), id));
				}
			};
			readerRight.Execute(Source);

			// The UPDATE statements run only after both readers have finished; each goes through
			// SQLExecute in throwing mode, so the first failure stops the remaining updates.
			foreach (string s in updates)
			{
				SQLExecute(s);
			}
		}

		//Fonction qui modifie les droits d'un utilisateur en fonction d'un autre qti donne ou non l'accès aux changements de droits ! 
		//Il prend aussi en compte les groupes !
		//source : Sert jsute à la barre de progression
		public void ChangeRightsForEveryone(ProgressTraitment Source, CSTRights RightToGetValue, params CSTRights[] RightToChange)
		{
			// Same flow as the other overload, except that the join has no '*' filter, so
			// membership of any active group, including a '*' group, excludes a profile.
			string Sql = "SELECT p.rights, p.no_profil, gp.quarantaine FROM profil AS p ";
			Sql += "LEFT JOIN groupe_profils_composition AS gpc ON (p.no_profil = gpc.no_profil) LEFT JOIN groupe_profils AS gp ON (gpc.no_groupe_profils = gp.no_groupe_profils)";

			Dictionary<string, string> usersRights = new Dictionary<string, string>();
			Dictionary<string, bool> userGroups = new Dictionary<string, bool>();
			SQLDirectReader reader = new SQLDirectReader(_SqlConnection, Sql);
			reader.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult)
			{
				while (SqlDataResult.DataReader.Read())
				{
					string rights = SqlDataResult.DataReader.GetString(0);
					string id = SqlDataResult.DataReader.GetString(1);
					object gpQuarant = SqlDataResult.DataReader.GetValue(2);

					if (!usersRights.ContainsKey(id))
					{
						usersRights.Add(id, rights);
					}

					if (!(gpQuarant is System.DBNull) && gpQuarant != null && (int)gpQuarant == 0 && !userGroups.ContainsKey(id))
					{
						userGroups.Add(id, true);
					}
				}
			};

			reader.Execute(Source);

			List<string> updates = new List<string>();

			foreach (var kvp in usersRights)
			{
				if (!userGroups.ContainsKey(kvp.Key))
				{
					// The value written comes from the row's own rights: if they contain every
					// right in RightToGetValue, the rights in RightToChange are switched on,
					// otherwise they are switched off.
					bool value = false;
					if (Rights.FromString(kvp.Value).ContainsAll(RightToGetValue))
					{
						value = true;
					}
					updates.Add(string.Format("UPDATE profil SET rights = '{0}' WHERE no_profil = '{1}'", Rights.ChangeStringRight(kvp.Value, value, RightToChange), kvp.Key));
				}
			}

			SQLDirectReader readerRight = new SQLDirectReader(_SqlConnection, "SELECT rights, no_groupe_profils FROM groupe_profils WHERE quarantaine = 0 AND rights != '*'");
			readerRight.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult)
			{
				while (SqlDataResult.DataReader.Read())
				{
					string rights = SqlDataResult.DataReader.GetString(0);
					string id = SqlDataResult.DataReader.GetString(1);
					bool value = false;
					// Groups get the same treatment, each judged on its own rights string.
					if (Rights.FromString(rights).ContainsAll(RightToGetValue))
					{
						value = true;
					}
					updates.Add(string.Format("UPDATE groupe_profils SET rights = '{0}' WHERE no_groupe_profils = '{1}'", Rights.ChangeStringRight(rights, value, RightToChange), id));
				}
			};
			readerRight.Execute(Source);

			foreach (string s in updates)
			{
				SQLExecute(s);
			}
		}
		/// <summary>
		/// Liste les profils ayant le droit passé en paramêtre
		/// </summary>
		/// <param name="Source"></param>
		/// <param name="Connec"></param>
		/// <param name="RightForUser"></param>
		/// <returns></returns>
		public static List<string> GetProfilesWhoHaveRight(ProgressTraitment Source, System.Data.Common.DbConnection Connec, params CSTRights[] RightForUser)
		{
			// Profiles are judged on their own rights string only; group memberships are not taken
			// into account.
			List<string> res = new List<string>();

			SQLDirectReader reader = new SQLDirectReader(Connec, "SELECT no_profil, rights FROM profil");
			reader.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult)
			{
				while (SqlDataResult.DataReader.Read())
				{
					if (Rights.FromString(SqlDataResult.DataReader.GetString(1)).ContainsAll(RightForUser))
					{
						res.Add(SqlDataResult.DataReader.GetString(0));
					}
				}
			};

			reader.Execute(Source);

			return res;
		}
		/// <summary>
		/// Fonction virtuelle implementée
		/// selon la table
		/// </summary>
		protected abstract void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress);

		/// <summary>
		/// Called after the conversion has been committed or postponed; any exception it throws is
		/// logged as a warning and not propagated.
		/// </summary>
		protected virtual void OnAfterUpdate()
		{

		}

		/// <summary>
		/// Conversions of the "operations" table sort before all others, and the rest follow in
		/// ascending Version order. An operations step at 5.0 therefore precedes an article step at
		/// 1.0, while two operations steps are ordered by version.
		/// </summary>
		public static int SortByVersion(ConversionTable ct1, ConversionTable ct2)
		{
			if (ct1.Table == "operations")
			{
				if (ct2.Table != "operations")
				{
					return -1;
				}
			}
			else if (ct2.Table == "operations")
			{
				if (ct1.Table != "operations")
				{
					return 1;
				}
			}

			if (ct1.Version < ct2.Version)
			{
				return -1;
			}
			else if (ct1.Version > ct2.Version)
			{
				return 1;
			}
			else
			{
				return 0;
			}
		}

		/// <summary>
		/// Only widens a column: with a current size of 50 and newSize 100 the ALTER runs, with
		/// newSize 30 nothing happens. A failing ALTER is logged instead of thrown.
		/// </summary>
		protected void ResizeTextColumn(string table, string field, int newSize)
		{
			if (_RepDaemon.SqlPool.BaseSchema.TailleTextField(table, field) < newSize)
			{
				SQLExecuteNoError(string.Format("ALTER TABLE {0} ALTER COLUMN {1} SET DATA TYPE VARCHAR({2})", table, field, newSize));
			}
		}

		/// <summary>
		/// Hook that runs before any transaction is opened, so what it does is not rolled back if
		/// the conversion fails.
		/// </summary>
		protected virtual void CleanUp(ProgressTraitment CleanUpTraitment)
		{

		}

		/// <summary>
		/// True when tableversion has no row for the table or its recorded version is below
		/// Version: recorded 2.3 and Version 2.4 gives true, recorded 2.4 gives false.
		/// </summary>
		protected bool ControleMAJ()
		{
			if (_DicTableVersion.ContainsKey(Table.ToLower()))
			{
				if (_DicTableVersion[Table.ToLower()].Version >= Version)
				{
					return false;
				}
				else
				{
					return true;
				}
			}
			else
			{
				return true;
			}
		}

		/// <summary>
		/// By default a conversion runs with no transaction, so a failure leaves its partial
		/// changes in place.
		/// </summary>
		protected virtual bool DoTransaction()
		{
			return false;
		}
		/// <summary>
		/// indique si on doit lanucer la migration
		/// apres le démarrage
		/// </summary>
		/// <returns></returns>
		public virtual bool DoDelayed()
		{
			return false;
		}

		/// <summary>
		/// Runs this conversion if ControleMAJ says it is needed: optional view purge, CleanUp,
		/// Conversion, then the tableversion row and the transaction commit, and finally
		/// OnAfterUpdate. Returns false when nothing was needed.
		/// </summary>
		public bool DemandeConversion(RepDaemon RepParent, ProgressTraitment ConversionTraitment, ProgressConversion Progress, bool DoAnnounceOnConversion)
		{
			_RepDaemon = RepParent;

			if (ControleMAJ())
			{
				// ConversionBase passes true only until the first conversion has run, so views are
				// dropped once per run; they are recreated from views.sql after all conversions.
				if (DoAnnounceOnConversion)
				{
					RepParent.Announce(ConversionTraitment);

					using (ProgressTraitment.DoLogToken log = ConversionTraitment.LogDoing("Purge des vues"))
					{
						IDbTransaction trans = _SqlConnection.BeginTransaction();
						try
						{
							foreach (InfoTable t in RepParent.SqlPool.BaseSchema)
							{
								if (t.TypeTable == TypeTable.View)
								{
									log.SetProgress("Suppression de la vue «{0}»", t.Table);
									new SQLDirectReader(_SqlConnection, "DROP VIEW IF EXISTS " + t.Table).Execute(ConversionTraitment);
								}

								if (t.TypeTable == TypeTable.MaterializedView)
								{
									log.SetProgress("Suppression de la vue matérialisée «{0}»", t.Table);
									new SQLDirectReader(_SqlConnection, "DROP MATERIALIZED VIEW IF EXISTS " + t.Table).Execute(ConversionTraitment);
								}
							}

							trans.Commit();
						}
						catch
						{
							trans.Rollback();
							throw;
						}
					}
				}

				using (ProgressTraitment.DoLogToken log = ConversionTraitment.LogDoing("Conversion de la table «{0}» en version {1:n5} → {2:n5}", Table, CurrentVersion, Version))
				{
					// CleanUp runs before the transaction is opened.
					CleanUp(ConversionTraitment);

					//Est-ce qu'on doit mettre en place une transaction ?
					if (DoTransaction())
					{
						_SqlTransaction = _SqlConnection.BeginTransaction();
					}
					try
					{
						// PlusTard is rethrown unchanged so the outer handler can recognise it;
						// any other failure is wrapped in a UEG_Exception whose text is "table
						// (version)".
						try
						{
							//appel de la conversion
							Conversion(ConversionTraitment, Progress);
						}
						catch (PlusTard pt)
						{
							throw pt;
						}
						catch (Exception ex)
						{
							throw new UEG_Exception(ex, 16777301, String.Format("{0} ({1:n5})", this.Table, this.Version));
						}
						// Counts the existing rows for the lower-cased table name to choose
						// between UPDATE and INSERT.
						bool exists = false;
						new SQLDirectReader(_SqlConnection, String.Format("SELECT count(*) FROM tableversion WHERE nomtable = '{0}'", this.Table.ToLower()))
							.OnData(delegate (SQLDirectReader reader, SQLReaderResult result)
						{
							while (result.DataReader.Read())
							{
								if (result.DataReader.GetInt32(0) > 0)
								{
									exists = true;
								}
							}
						})
							.Execute(ConversionTraitment);

						if (exists)
						{
							// A step whose version is below the recorded one (a delayed step that ran
							// after the later steps of its table) leaves the recorded version as it is.
							new SQLDirectReader(_SqlConnection, String.Format("UPDATE tableversion SET version = '{1}' WHERE nomtable = '{0}' AND version < '{1}'", this.Table.ToLower(), StringSQL.FormatSQLDecimal(Version))).Execute(ConversionTraitment);
						}
						else
						{
							// First conversion recorded for this table.
							new SQLDirectReader(_SqlConnection, String.Format("INSERT INTO tableversion (nomtable, version) VALUES ('{0}', '{1}')", this.Table.ToLower(), StringSQL.FormatSQLDecimal(Version))).Execute(ConversionTraitment);
						}

						// The commit comes after the version row is written, so the conversion's
						// changes and its new version are kept or discarded together.
						if (_SqlTransaction != null)
						{
							_SqlTransaction.Commit();
						}
					}
					catch (PlusTard)
					{
						// A postponed conversion is rolled back and only a warning is logged;
						// execution still goes on to OnAfterUpdate and the method returns true.
						if (_SqlTransaction != null)
						{
							_SqlTransaction.Rollback();
						}
						ConversionTraitment.Logs.Warning("Mise à jour de {0} en attente", this.Table.ToLower());
					}
					catch (Exception ex)
					{
						// Any other failure is rolled back, logged and rethrown, which ends the
						// ConversionBase loop.
						if (_SqlTransaction != null)
						{
							_SqlTransaction.Rollback();
						}
						ConversionTraitment.Logs.Warning(ex);
						throw ex;
					}

					//Finalisation de l'opération
					log.SetProgress("Script de finalisation");
					try
					{
						// The finalisation hook runs even after a postponement, and its errors are
						// only logged.
						OnAfterUpdate();
					}
					catch (Exception ex)
					{
						ConversionTraitment.Logs.Warning(ex);
					}
				}

				ConversionTraitment.Logs.Info("Conversion de la table «{0}» en version {1:n5} terminée !", Table, Version);
				// Returning true makes ConversionBase reload the schema and mark the database as
				// converted.
				return true;
			}

			return false;
		}

		protected void SQLExecuteNoError(string Query)
		{
			// Mode 1: a failing statement is logged as a warning and execution continues.
			SQLExecute(_RepDaemon, _SqlConnection, Query, "", 1);
		}
		/// <summary>
		/// permet d'executer des nettoyages dont l'execution ne doit pas chagrainer
		/// la transaction en cours
		/// </summary>
		protected void SQLExecuteCleanUp(ProgressTraitment tt,string Query)
		{
			// Runs with a 172800-second (48-hour) timeout; cancellation is rethrown as an "update
			// cancelled" error and every other error is ignored.
			try
			{
				SQLDirectReader reader = new SQLDirectReader(_SqlConnection, Query);
				reader.QueryTimeOut = 172800;
				reader.Execute(tt);
			}
			catch (CancelException ce)
			{
				throw new Exception(LoadPack.Translate("La mise à jour a été annulée !"), ce);
			}
			catch { }
		}

		protected void SQLExecute(string Query)
		{
			// Mode 0: a failing statement throws an exception that includes the query text.
			SQLExecute(_RepDaemon, _SqlConnection, Query, "", 0);
		}

		/// <summary>
		/// OnErrorDo selects the error handling: 0 throws with the query, 1 logs a warning, 2
		/// ignores. Cancellation is always rethrown whatever the mode.
		/// </summary>
		private void SQLExecute(RepDaemon Daemon, DbConnection SqlConnection, string Query, string LastComment, int OnErrorDo)
		{
			try
			{
				SQLDirectReader reader = new SQLDirectReader(SqlConnection, Query);
				reader.QueryTimeOut = 0;
				reader.Execute(_ConversionTraitment);
			}
			catch (CancelException ce)
			{
				throw new Exception(LoadPack.Translate("La mise à jour a été annulée !"), ce);
			}
			catch (Exception ex)
			{
				switch (OnErrorDo)
				{
					case 0:
						throw new Exception(LoadPack.StringFormat("Erreur de requête «{0}»", Query), ex);
					case 1:
						_ConversionTraitment.Logs.Warning(ex, "Erreur de requête «{0}»", Query);
						break;
					case 2:
						break;

				}
			}
		}

		/// <summary>
		/// The column is added with IF NOT EXISTS. When IgnoreIfExists is true, any failure is only
		/// logged; otherwise it is rethrown. With nodefault, no DEFAULT clause is written.
		/// </summary>
		protected void SQLCreateColumn(string Table, string ColumnName, string Type, string DefaultValue = null, bool notnull = false, bool IgnoreIfExists = false, bool nodefault = false)
		{
			// The default value is always quoted. For ("stock", "qte", "numeric", "0", true) the
			// statement is "ALTER TABLE stock ADD COLUMN IF NOT EXISTS qte numeric NOT NULL
			// DEFAULT '0'", run with a 48-hour timeout.
			try
			{
				string defaultValueStr = "";
				if (DefaultValue != null && !nodefault)
				{
					defaultValueStr = string.Format("DEFAULT '{0}'", DefaultValue);
				}
				SQLDirectReader reader = new SQLDirectReader(_SqlConnection, "", new SQLQuery(0, TypeQuery.SQL, string.Format("ALTER TABLE {0} ADD COLUMN IF NOT EXISTS {1} {2} {3} {4}", Table, ColumnName, Type, notnull ? "NOT NULL " : "", defaultValueStr)));
				reader.QueryTimeOut = 172800;
				reader.Execute(_ConversionTraitment);
			}
			catch (Exception ex)
			{
				if (IgnoreIfExists)
				{
					_ConversionTraitment.Logs.Warning(ex, "Erreur à la création de la colonne «{0}» dans la table «{1}» !", ColumnName, Table);
				}
				else
				{
					throw new Exception(LoadPack.StringFormat("Erreur à la création de la colonne «{0}» dans la table «{1}» !", ColumnName, Table), ex);
				}
			}
		}

		protected void ExecuteSQLCleanScript(ProgressTraitment ConversionTraitment, string ScriptName)
		{
			// Mode 2: errors in any statement of the script are ignored.
			ExecuteSQLFromResourcesScript(ConversionTraitment, _RepDaemon, _SqlConnection, "RepDaemon.Utilitaires.MiseAJour.Formats.SqlScripts." + ScriptName, 2);
		}


		/// <summary>
		/// Execute un ficihier de script au format SQL
		/// contenu dans le repertoire indique
		/// </summary>
		/// <param name="ConversionTraitment"></param>
		/// <param name="ScriptName"></param>
		protected void ExecuteSQLScript(ProgressTraitment ConversionTraitment, string ScriptName)
		{
			// Mode 0: the first failing statement stops the script with an exception.
			ExecuteSQLFromResourcesScript(ConversionTraitment, _RepDaemon, _SqlConnection, "RepDaemon.Utilitaires.MiseAJour.Formats.SqlScripts." + ScriptName, 0);
		}

		protected void ExecuteSQLScript(ProgressTraitment ConversionTraitment, string ScriptName, bool StopOnError)
		{
			ExecuteSQLResourcesScript(ConversionTraitment, "RepDaemon.Utilitaires.MiseAJour.Formats.SqlScripts." + ScriptName, StopOnError);
		}

		/// <summary>
		/// Execute un ficihier de script au format SQL d'un assembly ressource compilé : en mode non sensible aux erreurs
		/// </summary>
		/// <param name="ConversionTraitment"></param>
		/// <param name="ScriptName"></param>
		/// <param name="StopOnError"></param>
		protected void ExecuteSQLResourcesScript(ProgressTraitment ConversionTraitment, string ScriptName, bool StopOnError)
		{
			// StopOnError true maps to mode 0 (throw) and false to mode 1 (log and continue).
			ExecuteSQLFromResourcesScript(ConversionTraitment, _RepDaemon, _SqlConnection, ScriptName, (StopOnError ? 0 : 1));
		}

		/// <summary>
		/// Execute un ficihier de script au format SQL d'un assembly ressource compilé
		/// </summary>
		/// <param name="ConversionTraitment"></param>
		/// <param name="Daemon"></param>
		/// <param name="ScriptName">Nom de la ressource script</param>
		public static void ExecuteSQLFromResourcesScript(ProgressTraitment ConversionTraitment, RepDaemon Daemon, DbConnection SqlConnection, string ScriptName, int OnErrorDo)
		{
			// Assembly.GetCallingAssembly returns the assembly of the method that called this one,
			// so the resource is searched there; calls made through the helpers of this class
			// search this assembly.
			Stream loadFileStream = Assembly.GetCallingAssembly().GetManifestResourceStream(ScriptName);
			if (loadFileStream == null)
			{
				throw new Exception(LoadPack.StringFormat("Le script de modification de base nommé «{0}» est introuvable !", ScriptName));
			}

			StreamReader SqlFile = new StreamReader(loadFileStream, System.Text.Encoding.Default);

			// Characters that end a token; each token before one of them is examined and then the
			// character itself is normally copied into the statement.
			List<char> CharSeparator = new List<char>();
			CharSeparator.AddRange(new char[]
			{
				' ', '\r', '\n', '-', ';', '!', ',', ':', '\"', '\'', '(', ')', '\t'
			});

			StringBuilder sb = new StringBuilder();
			StringBuilder comment = new StringBuilder();

			bool BODY = false;
			bool IsComment = false;
			bool IsString = false;

			int Line = 0;
			while (!SqlFile.EndOfStream)
			{
				if (ConversionTraitment != null)
				{
					// Cancellation is checked once per line when a progress object is given.
					ConversionTraitment.CancelCheck();
				}
				int deb = 0;
				bool IsCommentLine = false;
				// The appended newline is a separator, so the last token of each line is always
				// flushed into the statement.
				string LineData = SqlFile.ReadLine() + "\n";
				Line++;
				// Lines beginning with "--" or "//" are skipped as a whole.
				if (LineData.StartsWith("--") || LineData.StartsWith("//") || LineData == "")
				{

				}
				else
				{
					for (int i = deb; i < LineData.Length; i++)
					{
						//on gère les \
						if (LineData[i] == '\\' && !IsString && !BODY && LineData.Length > i + 1)
						{
							sb.Append('\\');
							i++;
							sb.Append(LineData[i]);

						}
						else if (CharSeparator.Contains(LineData[i]))
						{
							// The token runs from deb, the start after the previous separator, up
							// to the current separator.
							string s = LineData.Substring(deb, (i - deb));

							// A $BODY$ marker becomes a single quote, so a function body is passed
							// as a quoted string: $BODY$ ... 'x' ... $BODY$ becomes ' ... ''x''
							// ... '.
							if (s == "$BODY$")
							{
								BODY = !BODY;
								sb.Append("'");
							}
							else if (s.StartsWith("/*") && s.EndsWith("*/") == false)
							{
								IsComment = true;
								comment = new StringBuilder();
							}
							else if (s == "//")
							{
								// A "//" token makes the rest of the line ignored; the flag is
								// reset for each new line.
								IsCommentLine = true;
							}
							else if (s.EndsWith("*/"))
							{
								IsComment = false;
							}
							else if (IsComment == false && IsCommentLine == false)
							{
								sb.Append(s);
								// Inside a body every quote is doubled, as it must be within the
								// quoted body string, and the body's quotes do not toggle
								// IsString.
								if (BODY == true && LineData[i] == '\'')
								{
									sb.Append("'");
								}
								else if (LineData[i] == '\'')
								{
									IsString = !IsString;
								}

								// A ';' outside strings and bodies ends the statement, which is
								// trimmed and run if not empty. A last statement with no closing
								// ';' is therefore never run.
								if (LineData[i] == ';' && IsString == false && BODY == false)
								{
									string sql_check = sb.ToString().Trim();
									if (sql_check != "")
									{
										try
										{
											SQLDirectReader reader = new SQLDirectReader(SqlConnection, sql_check);
											reader.QueryTimeOut = 0;
											reader.Execute(ConversionTraitment);
										}
										catch (CancelException ce)
										{
											throw new Exception(LoadPack.Translate("La mise à jour a été annulée !"), ce);
										}
										catch (Exception ex)
										{
											switch (OnErrorDo)
											{
												case 0:
													throw new Exception(LoadPack.StringFormat("Erreur de requête «{0}»", sql_check), ex);
												case 1:
													ConversionTraitment.Logs.Warning(ex, "Erreur de requête «{0}»", sql_check);
													break;
												case 2:
													break;

											}
										}
									}

									// The builder is reset whether the statement succeeded, was
									// logged or was ignored.
									sb = new StringBuilder();
								}
								else
								{
									sb.Append(LineData[i]);
								}
							}
							else if (IsComment == true)
							{
								// Tokens inside a block comment go to the comment builder instead
								// of the statement.
								comment.Append(s);
								comment.Append(LineData[i]);
							}
							deb = i + 1;
						}
					}
				}
			}
		}

		/// <summary>
		/// Passe les conversion en mode conversion !
		/// </summary>
		/// <returns>indique si on doit relancer les conversion car il y a un bouleversement de la base</returns>
		public static bool ConversionBase(RepDaemon RepDaemon, ProgressTraitment ConversionControl, DbConnection SqlConnection)
		{
			// Returns true when at least one non-delayed conversion ran. Delayed conversions run
			// afterwards on another thread and connection, so they do not affect the result.
			using (ProgressTraitment.DoLogToken control = ConversionControl.Doing("Contrôle de la version de la base"))
			{
				//Chargement des conversion à effectuer
				List<ConversionTable> listconvert = new List<ConversionTable>();

				// The delayed list is static, so the previous run's entries are dropped here.
				_ListDelayed.Clear();

				bool NeedRestartDaemon = false;

				Dictionary<string, TableVersion> dicTableVersion = null;
				InfoTables infoTables = null;
				//On cherche toutes les tables de MAJ

				SqlAccessLockContext ctx = RepDaemon.SqlPool.ObtainExclusiveAccess(ConversionControl, SqlConnection, SqlMaintenanceOperation.DatabaseMigration, null);
				// Everything up to the restoration of views runs under exclusive DatabaseMigration
				// access, which is released in the finally block even on failure.
				try
				{
					infoTables = InfoTables.GetShema(SqlConnection);
					dicTableVersion = new Dictionary<string, TableVersion>();
					//on charge les version actuelles des tables
					try
					{
						SQLDirectReader cvReader = new SQLDirectReader(SqlConnection, "SELECT nomtable, version FROM tableversion");
						cvReader.DatasTraitment += delegate (SQLDirectReader reader, SQLReaderResult result)
						{
							while (result.DataReader.Read())
							{
								TableVersion tv = new TableVersion();
								tv.Table = result.DataReader.GetString(0).ToLower();
								tv.Version = result.DataReader.GetDecimal(1);
								// Names are lower-cased before Add, so two rows such as "Stock"
								// and "stock" make Add throw, which is reported as a version
								// loading error.
								dicTableVersion.Add(tv.Table, tv);
							}
						};
						cvReader.Execute(ConversionControl);
					}
					catch (Exception ex)
					{
						throw new Exception(LoadPack.Translate("Erreur au chargement des numéros de version des tables de la base"), ex);
					}

					Assembly executingAssembly = Assembly.GetExecutingAssembly();

					foreach (Type tp in executingAssembly.GetTypes())
					{
						// Every type in this namespace is tried with a parameterless constructor;
						// types that are not ConversionTable or cannot be created (abstract or
						// nested helper classes, for instance) are skipped silently.
						if (tp.FullName.StartsWith("RepDaemon.Utilitaires.MiseAJour.Formats."))
						{
							try
							{
								var conversionObj = executingAssembly.CreateInstance(tp.FullName);
								if (conversionObj is ConversionTable conversion)
								{
									conversion.Init(RepDaemon, ConversionControl, infoTables, dicTableVersion, SqlConnection);
									// Gestion du différé
									if (conversion.DoDelayed())
									{
										_ListDelayed.Add(conversion);
									}
									else
									{
										listconvert.Add(conversion);
									}
								}
							}
							catch { }
						}
					}

					//On charge les conversion des extensions de Rep
					foreach (Plugin plg in PluginManager.DefaultManager)
					{

						// Plugin conversions are loaded only when the plugin accepts the daemon's
						// licence; an object that is not a ConversionTable fails the cast and is
						// skipped.
						if (plg.ControlLicence(RepDaemon.Licence))
						{
							object[] objects = plg.GetBaseInstallationObjects();

							if (objects != null)
							{
								foreach (object cls in objects)
								{
									try
									{
										ConversionTable conversion = (ConversionTable)cls;
										conversion.Init(RepDaemon, ConversionControl, infoTables, dicTableVersion, SqlConnection);
										// Gestion du différé
										if (conversion.DoDelayed())
										{
											_ListDelayed.Add(conversion);
										}
										else
										{
											listconvert.Add(conversion);
										}
									}
									catch { }

								}
							}
						}
					}

					//On les classe par numéro de version
					listconvert.Sort(SortByVersion);
					// Delayed conversions use the same ordering, so the background thread runs
					// them "operations" first and then by version.
					_ListDelayed.Sort(SortByVersion);
					//On indique le nombre de conversions à faire et l'avancement
					int done = 0;
					foreach (ConversionTable cv in listconvert)
					{
						// Each conversion gets the step index done of listconvert.Count: the third
						// of four covers 50% to 75%. Views are purged only by the first conversion
						// that actually runs.
						bool lancerConv = cv.DemandeConversion(RepDaemon, ConversionControl, new ProgressConversion(ctx, done, listconvert.Count), !NeedRestartDaemon);
						NeedRestartDaemon |= lancerConv;
						if (lancerConv)
						{
							// The schema is reloaded after each conversion that ran, so later
							// conversions and ResizeTextColumn see the new structure.
							RepDaemon.SqlPool.ReloadSchema(SqlConnection);
						}

						done++;
					}

					// True only when every schema entry is a plain table, for instance after the
					// views were purged; a single view or other type makes it false.
					bool CreateLastModif = true;
					foreach (InfoTable i in RepDaemon.SqlPool.BaseSchema)
					{
						if (i.TypeTable != TypeTable.Table)
						{
							CreateLastModif = false;
							break;
						}
					}

					if (NeedRestartDaemon || CreateLastModif)
					{
						// The t_lastmodif check runs when something was converted or no views
						// exist; its transaction is committed in the finally block even when the
						// check throws.
						DbTransaction trans = SqlConnection.BeginTransaction();
						try
						{
							CheckTLastModif(ConversionControl, RepDaemon, RepDaemon.SqlPool.BaseSchema, SqlConnection);
						}
						finally
						{
							trans.Commit();
						}
					}

					if (CreateLastModif)
					{
						// Views are recreated from views.sql with errors stopping the script; a
						// failure rolls back and propagates, and a success reloads the schema.
						using (ConversionControl.Doing("Restauration des vues..."))
						{
							IDbTransaction trans = SqlConnection.BeginTransaction();
							try
							{
								ExecuteSQLFromResourcesScript(ConversionControl, RepDaemon, SqlConnection, "RepDaemon.Utilitaires.MiseAJour.Formats.SqlScripts.views.sql", 0);

								trans.Commit();
							}
							catch
							{
								trans.Rollback();
								throw;
							}

							RepDaemon.SqlPool.ReloadSchema(SqlConnection);
						}
					}
				}
				finally
				{
					RepDaemon.SqlPool.ReleaseExclusiveAccess(ctx);
				}

				if (NeedRestartDaemon)
				{
					// Written only after a conversion ran; FileMode.Create overwrites the previous
					// log in the daemon's zone path.
					using (StreamWriter sw = new StreamWriter(new FileStream(RepDaemon.Config.ZonePath + "migration_stats.log", FileMode.Create), Encoding.UTF8))
					{
						sw.WriteLine(LoadPack.StringFormat("Conversion de la base de données effectuée en {0}ms", (int)control.EllapsedTime().TotalMilliseconds));
						sw.WriteLine(LoadPack.Translate("Détail de la base de données :"));
						// Reads the PostgreSQL catalog for each table of the public schema,
						// largest first, with its readable total size and live row count.
						SQLDirectReader cvReader = new SQLDirectReader(SqlConnection, "SELECT tablename, pg_size_pretty(pg_total_relation_size(tablename::varchar)), n_live_tup  FROM pg_tables AS t LEFT JOIN pg_stat_user_tables AS st ON (t.tablename = st.relname) WHERE t.schemaname='public' ORDER BY pg_total_relation_size(tablename::varchar) DESC");
						cvReader.DatasTraitment += delegate (SQLDirectReader reader, SQLReaderResult result)
						{
							while (result.DataReader.Read())
							{
								sw.Write("Table : ");
								sw.Write(result.DataReader.GetString(0));
								sw.Write("     Taille : ");
								sw.Write(result.DataReader.GetString(1));
								sw.Write("     Nombre d'enregistrements : ");
								sw.WriteLine(result.DataReader.GetValue(2));
							}
						};
						cvReader.Execute(ConversionControl);

						foreach (ConversionTable convtb in listconvert)
						{
							// One line per non-delayed conversion, including those that did not
							// need to run.
							sw.WriteLine(LoadPack.StringFormat("La table {0} a été convertie de la version {1} => {2}", convtb.Table, convtb.Version, convtb.CurrentVersion));
						}
					}
				}

				//Gestion des tâches en fond
				if (_ListDelayed.Count > 0)
				{

					// A delayed thread left over from a previous run is aborted before the new one
					// is started; errors from the abort are ignored.
					if (traidDelayed != null)
					{
						try
						{
							traidDelayed.Abort();
							traidDelayed = null;
						}
						catch { }
					}

					// The thread has its own progress object and pool connection and
					// re-initialises each delayed conversion on that connection, reusing the
					// schema and version dictionary loaded at the start of the run.
					traidDelayed = new Thread(delegate ()
					{
						ProgressTraitment control2 = RepDaemon.CreateTraitment("Mises à jour des bases en différées".ToLString(), "MAJ-BASE");
						using (control2)
						{
							try
							{
								DbConnection sqlConnectionDependentTraitment = RepDaemon.SqlPool.GetConnection(control2, -1);
								try
								{
									int done = 0;

									// An exception other than PlusTard stops the remaining delayed
									// conversions; it is logged by the outer handler, and the
									// connection is returned to the pool in the finally block.
									foreach (ConversionTable cv in _ListDelayed)
									{
										try
										{
											cv.Init(RepDaemon, control2, infoTables, dicTableVersion, sqlConnectionDependentTraitment);
											using (control2.Doing(cv.Table + "-" + cv.Version))
											{
												// A null lock context leaves the migration
												// percentage unchanged, and false prevents views
												// from being dropped by a delayed conversion.
												cv.DemandeConversion(RepDaemon, control2, new ProgressConversion(null, done, listconvert.Count), false);
												done++;
											}
										}
										catch (ConversionTable.PlusTard)
										{
											done++;
										}
									}
								}
								catch (Exception ex)
								{
									control2.Logs.Error(ex);
								}
								finally
								{
									RepDaemon.SqlPool.Delock(sqlConnectionDependentTraitment);
								}
							}
							catch (Exception ex)
							{
								control2.Logs.Error(ex);
							}
						}
					});
					traidDelayed.Name = "Mises à jour différées";
					traidDelayed.Start();

				}


				return NeedRestartDaemon;
			}
		}


		/// <summary>
		/// Compares pairs of columns from a query and sends the differences to the replicator as
		/// updates of _Table, one row at a time, grouped by the store value of each row.
		/// </summary>
		public class UpdateDif
		{
			private string _No_Ref = "";
			private string _Table = "";
			private string _Requete = "";
			private string _No_Magasin = "";

			private UpdateDifValeur[] _UpdateDifValeurs;


			/// <summary>
			/// The default no_magasin is the SQL literal '', so column 1 is empty for every row and
			/// all instructions go in a single group with no store list.
			/// </summary>
			public UpdateDif(string no_ref, string table, string requete, UpdateDifValeur[] UpdateDifValeurs, string no_magasin = "''")
			{
				_No_Ref = no_ref;
				_Table = table;

				_Requete = requete;
				_UpdateDifValeurs = UpdateDifValeurs;
				_No_Magasin = no_magasin;
			}

			public void Traitement(RepGestionBase.ContexteMetier ContexteMetier)
			{
				Dictionary<string, Instructions> instructions = new Dictionary<string, Instructions>();
				StringBuilder sb = new StringBuilder();
				// Builds "SELECT no_ref, no_magasin, ref1, new1, ref2, new2 ... FROM requete"; the
				// column positions used below depend on this order.
				sb.Append("SELECT ");
				sb.Append(_No_Ref);
				sb.Append(", ");
				sb.Append(_No_Magasin);

				foreach (UpdateDifValeur UpdateDifValeur in _UpdateDifValeurs)
				{
					sb.Append(", ");
					sb.Append(UpdateDifValeur.Ref);
					sb.Append(", ");
					sb.Append(UpdateDifValeur.newRef);
				}

				sb.Append(" FROM ");
				sb.Append(_Requete);

				ContexteMetier.SQLReader(sb.ToString(), delegate (SQLReaderResult data)
				{
					Fields fields = new Fields();
					int i = 0;
					// Analyse des champs
					for (int c = 2; c < data.DataReader.FieldCount; c += 2)
					{
						UpdateDifValeur UpdateDifValeur = _UpdateDifValeurs[i];
						string nv = UpdateDifValeur.Ref;
						// A qualified reference "s.qte" is written to the field "qte"; a name that
						// starts with a dot is kept as it is.
						if (nv.IndexOf('.') > 0)
						{
							nv = nv.Split('.')[1];
						}

						object vr = data.DataReader.GetValue(c);
						object vn = data.DataReader.GetValue(c + 1);

						// The type of the reference value selects the comparison. If either value
						// is NULL, nothing is written. With reference 10 and new value 13, a
						// relative pair adds +3 to the field and an absolute pair sets it to 13.
						if (vr is decimal)
						{
							decimal? valRef = vr as decimal?;
							decimal? valNew = vn is DBNull ? (decimal?)null : Convert.ToDecimal(vn);

							if (valRef.HasValue && valNew.HasValue)
							{
								if (valRef != valNew)
								{
									if (UpdateDifValeur._Relatif)
									{
										UField fieldUpd = new UField(nv, (valNew.Value - valRef.Value), "+", "");
										fields.Add(fieldUpd);
									}
									else
									{
										Field field = new Field(nv, valNew.Value);
										fields.Add(field);
									}
								}
							}
						}
						else if (vr is long)
						{
							long? valRef = vr as long?;
							long? valNew = vn is DBNull ? (long?)null : Convert.ToInt64(vn);

							if (valRef.HasValue && valNew.HasValue)
							{
								if (valRef != valNew)
								{
									if (UpdateDifValeur._Relatif)
									{
										UField fieldUpd = new UField(nv, (valNew.Value - valRef.Value), "+", "");
										fields.Add(fieldUpd);
									}
									else
									{
										Field field = new Field(nv, valNew.Value);
										fields.Add(field);
									}
								}
							}
						}
						else if (vr is int)
						{
							int? valRef = vr as int?;
							int? valNew = vn is DBNull ? (int?)null : Convert.ToInt32(vn);

							if (valRef.HasValue && valNew.HasValue)
							{
								if (valRef != valNew)
								{
									if (UpdateDifValeur._Relatif)
									{
										UField fieldUpd = new UField(nv, (valNew.Value - valRef.Value), "+", "");
										fields.Add(fieldUpd);
									}
									else
									{
										Field field = new Field(nv, valNew.Value);
										fields.Add(field);
									}
								}
							}
						}
						else
						{

							// Strings are always written as absolute values; a value of any other
							// type (a date, for example) is not a string here, so no field is
							// written for it.
							string strRef = vr as string;
							string strNew = vn as string;

							if (strRef != null && strNew != null)
							{
								if (strRef != strNew)
								{
									Field field = new Field(nv, strNew);
									fields.Add(field);
								}
							}
						}
						i += 1;
					}

					if (fields.Count > 0)
					{
						// Column 0 must be a string; it identifies the row to update in _Table.
						InsUpdateMagic instruction = new InsUpdateMagic(_Table, fields, data.DataReader.GetString(0));
						instruction.Erreur = false;
						// A NULL or non-string store value is grouped under the empty key.
						if (!instructions.ContainsKey(data.DataReader.GetValue(1) as string ?? ""))
						{
							instructions.Add(data.DataReader.GetValue(1) as string ?? "", new Instructions());
						}
						instructions[data.DataReader.GetValue(1) as string ?? ""].Add(instruction);
					}
				});

				// Instructions are sent in batches of at most 1000 at low priority, and each
				// store's remainder is flushed before the next store, so a batch never mixes
				// stores: 2500 instructions for one store go as 1000, 1000 and 500.
				Instructions inst = new Instructions();
				foreach (var kvp in instructions)
				{
					string[] noMag = null;
					if (kvp.Key != "")
					{
						// The empty key is sent with an empty store list.
						noMag = new string[] { kvp.Key };
					}
					else
					{
						noMag = new string[0];
					}

					foreach (RepGestionBase.Replication.Instruction item in kvp.Value)
					{
						inst.Add(item);
						if (inst.Count >= 1000)
						{
							ContexteMetier.SendToReplicateur(inst, RepCommon.Constantes.RepPriorities.Low, RepCommon.Constantes.JobTypes.Default, noMag, false);
							inst = new Instructions();
						}
					}
					if (inst.Count > 0)
					{
						ContexteMetier.SendToReplicateur(inst, RepCommon.Constantes.RepPriorities.Low, RepCommon.Constantes.JobTypes.Default, noMag, false);
						inst = new Instructions();
					}
				}
			}
		}

		public class UpdateDifValeur
		{
			/// <summary>
			/// Ref is the column expression holding the current value, newRef the one holding the
			/// target value, and _Relatif chooses a delta update over an absolute one for numeric
			/// values.
			/// </summary>
			public string Ref = "";
			public string newRef = "";

			public bool _Relatif;

			public UpdateDifValeur()
			{

			}

			public UpdateDifValeur(string Ref, string newRef, bool relatif)
			{
				this.Ref = Ref;
				this.newRef = newRef;
				_Relatif = relatif;
			}
		}

		#region Bases

		public RepGestionBase.ContexteReplicateur GetContexteMetier(ProgressTraitment ConversionTraitment)
		{
			// Each call creates a new environment and a replication context on the conversion's
			// own connection.
			RepEnvironment environment = _RepDaemon.CreateEnvironment();
			return new ContexteReplicateur(ConversionTraitment, environment, _SqlConnection);
		}

		public void SetOption(RepGestionBase.ContexteMetier ctx, DateTime dateref, string Option, string Value)
		{
			//on doit vérifier la date que si on conversion tout ce qui est orienté local
			if (ctx.IsTLR)
			{
				// Only TLR contexts are handled. The option is written when the BDDTAG date is
				// missing, empty or later than dateref; a value that cannot be read as a date
				// makes Convert.ToDateTime throw.
				string checkDateStr = (string)ctx.SQLReader("SELECT data_value FROM internaldatas WHERE data_name = 'BDDTAG'");
				if (checkDateStr == null || checkDateStr == "" || System.Convert.ToDateTime(checkDateStr) > dateref)
				{
					// Single quotes in the key are doubled for the SQL literal; a null result
					// means no row exists for the key.
					object valu = ctx.SQLReader(string.Format("SELECT params_value FROM params_base WHERE params_key = '{0}'", (Option ?? "").Replace("'", "''")));
					if (valu == null)
					{
						// Only a missing key is inserted; an existing value is never overwritten.
						// The row is sent to the replicator at transactional priority.
						ctx.SendToReplicateur(new InstInsertToUpdateMagic("params_base", new string[] { "params_key" }, new Field("params_key", Option), new Field("params_value", Value)), RepCommon.Constantes.RepPriorities.Transactional, RepCommon.Constantes.JobTypes.Default);
					}
				}
			}
		}

		#endregion
	}
}
