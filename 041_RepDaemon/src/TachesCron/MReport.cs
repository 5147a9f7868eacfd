/*
 * Scheduled task that computes a configured analysis or custom report, renders it to PDF and/or
 * CSV temporary files and mails them as attachments. Run checks the configuration and the
 * definition. For an analysis it calls Render once per format, or once per format and currency
 * when the computation throws MultiMoneyReportException. A custom report is rendered straight to
 * PDF. Two parallel lists pair each temporary file with the name the recipient sees, and every
 * temporary file is deleted in a finally block whether the mail is sent or fails.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;
using norroZo.Utilitaire;
using RepCommon.Constantes;
using RepGestionBase;
using RepGestionSQL;
using Filters;
using ManagedReports;
using ManagedReports.Cron;
using ManagedReports.Elements;
using norroZo;
using TemplateObjet;
using Newtonsoft.Json;
using VReport;
using VReport.Constantes;
using VReport.Formaters;
using VReport.ReportDatas;
using VReport.Renderer;
using RepGestionBase.Replication;
using norteRo.Metier.BaseSetup;
using InfosReaders;
using CustomReports;
using LoadResources;
using NetworkLayer.Comm;
using RepGestionBase.Utilitaire;

namespace RepDaemon.TachesCron
{
	/// <summary>
	/// Tache éditant un état
	/// </summary>
	public class MReport : CronTacheWithArgs<CronArgsMReport>
	{
		public override int RunLimit { get { return 1; } }
		public override string LogName => "analyse";

		/// <summary>
		/// Computes the report and writes it to a new temporary file, PDF for Option 0 and CSV for
		/// Option 1, and returns its path. It returns an empty string when Compute yields no data
		/// set, or when DontSendIfEmpty is set and no row was added; callers then skip the
		/// attachment.
		/// </summary>
		string Render(ContexteReplicateur ctx, ManagedReport report, PrintableFormater pf, InfosMonnaie monnaie, int Option = 0)
		{
			var rargs = new ManagedReport.MngReportArgs(pf);
			rargs.Monnaie = monnaie;
			// The arguments, including the currency, are published on the progress context before
			// Compute runs.
			ctx.ProgressTraitment.ContextData = rargs;
			DataSet d = report.Compute(ctx, rargs, ctx.ProgressTraitment.Stats);
			if (d == null)
			{
				return "";
			}
			// These three options are cleared before the task's own options are applied to the
			// report.
			d.Report.Options &= ~(ReportOptions.NoEvolutionMultiples
				| ReportOptions.ShowColums_Tags
				| ReportOptions.ShowSaleTicketsCount);

			_Configuration.ApplyOptions(d.Report);

			if (_Configuration.DontSendIfEmpty && d.NbAddedDataRows == 0)
			{
				return "";
			}

			string outfile = ((NetworkLayer.Comm.VNWDaemon)ctx.Daemon).GetNewTmpFilename();
			try
			{
				switch (Option)
				{
					case 0:
						{
							VReport.Renderer.PDF pdf = new VReport.Renderer.PDF(pf);
							_Configuration.AdvFormat(pdf, pf);
							pdf.Render(ctx.ProgressTraitment, ctx.UserParams, outfile, "");
						}
						break;
					case 1:
						{
							new CSVFormater(outfile, ctx.UserParams).Render(pf);
						}
						break;
				}
			}
			catch (Exception e)
			{
				throw new Exception(LoadPack.Translate("Erreur lors du rendu de l'analyse"), e);
			}

			return outfile;
		}

		protected override void Run(ContexteReplicateur ctx, CronTacheRunOutArgs outArgs)
		{
			outArgs.IsError = false;

			// The render culture comes from an IETF language tag in the configuration.
			CultureInfo cinfo = CultureInfo.GetCultureInfoByIetfLanguageTag(_Configuration.RenderCultureCode);

			if (_Configuration.NoEdition == "" || _Configuration.NoEdition == null)
			{
				throw new Exception(LoadPack.Translate("Le rapport ou l'analyse n'a pas été défini dans la configuration de la tâche automatisée !"));
			}

			// On vérifie que l'on trouvera bien l'analyse à calculer
			var mngReportDefinition = MetierDefinitions.LoadFromDefinitions(ctx, _Configuration.NoEdition);
			if (mngReportDefinition == null
				|| mngReportDefinition.GetDefinitionsNoDefinitions() == null)
			{
				throw new Exception(LoadPack.Translate("Le rapport ou l'analyse souhaité n'a pas été trouvé, n'aurait-il pas été effacé ?"));
			}

			// The configured attachment name is used for the PDF, with ".pdf" appended unless it
			// is already present, e.g. "ventes" becomes "ventes.pdf".
			var proposedFilename = _Configuration.MsgOut.AttachmentName;
			var baseNameForOutFile = proposedFilename;
			if (!baseNameForOutFile.EndsWith(".pdf", StringComparison.InvariantCultureIgnoreCase))
			{
				baseNameForOutFile = baseNameForOutFile + ".pdf";
			}

			// attachments holds temporary paths and askedAttachments the names the recipient sees.
			// Items are always added to both together, so index i matches in the two lists.
			List<string> attachments = new List<string>();
			List<string> askedAttachments = new List<string>();

			try
			{
				switch (mngReportDefinition.GetDefinitionsCategory())
				{
					case MetierDefinitions.Category.Analyse:
						PrintableFormater pf = new PrintableFormater();

						// Calcule le nombre d'étape
						ManagedReport.StepsCompute(ctx.ProgressTraitment, cinfo, pf);

						// Création de l'analyse
						ManagedReport report = mngReportDefinition.CreateReport(ctx, null);
						if (report == null)
						{
							throw new Exception(LoadPack.Translate("L'analyse souhaitée n'a pas été trouvée, n'aurait-elle pas été effacée ?"));
						}

						var baseNameCsv = proposedFilename;
						if (!baseNameCsv.EndsWith(".csv", StringComparison.InvariantCultureIgnoreCase))
						{
							baseNameCsv = baseNameCsv + ".csv";
						}

						try
						{
							UserFilterComponent uf = ctx.CreateFilter("");
							uf.XMLFilter = _Configuration.Filters;
							report.SetFilters(uf);
							if (_Configuration.ComparativeFilters != null && _Configuration.ComparativeFilters != "")
							{
								UserFilterComponent uf2 = ctx.CreateFilter("");
								uf2.XMLFilter = _Configuration.ComparativeFilters;
								report.SetComparativeFilters(uf2);
							}
							report.RenderCulture = cinfo;

							try
							{
								if (_Configuration.ExportPDF)
								{
									// When Render returns an empty string, no attachment is added,
									// but the mail is still sent below.
									var outfile = Render(ctx, report, pf, null);
									if (outfile != "")
									{
										attachments.Add(outfile);
										askedAttachments.Add(baseNameForOutFile);
									}
								}
								if (_Configuration.ExportCSV)
								{
									var outfile = Render(ctx, report, pf, null, 1);
									if (outfile != "")
									{
										attachments.Add(outfile);
										askedAttachments.Add(baseNameCsv);
										// Each CSV export is recorded in the NF525 audit log with
										// its file name.
										ctx.Logs.NF525.Audit110_ExportationDonnees($"Exportation de l'édition {Libelle} dans le CSV : {baseNameCsv}");
									}
								}
							}
							catch (MultiMoneyReportException)
							{
								// With several currencies, the shops are loaded with an empty
								// filter and the analysis is rendered again for each currency
								// returned by GetFilterMoneyUsed. One file is attached per
								// currency and format.
								UserFilterComponent uf2 = ctx.CreateFilter("");
								var magasins = InfosMagasin.CreateFromBase(ctx.ProgressTraitment, ctx.Pool, uf2);
								foreach (var monnaie in report.GetFilterMoneyUsed(magasins))
								{
									if (_Configuration.ExportPDF)
									{
										var outfile = Render(ctx, report, pf, monnaie);
										if (outfile != "")
										{
											attachments.Add(outfile);
											// The styled currency name is inserted before the
											// extension, e.g. "ventes.pdf" becomes "ventes, en
											// X.pdf" for a currency styled as X.
											askedAttachments.Add(baseNameForOutFile.Replace(".pdf", LoadPack.StringFormat(", en {0}", TemplateObjet.API.FormatString.Style(monnaie.Nom) + ".pdf")));
										}
									}
									if (_Configuration.ExportCSV)
									{
										var outfile = Render(ctx, report, pf, monnaie, 1);
										if (outfile != "")
										{
											attachments.Add(outfile);
											var csvName = baseNameCsv.Replace(".csv", LoadPack.StringFormat(", en {0}", TemplateObjet.API.FormatString.Style(monnaie.Nom) + ".csv"));
											askedAttachments.Add(csvName);
											ctx.Logs.NF525.Audit110_ExportationDonnees($"Exportation de l'édition {Libelle} dans le CSV : {csvName}");
										}
									}
								}
							}
						}
						catch (Exception e)
						{
							throw new Exception(LoadPack.Translate("Erreur lors du calcul de l'analyse"), e);
						}
						break;
					case MetierDefinitions.Category.Report:
						CustomReportOptions cro = null;
						if (_Configuration.CustomReportXMLOptions != null && _Configuration.CustomReportXMLOptions != "") {
							cro = SerializableXml<CustomReportOptions>.LoadFromXML(_Configuration.CustomReportXMLOptions);
						}
						CustomReport cr = new CustomReport(ctx, _Configuration.NoEdition);
						// The custom report is built from the same definition number, with options
						// read from the configured XML when it is present.
						var nf = cr.BuildAndRender(ctx, null, cro, cinfo, false, "BROUILLON", "0");
						if (_Configuration.DrawOptionFax) {
							nf.SetReportOption("fax", 1);
						}
						// GetTempFileName creates the file. It is listed in attachments before
						// rendering, so the finally block deletes it even if rendering fails.
						var outfile2 = Path.GetTempFileName();
						attachments.Add(outfile2);
						askedAttachments.Add(baseNameForOutFile);
						new VReport.Renderer.PDF(nf).Render(ctx.ProgressTraitment, ctx.UserParams, outfile2, "");
						break;
				}

				// The configured message is sanitized before the mail is built, and attachments
				// are added in list order with their display names.
				norroZo.IMail.UMessage rm = new norroZo.IMail.UMessage(_Configuration.MsgSanitizer.Sanitize(_Configuration.MsgOut));
				for (int i = 0; i < attachments.Count; i++)
				{
					rm.AddAttachment(RepGestionBase.Utilitaire.IMessage.UMessageAttachment.CreateFromFile(attachments[i], askedAttachments[i]));
				}
				rm.Send(ctx);
			}
			finally
			{
				// Suppression des fichiers temporaires...
				foreach (var item in attachments)
				{
					File.Delete(item);
				}
			}

			outArgs.Message = "";
		}
	}
}
