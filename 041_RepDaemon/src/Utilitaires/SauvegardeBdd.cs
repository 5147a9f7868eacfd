/*
 * Builds database backup archives for the replication daemon, one per call to CreerSauvegarde,
 * from an instance made by a static factory that fixes the dump reason and the content flags. Fast
 * isolation runs pg_dump in parallel directory format straight into a folder. Every other mode
 * builds a signed, optionally encrypted zip in a temporary file that replaces the destination only
 * when the archive is complete. In that zip the SQL part is either one plain pg_dump stream or a
 * sliced dump: SegPlan sorts tables into common, stock and customer sets, and DumpTable exports
 * each set with COPY, filtered by store group. Zone folders and an XML information entry follow,
 * and a counter on the daemon, guarded by a lock, tracks dumps in progress.
 */
using ICSharpCode.SharpZipLib.Tar;
using ICSharpCode.SharpZipLib.Zip;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using logger;
using logger.Chiffrement;
using TemplateObjet;
using System.Data;
using NetworkLayer.Utilitaires;
using RepClient;
using RepClient.Constantes;
using RepCommon;
using RepGestionBase;
using RepGestionSQL;
using RepMetier;
using LoadResources;

namespace RepDaemon.Utilitaires
{
    public class SauvegardeBdd
    {
        /// <summary>
        /// When true, a failed fast-isolation dump keeps its .temp folder instead of deleting it.
        /// </summary>
        const bool DEBUG = false;
        /// <summary>
        /// Optional transform. When set, CreerSauvegarde wraps the zip in a CryptoStream using it,
        /// so the whole archive file is encrypted. Only PourSauvegarde passes one.
        /// </summary>
        private ICryptoTransform  _BddSaveEncryptor;

        /// <summary>
        /// Why the dump is made. The Description texts appear in the progress title. The value also
        /// picks the file name prefix, the SQL strategy, whether zone files are added and which
        /// internal dates are recorded afterwards.
        /// </summary>
        public enum DumpDBReasons
        {
            [System.ComponentModel.Description("backup")]
            Backup = 0,
            [System.ComponentModel.Description("synchro.")]
            SyncChild = 1,
            [System.ComponentModel.Description("isolation")]
            Isolation = 2,
            [System.ComponentModel.Description("maintenance")]
            Maintenance = 3,
            [System.ComponentModel.Description("isolation Rapide")]
            IsolationRapide = 4

        };
        /// <summary>
        /// Set once by the constructor. It drives CreerSauvegarde, GetAutoName and the sliced dump,
        /// where Maintenance skips replicator filtering and anonymizes personal columns.
        /// </summary>
        private DumpDBReasons _Mode;
        /// <summary>
        /// Progress title, filled in by CreerSauvegarde from the mode description and the
        /// destination file name.
        /// </summary>
        private string _Title = "";

        /// <summary>
        /// Content flags: PostgreData selects the SQL, the other flags select zone sub-folders.
        /// GetAutoName and DecrireSauvegarde treat AllCold as the complete set.
        /// </summary>
        private SauvegardeConfig _Options = SauvegardeConfig.AllCold;

        /// <summary>
        /// Private, so each instance comes from a factory method that pairs a reason with its
        /// options.
        /// </summary>
        private SauvegardeBdd(DumpDBReasons mode, SauvegardeConfig options = SauvegardeConfig.AllCold, ICryptoTransform encryptor = null)
        {
            _Options = options;
            _Mode = mode;
            _BddSaveEncryptor = encryptor;
        }

        /// <summary>
        /// Builds the default file name: a mode prefix, the NUR and a UTC timestamp in sortable
        /// format, followed by the fixed extension. Isolation and synchronisation names start with
        /// a plain keyword; maintenance and backup names start with the licence id. Example: a full
        /// backup for NUR 3 gives "&lt;licence&gt; - Full - NUR 3 - &lt;timestamp&gt;".
        /// </summary>
        public string GetAutoName(ContexteReplicateur ctx)
        {
            // UTC, so names sort the same whatever the server time zone.
            var now = DateTime.UtcNow;
            var filename = new StringBuilder();

            switch (_Mode)
            {
                case DumpDBReasons.Isolation:
                    filename.Append("isolation-");
                    break;
                case DumpDBReasons.SyncChild:
                    filename.Append("sync-");
                    break;
                case DumpDBReasons.Maintenance:
                    {
                        filename.Append(ctx.Daemon.Licence.LicenceID);
                        filename.Append(" - ");
                        filename.Append("Maintenance - ");
                        break;
                    }
                // Backup and IsolationRapide end up here. An AllCold backup is labelled Full; any
                // other flag set is written with the enum's own text.
                default:
                    {
                        filename.Append(ctx.Daemon.Licence.LicenceID);
                        filename.Append(" - ");
                        if (_Options == SauvegardeConfig.AllCold)
                        {
                            filename.Append("Full - ");
                        }
                        else
                        {
                            filename.AppendFormat("{0} - ", _Options);
                        }
                        break;
                    }
            }
            filename.AppendFormat("NUR {0} - ", ctx.Daemon.Environment.NUR);
            // Colons in the timestamp become dashes, because Windows file names reject colons.
            filename.AppendFormat(now.ToString("s").Replace(":","-"));

            filename.Append(".polaris.sav");

            return filename.ToString();
        }

        /// <summary>
        /// Isolation archive: database plus photos and attachments. CreerSauvegarde skips zone
        /// files for Isolation, so only the full SQL is written even though the photo and
        /// attachment flags are set.
        /// </summary>
        public static SauvegardeBdd PourArchiveIsolation()
        {
            return new SauvegardeBdd(DumpDBReasons.Isolation, SauvegardeConfig.PostgreData | SauvegardeConfig.Photos | SauvegardeConfig.PJ);
        }

        /// <summary>
        /// Same flags, but CreerSauvegarde handles IsolationRapide separately: a parallel pg_dump
        /// into a folder. Here the flags only appear in the audit description.
        /// </summary>
        public static SauvegardeBdd PourArchiveIsolationRapide()
        {
            return new SauvegardeBdd(DumpDBReasons.IsolationRapide, SauvegardeConfig.PostgreData | SauvegardeConfig.Photos | SauvegardeConfig.PJ);
        }

        /// <summary>
        /// Regular backup, and the only factory that takes an encryptor. After success,
        /// CreerSauvegarde records BACKUP_DATE.
        /// </summary>
        public static SauvegardeBdd PourSauvegarde(SauvegardeConfig options = SauvegardeConfig.AllCold, ICryptoTransform encryptor = null)
        {
            return new SauvegardeBdd(DumpDBReasons.Backup, options, encryptor);
        }
        /// <summary>
        /// Maintenance copy: sliced SQL with personal columns anonymized, plus the zone folders
        /// selected by the options.
        /// </summary>
        public static SauvegardeBdd PourMaintenance(SauvegardeConfig options = SauvegardeConfig.PostgreData)
        {
            return new SauvegardeBdd(DumpDBReasons.Maintenance, options);
        }

        /// <summary>
        /// Database-only sliced dump for a child replicator. Once the file is in place, the
        /// replication map is stored under SYNC_NUR_MAP.
        /// </summary>
        public static SauvegardeBdd PourSynchroServiceReplication()
        {
            return new SauvegardeBdd(DumpDBReasons.SyncChild, SauvegardeConfig.PostgreData);
        }


        /// <summary>
        /// Per-run state passed to ProcessCaller as ContextData. cpt counts stderr lines, TagTable
        /// is the per-table marker chosen from the first line, and LastSay keeps the latest line
        /// for the failure message.
        /// </summary>
        private class BackupProgArgs
        {
            public int cpt = 0;
            public string TagTable = "";
            public string LastSay = "";
        }
        /// <summary>
        /// Adds a folder tree to the zip, sub-folders first and then files, each in name order.
        /// Returns the number of files plus one per folder visited. In real mode it raises
        /// CurrentNbMade by the same amounts, so a counting pass with simulation true gives the
        /// exact total. Example: a folder with two files and one empty sub-folder returns 1 + 2 + 1
        /// = 4.
        /// </summary>
        private int SauvegardeFichier(ProgressTraitment dumpTraitment, SignedZipOutputStream output, string o_path, string path, bool simulation)
        {
            int counter = 0;
            foreach (var folder in Directory.EnumerateDirectories(path).OrderBy(k => k))
            {
                counter += SauvegardeFichier(dumpTraitment, output, o_path, folder, simulation);
            }
            foreach (var file in Directory.EnumerateFiles(path).OrderBy(k => k))
            {
                // Any file whose name contains "security" is left out of both the count and the
                // archive.
                if (Path.GetFileName(file).Contains("security"))
                    continue;
                counter++;
                if (!simulation)
                {
                    // The entry name is the path minus the zone root prefix, so the archive holds
                    // paths relative to the zone.
                    output.PutNextEntry(new ZipEntry(file.Substring(o_path.Length)));
                    {
                        // FileShare.ReadWrite lets the copy open files that other processes still
                        // hold open for writing.
                        using (var stream = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            dumpTraitment.Copy(stream, output);
                        }
                    }

                    dumpTraitment.Stats.CurrentNbMade++;
                }
            }
            // Counts the folder itself, matching the +1 returned below.
            if (!simulation)
            {
                dumpTraitment.Stats.CurrentNbMade++;
            }
            return counter + 1;
        }

