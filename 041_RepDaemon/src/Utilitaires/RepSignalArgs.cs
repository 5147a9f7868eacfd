/*
 * Builds the name/value argument sets a station sends for its signalling actions, from licence,
 * station and environment details captured in the constructor. Each builder adds an action name
 * plus its own fields, and most carry a sign entry. That entry is the uppercase hex MD5 of licence
 * id, NUR, the caller's salt and the passphrase, so it depends only on those four values. The full
 * update and check requests also carry md5, a digest of the station description fields, so a
 * change in any of them changes that value.
 */
using System.Collections.Specialized;
using System.Security.Cryptography;


namespace RepDaemon.Utilitaires
{
    public class RepSignalArgs
    {
        private const string SignalSalt = "SIGNAL_SALT_PLACEHOLDER";

        private string LicenceId;
        private string NUR;
        private string PassPhrase;

        public string LicenceHash;
        private bool IsMaster;
        private string Release;
        private string MachineName;
        private string ListenPort;
        private string Environement;
        private string SGBDM;
        private string LastError;
        private string FrameworkVersion;

        private string B64Cert;

        private int NbMags;

        private int NbTA;

        private long ParamRevision;
        private long FileRevision;


        /// <summary>
        /// Stores the values as given, without checks.
        /// </summary>
        public RepSignalArgs(string LicenceId, string NUR, string LicenceHash, string PassPhrase, bool IsMaster, string Release, string MachineName, string ListenPort, string Environement, string FrameworkVersion, string SGBDM, string LastError,  string Cert, int NbMags, int NbTA, long ParamRevision, long FileRevision)
        {
            this.LicenceId = LicenceId;
            this.NUR = NUR;
            this.PassPhrase = PassPhrase;
            this.LicenceHash = LicenceHash;
            this.IsMaster = IsMaster;
            this.Release = Release;
            this.MachineName = MachineName;
            this.ListenPort = ListenPort;
            this.Environement = Environement;
            this.FrameworkVersion = FrameworkVersion;
            this.SGBDM = SGBDM;
            this.LastError = LastError;
            this.B64Cert = Cert;
            this.NbMags = NbMags;
            this.NbTA = NbTA;
            this.ParamRevision = ParamRevision;
            this.FileRevision = FileRevision;
        }

        /// <summary>
        /// Concatenates, with no separator and in this order: licence hash, 1 or 0 for master,
        /// release, machine, port, environment, framework, SGBDM, certificate and NbMags. Licence
        /// id, NUR, passphrase, last error, NbTA and the revisions are not part of it.
        /// </summary>
        private string GetMd5()
        {
            string md5 = this.LicenceHash;

            if (this.IsMaster)
                md5 += "1";
            else
                md5 += "0";

            md5 = md5 + this.Release + this.MachineName + this.ListenPort + this.Environement + this.FrameworkVersion + this.SGBDM + this.B64Cert + this.NbMags.ToString();

            return GetStringMd5(md5);
        }

        /// <summary>
        /// Hashes the ASCII bytes of Data in one TransformFinalBlock call and returns the 16-byte
        /// result as 32 uppercase hex digits, two per byte.
        /// </summary>
        private static string GetStringMd5(string Data)
        {
            MD5 algo = MD5.Create();
            byte[] data = System.Text.Encoding.ASCII.GetBytes(Data);

            algo.TransformFinalBlock(data, 0, data.Length);
            byte[] hash = algo.Hash;

            string md5 = "";

            for (int i = 0; i < hash.Length; i++)
            {
                md5 += hash[i].ToString("X2");
            }

            return md5;
        }

        /// <summary>
        /// The concatenation order is licence id, NUR, salt, passphrase; changing it changes every
        /// signature.
        /// </summary>
        private void Sign(NameValueCollection Args, string Salt)
        {
            Args.Add("sign", GetStringMd5(this.LicenceId + this.NUR + Salt + this.PassPhrase));
        }

        /// <summary>
        /// Static twin of Sign for builders that have no instance, taking the same four values as
        /// parameters.
        /// </summary>
        private static void Sign(NameValueCollection Args, string Salt, string LicenceId, string Nur, string Passphrase)
        {
            Args.Add("sign", GetStringMd5(LicenceId + Nur + Salt + Passphrase));
        }

        public NameValueCollection GetCheckArgs(string Salt)
        {
            NameValueCollection Args = new NameValueCollection();
            this.Sign(Args, Salt);
            Args.Add("action", "check");
            Args.Add("licence", this.LicenceId);
            Args.Add("nur", this.NUR);
            Args.Add("md5", this.GetMd5());
            Args.Add("err", this.LastError);
            Args.Add("mac", this.MachineName);
            Args.Add("ta", this.NbTA.ToString());
            Args.Add("f", "2");
            // Revisions are sent only by a master and only when non-negative, so a negative value
            // leaves the key out.
            if (this.IsMaster && this.ParamRevision >= 0)
            {
                Args.Add("paramRev", this.ParamRevision.ToString());
            }

            if (this.IsMaster && this.FileRevision >= 0)
            {
                Args.Add("fileRev", this.FileRevision.ToString());
            }

            return Args;
        }

