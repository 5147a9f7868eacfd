using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using EmbeddedHttpServer.Core;
using RepClient;
using RepCommon;
using RepDaemon.TachesCron;
using RepGestionBase;
using RepGestionBase.Replication.Utilities;
using RepGestionSQL;
using static RepDaemon.RepSynchro;
using TemplateObjet;
using Constantes = RepCommon.Constantes;
using WebServiceCore.API;

namespace RepDaemon.WebService2.CoreAPI
{
    /// <summary>
    /// Fonctions réseau pour la réplication
    /// </summary>
    [PHCAPIDoc("L'API Replication permet de gérer tout ce qui est relatif à la réplication des données")]
    public class Replication : IPHCAPI
    {
        /// <summary>
        /// Stocke (déplace) une archive sur le PDV distant
        /// </summary>
        /// <param name="daemon"></param>
        /// <param name="NUR"></param>
        /// <param name="archiveFilename"></param>
        /// <param name="filenameToStore"></param>
        public static void StoreArchive(RepDaemon daemon, int NUR, string archiveFilename, string filenameToStore)
        {
            // Only the file name part is kept, so any directory part sent by the caller is dropped
            // before matching.
            var filename = Path.GetFileName(archiveFilename);
            // Only names of the form ArchiveDDDDDD[DD][-DDDDDD]-NURn.zip are accepted. The dot
            // before "zip" is unescaped, so it matches any character. The NUR captured from the
            // name is never used; the folder comes from the session's NUR.
            var matches = new Regex("^Archive(?<dt>[0-9]{6,8})(?<sd>-[0-9]{6})?-NUR(?<nur>[0-9]+).zip$").Matches(filename);
            if (matches.Count == 0)
            {
                throw new Exception("Fichier non pris en charge");
            }
            var path = Path.Combine(daemon.Config.ZonePath, "archives", "finies", "NUR-" + NUR);
            // Destination is NUR-<n>/<year>/<kind>/<filename>. With an "-hhmmss"-style suffix the
            // folder is the four digits after the dash and the kind is "exercices". Otherwise the
            // first four digits of dt are the year, eight digits give "quotidiennes" and six give
            // "mensuelles". For example, Archive20240115-NUR12.zip goes to
            // NUR-12/2024/quotidiennes.
            var outFilename = Path.Combine(path, matches[0].Groups["sd"].Value.Length > 0 ? matches[0].Groups["sd"].Value.Substring(1, 4) : matches[0].Groups["dt"].Value.Substring(0, 4), matches[0].Groups["sd"].Value.Length > 0 ? "exercices" : (matches[0].Groups["dt"].Value.Length > 6 ? "quotidiennes" : "mensuelles"), filename);
            if (!Directory.Exists(Path.GetDirectoryName(outFilename)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(outFilename));
            }
            if (File.Exists(outFilename))
            {
                // fichier existant ; vérification même SHA1
                // récupère la date du plus récent fichier archive reçu
                string fileOfPreviousVersion = null;
                DateTime dateOfPreviousVersion = DateTime.MinValue;
                // This scans every zip under this NUR's folder, across all years and kinds, to
                // find the most recently created one. If the target is itself that newest file, it
                // is simply overwritten below, with no hash comparison.
                foreach (var f in Directory.EnumerateFiles(path, "*.zip", SearchOption.AllDirectories))
                {
                    var creationDate = File.GetCreationTimeUtc(f);
                    if (creationDate > dateOfPreviousVersion)
                    {
                        fileOfPreviousVersion = f;
                        dateOfPreviousVersion = creationDate;
                    }

                }
                // When the existing target is not the newest archive, content decides. If an
                // identical copy already exists (same SHA1 and size) at the name or at a ".n"
                // suffix, that name is reused. Otherwise the first free ".n" name is taken, so a
                // differing older archive is never replaced.
                if (outFilename != fileOfPreviousVersion)
                {
                    string outHashCode;
                    long outSize;
                    using (var f = File.OpenRead(filenameToStore))
                    {
                        // The hash is taken before Length is read. Length on a FileStream is the
                        // file size and does not depend on the read position.
                        outHashCode = BitConverter.ToString(System.Security.Cryptography.SHA1.Create().ComputeHash(f));
                        outSize = f.Length;
                    }
                    int num = 0;
                    string filenameToTest = outFilename;
                    // The do/while checks outFilename first, which is known to exist. It then
                    // tries outFilename.1, .2, … until a name matches the incoming content or does
                    // not exist. For example, if .1 matches, the loop breaks and .1 is reused; if
                    // none match and .3 is free, .3 is used.
                    do
                    {
                        string sha1;
                        long size;
                        using (var f = File.OpenRead(filenameToTest))
                        {
                            sha1 = BitConverter.ToString(System.Security.Cryptography.SHA1.Create().ComputeHash(f));
                            size = f.Length;
                        }
                        if (sha1 == outHashCode && size == outSize)
                        {
                            break;
                        }
                        num++;
                        filenameToTest = outFilename + "." + num;
                    }
                    while (File.Exists(filenameToTest));
                    // filenameToTest is either the matching copy or the first non-existent suffix.
                    // The delete below only removes a file whose content is identical.
                    outFilename = filenameToTest;
                }
            }
            // File.Move on .NET Framework fails if the target exists, so the old file is deleted
            // first. Between the delete and the move, no file sits at that name.
            if (File.Exists(outFilename))
            {
                File.Delete(outFilename);
            }
            // The temporary file is moved, not copied, so after success the caller no longer owns
            // it.
            File.Move(filenameToStore, outFilename);
        }

