/*
 * Builds the replication daemon for service execution from an XML configuration file. It loads
 * every configured replication service, keeps the first active one and, when that entry requires a
 * single PostgreSQL, scans the Program Files folders of each logical drive for PostgreSQL
 * installations and refuses to start if more than one has a readable postgres.exe version. Any
 * error is logged to the application log and rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;

using IDaemon;
using RepGestionBase;

using System.Diagnostics;

using RepClient;
using TemplateObjet;
using logger;

namespace RepDaemon
{
    /// <summary>
    /// Factory du démon de Polaris
    /// </summary>
    public class ServiceCreateRepDaemon : IServiceCreateRepDaemon
    {
        #region IServiceCreateRepDaemon Membres

        /// <summary>
        /// Returns a RepDaemon for the given file, or for the default repdconf.xml when the name is
        /// empty.
        /// </summary>
        public IServiceDaemon CreateServiceDaemon(string configFileName)
        {
            try
            {
                RepDaemon._ExecutingMethod = RepClient.Utilitaires.UpdateParams.ExecutingMethod.SERVICE;
                // Only the empty string picks the default path; a null name fails the File.Exists
                // test below and raises "Configuration introuvable".
                if (configFileName == "")
                {
                    configFileName = RepDaemon._ConfPath + "repdconf.xml";
                }
                if (configFileName == "" || !File.Exists(configFileName))
                {
                    throw new Exception("Configuration introuvable");
                }
                RepConfigsCollection reps = RepClient.RepConfigsCollection.LoadFromXmlFileWithError(configFileName);
                List<RepConfig> rc = reps.RepServices;

                RepConfig Config = null;
                // The first active entry wins; any later active entries are ignored.
                foreach (RepConfig cc in rc)
                {
                    if (cc.Active)
                    {
                        Config = cc;
                        break;
                    }
                }
                if (Config == null)
                {
                    throw new Exception("Aucun service de réplication n'a été paramétré");
                }

                if (Config.OnePostgres)
                {
                    // Each subfolder of a PostgreSQL install root becomes a candidate directory.
                    var dirs = _DetectPgSql();

                    var ver_postgres = new Dictionary<string, Version>();
                    foreach (var pg_dir in dirs)
                    {
                        string d = pg_dir;
                        if (!d.EndsWith(Path.DirectorySeparatorChar.ToString()))
                        {
                            d += Path.DirectorySeparatorChar;
                        }
                        // Folders without bin\postgres.exe give null and are not counted.
                        var v = ReadVersionFromBaseDir(d);
                        if (v != null)
                        {
                            ver_postgres.Add(d, v);
                        }
                    }
                    // For example, two folders each with a versioned postgres.exe make the count
                    // 2, and the daemon is not created.
                    if (ver_postgres.Count > 1)
                    {
                        throw new Exception("Plus d'un postgres sur cette machine");
                    }
                }
                {
                    return new RepDaemon(configFileName, Config);
                }
            }
            catch (Exception e)
            {
                ULog.AppLog.Error(e);
                throw e;
            }
        }
        #endregion


        /// <summary>
        /// Détecte les installations postgres sur le PC
        /// </summary>
        /// <returns></returns>
        private static List<string> _DetectPgSql()
        {
            List<string> dirs = new List<string>();
            // GetLogicalDrives returns roots such as "C:\", so the plain concatenation forms paths
            // like "C:\Program Files\PostgreSQL".
            foreach (var d in Environment.GetLogicalDrives())
            {
                if (Directory.Exists(d + "Program Files" + Path.DirectorySeparatorChar + "PostgreSQL"))
                {
                    dirs.AddRange(Directory.GetDirectories(d + "Program Files" + Path.DirectorySeparatorChar + "PostgreSQL"));
                }
                if (Directory.Exists(d + "Program Files" + Path.DirectorySeparatorChar + "PostgreSQLx64"))
                {
                    dirs.AddRange(Directory.GetDirectories(d + "Program Files" + Path.DirectorySeparatorChar + "PostgreSQLx64"));
                }
                if (Directory.Exists(d + "Program Files (x86)" + Path.DirectorySeparatorChar + "PostgreSQL"))
                {
                    dirs.AddRange(Directory.GetDirectories(d + "Program Files (x86)" + Path.DirectorySeparatorChar + "PostgreSQL"));
                }
            }
            return dirs;
        }

        /// <summary>
        /// Renvoie la version d'un postgres
        /// </summary>
        /// <param name="BaseDir"></param>
        /// <returns></returns>
        private static Version ReadVersionFromBaseDir(string BaseDir)
        {
            if (File.Exists(BaseDir + Path.DirectorySeparatorChar + "bin" + Path.DirectorySeparatorChar + "postgres.exe"))
            {
                // Version.Parse throws when FileVersion is null or malformed; the exception
                // reaches the catch in CreateServiceDaemon.
                return Version.Parse(FileVersionInfo.GetVersionInfo(BaseDir + Path.DirectorySeparatorChar + "bin" + Path.DirectorySeparatorChar + "postgres.exe").FileVersion);
            }
            return null;
        }
    }
}
