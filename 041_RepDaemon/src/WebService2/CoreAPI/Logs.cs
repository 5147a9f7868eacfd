/*
 * Serves the daemon's logs through static web API methods. It reads, filters, pages and downloads
 * the text log and the NF525 audit trail, records signed audit entries, and accepts log lines and
 * audit archive chunks pushed by peer services. The text-log readers (View, ViewJSON, Download)
 * open a ULogReader over one NUR and a date range that runs from the start of the first day to the
 * last millisecond of the last day. They then filter each parsed line and either stream it or
 * collect it. The audit readers get trail streams from daemon.Logs.NF525.Extraction through a
 * callback. Peers replicate through two handshake pairs: RetrieveNF525JetPosition and
 * PropagateNF525 for audit archives, and RetrievePosition and Propagate for log lines. The only
 * static state is the public key that AuditNF525 loads once and caches.
 */
using EmbeddedHttpServer.Core;
using logger;
using LoadResources;
using logger.Chiffrement;
using RepCommon;
using RepGestionBase;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using TemplateObjet;
using TemplateObjet.API;
using WebServiceCore.API;

namespace RepDaemon.WebService2.CoreAPI
{
    /// <summary>
    /// Classe API fournissant l'interrogation des journaux de traces de TALDABEX
    /// </summary>
    [PHCAPIDoc("L'API Logs permet de gérer tout ce qui est relatif au système de journalisation")]
    public class Logs : IPHCAPI
    {
        /// <summary>
        /// Clé publique de vérification des signatures de la piste d'audit
        /// </summary>
        internal static AsymmetricAlgorithm _PubKey;

        #region : Résultats 

        /// <summary>
        /// Liste exposant les NUR gérés
        /// </summary>
        public class LogsList
        {
            /// <summary>
            /// La liste des NUR
            /// </summary>
            public List<RepDaemon.NUR> NURs;
        }

        /// <summary>
        /// Information décrivant une ligne en erreur lors d'une lecture du journal
        /// </summary>
        public class LigneEnErreur
        {
            /// <summary>
            /// La ligne d'origine qui a fait planté le logeur
            /// </summary>
            public string Ligne;

            /// <summary>
            /// Le message d'erreur associé à la tentative de lecture
            /// </summary>
            public string Message;

            /// <summary>
            /// Erreur : le niveau d'erreur associé à cette ligne 
            /// (system:ID=UnknowErrorID)
            /// </summary>
            public int Erreur = 3; // system:ID=UnknowErrorID
        }

        /// <summary>
        /// Information décrivant une ligne d'audit
        /// </summary>
        public class LigneAudit
        {
            /// <summary>
            /// Erreur : le niveau d'erreur associé à cette ligne 
            /// (NF525:ID=InvalidSignature, NF525:ID=InvalidPignature)
            /// </summary>
            public int Erreur;

            /// <summary>
            /// Le numéro de ligne dans la table
            /// </summary>
            public int ID;

            /// <summary>
            /// L'opération qui est auditée
            /// </summary>
            public int Operation;

            /// <summary>
            /// Le descriptif d'opération rajouté
            /// </summary>
            public string Descriptif;

            /// <summary>
            /// L'horodatage du moment audité
            /// </summary>
            public DateTime Horodatage;

            /// <summary>
            /// Les informations supplémentaires d'opération rajoutées par l'application
            /// </summary>
            public string Informations;

            /// <summary>
            /// Les notes d'opération rajoutées par l'application
            /// </summary>
            public string Notes;

            /// <summary>
            /// L'utilisateur qui est intervenu
            /// </summary>
            public string Utilisateur;

            /// <summary>
            /// Le terminal intervenu
            /// </summary>
            public string Terminal;

            // Flag indiquant que la signature associée à l'enregistrement précédent (DerniereSignature) est bien
            // celle du même enregistrement ou bien de la précédente ligne, si ce flag est à vrai
            public bool ReportSignature;

            // Si ReportSignature est à faux, alors la signature associée à l'enregistrement précédent est enregistrée ici
            public string DerniereSignature;

            // Signature à vérifier
            public string Signature;

            /// <summary>
            /// Constructeur par défaut requis pour la sérialisation XML
            /// </summary>
            public LigneAudit()
            {
            }

            /// <summary>
            /// Constructeur à partir d'une ligne de journalisation
            /// </summary>
            /// <param name="src"></param>
            /// <param name="report"></param>
            public LigneAudit(LigneAuditNF525 src, string report)
            {
                // Copies every field from the parsed source line and then grades it. Erreur keeps
                // its default 0 when both the chain and the signature check out. It becomes 2 when
                // the chaining to the previous line does not match, and 1 when the line's own
                // signature fails. The signature check runs last, so a line failing both checks
                // ends with 1.
                this.ID = src.ID;
                Operation = (int)src.Operation;
                Descriptif = src.Descriptif;
                Horodatage = src.Horodatage;
                Informations = src.Informations;
                Notes = src.Notes;
                Utilisateur = src.Utilisateur;
                Terminal = src.Terminal;
                ReportSignature = src.ReportSignature;
                DerniereSignature = src.DerniereSignature;
                // report is the Signature of the previously parsed trail line, or null for the
                // first line. Since && binds tighter than ||, the test below means this: if
                // ReportSignature is true, report must equal DerniereSignature; if it is false,
                // report must be null. Otherwise Erreur becomes 2. Example: the previous line
                // signed "A", and this line has ReportSignature true. DerniereSignature "A"
                // passes, while DerniereSignature "B" gives 2.
                Signature = src.Signature;

                // Le champ DerniereSignature doit correspondre
                if (this.ReportSignature && report != this.DerniereSignature ||
                    !this.ReportSignature && report != null)
                    Erreur = 2;

                // VerifierSignature checks the source line itself. Placing it after the chain test
                // lets a signature failure replace the chain error code 2 with 1.
                if (!src.VerifierSignature())
                    Erreur = 1;
            }
        }

        /// <summary>
        /// Liste des lignes d'audit résultant d'une demande de lecture de piste JET
        /// </summary>
        [XmlInclude(typeof(LigneEnErreur))]
        [XmlInclude(typeof(LigneAudit))]
        public class LignesAudit : List<object>
        {
        }

        /// <summary>
        /// Résultats de l'opération de lecture
        /// </summary>
        public class ResultatsViewAudit
        {
            // Le nombre de résultats en total correspondant aux critères
            public int NbResultats = 0;

            // Le numéro de page en cours de captation (dans la recherche)
            public int NoPage = 0;

            // Le nombre de résultat par page
            public int TaillePage = 0;

            // Le nombre de pages au total correspondant aux critères de recherche
            public int NbPages = 0;

            // les lignes identifiées
            public LignesAudit Lignes = new LignesAudit();
        }

        /// <summary>
        /// Résultat du viewer côté serveur
        /// </summary>
        public class LogResult
        {
            /// <summary>
            /// In ViewJSON this counts every line that passed all the filters, including those
            /// outside the requested page, so a client can work out how many pages there are.
            /// </summary>
            public int totalLines;
            /// <summary>
            /// Holds only the lines of the requested page. With pageSize 0 paging is off and every
            /// matching line is here.
            /// </summary>
            public List<LogLine> lines = new List<LogLine>();
        }

        /// <summary>
        /// Ligne de journalisation 
        /// </summary>
        public class LogLine
        {
            /// <summary>
            /// Numero incrémental
            /// </summary>
            public int id;

            /// <summary>
            /// Statut valide / invalide
            /// </summary>
            public bool valid;

            /// <summary>
            /// Date de creation
            /// </summary>
            public DateTime date;

            /// <summary>
            /// Log name
            /// </summary>
            public string name;

            /// <summary>
            /// Niveau de log
            /// </summary>
            public LogLevel level;
            /// <summary>
            /// Context identifier of the line, filled from ULogParsedLine.CtxId in ViewJSON; opId
            /// below is filled from CtxLogId.
            /// </summary>
            public string ctxId;

            /// <summary>
            /// Id opération
            /// </summary>
            public string opId;

            /// <summary>
            /// Id utilisateur
            /// </summary>
            public string userId;

            /// <summary>
            /// Nom utilisateur
            /// </summary>
            public string userName;

            /// <summary>
            /// Origine (ip:port)
            /// </summary>
            public string origin;

            /// <summary>
            /// Message du log
            /// </summary>
            public string body;
        }
        #endregion

        /// <summary>
        /// Obtient la liste des NUR gérés par ce service
        /// </summary>
        /// <param name="service"></param>
        /// <param name="response"></param>
        /// <param name="year"></param>
        /// <returns></returns>
        [PHCAPI("ID")]
        [PHCAPIMethodDoc("Renvoi la liste des entrées de journaux", null, "Entrées du journal correspondantes", 0, 1)]
        public static LogsList List(RepDaemon service, HttpResponse response, int year = 0)
        {
            if (year == 0)
                year = DateTime.UtcNow.Year;
            // Wraps the daemon's NURsList in a LogsList by plain assignment, with no filtering or
            // sorting here.
            return new LogsList()
            {
                NURs = service.NURsList
            };
        }

