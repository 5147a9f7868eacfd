using System;
using System.Linq;
using System.IO;
using System.Net;

using LoadResources;
using EmbeddedHttpServer.Core;
using EmbeddedHttpServer.Exceptions;
using RepDaemon;

using WebServiceCore.API;
using RepGestionBase.Utilitaire;
using TemplateObjet;

namespace RepDaemon.WebService2.CoreAPI
{
    /// <summary>
    /// Gestion des fichiers disponibles au téléchargement
    /// </summary>
    [PHCAPIDoc("L'API Files permet de gérer le système de fichiers du service de réplication.")]
    public class Files : IPHCAPI
    {
        public Files()
        {
        }

        /// <summary>
        /// Guide de consultation des fichiers
        /// </summary>
        public class Ressource
        {
            [System.ComponentModel.Description("Chemin complet de la ressource")]
            public string Chemin;
            [System.ComponentModel.Description("Nom de la ressource")]
            public string Nom;
            [System.ComponentModel.Description("Taille de la ressource")]
            public long Taille = 0;
            [System.ComponentModel.Description("Date de création de la ressource")]
            public DateTime DateCreation;
            [System.ComponentModel.Description("Date de dernière modification de la ressource")]
            public DateTime DateModification;
            [System.ComponentModel.Description("La ressource est un répertoire et contient d'autres fichiers")]
            public bool Repertoire = false;
            [System.ComponentModel.Description("La ressource est une archive et contient d'autres fichiers")]
            public bool Archive = false;
            [System.ComponentModel.Description("Droits d'accès")]
            public ACLHandler.AccessRight Droits = ACLHandler.AccessRight.None;

            public Ressource()
            {
            }

            /// <summary>
            /// Création de la ressource depuis un nom de fichier
            /// </summary>
            /// <param name="nom_fichier"></param>
            public Ressource(RepDaemon daemon, HttpRequest req, string nom_fichier, string nom_affichage = null)
            {
                this.Chemin = nom_fichier;
                if (this.Chemin.StartsWith(daemon.Config.ZonePath))
                {
                    this.Chemin = this.Chemin.Substring(daemon.Config.ZonePath.Length);
                }
                this.Chemin = this.Chemin.Replace("\\", "/");

                if (nom_affichage == null)
                {
                    this.Nom = Path.GetFileName(nom_fichier);
                }
                else
                {
                    this.Nom = nom_affichage;
                }

                FileInfo fi = new FileInfo(nom_fichier);
                if (fi != null)
                {
                    this.Repertoire = (fi.Attributes & FileAttributes.Directory) > 0;
                    this.DateCreation = fi.CreationTimeUtc;
                    this.DateModification = fi.LastWriteTimeUtc;
                    if (!this.Repertoire)
                    {
                        this.Taille = fi.Length;
                    }
                }
                if (!Repertoire)
                {
                    this.Archive = Files.IsZip(nom_fichier);
                }

                this.Droits = Files.CheckACL(daemon, req, nom_fichier);
            }
        }

        static string[] _DownloadZones = { "archives", "backups" , "logs"}; /* pas tous les dossiers sont accessibles au téléchargement */

        /// <summary>
        /// Complète la liste des ressources avec le contenu d'un répertoire (mode récursif)
        /// </summary>
        /// <param name="liste"></param>
        /// <param name="daemon"></param>
        /// <param name="request"></param>
        /// <param name="chemin"></param>
        /// <param name="recursif"></param>
        /// <param name="includeWithoutRights"></param>
        void CompleteResourceListWithDirectory(System.Collections.Generic.List<Ressource> liste, RepDaemon daemon, HttpRequest request, string chemin, bool recursif, bool includeWithoutRights)
        {
            foreach (string s in Directory.GetDirectories(chemin))
            {
                liste.Add(new Ressource(daemon, request, s));
                if (recursif)
                {
                    this.CompleteResourceListWithDirectory(liste, daemon, request, s, recursif, includeWithoutRights);
                }
            }
            foreach (string s in Directory.GetFiles(chemin))
            {
                if (!s.EndsWith(".acl"))
                {
                    Ressource r = new Ressource(daemon, request, s);
                    if (includeWithoutRights || (r.Droits & ACLHandler.AccessRight.Read) > 0)
                    {
                        liste.Add(r);
                    }
                }
            }
        }

        void GrantAll(System.Collections.Generic.List<Ressource> liste)
        {
            foreach (Ressource r in liste)
            {
                r.Droits = ACLHandler.AccessRight.ReadWriteDelete;
            }
        }