        /// <summary>
        /// Reçoit une archive zip d'export fiscal de la part du réplicateur distant; ne renvoi pas grand chose
        /// </summary>
        /// <param name="tt"></param>
        /// <param name="daemon"></param>
        /// <param name="session"></param>
        /// <param name="response"></param>
        /// <param name="filename"></param>
        [PHCAPI("REPSERVICE")]
        [PHCAPIMethodDoc("Prend en charge la remontée de fichiers automatique au service de réplication superviseur")]
        public static void SendArchive(ProgressTraitment tt, RepDaemon daemon, WebServiceSession session, HttpResponse response,
            [PHCAPIParamDoc("Nom de fichier de destination")] string filename)
        {
            using (var sl = tt.LogDoing("Stockage de l'archive fiscale {0}", Path.GetFileName(filename)))
            {
                // GetTempFileName creates an empty file at once. It is removed on failure; on
                // success StoreArchive has moved it away.
                var tempFilename = Path.GetTempFileName();
                try
                {
                    using (var simpleStream = File.Create(tempFilename))
                    {
                        // The whole request body is buffered to disk before any validation, so a
                        // name rejected by the regex still costs a full upload.
                        response.Request.RequestBodyStream.CopyTo(simpleStream);
                    }
                    // The cast with "as" gives null for a session that is not
                    // WebServiceSessionService. Reading NUR on it then throws, and the temp file
                    // is deleted by the catch.
                    var nur = (session as WebServiceSessionService).NUR;
                    StoreArchive(daemon, nur, filename, tempFilename);
                }
                catch
                {
                    File.Delete(tempFilename);
                    throw;
                }
            }
        }

        /// <summary>
        /// Force à réaudemulter toutes les opérations en erreur
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        [PHCAPI("Droit:Admin_SaveBDD")]
        [PHCAPIMethodDoc("Repasse les opérations en erreur", resultDoc: "résumé de l'action")]
        public static string Repost(ContexteReplicateur ctx)
        {
            var sb = new StringBuilder();
            // The summary of the replay is written into sb by RepostAllOperations and returned
            // as-is.
            RepostOperations.RepostAllOperations(ctx.ProgressTraitment, ctx.RepEnvironment, ctx.SqlConnection, sb);

            return sb.ToString();
        }

