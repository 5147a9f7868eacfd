/*
 * Talks to the update server over HTTP with WebClient. CheckUpdate asks for the latest release
 * archive name one major version at a time and keeps the first one newer than the running product
 * release. GetFile downloads a named archive into the updates folder under ZonePath and reports
 * progress through the GrabbingFile event, while GetUpdateInfo downloads and deserialises the
 * matching change log. Each method builds its own client, uses the optional proxy and tries to
 * bypass the HTTP cache; GetFile and GetUpdateInfo log failures and return false or null.
 */
using System;
using System.IO;
using System.Collections.Specialized;
using System.Text;
using NetworkLayer.Utilitaires;
using logger;
using IOLicence;
using System.Net;
using System.Net.Cache;
using System.Xml.Serialization;
using RepClient;
using RepClient.RepMessaging;
using TemplateObjet;
using LoadResources;

namespace RepDaemon.Utilitaires
{
    public class UpdateGrabber
    {
        public delegate void GrabbingFileEventHandler(UpdateGrabber Grabber, int PercentDone);
        /// <summary>
        /// Raised from WebClient's progress callback during GetFile with the percentage done; with
        /// no handler attached the progress is dropped.
        /// </summary>
        public event GrabbingFileEventHandler GrabbingFile;

        readonly public ProgressTraitment GrabberTraitment;
        const int _SearchTimeOut = 60;
        private IOLicence.IOLicence _Licence;
        private ULog _Logs;

        /// <summary>
        /// Adresse du serveur des versions.
        /// </summary>
        public static string ServerURL = "https://updates.example/licence-validation/";

        public UpdateGrabber(ProgressTraitment GrabTraitment, ULog Logs, IOLicence.IOLicence Licence)
        {
            GrabberTraitment = GrabTraitment;
            _Licence = Licence;
            _Logs = Logs;
        }

        static string GetCurrentVersion()
        {
            return LoadPack.ProductRelease;
        }

        public string CheckUpdate(VNWURL Proxy)
        {
            string result = "";

            WebClient proxydown = new WebClient();
            if (Proxy != null) proxydown.Proxy = Proxy.CreateProxyFromURL();
            try
            {
                // A failure to set the cache policy is swallowed, and the request then goes out
                // with the client's default policy.
                proxydown.CachePolicy = new RequestCachePolicy(RequestCacheLevel.BypassCache);
            }
            catch { }

            int currentmin = 0;
            // Upper bound of the scan: the licence's release number without its leading "v" when
            // the version-monitor option is present, otherwise 0, e.g. a licence release "v12"
            // gives 12.
            if (_Licence.ContainsAll(IOLicenceOptions.OptionVersionMonitor))
            {
                currentmin = int.Parse(_Licence.Release.Substring("v".Length));
            }


            //Version min étendue
            int min;
            // Lower bound: the product trunk without its "v" for normal trunks ("v11" gives 11),
            // or for unstable and testing builds the part of ProductRelease before the first dot
            // ("11.3.2" gives 11).
            if (LoadPack.ProductTrunk != "unstable" && LoadPack.ProductTrunk != "testing")
            {
                min = int.Parse(LoadPack.ProductTrunk.Substring("v".Length));
            }
            else
            {
                min = int.Parse(LoadPack.ProductRelease.Substring(0, LoadPack.ProductRelease.IndexOf('.')));
            }

            int curhmin = min;
            // Each pass asks the server for the release of major version curhmin. With min 11 and
            // currentmin 12 it asks for 11; if that is not newer than ProductRelease, 11 < 12, so
            // it asks for 12; if that is still not newer, it stops with an empty result. With
            // currentmin 0, only min is asked.
            while (result == string.Empty)
            {
                NameValueCollection Parms = new NameValueCollection();
                Parms.Add("v", curhmin.ToString());
                Parms.Add("a", "info");

                if (LoadPack.GetUnstable())
                {
                    Parms.Add("u", "1");
                }

                string reponse = Encoding.UTF8.GetString(proxydown.UploadValues(ServerURL + "releases.php", "POST", Parms));

                // A reply of NONE, in any case, ends the scan with an empty string.
                if (reponse.ToUpper() == "NONE") break;

                // Strips the file-name prefix and .zip to parse a Version; a reply that does not
                // fit this shape throws out of CheckUpdate.
                string Version = reponse.Substring("polaris_".Length).Replace(".zip", "");
                Version version = new Version(Version);

                // Compares version strings naturally; when the server's version is newer, the raw
                // archive name is returned, not the version.
                if (NaturalComparer.Comp(version.ToString(), LoadPack.ProductRelease) > 0)
                {
                    result = reponse;
                }
                else
                {
                    if (curhmin >= currentmin) break;
                    curhmin++;
                }
            }
            return result;
        }