        /// <summary>
        /// Maps each selected option flag to its folder under the zone path, then walks the folders
        /// twice: a simulation pass to set CurrentNbToDo, then the real copy. Missing folders are
        /// skipped in both passes.
        /// </summary>
        private void SauvegardeFichiers(ContexteReplicateur ctx, SignedZipOutputStream output)
        {
            var folders = new List<string>();
            if (((int)this._Options & (int)SauvegardeConfig.Audit) > 0)
            {
                folders.Add("audit-nf525");
            }
            if (((int)this._Options & (int)SauvegardeConfig.CloudArchive) > 0)
            {
                folders.Add("archives");
            }
            if (((int)this._Options & (int)SauvegardeConfig.Logs) > 0)
            {
                folders.Add("logs");
            }
            if (((int)this._Options & (int)SauvegardeConfig.Photos) > 0)
            {
                folders.Add(Path.Combine("medias", "photos"));
            }
            if (((int)this._Options & (int)SauvegardeConfig.PJ) > 0)
            {
                folders.Add(Path.Combine("medias", "attachments"));
            }

            // calcul du nombre de fichiers (pour progression)
            using (ctx.Doing("initialisation dump fichiers"))
            {
                var cpt = 0;
                foreach (var folder in folders)
                {
                    var full = Path.Combine(ctx.Daemon.Config.ZonePath, folder);
                    if (Directory.Exists(full))
                    {
                        // Simulation pass: nothing is written to output, only the count is kept.
                        cpt += this.SauvegardeFichier(ctx.ProgressTraitment, output, ctx.Daemon.Config.ZonePath, full, true);
                    }
                }
                ctx.ProgressTraitment.Stats.CurrentNbToDo = cpt;
            }

            foreach (var folder in folders)
            {
                using (ctx.Doing("sauvegarde de {0}", folder))
                {
                    var full = Path.Combine(ctx.Daemon.Config.ZonePath, folder);
                    if (Directory.Exists(full))
                    {
                        this.SauvegardeFichier(ctx.ProgressTraitment, output, ctx.Daemon.Config.ZonePath, full, false);

                    }
                }
            }
            return;
        }

        /// <summary>
        /// Plain-format pg_dump of the whole database, streamed into the zip entry 0-full.sql.
        /// Standard output carries raw SQL bytes from the caller's binary buffer. Standard error
        /// carries pg_dump's verbose messages, used for progress and for the failure text.
        /// </summary>
        private void SauvegardeFullSQL(ContexteReplicateur ctx, SignedZipOutputStream output)
        {
            var url = ctx.Daemon.Config.SQLServerURL;
            string SaveArgs = "";
            string SaveTool = "pg_dump";
            string Port = "";
            // A port of 0 or less leaves the option out, so pg_dump uses its default.
            if (url.Port > 0)
            {
                Port = " --port=" + url.Port;
            }

            // The progress total is one per schema table, since pg_dump prints one per-table
            // stderr line, counted below.
            ctx.ProgressTraitment.Stats.CurrentNbToDo = ctx.Pool.BaseSchema.Count;

            // compter le nombre de table et le mettre dans CurrentNbToDo
            output.PutNextEntry(new ZipEntry("0-full.sql"));
            using (var lp = ctx.Doing("Execution utilitaire de sauvegarde {0}", ctx.Daemon.Config.BddSaveUtilities + SaveTool + " " + SaveArgs))
            {
                // --clean emits DROP statements ahead of creation so a restore replaces existing
                // objects. --blobs includes large objects. --no-owner and --no-privileges leave
                // role names out of the dump.
                SaveArgs = $" --clean --verbose --host={url.Host}{Port} --blobs --no-owner --no-privileges " +
                    $" --encoding=utf8 --disable-dollar-quoting --disable-triggers " + url.Path;
                var prog = new BackupProgArgs();
                int lastDone = -1;
                var caller = new ProcessCaller(ctx.Daemon.Config.BddSaveUtilities + SaveTool, SaveArgs, ".");
                // Each StdOutReceived call writes BinaryReadBufferLen bytes from this 65535-byte
                // buffer, so the SQL reaches the zip byte for byte with no text decoding.
                caller.BinaryReadBuffer = new byte[65535];
                caller.OutputErrorEncoding = Encoding.Default;
                // An exception in a handler is logged and the pg_dump run is cancelled.
                caller.ExceptionOnReceived += (Caller, ex) =>
                {
                    ctx.Logs.Error(ex);
                    caller.SystemCancel();
                };
                caller.StdOutReceived += (Caller, Text) =>
                {
                    output.Write(caller.BinaryReadBuffer, 0, caller.BinaryReadBufferLen);
                };

                caller.StdErrReceived += (Caller, Text) =>
                {
                    // The first stderr line shows pg_dump's language: a French phrase selects the
                    // French per-table marker, anything else the English one. Lines containing the
                    // marker count one table done; other lines are debug-logged.
                    var inCtx = (BackupProgArgs)Caller.ContextData;
                    if (Text != null)
                    {
                        inCtx.LastSay = Text;
                        if (inCtx.cpt == 0)
                        {
                            if (Text.ToLower().Contains("lecture des sc"))
                            {
                                inCtx.TagTable = "sauvegarde du contenu de la table";
                            }
                            else
                            {
                                inCtx.TagTable = "dumping contents of table";
                            }
                        }
                        if (inCtx.TagTable.Length > 0 && (Text.Length > 0) && (Text.ToLower().IndexOf(inCtx.TagTable) >= 0))
                        {
                            ctx.ProgressTraitment.Stats.CurrentNbMade++;
                            // The percentage uses long arithmetic so the product cannot overflow.
                            // Example: 37 of 150 tables gives 3700 / 150 = 24%.
                            var done = (int)(ctx.ProgressTraitment.Stats.CurrentNbMade * 100L / ctx.ProgressTraitment.Stats.CurrentNbToDo);
                            if (done != lastDone)
                            {
                                lp.SetProgress("{0}% - {1}", done, Text);
                            }
                        }
                        else
                            ctx.Logs.Debug("{0}", Text);
                        inCtx.cpt++;
                    }
                };

                // pg_dump reads credentials from these process-wide variables, which keeps the
                // password off the command line.
                Environment.SetEnvironmentVariable("PGUSER", url.User);
                Environment.SetEnvironmentVariable("PGPASSWORD", url.Password);

                caller.ContextData = prog;
                caller.Execute(ctx.ProgressTraitment);
                // A non-zero exit is reported with pg_dump's last stderr line.
                if (caller.ExitCode != 0)
                {
                    throw new Exception(LoadPack.StringFormat("Le processus de sauvegarde a échoué ({0})!", prog.LastSay));
                }
            }
        }

        /// <summary>
        /// Header stored as informations.txt in each zip, serialized as XML by
        /// SaveToHumanXmlStream.
        /// </summary>
        public class SauvegardeInfo : TemplateObjet.SerializableXml<SauvegardeInfo>
        {
            public String LicenceID;
            public String LicenceName;
            public Int32 NUR;
            public DumpDBReasons Kind;
            public DateTime Date;
            public String VersionPolaris;
            public SauvegardeConfig Configuration;
            public Int32 SaveDuration;
        }

        /// <summary>
        /// Written last in the zip, so SaveDuration covers all earlier steps. A Backup made while
        /// BACKUP_REASON holds a value is labelled Maintenance in the header.
        /// </summary>
        private void SauvegardeInfos(ContexteReplicateur ctx, SignedZipOutputStream zip, DateTime dateStart)
        {

            var Infos = new SauvegardeInfo();
            Infos.Date = dateStart;
            Infos.Kind = _Mode;
            if (Infos.Kind == DumpDBReasons.Backup && ctx.Daemon.GetInternalValue(InternalDataTypes.BACKUP_REASON) != "")
                Infos.Kind = DumpDBReasons.Maintenance;
            Infos.LicenceID = ctx.Daemon.Environment.LicenceID;
            Infos.LicenceName = ctx.Daemon.Licence.Name;
            Infos.NUR = ctx.Daemon.Environment.NUR;
            Infos.VersionPolaris = LoadPack.ProductVersion.ToString();
            Infos.Configuration = _Options;
            // Whole seconds since dateStart, taken when CreerSauvegarde began.
            Infos.SaveDuration = Convert.ToInt32((DateTime.UtcNow - dateStart).TotalSeconds);
            zip.PutNextEntry(new ZipEntry("informations.txt"));
            Infos.SaveToHumanXmlStream(zip);
        }