        /// <summary>
        /// Information sur une opération
        /// </summary>
        [Description("Information sur la cartographie de la réplication")]
        public class InfoOperations
        {
            /// <summary>
            /// Information sur l'opération
            /// </summary>
            [Description("Information sur l'opération")]
            public Operations Operation;

            /// <summary>
            /// Date de réception de l'opération
            /// </summary>
            [Description("Date de réception de l'opération")]
            public DateTime Date;

            /// <summary>
            /// Nom normalisé de l'opération
            /// </summary>
            [Description("Nom normalisé de l'opération")]
            public string Name;

            /// <summary>
            /// Numéro de traitement (OA)
            /// </summary>
            [Description("Numéro de traitement (OA)")]
            public long LOA;

            /// <summary>
            /// Type de l'opération
            /// </summary>
            [Description("Type de l'opération")]
            public int Type;

            /// <summary>
            /// Type de l'opération en représentation humaine
            /// </summary>
            [Description("Type de l'opération en représentation humaine")]
            public string TypeName;

            /// <summary>
            /// Magasisn concernés
            /// </summary>
            [Description("Magasisn concernés")]
            public string[] Magasins;

            /// <summary>
            /// Erreur
            /// </summary>
            [Description("Erreur")]
            public string ErrorMsg;

            /// <summary>
            /// Description XML de l'opération
            /// </summary>
            [Description("Description XML de l'opération")]
            public string XML;
        }

        /// <summary>
        /// Information sur une opération
        /// </summary>
        [Description("Information sur la cartographie de la réplication")]
        public class Operations
        {
            /// <summary>
            /// Identifiant de l'opération
            /// </summary>
            [Description("Identifiant de l'opération")]
            public ulong Id;

            /// <summary>
            /// Priorité de l'opération
            /// </summary>
            [Description("Priorité de l'opération")]
            public int Priority;

            /// <summary>
            /// Nom normalisé de l'opération
            /// </summary>
            [Description("Nom normalisé de l'opération")]
            public string Name;
        }

        /// <summary>
        /// Obtient les informations sur une ou plusieurs opérations en erreur
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="response"></param>
        /// <param name="Id">Liste des IDs des opérations dont on veut connaître les informations</param>
        /// <returns></returns>
        [PHCAPI("ID")]
        [PHCAPIMethodDoc("Obtient les informations sur une ou plusieurs opérations en erreur", resultDoc: "Informations souhaitées")]
        public static IEnumerable<InfoOperations> DetailErrorOperation(ContexteReplicateur ctx, HttpResponse response,
            [PHCAPIParamDoc("Liste des IDs des opérations dont on veut connaître les informations")] string[] Id)
        {
            var results = new List<InfoOperations>();
            // Bit 1 of flag marks an operation in error, so IDs that are not in error are silently
            // absent from the result. The ID list is spliced into the IN clause through
            // StringSQL.GenerationIN. The subquery collects "code : ville" for every store whose
            // number appears in no_magasins.
            ctx.SQLReader(string.Format("SELECT op_id, priority, date_insert, instruction, erreur, oa, typeop, \r\n" +
                "                (SELECT ARRAY_ACCUM(magasin.code_magasin || ' : ' || magasin.ville) \r\n" +
                "                FROM magasin WHERE ARRAY[no_magasin] <@ no_magasins), flag FROM operations WHERE flag&1 > 0 AND op_id IN ({0})",
                StringSQL.GenerationIN(Id)),
                result =>
                {
                    var info = new InfoOperations();

                    info.Operation = new Operations();
                    // op_id is read as a signed 64-bit value and reinterpreted as ulong. A
                    // negative value would become a very large number rather than failing.
                    info.Operation.Id = (ulong)result.DataReader.GetInt64(0);
                    info.Operation.Priority = result.DataReader.GetInt32(1);
                    // The display name is the first two letters of the priority description,
                    // uppercased, then the formatted ID. Substring(0, 2) throws if a description
                    // is shorter than two characters.
                    info.Operation.Name = TemplateObjet.EnumDescription.ReturnDescription((Constantes.RepPriorities)info.Operation.Priority).Substring(0, 2).ToUpper() + " : " + RepGestionBase.Replication.Utilities.OpIdUtils.Format(info.Operation.Id);
                    info.Date = result.DataReader.GetDateTime(2);
                    info.LOA = result.DataReader.GetInt64(5);
                    info.Type = result.DataReader.GetInt32(6);
                    info.TypeName = TemplateObjet.EnumDescription.ReturnDescription((Constantes.JobTypes)result.DataReader.GetInt32(6));
                    var mags = new List<string>();
                    // The store array comes back as object[]. An empty array and a missing value
                    // both give an empty Magasins list. A database NULL is DBNull rather than
                    // null, so it is tested separately before the cast.
                    if (result.DataReader.GetValue(7) != null && result.DataReader.GetValue(7) != DBNull.Value && ((object[])result.DataReader.GetValue(7)).Length > 0)
                    {
                        foreach (var mag in (object[])result.DataReader.GetValue(7))
                        {
                            mags.Add(mag.ToString());
                        }
                    }
                    info.Magasins = mags.ToArray();
                    // GetString throws on a NULL erreur column, so every row in error is expected
                    // to carry a message.
                    info.ErrorMsg = result.DataReader.GetString(4);

                    // The instruction is pretty-printed with tabs when it parses as XML. If
                    // parsing fails, the raw text is returned instead of dropping the row.
                    try
                    {
                        var doc = new XmlDocument();
                        doc.LoadXml(result.DataReader.GetString(3));
                        var sb = new StringBuilder();
                        var settings = new XmlWriterSettings();
                        settings.Indent = true;
                        settings.IndentChars = "\t";
                        using (XmlWriter writer = XmlWriter.Create(sb, settings))
                        {
                            doc.Save(writer);
                        }
                        info.XML = sb.ToString();
                    }
                    catch
                    {
                        info.XML = result.DataReader.GetString(3);
                    }
                    results.Add(info);                    
                });
            return results;
        }

