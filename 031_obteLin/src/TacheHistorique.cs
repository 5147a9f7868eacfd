/*
 * Rebuilds the rows of the historique table, one per grouping (categories, sub-family, brand,
 * store and, optionally, model) per period, from sales, deliveries, internal movements and current
 * stock, and sends the changes to the replicator. Run reads the last run date from params_base and
 * finds the earliest document date modified since then. It loads current stock once, then walks
 * periods backward from today until it passes that date. For each period it loads existing rows,
 * merges in the computed movement totals, adds rows for stock-only groups and queues insert,
 * update or quarantine instructions in batches. Every SQL read goes through a SQLDirectReader
 * whose DatasTraitment handler leaves its result in ContextReturnData (or fills a passed
 * dictionary), and Run casts that result back after Execute.
 */
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Text;
using TemplateObjet;
using norroZo.Utilitaire;
using Constantes = RepCommon.Constantes;

namespace obteLin
{
	//****************************************
	public enum TypeDeRecolte
	{
		/// <summary>
		/// The value picked through _Configuration.TypeDeRecolte sets the period length that Run's
		/// backward loop steps through.
		/// </summary>
		[Description("A la journée")]
		Jour,
		[Description("A la semaine")]
		Semaine,
		[Description("Aux mois")]
		Mois
	};

	//****************************************
	public class TacheHistorique : CronTacheWithArgs<CronArgsHistorique>
	{
		/// <summary>
		/// Compared with c.no_saison in strSaison. Rows of this season keep their no_modele in the
		/// fsaison column, and all other rows share a null fsaison.
		/// </summary>
		string No_Saison = "32768";

		//-----------------------------------------
		public TacheHistorique() : base()
		{
		}