        /// <summary>
        /// Liste les fichiers disponibles sur le service de réplication, dans le répertoire de téléchargement.
        /// </summary>
        /// <param name="chemin">Chemin d'accès</param>
        /// <param name="recursif">Vrai pour obtenir la liste complète des fichiers et répertoires</param>
        /// <returns></returns>
        [PHCAPIMethodDoc("Affiche les fichiers disponibles au téléchargement")]
        [PHCAPI("ID")]
        public System.Collections.Generic.IEnumerable<Ressource> List(WebServiceSession session, RepDaemon daemon, HttpResponse response, [PHCAPIParamDoc("Chemin d'accès", false)] string chemin = "", [PHCAPIParamDoc("Vrai pour obtenir la liste complète des fichiers et répertoires", false)] bool recursif = false)
        {
            WebServiceSessionProfil profil = session as WebServiceSessionProfil;
            bool full_ac = (profil != null && profil.MaintenanceLevelAccess >= 3 && profil.IsProfil && profil.MaintenanceSessionId != "");
            
            chemin = CleanFilename(chemin).Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
            string realpath = Path.Combine(daemon.Config.ZonePath, chemin);

            if (realpath == daemon.Config.ZonePath)
            {
                /* On liste les zones téléchargeables */
                System.Collections.Generic.List<Ressource> l = new System.Collections.Generic.List<Ressource>();
                foreach (string z in _DownloadZones)
                {
                    string zonepath = Path.Combine(daemon.Config.ZonePath, z);
                    l.Add(new Ressource(daemon, response.Request, zonepath, NomAffichage(response.Request, z)));
                    if (recursif)
                    {
                        this.CompleteResourceListWithDirectory(l, daemon, response.Request, zonepath, true, full_ac);
                    }
                }
                return l;
            }
            else
            {
                if (!realpath.StartsWith(daemon.Config.ZonePath) || !IsInsideZone(daemon, realpath))
                {
                    throw new FileNotFoundException();
                }
                /* Les ressources disponibles sont réduites aux zones disponibles en téléchargement */
                bool zoneTelechargeable = false;
                foreach (string zn in _DownloadZones)
                {
                    string zp = Path.GetFullPath(Path.Combine(daemon.Config.ZonePath, zn));
                    string s = zp + System.IO.Path.DirectorySeparatorChar.ToString();
                    string full = Path.GetFullPath(realpath);
                    if (full == zp || full.StartsWith(s))
                    {
                        zoneTelechargeable = true;
                        break;
                    }
                }
                if (!zoneTelechargeable)
                {
                    throw new FileNotFoundException();
                }

                if (Directory.Exists(realpath))
                {
                    /* retourner la liste des fichiers et répertoires de ce répertoire */
                    System.Collections.Generic.List<Ressource> l = new System.Collections.Generic.List<Ressource>();
                    this.CompleteResourceListWithDirectory(l, daemon, response.Request, realpath, recursif, full_ac);
                    return l;
                }
                else
                if (File.Exists(realpath))
                {
                    /* retourner l'unique fichier */
                    return new System.Collections.Generic.List<Ressource>() { new Ressource(daemon, response.Request, realpath) };
                }
            }

            throw new System.IO.FileNotFoundException();
        }

