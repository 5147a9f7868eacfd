/*
 * When IsBELLEVIO is set, turns each non-quarantined entmail row into a saved MetierMailing. It
 * then queues replication deletes for all climailing and entmail rows, in batches of 2000 ids.
 * Each batch becomes its own high-priority server job, and all jobs are sent inside one ctxmigr
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using TemplateObjet;
using RepMetier;
using RepGestionBase;
using Filters;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	internal class Mailing_4_13_2 : ConversionTable
	{
		protected override string Table
		{
			get
			{
				return "mailing";
			}
		}
		protected override decimal Version
		{
			get
			{
				// 4132 at scale 3 is 4.132.
				return new decimal(4132, 0, 0, false, 3);
			}
		}
		protected override bool DoTransaction()
		{
			return false;
		}
		/// <summary>
		/// The override is empty, so this step registers no cleanup work.
		/// </summary>
		protected override void CleanUp(ProgressTraitment CleanUpTraitment)
		{

		}
		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;

			// The helper function is created on every database. The migration below runs only when
			// IsBELLEVIO is set.
			SQLExecute("CREATE OR REPLACE FUNCTION dateretourmailing(bigint, bigint) RETURNS date AS 'SELECT min(a.date_vte) FROM mailing AS e LEFT JOIN mailingmembre AS cli ON (cli.no_mailing = e.no_mailing AND cli.no_membre = $1) LEFT JOIN achats AS a ON (a.no_membre = cli.no_membre) WHERE e.no_mailing = $2 and cli.no_membre = $1;' LANGUAGE 'sql' STABLE;");

			if (!this._RepDaemon.IsBELLEVIO)
			{
				Progress.Done++;
				return;
			}

			this.ExecuteSQLScript(ConversionTraitment, "V4.V4_14.SMS_4_14.sql");

			ContexteReplicateur ctxmigr = new ContexteReplicateur(ConversionTraitment, this._RepDaemon.CreateEnvironment(), this._SqlConnection);

			List<object[]> listmailing = new List<object[]>();
			// Rows are buffered so the loop can run its own ctxmigr queries afterwards. The
			// indexes are: 0 no_entmail, 1 libelle, 2 date_exp, 3 date_clo, 4 n_cl_lus, 5
			// n_cl_sel, 6 n_cl_ret, 7 n_fam_sel, 8 n_fam_ret, 9 n_article, 10 ca.
			ctxmigr.SQLReader("SELECT no_entmail, libelle, date_exp, date_clo, n_cl_lus, n_cl_sel, n_cl_ret, n_fam_sel, n_fam_ret, n_article, ca FROM entmail WHERE quarantaine = 0", data =>
			{
				object[] ret = new object[11];
				data.DataReader.GetValues(ret);
				listmailing.Add(ret);
			});

			foreach (object[] line in listmailing)
			{
				norteRo.Metier.Client.MetierMailing ml = new norteRo.Metier.Client.MetierMailing();
				ml.SetMailingLibelle((string)line[1]);
				ml.SetMailingDateExp((DateTime)line[2]);
				ml.GetMailingParams().Methods = new norteRo.Metier.Client.MetierMailing.TypeEnvoi[1];
				
				// When there is a closing date, the stored counters go to Conversion. Otherwise
				// the members are rebuilt as a client filter from climailing.
				if (line[3] is DateTime)
					ml.Conversion((DateTime?)(line[3] is DBNull ? (DateTime?)null : (DateTime?)line[3]), (int)line[4], (int)line[5], (int)line[6], (int)line[7], (int)line[9], (decimal)line[10]);
				else
				{
					FilterComponent fc = ctxmigr.CreateFilter("");
					fc.FilterQuery(@"FROM membre AS m  LEFT JOIN clidiffusionlien as cdf USING(no_membre) LEFT JOIN clidiffusion as df USING(no_clidiffusion) LEFT JOIN familleclient AS fc ON(fc.no_familleclient = m.no_familleclient) 
LEFT JOIN adresses AS ad ON(ad.no_adresses = fc.no_adresses) 
LEFT JOIN carte AS c ON (c.no_membre = m.no_membre)  ");
					bool test = false;
					ctxmigr.SQLReader(string.Format("SELECT no_membre FROM climailing WHERE no_entmail = {0}", line[0]), data =>
					{
						fc.Include("Client", "Client", "Client", data.DataReader.GetString(0));
						test = true;
					});
					// Filters are attached only if climailing returned at least one member; the
					// mailing is saved in either case.
					if (test)
					{
						ml.AddFilters(true, fc, ctxmigr.UserParams);
					}
				}
				ml.Sauvegarde(ctxmigr, false);
			}

			RepGestionBase.Replication.Instructions li = new RepGestionBase.Replication.Instructions();
			List<string> liste = new List<string>();
			// les membres du mailing
			ctxmigr.SQLReader("SELECT no_climailing FROM climailing LEFT JOIN entmail USING(no_entmail)", data =>
			{
				liste.Add(data.DataReader.GetInt64(0).ToString());
				// Every 2000 ids form one InstructionDeleteMasse and the list is cleared. With
				// 4500 rows the batches are 2000, 2000, and then the 500 flushed after the reader.
				// The LEFT JOIN keeps every climailing row.
				if (liste.Count >= 2000)
				{
					li.Add(new RepGestionBase.Replication.InstructionDeleteMasse("climailing", liste));
					liste.Clear();
				}
			});
			if (liste.Count > 0)
			{
				li.Add(new RepGestionBase.Replication.InstructionDeleteMasse("climailing", liste));
				liste.Clear();
			}
			// les mailing
			ctxmigr.SQLReader("SELECT no_entmail FROM entmail", data =>
			{
				// Unlike the first entmail read, this one takes every row, quarantined or not.
				liste.Add(data.DataReader.GetInt64(0).ToString());
				if (liste.Count >= 2000)
				{
					li.Add(new RepGestionBase.Replication.InstructionDeleteMasse("entmail", liste));
					liste.Clear();
				}
			});
			if (liste.Count > 0)
			{
				li.Add(new RepGestionBase.Replication.InstructionDeleteMasse("entmail", liste));
				liste.Clear();
			}

			ctxmigr.Transaction(true);
			try
			{
				// The climailing batches were queued before the entmail batches, and jobs are sent
				// in that order.
				foreach (RepGestionBase.Replication.Instruction ins in li)
				{
					RepGestionBase.Replication.RepJob job = new RepGestionBase.Replication.RepJob();
					job.F = RepCommon.OperationFlag.NoSendMessage;
					job.Instructions.Add(ins);
					job.JobType = RepCommon.Constantes.JobTypes.Server;
					job.Priority = RepCommon.Constantes.RepPriorities.High;
					ctxmigr.SendToReplicateur(job);
				}
				ctxmigr.Commit();
			}
			catch
			{
				// Any failure rolls back and is swallowed; the step still counts as done.
				ctxmigr.RollBack();
			}

			++Progress.Done;
		}
	}
}