        /// <summary>
        /// Liste les opérations en erreur
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        [PHCAPI("ID")]
        [PHCAPIMethodDoc("Obtient les informations sur la cartographie de la réplication", resultDoc: "Informations souhaitées")]
        public static IEnumerable<Operations> RepOperationsOnError(ContexteReplicateur ctx, HttpResponse response)
        {
            var results = new List<Operations>();
            // Only the 2000 most recent operations in error are listed, newest first. Older ones
            // stay reachable through DetailErrorOperation by ID.
            ctx.SQLReader("SELECT op_id, priority FROM operations WHERE flag&1 > 0 ORDER BY date_insert DESC LIMIT 2000",
                result =>
                {
                    var info = new Operations();
                    info.Id = (ulong)result.DataReader.GetInt64(0);
                    info.Priority = result.DataReader.GetInt32(1);
                    // This uses the same naming rule as DetailErrorOperation, except that there is
                    // no space after the colon here.
                    info.Name = TemplateObjet.EnumDescription.ReturnDescription((Constantes.RepPriorities)info.Priority).Substring(0, 2).ToUpper() + " :" + RepGestionBase.Replication.Utilities.OpIdUtils.Format(info.Id);

                    results.Add(info);
                });
            return results;
        }

        /// <summary>
        /// Information sur un élément de cartographie
        /// </summary>
        [Description("Information sur un élément cartographique de la réplication")]
        public class RepInfosMapItem
        {
            /// <summary>
            /// Nom/url du service
            /// </summary>
            [Description("Nom/url du service")]
            public string Service;
            /// <summary>
            /// Date de la carte
            /// </summary>
            [Description("Date de la carte")]
            public DateTime DateMap;
            /// <summary>
            /// Nombre d'opération urgentes en retard depuis la date de la carte
            /// </summary>
            [Description("Nombre d'opération dans la file Urgente depuis la date de la carte")]
            public ulong Urgent;
            /// <summary>
            /// Nombre d'opération hautes en retard depuis la date de la carte
            /// </summary>
            [Description("Nombre d'opération dans la file Haute depuis la date de la carte")]
            public ulong High;
            /// <summary>
            /// Nombre d'opération moyennes en retard depuis la date de la carte
            /// </summary>
            [Description("Nombre d'opération dans la file Moyenne depuis la date de la carte")]
            public ulong Medium;
            /// <summary>
            /// Nombre d'opération basses en retard depuis la date de la carte
            /// </summary>
            [Description("Nombre d'opération dans la file Basse depuis la date de la carte")]
            public ulong Low;
        }