		//---------------------------------------
		protected override void Run(ContexteReplicateur ctx, CronTache.CronTacheRunOutArgs OutArgs)
		{
			// Any exception below is caught and reported through OutArgs with IsError set to true,
			// so the job reports failure instead of throwing.
			OutArgs.IsError = false;

			try
			{
				// Taken before any reading and stored as the new histodate at the end, so the next
				// run's scan starts from this moment.
				DateTime dtDateAnc = DateTime.Now;

				// readDate_DatasTraitment returns DateTime.MinValue when no histodate row exists.
				SQLDirectReader readDate = new SQLDirectReader(ctx.Pool, "SELECT params_value FROM params_base WHERE params_key = 'histodate'");
				readDate.DatasTraitment += new SQLDirectReader.DataTraitmentEventHandler(readDate_DatasTraitment);
				readDate.Execute(ctx.ProgressTraitment);
				DateTime dtDernier = (DateTime)(readDate as ProgressTraitment).ContextReturnData;

				// Without a stored date, AddDays(-1) below would go under DateTime.MinValue and
				// throw, so the date is first moved one day forward.
				if (dtDernier == DateTime.MinValue)
				{
					dtDernier = dtDernier.AddDays(1);
				}

				// Each part of the union gives the earliest business date among non-quarantined
				// documents touched since one day before the last run. readcDate_DatasTraitment
				// keeps the smallest non-null value.
				StringBuilder sbSql = new StringBuilder();
				sbSql.Append("SELECT MIN(date_vte) FROM entvte ");
				sbSql.AppendFormat("WHERE t_lastmodif >= '{0}' AND quarantaine = 0 ", StringSQL.FormatSQLDateTime(dtDernier.AddDays(-1)));
				sbSql.Append("UNION ");
				sbSql.Append("SELECT MIN(date_ent) FROM entmvt ");
				sbSql.AppendFormat("WHERE t_lastmodif >= '{0}' AND quarantaine = 0 ", StringSQL.FormatSQLDateTime(dtDernier.AddDays(-1)));
				sbSql.Append("UNION ");
				sbSql.Append("SELECT MIN(datevaleur) FROM mvtmagasin ");
				sbSql.AppendFormat("WHERE t_lastmodif >= '{0}' AND quarantaine = 0 ", StringSQL.FormatSQLDateTime(dtDernier.AddDays(-1)));
				SQLDirectReader readcDate = new SQLDirectReader(ctx.Pool, sbSql.ToString());
				readcDate.DatasTraitment += new SQLDirectReader.DataTraitmentEventHandler(readcDate_DatasTraitment);
				readcDate.Execute(ctx.ProgressTraitment);
				DateTime dtDateModif = (DateTime)(readcDate as ProgressTraitment).ContextReturnData;

				// MaxValue means no document was modified, so nothing is rebuilt and histodate is
				// left unchanged; the job still ends without error.
				if (dtDateModif == DateTime.MaxValue)
				{
					return;
				}

				// Adds the fsaison and Min(code_modele) columns. When HPermanent is set, grouping
				// also uses fsaison, so current-season models get their own rows while other
				// models stay merged under a null model.
				string strSaison = String.Format(", (CASE WHEN c.no_saison = {0} THEN m.no_modele ELSE null END) AS fsaison, Min(m.code_modele)", No_Saison);

				sbSql = new StringBuilder();
				// Current stock quantity and its value at pamp and at pva per grouping. The column
				// order here is the one readStock_DatasTraitment reads by position.
				sbSql.Append("SELECT SUM(a.stock), SUM(a.stock * a.pamp), SUM(a.stock * a.pva), m.no_categorie1, m.no_categorie2, ");
				sbSql.Append("m.no_categorie3, m.no_categorie4, m.no_sous_famille, m.no_marque, a.no_magasin");
				if (_Configuration.HPermanent)
				{
					sbSql.Append(strSaison);
				}
				sbSql.Append(" FROM article AS a ");
				sbSql.Append("LEFT JOIN critmod AS c ON(c.no_critmod = a.no_critmod) ");
				sbSql.Append("LEFT JOIN modele AS m ON(m.no_modele = c.no_modele) ");
				sbSql.Append("GROUP BY m.no_categorie1, m.no_categorie2, m.no_categorie3, m.no_categorie4, m.no_sous_famille, m.no_marque, ");
				sbSql.Append("a.no_magasin");
				if (_Configuration.HPermanent)
				{
					sbSql.Append(", fsaison");
				}

				SQLDirectReader readStock = new SQLDirectReader(ctx.Pool, sbSql.ToString());
				readStock.DatasTraitment += new SQLDirectReader.DataTraitmentEventHandler(readStock_DatasTraitment);
				readStock.Execute(ctx.ProgressTraitment);
				Dictionary<string, CStock> dicStock = (Dictionary<string, CStock>)(readStock as ProgressTraitment).ContextReturnData;

				// dtDate is the cursor that moves back one period per pass. dtDebDate and
				// dtFinDate bound the SQL date filters, and dtMvtDate is the single date stored on
				// the period's rows.
				DateTime dtDate = DateTime.Now;
				DateTime dtDebDate = DateTime.MinValue;
				DateTime dtFinDate = DateTime.MinValue;
				DateTime dtMvtDate = DateTime.MinValue;

				Instructions instructions = new Instructions();

				// Runs at least once for the current period, then keeps going while the earliest
				// modified date lies before the period start. Every period from today back to the
				// one holding dtDateModif is rebuilt.
				do
				{
					switch (_Configuration.TypeDeRecolte)
					{
						// A day period: start, end and row date are the same day, and the cursor
						// steps back one day.
						case TypeDeRecolte.Jour:
							dtDebDate = dtMvtDate = dtFinDate = dtDate;
							dtDate = dtDate.AddDays(-1);
							break;
						// For the 20th of a 31-day month: start is the 1st, row date the 15th, end
						// the 31st (first of next month minus one day). The next cursor is the
						// 15th of the previous month, so AddMonths never has to clamp a day such
						// as the 31st.
						case TypeDeRecolte.Mois:
							dtDebDate = new DateTime(dtDate.Year, dtDate.Month, 1);
							dtMvtDate = new DateTime(dtDate.Year, dtDate.Month, 15);
							DateTime tmpDate = dtDate.AddMonths(1);
							dtFinDate = new DateTime(tmpDate.Year, tmpDate.Month, 1);
							dtFinDate = dtFinDate.AddDays(-1);
							dtDate = dtMvtDate.AddMonths(-1);
							break;
						// DayOfWeek counts Sunday as 0, so weeks run Sunday to Saturday. On a
						// Thursday (4) the start is 4 days back, the end 2 days ahead, and the row
						// date is the Tuesday.
						case TypeDeRecolte.Semaine:
							dtDebDate = dtDate.AddDays(-(int)dtDate.DayOfWeek);
							dtFinDate = dtDate.AddDays(6 - (int)dtDate.DayOfWeek);
							dtMvtDate = dtDebDate.AddDays(2);
							dtDate = dtDate.AddDays(-7);
							break;
					}

					// Loads every row in the period, quarantined ones too.
					// readhistorique_DatasTraitment keys them by CHistorique.Cle() with Modif
					// false.
					sbSql = new StringBuilder();
					sbSql.Append("SELECT h.no_historique, h.no_modele, h.no_categorie1, h.no_categorie2, h.no_categorie3, ");
					sbSql.Append("h.no_categorie4, h.no_sous_famille, h.no_marque, h.no_magasin, h.date, h.code_modele, ");
					sbSql.Append("h.qt_vte, h.qt_vts, h.qt_liv, h.qt_st, h.v_pa, h.v_pv_t, h.v_pv_r, h.r_pa, h.r_pv, ");
					sbSql.Append("h.s_pa, h.s_pv, h.quarantaine ");
					sbSql.Append("FROM historique AS h ");
					sbSql.Append("WHERE h.date >= '{0}' AND h.date <= '{1}'");
					SQLDirectReader readhistorique = new SQLDirectReader(ctx.Pool, String.Format(sbSql.ToString(), StringSQL.FormatSQLDate(dtDebDate), StringSQL.FormatSQLDate(dtFinDate)));
					readhistorique.DatasTraitment += new SQLDirectReader.DataTraitmentEventHandler(readhistorique_DatasTraitment);
					readhistorique.Execute(ctx.ProgressTraitment);
					Dictionary<string, CHistorique> dicHisto = (Dictionary<string, CHistorique>)(readhistorique as ProgressTraitment).ContextReturnData;

					// Three aggregates are tagged '0' sales, '1' deliveries and '2' internal
					// movements. Each gives type, quantity, cost value, sale value, two sales-only
					// columns, then the grouping columns at positions 6 to 12 (13 and 14 with
					// fsaison), matching readCalhistorique_DatasTraitment.
					sbSql = new StringBuilder();
					sbSql.Append("SELECT '0', SUM(d.qt_vte), SUM(d.pamp * d.qt_vte), ");
					// Column 4 counts only quantities whose statutvte is above 0, and column 5 is
					// quantity times pv. The other two union parts return 0 for both.
					sbSql.Append(" SUM(d.pvt - d.remise), SUM(CASE WHEN d.statutvte > 0 THEN d.qt_vte ELSE 0 END), SUM(d.qt_vte * d.pv), ");
					sbSql.Append("m.no_categorie1, m.no_categorie2, m.no_categorie3, m.no_categorie4, m.no_sous_famille, m.no_marque, e.no_magasin");
					if (_Configuration.HPermanent)
					{
						sbSql.Append(strSaison);
					}
					sbSql.Append(" FROM detvte AS d ");
					sbSql.Append("LEFT JOIN ligvte AS l ON(l.no_ligvte = d.no_ligvte) ");
					sbSql.Append("LEFT JOIN entvte AS e ON(e.no_entvte = l.no_entvte) ");
					sbSql.Append("LEFT JOIN critmod AS c ON(c.no_critmod = d.no_critmod) ");
					sbSql.Append("LEFT JOIN modele AS m ON(m.no_modele = c.no_modele) ");
					// Only sale details that have a criteria row, are not quarantined in detail or
					// header and have maj = 2 are counted.
					sbSql.Append("WHERE d.no_critmod IS NOT null AND d.quarantaine = 0 AND e.quarantaine = 0 AND d.maj = 2 ");
					sbSql.Append("AND d.date_vte >= '{0}' AND d.date_vte <= '{1}' ");
					sbSql.Append("GROUP BY m.no_categorie1, m.no_categorie2, m.no_categorie3, m.no_categorie4, m.no_sous_famille, ");
					sbSql.Append("m.no_marque, e.no_magasin");
					if (_Configuration.HPermanent)
					{
						sbSql.Append(", fsaison");
					}

					sbSql.Append(" UNION ");
					sbSql.Append("SELECT '1', SUM(d.qt_liv), SUM(d.qt_liv * d.pa), ");
					sbSql.Append(" SUM(d.qt_liv * d.pv), 0, 0, ");
					sbSql.Append("m.no_categorie1, m.no_categorie2, m.no_categorie3, m.no_categorie4, m.no_sous_famille, m.no_marque, e.no_magasin");
					if (_Configuration.HPermanent)
					{
						sbSql.Append(strSaison);
					}
					sbSql.Append(" FROM detmvt AS d ");
					sbSql.Append("LEFT JOIN ligmvt AS l ON(l.no_ligmvt = d.no_ligmvt) ");
					sbSql.Append("LEFT JOIN entmvt AS e ON(e.no_entmvt = l.no_entmvt) ");
					sbSql.Append("LEFT JOIN critmod AS c ON(c.no_critmod = l.no_critmod) ");
					sbSql.Append("LEFT JOIN modele AS m ON(m.no_modele = c.no_modele) ");
					sbSql.AppendFormat("WHERE d.t_flag_type <= {0} AND e.quarantaine = 0 ", 255);
					sbSql.Append("AND e.date_ent >= '{0}' AND e.date_ent <= '{1}' ");
					sbSql.Append("GROUP BY m.no_categorie1, m.no_categorie2, m.no_categorie3, m.no_categorie4, m.no_sous_famille, m.no_marque, e.no_magasin");
					if (_Configuration.HPermanent)
					{
						sbSql.Append(", fsaison");
					}

					sbSql.Append(" UNION ");
					// Multiplying by t_sens gives each movement its direction, so the sums are net
					// quantities and values.
					sbSql.Append("SELECT '2', SUM(d.qt_mvt * d.t_sens), SUM(d.qt_mvt * d.t_sens * d.paht), ");
					sbSql.Append("SUM(d.qt_mvt * d.t_sens * d.pvttc), 0, 0, ");
					sbSql.Append("m.no_categorie1, m.no_categorie2, m.no_categorie3, m.no_categorie4, m.no_sous_famille, m.no_marque, mm.no_magasin");
					if (_Configuration.HPermanent)
					{
						sbSql.Append(strSaison);
					}
					sbSql.Append(" FROM mvtdet AS d ");
					sbSql.Append("LEFT JOIN mvtlig AS l ON(l.no_mvtlig = d.no_mvtlig) ");
					sbSql.Append("LEFT JOIN mvtmagasin AS mm ON(mm.no_mvtmagasin = l.no_mvtmagasin) ");
					sbSql.Append("LEFT JOIN mvtent AS e ON(mm.no_mvtent = e.no_mvtent) ");
					sbSql.Append("LEFT JOIN critmod AS c ON(c.no_critmod = l.no_critmod) ");
					sbSql.Append("LEFT JOIN modele AS m ON(m.no_modele = c.no_modele) ");
					sbSql.Append("WHERE mm.datevaleur >= '{0}' AND mm.datevaleur <= '{1}' AND mm.quarantaine = 0 AND e.quarantaine = 0 ");
					sbSql.Append("GROUP BY m.no_categorie1, m.no_categorie2, m.no_categorie3, m.no_categorie4, m.no_sous_famille, m.no_marque, mm.no_magasin");
					if (_Configuration.HPermanent)
					{
						sbSql.Append(", fsaison");
					}

					// dicHisto and dtMvtDate are passed to Execute and read back from ContextDatas
					// in that order. The handler fills dicHisto in place instead of returning a
					// result.
					SQLDirectReader readCalhistorique = new SQLDirectReader(ctx.Pool, String.Format(sbSql.ToString(), StringSQL.FormatSQLDate(dtDebDate), StringSQL.FormatSQLDate(dtFinDate)));
					readCalhistorique.DatasTraitment += new SQLDirectReader.DataTraitmentEventHandler(readCalhistorique_DatasTraitment);
					readCalhistorique.Execute(ctx.ProgressTraitment, dicHisto, dtMvtDate);

					// Groups that hold stock but have no row at this period's date get an empty
					// row marked Modif and Quarantaine 1, so it is written below. The key built
					// here shares the dictionary with keys from CHistorique.Cle(), so both formats
					// have to agree.
					foreach (KeyValuePair<string, CStock> pStock in dicStock)
					{
						string sHistoCle = String.Format("{0}-{1:d}", pStock.Key, dtMvtDate);

						if ((pStock.Value.Stock != 0) && !dicHisto.ContainsKey(sHistoCle))
						{
							CHistorique nouveauHisto = new CHistorique();
							nouveauHisto.Code_Modele = pStock.Value.Code_Modele;
							nouveauHisto.No_Categorie1 = pStock.Value.No_Categorie1;
							nouveauHisto.No_Categorie2 = pStock.Value.No_Categorie2;
							nouveauHisto.No_Categorie3 = pStock.Value.No_Categorie3;
							nouveauHisto.No_Categorie4 = pStock.Value.No_Categorie4;
							nouveauHisto.No_Magasin = pStock.Value.No_Magasin;
							nouveauHisto.No_Marque = pStock.Value.No_Marque;
							nouveauHisto.No_Modele = pStock.Value.No_Modele;
							nouveauHisto.No_Sous_famille = pStock.Value.No_Sous_famille;
							nouveauHisto.Quarantaine = 1;
							nouveauHisto.Modif = true;
							nouveauHisto.Date = dtMvtDate.Date;
							dicHisto.Add(sHistoCle, nouveauHisto);
						}
					}

					foreach (KeyValuePair<string, CHistorique> pHisto in dicHisto)
					{
						// Reception values are replaced by this pass's delivery and movement sums
						// instead of being added to the values loaded from the table.
						pHisto.Value.Reception = pHisto.Value.Tmp_Reception;
						pHisto.Value.ReceptionPa = pHisto.Value.Tmp_ReceptionPa;
						pHisto.Value.ReceptionPv = pHisto.Value.Tmp_ReceptionPv;

						// DecStock receives the group's running stock quantity and values by
						// reference. dicStock is kept across loop passes, so whatever it changes
						// carries into the next, earlier period.
						string cleStock = pHisto.Value.CleStock();
						if (pHisto.Value.Date.Date == dtMvtDate.Date && dicStock.ContainsKey(cleStock))
						{
							CStock stock = dicStock[cleStock];
							pHisto.Value.DecStock(ref stock.Stock, ref stock.Pa, ref stock.Pv);
						}

						// A write is needed for changed rows, new rows (empty No_Historique) and
						// quarantined ones. Only rows at the period's own date are written.
						if (pHisto.Value.Modif || pHisto.Value.No_Historique == "" || pHisto.Value.Quarantaine == 1)
						{
							if (pHisto.Value.Date.Date == dtMvtDate.Date)
							{
								// Empty grouping values are stored as the "%nil%" marker, and a
								// row with no model gets the same marker for both model fields.
								_ModifieNull(ref pHisto.Value.No_Categorie1);
								_ModifieNull(ref pHisto.Value.No_Categorie2);
								_ModifieNull(ref pHisto.Value.No_Categorie3);
								_ModifieNull(ref pHisto.Value.No_Categorie4);
								_ModifieNull(ref pHisto.Value.No_Magasin);
								_ModifieNull(ref pHisto.Value.No_Marque);
								_ModifieNull(ref pHisto.Value.No_Sous_famille);
								if (pHisto.Value.No_Modele == "")
								{
									pHisto.Value.No_Modele = "%nil%";
									pHisto.Value.Code_Modele = "%nil%";
								}

								// quarantaine is always written as 0, so a quarantined row that is
								// rewritten becomes active again.
								Instruction inst = null;

								Fields fields = new Fields();
								fields.Add(new Field("no_categorie1", pHisto.Value.No_Categorie1));
								fields.Add(new Field("no_categorie2", pHisto.Value.No_Categorie2));
								fields.Add(new Field("no_categorie3", pHisto.Value.No_Categorie3));
								fields.Add(new Field("no_categorie4", pHisto.Value.No_Categorie4));
								fields.Add(new Field("no_magasin", pHisto.Value.No_Magasin));
								fields.Add(new Field("no_marque", pHisto.Value.No_Marque));
								fields.Add(new Field("no_sous_famille", pHisto.Value.No_Sous_famille));
								fields.Add(new Field("no_modele", pHisto.Value.No_Modele));
								fields.Add(new Field("code_modele", pHisto.Value.Code_Modele));
								fields.Add(new Field("qt_liv", pHisto.Value.Reception));
								fields.Add(new Field("r_pa", pHisto.Value.ReceptionPa));
								fields.Add(new Field("r_pv", pHisto.Value.ReceptionPv));
								fields.Add(new Field("qt_st", pHisto.Value.Stock));
								fields.Add(new Field("s_pa", pHisto.Value.StockPa));
								fields.Add(new Field("s_pv", pHisto.Value.StockPv));
								fields.Add(new Field("qt_vte", pHisto.Value.Vente));
								fields.Add(new Field("v_pa", pHisto.Value.VentePa));
								fields.Add(new Field("v_pv_r", pHisto.Value.VentePv));
								fields.Add(new Field("v_pv_t", pHisto.Value.VentePvTheo));
								fields.Add(new Field("qt_vts", pHisto.Value.Solde));
								fields.Add(new Field("no_historique", pHisto.Value.No_Historique));
								fields.Add(new Field("date", pHisto.Value.Date));
								fields.Add(new Field("quarantaine", 0));

								// Rows with no identifier came from the computation or the stock
								// pass and are inserted. Loaded rows are updated by their
								// identifier.
								if (pHisto.Value.No_Historique == "")
								{
									inst = new InstructionInsert("historique", fields);
								}
								else
								{
									inst = new InstructionUpdate("historique", fields, pHisto.Value.No_Historique);
								}

								instructions.Add(inst);

								// Once the list holds 31 instructions it is sent as its own
								// operation and cleared. Later instructions go into the next
								// batch.
								if (instructions.Count > 30)
								{
									SendToReplicateur(ctx, instructions);
									instructions.Clear();
								}
							}
						}

						// Active rows inside the period but at a date other than the row date are
						// quarantined automatically. With monthly periods, a row on any day but
						// the 15th is retired, leaving one active row per grouping per period.
						if (pHisto.Value.Date.Date != dtMvtDate.Date && pHisto.Value.No_Historique != "" && pHisto.Value.Quarantaine == 0)
						{
							instructions.Add(new InstructionQuarantaine("historique", pHisto.Value.No_Historique, TypeQuarantaine.Automatique));

							if (instructions.Count > 30)
							{
								SendToReplicateur(ctx, instructions);
								instructions.Clear();
							}
						}
					}
				} while (dtDateModif < dtDebDate);

				// Insert-or-update of the histodate key with the start time. It goes out in the
				// last batch together with any instructions still queued.
				InstInsToUpdate InstSpecial = new InstInsToUpdate("params_base",
					new Field("params_key", "histodate"),
					new Field("params_value", StringSQL.FormatSQLDate(dtDateAnc))
					);

				instructions.Add(InstSpecial);

				SendToReplicateur(ctx, instructions);
			}
			catch (Exception e)
			{
				// The full exception text, stack included, is returned as the job message.
				OutArgs.IsError = true;
				OutArgs.Message = e.ToString();
			}
		}

