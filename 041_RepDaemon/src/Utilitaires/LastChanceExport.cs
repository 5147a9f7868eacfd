/*
 * Saves the operations and sales a station has not sent yet, before its database is discarded, and
 * replays them once a fresh database is in place. Export writes one timestamped on-error- folder
 * under the recoveries folder. That folder holds a gzip text dump of the station's operations and
 * a sales export produced by the cron export task; both keep only rows whose id, masked with
 * _UserBitMask, equals the station NUR. Two empty marker files, skip and skipop, switch these
 * exports off until RestoreDone deletes them. ExecutePendingImports later scans those folders,
 * replays operations first and then sales, and renames each handled file with a done- prefix.
 */
namespace RepDaemon.Utilitaires
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Collections.Generic;
    using System.Text;

    using EditionsSpec.Cron;
    using IO = System.IO;
    using logger;
    using RepGestionBase;
    using RepGestionBase.Replication;
    using RepGestionBase.Replication.Utilities;
    using RepGestionSQL;
    using TemplateObjet;
    using IOLicence.Distribution;
    using CronTabOptions = norroZo.Utilitaire.CronTabOptions;
    using IMail = norroZo.IMail;
    using ExportCronArgs = EditionsSpec.Cron.ExportCronArgs;
    using VNWURL = NetworkLayer.Utilitaires.VNWURL;
    using LoadResources;
    using System.Data.Common;

    using ICSharpCode.SharpZipLib.GZip;

    public class LastChanceExport
    {
        /// <summary>
        /// Appended straight onto Config.ZonePath with no separator added, so ZonePath must already
        /// end with one for the folder to sit inside it.
        /// </summary>
        private const string _Directory = @"recoveries";
        private const string _SKIP_Filename = "skip";
        private const string _SKIPOP_Filename = "skipop";
        /// <summary>
        /// Prefix of every export folder; ExecutePendingImports only scans subfolders whose name
        /// starts with it.
        /// </summary>
        private const string _Tag = "on-error-";
        /// <summary>
        /// Mask applied both to op_id in the operations query and to ligvte.no_ligvte in the sales
        /// filter; a row belongs to this station when the masked value equals Environment.NUR. For
        /// example, with NUR 6, op_id 16390 gives 16390 &amp; 16383 = 6 and is kept.
        /// </summary>
        private const int _UserBitMask = 16383;

        private readonly RepDaemon _RepParent;
        /// <summary>
        /// Full paths of the two marker files, built once with exactly one separator between the
        /// recoveries folder and the file name.
        /// </summary>
        private readonly string _Path, _FileSKIP, _FileSKIPOP;

        public LastChanceExport(RepDaemon ParentDaemon)
        {
            this._RepParent = ParentDaemon;
            this._Path = _RepParent.Config.ZonePath + _Directory;
            this._FileSKIP = this._Path.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar + LastChanceExport._SKIP_Filename;
            this._FileSKIPOP = this._Path.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar + LastChanceExport._SKIPOP_Filename;
        }

        /// <summary>
        /// Sales export is wanted only on a non-master station whose skip marker file is absent.
        /// </summary>
        public bool NeedExport()
        {
            return !this._RepParent.Config.IsMasterRep && !IO.File.Exists(_FileSKIP);
        }
        /// <summary>
        /// Same rule for the operations dump, driven by the separate skipop marker, so operations
        /// can be switched off while sales stay on.
        /// </summary>
        public bool NeedExportOperations()
        {
            return !this._RepParent.Config.IsMasterRep && !IO.File.Exists(_FileSKIPOP);
        }
        /// <summary>
        /// Creates the recoveries folder if needed and the empty skip marker, then also sets the
        /// skipop marker; an I/O failure on the first marker is rethrown wrapped in a translated
        /// message.
        /// </summary>
        public void DontDoExportNextTime()
        {
            try
            {
                if (!IO.Directory.Exists(this._Path)) IO.Directory.CreateDirectory(this._Path);
                IO.File.Create(this._FileSKIP).Close();
            }
            catch (Exception exception)
            {
                throw new Exception(LoadPack.Translate("Marquage de la base pour abandon d'export de la dernière chance râté!"), exception);
            }

            this.DontDoExportOperations();
        }
        /// <summary>
        /// Creates only the skipop marker and never the folder, so on its own it needs the
        /// recoveries folder to exist already; otherwise File.Create fails and the wrapped
        /// exception is thrown.
        /// </summary>
        public void DontDoExportOperations()
        {
            try
            {
                IO.File.Create(this._FileSKIPOP).Close();
            }
            catch (Exception exception)
            {
                throw new Exception(LoadPack.Translate("Marquage de la base pour abandon des opérations lors de la dernière chance râté!"), exception);
            }
        }
        /// <summary>
        /// Deletes both markers so NeedExport and NeedExportOperations return true again on a
        /// non-master station; nothing happens if the folder is missing.
        /// </summary>
        public void RestoreDone()
        {
            try
            {
                if (IO.Directory.Exists(this._Path))
                {
                    if (IO.File.Exists(this._FileSKIP)) IO.File.Delete(this._FileSKIP);
                    if (IO.File.Exists(this._FileSKIPOP)) IO.File.Delete(this._FileSKIPOP);
                }
            }
            catch (Exception exception)
            {
                throw new Exception(LoadPack.Translate("Marquage de la base pour export de la dernière chance râté!"), exception);
            }
        }

        /// <summary>
        /// Turns a row's values into a comma-separated SQL literal list. Null and DBNull become the
        /// bare word null; anything else goes through Convert.ToString, has its single quotes
        /// doubled and is wrapped in quotes. For example, { 5, DBNull.Value, "O'Neil" } gives '5',
        /// null, 'O''Neil'.
        /// </summary>
        private string LLSafeGetFieldValues(object[] values)
        {
            StringBuilder sb_cs = new StringBuilder();

            foreach (object value in values)
            {
                if (sb_cs.Length > 0) sb_cs.Append(", ");

                if ((value == null) || (value is System.DBNull))
                {
                    sb_cs.Append("null");
                }
                else
                {
                    sb_cs.Append("'");
                    sb_cs.Append(Convert.ToString(value).Replace("'", "''"));
                    sb_cs.Append("'");
                }
            }

            return sb_cs.ToString();
        }

        /// <summary>
        /// Never rethrows from its body: the operations dump, the sales export and the whole run
        /// each catch their own failure and log it as a warning, so a failed operations dump still
        /// lets sales be attempted.
        /// </summary>
        public void Export(TemplateObjet.ProgressTraitment Traitment)
        {
            logger.ULog logs = Traitment.Logs;

            try
            {
                using (var logToken = Traitment.LogDoing("Sauvegarde locale des dernières ventes et op."))
                {
                    // The emergency connection is handed back through SqlPool.Delock in the
                    // finally below, whatever happens during the export.
                    DbConnection cn = this._RepParent.SqlPool.GetEmergencyConnection(Traitment);

                    try
                    {
                        DateTime dte = DateTime.Now;
                        // Four-digit year, month and day, then hours (0 to 23), minutes and
                        // seconds with no separators, all zero-padded so folder names sort by
                        // time. The tag names both the folder and the operations file, so two
                        // exports in the same second share one folder.
                        string Tag = string.Format("{0:D4}-{1:D2}-{2:D2}-{3:D2}{4:D2}{5:D2}", dte.Year, dte.Month, dte.Day, dte.Hour, dte.Minute, dte.Second);

                        logToken.SetProgress("Création répertoire local");
                        if (!IO.Directory.Exists(this._Path)) IO.Directory.CreateDirectory(this._Path);

                        string Repertoire = this._Path.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar + _Tag + Tag;
                        if (!IO.Directory.Exists(Repertoire)) IO.Directory.CreateDirectory(Repertoire);
                        // Trailing separator added so file names can be appended directly below.
                        Repertoire += Path.DirectorySeparatorChar;

                        #region Export des operations
                        logToken.SetProgress("");
                        Stream opsFile = null;

                        if (this.NeedExportOperations())
                        {
                            using (var opToken = Traitment.Doing("Sauvegarde des opérations"))
                            {
                                try
                                {
                                    // Name starts with operations and ends with .txt.gz, which is
                                    // the pattern ExecutePendingImports looks for.
                                    opsFile = IO.File.Create(Repertoire + "operations-" + Tag + ".txt.gz");
                                    // Disposing the writer at the end of the using closes the gzip
                                    // stream and the file beneath it, writing out the gzip ending.
                                    using (IO.StreamWriter wr = new IO.StreamWriter(new GZipOutputStream(opsFile), Encoding.UTF8))
                                    {
                                        opToken.SetProgress("Détermination nombre d'opérations à sauver");
                                        // All matching ids are read into this list, in ascending
                                        // order, before any job is loaded, so the id reader has
                                        // finished before RepJob.LoadFromBase uses the same
                                        // connection for each job.
                                        List<ulong> op_ids = new List<ulong>();
                                        {
                                            var @out = new SQLDirectReader(cn, String.Format("SELECT op_id FROM operations WHERE (op_id & {0}) = {1} ORDER BY op_id ASC", _UserBitMask, this._RepParent.Environment.NUR));
                                            @out.DatasTraitment += (Reader, SqlDataResult) =>
                                            {
                                                while (SqlDataResult.DataReader.Read())
                                                    op_ids.Add(Convert.ToUInt64(SqlDataResult.DataReader.GetValue(0)));
                                            };

                                            @out.Execute(Traitment);
                                        }

                                        int pr = 1;
                                        foreach (ulong op_id in op_ids)
                                        {
                                            opToken.SetProgress("Sauvegarde opération #{0}/{1}", pr++, op_ids.Count);
                                            RepJob job = RepJob.LoadFromBase(Traitment, cn, op_id);
                                            // Jobs that cannot be loaded or carry no replication
                                            // instructions are left out of the dump.
                                            if ((job != null) && (job.RInsts != null) && (job.RInsts != ""))
                                            {
                                                // These marker lines are matched with StartsWith by
                                                // ImportOPS and must stay identical there. Only the
                                                // XML between the BEGINNING and END markers is read
                                                // back; the commented instruction details after END
                                                // are for human reading only.
                                                wr.WriteLine("// --------------------- BEGINNING OF A NEW REP JOB ---------------------");
                                                job.SaveToHumanXmlStream(wr);
                                                wr.WriteLine();
                                                wr.WriteLine("// --------------------------- END OF REP JOB ---------------------------");
                                                wr.WriteLine("/* Instructions details :");
                                                job.Instructions.SaveToHumanXmlStream(wr);
                                                wr.WriteLine();
                                                wr.WriteLine("*/");
                                                wr.WriteLine("// ----------------------------------------------------------------------");
                                                wr.WriteLine();
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    logs.Warning(ex);
                                }
                                finally
                                {
                                    // Closes the file even when the gzip stream or writer
                                    // constructor failed before the using took it over.
                                    if (opsFile != null)
                                    {
                                        opsFile.Close();
                                        opsFile = null;
                                    }
                                }
                            }
                        }

                        #endregion

                        try
                        {
                            using (Traitment.Doing("Sauvegarde dernières ventes"))
                            {
                                DistributionFile<ExportCronArgs> dFile = null;

                                // The sales export definition comes from an embedded resource;
                                // ExecutePendingImports later picks up the files in the folder
                                // whose names start with vte and end with .csv.
                                using (Stream InStr = Assembly.GetExecutingAssembly().GetManifestResourceStream("RepDaemon.Utilitaires.Exports.VTE.export.xml"))
                                { dFile = DistributionFile<ExportCronArgs>.ImportFromStdAuthArchiveXml(InStr); }

                                if ((dFile == null) || (dFile.Data == null))
                                    throw new Exception(LoadPack.Translate("Export des ventes introuvable ?!"));

                                // Output goes to the timestamped folder through a file URL and is
                                // left uncompressed, matching the plain .csv files ImportVTE
                                // reads.
                                dFile.Data.FTP_URL = VNWURL.FromString("file://" + Repertoire);
                                dFile.Data.Compression = false;

                                var cronExport = (EditionsSpec.Cron.Export)norroZo.Utilitaire.CronTache.CreateFromOperation("DataExport|EditionsSpec.Cron.Export");
                                cronExport.Config = dFile.Data.ToXml();
                                cronExport.Flags = CronTabOptions.Seek;
                                // The handler adds the NUR filter once the export has built its
                                // filter, so only this station's sales are written.
                                cronExport.AfterFilterCreated += new EditionsSpec.Cron.Export.FilterEventHandler(cronExport_AfterFilterCreated);
                                var Rapport = cronExport.Run(new ContexteReplicateur(Traitment, this._RepParent.CreateEnvironment(), cn), "system");

                                // Only a non-empty report is logged.
                                if (Rapport != "")
                                    logs.Info("{0}", Rapport);
                            }
                        }
                        catch (Exception ex)
                        {
                            logs.Warning(ex);
                        }
                    }
                    finally
                    {
                        this._RepParent.SqlPool.Delock(cn);
                    }
                }
            }
            catch (Exception ex)
            {
                logs.Warning(ex);
            }
        }

        /// <summary>
        /// Adds a computed extraction NUR_LIGVTE equal to ligvte.no_ligvte masked with
        /// _UserBitMask. It then excludes every value and includes back only the current NUR. The
        /// sales export thus keeps exactly the lines numbered by this station, by the same rule as
        /// the operations query.
        /// </summary>
        private void cronExport_AfterFilterCreated(EditionsSpec.Cron.Export Source, Filters.FilterComponent GeneratedFilter)
        {
            var extractor = new Filters.Extractor.ExtractFieldInfos("ligvte", "no_ligvte");
            extractor.ExField = "ligvte.no_ligvte & " + Convert.ToInt32(_UserBitMask);

            var category = new Filters.Extractor.ExtractCategory(new Filters.Extractor.ExtractCategoryInfos()
            {
                bNeedCache = false,
                Coalesce = false,
                ConcernedFields = new[] { extractor },
                Id = "NUR_LIGVTE",
            });

            GeneratedFilter.AddPossibleExtraction(new[] { category });
            GeneratedFilter.ExcludeAll("NUR_LIGVTE");
            GeneratedFilter.Include("NUR_LIGVTE", this._RepParent.Environment.NUR.ToString());
        }

        /// <summary>
        /// Collects files from every on-error- subfolder, matching names case-insensitively:
        /// vte*.csv as sales and operations*.txt.gz as operations. Files renamed with the done-
        /// prefix no longer match, so they are not replayed twice. Operations are imported before
        /// sales.
        /// </summary>
        public void ExecutePendingImports(TemplateObjet.ProgressTraitment ImportTraitment, System.Data.Common.DbConnection SqlConnection, bool CleanImport = true)
        {
            List<string> l_vtes = new List<string>();
            List<string> l_ops = new List<string>();
            using (ImportTraitment.Doing("Scan des récupérations sur erreur"))
            {
                if (IO.Directory.Exists(this._Path))
                {
                    foreach (string path in IO.Directory.GetDirectories(this._Path))
                    {
                        if (IO.Path.GetFileName(path).StartsWith(_Tag))
                        {
                            foreach (string item in IO.Directory.GetFiles(path))
                            {
                                string LCaseFileName = IO.Path.GetFileName(item).ToLower();
                                if (LCaseFileName.StartsWith("vte") && LCaseFileName.EndsWith(".csv"))
                                {
                                    l_vtes.Add(item);
                                }
                                else if (LCaseFileName.StartsWith("operations") && LCaseFileName.EndsWith(".txt.gz"))
                                {
                                    l_ops.Add(item);
                                }
                            }
                        }
                    }
                }
            }

            this.ImportOPS(ImportTraitment, SqlConnection, CleanImport, l_ops.ToArray());
            this.ImportVTE(ImportTraitment, SqlConnection, CleanImport, l_vtes.ToArray());
        }

        /// <summary>
        /// Replays each operations dump in turn. A failure of one job is logged as a warning and
        /// parsing goes on; a failure reading the file is logged as an error, and the file keeps
        /// its name.
        /// </summary>
        public void ImportOPS(TemplateObjet.ProgressTraitment ImportTraitment, System.Data.Common.DbConnection SqlConnection, bool CleanImport, params string[] ImportsFilename)
        {
            RepEnvironment environment = this._RepParent.CreateEnvironment();
            foreach (string item in ImportsFilename)
            {
                string fname = IO.Path.GetFileName(item);
                using (ImportTraitment.LogDoing("Importation des opérations «{0}» (système de réparation automatique)", fname))
                {
                    try
                    {
                        #region Lit les opérations depuis le fichier of gzip format
                        using (IO.StreamReader srFile = new IO.StreamReader(new GZipInputStream(IO.File.OpenRead(item)), Encoding.UTF8))
                        {
                            StringBuilder jobXml = null;
                            while (!srFile.EndOfStream)
                            {
                                string line = srFile.ReadLine();
                                // A BEGINNING marker starts a fresh buffer, dropping any job whose
                                // END never came. Lines outside a BEGINNING/END pair, such as the
                                // instruction details, are ignored. An END with no buffer does
                                // nothing.
                                if (line.StartsWith("// --------------------- BEGINNING OF A NEW REP JOB ---------------------"))
                                {
                                    jobXml = new StringBuilder();
                                }
                                else if (line.StartsWith("// --------------------------- END OF REP JOB ---------------------------"))
                                {
                                    if (jobXml != null)
                                    {
                                        try
                                        {
                                            RepJob job = RepJob.LoadFromXMLWithError(jobXml.ToString());
                                            using (ImportTraitment.LogDoing("Ré-importation auto. de l'opération {0}", job.Id.Format()))
                                            {
                                                Operation op = new Operation(job);
                                                // Each parsed job is run inward, as an incoming
                                                // operation, against the current environment and
                                                // connection.
                                                op.TraitementOperation(ImportTraitment, environment, SqlConnection, RepGestionBase.Replication.RepJob.OperationWay.In);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            ImportTraitment.Logs.Warning(ex);
                                        }
                                        jobXml = null;
                                    }
                                }
                                else if (jobXml != null)
                                {
                                    jobXml.AppendLine(line);
                                }
                            }
                        }
                        #endregion

                        if (CleanImport)
                        {
                            // Renames in place by swapping the file name for done- plus the name,
                            // e.g. .../operations-T.txt.gz becomes .../done-operations-T.txt.gz.
                            // It runs only when the whole file was read without a file-level
                            // exception.
                            IO.File.Move(item, item.Substring(0, item.Length - fname.Length) + "done-" + fname);
                        }
                    }
                    catch (Exception ex)
                    {
                        ImportTraitment.Logs.Error(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Imports each sales file and mails a report either way: on success the body carries the
        /// import log link, on failure the error and a request for manual import. The import
        /// failure is caught here, so the file is still renamed to done- when CleanImport is set.
        /// </summary>
        public void ImportVTE(TemplateObjet.ProgressTraitment ImportTraitment, System.Data.Common.DbConnection SqlConnection, bool CleanImport, params string[] ImportsFilename)
        {
            RepEnvironment environment = this._RepParent.CreateEnvironment();
            foreach (string item in ImportsFilename)
            {
                string fname = IO.Path.GetFileName(item);
                using (ImportTraitment.LogDoing("Importation des ventes «{0}» (système de réparation automatique)", fname))
                {
                    try
                    {
                        #region Envoi le mail de report
                        IMail.MetierMsg mail = new IMail.MetierMsg("Polaris", LoadPack.StringFormat("Importation automatique des ventes sur {0}", this._RepParent.Config.Name()));
                        mail.TargetDirectory = LoadPack.Translate("Rapports de désastres");
                        StringBuilder msg = new StringBuilder();

                        msg.AppendLine(LoadPack.Translate("Bonjour,"));
                        msg.AppendLine();
                        msg.AppendLine(LoadPack.StringFormat("Un fichier («{0}») contenant des ventes à importer à été trouvé dans l'arborescence du système; ce dernier a tenté de l'importer.", fname));
                        msg.AppendLine();
                        msg.AppendLine(LoadPack.StringFormat("Ce type de fichier peut signifier qu'un désastre a eu lieu sur la base de données du poste «{0}» et que le système a du invalider la base du poste en question pour retélécharger celle du parent tout en sauvant les ventes saisies mais non envoyées.", this._RepParent.Config.Name()));
                        msg.AppendLine(LoadPack.StringFormat("Dans ce cas précis, le fichier contient donc toutes ces ventes et vous ne perdrez aucune donnée."));
                        msg.AppendLine();

                        try
                        {
                            var reporter = new piu_Referencier.Utilitaire.IEReplicateur(ImportTraitment, SqlConnection, environment, "res://RepDaemon.Utilitaires.Exports.VTE.import.xml");
                            var Importer = new piu_Referencier.Importateur.IVente(reporter, environment.UserParams, reporter.OptionImp, "", "0", "0", false, "0", false);
                            Importer.Importer(item, ImportTraitment);
                            msg.AppendLine(reporter.GetULogInfo().GetLien());
                        }
                        catch (Exception ex)
                        {
                            msg.AppendLine(LoadPack.StringFormat("Hors, une erreur s'est produite lors de l'importation automatique du fichier de la dernière chance nommé «{0}».", fname));
                            msg.AppendLine(LoadPack.Translate("Vous devrez procéder à l'importation de ce fichier manuellement."));
                            msg.AppendLine();
                            msg.AppendLine(LoadPack.Translate("Détail de l'erreur:"));
                            msg.AppendLine(ex.Message);
                        }

                        // StringBuilder.Replace edits msg in place before ToString, turning each
                        // line feed into an HTML break for the mail body.
                        mail.MessageBody = msg.Replace("\n", "<br/>").ToString();

                        // A mail that cannot be sent is only logged as a warning and does not stop
                        // the rename below.
                        try { mail.SendToNoProfil(new ContexteReplicateur(ImportTraitment, environment, SqlConnection), "16384"); }
                        catch (Exception ex) { ImportTraitment.Logs.Warning(ex); }
                        #endregion

                        if (CleanImport)
                        {
                            IO.File.Move(item, item.Substring(0, item.Length - fname.Length) + "done-" + fname);
                        }
                    }
                    catch (Exception ex)
                    {
                        ImportTraitment.Logs.Error(ex);
                    }
                }
            }
        }

    }
}