        /// <summary>
        /// Calcul la taille d'un fichier
        /// </summary>
        /// <param name="file">Nom du fichier</param>
        /// <param name="zeroIfNotFound">Renvoi 0 si le fichier n'existe pas plutôt qu'une erreur</param>
        /// <returns>Taille du fichier</returns>
        [PHCAPI]
        [PHCAPIMethodDoc("Fournit la taille du fichier spécifié.", result_description: "Taille du fichier")]
        public static long FileSize(RepDaemon daemon, HttpResponse response, [PHCAPIParamDoc("Nom du fichier", false)] string file, [PHCAPIParamDoc("Renvoi 0 si le fichier n'existe pas plutôt qu'une erreur", false)] bool zeroIfNotFound = false)
        {
            try
            {
                if (zeroIfNotFound)
                {
                    /* On vérifie l'existence du fichier sous-jacent, sans entrainer la levée d'une exception */
                    if (!File.Exists(GetRealPathToFile(daemon, CleanFilename(file))))
                        return 0;
                }
                /* On vérifie que le fichier existe, et qu'on a le droit de le lire */
                using (Stream stream = File.Open(CheckAccessFile(daemon, response.Request, file, FileAccess.Read), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    return stream.Length;
                }
            }
            catch (HttpErrorException exc)
            {
                if (exc.ErrorCode == HttpStatusCode.NotFound & zeroIfNotFound)
                {
                    return 0;
                }
                throw;
            }
        }

        /// <summary>
        /// Supprime un fichier
        /// </summary>
        /// <param name="file">Nom du fichier</param>
        [PHCAPI]
        [PHCAPIMethodDoc("Détruit le fichier spécifié s'il existe, sinon renvoi 404.")]
        public static void Delete(RepDaemon daemon, ProgressTraitment tt, HttpResponse response, [PHCAPIParamDoc("Nom du fichier", false)] string file)
        {
            using (tt.LogDoing("suppression{0} du fichier {1}", response.Request.IsProxy ? " [via proxy]" : "", file))
            {
                /* On vérifie que ce fichier existe bien, sinon on signale 404 */
                string tdf = CheckAccessFile(daemon, response.Request, file, ACLHandler.AccessRight.Delete);
                /* on supprime le fichier */
                File.Delete(tdf);
                /* on supprime les fichiers de controle d'accès */
                File.Delete(tdf + ".acl");
            }
        }

        /// <summary>
        /// Téléchargement d'un fichier en utilisant une méthode basée sur la réception d'un message approprié
        /// </summary>
        /// <param name="file">Chemin d'accès du fichier sur le serveur</param>
        [PHCAPI]
        [PHCAPIMethodDoc("Obtient le fichier présent sur le service de réplication", result_description: "Nom du fichier sur le serveur")]
        public static void Download(RepDaemon daemon, ProgressTraitment tt, HttpResponse response, [PHCAPIParamDoc("Nom du fichier", false)] string file)
        {           
            using (tt.LogDoing("Téléchargement{0} du fichier {1}", response.Request.IsProxy ? " [via proxy]" : "", file))
            {
                /* on vérifie que ce fichier existe bien, sinon on signale 404 */
                string tdf = CheckAccessFile(daemon, response.Request, file, FileAccess.Read);
                /* on téléverse le fichier tel quel */
                response.SetContentDisposition(Path.GetFileName(file));
                response.ConfigureResponseFile(tdf, null, HttpStatusCode.OK);
            }
        }
        
        /// <summary>
        /// Renvoi une chaîne correspondant à un nom de fichier temporaire
        /// </summary>
        /// <returns></returns>
        [PHCAPI]
        [PHCAPIMethodDoc("Renvoi un nom de fichier temporaire unique", result_description: "Nom du fichier temporaire à utiliser sur le serveur")]
        public static string GetTmpFilename()
        {
            System.Text.StringBuilder stb = new System.Text.StringBuilder();
            stb.Append("/xfers/tmp/");
            stb.Append(DateTime.UtcNow.Ticks);
            stb.Append("-");
            stb.Append(Guid.NewGuid().ToString("D"));
            return stb.ToString();
        }

        /// <summary>
        /// Téléversement d'un fichier en utilisant une méthode basée sur la réception d'un message approprié
        /// </summary>
        /// <param name="file">Chemin d'accès du fichier sur le serveur</param>
        /// <param name="startAt">Complète le fichier à partir de cette position</param>
        /// <param name="expectedSize">Précise la taille du fichier, en octets, qui va être envoyé au serveur</param>
        /// <returns>Nom du fichier sur le serveur</returns>
        [PHCAPIMethodDoc("Procède au téléversement du fichier de votre poste vers le service de réplication.", comments: "Il est nécessaire d'être connecté pour procéder à l'envoi d'un fichier. Pour créer un fichier, appeler cette méthode en ne spécifiant aucun nom de fichier. " +
            "Spécifiez les données dans le corps de la requête.", result_description: "Nom du fichier sur le serveur")]
        [PHCAPI]
        public static string Upload(ProgressTraitment uploadTraitment, RepDaemon daemon, HttpResponse response, WebServiceSession session, [PHCAPIParamDoc("Nom du fichier", false)] string file = null, [PHCAPIParamDoc("Complète le fichier à partir de cette position", false)] long startAt = 0, [PHCAPIParamDoc("Précise la taille du fichier, en octets, qui va être envoyé au serveur", false)] long expectedSize = 0)
        {
            HttpRequest request = response.Request;
#if DEBUG
            request.Logs.Debug("Upload(file={0}, startAt={1}, expectedSize={2})", file, startAt, expectedSize);
#endif
            if (file == null || file == "")
            {
                file = GetTmpFilename();
            }

            /* On normalise le nom du fichier */
            file = CleanFilename(file);
            if (!file.StartsWith("/"))
            {
                file = "/" + file;
            }
            if (!file.StartsWith("/xfers/"))
            {
                file = "/xfers" + file;
            }

            /* On vérifie que l'on a les droits d'écrire sur ce fichier */
            string true_destination_filename = CheckAccessFile(daemon, request, file, FileAccess.Write);
#if DEBUG
            request.Logs.Debug("upload true filename = {0}", true_destination_filename);
#endif
            bool fichier_existe_deja = File.Exists(true_destination_filename);
            /* S'il n'existe pas, créer le répertoire et écrire le fichier d'autorisations */
            if (!(fichier_existe_deja))
            {
                string rep = Path.GetDirectoryName(true_destination_filename);
                if (!System.IO.Directory.Exists(rep))
                {
                    System.IO.Directory.CreateDirectory(rep);
                }
                using (StreamWriter writer = new StreamWriter(true_destination_filename + ".acl"))
                {
                    writer.WriteLine("order deny,allow");
                    writer.WriteLine("allow all from localhost"); // l'accès est toujours autorisé en IP dans la machine elle-même
                    if (session != null)
                    {
                        writer.WriteLine("allow all for " + session.UnifiedID);
                    }
                }
                File.Create(true_destination_filename).Close();
            }

            using (Stream writeStream = File.Open(true_destination_filename, (startAt == 0) ? FileMode.Create : FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
            {
#if DEBUG
                request.Logs.Debug("File.Open({0})", DateTime.UtcNow.Ticks);
#endif
                if (startAt > 0)
                {
                    if (startAt > writeStream.Length)
                    {
                        throw new LException("La ressource présente sur le serveur est d'une taille inférieure à la position de reprise, ce qui est interdit");
                    }
                    writeStream.Seek(startAt, SeekOrigin.Begin);
                }

                using (uploadTraitment.Doing("téléversement du fichier {0}", file))
                {
                    System.IO.Stream readStream = request.RequestBodyStream;
                    if (readStream != null)
                    {
                        uploadTraitment.Copy(readStream, writeStream, request.ContentLength, 128 * 1024, startAt, expectedSize, true);
                    }
                }
            }

            return file;
        }

        public static bool IsZip(string nom_fichier)
        {
            if (File.Exists(nom_fichier))
            {
                using (FileStream fr = File.Open(nom_fichier, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    if (fr.Length > 4)
                    {
                        byte[] bytes = new byte[4];
                        if (fr.Read(bytes, 0, bytes.Length) == bytes.Length)
                        {
                            if (bytes[0] == 'P' && bytes[1] == 'K')
                            {
                                if ((bytes[2] == 0x03 && bytes[3] == 0x04)
                                    || (bytes[2] == 0x05 && bytes[3] == 0x06)
                                    || (bytes[2] == 0x07 && bytes[3] == 0x08))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        public static string NomAffichage(HttpRequest request, string zone)
        {
            switch (zone)
            {
                case "backups":
                    return "Sauvegardes de base de données";
                case "logs":
                    return "Journaux";
                case "audit-nf525":
                    return "Journaux des évènements techniques";
                case "archives":
                    return "Archives";
                default:
                    return zone;
            }
        }

        public static string InZip(string nom_fichier)
        {
            System.Collections.Generic.Stack<string> fichiers = new System.Collections.Generic.Stack<string>();
            for (string f = nom_fichier; f != null && f.Length > 0; f = Path.GetDirectoryName(f))
            {
                if (f != "")
                {
                    fichiers.Push(Path.GetFileName(f));
                }
            }
            if (fichiers.Count > 0)
            {
                string segment = Path.GetPathRoot(nom_fichier);
                while (Directory.Exists(segment) && fichiers.Count > 0)
                {
                    segment = Path.Combine(segment, fichiers.Pop());
                }
                if (File.Exists(segment))
                {
                    if (IsZip(segment))
                    {
                        return segment;
                    }
                }
            }
            return null;
        }

        private static string CleanFilename(string filename)
        {
            filename = filename.Replace('\\', '/');
            if (filename.StartsWith("./"))
            {
                filename = filename.Substring(2);
            }
            if (filename.StartsWith("/"))
            {
                filename = filename.Substring(1);
            }
            filename = filename.Replace("/../", "");
            filename = filename.Replace("/~/", "");
            // retirer les "//"
            string oldfilename = "";
            while (oldfilename != filename)
            {
                oldfilename = filename;
                filename = filename.Replace("//", "/");
            }

            return filename;
        }

        private static ACLHandler.AccessRight CheckACL(RepDaemon daemon, HttpRequest request, string realFilename)
        {
            ACLHandler acl = null;

            /* On vérifie qu'il y a des ACL */
            string acl_filename = realFilename + ".acl";
            if (File.Exists(acl_filename))
            {
                acl = new ACLHandler();
                acl.LoadFrom(acl_filename);
            }
            else
            if (realFilename.StartsWith(Path.Combine(daemon.Config.ZonePath, "backups")))
            {
                acl = new ACLHandler().AllowAllForAdmin(); 
            }
            else
            if (realFilename.StartsWith(Path.Combine(daemon.Config.ZonePath, "archives"))
             || realFilename.StartsWith(Path.Combine(daemon.Config.ZonePath, "audit-nf525"))
             || realFilename.StartsWith(Path.Combine(daemon.Config.ZonePath, "logs")))
            {
                acl = new ACLHandler().AllowFor(ACLHandler.AccessRight.Read, "user:16384");
            }

            if (acl != null)
            {
                return acl.WhatCanIDo(request.RemoteEndpoint.Address, (request.Session as WebServiceSession)?.UnifiedID);
            }
            return ACLHandler.AccessRight.None;
        }

        private static string CheckAccessFile(RepDaemon daemon, HttpRequest request, string filename, FileAccess rightsWanted)
        {
            ACLHandler.AccessRight accessRightWanted = ACLHandler.AccessRight.None;
            switch (rightsWanted)
            {
                case FileAccess.Read:
                    accessRightWanted = ACLHandler.AccessRight.Read;
                    break;
                case FileAccess.ReadWrite:
                    accessRightWanted = ACLHandler.AccessRight.ReadAndWrite;
                    break;
                case FileAccess.Write:
                    accessRightWanted = ACLHandler.AccessRight.Write;
                    break;
            }
            return CheckAccessFile(daemon, request, filename, accessRightWanted);
        }

        private static string CheckAccessFile(RepDaemon daemon, HttpRequest request, string filename, ACLHandler.AccessRight rightsWanted)
        {
            /* On nettoie le nom de fichier */
            filename = CleanFilename(filename);

            /* On obtient le nom réel sur le disque */
            string true_filename = GetRealPathToFile(daemon, filename);
            if (true_filename.EndsWith(".acl"))
            {
                request.Logs.Warning("Tentative d'accès au fichier {0}", true_filename + ".acl");
                throw new HttpErrorException(HttpStatusCode.Forbidden);
            }
            
            if (Path.GetFileName(true_filename) == "")
            {
                /* Tentative d'accès à la racine du répertoire */
                request.Logs.Warning("Tentative d'accès au fichier règlementé racine {0}", true_filename);
                throw new HttpErrorException(HttpStatusCode.NotFound);
            }

            /* Ecriture ? pas besoin que le fichier existe pour vérifier les droits */
            if ((rightsWanted & ACLHandler.AccessRight.Write) == 0)
            {
                /* On vérifie que le fichier existe */
                if (!(File.Exists(true_filename)))
                {
                    request.Logs.Info("Fichier /{0} non trouvé !", filename);
                    throw new HttpErrorException(HttpStatusCode.NotFound);
                }
            }

            if (File.Exists(true_filename))
            {
                /* On vérifie les autorisations d'accès */
                if ((CheckACL(daemon, request, true_filename) & rightsWanted) != rightsWanted)
                {
                    request.Logs.Warning("Accès au fichier {0} non autorisé par les ACL", true_filename);
                    throw new HttpErrorException(HttpStatusCode.Forbidden);
                }
            }

            return true_filename;
        }

        /// <summary>
        /// renvoi le chemin réel d'un fichier
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        private static string GetRealPathToFile(RepDaemon daemon, string filename)
        {
            string real = Path.Combine(daemon.Config.ZonePath, CleanFilename(filename));
            if (!IsInsideZone(daemon, real))
            {
                throw new HttpErrorException(HttpStatusCode.NotFound);
            }
            return real;
        }

        /// <summary>
        /// Indique si le chemin, une fois résolu, reste dans le répertoire des zones
        /// </summary>
        private static bool IsInsideZone(RepDaemon daemon, string path)
        {
            string zone = daemon.Config.ZonePath;
            string root = Path.GetFullPath(string.IsNullOrEmpty(zone) ? "." : zone).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
    }
}