        /// <summary>
        /// Information d'état de la cartographie
        /// </summary>
        [Description("Information sur la cartographie de la réplication")]
        public class RepInfosMap
	    {
            /// <summary>
            /// Plus ancienne opération
            /// </summary>
            [Description("Plus ancienne opération")]
            public string OldestOp;

            /// <summary>
            /// cartographies pour chaque réplicateur
            /// </summary>
            [Description("Numéro Unique de Réplication du site local")]
            public RepInfosMapItem[] MapStates;

            /// <summary>
            /// Réplicateurs qui bloquent la purge des opérations pour rapatriage
            /// </summary>
            [Description("Liste des services de réplication bloquant la purge; i.e. n'ayant pas rappatrié les opérations")]
            public string[] BarriersRep;
	    }

        /// <summary>
        /// Obtient les informations sur la cartographie de la réplication
        /// </summary>
        /// <param name="parentDaemon"></param>
        /// <param name="ctx"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        [PHCAPI("ID")]
        [PHCAPIMethodDoc("Obtient les informations sur la cartographie de la réplication", resultDoc: "Informations souhaitées")]
        public static RepInfosMap MapInfos(RepDaemon parentDaemon, ContexteReplicateur ctx, HttpResponse response)
        {
            var map = new RepInfosMap();

            // The list of map states feeds both the per-service items and the barrier check below,
            // so it is fetched once.
            var mapStates = RepMap.CheckCleanBarrier(ctx.ProgressTraitment, ctx.SqlConnection);
            var oldestOp = RepMap.GetOldestOperation(ctx, -1);

            var items = new List<RepInfosMapItem>();
            foreach (var mapstate in mapStates)
            {
                var i = new RepInfosMapItem();
                i.Service = mapstate.URL + ":" + mapstate.Port;
                i.DateMap = mapstate.MapDate;
                // OpEnRetards is read by position: 0 urgent, 1 high, 2 medium, 3 low. It must hold
                // at least four entries.
                i.Urgent = mapstate.OpEnRetards[0];
                i.High = mapstate.OpEnRetards[1];
                i.Medium = mapstate.OpEnRetards[2];
                i.Low = mapstate.OpEnRetards[3];
                items.Add(i);
            }
            map.MapStates = items.ToArray();
            map.OldestOp = oldestOp.HumanFormat();
            // A set is used so that a service appearing more than once is reported only once.
            var blockers = new HashSet<string>();
            // These are the services whose map has not yet passed the oldest operation, which
            // blocks its purge.
            var mp = RepMap.CheckCleanBarrierForAnOp(mapStates, oldestOp);
            if (mp != null && mp.Length > 0)
            {
                // A single blocker that is this service itself is not reported, since its own map
                // is always current. If there are several blockers, all are listed, including this
                // service.
                if (mp.Length != 1 || mp[0].URL != parentDaemon.Config.HostName || mp[0].Port != parentDaemon.Config.ListenPort) //si ce n'est pas notre propre carte (forcément à jour), on le met en avant comme responsable
                {
                    foreach (var kk in mp)
                    {
                        blockers.Add(kk.URL+":"+kk.Port);
                    }
                } 
            }
            map.BarriersRep = blockers.ToArray();

            return map;
        }

        /// <summary>
        /// Information sur les stats de réplication
        /// </summary>
        [Description("Statistiques de réplication")]
        public class RepInfosStat
        {
            /// <summary>
            /// Taille par seconde
            /// </summary>
            [Description("Taille par seconde")]
            public long SizePerSecond;
            /// <summary>
            /// Nombre par seconde
            /// </summary>
            [Description("Nombre par seconde")]
            public long NbPerSecond;
        };

