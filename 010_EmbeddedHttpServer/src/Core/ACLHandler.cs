namespace EmbeddedHttpServer.Core
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;

    /// <summary>
    /// Droits d'accès à un fichier, rangés à côté de lui dans un fichier « .acl » de la forme :
    /// <code>
    /// order deny,allow
    /// allow read from all
    /// allow all from localhost
    /// allow read,write for user:16384
    /// deny delete for service:12
    /// </code>
    /// Les droits sont read, write, delete ou all ; « from » désigne l'adresse de l'appelant (all, localhost ou une
    /// adresse IP), « for » son identifiant unifié (ou all). Rien n'est permis par défaut ; avec « order deny,allow »
    /// (par défaut) les autorisations l'emportent sur les refus, avec « order allow,deny » les refus l'emportent.
    /// </summary>
    public class ACLHandler
    {
        /// <summary>
        /// Droits d'accès
        /// </summary>
        [Flags]
        public enum AccessRight
        {
            None = 0,
            Read = 1,
            Write = 2,
            Delete = 4,
            ReadAndWrite = Read | Write,
            ReadWriteDelete = Read | Write | Delete
        }

        /// <summary>
        /// Identifiant unifié de l'administrateur
        /// </summary>
        public const string ADMIN_UNIFIED_ID = "user:16384";

        private readonly List<string> _Lines = new List<string>();

        /// <summary>
        /// Droits d'accès du fichier donné, lus dans son fichier « .acl » (aucun droit s'il n'existe pas)
        /// </summary>
        public static ACLHandler LoadForFile(string filename)
        {
            var acl = new ACLHandler();
            if (File.Exists(filename + ".acl"))
            {
                acl.LoadFrom(filename + ".acl");
            }
            return acl;
        }

        /// <summary>
        /// Ajoute les lignes d'un fichier de droits
        /// </summary>
        public ACLHandler LoadFrom(string aclFilename)
        {
            foreach (string line in File.ReadAllLines(aclFilename))
            {
                AppendLine(line);
            }
            return this;
        }

        /// <summary>
        /// Ajoute une ligne de droits
        /// </summary>
        public ACLHandler AppendLine(string line)
        {
            if (!string.IsNullOrWhiteSpace(line))
            {
                _Lines.Add(line.Trim());
            }
            return this;
        }

        /// <summary>
        /// Autorise des droits pour un identifiant unifié
        /// </summary>
        public ACLHandler AllowFor(AccessRight rights, string unifiedId)
        {
            var words = new List<string>();
            if (rights == AccessRight.ReadWriteDelete)
            {
                words.Add("all");
            }
            else
            {
                foreach (AccessRight r in new[] { AccessRight.Read, AccessRight.Write, AccessRight.Delete })
                {
                    if ((rights & r) == r)
                    {
                        words.Add(r.ToString().ToLowerInvariant());
                    }
                }
            }
            return words.Count == 0 ? this : AppendLine("allow " + string.Join(",", words) + " for " + unifiedId);
        }

        /// <summary>
        /// Autorise tout à l'administrateur
        /// </summary>
        public ACLHandler AllowAllForAdmin()
        {
            return AllowFor(AccessRight.ReadWriteDelete, ADMIN_UNIFIED_ID);
        }

        /// <summary>
        /// Enregistre les droits dans un fichier de droits
        /// </summary>
        public void SaveTo(string aclFilename)
        {
            File.WriteAllLines(aclFilename, _Lines);
        }

        /// <summary>
        /// Enregistre les droits du fichier donné dans son fichier « .acl »
        /// </summary>
        public void SaveForFile(string filename)
        {
            SaveTo(filename + ".acl");
        }

        /// <summary>
        /// Enregistre les droits du fichier donné dans son fichier « .acl »
        /// </summary>
        public void ApplyForFile(string filename)
        {
            SaveForFile(filename);
        }

        /// <summary>
        /// Droits accordés à un appelant d'après son adresse et son identifiant unifié
        /// </summary>
        public AccessRight WhatCanIDo(IPAddress address, string unifiedId)
        {
            bool denyWins = false;
            AccessRight allowed = AccessRight.None;
            AccessRight denied = AccessRight.None;

            foreach (string line in _Lines)
            {
                string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length >= 2 && words[0].Equals("order", StringComparison.OrdinalIgnoreCase))
                {
                    denyWins = string.Join("", words.Skip(1)).Replace(" ", "").Equals("allow,deny", StringComparison.OrdinalIgnoreCase);
                    continue;
                }
                if (words.Length != 4)
                {
                    continue;
                }

                bool allow = words[0].Equals("allow", StringComparison.OrdinalIgnoreCase);
                if (!allow && !words[0].Equals("deny", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                if (!Matches(words[2], words[3], address, unifiedId))
                {
                    continue;
                }

                AccessRight rights = ParseRights(words[1]);
                if (allow)
                {
                    allowed |= rights;
                }
                else
                {
                    denied |= rights;
                }
            }

            return denyWins ? allowed & ~denied : allowed;
        }

        private static AccessRight ParseRights(string words)
        {
            AccessRight rights = AccessRight.None;
            foreach (string word in words.ToLowerInvariant().Split(','))
            {
                switch (word)
                {
                    case "read": rights |= AccessRight.Read; break;
                    case "write": rights |= AccessRight.Write; break;
                    case "delete": rights |= AccessRight.Delete; break;
                    case "all": rights |= AccessRight.ReadWriteDelete; break;
                }
            }
            return rights;
        }

        private static bool Matches(string kind, string who, IPAddress address, string unifiedId)
        {
            if (who.Equals("all", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            if (kind.Equals("from", StringComparison.OrdinalIgnoreCase))
            {
                if (address == null)
                {
                    return false;
                }
                if (who.Equals("localhost", StringComparison.OrdinalIgnoreCase))
                {
                    return IPAddress.IsLoopback(address);
                }
                return IPAddress.TryParse(who, out IPAddress ip) && ip.Equals(address);
            }
            if (kind.Equals("for", StringComparison.OrdinalIgnoreCase))
            {
                return unifiedId != null && who.Equals(unifiedId, StringComparison.OrdinalIgnoreCase);
            }
            return false;
        }
    }
}
