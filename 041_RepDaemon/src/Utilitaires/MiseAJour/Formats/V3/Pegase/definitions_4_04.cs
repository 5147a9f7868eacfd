/*
 * Moves saved reports from mr_report into definitions rows at version 4.04024, only when the
 * daemon is a TLR instance and with DoTransaction returning false. It first deletes reports whose
 * profile no longer exists, then collects every uid_export. For each uid, it loads or creates a
 * MetierDefinitions from the report row and saves it. It repoints mini_report_profil and cron job
 * arguments to the new definitions number, then deletes the report. It depends on the
 * no_definitions column that definitions_4_04_01 adds. It must run before definitions_4_04_03
 * drops mr_report and no_mr_report.
 */
using System;
using System.Linq;
using System.Text;
using System.Data.SqlTypes;
using System.Collections.Generic;
using TemplateObjet;
using TemplateObjet.API;
using RepGestionBase;
using RepGestionSQL;
using RepMetier;
using Npgsql;
using NpgsqlTypes;
using Filters;
using norroZo;
using norteRo.Metier;
using norteRo.Metier.BaseSetup;
using RepDaemon.TachesCron;
using ManagedReports.Constantes;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	internal class definitions_4_04 : ConversionTable
	{
		protected override string Table
		{
			get
			{ return "definitions"; }
		}

		protected override decimal Version
		{
			get { return 4.04024M; }
		}

		protected override bool DoTransaction()
		{
			return false;
		}

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;

			// On a non-TLR daemon nothing else happens, and the progress total stays 1.
			if (_RepDaemon.IsTLR)
			{
				// Reports tied to a deleted profile are removed first, so they are neither
				// converted nor counted.
				SQLDirectReader executeQuery = new SQLDirectReader(_SqlConnection, "DELETE FROM mr_report WHERE no_profil IS NOT NULL AND no_profil NOT IN (SELECT no_profil FROM profil)");
				executeQuery.Execute(ConversionTraitment);

				List<string> ids = new List<string>();

				executeQuery = new SQLDirectReader(_SqlConnection, "SELECT uid_export FROM mr_report");
				executeQuery.OnData((SQLDirectReader r, SQLReaderResult src) =>
				{
					while (src.DataReader.Read())
					{
						ids.Add(src.DataReader.GetString(0));
					}
				}).Execute(ConversionTraitment);

				Progress.Todo = ids.Count;

				using (ContexteReplicateur contexte = new ContexteReplicateur(ConversionTraitment, _RepDaemon.CreateEnvironment(), _SqlConnection))
				{
					List<string> todo = new List<string>();

					// Cron jobs that run MReport; a job leaves this list once its argument has
					// been rewritten.
					contexte.SQLReader("SELECT no_crontab FROM crontab WHERE operation = 'RepDaemon|RepDaemon.TachesCron.MReport'", (result) =>
					{
						todo.Add(result.DataReader.GetString(0));
					});

					foreach (string split in ids)
					{
						using (contexte.Doing("Conversion analyse {0}", split))
						{
							string no_report = "";
							string profilDef = "";
							string anaDef = "";
							EMEditionOptions opts = 0;

							// If several rows share this uid, the last row read wins; if none
							// match, the values stay at their empty defaults and opts stays 0.
							executeQuery = new SQLDirectReader(_SqlConnection, string.Format("SELECT no_mr_report, no_profil, options, xml_def FROM mr_report WHERE uid_export = '{0}'", FormatString.SqlEscape(split)));
							executeQuery.OnData((SQLDirectReader r, SQLReaderResult src) =>
							{
								while (src.DataReader.Read())
								{
									no_report = src.DataReader.GetString(0);
									profilDef = src.DataReader.IsDBNull(1) ? null : src.DataReader.GetString(1);
									opts = (EMEditionOptions)src.DataReader.GetInt32(2);
									anaDef = src.DataReader.GetString(3);
								}
							}).Execute(ConversionTraitment);

							// A missing or empty profile, or the GlobalOption flag, makes the
							// creator "%nil%". For example, profile "12" with GlobalOption set
							// still becomes "%nil%".
							if (profilDef == "" || profilDef == null || ((opts & EMEditionOptions.GlobalOption) > 0))
							{
								profilDef = "%nil%";
							}

							// An existing definitions row with this uid is updated in place, so a
							// rerun does not create a duplicate.
							MetierDefinitions md = MetierDefinitions.LoadFromDefinitions(contexte, split);
							if (md == null)
							{
								md = new MetierDefinitions();
							}

							md.SetDefinitionsFileDescriptor(MetierDefinitions.ResolveFileDescription(anaDef));
							md.SetDefinitionsCreator(profilDef);
							md.SetDefinitionsDef(anaDef);
							md.Sauvegarde(contexte, true);

							// Uses the number given by Sauvegarde, so it must run after the save.
							executeQuery = new SQLDirectReader(_SqlConnection, string.Format("UPDATE mini_report_profil SET no_definitions = {0} WHERE no_mr_report IN (SELECT no_mr_report FROM mr_report WHERE uid_export = '{1}')", md.GetDefinitionsNoDefinitions(), FormatString.SqlEscape(split)));
							executeQuery.Execute(ConversionTraitment);

							foreach (string no_crontab in todo.ToArray())
							{
								string args = null;
								contexte.SQLReader(string.Format("SELECT args FROM crontab WHERE no_crontab = '{0}'", FormatString.SqlEscape(no_crontab)), (result) =>
								{
									args = result.DataReader.GetString(0);
								});
								if (args != null)
								{
									// Exact text match: with no_report "5" and new number 42,
									// "<NoEdition>5</NoEdition>" becomes
									// "<NoEdition>42</NoEdition>", and other tags are left
									// untouched.
									string new_args = args.Replace(string.Format("<NoEdition>{0}</NoEdition>", no_report), string.Format("<NoEdition>{0}</NoEdition>", md.GetDefinitionsNoDefinitions()));
									if (new_args != args)
									{
										contexte.SQLReader(string.Format("UPDATE crontab SET args = '{0}' WHERE no_crontab = '{1}'", FormatString.SqlEscape(new_args), FormatString.SqlEscape(no_crontab)));
										todo.Remove(no_crontab);
									}
								}
							}

							// The report row is deleted only after its definitions, profile links
							// and cron jobs have been moved.
							executeQuery = new SQLDirectReader(_SqlConnection, string.Format("DELETE FROM mr_report WHERE uid_export = '{0}'", FormatString.SqlEscape(split)));
							executeQuery.Execute(ConversionTraitment);
							Progress.Done++;
						}
					}
				}
			}
		}
	}
}
