/*
 * Moves the solde data to version 3.5001. On a TLR daemon it keeps only the prix_solde rows of one
 * no_tarification value, runs the bundled SQL script, and rebuilds each non-quarantined entsol
 * header as a ConverteSolde. Headers are loaded first, then stores come from prices joined to
 * articles. For each header, the critmod numbers whose pvs is below the article pva are collected
 * before Convert writes it out. Other daemons only run the script. Both paths drop the old entsol,
 * entsolmagasin and prix_solde tables at the end.
 */
using RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{

#region EntSol_3.50

	internal class Solde_3_50 : ConversionTable
	{
		protected override string Table { get { return "solde"; } }
		protected override decimal Version { get { return 3.5001m; } }

		protected override void CleanUp(ProgressTraitment CleanUpTraitment)
		{
			// CleanUp drops three other tables: soldeprix, soldemagasin and soldeentete.
			SQLExecuteNoError("DROP TABLE soldeprix;");
			SQLExecuteNoError("DROP TABLE soldemagasin;");
			SQLExecuteNoError("DROP TABLE soldeentete;");
		}

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;
			if (_RepDaemon.IsTLR)
			{
				//Prise en compte des nouvelles pks et FK
				_RepDaemon.SqlPool.ReloadSchema(_SqlConnection);

				//suppression du N°2 de la table des Prix_solde
				SQLExecuteNoError("DELETE FROM prix_solde WHERE no_tarification <> '16384'");


				//Suppression des Clé étrangères
				SQLExecuteNoError("ALTER TABLE prix_solde DROP COLUMN no_tarification CASCADE;");



				//Execution du Script
				ExecuteSQLScript(ConversionTraitment, "V3.Pegase.Solde_3_50.sql");
				//Prise en compte des nouvelles pks et FK
				_RepDaemon.SqlPool.ReloadSchema(_SqlConnection);

				//On va récupérer les solde et les converti en requête
				System.Collections.Generic.Dictionary<String, ConverteSolde> dicsolde = new System.Collections.Generic.Dictionary<String, ConverteSolde>();
				// The count of non-quarantined headers sets the size of Promos, so the next header
				// read must return no more rows than this.
				long nbplan = 0;
				StringBuilder b = new StringBuilder();
				b.Append("SELECT ");
				b.Append("count(*) ");
				b.Append("FROM entsol ");
				b.Append("WHERE quarantaine = 0");

				RepGestionSQL.SQLDirectReader rd = new RepGestionSQL.SQLDirectReader(_SqlConnection, b.ToString());
				rd.DatasTraitment += (r, SqlDataResult) =>
				{
					while (SqlDataResult.DataReader.Read())
					{
						// Only the first row is read, since count(*) returns a single row.
						nbplan = SqlDataResult.DataReader.GetInt64(0);
						break;
					}
				};

				rd.Execute(ConversionTraitment);

				// With no header to convert, the old tables are dropped and the method returns
				// before Progress.Done is incremented.
				if (nbplan == 0)
				{
					SQLExecuteNoError("DROP TABLE prix_solde;");
					SQLExecuteNoError("DROP TABLE entsolmagasin;");
					SQLExecuteNoError("DROP TABLE entsol;");
					return;
				}

				//CREATION DE REQUETE 
				RepGestionBase.RepEnvironment env = _RepDaemon.CreateEnvironment();
			
				// One converter per header is built up front, each with its own replicator context
				// on the same connection and environment.
				ConverteSolde[] Promos = new ConverteSolde[nbplan];
				for (int i = 0; i < nbplan; i++)
				{
					Promos[i] = ConverteSolde.CreateConverteSolde(new RepGestionBase.ContexteReplicateur(ConversionTraitment, env, _SqlConnection));
				}

				b = new StringBuilder();
				b.Append("SELECT ");
				b.Append("no_entsol, libelle, date_debut, date_fin, promotion, internet, magasin, code ");
				b.Append("FROM entsol ");
				b.Append("WHERE quarantaine = 0");
				int cpt = 0;


				RepGestionSQL.SQLDirectReader read = new RepGestionSQL.SQLDirectReader(_SqlConnection, b.ToString());

				read.DatasTraitment += (r, SqlDataResult) =>
				{
					while (SqlDataResult.DataReader.Read())
					{
						// Rows are matched to converters in read order. The header key also
						// indexes the dictionary, so a repeated no_entsol would make Add throw.
						ConverteSolde p = Promos[cpt++];
						dicsolde.Add(SqlDataResult.DataReader.GetString(0), p);
						p.SetSoldeEnteteCode(SqlDataResult.DataReader.GetString(SqlDataResult.DataReader.GetOrdinal("code")));
						p.SetSoldeEnteteInternet(SqlDataResult.DataReader.GetBoolean(SqlDataResult.DataReader.GetOrdinal("internet")));
						p.SetSoldeEnteteMagasin(SqlDataResult.DataReader.GetBoolean(SqlDataResult.DataReader.GetOrdinal("magasin")));
						p.SetSoldeEntetePromotion(SqlDataResult.DataReader.GetBoolean(SqlDataResult.DataReader.GetOrdinal("promotion")));
						// Every migrated header starts with NDemarque set to 1.
						p.SetSoldeEnteteNDemarque(1);
						p.SetEnteteSoldeDateDebut(SqlDataResult.DataReader.GetDateTime(SqlDataResult.DataReader.GetOrdinal("date_debut")));
						p.SetEnteteSoldeDateFin(SqlDataResult.DataReader.GetDateTime(SqlDataResult.DataReader.GetOrdinal("date_fin")));
						p.SetSoldeEnteteLibelle(SqlDataResult.DataReader.GetString(SqlDataResult.DataReader.GetOrdinal("libelle")));
					}
				};
				read.Execute(ConversionTraitment);


				//On ajoute les datas qui manque cad les magasins
				b = new StringBuilder();
				b.Append("SELECT distinct ");
				b.Append("e.no_entsol, a.no_magasin ");
				b.Append("FROM entsol AS e ");
				b.Append("LEFT JOIN prix_solde AS ps ON(e.no_entsol = ps.no_entsol) ");
				b.Append("LEFT JOIN article AS a ON(ps.no_article = a.no_article) ");
				// Because ps.quarantaine is filtered in WHERE, headers with no price rows drop out
				// despite the LEFT JOIN and get no store here.
				b.Append("WHERE e.quarantaine = 0 and ps.quarantaine = 0");

				RepGestionSQL.SQLDirectReader rep = new RepGestionSQL.SQLDirectReader(_SqlConnection, b.ToString());
				rep.DatasTraitment += (r, SqlDataResult) =>
				{
					while (SqlDataResult.DataReader.Read())
					{
						string key = SqlDataResult.DataReader.GetString(0);
						// Keys that were not loaded in the header pass are ignored.
						if (dicsolde.ContainsKey(key))
						{
							ConverteSolde p = dicsolde[key];								
							RepGestionBase.Replication.MagicNumber magic = p.AddMagasin(SqlDataResult.DataReader.GetInt64(1));
							// When AddMagasin returns null, no check is set for that store.
							if (magic != null)
							{
								p.SetMagasinCheck(magic, true);
							}
						}
					}
				};
				rep.Execute(ConversionTraitment);

				foreach (var item in dicsolde)
				{
					if (dicsolde.ContainsKey(item.Key))
					{
						System.Collections.Generic.List<long> listcritmod;
						ConverteSolde conv = dicsolde[item.Key];
						// An empty or null label becomes "Numéro" followed by a freshly created
						// magic number.
						if (conv.GetSoldeEnteteLibelle() == "" || conv.GetSoldeEnteteLibelle() == null)
						{
							conv.SetSoldeEnteteLibelle(string.Format("Numéro {0}", RepGestionBase.Replication.MagicNumber.CreateMagic().Magic ));
						}

						//On va aligner les pvs sur les pva 
						listcritmod = new System.Collections.Generic.List<long>();

						StringBuilder a = new StringBuilder();
						a.Append("SELECT distinct ");
						a.Append("a.no_critmod ");
						a.Append("FROM prix_solde AS p ");
						a.Append("LEFT JOIN entsol AS e ON(e.no_entsol = p.no_entsol) ");
						a.Append("LEFT JOIN article AS a ON(a.no_article = p.no_article) ");
						a.Append("WHERE e.quarantaine = 0 AND p.quarantaine = 0 and p.pvs < a.pva");
						// Single quotes are doubled, so a key such as O'X becomes 'O''X' inside
						// the literal.
						a.AppendFormat(" AND e.no_entsol = '{0}'", item.Key.Replace("'", "''"));

						RepGestionSQL.SQLDirectReader rea = new RepGestionSQL.SQLDirectReader(_SqlConnection, a.ToString());
						rea.DatasTraitment += (r, SqlDataResult) =>
						{
							while (SqlDataResult.DataReader.Read())
							{
								listcritmod.Add(SqlDataResult.DataReader.GetInt64(0));
							}
						};
						rea.Execute(ConversionTraitment);

						// Convert gets the header key and the critmod list, which is empty when no
						// price is below pva.
						conv.Convert(new RepGestionBase.ContexteReplicateur(ConversionTraitment, env, _SqlConnection), listcritmod, item.Key);
					}
				}
			}
			else
			{
				// The non-TLR path runs only the script, with no header conversion.
				ExecuteSQLScript(ConversionTraitment, "V3.Pegase.Solde_3_50.sql");
			}
			// Reached by the TLR path after all headers are converted, and by the non-TLR path
			// after the script.
			SQLExecuteNoError("DROP TABLE prix_solde;");
			SQLExecuteNoError("DROP TABLE entsolmagasin;");
			SQLExecuteNoError("DROP TABLE entsol;");
			Progress.Done++;
		}
	}

#endregion
}
