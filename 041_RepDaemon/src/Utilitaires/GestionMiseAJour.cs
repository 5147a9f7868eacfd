/*
 * Checks for and installs program updates. IsMiseAjour asks the update service which file to
 * install and compares that version with the running one. A stored update setting can force a
 * wanted version once its date has passed. GetVersion and GrabVersion turn an update file name
 * into a Version, and ForceCopy moves a downloaded update into the updates folder, writes an
 * access file beside it and purges older updates.
 */
using System;
using System.Linq;
using System.Text;
using TemplateObjet.Interfaces;
using IOLicence;
using RepCommon;
using TemplateObjet.ParamsControl;
using RepGestionBase;
using RepGestionBase.Replication;
using System.IO;
using NetworkLayer;
using NetworkLayer.Utilitaires;
using ICSharpCode.SharpZipLib.Zip;
using RepGestionSQL;
using System.Diagnostics.Contracts;
using System.Collections.Specialized;

namespace RepDaemon.Utilitaires
{
    public class GestionMiseAJour
    {
        /// <summary>
        /// Adresse du contrôle des versions.
        /// </summary>
        public static string CheckURL = "https://updates.example/check.php";

        /// <summary>
        /// Adresses du téléchargement d'une version et de la suivante (RepDaemon.DownloadUpdate,
        /// AutoDownloadUpdates).
        /// </summary>
        public static string DownloadURL = "https://updates.example/download.php", NextURL = "https://updates.example/next.php";

        /// <summary>
        /// Result of IsMiseAjour: IsMajExiste means the service offers a newer version, IsMaj means
        /// a stored wanted version is due and newer, and VersionToInstall holds the file name to
        /// use.
        /// </summary>
        public class InfoMiseAJour
        {
            public bool IsMaj = false;
            public bool IsMajExiste = false;
            public string VersionToInstall = "";

            public ParamMajPolaris ParamMajPolaris = null;
            
            public Version NextVersion = null;
            public Version WantedVer = null;
        }
        public InfoMiseAJour IsMiseAjour(ContexteMetier ContexteMetier)
        {
            InfoMiseAJour result = new InfoMiseAJour();

            NameValueCollection reqparm = new NameValueCollection();
            // The current version is sent in four parts together with the licence identity;
            // testing mode adds a flag.
            reqparm.Add("cur", LoadResources.LoadPack.ProductVersion.ToString(4));
            reqparm.Add("licence", ContexteMetier.IOLicence.LicenceID);
            reqparm.Add("pass", ContexteMetier.IOLicence.Passphrase);
            if (ContexteMetier.TestingMode)
            {
                reqparm.Add("testing", "1");
            }
            using (HttpClient wc = new HttpClient()) {
                try
                {
                    // The response body is decoded as UTF-8 and kept as a file name. On failure it
                    // stays empty, which GetVersion turns into null, so no update is flagged.
                    result.VersionToInstall = System.Text.Encoding.UTF8.GetString(wc.UploadValues(CheckURL, "POST", reqparm));
                }
                catch (Exception e)
                {
                    result.VersionToInstall = "";
                    ContexteMetier.Logs.Warning(e);
                }
            }

            string xml = "";
            // If several rows match, the last one read wins; if none match, the string stays empty
            // and the stored setting is skipped.
            ContexteMetier.SQLReader("SELECT data_value FROM internaldatas WHERE data_name = 'POLARIS_UPDATE'", delegate (SQLReaderResult data)
            {
                xml = data.DataReader.GetString(0);
            });
            result.NextVersion = GetVersion(result.VersionToInstall);
            if (result.NextVersion != null && LoadResources.LoadPack.ProductVersion < result.NextVersion)
            {
                result.IsMajExiste = true;
            }

            if (xml != "")
            {
                result.ParamMajPolaris = TemplateObjet.SerializableXml<ParamMajPolaris>.LoadFromXML(xml);
                // Vérifie aussi la date de mise à jour
                if (result.ParamMajPolaris != null && result.ParamMajPolaris.VersionWanted != null)
                {
                    // The wanted version applies only once its date is reached and only if it is
                    // newer than the running version; it then replaces the service's answer.
                    if (result.ParamMajPolaris.DateWanted <= System.DateTime.UtcNow)
                    {
                        result.WantedVer = GetVersion(result.ParamMajPolaris.VersionWanted);
                        if (result.WantedVer != null && LoadResources.LoadPack.ProductVersion < result.WantedVer)
                        {
                            result.VersionToInstall = result.ParamMajPolaris.VersionWanted;
                            result.IsMaj = true;
                        }
                    }
                }
            }


            return result;
        }


        /// <summary>
        /// Returns null instead of throwing when the name cannot be parsed; for example, an empty
        /// name fails in both branches of GrabVersion.
        /// </summary>
        public static Version GetVersion(string File)
        {
            try
            {
                return Version.Parse(GrabVersion(File));
            }
            catch {
                return null;
            }
        }

        /// <summary>
        /// Overwrites a file named after the lowercased path plus .acl, whose rules let everyone
        /// read the update.
        /// </summary>
        public static void PrepareACLForUpdate(string filename)
        {
            using (StreamWriter stream = new StreamWriter(filename.ToLower() + ".acl", false))
            {
                stream.WriteLine("order deny,allow");
                stream.WriteLine("allow read from all");
            }
        }

        /// <summary>
        /// Drops the first eight characters of the lowercased file name without checking them, then
        /// removes .zip and .acl; for example, that prefix followed by 1.2.3.4.zip gives 1.2.3.4.
        /// If FileInfo rejects the path, the same steps run on the raw string.
        /// </summary>
        public static string GrabVersion(string FileName) {
            try
            {
                return new FileInfo(FileName).Name.ToLower().Substring("polaris_".Length).Replace(".zip", "").Replace(".acl", "");
            }
            catch {
                return (FileName.ToLower().Substring("polaris_".Length).Replace(".zip", "").Replace(".acl", ""));
            }
        }

        public static void ForceCopy(RepDaemon parentDaemon, TemplateObjet.ProgressTraitment traitment, string FileToInstall)
        {
            string currentZonePath = parentDaemon.Config.ZonePath;
            // ZonePath is joined by plain concatenation, so it must end with a directory
            // separator.
            string nextFileInstallUpdate = currentZonePath + "next-update" + Path.DirectorySeparatorChar + FileToInstall;

            // The file is downloaded only if it is not already present in next-update.
            if (!File.Exists(nextFileInstallUpdate))
            {
                traitment.Logs.Info("Téléchargement de la mise à jour {0}", FileToInstall);
                parentDaemon.DownloadUpdate(traitment, FileToInstall);
                PrepareACLForUpdate(nextFileInstallUpdate);
            }
            // File.Move throws if the target file already exists in updates.
            File.Move(nextFileInstallUpdate, currentZonePath + "updates" + Path.DirectorySeparatorChar + FileToInstall);
            PrepareACLForUpdate(currentZonePath + "updates" + Path.DirectorySeparatorChar + FileToInstall);

            // Older updates are purged, relative to the running version, only after the move.
            parentDaemon.PurgesUpdates(traitment, LoadResources.LoadPack.ProductVersion);
        }
    }
}
