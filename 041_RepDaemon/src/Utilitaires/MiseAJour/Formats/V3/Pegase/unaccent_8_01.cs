/*
 * Installs the fuzzystrmatch, pg_trgm and unaccent PostgreSQL extensions over a connection as
 * dbRootName, then widens re_client.champ, runs a V12 script and stores unaccented values in that
 * column. To open that connection, SqlConnexion finds pg_hba.conf through RecherchePGHBA and
 * LookForFile, backs the file up and prepends a marked block of trust lines for the loopback
 * addresses. SqlDeconnexion must follow, because it is what strips the marked block and deletes
 * the backup. Any failure in the extension part is only logged as a warning.
 */
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Threading;
using NetworkLayer.Utilitaires;
using RepCommon;
using RepGestionBase;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    internal class unaccent_8_01 : ConversionTable
    {
        /// <summary>
        /// The check in SqlConnexion builds "Début " + HbaTag, while the marker lines written there
        /// and matched in SqlDeconnexion are literals equal to "# Début " or "# Fin " followed by
        /// this text. All of them must change together or the block is no longer found.
        /// </summary>
        private const string HbaTag = "Modification d'autorisation temporaire root pour TechUtils";

        /// <summary>
        /// Static, so it keeps counting across calls within the process; two backups taken in the
        /// same second get different names ending _0, _1 and so on.
        /// </summary>
        private static int cptback;

        protected override string Table =>
            "unaccent";

        protected override decimal Version =>
            8.0104m;

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            var contexteMetier = GetContexteMetier(ConversionTraitment);
            try
            {
                var SavePoint = "";
                DbConnection sqlConnexion = null;
                try
                {
                    // SavePoint is an out parameter, so once a backup is made it reaches this
                    // variable even if opening the connection then throws. The finally block below
                    // still restores pg_hba.conf in that case.
                    sqlConnexion = SqlConnexion(contexteMetier, contexteMetier.Daemon.Config.SQLServerURL, out SavePoint);

                    // executeSQL discards every error, so an extension that already exists does
                    // not stop the next one from being tried.
                    executeSQL(contexteMetier, sqlConnexion, @"CREATE EXTENSION fuzzystrmatch SCHEMA public VERSION ""1.1"";");
                    executeSQL(contexteMetier, sqlConnexion, @"CREATE EXTENSION pg_trgm SCHEMA public VERSION ""1.3"";");
                    executeSQL(contexteMetier, sqlConnexion, @"CREATE EXTENSION unaccent SCHEMA public VERSION ""1.1"";");
                }
                finally
                {
                    // Restoration runs whenever a connection was opened or a backup was taken;
                    // with neither, there is nothing to undo.
                    if (sqlConnexion != null || SavePoint != "") SqlDeconnexion(contexteMetier, sqlConnexion, SavePoint);
                }
            }
            catch (Exception er)
            {
                contexteMetier.Logs.Warning(er);
            }

            // These statements run after the catch, so they are attempted whether or not the
            // extensions were created. The UPDATE needs an unaccent function to exist in the
            // database.
            SQLExecute("ALTER TABLE re_client ALTER COLUMN champ TYPE character(255);");
            ExecuteSQLScript(ConversionTraitment, "V12.V12_02.re_client_12_02.sql");
            SQLExecute("UPDATE re_client set champ = unaccent(champ)");
        }

        /// <summary>
        /// Returns an open connection built from SqlUrl with user and password both replaced by
        /// dbRootName. It throws when pg_hba.conf cannot be found. If opening fails after the file
        /// was edited, SavePoint is already set for the caller to restore.
        /// </summary>
        public DbConnection SqlConnexion(ContexteMetier ContexteMetier, VNWURL SqlUrl, out string SavePoint)
        {
            var dbRootName = "postgres";
            SavePoint = "";

            ContexteMetier.Logs.Info("Modification pg_hba.conf pour permission root...");
            var pghbaFilename = RecherchePGHBA(ContexteMetier);
            if (pghbaFilename == "")
            {
                throw new Exception("Fichier pg_hba.conf introuvable !");
            }

            var read = new StreamReader(pghbaFilename);
            var content = "";
            try
            {
                content = read.ReadToEnd();
            }
            finally
            {
                read.Close();
            }

            // The block is written only when no earlier run left one in the file. If a block is
            // already there, no backup is taken, SavePoint stays empty and SqlDeconnexion leaves
            // the file as it is.
            if (!content.Contains("Début " + HbaTag))
            {
                // Example name: pg_hba.conf.backup.<short date without slashes>_<long time without
                // colons>_<cptback>. Both date and time follow the current culture's formats, and
                // SqlDeconnexion finds the edited file again by cutting the name at the last
                // ".backup.".
                var savepoint = pghbaFilename + ".backup." + DateTime.Now.ToShortDateString().Replace("/", "") + "_" +
                                DateTime.Now.ToLongTimeString().Replace(":", "") + "_" + cptback++;
                File.Copy(pghbaFilename, savepoint);
                SavePoint = savepoint;

                var write = new StreamWriter(pghbaFilename);
                try
                {
                    write.WriteLine("# Début Modification d'autorisation temporaire root pour TechUtils");
                    write.WriteLine(string.Format("host\tall\t    {0} \t127.0.0.1/32\ttrust", dbRootName));
                    write.WriteLine(string.Format("host    all     {0}     ::1/128         trust", dbRootName));
                    write.WriteLine("# Fin Modification d'autorisation temporaire root pour TechUtils");
                    // pg_hba.conf is read top down and the first matching line wins, so the trust
                    // lines are written above the original content to take precedence over it.
                    write.WriteLine(content);
                }
                finally
                {
                    write.Close();
                }

                Thread.Sleep(2000);
            }

            ContexteMetier.Logs.Info("Connexion au serveur...");

            var rootUrl = SqlUrl.Clone();

            rootUrl.User = dbRootName;
            rootUrl.Password = dbRootName;

            var connexion = StringSQL.CreateConnection(rootUrl);
            connexion.Open();
            ContexteMetier.Logs.Info("Connecté!");
            return connexion;
        }

        /// <summary>
        /// Depth-first search for Filename that checks files only in directories named data and
        /// never descends into directories named Microsoft. It returns the full path of the first
        /// match or an empty string; exceptions from the Directory calls reach the caller.
        /// </summary>
        private string LookForFile(ContexteMetier ContexteMetier, string Pathname, string Filename)
        {
            // CancelCheck before the search and before each file and subdirectory lets the
            // progress treatment interrupt a scan that may cover whole drives.
            ContexteMetier.ProgressTraitment.CancelCheck();
            if (Path.GetFileName(Pathname) == "data")
                foreach (var f in Directory.GetFiles(Pathname))
                {
                    ContexteMetier.ProgressTraitment.CancelCheck();
                    if (Path.GetFileName(f) == Filename)
                    {
                        if (Pathname.EndsWith(Path.DirectorySeparatorChar.ToString()))
                        {
                            return Pathname + Filename;
                        }

                        return Pathname + Path.DirectorySeparatorChar + Filename;
                    }
                }

            if (Path.GetFileName(Pathname) != "Microsoft")
                foreach (var s in Directory.GetDirectories(Pathname))
                {
                    ContexteMetier.ProgressTraitment.CancelCheck();
                    var result = LookForFile(ContexteMetier, s, Filename);
                    if (result != "")
                    {
                        return result;
                    }
                }

            return "";
        }

        /// <summary>
        /// Looks on every logical drive for pg_hba.conf, first under Program Files\PostgreSQL and
        /// then Program Files (x86)\PostgreSQL. Only if neither gives a hit on any drive does it
        /// scan each drive from the root. The first hit wins, and an empty string means nothing was
        /// found.
        /// </summary>
        private string RecherchePGHBA(ContexteMetier ContexteMetier)
        {
            var found = "";

            // Without drive letters (Mono on Linux) the search below would walk the whole file
            // system: no pg_hba.conf is looked for, and the extensions come from the script.
            if (Path.DirectorySeparatorChar != '\\')
                return found;

            ContexteMetier.Logs.Info("Recherche du fichier pg_hba");
            foreach (var l in Directory.GetLogicalDrives())
            {
                string result;
                try
                {
                    // Drive strings such as C:\ already end with a separator, which gives
                    // C:\Program Files\PostgreSQL. A missing folder throws
                    // DirectoryNotFoundException, which is an IOException, so the catch moves on
                    // to the next location.
                    result = LookForFile(ContexteMetier,
                        l + "Program Files" + Path.DirectorySeparatorChar + "PostgreSQL", "pg_hba.conf");
                    if (result != "")
                    {
                        found = result;
                        break;
                    }
                }
                catch (IOException)
                {
                }

                try
                {
                    result = LookForFile(ContexteMetier,
                        l + "Program Files (x86)" + Path.DirectorySeparatorChar + "PostgreSQL", "pg_hba.conf");
                    if (result != "")
                    {
                        found = result;
                        break;
                    }
                }
                catch (IOException)
                {
                }
            }

            // The full-drive scan runs only after every drive has failed both Program Files
            // locations.
            if (found == "")
                foreach (var l in Directory.GetLogicalDrives())
                {
                    try
                    {
                        var result = LookForFile(ContexteMetier, l, "pg_hba.conf");
                        if (result != "")
                        {
                            found = result;
                            break;
                        }
                    }
                    catch (IOException)
                    {
                    }
                }

            if (found != "")
            {
                ContexteMetier.Logs.Info(string.Format("1 fichier trouvé dans «{0}»", found));
            }
            else
            {
                ContexteMetier.Logs.Info("Aucune correspondance trouvée");
            }

            return found;
        }

        /// <summary>
        /// Closes the connection, ignoring any error, then, only when SavePoint names a backup,
        /// rewrites the edited pg_hba.conf without the marked block and deletes the backup. The
        /// backup is not copied back, so other changes made to the file in the meantime are kept.
        /// </summary>
        public void SqlDeconnexion(ContexteMetier ContexteMetier, DbConnection SqlConnexion, string SavePoint)
        {
            ContexteMetier.Logs.Info("Déconnexion du serveur...");
            try
            {
                if (SqlConnexion != null) SqlConnexion.Close();
            }
            catch
            {
            }

            ContexteMetier.Logs.Info("Restauration pg_hba.conf...");

            if (SavePoint != "")
            {
                // Strips the backup suffix to recover the edited file's path, e.g.
                // ...\data\pg_hba.conf.backup.x_y_0 gives ...\data\pg_hba.conf.
                var filename = SavePoint.Substring(0, SavePoint.LastIndexOf(".backup."));
                var content = new System.Text.StringBuilder();

                var read = new StreamReader(filename);
                try
                {
                    var copy = false;

                    // copy is set on the Début line and cleared only after the Fin line has been
                    // checked, so both marker lines and everything between them are dropped. Empty
                    // lines are dropped everywhere, including those from the original file.
                    while (!read.EndOfStream)
                    {
                        var line = read.ReadLine();
                        if (line != null)
                        {
                            if (line.StartsWith("# Début Modification d'autorisation temporaire root pour TechUtils"))
                            {
                                copy = true;
                            }

                            if (!copy && line != "")
                            {
                                content.AppendLine(line);
                            }

                            if (line.StartsWith("# Fin Modification d'autorisation temporaire root pour TechUtils"))
                            {
                                copy = false;
                            }
                        }
                    }
                }
                finally
                {
                    read.Close();
                }

                var write = new StreamWriter(filename);
                try
                {
                    write.Write(content.ToString());
                }
                finally
                {
                    write.Close();
                }

                // The backup is deleted only after the rewrite completes; an exception while
                // reading or writing leaves it in place.
                File.Delete(SavePoint);
            }
        }

        /// <summary>
        /// Logs the statement, then runs it and discards any exception, so callers get no sign of
        /// failure.
        /// </summary>
        private void executeSQL(ContexteMetier ContexteMetier, DbConnection connexion, string Query)
        {
            ContexteMetier.Logs.Info(string.Format("Contrôle {0}", Query));
            var commande = CreateQuery(connexion, Query);

            try
            {
                commande.ExecuteNonQuery();
            }
            catch
            {
            }
        }

        private IDbCommand CreateQuery(DbConnection connexion, string Query)
        {
            var result = connexion.CreateCommand();
            // CommandTimeout is in seconds, so 3600 allows each statement up to one hour.
            result.CommandTimeout = 3600;
            result.CommandText = Query;

            return result;
        }
    }
}
