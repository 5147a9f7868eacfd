using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using LoadResources;

namespace IOLicence
{
    /// <summary>
    /// Keeper of an installed licence: ties the licence to this machine (ComputerID) and to the
    /// replication unit it runs as (NUR). It is sealed by the licensing service with the
    /// publisher's key; no such key exists here, so a keeper file can be neither sealed nor read,
    /// and the service runs with the empty keeper (NUR 0, no licence).
    /// </summary>
    public class IOLicenceKeeper
    {
        /// <summary>
        /// Number of the replication unit (0: none).
        /// </summary>
        public int NUR { get; private set; }

        /// <summary>
        /// Licence the keeper belongs to (null: none).
        /// </summary>
        public string LicenceID { get; private set; }

        /// <summary>
        /// Machine the keeper was made on ("" : none).
        /// </summary>
        public string ComputerID { get; private set; } = "";

        /// <summary>
        /// The empty keeper of a service that has no licence.
        /// </summary>
        public IOLicenceKeeper()
        {
        }

        /// <summary>
        /// Keeper of this licence on this machine, for this unit.
        /// </summary>
        public IOLicenceKeeper(IOLicence licence, int nur)
        {
            LicenceID = licence.LicenceID;
            NUR = nur;
            ComputerID = GetComputerID();
        }

        /// <summary>
        /// Identifier of this machine, the same at each start: a digest of /etc/machine-id where
        /// it exists, else of the machine name. "" when neither can be read.
        /// </summary>
        public static string GetComputerID()
        {
            string source = null;
            try
            {
                if (File.Exists("/etc/machine-id"))
                    source = File.ReadAllText("/etc/machine-id").Trim();
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
            if (string.IsNullOrEmpty(source))
                source = System.Environment.MachineName;
            if (string.IsNullOrEmpty(source))
                return "";
            using (var sha = SHA1.Create())
                return ToHex(sha.ComputeHash(Encoding.UTF8.GetBytes(source)));
        }

        /// <summary>
        /// Code of this installation that the licensing service asks for before it grants a
        /// licence: the first 16 figures of the machine identifier, in groups of 4.
        /// </summary>
        public string GetMagicNumber()
        {
            string id = ComputerID != "" ? ComputerID : GetComputerID();
            if (id.Length < 16)
                return id;
            return string.Join("-", id.Substring(0, 4), id.Substring(4, 4), id.Substring(8, 4), id.Substring(12, 4));
        }

        /// <summary>
        /// Seal of the keeper. Only the licensing service can compute it, with the publisher's key.
        /// </summary>
        public string GetSign()
        {
            throw new LException("Le sceau du gardien de licence ne peut être calculé : la clé de l'éditeur n'est pas présente");
        }

        /// <summary>
        /// Writes the keeper with its seal. A keeper is only written for a licence that was loaded,
        /// and none can be here.
        /// </summary>
        public void SaveToDisk(string fileName, string sign)
        {
            throw new LException("Le gardien de licence «{0}» ne peut être enregistré : aucune licence n'a pu être chargée", fileName);
        }

        /// <summary>
        /// Reads a keeper file. Its seal can only be checked with the publisher's key, which is not
        /// present: every keeper file is refused.
        /// </summary>
        public static IOLicenceKeeper LoadFromDisk(string fileName)
        {
            throw new LException("Le gardien de licence «{0}» ne peut être chargé : la clé de l'éditeur n'est pas présente", fileName);
        }

        static string ToHex(byte[] bytes)
        {
            var sb = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
                sb.Append(b.ToString("X2"));
            return sb.ToString();
        }
    }
}