        /// <summary>
        /// Information sur un réplicateur distant
        /// </summary>
        [Description("Informations de la réplication")]
        public class RepInfos
        {
            /// <summary>
            /// Nom d'hote local
            /// </summary>
            [Description("Nom du service de réplication")]
            public string LocalName;

            /// <summary>
            /// Baie du site local
            /// </summary>
            [Description("Numéro Unique de Réplication du site local")]
            public int LocalNUR;

            /// <summary>
            /// Nom d'hote distant
            /// </summary>
            [Description("Nom du service de réplication distant")]
            public string RemoteName;

            /// <summary>
            /// Baie du site distant
            /// </summary>
            [Description("Numéro Unique de Réplication du site distant, -1 si réplicateur superviseur, 0 si non connecté")]
            public int RemoteNUR;

            /// <summary>
            /// Propagation des données du réplicateur local vers le distant
            /// </summary>
            [Description("Envoyer les données au service superviseur")]
            public bool PropagateUpload;

            /// <summary>
            /// Propagation des données du réplicateur distant vers le local
            /// </summary>
            [Description("Recevoir les données du service superviseur")]
            public bool PropagateDownload;

            /// <summary>
            /// Délai avant reconnexion (ou le temps déjà écoulé depuis la déconnexion, valeur négative)
            /// </summary>
            [Description("Temps en secondes avant prochaine tentative de reconnexion au service superviseur")]
            public int ReconnectDelay;

            /// <summary>
            /// Mode de revue en cours (ancien mode de réplication "titanesque")
            /// </summary>
            [Description("Ancien mode de revisite des opérations")]
            public bool ModeRevue;
            /// <summary>
            /// La progression : nombre de choses déjà envoyées
            /// </summary>
            [Description("Ancien mode de revisite des opérations : progression : nombre d'éléments traités")]
            public int ModeRevueProgressDone;
            /// <summary>
            /// La progression : valeur maximale (par exemple le nombre d'opérations à envoyer)
            /// </summary>
            [Description("Ancien mode de revisite des opérations : progression : nombre d'éléments à traiter au total, 0 pour initialisation en cours")]
            public int ModeRevueProgressToDo;

            /// <summary>
            /// Statistiques d'opérations par seconde
            /// </summary>
            [Description("Nombre d'opération traitées par secondes au total")]
            public double OperationsPerSecond;

            /// <summary>
            /// Dernière ident distribuée
            /// </summary>
            [Description("Dernier numéro d'opération distribué")]
            public ulong LastOPID;

            /// <summary>
            /// Nombre d'ordres d'arrivées actuellement bloqués
            /// </summary>
            [Description("Nombre d'Ordres d'Arrivées bloqués")]
            public int LockedOA;

            /// <summary>
            /// Nombre d'opérations dans la queue
            /// </summary>
            [Description("Nombre d'opérations dans la queue de réplication, -1 pour calcul en cours")]
            public int NbOperationsInQueue;

            /// <summary>
            /// Taille de la queue
            /// </summary>
            [Description("Taille de la queue d'opérations, -1 pour calcul en cours")]
            public double OperationsQueueSize;

            /// <summary>
            /// Nombre d'opérations en erreur
            /// </summary>
            [Description("Nombre d'opérations en erreur, -1 pour calcul en cours")]
            public int NbOperationsInError;

            /// <summary>
            /// Statistique totales
            /// </summary>
            [Description("Vitesse totale des opérations")]
            public RepInfosStat OperationStatsAll = new RepInfosStat();

            /// <summary>
            /// Statistique totales in
            /// </summary>
            [Description("Vitesse des opérations en entrée")]
            public RepInfosStat OperationStatsAllIn = new RepInfosStat();