        /// <summary>
        /// Short French text of what the options include, used in the audit line. Example:
        /// PostgreData | Photos gives "base, photos". AllCold gives "complet" without checking
        /// single flags.
        /// </summary>
        private string DecrireSauvegarde()
        {
            var t = new List<string>();

            if (_Options == SauvegardeConfig.AllCold)
                t.Add("complet");
            else
            {
                if ((_Options & SauvegardeConfig.PostgreData) > 0)
                    t.Add("base");
                if ((_Options & SauvegardeConfig.Audit) > 0)
                    t.Add("audits");
                if ((_Options & SauvegardeConfig.CloudArchive) > 0)
                    t.Add("archives");
                if ((_Options & SauvegardeConfig.Logs) > 0)
                    t.Add("journaux");
                if ((_Options & SauvegardeConfig.Photos) > 0)
                    t.Add("photos");
                if ((_Options & SauvegardeConfig.PJ) > 0)
                    t.Add("pjs");
            }
            return String.Join(", ", t);
        }

        /// <summary>
        /// Runs one dump and returns the destination path. With no destinationFilename, the file
        /// goes to the backups folder under the zone path with a GetAutoName name. The daemon's
        /// dump counter is raised for the whole call and lowered in finally, whatever the outcome.
        /// Throws NotSupportedException when the connection is not an NpgsqlConnection.
        /// </summary>
        public string CreerSauvegarde(ContexteReplicateur ctx, string destinationFilename = null)
        { var logs = ctx.Logs;

            var daemon = ctx.Daemon as RepDaemon;
            // mutex pour savoir si une base est en cours de dump
            lock (daemon._NbDatabaseDumpInProgressMutex)
            {
                daemon._NbDatabaseDumpInProgress++;
            }
            try
            {
                var dateStart = DateTime.UtcNow;
                // Two progress steps, files and then database. The fast isolation path below
                // replaces them with a single step.
                ctx.ProgressTraitment.Stats.ClearSteps();
                ctx.ProgressTraitment.Stats.AddStep(new TemplateObjet.ProgressStep("Sauvegarde des fichiers"));
                ctx.ProgressTraitment.Stats.AddStep(new TemplateObjet.ProgressStep("Sauvegarde de la base de données"));
                if (destinationFilename == null)
                {
                    destinationFilename = Path.Combine(ctx.Daemon.Config.ZonePath, "backups", GetAutoName(ctx));
                    _Title = LoadPack.StringFormat("Sauvegarde de la base pour {0} ({1}) …", EnumDescription.ReturnDescription(_Mode), Path.GetFileName(destinationFilename));
                }
                else
                {
                    _Title = LoadPack.StringFormat("Sauvegarde de la base pour {0} ({1}) …", EnumDescription.ReturnDescription(_Mode), Path.GetFileName(destinationFilename));
                }

                // Fast isolation produces a folder, not a zip, so no encryption, zone files or
                // information header apply.
                if (_Mode == DumpDBReasons.IsolationRapide)
                {
                    logs.NF525.Audit230_Sauvegarde($"{_Mode} [{this.DecrireSauvegarde()}] dossier: {destinationFilename}");

                    // .temp tant que le BDD save n'est pas fini
                    var dest_temp = destinationFilename + ".temp";
                    // A leftover temp folder from an earlier run is removed, because pg_dump
                    // refuses to write a directory-format dump into an existing non-empty folder.
                    if (Directory.Exists(dest_temp))
                        Directory.Delete(dest_temp, true);

                    if (!(ctx.SqlConnection is NpgsqlConnection))
                        throw new NotSupportedException(LoadPack.Translate("L'utilitaire de sauvegarde ne supporte pas le type de bases de données utilisé !"));

                    daemon.SignalAndCleanMap(ctx);
                    int cpt = 0;
                    int lastDone = 0;
                    ctx.ProgressTraitment.Stats.ClearSteps();
                    ctx.ProgressTraitment.Stats.AddStep(new TemplateObjet.ProgressStep("Traitement"));
                    ctx.ProgressTraitment.Stats.ChangeToStep(0, 2200); // on met 2200 pour faire : correspondant sur 2% à 44 (pour arriver à 46), reste 55 à 100
                    using (var lp = ctx.LogDoing("Sauvegarde de la base vers {0}", destinationFilename))
                    {
                        lp.SetProgress("{0}%", 0);
                        // Relays the general progression to the log entry.
                        ctx.ProgressTraitment.Stats.ChangeGeneralProgression += (TemplateObjet.ProgressStats stats, int done) =>
                        {
                            lp.SetProgress("{0}", done);
                        };
                        daemon.AdministrativeKick(ctx.ProgressTraitment, RepBrokeReason.BddSave, RepCommon.Utilitaires.SessionType.Service);
                        try
                        {
                            var url = ctx.Daemon.Config.SQLServerURL;
                            string Port = "";
                            if (url.Port > 0)
                            {
                                Port = " --port=" + url.Port;
                            }

                            // Directory format (--format=d) is the only one pg_dump can run with
                            // several --jobs. Here it runs one job per processor core, writing
                            // into the temp folder.
                            var dumpArgs = $" --clean --verbose --host={url.Host}{Port} --blobs --no-owner --no-privileges --encoding=utf8 --disable-dollar-quoting --disable-triggers "
                                            + $"--jobs={Environment.ProcessorCount} --format=d --file=\"{dest_temp}\" " + url.Path;

                            using (Process process = new Process())
                            {
                                // Each non-empty stderr line is logged and counted as one unit of
                                // progress against CurrentNbToDo. The percentage uses long
                                // arithmetic as in the full dump.
                                process.ErrorDataReceived += (sender, e) =>
                                {
                                    if (!String.IsNullOrEmpty(e.Data))
                                    {
                                        logs.Info(e.Data);
                                        ctx.ProgressTraitment.Stats.CurrentNbMade++;
                                        cpt++;

                                        var done = (int)(ctx.ProgressTraitment.Stats.CurrentNbMade * 100L / ctx.ProgressTraitment.Stats.CurrentNbToDo);
                                        if (done != lastDone)
                                        {
                                            lp.SetProgress("{0}% - {1}", done, e.Data);
                                        }
                                    }
                                };

                                ProcessStartInfo startInfo = new ProcessStartInfo();
                                startInfo.FileName = Path.Combine(ctx.Daemon.Config.BddSaveUtilities, "pg_dump");
                                startInfo.UseShellExecute = false;
                                startInfo.Arguments = dumpArgs;
                                startInfo.StandardErrorEncoding = Encoding.UTF8;

                                startInfo.RedirectStandardError = true;
                                Environment.SetEnvironmentVariable("PGUSER", url.User);
                                Environment.SetEnvironmentVariable("PGPASSWORD", url.Password);
                                process.StartInfo = startInfo;
                                process.Start();
                                process.BeginErrorReadLine();

                                // Runs on the temp folder alongside pg_dump and is stopped once
                                // the process exits, before the exit code is checked.
                                ControleSavThread savCtrl = new ControleSavThread();
                                savCtrl.RunHash(dest_temp);

                                // A non-zero exit code fails the dump before it is moved into place.
                                process.WaitForExit();
                                savCtrl.StopHashWait();
                                if (process.ExitCode != 0)
                                {
                                    throw new Exception(LoadPack.StringFormat("Le processus de sauvegarde a échoué ({0})!", process.ExitCode));
                                }
                            }

                            // Directory.Move fails when the target exists, so an older dump with
                            // the same name is removed first.
                            if (Directory.Exists(destinationFilename))
                                Directory.Delete(destinationFilename, true);

                            Directory.Move(dest_temp, destinationFilename); // Dump dans sa destination finale
                        }
                        catch (Exception)// une erreur s'est produite : supprimmer le fichier en cours de dump
                        {
                            // The temp folder is kept only when DEBUG is true. A failure while
                            // deleting it is swallowed, so the original exception is the one
                            // rethrown.
                            if (destinationFilename != "" && DEBUG == false)
                            {
                                try
                                {
                                    Directory.Delete(dest_temp, true);
                                }
                                catch { }
                            }
                            throw;
                        }
                        logs.Info("Base sauvée en {0}s", lp.EllapsedTime().TotalSeconds);
                    }
                }
                else
                {
                    logs.NF525.Audit230_Sauvegarde($"{_Mode} [{this.DecrireSauvegarde()}] fichier: {destinationFilename}");

                    // The zip is built under a temporary daemon file name; the destination is
                    // touched only after the archive is closed.
                    var tempFile = daemon.GetNewTmpFilename();

                    if (!(ctx.SqlConnection is NpgsqlConnection))
                        throw new NotSupportedException(LoadPack.Translate("L'utilitaire de sauvegarde ne supporte pas le type de bases de données utilisé !"));

                    daemon.SignalAndCleanMap(ctx);
                    using (var lp = ctx.LogDoing("Sauvegarde de la base vers {0}", destinationFilename))
                    {
                        lp.SetProgress("{0}%", 0);
                        ctx.ProgressTraitment.Stats.ChangeGeneralProgression += (TemplateObjet.ProgressStats stats, int done) =>
                        {
                            lp.SetProgress("{0}%", done);
                        };
                        daemon.AdministrativeKick(ctx.ProgressTraitment, RepBrokeReason.BddSave, RepCommon.Utilitaires.SessionType.Service);
                        try
                        {
                            // map serialisée
                            var mapArch = daemon.LocalReplicationMap.SaveToString();

                            // archive BDD
                            try
                            {
                                // FileShare.None keeps other processes off the file while it is
                                // being written.
                                Stream st = File.Open(tempFile, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
                                if (_BddSaveEncryptor != null)
                                {
                                    // With an encryptor, the zip bytes pass through the
                                    // CryptoStream, so the encrypted form is what reaches disk.
                                    st = new CryptoStream(st, _BddSaveEncryptor, CryptoStreamMode.Write);
                                }
                                // Disposal runs inner first: the zip closes and writes its central
                                // directory through st, then st closes, which lets a CryptoStream
                                // flush its final block.
                                using (st)
                                using (var zip = new SignedZipOutputStream(st, true))
                                {
                                    // Zip64 lifts the size and entry-count limits of plain zip
                                    // archives.
                                    zip.UseZip64 = ICSharpCode.SharpZipLib.Zip.UseZip64.On;
                                    ctx.ProgressTraitment.Stats.ChangeToStep(0, 1);
                                    ctx.ProgressTraitment.Stats.ChangeToStep(1, 1);

                                    // SyncChild and Maintenance use the sliced SQL; Backup and
                                    // Isolation use the single full dump.
                                    if (((int)this._Options & (int)SauvegardeConfig.PostgreData) > 0)
                                    {
                                        if (_Mode == DumpDBReasons.SyncChild || _Mode == DumpDBReasons.Maintenance)
                                        {
                                            this.SauvegardeSlicedSQL(ctx, zip);
                                        }
                                        else
                                        {
                                            this.SauvegardeFullSQL(ctx, zip);
                                        }
                                    }

                                    // Zone folders are added for Backup and Maintenance only.
                                    if (_Mode != DumpDBReasons.SyncChild && _Mode != DumpDBReasons.Isolation)
                                        this.SauvegardeFichiers(ctx, zip);

                                    this.SauvegardeInfos(ctx, zip, dateStart);
                                }
                            }
                            catch
                            {
                                File.Delete(tempFile);
                                throw;
                            }
                            // File.Delete does nothing when the file is absent. File.Move would
                            // fail if the destination still existed.
                            File.Delete(destinationFilename);
                            File.Move(tempFile, destinationFilename);

                            // Internal dates are recorded only once the archive is in its final
                            // place, so a failed dump leaves them unchanged.
                            if (_Mode == DumpDBReasons.Backup)
                            {
                                lp.SetProgress("Gravure de la date de sauvegarde");
                                daemon.SetInternalValue(ctx, InternalDataTypes.BACKUP_DATE, StringSQL.FormatSQLDateTime(DateTime.UtcNow));
                            }
                            else if (_Mode == DumpDBReasons.SyncChild)
                            {
                                daemon.SetInternalValue(ctx, InternalDataTypes.SYNC_BASE_DATE, StringSQL.FormatSQLDateTime(DateTime.UtcNow));
                                // The map is serialized before the dump starts and stored together
                                // with the synchronisation date.
                                daemon.SetInternalValue(ctx, InternalDataTypes.SYNC_NUR_MAP, mapArch);
                            }
                        }
                        catch (Exception)
                        {
                            // Handles failures after the zip is closed, such as during the move or
                            // the SetInternalValue calls. File.Delete tolerates a file that is
                            // already gone.
                            if (tempFile != "")
                                File.Delete(tempFile);
                            throw;
                        }
                        logs.Info("Base sauvée en {0}s", lp.EllapsedTime().TotalSeconds);
                    }
                }
                return destinationFilename;
            }
            finally
            {
                // mutex pour savoir si une base est en cours de dump
                lock (daemon._NbDatabaseDumpInProgressMutex)
                {
                    daemon._NbDatabaseDumpInProgress--;
                }
            }
        }

        /// <summary>
        /// Receives each text line that pg_dump writes on standard output.
        /// </summary>
        private delegate void PgDumpReadingCallBack(string txt);

        /// <summary>
        /// Runs pg_dump with the common options plus pg_dump_args and passes each stdout line,
        /// decoded as UTF-8, to readed. No progress is counted here. Stderr lines are debug-logged
        /// unless they are per-table lines, and the last line is kept for the error raised on a
        /// non-zero exit.
        /// </summary>
        private void ExecutePgDump(ContexteReplicateur ctx, string pg_dump_args, PgDumpReadingCallBack readed)
        {
            var url = ctx.Daemon.Config.SQLServerURL;
            string SaveArgs = "";
            string SaveTool = "pg_dump";
            string Port = "";
            if (url.Port > 0)
            {
                Port = " --port=" + url.Port;
            }

            SaveArgs = $" --clean --verbose --host={url.Host}{Port} {pg_dump_args} --blobs --no-owner --no-privileges " +
                $"--encoding=utf8 --disable-dollar-quoting --disable-triggers " + url.Path;
            var prog = new BackupProgArgs();
            var caller = new ProcessCaller(ctx.Daemon.Config.BddSaveUtilities + SaveTool, SaveArgs, ".");
            caller.OutputEncoding = UTF8Encoding.UTF8;
            caller.OutputErrorEncoding = UTF8Encoding.UTF8;
            caller.ExceptionOnReceived += (Caller, ex) =>
            {
                ctx.Logs.Error(ex);
                caller.SystemCancel();
            };
            caller.StdOutReceived += (Caller, Text) =>
                        {
                            readed(Text);
                        };

            caller.StdErrReceived += (Caller, Text) =>
            {
                var inCtx = (BackupProgArgs)Caller.ContextData;
                if (Text != null)
                {
                    inCtx.LastSay = Text;
                    if (inCtx.cpt == 0)
                    {
                        if (Text.ToLower().Contains("lecture des sc"))
                        {
                            inCtx.TagTable = "sauvegarde du contenu de la table";
                        }
                        else
                        {
                            inCtx.TagTable = "dumping contents of table";
                        }
                    }
                    if (!(inCtx.TagTable.Length > 0 && (Text.Length > 0) && (Text.ToLower().IndexOf(inCtx.TagTable) >= 0)))
                        ctx.Logs.Debug("{0}", Text);
                    inCtx.cpt++;
                }
            };

            Environment.SetEnvironmentVariable("PGUSER", url.User);
            Environment.SetEnvironmentVariable("PGPASSWORD", url.Password);

            caller.ContextData = prog;
            caller.Execute(ctx.Daemon);
            if (caller.ExitCode != 0)
            {
                throw new Exception(LoadPack.StringFormat("Le processus de sauvegarde a échoué ({0})!", prog.LastSay));
            }
        }

        /// <summary>
        /// Archive section for a table's data. Common tables are copied whole once. Stock and
        /// Customer tables are copied once per store group, filtered through their links to
        /// magasin.
        /// </summary>
        private enum SegTableType { Common, Stock, Customer }

        /// <summary>
        /// One foreign-key link from a child table up to TableParent: ChampLocal in the child
        /// refers to ChampParent in the parent. NotNull tells whether the child column can be
        /// empty, which decides whether GetFilter also admits NULL.
        /// </summary>
        private class SegTableRelation
        {
            public SegTableInfo TableParent;
            public String ChampParent;
            public String ChampLocal;
            public bool NotNull;
        }

        /// <summary>
        /// Export description for one table: its quoted column list, optional replacement
        /// expressions, and the parent links recorded by SegPlan.Build.
        /// </summary>
        private class SegTableInfo
        {
            public String table;
            public SegTableType typeSegmentation;
            public List<String> fields = new List<string>();
            /// <summary>
            /// Null until EmptyField is first called. After that it runs parallel to fields, where
            /// a null entry means the column is exported as is.
            /// </summary>
            public List<String> specialFields = null;
            public List<SegTableRelation> relationsParent = new List<SegTableRelation>();
            public override string ToString()
            {
                return this.table;
            }
            /// <summary>
            /// Throws when the schema has no such table. Column names are lowercased, trimmed and
            /// quoted, so they match both the COPY column list and the text compared by EmptyField
            /// and the maintenance switch.
            /// </summary>
            public SegTableInfo(InfoTables schema, string table, SegTableType typeSegmentation)
            {
                this.table = table;
                this.typeSegmentation = typeSegmentation;
                var infT = schema.ReturnObject(table);
                if (infT == null)
                {
                    throw new LException("la table {0} n'existe pas", table);
                }
                foreach (var fld in infT.Champs)
                {
                    fields.Add(ProtectField(fld.Nom.ToLower().Trim()));
                }
            }

            /// <summary>
            /// Lors de la sauvegarde, copier l'expression comme valeur
            /// </summary>
            public SegTableInfo EmptyField(string field, string emptyValue = "null")
            {
                if (this.specialFields == null)
                {
                    this.specialFields = new List<string>(new string[this.fields.Count]);
                }
                // The field must exist; otherwise IndexOf returns -1 and the list indexer throws.
                // Example: EmptyField("data", "''") makes the SELECT export an empty string in
                // place of that column.
                this.specialFields[this.fields.IndexOf(ProtectField(field))] = emptyValue;
                return this;
            }

            /// <summary>
            /// Double quotes keep the name exactly as written, so PostgreSQL neither folds its case
            /// nor reads it as a keyword.
            /// </summary>
            public static string ProtectField(string field)
            {
                return "\"" + field + "\"";
            }

            /// <summary>
            /// Builds the condition that ties this table's rows to the selected stores by following
            /// parent links toward rootConditionTable. A direct link with equal column names
            /// returns at once: a nullable no_magasin with " = 5" gives (t.no_magasin IS NULL OR
            /// t.no_magasin = 5). An indirect link recurses; when the parent yields a condition, a
            /// LEFT JOIN to the parent goes into query and the condition is kept, with OR
            /// parent.column IS NULL for nullable links. Kept conditions are joined by AND, and an
            /// empty result means no filter.
            /// </summary>
            public string GetFilter(string rootConditionTable, string rootConditions, StringBuilder query, HashSet<SegTableRelation> done = null)
            {
                // Null conditions stand for the "all" group, which has no filter.
                if (rootConditions == null)
                {
                    return "";
                }
                if (done == null)
                {
                    // Shared through the recursion so each relation is followed only once, which
                    // stops cycles in the foreign-key graph.
                    done = new HashSet<SegTableRelation>();
                }
                var ret = new List<String>();
                foreach (var rel in this.relationsParent)
                {
                    if (!done.Contains(rel))
                    {
                        done.Add(rel);
                        if (rel.TableParent.table == rootConditionTable)
                        {
                            if (rel.ChampParent == rel.ChampLocal)
                            {
                                var b = new StringBuilder();
                                b.Append("(");
                                b.AppendFormat("{0}.{1}", this.table, rel.ChampLocal);
                                if (!rel.NotNull)
                                {
                                    b.AppendFormat(" IS NULL OR {0}.{1}", this.table, rel.ChampLocal);
                                }
                                b.Append(rootConditions);
                                b.Append(")");
                                return b.ToString();
                            }
                        }
                        else
                        {
                            var front = rel.TableParent.GetFilter(rootConditionTable, rootConditions, query, done);
                            if (front != "")
                            {
                                // Inserted at position 0 because the parent's own joins, added
                                // during the recursive call, reference the parent and must come
                                // after the join that brings it in.
                                query.Insert(0, String.Format(" LEFT JOIN {0} ON ({0}.{1} = {2}.{3})", ProtectField(rel.TableParent.table), rel.ChampParent, ProtectField(this.table), rel.ChampLocal));
                                if (rel.NotNull)
                                {
                                    ret.Add(front);
                                }
                                else
                                {
                                    var b = new StringBuilder();
                                    b.Append("(");
                                    b.Append(front);
                                    b.AppendFormat(" OR {0}.{1} IS NULL", rel.TableParent.table, rel.ChampParent);
                                    b.Append(")");
                                    ret.Add(b.ToString());
                                }
                            }
                        }
                    }
                }
                return string.Join(" AND ", ret);
            }
        }

        private class SegPlan
        {
            /// <summary>
            /// Maps a table name to its export description. Each table appears once, with the
            /// section it was first added under.
            /// </summary>
            private Dictionary<string, SegTableInfo> _Infos = new Dictionary<string, SegTableInfo>();

            public SegTableInfo GetTable(string name)
            {
                if (this._Infos.ContainsKey(name))
                {
                    return this._Infos[name];
                }
                else
                {
                    throw new Exception(String.Format("table {0} introuvable", name));
                }
            }

            /// <summary>
            /// Removes a table from the plan so none of its data is exported.
            /// </summary>
            public void Forget(string name)
            {
                this._Infos.Remove(name);
            }

            /// <summary>
            /// Tables already present keep their first type, so the order of AddTables calls
            /// decides a table's section.
            /// </summary>
            public void AddTables(InfoTables schema, SegTableType typeSegmentation, params string[] tables)
            {
                foreach (var table in tables)
                {
                    if (!this._Infos.ContainsKey(table))
                        this._Infos.Add(table, new SegTableInfo(schema, table, typeSegmentation));
                }
            }

            /// <summary>
            /// Adds table and, recursively, every STD table that references it, all under the given
            /// type. A table already in the plan stops the descent, so its descendants are not
            /// reached through it. tblAlreadyDone guards against cycles.
            /// </summary>
            public void DeepAddTablesFor(InfoTables schema, SegTableType typeSegmentation, string table, HashSet<string> tblAlreadyDone = null)
            {
                if (tblAlreadyDone == null)
                {
                    tblAlreadyDone = new HashSet<string>();
                }
                if (tblAlreadyDone.Contains(table))
                {
                    return;
                }
                var tbl = schema.ReturnObjectIfExists(table);
                if (tbl != null && tbl.TypeTable == TypeTable.STD)
                {
                    tblAlreadyDone.Add(table);
                    if (!this._Infos.ContainsKey(table))
                    {
                        this.AddTables(schema, typeSegmentation, table);
                        foreach (var rel in tbl.RelationDescendante)
                        {
                            this.DeepAddTablesFor(schema, typeSegmentation, rel.ForeignTable, tblAlreadyDone);
                        }
                    }
                }
            }

            /// <summary>
            /// Collects the tables of one section. DumpTable runs over this list, and the progress
            /// total uses its count.
            /// </summary>
            public List<SegTableInfo> GetParTypeSegmentation(SegTableType type)
            {
                var ret = new List<SegTableInfo>();
                foreach (var info in this._Infos)
                {
                    if (info.Value.typeSegmentation == type)
                    {
                        ret.Add(info.Value);
                    }
                }
                return ret;
            }

            /// <summary>
            /// Walks foreign keys downward from table. Each link is keyed by child table and column
            /// so it is followed once. For an STD child in ensemble, the link is recorded as a
            /// parent relation on the child and the walk continues from the child; children outside
            /// the set are neither recorded nor followed. Only the first column of a key is used,
            /// and GetTable throws if a referencing STD table is missing from the plan.
            /// </summary>
            private void CompleteDependencies(InfoTables schema, HashSet<SegTableInfo> ensemble, SegTableInfo table, HashSet<string> dejaParcourues)
            {
                var tblInfo = schema.ReturnObject(table.table);
                foreach (var dep in tblInfo.RelationDescendante)
                {
                    var otherTblInfo = schema.ReturnObject(dep.ForeignTable);
                    if (otherTblInfo.TypeTable == TypeTable.STD)
                    {
                        var otherFldInfo = otherTblInfo.Champs[dep.ForeignIndex[0]];
                        var path = dep.ForeignTable + "." + otherFldInfo.Nom;
                        if (!dejaParcourues.Contains(path))
                        {
                            var childTable = this.GetTable(dep.ForeignTable);
                            dejaParcourues.Add(path);
                            if (ensemble.Contains(childTable))
                            {
                                // table est référencée par s
                                var segInfo = new SegTableRelation();
                                segInfo.TableParent = table;
                                segInfo.ChampParent = tblInfo.Champs[dep.Index[0]].Nom;
                                segInfo.ChampLocal = otherFldInfo.Nom;
                                segInfo.NotNull = otherFldInfo.NotNull;
                                childTable.relationsParent.Add(segInfo);
                                this.CompleteDependencies(schema, ensemble, childTable, dejaParcourues);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// For Stock and then Customer, takes the tables of that type and links them back to
            /// magasin through CompleteDependencies, so GetFilter can later reach the store table.
            /// Each type starts with a fresh visited set.
            /// </summary>
            public void Build(InfoTables schema)
            {
                // pour tous les types de segmentation
                foreach (var type in new SegTableType[] { SegTableType.Stock, SegTableType.Customer })
                {
                    var set = new HashSet<SegTableInfo>();
                    // on ajoute les tables requises
                    foreach (var table in this.GetParTypeSegmentation(type))
                    {
                        set.Add(table);
                    }

                    // on ajoute les tables dépendantes
                    this.CompleteDependencies(schema, set, this.GetTable("magasin"), new HashSet<string>());
                }
            }
        }

        /// <summary>
        /// Async form of SearchOrCreateGroupForMag; when no group exists, it is created on a pool
        /// thread.
        /// </summary>
        public static async Task<string> SearchOrCreateGroupForMagAsync(ContexteReplicateur ctx, string no_magasin, string code_magasin)
        {
            // grouoe maison s'il n'en a
            var ret = (await ctx.SqlGetAsync<Int64>("SELECT l.no_groupe_magasins FROM magasin_groupe l WHERE l.no_magasin = {0} AND (SELECT COUNT(*) FROM magasin_groupe as g WHERE g.no_groupe_magasins = l.no_groupe_magasins) = 1", Convert.ToInt64(no_magasin)).ConfigureAwait(false)).ToString();
            if (ret == "0")
            {
                ret = await Task.Run<String>(() => // <- sinon crash a cause de grpmag::DoAutoClean
                                    {
                                        var grpMag = new norteRo.Metier.BaseSetup.MetierGroupeMagasins();
                                        grpMag.SetGroupeMagasinsLibelle(String.Format("Magasin {0}", code_magasin));
                                        grpMag.SetMagasin(new List<String>(new String[] { no_magasin }));
                                        grpMag.Sauvegarde(ctx, true);
                                        return grpMag.GetNoGroupeMagasins().ToString();
                                    }).ConfigureAwait(false);
            }
            return ret;
        }

        /// <summary>
        /// Returns, as text, the number of a group whose only member is this store. The query looks
        /// for one of the store's groups with a member count of one; a result of 0 means none
        /// exists. In that case a group labelled Magasin plus the store code, with this store as
        /// its sole member, is saved and its new number returned.
        /// </summary>
        public static String SearchOrCreateGroupForMag(ContexteReplicateur ctx, string no_magasin, string code_magasin)
        {
            // groupe maison s'il n'en a pas
            string ret = ctx.SqlGet<Int64>("SELECT l.no_groupe_magasins FROM magasin_groupe l WHERE l.no_magasin = {0} AND (SELECT COUNT(*) FROM magasin_groupe as g WHERE g.no_groupe_magasins = l.no_groupe_magasins) = 1", Convert.ToInt64(no_magasin)).ToString();

            if (ret == "0")
            {
                var grpMag = new norteRo.Metier.BaseSetup.MetierGroupeMagasins();
                grpMag.SetGroupeMagasinsLibelle(String.Format("Magasin {0}", code_magasin));
                grpMag.SetMagasin(new List<String>(new String[] { no_magasin }));
                grpMag.Sauvegarde(ctx, true);
                ret = grpMag.GetNoGroupeMagasins().ToString();
            }
            return ret;
        }

        /// <summary>
        /// Création d'une sauvegarde par filtrage
        /// </summary>
        private void SauvegardeSlicedSQL(ContexteReplicateur ctx, SignedZipOutputStream archive)
        {
            // == CONNECTION ==
            var conn = ctx.SqlConnection as NpgsqlConnection;
            if (conn == null)
            {
                throw new Exception("la sauvegarde segmentée ne fonctionne que sous PostgreSQL");
            }
            // Schéma de la base de donnée
            var baseSchema = ctx.Daemon.SqlPool.BaseSchema;

            // Stratégie de sauvegarde
            var plan = new SegPlan();
            // Explicit Common tables are added first, then Customer tables. Since AddTables keeps
            // the first type, these lists take precedence over the store-derived Stock set added
            // next.
            plan.AddTables(baseSchema, SegTableType.Common, "operations", "rep_replicateur", "rep_sync", "rep_token", "rep_wanted_token", "magasin_groupe", "groupe_magasins", "profil", "vendeur", "si_site", "bon", "entmvt", "critmod", "params_base", "params_magasin", "params_magasin_profil", "params_profil", "paramchautomagasin", "cartemagasin", "magasinphoto", "priomagasin", "rev_entite", "si_magasin");
            plan.AddTables(baseSchema, SegTableType.Customer, "familleclient", "membre", "adresses", "si_entcdecli", "mailingmembre", "re_client", "si_ligcdecli", "si_detcdecli", "si_colis", "si_colisdet", "si_modreg", "ligvtecdecli", "si_lienvte", "si_entcde_adr_liv");
            // Every table reachable from magasin through referencing foreign keys that is not
            // listed above becomes Stock.
            plan.DeepAddTablesFor(baseSchema, SegTableType.Stock, "magasin");

            // Any remaining STD table is exported whole as Common.
            foreach (var t in baseSchema)
            {
                if (t.TypeTable == TypeTable.STD)
                    plan.AddTables(baseSchema, SegTableType.Common, t.Table);
            }

            var mag = plan.GetTable("magasin");
            // magasin itself is copied whole; it only serves as the root that Stock and Customer
            // filters point to.
            mag.typeSegmentation = SegTableType.Common;

            // Photo rows are exported with empty data, operations keep instruction only where flag
            // is non-zero, and piece_jointe_data is left out of the data entirely.
            plan.GetTable("photo").EmptyField("data", "''");
            plan.GetTable("operations").EmptyField("instruction", "CASE WHEN (flag = 0) THEN NULL ELSE instruction END");
            plan.Forget("piece_jointe_data");

            // Must run after every AddTables, Forget and EmptyField call, since it links the final
            // set of tables.
            plan.Build(baseSchema);

            var groupeStockUsed = new HashSet<String>();
            var groupeCliUsed = new HashSet<String>();
            var magStockUsed = new HashSet<String>();
            var magCliUsed = new HashSet<String>();
            // Stays true unless some child replicator filters by store. Maintenance never queries
            // replicators, so it always dumps the "all" segment.
            bool includeAll = true;

            if (_Mode != DumpDBReasons.Maintenance)
            {
                // For each child replicator that filters by store, its stock and customer scopes
                // come from its store groups, or from its own store when no group is set.
                ctx.SQLReader($"SELECT r.repconf, r.no_groupe_magasins, r.no_groupe_magasins_cli, r.no_magasin FROM rep_replicateur AS r WHERE no_replicateur_maitre IS NOT NULL", row =>
                {
                    var repconf = RepClient.Utilitaires.RepRemoteConfig.LoadFromXML(row.DataReader.GetString(0));
                    if (repconf != null && repconf.RepFiltreMagasin)
                    {
                        includeAll = false;
                        var repmag = row.DataReader.GetString(3);
                        if (row.DataReader.GetString(1) == null)
                        {
                            magStockUsed.Add(repmag);
                        }
                        else
                        {
                            groupeStockUsed.Add(row.DataReader.GetString(1));
                        }
                        if (row.DataReader.GetString(2) == null)
                        {
                            magCliUsed.Add(repmag);
                        }
                        else
                        {
                            groupeCliUsed.Add(row.DataReader.GetString(2));
                        }
                    }
                });
            }

            // Single stores are turned into groups, reusing or creating a one-store group, so
            // every segment below is described by a group number.
            if (magStockUsed.Count > 0 || magCliUsed.Count > 0)
            {
                // on change en GroupeMag
                var magList = ctx.SqlMap<long, int>("SELECT no_magasin, code_magasin FROM magasin");
                foreach (var no in magStockUsed)
                {
                    groupeStockUsed.Add(SearchOrCreateGroupForMag(ctx, no, magList[Convert.ToInt64(no)].ToString()));
                }
                foreach (var no in magCliUsed)
                {
                    groupeCliUsed.Add(SearchOrCreateGroupForMag(ctx, no, magList[Convert.ToInt64(no)].ToString()));
                }
            }

            // Stratégie par groupe de magasin
            var groupeUsed = new Dictionary<SegTableType, Dictionary<string, HashSet<string>>>();
            groupeUsed.Add(SegTableType.Stock, new Dictionary<string, HashSet<string>>());
            groupeUsed.Add(SegTableType.Customer, new Dictionary<string, HashSet<string>>());

            // Group members are loaded only when both stock and customer groups are in use. Each
            // used group must appear in magasin_groupe, or the lookup throws KeyNotFoundException.
            if (groupeStockUsed.Count > 0 && groupeCliUsed.Count > 0)
            {
                var magasins_par_groupe = new Dictionary<String, HashSet<string>>();
                ctx.SQLReader($"SELECT no_magasin, no_groupe_magasins FROM magasin_groupe", row =>
                {
                    var group = row.DataReader.GetString(1);
                    if (!magasins_par_groupe.ContainsKey(group))
                    {
                        magasins_par_groupe.Add(group, new HashSet<string>());
                    }
                    magasins_par_groupe[group].Add(row.DataReader.GetString(0));
                });

                foreach (var groupe in groupeStockUsed)
                {
                    // A group used by several replicators is added once.
                    if (!groupeUsed[SegTableType.Stock].ContainsKey(groupe))
                        groupeUsed[SegTableType.Stock].Add(groupe, magasins_par_groupe[groupe]);
                }

                foreach (var groupe in groupeCliUsed)
                {
                    if (!groupeUsed[SegTableType.Customer].ContainsKey(groupe))
                        groupeUsed[SegTableType.Customer].Add(groupe, magasins_par_groupe[groupe]);
                }

            }

            // When no replicator filters, the sets above are empty, so each segmented section gets
            // a single "all" entry exported without a filter.
            if (includeAll)
            {
                foreach (var type in new SegTableType[] { SegTableType.Stock, SegTableType.Customer })
                {
                    groupeUsed[type].Add("all", null);
                }
            }

            // ==

            ctx.ProgressTraitment.Stats.CurrentNbToDo = plan.GetParTypeSegmentation(SegTableType.Common).Count;
            // Total work is one unit per Common table plus, for each type, groups times tables.
            // Example: 120 common tables, 2 stock groups over 40 tables and 1 customer group over
            // 14 tables give 120 + 80 + 14 = 214.
            foreach (var type in new SegTableType[] { SegTableType.Stock, SegTableType.Customer })
            {
                ctx.ProgressTraitment.Stats.CurrentNbToDo += groupeUsed[type].Count * plan.GetParTypeSegmentation(type).Count;
            }

            // suivi
            var archiveCpt = 1;
            // Entries are numbered 001, 002 and so on in write order: schema, common data, each
            // segment, indexes, validation. The file debug-archive.txt lists every COPY query
            // issued.
            using (var tracesArchive = new MemoryStream())
            {
                // Collects the query text of each table export for debug-archive.txt.
                var tracesDbDump = new StreamWriter(new EmbeddedHttpServer.Utils.NonClosingStream(tracesArchive));
                var cacheSchemaForHolder = new MemoryStream();
                var cacheSchemaFk = "";
                // pg_dump writes ALTER TABLE ONLY and ADD CONSTRAINT on separate lines. The first
                // regex remembers the table; the second captures the name of the foreign key that
                // follows.
                var cacheSchemaRegexTable = new Regex(@"ALTER TABLE ONLY (?<tbl>.*)");
                var cacheSchemaRegexFk = new Regex(@"ADD CONSTRAINT (?<name>.*?) FOREIGN KEY (.*?) REFERENCES ");
                // Maps each constraint name to its table. It is filled while rewriting the
                // deferred schema part and later used to emit VALIDATE statements.
                var lastFkByName = new Dictionary<String, String>();

                // create schema
                using (var cacheSchemaFile = new MemoryStream())
                {
                    //
                    // Detection des clés étrangères en meme temps que le schema.
                    //
                    using (var fileStreamWriter = new StreamWriter(new NetworkLayer.Utilitaires.NonClosingStream(cacheSchemaFile)))
                    using (ctx.Doing("Sauvegarde du schéma"))
                    {
                        StreamWriter fileStreamWriterFirst;
                        // This writer targets the archive's schema entry; disposing it flushes its
                        // text into that entry before the next entry starts.
                        using (fileStreamWriterFirst = new StreamWriter(new NetworkLayer.Utilitaires.NonClosingStream(archive)))
                        {
                            // The output target changes partway through the dump, so it is held in
                            // a variable the callback can reassign.
                            StreamWriter fileStreamWriterOutput = fileStreamWriterFirst;

                            archive.PutNextEntry(new ZipEntry(string.Format("{0:D03}-schema.sql", archiveCpt++)));
                            this.ExecutePgDump(ctx, "--schema-only", (txt) =>
                            {
                                fileStreamWriterOutput.WriteLine(txt);
                                // Lines up to and including the internalqueuedworks ALTER TABLE
                                // line go to the schema entry. Everything after is held in
                                // cacheSchemaFile and written after the data. The split relies on
                                // where that line falls in pg_dump's output.
                                if (txt.Contains("ALTER TABLE ONLY internalqueuedworks") || txt.Contains("ALTER TABLE ONLY public.internalqueuedworks ALTER COLUMN"))
                                {
                                    fileStreamWriterOutput = fileStreamWriter;
                                }
                            });
                        }
                    }
                    //
                    // mise en cache locale des clefs etrangeres.
                    //
                    using (var fileStreamWriter = new StreamWriter(new EmbeddedHttpServer.Utils.NonClosingStream(cacheSchemaForHolder)))
                    {
                        // Rewinds the held schema part to read it line by line.
                        cacheSchemaFile.Seek(0, SeekOrigin.Begin);
                        using (var cacheSchemaFileReader = new StreamReader(cacheSchemaFile))
                        {
                            while (!cacheSchemaFileReader.EndOfStream)
                            {
                                var chk = cacheSchemaFileReader.ReadLine();
                                if (cacheSchemaRegexTable.IsMatch(chk))
                                {
                                    cacheSchemaFk = cacheSchemaRegexTable.Match(chk).Groups["tbl"].Value;
                                }
                                if (cacheSchemaRegexFk.IsMatch(chk))
                                {
                                    // Foreign keys are added NOT VALID, so PostgreSQL does not
                                    // check existing rows when the constraint is created. The
                                    // checks run later in the validates entry.
                                    chk = chk.Replace(";", " NOT VALID;");
                                    var m = cacheSchemaRegexFk.Match(chk);
                                    // A later constraint with the same name overwrites the table
                                    // recorded for it.
                                    lastFkByName[m.Groups["name"].Value] = cacheSchemaFk; 
                                }
                                fileStreamWriter.WriteLine(chk);
                            }
                        }
                    }

                    // Restauration curseur de mise en cache
                    cacheSchemaForHolder.Seek(0, SeekOrigin.Begin); 
                }

                // dump data, via dependences ascendantes uniquement (fk)
                using (var t = conn.BeginTransaction(System.Data.IsolationLevel.Snapshot))
                {
                    try
                    {
                        // common
                        using (var lp = ctx.Doing("Données communes"))
                        {
                            // Common tables go into a single unfiltered entry.
                            var archiveName = string.Format("{0:D03}-common.sql", archiveCpt++);
                            archive.PutNextEntry(new ZipEntry(archiveName));

                            using (var btw = new StreamWriter(new NetworkLayer.Utilitaires.NonClosingStream(archive)))
                            {
                                foreach (var tbl in plan.GetParTypeSegmentation(SegTableType.Common))
                                {
                                    this.DumpTable(
                                        ctx.ProgressTraitment,
                                        btw,
                                        tracesDbDump,
                                        archiveName,
                                        conn,
                                        tbl
                                    );
                                    // One progress unit per exported table, matching the total
                                    // computed earlier.
                                    ctx.ProgressTraitment.Stats.CurrentNbMade++;
                                }
                            }
                        }

                        // segment
                        var rootTableName = "magasin";
                        foreach (var typeSeg in new SegTableType[] { SegTableType.Stock, SegTableType.Customer })
                        {
                            // Each group of the section gets its own entry, such as
                            // 003-stock-all.sql or 004-customer-17.sql.
                            foreach (var ids in groupeUsed.ContainsKey(typeSeg) ? groupeUsed[typeSeg] : new Dictionary<String, HashSet<string>>())
                            {
                                // Condition appended to the store column: null for all, " = 17"
                                // for one member, " IN (17, 21)" for several.
                                var cst = ids.Key == "all" ? null : ids.Value.Count == 1 ? " = " + ids.Value.First() : " IN (" + string.Join(", ", ids.Value) + ")";
                                // A group with no members would give an empty IN list, so it is
                                // skipped.
                                if (cst == " IN ()")
                                    continue;
                                var cstName = ids.Key;

                                using (var lp = ctx.Doing("Données {0}, groupe magasins {1}", typeSeg, cstName))
                                {
                                    var archiveName = string.Format("{0:D03}-{1}-{2}.sql", archiveCpt++, typeSeg.ToString().ToLower(), cstName);
                                    archive.PutNextEntry(new ZipEntry(archiveName));
                                    using (var btw = new StreamWriter(new NetworkLayer.Utilitaires.NonClosingStream(archive)))
                                    {

                                        foreach (var tbl in plan.GetParTypeSegmentation(typeSeg))
                                        {
                                            this.DumpTable(
                                                ctx.ProgressTraitment,
                                                btw,
                                                tracesDbDump,
                                                archiveName,
                                                conn,
                                                tbl,
                                                rootTableName,
                                                cst
                                            );
                                            ctx.ProgressTraitment.Stats.CurrentNbMade++;
                                        }
                                    }
                                }
                            }
                        }

                        // The transaction only reads; committing ends the snapshot.
                        t.Commit();
                    }
                    catch
                    {
                        // Rolled back and rethrown, so the error reaches CreerSauvegarde, which
                        // deletes the temporary file.
                        t.Rollback();
                        throw;
                    }
                }

                // désactiver les vérifications pour accélérer l'insertion en base.
                archive.PutNextEntry(new ZipEntry(string.Format("{0:D03}-indexes.sql", archiveCpt++)));
                // The deferred schema part, with NOT VALID foreign keys, comes after all the data,
                // so indexes and constraints are built on tables that are already loaded.
                cacheSchemaForHolder.CopyTo(archive);

                archive.PutNextEntry(new ZipEntry(string.Format("{0:D03}-validates.sql", archiveCpt++)));
                using (var w = new StreamWriter(new EmbeddedHttpServer.Utils.NonClosingStream(archive)))
                {
                    w.WriteLine("---");
                    w.WriteLine("--- Validate foreign keys");
                    w.WriteLine("---");
                    foreach (var fk in lastFkByName)
                    {
                        // One VALIDATE per foreign key seen, which checks the rows loaded earlier.
                        w.WriteLine($"ALTER TABLE {fk.Value} VALIDATE CONSTRAINT {fk.Key};");
                    }
                }

                // export debug info
                archive.PutNextEntry(new ZipEntry("debug-archive.txt"));
                // Flushes the trace writer so the memory stream holds all the text before it is
                // rewound and copied.
                tracesDbDump.Flush();
                tracesArchive.Seek(0, SeekOrigin.Begin);
                tracesArchive.CopyTo(archive);
            }
        }

        /// <summary>
        ///  Fonction pour dumper les données une table
        /// </summary>
        private void DumpTable(ProgressTraitment tt, StreamWriter output, StreamWriter debugOutput, String fichier, NpgsqlConnection sqlConnection, SegTableInfo table, String rootConditionTable = null, String rootConditions = null)
        {
            using (tt.Doing("Dump table {0}", table.table))
            {
                try
                {
                    var fullQuery = new StringBuilder();

                    fullQuery.Append("COPY ");

                    var later = new StringBuilder();
                    var replacementConditions = table.GetFilter(rootConditionTable, rootConditions, later);
                    // The plain form COPY "t"(cols) is used only when nothing changes the columns
                    // or the rows. Maintenance always takes the SELECT form so the anonymizing
                    // expressions can apply.
                    if (_Mode != DumpDBReasons.Maintenance && table.specialFields == null && replacementConditions == "")
                    {
                        fullQuery.Append(SegTableInfo.ProtectField(table.table));
                        fullQuery.Append("(");
                        fullQuery.Append(String.Join(", ", table.fields));
                    }
                    else
                    {
                        fullQuery.Append("(SELECT ");
                        var champs = new List<string>();
                        for (int i = 0; i < table.fields.Count; i++)
                        {
                            // The column is read as "table"."col" unless EmptyField supplied an
                            // expression.
                            var champ = table.specialFields == null || table.specialFields[i] == null
                                ? SegTableInfo.ProtectField(table.table) + "." + table.fields[i]
                                : table.specialFields[i];

                            // Only plain columns can match, since the cases compare the quoted
                            // table.column text.
                            if (_Mode == DumpDBReasons.Maintenance)
                            {
                                switch (champ)
                                {
                                    case @"""membre"".""mail""":
                                        {
                                            // A non-empty e-mail becomes an address built from the
                                            // member number; an empty one stays empty.
                                            champ = "CASE WHEN (membre.mail != '') THEN CONCAT('id', membre.no_membre::VARCHAR, '@anonymized.fr') ELSE '' END";
                                            break;
                                        }
                                    case @"""vendeur"".""mail1""":
                                    case @"""vendeur"".""mail2""": champ = "''"; break;

                                    case @"""membre"".""tel1""":
                                    case @"""membre"".""tel2""":
                                    case @"""adresses"".""tel1""":
                                    case @"""vendeur"".""tel1""":
                                    case @"""vendeur"".""tel2""":
                                    case @"""adresses"".""fax""":
                                        {
                                            // Keeps the first two characters and pads with 1 up to
                                            // the original length, so 0612345678 becomes
                                            // 0611111111.
                                            champ = $"CASE WHEN ({champ} != '') THEN RPAD(SUBSTRING({champ}, 1, 2), LENGTH({champ}), '1') ELSE '' END";
                                            break;
                                        }

                                    case @"""vendeur"".""nom""":
                                    case @"""membre"".""prenom""":
                                    case @"""membre"".""nom""":
                                    case @"""re_client"".""champ""":
                                    case @"""adresses"".""adresse1""":
                                    case @"""adresses"".""adresse2""":
                                    case @"""adresses"".""adresse3""":
                                    case @"""vendeur"".""adresse1""":
                                    case @"""vendeur"".""adresse2""":
                                    case @"""vendeur"".""adresse3""":
                                        {
                                            // Replaces the value with as many x as it had
                                            // characters, so abcd becomes xxxx; an empty value
                                            // stays empty.
                                            champ = $"CASE WHEN ({champ} != '') THEN RPAD('',  LENGTH({champ}), 'x') ELSE '' END";
                                            break;
                                        }
                                }
                            }

                            champs.Add(champ);
                        }
                        fullQuery.Append(String.Join(", ", champs));

                        fullQuery.Append(" FROM ");
                        fullQuery.Append(SegTableInfo.ProtectField(table.table));

                        // LEFT JOINs built by GetFilter, needed when the filter goes through
                        // parent tables.
                        fullQuery.Append(later);

                        if (replacementConditions != "")
                        {
                            fullQuery.Append(" WHERE ");
                            fullQuery.Append(replacementConditions);
                        }
                    }

                    // Closes either the column list or the subquery opened above.
                    fullQuery.Append(") TO STDOUT");

                    output.WriteLine("-- ");
                    output.WriteLine("-- Table " + table.table);
                    output.WriteLine("-- ");
                    // Restore header listing the same columns, in the same order, as the exported
                    // rows.
                    output.WriteLine(String.Format("COPY public.{0} ({1}) FROM STDIN;", SegTableInfo.ProtectField(table.table), String.Join(", ", table.fields)));
                    // Flushed before streaming starts so the header is written ahead of the data.
                    output.Flush();

                    var request = fullQuery.ToString();
                    debugOutput.WriteLine("-- Fichier " + fichier + " - Table " + table.table);
                    debugOutput.WriteLine(request);
                    debugOutput.WriteLine();
                    debugOutput.WriteLine();

                    // Up to 1048576 characters are copied per block.
                    const int BUFFER_LEN = 1048576;

                    var buffer = new char[BUFFER_LEN];
                    try
                    {
                        using (var dataIn = sqlConnection.BeginTextExport(request))
                        {
                            int qte;
                            do
                            {
                                // ReadBlock returns 0 at the end of the export, which ends the
                                // loop.
                                qte = dataIn.ReadBlock(buffer, 0, buffer.Length);
                                if (qte > 0)
                                {
                                    output.Write(buffer, 0, qte);
                                }
                            }
                            while (qte > 0);
                        }
                    }
                    catch (Exception e)
                    {
                        throw new Exception(String.Format("Erreur lors de la requête : {0}", request), e);
                    }
                    // ligne speciale pour indiquer la fin des données
                    output.WriteLine("\\.");
                    output.WriteLine();
                }
                catch (Exception e)
                {
                    throw new Exception(String.Format("Erreur lors de la sauvegarde de la table {0}", table.table), e);
                }
            }
        }
    }
}