        #region : API NF525

        /// <summary>
        /// Obtient le dernier fichier et la position correspondante du
        /// dernier PUSH backup transmis en JET
        /// </summary>
        /// <param name="daemon"></param>
        /// <param name="session"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        [PHCAPI]
        [PHCAPIMethodDoc("Obtient le dernier fichier et la position de la dernière archive JET transmise",
            null, "Renvoi une chaîne de la forme 'Fichier\tPosition' ou rien si aucun", 0, 1)]
        public static string RetrieveNF525JetPosition(RepDaemon daemon, WebServiceSession session, HttpResponse response)
        {
            // Only WebServiceSessionService sessions may call this. Any other session gets an
            // authentication response and an empty string. wss supplies the caller's NUR, which
            // picks the archive directory below.
            if (!(session is WebServiceSessionService wss))
            {
                response.ConfigureResponseAuth("Une connexion est requise pour accéder à cette fonction.");

                return "";
            }

            // Environment holds the local NUR, which the self-check below needs, so the call fails
            // with a retry message until it is set.
            if (daemon.Environment == null)
                throw new LException("Service non initialisé - merci de réessayer plus tard");

            int NUR = wss.NUR;
            // Rejects a non-positive NUR and the local NUR, so a service never reports archive
            // positions about itself.
            if (NUR <= 0 || NUR == daemon.Environment.NUR)
                throw new LException("Mauvais NUR");

            string zNF525 = Path.Combine(daemon.Config.ZonePath, "audit-nf525", NUR.ToString());
            if (Directory.Exists(zNF525))
            {
                // Walks the subdirectories from the highest name down, and the files in each from
                // the highest name down. The first file found is returned at once with its current
                // length, so an empty directory falls through to the next one. A result such as
                // "audit-nf525-12345678-NUR12.log\t4096" gives the file name and the byte offset
                // the sender passes to PropagateNF525 next.
                foreach (var d in Directory.EnumerateDirectories(zNF525).OrderByDescending(k => k))
                        foreach (var f in Directory.EnumerateFiles(d).OrderByDescending(k => k))
                        using (var s = File.Open(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                            return Path.GetFileName(f) + "\t" + s.Length;
            }

            // An empty string means no archive file exists yet for this NUR, either because the
            // directory is missing or because it holds no files.
            return "";
        }

        /// <summary>
        /// Archive un bloc de journal
        /// </summary>
        /// <param name="daemon"></param>
        /// <param name="response"></param>
        /// <param name="session"></param>
        /// <param name="pg"></param>
        /// <param name="filename"></param>
        /// <param name="position"></param>
        [PHCAPI]
        [PHCAPIMethodDoc("Archive un fichier de journalisation sur ce service ou complète un fichier déjà existant", null, null, 0, 1)]
        public static void PropagateNF525(RepDaemon daemon, HttpResponse response, WebServiceSession session, ProgressTraitment pg,
            [PHCAPIParamDoc("Nom du fichier à archiver")] string filename, [PHCAPIParamDoc("Position à completer. Si la position n'est pas exactement alignée, alors cet appel ne fera rien")] long position)
        {
            // The chunk to append is the raw request body. When there is no body the method
            // returns without doing anything, and the session check below is not run either.
            var requestStream = response.Request.RequestBodyStream;
            if (requestStream != null)
            {
                // Uses the same peer-service rule as RetrieveNF525JetPosition. The session's NUR,
                // not a request parameter, chooses the target directory and the required file-name
                // suffix.
                if (!(session is WebServiceSessionService wss))
                {
                    response.ConfigureResponseAuth("Une connexion est requise pour accéder à cette fonction.");

                    return;
                }

                if (daemon.Environment == null)
                    throw new LException("Service non initialisé - merci de réessayer plus tard");

                // Premièrement on valide qu'il ne s'agit pas de nous-meme
                int NUR = wss.NUR;
                // Unlike RetrieveNF525JetPosition, a self-send or a non-positive NUR is only
                // logged as a warning and ignored, so the caller gets no error.
                if (NUR <= 0 || NUR == daemon.Environment.NUR)
                {
                    pg.Logs.Warning("La partie connectée essaye d'envoyer une archive de JET à soit-même !?");
                    return;
                }

                // Validation du nom de fichier
                string prefix = "audit-nf525-", suffix = string.Format("-NUR{0}.log", NUR);
                // Keeps only the last path segment, so any directory part in the client-supplied
                // name is dropped before validation and before the name is combined with the
                // archive directory.
                filename = Path.GetFileName(filename);

                // Est-ce un nom de fichier valide
                if (!filename.StartsWith(prefix))
                    throw new Exception("Le nom de fichier n'est pas correct pour une archive");
                // The suffix must appear after the prefix with at least one character between
                // them. When the suffix is absent, LastIndexOf returns -1, and -1 minus the prefix
                // length is also at or below zero. The suffix holds the session's NUR, so a peer
                // can only write files named for itself.
                if ((filename.LastIndexOf(suffix) - prefix.Length) <= 0)
                    throw new Exception("Le nom de fichier n'est pas correct pour une archive");

                // Extraction du ytm
                string ytm = filename.Substring(prefix.Length, filename.LastIndexOf(suffix) - prefix.Length);
                // ytm is the text between prefix and suffix and must be at least 8 characters
                // long. Example: NUR 12 with "audit-nf525-12345678-NUR12.log" gives a 12-character
                // prefix and the suffix at index 20. That makes ytm "12345678", and its first four
                // characters give the directory "1234".
                if (ytm.Length < 8)
                    throw new Exception("Le nom de fichier n'est pas correct pour une archive");

                // Constitution du chemin complet de la première partie de fichier
                string zNF525 = Path.Combine(daemon.Config.ZonePath, "audit-nf525", NUR.ToString(), ytm.Substring(0, 4));
                // Creates the directory on first use. CreateDirectory also creates any missing
                // parent folders.
                if (!Directory.Exists(zNF525))
                    Directory.CreateDirectory(zNF525);

                // Ouverture du fichier en mode écriture
                using (var fi = File.Open(Path.Combine(zNF525, filename), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
                {
                    // ici le fichier peut exister ou non
                    // Ajout : seulement si la position est alignée sur la fin du fichier
                    if (position != fi.Length)
                        return;

                    // OpenOrCreate leaves the stream at offset 0, so this seek makes the copy
                    // append rather than overwrite. The position test above makes the call
                    // idempotent: a resent chunk whose position no longer equals the length is
                    // dropped without error, and so is a chunk that would leave a gap. The sender
                    // can then resync through RetrieveNF525JetPosition.
                    fi.Seek(0, SeekOrigin.End);

                    // Copies the whole body into the file. FileShare.None keeps any other open of
                    // the same file failing until the using block ends, so two appends cannot
                    // interleave.
                    requestStream.CopyTo(fi);
                }
            }
        }

        /// <summary>
        /// Renvoi la piste d'audit NF525 telle qu'enregistrée localement
        /// </summary>
        /// <param name="daemon"></param>
        /// <param name="response"></param>
        /// <param name="session"></param>
        /// <param name="dateDebut"></param>
        /// <param name="dateFin"></param>
        /// <param name="NUR"></param>
        /// <param name="page"></param>
        /// <param name="pageSize"></param>
        [PHCAPI("(Droit:Admin_SaveBDD)")]
        [PHCAPIMethodDoc("Visualisation de la piste d'audit NF525.", null, null, 0, 1)]
        public static ResultatsViewAudit ViewAuditNF525(RepDaemon daemon, HttpResponse response, WebServiceSession session,
            [PHCAPIParamDoc("Date de début du journal souhaité")] DateTime? dateDebut = null, [PHCAPIParamDoc("Date de fin du journal souhaité, null s'il faut interpréter la date de début comme une date fixe")] DateTime? dateFin = null,
            [PHCAPIParamDoc("NUR dont il faut télécharger la piste d'audit, -1 pour le NUR local")] int NUR = -1,
            [PHCAPIParamDoc("Ne sortir uniquement les lignes qui contiennent ce texte")] string txtSearch = null,
            [PHCAPIParamDoc("Ne sortir uniquement les lignes dont les numéros contiennent ce texte")] string txtSearchOnID = null,
            [PHCAPIParamDoc("Ne sortir uniquement les lignes qui correspondent à ce type d'évènement")] string txtSearchOnEvent = null,
            [PHCAPIParamDoc("Ne sortir uniquement les lignes dont l'utilisateur contient ce texte")] string txtSearchOnUser = null,
            [PHCAPIParamDoc("Ne sortir uniquement les lignes dont le terminal contient ce texte")] string txtSearchOnTerm = null,
            [PHCAPIParamDoc("Ne sortir uniquement les lignes dont le descriptif contient ce texte")] string txtSearchOnDesc = null,
            [PHCAPIParamDoc("Ne sortir uniquement les lignes dont l'information contient ce texte")] string txtSearchOnInfo = null,
            [PHCAPIParamDoc("Ne sortir uniquement les lignes dont la notes contient ce texte")] string txtSearchOnNote = null,
            [PHCAPIParamDoc("Numéro de la page si vous souhaitez découper le résultat en plusieurs pages")] int page = 1,
            [PHCAPIParamDoc("Taille des pages, si vous souhaitez découper le résultat en plusieurs pages")] int pageSize = 0
            )
        {
            // nettoyer le filtre
            if (pageSize <= 0)
                pageSize = 1000;
            // A pageSize of 0 or less means 1000. Anything above 100000 is refused with an
            // exception before any trail is read.
            if (pageSize > 100000)
                throw new Exception("Page trop grande pour être affichée");
            // Pages are 1-based, and 0 or negative values are treated as the first page.
            if (page < 1)
                page = 1;

            // Valider le NUR
            if (NUR == -1 && daemon.IsTLR)
            {
                // When IsTLR is set, -1 resolves to the local NUR, or to 0 while the environment
                // is not ready. Otherwise -1 is passed on to Extraction unchanged.
                if (daemon.Environment != null)
                    NUR = daemon.Environment.NUR;
                else
                    NUR = 0;
            }

            // With no start date the trail is read from local midnight today. A supplied start
            // keeps its time of day, so lines logged earlier on that day fall outside the range.
            if (!dateDebut.HasValue)
                dateDebut = DateTime.Now.Date;
            // With no end date, the end is the start day, so the call reads that single day.
            if (!dateFin.HasValue)
                dateFin = dateDebut;

            // Moves the end to the last millisecond of its day so the inclusive <= test below
            // covers the whole day. Example: an end at 10:00 becomes 23:59:59.999 on the same day.
            dateFin = dateFin.Value.Date.AddDays(1).AddMilliseconds(-1);

            // Nettoyer
            txtSearch = _AssureStringIsNullIfEmpty(txtSearch);
            // Only txtSearch is trimmed and turned into null when empty. The field filters below
            // are only lowercased, so an empty field filter still takes part, and because
            // Contains("") is true it matches every line.
            if (txtSearch != null)
                txtSearch = txtSearch.ToLower();
            // The ID filter is matched against the decimal text of the line number. For example,
            // "12" matches IDs 12, 112 and 1205.
            if (txtSearchOnID != null)
                txtSearchOnID = txtSearchOnID.ToLower();
            if (txtSearchOnEvent != null)
                txtSearchOnEvent = txtSearchOnEvent.ToLower();
            if (txtSearchOnUser != null)
                txtSearchOnUser = txtSearchOnUser.ToLower();
            if (txtSearchOnTerm != null)
                txtSearchOnTerm = txtSearchOnTerm.ToLower();
            if (txtSearchOnDesc != null)
                txtSearchOnDesc = txtSearchOnDesc.ToLower();
            if (txtSearchOnInfo != null)
                txtSearchOnInfo = txtSearchOnInfo.ToLower();
            if (txtSearchOnNote != null)
                txtSearchOnNote = txtSearchOnNote.ToLower();

            // Construction des résultats
            var results = new ResultatsViewAudit();

            // Calcul des critères d'agrégation du résultat
            int index_results = 0;
            // skip is the 1-based number of the first matching line to keep. Example: page 3 with
            // pageSize 1000 gives skip 2001, so matches 2001 to 3000 are returned.
            int skip = (page - 1) * pageSize + 1;

            // Lecture depuis le DAILOG
            try
            {
                // Extraction hands each trail stream for the NUR and date range to this callback.
                // The callback still checks each line's own timestamp, and report is reset to null
                // at the start of every stream it receives.
                daemon.Logs.NF525.Extraction((s) =>
                {
                    // Format texte de chaque ligne
                    using (StreamReader sr = new StreamReader(s))
                    {
                        // Calcul de la signature de la ligne, pour détection de mismatch dans les enregistrements
                        string report = null;

                        // Boucle par rapport aux lignes
                        while (!sr.EndOfStream)
                        {
                            var line = sr.ReadLine();
                            // Lines starting with // are skipped before parsing, so they are
                            // neither counted as results nor used for signature chaining.
                            if (line == null || line.StartsWith("//"))
                                continue;

                            // A line that throws while parsing or filtering becomes a
                            // LigneEnErreur result. It is counted like a match but does not update
                            // report, so the next valid line is chained to the last valid one.
                            try
                            {
                                // Lecture de la ligne depuis le journal
                                LigneAuditNF525 l = new LigneAuditNF525(line);

                                // Comparaison des dates éventuelles et validation de la ligne
                                if (l.Horodatage >= dateDebut.Value && l.Horodatage <= dateFin.Value
                                    && (txtSearch == null || line.ToLower().Contains(txtSearch))
                                    && (txtSearchOnEvent == null || l.Operation.ToString().ToLower().Contains(txtSearchOnEvent))
                                    && (txtSearchOnID == null || l.ID.ToString().Contains(txtSearchOnID))
                                    && (txtSearchOnUser == null || l.Utilisateur.ToLower().Contains(txtSearchOnUser))
                                    && (txtSearchOnTerm == null || l.Terminal.ToLower().Contains(txtSearchOnTerm))
                                    && (txtSearchOnInfo == null || l.Informations.ToLower().Contains(txtSearchOnInfo))
                                    && (txtSearchOnNote == null || l.Notes.ToLower().Contains(txtSearchOnNote))
                                    && (txtSearchOnDesc == null || l.Descriptif.ToLower().Contains(txtSearchOnDesc)))
                                {
                                    // La ligne a passé tous les critères de filtre, on l'ajoute aux résultats
                                    results.NbResultats++;
                                    // NbResultats counts every match, but a line is added only
                                    // once index_results reaches skip and while the page still has
                                    // room, so the whole trail is read to get the total. report is
                                    // then set for every parsed line, matched or not. A line that
                                    // was filtered out therefore still serves as the predecessor
                                    // in the chain check.
                                    if (++index_results >= skip && results.Lignes.Count < pageSize)
                                        results.Lignes.Add(new LigneAudit(l, report));
                                }

                                // Memorisation de la dernière signature rencontrée pour garantir la chaîne
                                report = l.Signature;
                            }
                            catch (Exception e)
                            {
                                // Il s'agit d'une ligne dégradée comme par exemple un message d'erreurs
                                results.NbResultats++;
                                // Error lines share the counter and the page window with valid
                                // lines, so they take page slots in reading order.
                                if (++index_results >= skip && results.Lignes.Count < pageSize)
                                    results.Lignes.Add(new LigneEnErreur()
                                    {
                                        Ligne = line,
                                        Message = e.Message
                                    });
                            }
                        }
                    }
                }, false, NUR, dateDebut, dateFin);
            }
            catch (FileNotFoundException)
            {
                // A missing trail file is reported as a single error line, counted and paged like
                // any other result. On page 2 or later it is counted but not shown.
                results.NbResultats++;
                if (++index_results >= skip && results.Lignes.Count < pageSize)
                    results.Lignes.Add(new LigneEnErreur()
                    {
                        Ligne = "",
                        Message = "Il n'y a aucun journal des évènements techniques pour ce NUR sur cette machine"
                    });
            }

            // Retourner les résultats
            results.TaillePage = pageSize;
            results.NoPage = page;
            // NbPages rounds up. For example, 2345 results with pageSize 1000 give 3 pages, and
            // zero results give 0 pages.
            results.NbPages = (int)Math.Ceiling(((double)results.NbResultats) / ((double)pageSize));
            return results;
        }

        /// <summary>
        /// Renvoi la piste d'audit JET
        /// </summary>
        /// <param name="daemon"></param>
        /// <param name="response"></param>
        /// <param name="session"></param>
        /// <param name="pg"></param>
        /// <param name="NUR"></param>
        /// <param name="date_debut"></param>
        /// <param name="date_fin"></param>
        /// <param name="zip"></param>
        [PHCAPI("admin")]
        [PHCAPIMethodDoc("Téléchargement la piste d'audit NF525.", null, null, 0, 1)]
        public static void DownloadAuditNF525(RepDaemon daemon, HttpResponse response, WebServiceSession session, ProgressTraitment pg,
            [PHCAPIParamDoc("NUR dont il faut télécharger la piste d'audit, -1 pour le NUR local")] int NUR = -1,
            [PHCAPIParamDoc("Date de début d'extraction")] DateTime? date_debut = null, [PHCAPIParamDoc("Date de fin d'extraction")] DateTime? date_fin = null,
            [PHCAPIParamDoc("Extraction au format compressé")] bool zip = false)
        {
            // Valider la date
            if (!date_debut.HasValue)
                date_debut = DateTime.UtcNow;

            // Valider la date de fin
            if (!date_fin.HasValue)
                date_fin = DateTime.UtcNow;

            // Valider le NUR
            if (NUR == daemon.Environment.NUR)
                NUR = -1;

            // Le nom de fichier proposé à la réception
            StringBuilder filename = new StringBuilder();
            // The suggested name has the form jet[-LicenceID]_nur-<n>_date-<start>[-<end>]. The
            // NUR part uses the requested NUR, or the local NUR for -1, which includes an explicit
            // request for the local NUR mapped to -1 above. A NUR below -1 leaves the NUR part
            // out. daemon.Environment is read here without a null test.
            filename.Append("jet");

            // Ajout einformation de licence sur le nom de fichier
            if (daemon.Environment.LicenceID != null && daemon.Environment.LicenceID != "")
                filename.AppendFormat("-{0}", daemon.Environment.LicenceID);

            // Journal demandé
            if (NUR >= 0)
                filename.AppendFormat("_nur-{0}", NUR);

            // Cas normal via tout le système
            if (NUR == -1)
                filename.AppendFormat("_nur-{0}", daemon.Environment.NUR);

            // Ajout de la date au filename
            filename.Append("_date-");
            // The start is formatted as given, while the end is compared and formatted by its date
            // part only. So the end appears in the name only when it falls on a different day from
            // the start.
            filename.Append(StringSQL.FormatSQLDate(date_debut.Value));
            if (date_fin.Value.Date != date_debut.Value.Date)
                filename.AppendFormat("-{0}", StringSQL.FormatSQLDate(date_fin.Value.Date));

            // Le contenu est-il compressé ?
            if (zip)
            {
                // Configuration gzip avec extension .audit.gz
                using (var output = response.ConfigureResponseStream("application/gzip", HttpStatusCode.OK, 10))
                {
                    // The download name is set right after the response stream is configured and
                    // before any trail byte is written.
                    response.SetContentDisposition(filename + ".audit.gz");

                    // Lecture
                    daemon.Logs.NF525.Extraction((piste) =>
                    {
                        // The GZipStream is created and disposed inside the callback, and
                        // disposing it writes the gzip trailer. pg.Copy moves the trail stream
                        // into the compressor.
                        using (GZipStream compressionStream = new GZipStream(output, CompressionMode.Compress))
                            pg.Copy(piste, compressionStream);
                    }, false, NUR, date_debut, date_fin);
                }
            }
            else
            {
                // Configuration texte standard avec extension .audit
                using (var output = response.ConfigureResponseStream("text/plain; charset=utf-8", HttpStatusCode.OK, 10))
                {
                    // Plain-text variant: the same name with the .audit extension, and the trail
                    // bytes are copied unchanged.
                    response.SetContentDisposition(filename + ".audit");

                    // Lecture
                    daemon.Logs.NF525.Extraction((piste) =>
                    {
                        // Copies the trail stream as-is into the response, with no parsing or
                        // signature check.
                        piste.CopyTo(output);
                    }, false, NUR, date_debut, date_fin);
                }
            }
        }

        #endregion

        /// <summary>
        /// Obtient le journal 'texte' correspondant aux dates demandées
        /// </summary>
        /// <param name="daemon"></param>
        /// <param name="ContexteMetier"></param>
        /// <param name="response"></param>
        /// <param name="date"></param>
        /// <param name="dateFin"></param>
        /// <param name="NUR"></param>
        /// <param name="zip"></param>
        [PHCAPI("ID")]
        [PHCAPIMethodDoc("Renvoi la journalisation aux dates souhaitées pour le NUR souhaité",
            null, "Journalisation au format texte ou HTML, suivant demandé", 0, 1)]
        public static void Download(RepDaemon daemon, ContexteMetier ContexteMetier, HttpResponse response, [PHCAPIParamDoc("Date de début du journal souhaité")] DateTime date,
            [PHCAPIParamDoc("Date de fin du journal souhaité, null s'il faut interpréter la date de début comme une date fixe")] DateTime? dateFin = null,
            [PHCAPIParamDoc("Numéro du service de réplication souhaité, -1 pour le service de réplication courant, -2 pour tous")] int NUR = -1,
            [PHCAPIParamDoc("Renvoi le journal au format compressé")] bool zip = true)
        {
            // Valider le service de réplication
            if (NUR == -1)
            {
                // -1 means the local NUR, or 0 when the environment is not ready. -2 and any other
                // value pass unchanged to ULogReader.
                if (daemon.Environment != null)
                    NUR = daemon.Environment.NUR;
                else
                    NUR = 0;
            }

            // Valider les dates
            date = date.Date;
            // Without an end date the download covers only the start day. The start itself was
            // truncated to midnight just above.
            if (!dateFin.HasValue)
                dateFin = date;

            // Composer le nom de fichier
            StringBuilder filename = new StringBuilder();

            filename.Append("journaux");

            if (daemon.Environment.LicenceID != null && daemon.Environment.LicenceID != "")
                filename.AppendFormat("-{0}", daemon.Environment.LicenceID);

            // A negative NUR, such as -2 for all services, leaves the NUR part out of the name.
            // Example: no licence, NUR 5 and a single day give journaux_nur-5_date-<day>.log.
            if (NUR >= 0)
                filename.AppendFormat("_nur-{0}", NUR);

            filename.Append("_date-");
            filename.Append(StringSQL.FormatSQLDate(date));
            // The end day is added to the name only when it differs from the start day.
            if (dateFin.Value.Date != date)
                filename.AppendFormat("-{0}", StringSQL.FormatSQLDate(dateFin.Value.Date));

            Stream output;

            // Le contenu est-il compressé ?
            if (zip)
            {
                // The content type is stored on the response first because the
                // ConfigureResponseStream call below reads it back from response.ContentType.
                response.ContentType = "application/gzip";
                response.SetContentDisposition(filename + ".log.gz");
            }
            else
            {
                response.ContentType = "text/plain;charset=utf8";
                response.SetContentDisposition(filename + ".log");
            }

            // The end is widened to the last millisecond of its day only after the file name is
            // built, so the name shows whole calendar days.
            dateFin = dateFin.Value.Date.AddDays(1).AddMilliseconds(-1);

            // Configuration du stream
            output = response.ConfigureResponseStream(response.ContentType, HttpStatusCode.OK, 10);

            // Lecture
            using (StreamWriter o = new StreamWriter(zip ? (Stream)new GZipStream(output, CompressionMode.Compress) : output))
            {
                // Every line the reader returns is written back as its original text, one per
                // line. Disposing the StreamWriter also disposes the GZipStream when zip is set,
                // which writes the end of the gzip data.
                using (var reader = new ULogReader(daemon.Logs.LogSystem, new int[] { NUR }, date, dateFin, true))
                {
                    ULogParsedLine line;
                    // ReadNext returns null when the range is exhausted, which ends the copy.
                    while ((line = reader.ReadNext()) != null)
                        o.WriteLine(line.OriginalLine);
                }
            }
        }

        /// <summary>
        /// Enregistre une opération sur la piste d'audit NF525 après vérification de sa signature
        /// </summary>
        /// <param name="daemon"></param>
        /// <param name="response"></param>
        /// <param name="session"></param>
        /// <param name="tt"></param>
        /// <param name="operation"></param>
        /// <param name="descriptif"></param>
        /// <param name="informations"></param>
        /// <param name="notes"></param>
        /// <param name="signature"></param>
        /// <param name="version"></param>
        [PHCAPI("(DROIT:Connected)")]
        [PHCAPIMethodDoc("Enregistre une journalisation à destination de la piste d'audit NF525. Cette fonction est réservée à une communication entre le service de réplication et le terminal d'accès (client lourd).", null, null, 0, 1)]
        public static void AuditNF525(RepDaemon daemon, HttpResponse response, WebServiceSession session, ProgressTraitment tt,
            [PHCAPIParamDoc("Opération à auditer")] string operation,
            [PHCAPIParamDoc("description de l'opération")] string descriptif,
            [PHCAPIParamDoc("informations supplémentaires")] string informations,
            [PHCAPIParamDoc("notes")] string notes,
            [PHCAPIParamDoc("signature")] string signature,
            [PHCAPIParamDoc("Version du système de journalisation ayant produit la journalisation")] double version = 1)
        {
            // Chargement de la clé publique de vérification
            AsymmetricAlgorithm pubKey = _PubKey;
            // The public key is loaded from the embedded resource only while _PubKey is still
            // null. Once a load succeeds it is stored there and every later call reuses it.
            if (pubKey == null)
            {
                try
                {
                    // Reads the PEM certificate embedded in this assembly under the resource name
                    // shown.
                    using (StreamReader sr = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("RepDaemon.logs.key")))
                    {
                        // Only the certificate's public key is kept, because verifying a signature
                        // needs nothing else.
                        pubKey = PEMUtils.LoadPEMCertificate(sr).PublicKey.Key;
                        _PubKey = pubKey;
                    }
                }
                catch
                {
                    // Any failure while reading the resource or the certificate comes out as this
                    // one generic exception, and nothing is cached, so the next call tries again.
                    throw new Exception("Impossible de charger la clé de chiffrement de transmission des journaux");
                }
            }

            // Vérification de la signature
            if (!PEMUtils.Verifier(pubKey, Base64URLExtension.FromBase64UrlString(signature),
                PEMUtils.CalculChaineASigner(',', new object[] { operation, descriptif, informations, notes }), false))
            {
                // The signature must match the four values operation, descriptif, informations and
                // notes, joined by CalculChaineASigner with ',' as separator and decoded from
                // Base64Url. A mismatch answers 403 and records nothing. On success, Enum.Parse
                // maps the operation name onto OperationAuditNF525 and throws on an unknown name.
                // The user and terminal come from the current processing context, not from the
                // request.
                response.ConfigureResponse(HttpStatusCode.Forbidden);
                return;
            }

            // Enregistrement sur la piste d'audit
            daemon.LogSystem.NF525Manager.EnregistrementPiste((OperationAuditNF525)Enum.Parse(typeof(OperationAuditNF525), operation), descriptif,
                tt.Logs.NF525.ObtientUtilisateurEnCours(), tt.Logs.NF525.ObtientTerminalEnCours(), informations, notes);
        }

        /// <summary>
        /// Nettoie une chaîne de recherche
        /// </summary>
        /// <param name="txt"></param>
        /// <param name="lowerCase"></param>
        /// <returns></returns>
        private static string _AssureStringIsNullIfEmpty(string txt, bool lowerCase = true)
        {
            if (txt == null)
                return null;

            // Trimming happens before the empty test, so whitespace-only input also becomes null.
            // Example: "  Warn " gives "warn" and "   " gives null, while with lowerCase false "
            // Ab " gives "Ab".
            txt = txt.Trim();
            if (lowerCase)
                txt = txt.ToLower();

            if (txt == "")
                return null;

            return txt;
        }

        /// <summary>
        /// Obtient le journal 'texte' correspondant aux dates demandées
        /// </summary>
        /// <param name="daemon"></param>
        /// <param name="pgTraitment"></param>
        /// <param name="response"></param>
        /// <param name="date"></param>
        /// <param name="dateFin"></param>
        /// <param name="contextID"></param>
        /// <param name="operationID"></param>
        /// <param name="NUR"></param>
        /// <param name="format"></param>
        /// <param name="txtSearch"></param>
        /// <param name="txtSearchOnLogName"></param>
        /// <param name="txtSearchOnLevel"></param>
        /// <param name="txtSearchOnBody"></param>
        /// <param name="txtSearchOnIP"></param>
        /// <param name="txtSearchOnUser"></param>
        /// <param name="txtSearchOnOperation"></param>
        /// <param name="txtSearchOnContexte"></param>
        /// <param name="fancySearch"></param>
        /// <param name="page"></param>
        /// <param name="pageSize"></param>
        [PHCAPI("ID")]
        [PHCAPIMethodDoc("Renvoi la journalisation aux dates souhaitées pour le NUR souhaité",
            null, "Journalisation au format texte ou HTML, suivant demandé", 0, 1)]
        public static void View(RepDaemon daemon, ProgressTraitment pgTraitment, HttpResponse response, [PHCAPIParamDoc("Date de début du journal souhaité")] DateTime date,
            [PHCAPIParamDoc("Date de fin du journal souhaité, null s'il faut interpréter la date de début comme une date fixe")] DateTime? dateFin = null,
            [PHCAPIParamDoc("Sortir la journalisation de contexte identifiée")] string contextID = null, [PHCAPIParamDoc("Sortir la journalisation de l'opération identifiée")] string operationID = null,
            [PHCAPIParamDoc("Numéro du service de réplication souhaité, 0 pour le bootlog, -1 pour le service de réplication courant, -2 pour tous")] int NUR = -1,
            [PHCAPIParamDoc("Mise en forme du résultat : 0, aucun - texte brut; 1 - html; 2 - tableau html, 3 - tableau html avec champs de recherche prépositionnés")]
            int format = 0,
            [PHCAPIParamDoc("Ne sortir uniquement les lignes qui contiennent ce texte")] string txtSearch = null,
            [PHCAPIParamDoc("Ne sortir uniquement les lignes dont le nom de journal contient ce texte")] string txtSearchOnLogName = null,
            [PHCAPIParamDoc("Ne sortir uniquement les lignes dont le niveau de journal contient ce texte")] string txtSearchOnLevel = null,
            [PHCAPIParamDoc("Ne sortir uniquement les lignes dont l'information contient ce texte")] string txtSearchOnBody = null,
            [PHCAPIParamDoc("Ne sortir uniquement les lignes dont l'information provient d'une adresse qui contient ce texte")] string txtSearchOnIP = null,
            [PHCAPIParamDoc("Ne sortir uniquement les lignes dont l'utilisateur contient ce texte")] string txtSearchOnUser = null,
            [PHCAPIParamDoc("Ne sortir uniquement les lignes dont l'operation contient ce texte")] string txtSearchOnOperation = null,
            [PHCAPIParamDoc("Ne sortir uniquement les lignes dont le contexte contient ce texte")] string txtSearchOnContexte = null,
            [PHCAPIParamDoc("Vrai pour décorer la recherche et mettre en avant les termes trouvés sur le corps")] bool fancySearch = true,
            [PHCAPIParamDoc("Numéro de la page si vous souhaitez découper le résultat en plusieurs pages")] int page = 1,
            [PHCAPIParamDoc("Taille des pages, si vous souhaitez découper le résultat en plusieurs pages")] int pageSize = 0)
        {
            // Valider le service de réplication
            if (NUR == -1)
            {
                // -1 means the local NUR, or 0 for the bootlog when the environment is not ready.
                // Other values go straight to ULogReader.
                if (daemon.Environment != null)
                    NUR = daemon.Environment.NUR;
                else
                    NUR = 0;
            }

            // Valider les dates
            date = date.Date;
            if (!dateFin.HasValue)
                dateFin = date;

            // Widens the end to the last millisecond of its day, so a single date returns the
            // whole day.
            dateFin = dateFin.Value.Date.AddDays(1).AddMilliseconds(-1);

            // Répeller les filtres
            txtSearch = _AssureStringIsNullIfEmpty(txtSearch);
            // Lowercasing the filters here pairs with the ToLower calls on each field below, which
            // makes those filters case-insensitive.
            txtSearchOnLogName = _AssureStringIsNullIfEmpty(txtSearchOnLogName);
            txtSearchOnLevel = _AssureStringIsNullIfEmpty(txtSearchOnLevel);
            txtSearchOnBody = _AssureStringIsNullIfEmpty(txtSearchOnBody);
            txtSearchOnIP = _AssureStringIsNullIfEmpty(txtSearchOnIP);
            txtSearchOnUser = _AssureStringIsNullIfEmpty(txtSearchOnUser);
            txtSearchOnOperation = _AssureStringIsNullIfEmpty(txtSearchOnOperation);
            txtSearchOnContexte = _AssureStringIsNullIfEmpty(txtSearchOnContexte);
            // The operation and context IDs keep their case because they are compared by exact
            // equality further down.
            operationID = _AssureStringIsNullIfEmpty(operationID, false);
            contextID = _AssureStringIsNullIfEmpty(contextID, false);

            //
            // Condition de skip
            // 
            int index_lines = 0, nb_lines = 0;
            // Paging counts matches from 1, and stop_skip is exclusive. Example: page 3 with
            // pageSize 50 gives skip 101 and stop_skip 151, so matches 101 to 150 are written.
            int skip = (page - 1) * pageSize + 1;
            int stop_skip = skip + pageSize;
            // A pageSize of 0 turns paging off, and every match falls inside the window.
            if (pageSize == 0)
            {
                skip = 0;
                stop_skip = Int32.MaxValue;
            }

            // Optimisation des niveaux de logs
            HashSet<LogLevel> ll = null;
            // The level filter becomes the set of LogLevel values whose description contains the
            // text. Each line then needs a set lookup instead of a string search, and a text
            // matching no description empties the set, so every line is dropped.
            if (txtSearchOnLevel != null)
            {
                ll = new HashSet<LogLevel>();
                foreach (var l in Enum.GetValues(typeof(LogLevel)))
                    if (EnumDescription.ReturnDescription(l).ToLower().Contains(txtSearchOnLevel))
                        ll.Add((LogLevel)l);
            }

            // Envoyer les logs dans le fichier avant de les lire
            daemon.Logs.LogSystem.Flush();

            // Configuration du stream
            using (StreamWriter o = new StreamWriter(response.ConfigureResponseStream(format == 0 ? "text/plain; charset=utf-8" : "text/html; charset=utf-8",
                HttpStatusCode.OK, 10)))
            {
                // Formats 2 to 4 wrap the output in a table. Format 4 drops the user, IP,
                // operation and context columns from the header, the search row and each body row
                // alike, so the columns stay aligned.
                if (format >= 2 && format <= 4)
                {
                    o.Write("<table class='logs'>");
                    o.Write("<thead>\n");
                    o.Write("<tr>");
                    o.Write("<th class='line'>Ligne</th>");
                    o.Write("<th class='date'>Heure&nbsp;<sup>*</sup></th>");
                    o.Write("<th class='level'>Niveau</th>");
                    o.Write("<th class='logname'>Journal</th>");
                    if (format != 4)
                    {
                        o.Write("<th class='user'>Utilisateur</th>");
                        o.Write("<th class='repid'>IP</th>");
                        o.Write("<th class='logCtxId'># Opération</th>");
                        o.Write("<th class='ctxId'># Contexte</th>");
                    }
                    o.Write("<th class='body'>Information</th>");
                    o.Write("</tr>");

                    // Positionnement optionnel de la ligne de recherche
                    if (format == 3 || format == 4)
                    {
                        // Formats 3 and 4 add a row of search inputs, each prefilled with its
                        // escaped, already lowercased filter value. The first two cells are left
                        // empty to sit over the line and time columns.
                        o.Write("<tr>");
                        o.Write("<th class='search'></th>");
                        o.Write("<th class='search'></th>");
                        o.Write(string.Format("<th class='search'><input id='logSearchOnLevel' class='logItemSearch' value='{0}'/></th>", txtSearchOnLevel == null ? "" : txtSearchOnLevel.Escape()));
                        o.Write(string.Format("<th class='search'><input id='logSearchOnLogName' class='logItemSearch' value='{0}'/></th>", txtSearchOnLogName == null ? "" : txtSearchOnLogName.Escape()));
                        if (format != 4)
                        {
                            o.Write(string.Format("<th class='search'><input id='logSearchOnUser' class='logItemSearch' value='{0}'/></th>", txtSearchOnUser == null ? "" : txtSearchOnUser.Escape()));
                            o.Write(string.Format("<th class='search'><input id='logSearchOnIP' class='logItemSearch' value='{0}'/></th>", txtSearchOnIP == null ? "" : txtSearchOnIP.Escape()));
                            o.Write(string.Format("<th class='search'><input id='logSearchOnOperation' class='logItemSearch' value='{0}'/></th>", txtSearchOnOperation == null ? "" : txtSearchOnOperation.Escape()));
                            o.Write(string.Format("<th class='search'><input id='logSearchOnContexte' class='logItemSearch' value='{0}'/></th>", txtSearchOnContexte == null ? "" : txtSearchOnContexte.Escape()));
                        }
                        o.Write(string.Format("<th class='search'><input id='logSearchOnBody' class='logItemSearch' value='{0}'/></th>", txtSearchOnBody == null ? "" : txtSearchOnBody.Escape()));
                        o.Write("</tr>");
                    }
                    o.Write("</thead>\n");
                    o.Write("<tbody>\n");
                }

                // index_lines counts every line read, before any filter, and is what the Ligne
                // column shows. nb_lines counts only matching lines and drives paging.
                using (var reader = new ULogReader(daemon.Logs.LogSystem, new int[] { NUR }, date, dateFin, true))
                {
                    ULogParsedLine line;

                    // Lire l'intégralité des lignes
                    while ((line = reader.ReadNext()) != null)
                    {
                        // numéro de ligne global (avant filtre)
                        index_lines++;

                        // Interpréter l'utilisateur
                        string staffName = line.UserTag;
                        // Only the table formats turn a "user:<no>" tag into a profile name. The
                        // other formats keep the raw tag, which then also feeds the user filter.
                        // The part after "user:" is looked up in lowercase, and an unknown number
                        // keeps the raw tag.
                        if ((format >= 2 && format <= 4) && line.UserTag != "-")
                        {
                            var lowerTag = line.UserTag.ToLower();

                            if (lowerTag.StartsWith("user:"))
                            {
                                var profil = daemon.ParamsSet.SystemCache.Profils.GetByNo(lowerTag.Substring("user:".Length));
                                if (profil != null)
                                    staffName = profil.Nom;
                            }
                        }

                        //
                        // Filtre sur le désherbage
                        //

                        if (txtSearch != null && !line.OriginalLine.ToLower().Contains(txtSearch))
                            continue;

                        // Each filter below skips the line when it is set and its text is not
                        // found, so a line must pass them all. The free-text filter above tests
                        // the whole original line.
                        if (!(txtSearchOnLogName == null || line.LogName.ToLower().Contains(txtSearchOnLogName)))
                            continue;

                        // In table formats this tests the resolved staff name; in the others it
                        // tests the raw user tag.
                        if (!(txtSearchOnUser == null || staffName.ToLower().Contains(txtSearchOnUser)))
                            continue;

                        if (!(txtSearchOnOperation == null || line.CtxLogId.ToLower().Contains(txtSearchOnOperation)))
                            continue;

                        if (!(txtSearchOnContexte == null || line.CtxId.ToLower().Contains(txtSearchOnContexte)))
                            continue;

                        if (!(txtSearchOnBody == null || line.LineBody.ToLower().Contains(txtSearchOnBody)))
                            continue;

                        if (!(txtSearchOnIP == null || line.RemoteEndPointID.ToLower().Contains(txtSearchOnIP)))
                            continue;

                        // ll is built above whenever txtSearchOnLevel is set, so the lookup here
                        // always has a set to use.
                        if (!(txtSearchOnLevel == null || ll.Contains(line.Level)))
                            continue;

                        // Written as a double negation, this skips the line when operationID is
                        // set and CtxLogId differs from it, so it is an exact, case-sensitive
                        // match. The context test below works the same way.
                        if (!(operationID == null || !(line.CtxLogId != operationID)))
                            continue;

                        if (!(contextID == null || !(line.CtxId != contextID)))
                            continue;

                        // Numéro de ligne après filtre prépondérant
                        nb_lines++;
                        // nb_lines goes up before the page test, so it ends as the total number of
                        // matches even though only the page is written.
                        if (!(nb_lines >= skip && nb_lines < stop_skip))
                            continue;

                        // Selon le format
                        switch (format)
                        {
                            // HTML avec couleurs
                            case 1:
                                // Format 1 writes one div per line. Lines the reader marks invalid
                                // get the extra invalid-ll class.
                                if (line.IsValid)
                                    o.Write("<div class='logline'>");
                                else
                                    o.Write("<div class='logline invalid-ll'>");
                                // The level's enum name becomes the CSS class of the wrapping
                                // span.
                                o.Write(string.Format("<span class='{0}'>", line.Level.ToString()));
                                o.Write("<span class='date'>");
                                // Only the time of day is shown, in the server culture's long time
                                // format.
                                o.Write(line.Horodatage.DateTime.ToLongTimeString());
                                o.Write("</span>");
                                o.Write(" ");
                                o.Write("<span class='loglevel'>");
                                o.Write(EnumDescription.ReturnDescription(line.Level));
                                o.Write("</span>");
                                o.Write(" ");
                                o.Write("<span class='logname'>");
                                o.Write(line.LogName.Escape());
                                o.Write("</span>");
                                o.Write(" ");
                                o.Write("<span class='user'>");
                                // This format shows the raw user tag, not the resolved profile
                                // name.
                                o.Write(line.UserTag.Escape());
                                o.Write("</span>");
                                o.Write(" ");
                                o.Write("<span class='repid'>");
                                o.Write(line.RemoteEndPointID.Escape());
                                o.Write("</span>");
                                o.Write(" ");
                                o.Write("<span class='logCtxId'>");
                                o.Write(line.CtxLogId.Escape());
                                o.Write("</span>");
                                o.Write(" ");
                                o.Write("<span class='ctxId'>");
                                o.Write(line.CtxId.Escape());
                                o.Write("</span>");
                                o.Write(" ");
                                o.Write("<span class='body'>");
                                // The body is escaped before highlighting, so the span markup
                                // added next is not escaped itself.
                                string lb1 = line.LineBody.Escape(false, false, true);
                                if (fancySearch && txtSearchOnBody != null)
                                {
                                    string sb1 = txtSearchOnBody.Escape(false, false, true);
                                    // Highlighting replaces the escaped filter text inside the
                                    // escaped body. Replace is case-sensitive, so only passages
                                    // spelled like the lowercased filter are wrapped.
                                    o.Write(lb1.Replace(sb1, "<span class='searched'>" + sb1 + "</span>"));
                                }
                                else
                                    o.Write(lb1);
                                o.Write("</span>");
                                o.Write("</span>");
                                o.Write("</div>");
                                o.Write("\n");
                                break;

                            case 2:
                            case 3:
                            case 4:
                                // The row's class is the level's enum name, plus invalid-ll when
                                // the reader marks the line invalid.
                                o.Write(string.Format("<tr class='{0}{1}'>", line.Level.ToString(), line.IsValid ? "" : " invalid-ll"));
                                o.Write("<td class='line'>");
                                // The row number is the index before filtering, so numbers may
                                // skip where lines were filtered out.
                                o.Write(index_lines.ToString());
                                o.Write("</td>");
                                o.Write("<td class='date'>");
                                o.Write(line.Horodatage.DateTime.ToLongTimeString());
                                o.Write("</td>");
                                o.Write("<td class='level'>");
                                o.Write(EnumDescription.ReturnDescription(line.Level));
                                o.Write("</td>");
                                o.Write("<td class='logname'>");
                                o.Write(line.LogName.Escape());
                                o.Write("</td>");
                                if (format != 4)
                                {
                                    o.Write("<td class='user'>");
                                    // A null staff name, which comes from a null tag, is written
                                    // as an empty cell.
                                    o.Write(staffName == null ? "" : staffName.Escape());
                                    o.Write("</td>");
                                    o.Write("<td class='repid'>");
                                    o.Write(line.RemoteEndPointID.Escape());
                                    o.Write("</td>");
                                    o.Write("<td class='logCtxId'>");
                                    o.Write(line.CtxLogId.Escape());
                                    o.Write("</td>");
                                    o.Write("<td class='ctxId'>");
                                    o.Write(line.CtxId.Escape());
                                    o.Write("</td>");
                                }
                                o.Write("<td class='body'>");
                                string lb = line.LineBody.Escape(false, false, true);
                                if (fancySearch && txtSearchOnBody != null)
                                {
                                    string sb = txtSearchOnBody.Escape(false, false, true);
                                    o.Write(lb.Replace(sb, "<span class='searched'>" + sb + "</span>"));
                                }
                                else
                                    o.Write(lb);
                                o.Write("</td>");
                                o.Write("</tr>");
                                o.Write("\n");
                                break;

                            // Format 0 and any value outside 1 to 4 write the original line
                            // unchanged. For values other than 0 the response is still declared as
                            // HTML.
                            default:
                                o.WriteLine(line.OriginalLine);
                                break;
                        }
                    }
                }

                if (format == 2 || format == 3 || format == 4)
                {
                    // Closes the table and adds a note explaining the time column. Format 1 output
                    // has neither.
                    o.Write(string.Format("</tbody></table><p><small><i><sup>(*)</sup> l'heure affichée est l'heure locale du poste ayant généré la ligne de journalisation. </i></small>"));
                    // data-items holds the total number of matches, not only the current page.
                    o.Write("<div id='logs-end' data-items='" + nb_lines + "'></div>");
                }
            }
        }

        /// <summary>
        /// Obtient le journal correspondant aux dates demandées sous forme d'objet JSON
        /// </summary>
        /// <param name="daemon"></param>
        /// <param name="pgTraitment"></param>
        /// <param name="response"></param>
        /// <param name="date"></param>
        /// <param name="dateFin"></param>
        /// <param name="contextID"></param>
        /// <param name="operationID"></param>
        /// <param name="NUR"></param>
        /// <param name="txtSearch"></param>
        /// <param name="txtSearchOnLogName"></param>
        /// <param name="txtSearchOnLevel"></param>
        /// <param name="txtSearchOnBody"></param>
        /// <param name="txtSearchOnIP"></param>
        /// <param name="txtSearchOnUser"></param>
        /// <param name="txtSearchOnOperation"></param>
        /// <param name="txtSearchOnContexte"></param>
        /// <param name="page"></param>
        /// <param name="pageSize"></param>
        [PHCAPI("ID", null, false)]
        [PHCAPIMethodDoc("Renvoi la journalisation aux dates souhaitées pour le NUR souhaité",
            null, "Journalisation au format texte ou HTML, suivant demandé", 0, 1)]
        public static LogResult ViewJSON(RepDaemon daemon, ProgressTraitment pgTraitment, HttpResponse response, [PHCAPIParamDoc("Date de début du journal souhaité")] DateTime date,
            [PHCAPIParamDoc("Date de fin du journal souhaité, null s'il faut interpréter la date de début comme une date fixe")] DateTime? dateFin = null,
            [PHCAPIParamDoc("Sortir la journalisation de contexte identifiée")] string contextID = null, [PHCAPIParamDoc("Sortir la journalisation de l'opération identifiée")] string operationID = null,
            [PHCAPIParamDoc("Numéro du service de réplication souhaité, 0 pour le bootlog, -1 pour le service de réplication courant, -2 pour tous")] int NUR = -1,
            [PHCAPIParamDoc("Ne sortir uniquement les lignes qui contiennent ce texte")] string txtSearch = null,
            [PHCAPIParamDoc("Ne sortir uniquement les lignes dont le nom de journal contient ce texte")] string txtSearchOnLogName = null,
            [PHCAPIParamDoc("Ne sortir uniquement les lignes dont le niveau de journal contient ce texte")] string txtSearchOnLevel = null,
            [PHCAPIParamDoc("Ne sortir uniquement les lignes dont l'information contient ce texte")] string txtSearchOnBody = null,
            [PHCAPIParamDoc("Ne sortir uniquement les lignes dont l'information provient d'une adresse qui contient ce texte")] string txtSearchOnIP = null,
            [PHCAPIParamDoc("Ne sortir uniquement les lignes dont l'utilisateur contient ce texte")] string txtSearchOnUser = null,
            [PHCAPIParamDoc("Ne sortir uniquement les lignes dont l'operation contient ce texte")] string txtSearchOnOperation = null,
            [PHCAPIParamDoc("Ne sortir uniquement les lignes dont le contexte contient ce texte")] string txtSearchOnContexte = null,
            [PHCAPIParamDoc("Numéro de la page si vous souhaitez découper le résultat en plusieurs pages")] int page = 1,
            [PHCAPIParamDoc("Taille des pages, si vous souhaitez découper le résultat en plusieurs pages")] int pageSize = 0)
        {
            // Valider le service de réplication
            if (NUR == -1)
            {
                // Resolves -1 the same way as View: the local NUR, or 0 when the environment is
                // not ready.
                if (daemon.Environment != null)
                    NUR = daemon.Environment.NUR;
                else
                    NUR = 0;
            }

            // Valider les dates
            date = date.Date;
            if (!dateFin.HasValue)
                dateFin = date;

            dateFin = dateFin.Value.Date.AddDays(1).AddMilliseconds(-1);

            // Répeller les filtres
            txtSearch = _AssureStringIsNullIfEmpty(txtSearch);
            txtSearchOnLogName = _AssureStringIsNullIfEmpty(txtSearchOnLogName);
            txtSearchOnLevel = _AssureStringIsNullIfEmpty(txtSearchOnLevel);
            txtSearchOnBody = _AssureStringIsNullIfEmpty(txtSearchOnBody);
            txtSearchOnIP = _AssureStringIsNullIfEmpty(txtSearchOnIP);
            txtSearchOnUser = _AssureStringIsNullIfEmpty(txtSearchOnUser);
            txtSearchOnOperation = _AssureStringIsNullIfEmpty(txtSearchOnOperation);
            txtSearchOnContexte = _AssureStringIsNullIfEmpty(txtSearchOnContexte);
            operationID = _AssureStringIsNullIfEmpty(operationID, false);
            contextID = _AssureStringIsNullIfEmpty(contextID, false);

            //
            // Condition de skip
            // 
            int index_lines = 0, nb_lines = 0;
            // Same paging as View. Example: page 2 with pageSize 100 keeps matches 101 to 200, and
            // pageSize 0 keeps them all.
            int skip = (page - 1) * pageSize + 1;
            int stop_skip = skip + pageSize;
            if (pageSize == 0)
            {
                skip = 0;
                stop_skip = Int32.MaxValue;
            }

            // Optimisation des niveaux de logs
            HashSet<LogLevel> ll = null;
            // Same level-name-to-set step as View, done once before reading.
            if (txtSearchOnLevel != null)
            {
                ll = new HashSet<LogLevel>();
                foreach (var l in Enum.GetValues(typeof(LogLevel)))
                    if (EnumDescription.ReturnDescription(l).ToLower().Contains(txtSearchOnLevel))
                        ll.Add((LogLevel)l);
            }

            // Resultat à sortir en JSON
            LogResult result = new LogResult();

            // Envoyer les logs dans le fichier avant de les lire
            daemon.Logs.LogSystem.Flush();

            using (var reader = new ULogReader(daemon.Logs.LogSystem, new int[] { NUR }, date, dateFin, true))
            {
                ULogParsedLine line;

                // Lire l'intégralité des lignes
                while ((line = reader.ReadNext()) != null)
                {
                    // numéro de ligne global (avant filtre)
                    index_lines++;

                    // Interpréter l'utilisateur
                    string staffName = line.UserTag;
                    // Unlike View, the tag is always resolved here, so the user filter tests the
                    // profile name whenever one is found.
                    if (line.UserTag != "-")
                    {
                        var lowerTag = line.UserTag.ToLower();

                        if (lowerTag.StartsWith("user:"))
                        {
                            var profil = daemon.ParamsSet.SystemCache.Profils.GetByNo(lowerTag.Substring("user:".Length));
                            if (profil != null)
                                staffName = profil.Nom;
                        }
                    }

                    //
                    // Filtre sur le désherbage
                    //

                    if (txtSearch != null && !line.OriginalLine.ToLower().Contains(txtSearch))
                        continue;

                    // Same filter chain as View, each test dropping the line when its filter is
                    // set and not matched.
                    if (!(txtSearchOnLogName == null || line.LogName.ToLower().Contains(txtSearchOnLogName)))
                        continue;

                    if (!(txtSearchOnUser == null || staffName.ToLower().Contains(txtSearchOnUser)))
                        continue;

                    if (!(txtSearchOnOperation == null || line.CtxLogId.ToLower().Contains(txtSearchOnOperation)))
                        continue;

                    if (!(txtSearchOnContexte == null || line.CtxId.ToLower().Contains(txtSearchOnContexte)))
                        continue;

                    if (!(txtSearchOnBody == null || line.LineBody.ToLower().Contains(txtSearchOnBody)))
                        continue;

                    if (!(txtSearchOnIP == null || line.RemoteEndPointID.ToLower().Contains(txtSearchOnIP)))
                        continue;

                    if (!(txtSearchOnLevel == null || ll.Contains(line.Level)))
                        continue;

                    // Exact, case-sensitive match on the operation ID; the context ID test below
                    // works the same way.
                    if (!(operationID == null || !(line.CtxLogId != operationID)))
                        continue;

                    if (!(contextID == null || !(line.CtxId != contextID)))
                        continue;

                    // Numéro de ligne après filtre prépondérant
                    nb_lines++;
                    // totalLines rises for every match, including those outside the page, and
                    // gives the caller the total.
                    result.totalLines++;
                    if (!(nb_lines >= skip && nb_lines < stop_skip))
                        continue;

                    // id is the index before filtering. userId keeps the raw tag and userName the
                    // resolved name, or the raw tag when nothing was resolved.
                    result.lines.Add(new LogLine()
                    {
                        id = index_lines,
                        valid = line.IsValid,
                        date = line.Horodatage.DateTime,
                        name = line.LogName,
                        body = line.LineBody,
                        level = line.Level,
                        ctxId = line.CtxId,
                        opId = line.CtxLogId,
                        origin = line.RemoteEndPointID,
                        userId = line.UserTag,
                        userName = staffName
                    });
                }
            }

            // The result object is returned after the reader is disposed.
            return result;
        }

        /// <summary>
        /// Obtient la dernière ligne de journalisation enregistrée pour le NUR demandé
        /// </summary>
        /// <param name="daemon"></param>
        /// <param name="session"></param>
        /// <param name="response"></param>
        /// <param name="NUR"></param>
        [PHCAPI("(DROIT:Connected)")]
        [PHCAPIMethodDoc("Interroge le positionnement associé à la session. Si le type de lien n'est pas supporté, une erreur est postée",
            null, "Renvoi une chaîne de la forme 'Index.Position' de la nouvelle position dans l'envoi de journalisation", 0, 1)]
        public static string RetrievePosition(RepDaemon daemon, WebServiceSession session, HttpResponse response, [PHCAPIParamDoc("NUR souhaité")] int NUR)
        {
            // NUR 0 and the local NUR are refused with 403, so positions are given only for peer
            // NURs.
            if (NUR == 0 || NUR == daemon.Environment.NUR)
            {
                response.ConfigureResponse(HttpStatusCode.Forbidden);
                return "";
            }

            // interroger le logeur correspondant
            var lastLogFile = ULogSystem.FetchLogFiles(daemon.Logs.LogSystem.GetDirectoryForNUR(NUR)).LastOrDefault();
            // The last entry from FetchLogFiles for the NUR's directory is taken as the current
            // file. No file at all means an empty answer.
            if (lastLogFile != null)
            {
                using (var rl = ULogReader.OpenLogFile(lastLogFile))
                {
                    // Scans the whole file and keeps the last line that is non-empty, does not
                    // start with *, and parses as a log line. That full line text, not a computed
                    // index, is returned.
                    var last = ""; string line;
                    while ((line = rl.ReadLine()) != null)
                        if (!line.StartsWith("*") && line != "" && ULogParsedLine.TryParse(line, out _))
                            last = line;
                    // last starts as "" and is replaced only by lines that passed the tests, so an
                    // empty answer means no such line exists.
                    return last == null ? "" : last;
                }
            }

            // resultat
            return "";
        }

        /// <summary>
        /// Propage une ligne de journalisation sur le journal ou remet en route la finalisation du message en cas d'erreur
        /// </summary>
        /// <param name="daemon"></param>
        /// <param name="response"></param>
        /// <param name="session"></param>
        /// <param name="logLine"></param>
        [PHCAPI("(DROIT:Connected)")]
        [PHCAPIMethodDoc("Propage une journalisation d'une ou plusieurs lignes) sur le journal en attente d'imputation local. \r\n" +
            "La journalisation propagée doit avoir un format correct pour la version communiquée. \r\n" +
            "Elle peut être passée dans le paramètre logLine ou bien dans le corps de la requête pour spécifier plusieurs lignes simultanément.",
            null, "Renvoi une chaîne de la forme 'Index.Position' de la nouvelle position dans l'envoi de journalisation", 0, 1)]
        public static void Propagate(RepDaemon daemon, HttpResponse response, WebServiceSession session,
            [PHCAPIParamDoc("Journalisation à enregistrer")] string logLine = null)
        {
            // l'envoi transporte d'abord le nombre de ligne qui composent la ligne de journal
            StreamReader ms = null;

            try
            {
                // When logLine is missing or empty, the lines are read from the request body.
                // Otherwise the parameter text is wrapped in a UTF-8 memory stream and split into
                // lines the same way.
                if (logLine == null || logLine == "")
                    ms = new StreamReader(response.Request.RequestBodyStream);
                else
                    ms = new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(logLine)));

                if (ms != null)
                {
                    // Reads line by line until the stream ends, so one request can carry many log
                    // lines.
                    while (!ms.EndOfStream)
                    {
                        string rawlogline = ms.ReadLine();
                        // Blank lines are skipped without a warning.
                        if (rawlogline != null && rawlogline != "")
                            try
                            {
                                // Lines starting with * and lines that fail TryParse are ignored
                                // silently. Anything that throws while a line is handled is logged
                                // as a warning below, and the loop moves on to the next line.
                                if (!rawlogline.StartsWith("*") && ULogParsedLine.TryParse(rawlogline, out ULogParsedLine ull))
                                {
                                    // Lines from non-service sessions are restamped before import.
                                    // The time becomes the local time, the NUR the local NUR, the
                                    // origin the client's remote endpoint and the user the
                                    // session's unified ID. The log name, level, session ID,
                                    // context IDs and body are kept from the submitted line.
                                    if (!session.IsService)  // message en provenance du proxy web (1. téléphone, 2. client lourd) - il faut ajouter la source
                                    {
                                        var now = ULogSystem.GetStaticLocalDate();
                                        ull.Horodatage = now;
                                        ull.NUR = daemon.Environment.NUR;
                                        rawlogline = daemon.Logs.LogSystem.EncodeLogLine(
                                              now,
                                              daemon.Environment.NUR,
                                              ull.LogName,
                                              ull.Level,
                                              response.Request.RemoteEndpoint.ToString(),
                                              ull.SessionID, ull.CtxLogId, session.GetUnifiedID(),
                                              ull.CtxId,
                                              ull.LineBody
                                            );

                                        // The parsed copy was updated above, so ImportLogs gets
                                        // the same NUR and time as the re-encoded text. The last
                                        // argument is true here and false for imports from peers.
                                        daemon.Logs.LogSystem.ImportLogs(ull.NUR, ull.Level, ull.Horodatage, rawlogline, true);
                                    }
                                    else // importation de la journalisation. Seul le service de lecture peut importer sur lui-même
                                    {
                                        // A peer service may import only lines carrying its own
                                        // NUR. Lines for any other NUR, and service sessions that
                                        // are not WebServiceSessionService, are dropped without
                                        // notice.
                                        WebServiceSessionService wss = session as WebServiceSessionService;
                                        if (wss != null && wss.NUR == ull.NUR) // donc il faut importer
                                            daemon.Logs.LogSystem.ImportLogs(ull.NUR, ull.Level, ull.Horodatage, rawlogline, false);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Logs the failure against the request's own logger, so one bad
                                // line does not abort the rest of the batch.
                                response.Request.Logs.Warning(ex, "importation de la journalisation : erreur sur le format de la ligne de journalisation");
                            }
                    }
                }
            }
            finally
            {
                // Closing the reader also closes its stream, either the request body or the memory
                // stream, even when reading threw.
                if (ms != null)
                    ms.Close();
            }

            // Envoyer les logs dans le fichier avant de les lire
            daemon.Logs.LogSystem.Flush();
        }
    }
}