        public NameValueCollection GetUpdateAdressesArgs(string Salt)
        {
            NameValueCollection Args = new NameValueCollection();
            this.Sign(Args, Salt);
            Args.Add("action", "update_addrs");
            Args.Add("licence", this.LicenceId);
            Args.Add("nur", this.NUR);

            return Args;
        }

        /// <summary>
        /// Unlike the other builders, this one adds sign last. The signature covers only licence
        /// id, NUR, salt and passphrase, so this moves the key in the collection but not its value.
        /// licMD5 is sent only by a master.
        /// </summary>
        public NameValueCollection GetArgs(string Salt)
        {
            NameValueCollection Args = new NameValueCollection();
            Args.Add("action", "update");
            Args.Add("licence", this.LicenceId);
            Args.Add("nur", this.NUR);
            if(this.IsMaster)
                Args.Add("licMD5", this.LicenceHash);
            Args.Add("master", System.Convert.ToString(this.IsMaster ? 1 : 0));
            Args.Add("release", this.Release);
            Args.Add("machine", this.MachineName);
            Args.Add("port", this.ListenPort);
            Args.Add("env", this.Environement);
            Args.Add("framework", this.FrameworkVersion);
            Args.Add("sgbdm", this.SGBDM);
            Args.Add("cert", this.B64Cert);
            Args.Add("nbmags", this.NbMags.ToString());
            Args.Add("md5", this.GetMd5());

            this.Sign(Args, Salt);
            return Args;
        }

        /// <summary>
        /// Static so parameters can be sent without building an instance; the signature uses the
        /// licence id, NUR, salt and passphrase passed in.
        /// </summary>
        public static NameValueCollection GetSendParamsArgs(string JsonParams, string LicenceId, string Salt, string Nur, string Passphrase)
        {
            NameValueCollection Args = new NameValueCollection {
                { "action", "setlicenceparams" },
                { "licence", LicenceId},
                { "params", JsonParams },
                { "nur", Nur}};

            Sign(Args, Salt, LicenceId, Nur, Passphrase);

            return Args;
        }

        public NameValueCollection GetDownloadLicenceArgs(string Salt)
        {
            NameValueCollection Args = new NameValueCollection();
            this.Sign(Args, Salt);
            Args.Add("action", "getlicence");
            Args.Add("licence", this.LicenceId);
            Args.Add("nur", this.NUR);

            return Args;
        }

        /// <summary>
        /// Sends LicenceHash as licMD5 whether or not the station is master, unlike GetArgs.
        /// </summary>
        public NameValueCollection GetConfirmLicenceArgs(string Salt)
        {
            NameValueCollection Args = new NameValueCollection();
            this.Sign(Args, Salt);
            Args.Add("action", "confirm-lic");
            Args.Add("licence", this.LicenceId);
            Args.Add("licMD5", this.LicenceHash);
            Args.Add("nur", this.NUR);

            return Args;
        }


        /// <summary>
        /// LastID and LastError are passed as given, apart from the LastError captured at
        /// construction.
        /// </summary>
        public NameValueCollection GetNextMessageArgs(string Salt, string LastID, string LastError)
        {
            NameValueCollection Args = new NameValueCollection();
            this.Sign(Args, Salt);
            Args.Add("action", "nextmessage");
            Args.Add("licence", this.LicenceId);
            Args.Add("nur", this.NUR);
            Args.Add("lastid", LastID);
            Args.Add("lasterr", LastError);

            return Args;
        }

        public NameValueCollection GetPieceJointeArgs(string Salt, string Nopj)
        {
            NameValueCollection Args = new NameValueCollection();
            this.Sign(Args, Salt);
            Args.Add("action", "download");
            Args.Add("licence", this.LicenceId);
            Args.Add("nur", this.NUR);
            Args.Add("nopj", Nopj);

            return Args;
        }

        /// <summary>
        /// Sends Release alongside the uid list and size limit, both passed as given.
        /// </summary>
        public NameValueCollection GetFilesArgs(string Salt, string Uids, string MaxSize)
        {
            NameValueCollection Args = new NameValueCollection();
            this.Sign(Args, Salt);
            Args.Add("action", "getFilesByUid");
            Args.Add("licence", this.LicenceId);
            Args.Add("nur", this.NUR);
            Args.Add("revs", Uids);
            Args.Add("release", this.Release);
            Args.Add("max", MaxSize);

            return Args;
        }
    }
}