        public bool GetFile(VNWURL Proxy, RepConfig Configuration, string FileName)
        {
            WebClient proxydown = new WebClient();
            if (Proxy != null) proxydown.Proxy = Proxy.CreateProxyFromURL();
            try
            {
                proxydown.CachePolicy = new RequestCachePolicy(RequestCacheLevel.BypassCache);
            }
            catch { }
            proxydown.DownloadProgressChanged += delegate(object sender, DownloadProgressChangedEventArgs e)
            {
                if (GrabbingFile != null) GrabbingFile(this, e.ProgressPercentage);
            };

            // Final path of the archive; the download goes to a temporary file first and is moved
            // here only once it is complete.
            var destfile = Configuration.ZonePath + "updates" + System.IO.Path.DirectorySeparatorChar + FileName;

            string temp = System.IO.Path.GetTempFileName();

            string query = ServerURL + "releases.php?a=down&file=" + FileName;

            if (LoadPack.GetUnstable())
            {
                query += "&u=1";
            }

            try
            {
                proxydown.DownloadFile(query, temp);

                // File.Move throws when destfile already exists, which the catch below reports as
                // a failed download.
                File.Move(temp, destfile);

                return true; //Téléchargement terminé
            }
            catch (Exception er)
            {
                _Logs.Error(new Exception(LoadPack.Translate("Erreur au téléchargement !"), er));
                return false; //Téléchargement échoué !
            }
        }
        public PolarisUpdatesDescriptions GetUpdateInfo(VNWURL Proxy, RepConfig Configuration, string FileName)
        {
            WebClient proxydown = new WebClient();
            if (Proxy != null) proxydown.Proxy = Proxy.CreateProxyFromURL();
            try
            {
                proxydown.CachePolicy = new RequestCachePolicy(RequestCacheLevel.BypassCache);
            }
            catch { }

            string temp = System.IO.Path.GetTempFileName();

            // The change log name is the archive name with .ChangeLog appended, fetched with
            // action cl.
            string query = ServerURL + "releases.php?a=cl&file=" + FileName + ".ChangeLog";

            if (LoadPack.GetUnstable())
            {
                query += "&u=1";
            }

            try
            {
                proxydown.DownloadFile(query, temp);

                // The change log holds one description, wrapped here in a one-element list; the
                // temporary file is deleted only on success.
                var updList = new PolarisUpdatesDescriptions(new PolarisUpdateDescription[] { SerializableXml<PolarisUpdateDescription>.LoadFromXmlFile(temp) });

                File.Delete(temp);

                return updList;

            }
            catch (Exception er)
            {
                _Logs.Error(new Exception(LoadPack.Translate("Erreur au téléchargement !"), er));
                return null;
            }
        }

        /// <summary>
        /// Same prefix and extension stripping as CheckUpdate, applicable to an archive name it
        /// returns.
        /// </summary>
        public static string GrabVersion(string FileName)
        {
            return FileName.Substring("polaris_".Length).Replace(".zip", "");
        }
    }
}