            /// <summary>
            /// Statistique totales out
            /// </summary>
            [Description("Vitesse des opérations en sortie")]
            public RepInfosStat OperationStatsAllOut = new RepInfosStat();

            /// <summary>
            /// Statistique venant du terminal d'accès
            /// </summary>
            [Description("Vitesse des opérations provenant des terminaux d'accès")]
            public RepInfosStat OperationStatsInFromBO = new RepInfosStat();

            /// <summary>
            /// Statistique venant des enfants
            /// </summary>
            [Description("Vitesse des opérations provenant des enfants")]
            public RepInfosStat OperationStatsInFromChilds = new RepInfosStat();

            /// <summary>
            /// Statistique envoi vers les enfants
            /// </summary>
            [Description("Vitesse de distribution des opérations vers les enfants")]
            public RepInfosStat OperationStatsOutToChild = new RepInfosStat();

            /// <summary>
            /// Statistique envoi vers le parent
            /// </summary>
            [Description("Vitesse d'envoi des opérations aux parents")]
            public RepInfosStat OperationStatsOutToParent = new RepInfosStat();

            /// <summary>
            /// Statistique reçues du parent
            /// </summary>
            [Description("Vitesse de réception des opérations du parent")]
            public RepInfosStat OperationStatsInFromParent = new RepInfosStat();            
        };