		//-------------------------------------
		private void readcDate_DatasTraitment(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
		{
			// The union yields one MIN per table, each possibly null. The smallest non-null value
			// wins, and MaxValue stays when all are null.
			DateTime dtDate = DateTime.MaxValue;
			while (SqlDataResult.DataReader.Read())
			{
				Reader.CancelCheck();

				if (SqlDataResult.DataReader.IsDBNull(0) == false)
				{
					DateTime dtTmp = SqlDataResult.DataReader.GetDateTime(0);
					if (dtTmp < dtDate)
					{
						dtDate = dtTmp;
					}
				}
			}

			(Reader as ProgressTraitment).ContextReturnData = dtDate;
		}

		//-------------------------------------
		private void readDate_DatasTraitment(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
		{
			// The stored value is parsed from text. With several rows the last one wins, and with
			// none MinValue is returned.
			DateTime dtDate = DateTime.MinValue;
			while (SqlDataResult.DataReader.Read())
			{
				Reader.CancelCheck();
				dtDate = StringSQL.FromSQLDateTime(SqlDataResult.DataReader.GetString(0));
			}

			(Reader as ProgressTraitment).ContextReturnData = dtDate;
		}

		//-------------------------------------
		private void readStock_DatasTraitment(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
		{
			// Stock rows are keyed by CStock.Cle(). Dictionary.Add throws on a duplicate key,
			// which ends Run in its catch block.
			Dictionary<string, CStock> dicStock = new Dictionary<string, CStock>();
			while (SqlDataResult.DataReader.Read())
			{
				Reader.CancelCheck();

				CStock stock = new CStock();
				stock.Stock = SqlDataResult.DataReader.GetInt32(0);
				stock.Pa = SqlDataResult.DataReader.GetDecimal(1);
				stock.Pv = SqlDataResult.DataReader.GetDecimal(2);
				stock.No_Categorie1 = SqlDataResult.DataReader.GetString(3);
				stock.No_Categorie2 = SqlDataResult.DataReader.GetString(4);
				stock.No_Categorie3 = SqlDataResult.DataReader.GetString(5);
				stock.No_Categorie4 = SqlDataResult.DataReader.GetString(6);
				stock.No_Sous_famille = SqlDataResult.DataReader.GetString(7);
				stock.No_Marque = SqlDataResult.DataReader.GetString(8);
				stock.No_Magasin = SqlDataResult.DataReader.GetString(9);

				// Columns 10 and 11 exist only when HPermanent adds them. A null fsaison leaves
				// the model fields at their CStock defaults.
				if (_Configuration.HPermanent == true && !SqlDataResult.DataReader.IsDBNull(10))
				{
					stock.No_Modele = SqlDataResult.DataReader.GetString(10);
					stock.Code_Modele = SqlDataResult.DataReader.GetString(11);
				}

				string clestock = stock.Cle();
				dicStock.Add(clestock, stock);
			}

			(Reader as ProgressTraitment).ContextReturnData = dicStock;
		}

		//-----------------------------------------------
		private void readhistorique_DatasTraitment(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
		{
			// Nullable grouping columns that are null keep their CHistorique defaults, while date,
			// quantities, values and quarantaine are read directly.
			Dictionary<string, CHistorique> dicHisto = new Dictionary<string, CHistorique>();
			while (SqlDataResult.DataReader.Read())
			{
				Reader.CancelCheck();

				CHistorique histo = new CHistorique();

				histo.No_Historique = SqlDataResult.DataReader.GetString(0);

				if (!SqlDataResult.DataReader.IsDBNull(1))
				{
					histo.No_Modele = SqlDataResult.DataReader.GetString(1);
				}
				if (!SqlDataResult.DataReader.IsDBNull(2))
				{
					histo.No_Categorie1 = SqlDataResult.DataReader.GetString(2);
				}
				if (!SqlDataResult.DataReader.IsDBNull(3))
				{
					histo.No_Categorie2 = SqlDataResult.DataReader.GetString(3);
				}
				if (!SqlDataResult.DataReader.IsDBNull(4))
				{
					histo.No_Categorie3 = SqlDataResult.DataReader.GetString(4);
				}
				if (!SqlDataResult.DataReader.IsDBNull(5))
				{
					histo.No_Categorie4 = SqlDataResult.DataReader.GetString(5);
				}
				if (!SqlDataResult.DataReader.IsDBNull(6))
				{
					histo.No_Sous_famille = SqlDataResult.DataReader.GetString(6);
				}
				if (!SqlDataResult.DataReader.IsDBNull(7))
				{
					histo.No_Marque = SqlDataResult.DataReader.GetString(7);
				}
				if (!SqlDataResult.DataReader.IsDBNull(8))
				{
					histo.No_Magasin = SqlDataResult.DataReader.GetString(8);
				}

				histo.Date = SqlDataResult.DataReader.GetDateTime(9);
				if (!SqlDataResult.DataReader.IsDBNull(10))
				{
					histo.Code_Modele = SqlDataResult.DataReader.GetString(10);
				}
				histo.Vente = SqlDataResult.DataReader.GetInt32(11);
				histo.Solde = SqlDataResult.DataReader.GetInt32(12);
				histo.Reception = SqlDataResult.DataReader.GetInt32(13);
				histo.Stock = SqlDataResult.DataReader.GetInt32(14);
				histo.VentePa = SqlDataResult.DataReader.GetDecimal(15);
				histo.VentePvTheo = SqlDataResult.DataReader.GetDecimal(16);
				histo.VentePv = SqlDataResult.DataReader.GetDecimal(17);
				histo.ReceptionPa = SqlDataResult.DataReader.GetDecimal(18);
				histo.ReceptionPv = SqlDataResult.DataReader.GetDecimal(19);
				histo.StockPa = SqlDataResult.DataReader.GetDecimal(20);
				histo.StockPv = SqlDataResult.DataReader.GetDecimal(21);
				histo.Quarantaine = SqlDataResult.DataReader.GetInt32(22);
				histo.Modif = false;
				dicHisto.Add(histo.Cle(), histo);
			}

			(Reader as ProgressTraitment).ContextReturnData = dicHisto;
		}

		//-------------------------------------
		private void readCalhistorique_DatasTraitment(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
		{
			// The order here must match the extra arguments given to Execute in Run.
			Dictionary<string, CHistorique> dicHisto = (Dictionary<string, CHistorique>)((object[])Reader.ContextDatas)[0];
			DateTime dtMvtDate = (DateTime)((object[])Reader.ContextDatas)[1];

			while (SqlDataResult.DataReader.Read())
			{
				Reader.CancelCheck();
				string TypeMvt = SqlDataResult.DataReader.GetString(0);

				CHistorique histo = new CHistorique();
				histo.No_Categorie1 = SqlDataResult.DataReader.GetString(6);
				histo.No_Categorie2 = SqlDataResult.DataReader.GetString(7);
				histo.No_Categorie3 = SqlDataResult.DataReader.GetString(8);
				histo.No_Categorie4 = SqlDataResult.DataReader.GetString(9);
				histo.No_Sous_famille = SqlDataResult.DataReader.GetString(10);
				histo.No_Marque = SqlDataResult.DataReader.GetString(11);
				histo.No_Magasin = SqlDataResult.DataReader.GetString(12);

				if (_Configuration.HPermanent == true && !SqlDataResult.DataReader.IsDBNull(13))
				{
					histo.No_Modele = SqlDataResult.DataReader.GetString(13);
					histo.Code_Modele = SqlDataResult.DataReader.GetString(14);
				}

				// The row date is set before Cle() is built, so a computed total merges into the
				// existing row for the same grouping at the period's date. Otherwise it is added
				// as a new row.
				histo.Date = dtMvtDate;
				string cleHisto = histo.Cle();
				if (dicHisto.ContainsKey(cleHisto))
				{
					histo = dicHisto[cleHisto];
				}
				else
				{
					dicHisto.Add(cleHisto, histo);
				}

				// Sales are assigned, since each grouping has one sales row. Deliveries and
				// internal movements both add into the Tmp_ reception totals: a delivery of 5 and
				// a movement of -2 add a net 3.
				switch (TypeMvt[0])
				{
					case '0': // vente
						histo.Vente = SqlDataResult.DataReader.GetInt32(1);
						histo.VentePa = SqlDataResult.DataReader.GetDecimal(2);
						histo.VentePv = SqlDataResult.DataReader.GetDecimal(3);
						histo.Solde = SqlDataResult.DataReader.GetInt32(4);
						histo.VentePvTheo = SqlDataResult.DataReader.GetDecimal(5);
						break;
					case '1': // livraison
						histo.Tmp_Reception += SqlDataResult.DataReader.GetInt32(1);
						histo.Tmp_ReceptionPa += SqlDataResult.DataReader.GetDecimal(2);
						histo.Tmp_ReceptionPv += SqlDataResult.DataReader.GetDecimal(3);
						break;
					case '2': // int
						histo.Tmp_Reception += SqlDataResult.DataReader.GetInt32(1);
						histo.Tmp_ReceptionPa += SqlDataResult.DataReader.GetDecimal(2);
						histo.Tmp_ReceptionPv += SqlDataResult.DataReader.GetDecimal(3);
						break;
				}
			} // while(read)
		} // readCalhistorique_DatasTraitment()

		//-------------------------------------------
		public NoReturns SendToReplicateur(ContexteReplicateur ctx, Instructions Instructions)
		{
			// The whole batch goes out as one medium-priority transaction operation. Run ignores
			// the returned value.
			Operation ope = new Operation();
			ope.Instructions.Add(Instructions);
			ope.Priority = Constantes.RepPriorities.Medium;
			ope.JobType = Constantes.JobTypes.Transaction;
			return ope.TraitementOperation(ctx, null);
		}

		//------------------------------
		private void _ModifieNull(ref string chaine)
		{
			// Only an empty string becomes "%nil%"; null and other values stay unchanged.
			if (chaine == "")
			{
				chaine = "%nil%";
			}
		}
	}
}