        /// <summary>
        /// Obtient les informations sur un PDV distant
        /// </summary>
        /// <param name="parentDaemon"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        [PHCAPI("ID")]
        [PHCAPIMethodDoc("Obtient diverses informations sur la réplication de la base de données", resultDoc: "Informations souhaitées")]
        public static RepInfos Infos(RepDaemon parentDaemon, HttpResponse response)
        {
            var repinfo = new RepInfos();
            // LocalName uses StdListenPort, while MapInfos compares against ListenPort.
            repinfo.LocalName = parentDaemon.Config.HostName + ":" + parentDaemon.Config.StdListenPort;
            if (parentDaemon.Environment != null)
            {
                repinfo.LocalNUR = parentDaemon.Environment.NUR;
            }

            // On the master replicator there is no parent, so RemoteNUR is -1 and the remote,
            // reconnect and review fields keep their defaults.
            if (parentDaemon.Config.IsMasterRep)
            {
                repinfo.RemoteNUR = -1;
            }
            else
            {
                // A RemoteNUR of zero or below means not connected. It is reported as 0, and the
                // delay until the next reconnection is given in seconds; the delay is negative
                // once that date has passed.
                if (parentDaemon.Synchronoton.RemoteNUR <= 0)// l'état peut être 0 : non initialisé; ou Negatif : Non connecté
                {
                    repinfo.RemoteNUR = 0;
                    repinfo.RemoteName = "";
                    repinfo.ReconnectDelay = (int)(parentDaemon.Synchronoton.NextReconnectionDate - DateTime.UtcNow).TotalSeconds;
                }
                else
                {
                    repinfo.RemoteNUR = parentDaemon.Synchronoton.RemoteNUR;
                    repinfo.RemoteName = parentDaemon.Synchronoton.RemoteNURName + ":" + parentDaemon.Synchronoton.RemoteNURPort;
                    // Send is mapped to Download and receive to Upload, so the two flags are
                    // crossed relative to their names.
                    repinfo.PropagateDownload = parentDaemon.Synchronoton.PropagatingDataSend;
                    repinfo.PropagateUpload = parentDaemon.Synchronoton.PropagatingDataReceive;
                }

                var mode = parentDaemon.Synchronoton.ModeRevue;
                // A null ModeRevue means the old review mode is not running, so ModeRevue stays
                // false and its progress stays 0.
                if (mode != null)
                {
                    repinfo.ModeRevue = true;
                    repinfo.ModeRevueProgressDone = mode.Done;
                    repinfo.ModeRevueProgressToDo = mode.ToDo;
                }
            }
            repinfo.OperationsPerSecond = parentDaemon.NbOperationsSecond;
            repinfo.LastOPID = parentDaemon.CurrentOPID;
            repinfo.LockedOA = parentDaemon.GetLockedOAs();

            // When no queue statistics are available yet, the queue counts stay at 0 instead of
            // the -1 described for "calcul en cours".
            var stats = parentDaemon.PeekQueueStats(); 
            if (stats!=null)
            {
                repinfo.NbOperationsInQueue = stats.OpQueue.Nb;
                repinfo.OperationsQueueSize = stats.OpQueue.Size;
                repinfo.NbOperationsInError = stats.OpQueue.NbErr;
            }

            // The per-channel rates are copied first because the totals below are summed from
            // these copied fields.
            repinfo.OperationStatsInFromBO.NbPerSecond = parentDaemon.RepStats.NbOpReceivedFromTA.QtyPerSecond;
            repinfo.OperationStatsInFromChilds.NbPerSecond = parentDaemon.RepStats.NbOpReceivedFromChilds.QtyPerSecond;
            repinfo.OperationStatsOutToChild.NbPerSecond = parentDaemon.RepStats.NbOpPushedToChilds.QtyPerSecond;
            repinfo.OperationStatsOutToParent.NbPerSecond = parentDaemon.RepStats.NbOpPushedToParent.QtyPerSecond;
            repinfo.OperationStatsInFromParent.NbPerSecond = parentDaemon.RepStats.NbOpReceivedFromParent.QtyPerSecond;

            repinfo.OperationStatsOutToChild.SizePerSecond = parentDaemon.RepStats.NbOpPushedToChilds.SizePerSecond;
            repinfo.OperationStatsOutToParent.SizePerSecond = parentDaemon.RepStats.NbOpPushedToParent.SizePerSecond;
            repinfo.OperationStatsInFromParent.SizePerSecond = parentDaemon.RepStats.NbOpReceivedFromParent.SizePerSecond;
            repinfo.OperationStatsInFromChilds.SizePerSecond = parentDaemon.RepStats.NbOpReceivedFromChilds.SizePerSecond;
            repinfo.OperationStatsInFromBO.SizePerSecond = parentDaemon.RepStats.NbOpReceivedFromTA.SizePerSecond;

            // The total adds the three incoming channels and the two outgoing ones. For example, 5
            // from BO, 3 from children, 2 from the parent, 4 to children and 1 to the parent give
            // 15.
            repinfo.OperationStatsAll.NbPerSecond = repinfo.OperationStatsInFromBO.NbPerSecond + repinfo.OperationStatsInFromChilds.NbPerSecond + repinfo.OperationStatsOutToChild.NbPerSecond + repinfo.OperationStatsOutToParent.NbPerSecond + repinfo.OperationStatsInFromParent.NbPerSecond; ;
            repinfo.OperationStatsAll.SizePerSecond = repinfo.OperationStatsInFromBO.SizePerSecond + repinfo.OperationStatsInFromChilds.SizePerSecond + repinfo.OperationStatsOutToChild.SizePerSecond + repinfo.OperationStatsOutToParent.SizePerSecond + repinfo.OperationStatsInFromParent.SizePerSecond;
            repinfo.OperationStatsAllIn.NbPerSecond = repinfo.OperationStatsInFromBO.NbPerSecond + repinfo.OperationStatsInFromChilds.NbPerSecond  + repinfo.OperationStatsInFromParent.NbPerSecond;
            repinfo.OperationStatsAllIn.SizePerSecond = repinfo.OperationStatsInFromBO.SizePerSecond + repinfo.OperationStatsInFromChilds.SizePerSecond  + repinfo.OperationStatsInFromParent.SizePerSecond;
            repinfo.OperationStatsAllOut.NbPerSecond = repinfo.OperationStatsOutToChild.NbPerSecond + repinfo.OperationStatsOutToParent.NbPerSecond;
            repinfo.OperationStatsAllOut.SizePerSecond = repinfo.OperationStatsOutToChild.SizePerSecond + repinfo.OperationStatsOutToParent.SizePerSecond;

            return repinfo;
        }
    }
}
