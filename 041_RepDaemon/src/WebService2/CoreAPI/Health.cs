/*
 * Serves the replication daemon's health and diagnostic endpoints through the PHCAPI attribute
 * framework. Each public method receives daemon, server, response or context objects as parameters
 * and returns plain data classes nested here, whose Description attributes document the serialized
 * fields. The methods read live state from the cron executor, queued worker, network slots, SQL
 * pool, licence, tokens and HTTP server statistics. For cron tasks and table statistics they also
 * query the database through the replication context. The class keeps no state between calls,
 * SortSlot is used only by the classic-connection listing, and several methods report an unknown
 * date as 2000-01-01.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using TemplateObjet;
using TemplateObjet.API;
using EmbeddedHttpServer;
using EmbeddedHttpServer.Core;
using IOLicence;
using LoadResources;
using NetworkLayer;
using NetworkLayer.Comm;
using norroZo.Utilitaire;
using RepCommon;
using RepCommon.Constantes;
using RepClient.Utilitaires;
using RepCommon.Utilitaires;
using RepDaemon.Threads;
using RepDaemon.Threads.RepUtils;
using RepDaemon.Utilitaires;
using RepDaemon.WebService2;
using RepGestionBase;
using RepGestionSQL;
using WebServiceCore.API;
using RepSessionData = RepDaemon.RepSessionData;
using X509Utils = NetworkLayer.Utilitaires.X509Utils;

namespace RepDaemon.WebService2.CoreAPI
{
    /// <summary>
    /// Has no fields, so each endpoint call builds its result only from the parameters injected for
    /// that request.
    /// </summary>
    [PHCAPIDoc("L'API Health vous permet d'obtenir des informations sur le système et son état de fonctionnement, ses procédures en cours et sa journalisation.", null)]
    public class Health : IPHCAPI
    {
        /// <summary>
        /// One row of InternalJobsList, putting cron-tab tasks and queued-worker jobs into one
        /// shape; IsCronTask tells which of the two sources produced the row.
        /// </summary>
        [Description("Description d'un travail différé à effectuer sur le système")]
        public class JobTaskInfo
        {
            [Description("Vrai si la tâche est une tâche automatisée, faux autrement")]
            public bool IsCronTask;

            [Description("ID du travail différé")]
            public string ID;

            [Description("Nom du travail")]
            public string Name;

            [Description("Type de travail")]
            public string TaskType;

            /// <summary>
            /// Holds the 2000-01-01 placeholder when no date is known: always for cron entries, and
            /// for queued jobs that have no execution date.
            /// </summary>
            [Description("Date de démarrage")]
            public System.DateTime NextExecution;
        }



        [PHCAPI("ID", null, true)]
        [PHCAPIMethodDoc("Obtient la liste des travaux différés", null, "Liste des travaux différés sur ce système")]
        public List<JobTaskInfo> InternalJobsList(HttpResponse response, RepDaemon parentDaemon)
        {
            var ret = new List<JobTaskInfo>();
            foreach (CronTache c in parentDaemon.CronTabExe.GetCurrentTasks())
            {
                var t = new JobTaskInfo();
                t.ID = "CT#" + c.NoTache;
                t.IsCronTask = true;
                t.Name = c.Libelle;
                t.TaskType = c.GetType().ToString();
                // No next-execution date is read from the cron task here, so every cron entry gets
                // the placeholder.
                t.NextExecution = new System.DateTime(2000, 01, 01);
                ret.Add(t);
            }
            foreach (RepQueuedWorker.WorkInfo info in parentDaemon.QueuedWorker.CurrentJobs)
            {
                // IsCronTask is not set for queued jobs and so keeps its default of false.
                var t = new JobTaskInfo();
                t.ID = info.No.ToString();
                t.Name = info.Title;
                t.TaskType = info.Type;
                // A job with an execution date reports it as is; a job without one reports
                // 2000-01-01, the same placeholder cron entries use.
                t.NextExecution = (info.ExecutionDate.HasValue) ? info.ExecutionDate.Value : new System.DateTime(2000, 01, 01);
                ret.Add(t);
            }

            return ret;
        }



        [PHCAPI("ID")]
        [PHCAPIMethodDoc("Renvoi la liste des connexions à la base en cours", null, "Liste des connexions à la base")]
        public List<RepGestionSQL.SqlConnectionsPool.SqlConnectionInfo> DbConnectionsList(RepDaemon parentDaemon)
        {
            List<RepGestionSQL.SqlConnectionsPool.SqlConnectionInfo> conns = parentDaemon.SqlPool.ConnectionsInfo;
            return conns;
        }



        [PHCAPI()]
        [PHCAPIMethodDoc("Renvoi la liste des processus et fils d'exécution en cours sur le système, ainsi que leur état et leur tâche respective.", null, "Liste de description de processus")]
        public List<HttpUsage> HttpStatus(RepDaemon parentDaemon, HttpServer server, HttpResponse response)
        {
            List<HttpUsage> usages = server.GetUsages();
            return usages;
        }



        /// <summary>
        /// One row of CronTasksList, combining a crontab table row with live state from the
        /// daemon's cron executor (InExecution and InQueue).
        /// </summary>
        [Description("Description d'un paramétrage de tâche automatisée en place sur le système")]
        public class CronTaskInfo
        {
            [Description("ID de la tâche")]
            public string ID;

            [Description("Nom de la tâche")]
            public string Name;

            [Description("Type de tâche")]
            public string TaskType;

            [Description("Date de la dernière éxécution réalisée")]
            public System.DateTime LastExecution;

            [Description("Date de la prochaine éxécution programmée")]
            public System.DateTime NextExecution;

            [Description("Identifiant du service sur lequel cette tâche est programmée")]
            public string RepService;

            [Description("Numéro du profil propriétaire de la tâche")]
            public string User;

            /// <summary>
            /// A 1-based position in the order of the executor's current task list; 0 means the
            /// task ID was not found there.
            /// </summary>
            [Description("Position dans la file d'éxécution, ou 0 si non planifiée")]
            public int InQueue;

            [Description("Vrai si la tâche est en cours d'exécution")]
            public bool InExecution;
        }



        [PHCAPI("ID")]
        [PHCAPIMethodDoc("Obtient la liste des tâches automatisées", null, "Liste des tâches automatisées programmées sur ce système et éventuellement sur tous les systèmes")]
        public List<CronTaskInfo> CronTasksList(RepDaemon daemon, HttpResponse response, ContexteReplicateur ctx, [PHCAPIParamDoc("Lorsque ce paramètre est défini, ne renvoi les tâches automatisées que du service correspondant. Si ce paramètre est transmis défini, mais à vide, renvoi uniquement les tâches du service en cours.")] string repService = null)
        {
            List<CronTaskInfo> tasks = new List<CronTaskInfo>();
            StringBuilder sql = new StringBuilder();
            sql.Append("SELECT c.no_crontab, r.url, r.port, libelle, operation, nextexecution::varchar, lastexecution::varchar, no_profil FROM crontab AS c LEFT JOIN rep_replicateur AS r ON (c.no_rep_replicateur = r.no_rep_replicateur) WHERE c.quarantaine = 0 AND r.quarantaine = 0 ");

            // repService has three cases: null leaves the query unfiltered; an empty string
            // restricts it to this daemon's own HostName and ListenPort; any other value must
            // equal the "url:port" text exactly, for example "srv1:8080".
            if (repService != null)
            {
                if (repService == "")
                {
                    // The host name goes through SqlEscape before being placed between quotes; the
                    // port is formatted from the configuration value.
                    sql.AppendFormat("AND r.url = '{0}' AND r.port = '{1}'", FormatString.SqlEscape(ctx.Daemon.Config.HostName), ctx.Daemon.Config.ListenPort);
                }
                else
                {
                    // The column side joins url, ':' and the port cast to text, so a single
                    // "host:port" argument can be compared in one expression.
                    sql.AppendFormat("AND CONCAT(CONCAT(r.url, ':'), r.port::varchar) = '{0}'", FormatString.SqlEscape(repService));
                }
            }

            // Appended after the optional filter so the ORDER BY clause always closes the
            // statement.
            sql.Append("ORDER BY c.no_rep_replicateur, nextexecution ASC, c.no_crontab");

            // Determine les taches en cours
            HashSet<string> executingTask = new HashSet<string>();
            // Maps a task ID to its 1-based position in the executor list. Only the first
            // occurrence of an ID is stored, so a duplicate ID keeps its earliest position.
            Dictionary<string, int> queueTask = new Dictionary<string, int>();
            RepCronTab ct = daemon.CronTabExe;

            // When the daemon has no cron executor, both collections stay empty and every row
            // reports InExecution false and InQueue 0.
            if (ct != null)
            {
                foreach (CronTache t in daemon.CronTabExe.GetCurrentTasks())
                {
                    // Null tasks and tasks with a null or empty ID are skipped because database
                    // rows are matched to them by ID string.
                    if (t != null && (t.NoTache != null && t.NoTache != ""))
                        executingTask.Add(t.NoTache);
                }

                // The counter advances for every entry, including skipped null or unnamed ones, so
                // positions follow the raw list order. Example: the list [T5, null, T9] gives T5
                // position 1 and T9 position 3.
                int i = 0;
                foreach (CronTache t in ct.GetCurrentTasks())
                {
                    i++;
                    if (t != null && (t.NoTache != null && t.NoTache != "") && !queueTask.ContainsKey(t.NoTache))
                        queueTask.Add(t.NoTache, i);
                }
            }

            // Execute la requete
            ctx.SQLReader(sql.ToString(), result =>
            {
                CronTaskInfo ti = new CronTaskInfo();
                // Columns are read by ordinal, so they must stay in SELECT order: number, url,
                // port, label, operation, next execution, last execution, profile.
                ti.ID = result.DataReader.GetString(0);
                // Rebuilds the service identifier as "url:port", the same text format that a
                // non-empty repService filter matches against.
                ti.RepService = result.DataReader.GetString(1) + ":" + result.DataReader.GetString(2);
                ti.Name = result.DataReader.GetString(3);
                ti.TaskType = result.DataReader.GetString(4);
                // Timestamps are cast to varchar in SQL and parsed back with the invariant
                // culture, treating them as UTC. A NULL column gets the 2000-01-01 placeholder,
                // which matters for tasks that have never run.
                ti.NextExecution = result.DataReader.IsDBNull(5) ? new System.DateTime(2000, 01, 01) : DateTime.Parse(result.DataReader.GetString(5), CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal);
                ti.LastExecution = result.DataReader.IsDBNull(6) ? new System.DateTime(2000, 01, 01) : DateTime.Parse(result.DataReader.GetString(6), CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal);
                ti.User = result.DataReader.GetString(7);
                // A row counts as executing only if its crontab number appears among the
                // executor's current task IDs.
                ti.InExecution = executingTask.Contains(ti.ID);
                // Rows whose ID is not in the executor list report 0 rather than a position.
                ti.InQueue = (queueTask.ContainsKey(ti.ID)) ? queueTask[ti.ID] : 0;
                tasks.Add(ti);
            });

            return tasks;
        }



        /// <summary>
        /// One entry per network slot in OldSystemConnectionsList. The queue counters stay 0 unless
        /// the slot is a logged-in replication session with pending operations, and the operation
        /// rates stay 0 for sessions without a service part.
        /// </summary>
        [Description("Description d'une connexion du système classique")]
        public class ClassicConnectionInfo
        {
            [Description("Numéro d'identification du slot de connexion")]
            public string IdSlot;

            [Description("Adresse réseau")]
            public string RemoteEndPoint;

            [Description("Liaison")]
            public string LinkTag;

            [Description("Type de connexion")]
            public string LinkKind;

            [Description("Nom déclaré (identification)")]
            public string Name;

            [Description("Durée de connexion, en seconde")]
            public int ConnectTime;

            [Description("Inactivité, en seconde")]
            public int IdleTime;

            [Description("Nombre d'opérations à envoyer sur la file d'urgence")]
            public long OpUR;

            [Description("Nombre d'opérations à envoyer sur la file de priorité haute")]
            public long OpHA;

            [Description("Nombre d'opérations à envoyer sur la file de priorité normale")]
            public long OpMO;

            [Description("Nombre d'opérations à envoyer sur la file d'arrière plan")]
            public long OpBA;

            [Description("Opérations par seconde en entrée")]
            public double StatsInOps;

            [Description("Bande passante utilisée en entrée")]
            public double StatsInBP;

            [Description("Opérations par seconde en sortie")]
            public double StatsOutOps;

            [Description("Bande passante utilisée en sortie")]
            public double StatsOutBP;

            [Description("Options de protocol")]
            public string ProtocolOptions;
        }



        /// <summary>
        /// Comparison for List.Sort. When two slots belong to different sessions with different
        /// modes, replication sessions sort first and maintenance sessions last. Otherwise slots
        /// are ordered by SlotName, and equal names fall back to Id ascending. Both slots'
        /// ContextData must be RepSessionData, since it is cast directly.
        /// </summary>
        private static int SortSlot(VNWSlot S1, VNWSlot S2)
        {
            RepSessionData Sd1 = (RepSessionData)S1.ContextData;
            RepSessionData Sd2 = (RepSessionData)S2.ContextData;
            // Example: a replication S1 against any other mode returns -1, and any S1 against a
            // maintenance S2 also returns -1. Two differing modes that are neither replication nor
            // maintenance fall through to the name comparison.
            if ((object)Sd1 != (object)Sd2 && Sd1.SessionMode != Sd2.SessionMode)
            {
                if (Sd1.SessionMode == SessionType.Replication)
                    return -1;
                if (Sd1.SessionMode == SessionType.Maintenance)
                    return 1;
                if (Sd2.SessionMode == SessionType.Replication)
                    return 1;
                if (Sd2.SessionMode == SessionType.Maintenance)
                    return -1;
            }
            int i = S1.SlotName.CompareTo(S2.SlotName);
            if (i == 0)
            {
                if (S1.Id < S2.Id)
                    return -1;
                else
                    return 1;
            }
            return i;
        }


        [PHCAPI(null, null, true)]
        [PHCAPIMethodDoc("Renvoi la liste des connexions que gère le système classique", null, "Liste des connexions")]
        public System.Collections.Generic.IEnumerable<ClassicConnectionInfo> OldSystemConnectionsList(RepDaemon parentDaemon, HttpResponse response)
        {
            List<ClassicConnectionInfo> slotList = new List<ClassicConnectionInfo>();
            // Translated once and reused for every link kind or name that cannot be determined.
            string unknown = LoadPack.Translate("n/a");

            List<VNWSlot> slots = new List<VNWSlot>();
            // Sorting the copy leaves the order of the daemon's own Slots collection untouched.
            slots.AddRange(parentDaemon.Slots);
            slots.Sort(SortSlot);

            foreach (VNWSlot Slot in slots)
            {
                ClassicConnectionInfo info = new ClassicConnectionInfo();
                slotList.Add(info);

                RepSessionData SessionData = (RepSessionData)Slot.ContextData;
                RepSessionData.RepPart rep_part = SessionData.Service;
                RepSessionData.TAPart ta_part = SessionData.TA;

                info.IdSlot = Slot.Id.ToString();
                info.RemoteEndPoint = Slot.RemoteName; 

                string protocol = "";
                if (Slot.IsIPv6)
                    protocol = "6";
                else
                    protocol = "4";

                // LinkTag is cryption_vector_protocol. Cryption is U when no cryption method is
                // set, N when a method is set but the network is flagged as sure, and otherwise
                // the method's description upper-cased. Example: an unencrypted IPv6 slot on the
                // LAN gives "U_LAN_6".
                string cryptMethod = "";
                string vector = "";
                if (Slot.EndPointCaps.IsOutsideLAN)
                    vector = "WAN";
                else
                    vector = "LAN";
                
                if (Slot.EndPointCaps.CryptingMethod != VNWCryptingMethod.VNW_CRYPT_NONE)
                {
                    if (!Slot.EndPointCaps.IsNetworkSure)
                        cryptMethod = Slot.EndPointCaps.CryptingMethod.ReturnDescription().ToUpper();
                    else
                        cryptMethod = "N";
                }
                else
                    cryptMethod = "U";

                info.LinkTag = cryptMethod + "_" + vector + "_"  + protocol;

                // Link kind is "Réplication" when the session has a service part; otherwise it is
                // the TA part's role. With a maintenance session ID, that role is prefixed by
                // "MAINT_" and the access level and followed by " - " and the session ID. It is
                // the unknown text when the session is not logged in or has neither part.
                if (SessionData.bIsLoggued)
                {
                    if (rep_part != null)
                        info.LinkKind = "Réplication";
                    else if (ta_part != null)
                    {
                        if (SessionData.MaintenanceSessionId != null)
                        {
                            StringBuilder sb = new StringBuilder();
                            sb.Append("MAINT_");
                            sb.Append(Convert.ToString(SessionData.MaintenanceLevelAccess));
                            sb.Append(" ");
                            sb.Append(ta_part.WorkingAs.ReturnDescription());
                            sb.Append(" - ");
                            sb.Append(SessionData.MaintenanceSessionId);
                            info.LinkKind = sb.ToString();
                        }
                        else
                            info.LinkKind = ta_part.WorkingAs.ReturnDescription();
                    }
                    else
                        info.LinkKind = unknown;
                }
                else 
                    info.LinkKind = unknown;

                if (SessionData.bIsLoggued)
                {
                    if (rep_part != null)
                    {
                        // Replication peers are named by their service name and remote NUR, e.g.
                        // "Site A (NUR 42)".
                        info.Name = $"{rep_part.ServiceName} (NUR {rep_part.RemoteNUR})";
                    }
                    else if (ta_part != null)
                    {
                        info.Name = FormatString.StylePrenom(ta_part.Username);
                    }
                    else
                    {
                        info.Name = unknown;
                    }
                }
                else
                {
                    info.Name = unknown;
                }
                // Measured against UtcNow, so CreatedAt must be in UTC; the int cast drops the
                // fractional seconds.
                info.ConnectTime = (int)(DateTime.UtcNow - Slot.CreatedAt).TotalSeconds;
                info.IdleTime = (int)Slot.IdleSince.TotalSeconds;

                // For each priority the backlog is the daemon's maximum LOA minus this sender's
                // position. It is set only when the position is non-zero and behind the maximum:
                // max 1500 and position 1200 give 300 pending. The high, normal and low priorities
                // are examined only if the undefined priority, reported as OpUR, has operations to
                // send.
                if (SessionData.bIsLoggued)
                {
                    if (rep_part != null)
                    {
                        RepJobsSenderCache c = rep_part.SendSupplier;
                        UInt64 position;
                        RepPriorities rp = RepPriorities._UNDEFINED;
                        if (c.HaveOperationToSend(rp))
                        {
                            position = rep_part.SendSupplier.GetOAPosition(rp);
                            if (position > 0)
                            {
                                UInt64 maxposition = parentDaemon.GetMaxLOA(rp);
                                if (maxposition > position)
                                    info.OpUR = (long)(maxposition - position);
                            }
                            rp = RepPriorities._HIGHT;
                            if (c.HaveOperationToSend(rp))
                            {
                                position = rep_part.SendSupplier.GetOAPosition(rp);
                                if (position > 0)
                                {
                                    UInt64 maxposition = parentDaemon.GetMaxLOA(rp);
                                    if (maxposition > position)
                                        info.OpHA = (long)(maxposition - position);
                                }
                            }
                            rp = RepPriorities._NORMAL;
                            if (c.HaveOperationToSend(rp))
                            {
                                position = rep_part.SendSupplier.GetOAPosition(rp);
                                if (position > 0)
                                {
                                    UInt64 maxposition = parentDaemon.GetMaxLOA(rp);
                                    if (maxposition > position)
                                        info.OpMO = (long)(maxposition - position);
                                }
                            }
                            rp = RepPriorities._LOW;
                            if (c.HaveOperationToSend(rp))
                            {
                                position = rep_part.SendSupplier.GetOAPosition(rp);
                                if (position > 0)
                                {
                                    UInt64 maxposition = parentDaemon.GetMaxLOA(rp);
                                    if (maxposition > position)
                                        info.OpBA = (long)(maxposition - position);
                                }
                            }
                        }
                    }
                }

                // Converts bytes per second into kilobits per second: 125000 bytes/s × 8 / 1000
                // gives 1000.
                info.StatsInBP = (double)Slot.Stats.Receive.VolumeTransmitted.ValuePerSecond * 8 / 1000.0d;
                info.StatsOutBP = (double)Slot.Stats.Send.VolumeTransmitted.ValuePerSecond * 8 / 1000.0d;

                // Operation rates exist only for sessions with a service part; all other slots
                // keep 0.
                if (rep_part != null)
                {
                    info.StatsInOps = (double)rep_part.OpInStats.ValuePerSecond;
                    info.StatsOutOps = (double)rep_part.OpOutStats.ValuePerSecond;
                }

                // Protocol options are rendered by the daemon for this specific slot.
                info.ProtocolOptions = parentDaemon.GetOptions(Slot);
            }
            return slotList;
        }



        [Description("Description d'une tâche en cours d'exécution")]
        public class ProcessInfoTask
        {
            [Description("Date du début de la tâche")]
            public System.DateTime Date;

            [Description("Nom de la tâche")]
            public string TaskName;

            [Description("Tâche en cours")]
            public string Step;
        }



        /// <summary>
        /// Owner fields default to empty strings and OwnerType to 0, the "unknown" value listed in
        /// its description.
        /// </summary>
        [Description("Description d'un processus en cours sur le service de réplication")]
        public class ProcessInfo
        {
            public ProcessInfo()
            {
            }

            public ProcessInfo(ReplicationDaemon daemon)
            {
            }

            [Description("Identifiant du processus (n° d'opération")]
            public UInt64 Id;

            [Description("Identifiant du fil d'éxécution, lorsqu'il est nommé")]
            public string ThreadId = "";

            [Description("Nom du processus, lorsqu'il est nommé")]
            public string Name = "";

            [Description("Type de propriétaire. 0 = inconnu, 1 = profil, 2 = service, 3 = device")]
            public int OwnerType = 0;

            [Description("Identifiant du propriétaire")]
            public string Owner = "";

            [Description("Nom du propriétaire, lorsqu'il est connu")]
            public string OwnerName = "";

            [Description("Terminaison réseau, lorsqu'existente")]
            public string RemoteEndPoint = "";

            /// <summary>
            /// In ProcessList output this list is ordered most recent step first, after the last
            /// log entry has been moved into Name.
            /// </summary>
            [Description("Cheminement de la tâche en cours pour ce processus")]
            public List<ProcessInfoTask> Tasks = new List<ProcessInfoTask>();
        }



        [PHCAPI("ID")]
        [PHCAPIMethodDoc("Renvoi la liste des processus et fils d'exécution en cours sur le système, ainsi que leur état et leur tâche respective.", null, "Liste de description de processus")]
        public List<ProcessInfo> ProcessList(RepDaemon parentDaemon, ProgressTraitment pgTraitment, HttpResponse r)
        {
            var infoList = new List<ProcessInfo>();

            // The dump is copied into a list before iterating, so the loop walks a fixed set of
            // trackers.
            var il = new List<ProgressTraitment>(ProgressTraitment.ProcessesDump());
            foreach (ProgressTraitment pg in il)
            {
                ProcessInfo pinfo;
                if (pg is SQLDirectReader)
                    continue;

                // The log name is only provisional; below it is replaced by the last log entry's
                // task name.
                pinfo = new ProcessInfo(){
                    Id = pg.ID,
                    Name = pg.Logs.Name,
                };

                DateTime lastDate = DateTime.UtcNow;
                // lastDate ends as the RejoinDate of the final log item, which dates the Idle
                // placeholder; UtcNow is only its starting value.
                foreach (TemplateObjet.Progression.LogProcessItem pt in pg.DumpProcessLog())
                {
                    lastDate = pt.RejoinDate;
                    pinfo.Tasks.Add(new ProcessInfoTask(){
                        Date = pt.StartedDate,
                        TaskName = pt.Name.Translate(),
                        Step = pt.Step.Translate(),
                    });
                }

                if (pinfo.Tasks.Count == 0)
                    continue;

                // Example: log entries A, B, C give Name C and Tasks [B, A]. A single entry A
                // gives Name A and one "Idle" task dated at A's RejoinDate.
                pinfo.Name = pinfo.Tasks[pinfo.Tasks.Count - 1].TaskName;
                pinfo.Tasks.RemoveAt(pinfo.Tasks.Count - 1);
                pinfo.Tasks.Reverse();
                if (pinfo.Tasks.Count == 0)
                    pinfo.Tasks.Add(new ProcessInfoTask(){
                        Date = lastDate,
                        TaskName = "Idle",
                    });

                // A non-empty initiator is appended, e.g. "Export - admin".
                if (pg.Initiator != null && pg.Initiator != "")
                    pinfo.Name = pinfo.Name + " - " + pg.Initiator;
                
                infoList.Add(pinfo);
            }

            // Sorting by Id keeps the output order stable between calls, whatever order the dump
            // returns.
            infoList.Sort((Health.ProcessInfo a, Health.ProcessInfo b)=>{ return a.Id.CompareTo(b.Id); });

            return infoList;
        }




        [Description("Données descriptives sur une table de la base de données")]
        public class DbTableInfo
        {
            [Description("Nom de la table")]
            public string Name;

            [Description("Taille estimée de la table")]
            public long Size;

            [Description("Nombre d'éléments estimé présents dans la table")]
            public long RecordsCount;

            /// <summary>
            /// Names of the table's upward relations (RelationMontante) that are not validated in
            /// the pool's schema; empty when the schema does not know the table.
            /// </summary>
            [Description("Liste des clés non validées")]
            public List<string> KeysNotValidated = new List<string>();
        }



        [Description("Données descriptives de la base de données")]
        public class DbInfo
        {
            /// <summary>
            /// -1 when the daemon has no queue statistics or they report a size of 0.
            /// </summary>
            [Description("Taille estimée de la base de données")]
            public long Size;

            [Description("Nombre de connexions maximum utilisable, si 0, alors non limité")]
            public int NbConnectionsMax;

            [Description("Nombre de connexions actives en cours d'utilisation")]
            public int NbConnectionsBusy;

            [Description("Nombre de connexions ouvertes en attente d'utilisation")]
            public int NbConnectionsOpened;

            /// <summary>
            /// 2000-01-01 when the stored restore value cannot be read or converted.
            /// </summary>
            [Description("Date de mise en service de la base de données")]
            public DateTime LastRestore;

            [Description("Date de dernière synchronisation")]
            public DateTime LastSync;

            [Description("Date de la dernière sauvegarde")]
            public DateTime LastBackup;

            [Description("SGBDM utilisé")]
            public string SGBDM = "";

            [Description("URL de connexion à la base de données")]
            public string URL = "";

            [Description("Statistiques par tables")]
            public DbTableInfo[] Tables;
        }



        [PHCAPI("ID", null, true)]
        [PHCAPIMethodDoc("Renvoi la liste des tables et des informations les concernants.", null, "Liste de description de statistiques de table")]
        public DbInfo DbTableStats(ContexteReplicateur ctx, RepDaemon parentDaemon, [PHCAPIParamDoc("Précise que nous souhaitons avoir le détail par tables.")] bool statsTables = true, [PHCAPIParamDoc("Nom de la table recherchée. Si non précisé, alors renvoi les informations de toutes les tables.")] string table = null)
        {
            var dbInfo = new DbInfo();
            
            if (statsTables)
            {
                var results = new List<DbTableInfo>();
            
                // Sizes include indexes and TOAST (pg_total_relation_size). The row count is
                // PostgreSQL's live tuple estimate from statistics, not an exact count. The left
                // join can give a NULL n_live_tup, counted as 0.
                string sql = "SELECT tablename, pg_total_relation_size(tablename::varchar), n_live_tup FROM pg_tables AS t LEFT JOIN pg_stat_user_tables AS st ON (t.tablename = st.relname) WHERE t.schemaname='public'";
                // A null or empty table name means all public tables; otherwise the escaped name
                // restricts the query to that one table.
                if ((table != null) && (table != ""))
                    sql += string.Format(" AND tablename = '{0}'", TemplateObjet.API.FormatString.SqlEscape(table));
                sql += " ORDER BY pg_total_relation_size(tablename::varchar) DESC";
            
                ctx.SQLReader(sql, row =>
                {
                    var res = new DbTableInfo();
                    res.Name = row.DataReader.GetString(0);
                    res.Size = row.DataReader.GetInt64(1);
                    res.RecordsCount = row.DataReader.IsDBNull(2) ? 0 : row.DataReader.GetInt64(2);

                    // Looks up the PostgreSQL table name in the pool's in-memory schema to collect
                    // its non-validated relations.
                    InfoTable _ta = ctx.Pool.BaseSchema.ReturnObject(res.Name);
                    if (_ta != null)
                    {
                        foreach (DescriptionRelation rel in _ta.RelationMontante)
                        {
                            if (!rel.IsValidated)
                                res.KeysNotValidated.Add(rel.Name);
                        }
                    }

                    results.Add(res);
                });
            
                dbInfo.Tables = results.ToArray();
            }
            else
            {
                dbInfo.Tables = new DbTableInfo[0];
            }

            // The three counters are read one after another from the live pool, so they may come
            // from slightly different moments.
            dbInfo.NbConnectionsMax = parentDaemon.SqlPool.MaxConcurrentConnect;
            dbInfo.NbConnectionsBusy = parentDaemon.SqlPool.NbUsedConnections;
            dbInfo.NbConnectionsOpened = parentDaemon.SqlPool.NbActiveConnections;
        
            // The engine is described only when the pool knows its version, e.g. type description
            // followed by the version text; otherwise SGBDM stays empty.
            if (parentDaemon.SqlPool.VersionSGBDM != null)
                dbInfo.SGBDM = parentDaemon.SqlPool.TypeBase.ReturnDescription() + " " + parentDaemon.SqlPool.VersionSGBDM.ToString();

            dbInfo.URL = parentDaemon.SqlPool.DbURL.ToSecureString();
        
            // The size comes from the last queue statistics peeked from the daemon, not from a
            // query here; missing statistics or a zero size are reported as -1.
            RepDbStats dbStats = parentDaemon.PeekQueueStats();
            if ((dbStats != null) && (dbStats.DBSize > 0))
                dbInfo.Size = (long)dbStats.DBSize;
            else
                dbInfo.Size = -1;

            // Any exception while reading or converting the restore date falls back to 2000-01-01.
            // The backup and sync dates instead pass "2000-01-01" as the default value to
            // GetInternalValue.
            try
            {
                dbInfo.LastRestore = parentDaemon.GetInternalValue(InternalDataTypes._LAST_DB_RESTORE).FromSQLDateTime();
            }
            catch (Exception)
            {
                dbInfo.LastRestore = new System.DateTime(2000, 1, 1);
            }

            dbInfo.LastBackup = parentDaemon.GetInternalValue(InternalDataTypes._LAST_BACKUP_DATE, "2000-01-01").FromSQLDateTime();
            dbInfo.LastSync = parentDaemon.GetInternalValue(InternalDataTypes._LAST_SYNC_DATE, "2000-01-01").FromSQLDateTime();

            return dbInfo;
        }



        [PHCAPI(null, null, true)]
        [PHCAPIMethodDoc("Provoque le signalement immédiat du service de réplication au magasin de licence de ZALVAREN Informatique")]
        public void SignalNow(HttpResponse response, RepDaemon parentDaemon, ProgressTraitment tt)
        {
            parentDaemon.SignalUsing(tt);
        }



        [PHCAPI(null, null, true)]
        [PHCAPIMethodDoc("Renvoi la description de la licence actuellement installée sur le système", null, "Liste de description de processus")]
        public LicenceInfo LicenceDescription(RepDaemon parentDaemon)
        {
            LicenceInfo ret = new LicenceInfo();
            IOLicence.IOLicence lic = parentDaemon.Licence;
            if (lic != null)
            {
                List<LicenceOptionInfo> infos = new List<LicenceOptionInfo>();
                foreach (IOLicenceOptions opt in Enum.GetValues(typeof(IOLicenceOptions)))
                {
                    if (opt == IOLicenceOptions._XVERSION)
                        continue;
                    if (opt == IOLicenceOptions.PRIVATE_SERVICE_ID)
                        continue;
                    if (opt == IOLicenceOptions.PRIVATE_LAST_SRV_UPDATE)
                        continue;
                    if (IOLicence.IOLicence.IsObsolete(opt))
                        continue;

                    // DateTime.MinValue from these getters means no such date. The branches choose
                    // a validity range, an expiry only, a start only, or the raw option value, and
                    // dates use the current culture's short pattern "d".
                    DateTime force_s = lic.GetOptionActivationDate(opt);
                    DateTime force_e = lic.GetOptionExpirationDate(opt);

                    string value = null;
                    if (force_e != DateTime.MinValue && force_s != DateTime.MinValue)
                    {
                        value = LoadPack.StringFormat("valable du {0} au {1}", force_s.ToString("d"), force_e.ToString("d"));
                    }
                    else
                    if (force_e != DateTime.MinValue)
                    {
                        value = LoadPack.StringFormat("expire le {0}", force_e.ToString("d"));
                    }
                    else
                    if (force_s != DateTime.MinValue)
                    {
                        value = LoadPack.StringFormat("à partir du {0}", force_s.ToString("d"));
                    }
                    else
                    {
                        value = lic.GetOption(opt);
                    }

                    LicenceOptionInfo opti = new LicenceOptionInfo();
                    opti.ID = opt.ToString();
                    opti.Name = opt.ReturnDescription();

                    // Null, empty or "0" values are shown as the translated "Non souscrite", so a
                    // numeric option set to 0 reads as not subscribed.
                    if (value != null && value != "0" && value != "")
                        opti.Value = value;
                    else
                        opti.Value = LoadPack.Translate("Non souscrite");

                    infos.Add(opti);
                }

                ret.Description = infos.ToArray();

                List<TokenUsageInfo> tknUsage = new List<TokenUsageInfo>();
                TokensCollection tokens = parentDaemon.LTokens;
                // Without a token collection, TokenUsage is an empty array, not null.
                if (tokens != null)
                {
                    Dictionary<TokenKind, int> licToken = lic.NbOriginalTokens();
                    Dictionary<TokenKind, int> availToken = tokens.NbTokens(TokenState._AVAILABLE);
                    Dictionary<TokenKind, int> usedToken = tokens.NbTokens(TokenState._USED);
                    // Every TokenKind appears, with 0 for kinds missing from any of the three
                    // dictionaries. Example: a kind granted 10 with 3 in use and none available
                    // reports Licence 10, Used 3, Available 0.
                    foreach (TokenKind tk in Enum.GetValues(typeof(TokenKind)))
                    {
                        TokenUsageInfo tki = new TokenUsageInfo();
                        tki.TokenType = tk;
                        tki.TokenName = tki.TokenType.ReturnDescription();
                        tki.Licence = (licToken.ContainsKey(tk)) ? licToken[tk] : 0;
                        tki.Available = (availToken.ContainsKey(tk)) ? availToken[tk] : 0;
                        tki.Used = (usedToken.ContainsKey(tk)) ? usedToken[tk] : 0;
                        tknUsage.Add(tki);
                    }
                }

                ret.TokenUsage = tknUsage.ToArray();
            }
            return ret;
        }



        [Description("Description d'une utilisation de jeton")]
        public class TokenUsageInfo
        {
            [Description("Type de jeton")]
            public TokenKind TokenType;

            [Description("Nom d'usage du type de jeton")]
            public string TokenName = "";

            [Description("Nombre de jetons du type TokenType accordés par la licence")]
            public int Licence;

            [Description("Nombre de jetons du type TokenType disponible sur le service")]
            public int Available;

            [Description("Nombre de jetons du type TokenType utilisés sur le service")]
            public int Used;
        }



        [Description("Description d'une option de licence")]
        public class LicenceOptionInfo
        {
            [Description("ID immuable de l'option")]
            public string ID;

            [Description("Nom de l'option")]
            public string Name;

            [Description("Valeur")]
            public string Value;
        }




        [Description("Description d'une licence d'utilisation du logiciel")]
        public class LicenceInfo
        {
            [Description("Options et description de la licence")]
            public LicenceOptionInfo[] Description;

            [Description("Utilisation des jetons de la licence")]
            public TokenUsageInfo[] TokenUsage;
        }



        /// <summary>
        /// Key/value entry for EnvironmentInfo; ID is the stable key matched by the key filter, and
        /// Name is translated into the current culture.
        /// </summary>
        [Description("Description d'une option de licence")]
        public class EnvInfo
        {
            
            public EnvInfo()
            {
            }
            
            public EnvInfo(string id, string name, string value)
            {
                this.ID = id;
                this.Name = name;
                this.Value = value;
            }

            [Description("ID immuable de la clé")]
            public string ID;

            [Description("Nom localisé de la clé")]
            public string Name;

            [Description("Valeur")]
            public string Value;
        }



        [PHCAPI(null, null, true)]
        [PHCAPIMethodDoc("Obtient des informations diverses sur l'environnement du programme", null, "Informations diverses sur le système, sous forme de clé/valeur")]
        public List<EnvInfo> EnvironmentInfo(HttpResponse response, RepDaemon parentDaemon, WebServiceSession session, [PHCAPIParamDoc("Précisez une clé d'information pour en obtenir sa valeur, sinon, renvoi une liste d'information complète")] string key = null)
        {
            List<EnvInfo> ret = new List<EnvInfo>();
            CultureInfo ci = LoadResources.LoadPack.CurrentCulture;
            IOLicence.IOLicence lic = parentDaemon.Licence;
            // A licence whose XML is empty is treated as absent, so its serial number and owner
            // show "n/a".
            if (lic.LicenceXML == "")
                lic = null;

            string serviceIdentity;
            // Example: alias "Main" on host h1 with standard port 8080 gives "Main (h1:8080)"; a
            // missing or blank alias gives "h1:8080".
            if (parentDaemon.Config.RemoteConfiguration != null && parentDaemon.Config.RemoteConfiguration.RepAlias.Trim() != "")
            {
                serviceIdentity = $"{parentDaemon.Config.RemoteConfiguration.RepAlias.Trim()} ({parentDaemon.Config.HostName}:{parentDaemon.Config.StdListenPort})";
            }
            else
            {
                serviceIdentity = $"{parentDaemon.Config.HostName}:{parentDaemon.Config.StdListenPort}";
            }
                
            string nur = null;
            // Without a daemon environment, the NUR entry shows "n/a".
            if (parentDaemon.Environment != null)
                nur = parentDaemon.Environment.NUR.ToString();
        
            ret.Add(new EnvInfo("machine-id", LoadResources.LoadPack.Translate(ci, "# de machine"), IOLicence.IOLicenceKeeper.GetComputerID()));
            ret.Add(new EnvInfo("service-id", LoadResources.LoadPack.Translate(ci, "Nom du service"), serviceIdentity));
            ret.Add(new EnvInfo("licence-serial-number", LoadResources.LoadPack.Translate(ci, "Numéro de série"), (lic != null) ? lic.LicenceID : "n/a"));
            ret.Add(new EnvInfo("licence-owner", LoadResources.LoadPack.Translate(ci, "Licence accordée à "), (lic != null) ? lic.Name : "n/a"));
            ret.Add(new EnvInfo("nur", LoadResources.LoadPack.Translate(ci, "Numéro Unique de Réplication"), (nur != null) ? nur : "n/a"));

            var cert = parentDaemon.ServiceCertificate;
            ret.Add(new EnvInfo("certificate", LoadResources.LoadPack.Translate(ci, "Certificat de sécurité"),
                cert == null ? "aucun" : LoadResources.LoadPack.StringFormat("attribué à {0} pour {1} par {2}", X509Utils.GetCertIssuerName(cert), X509Utils.GetCertOwnerHost(cert), X509Utils.GetCertIssuerName(cert))));
            
            // On prend en compte que les demandes de stats faites via le serveur
            if (session != null || response.Request.LinkType == LinkType._RELAY || response.Request.LinkType == LinkType._LOCAL_HOST)
            {
                ret.Add(new EnvInfo("online-since", LoadResources.LoadPack.Translate(ci, "En fonctionnement depuis"),
                    parentDaemon.OnlineSince.ToLongDateString() + " " + parentDaemon.OnlineSince.ToShortTimeString()));
                ret.Add(new EnvInfo("online-time", LoadResources.LoadPack.Translate(ci, "Durée de fonctionnement"),
                    parentDaemon.OnlineTime.FormatDuration()));
                ret.Add(new EnvInfo("system-date", LoadResources.LoadPack.Translate(ci, "Date système (GMT)"),
                    DateTime.Now.ToUniversalTime().ToLongDateString()));
                ret.Add(new EnvInfo("system-time", LoadResources.LoadPack.Translate(ci, "Heure système (GMT)"),
                    DateTime.Now.ToUniversalTime().ToLongTimeString()));
                ret.Add(new EnvInfo("product-version", LoadResources.LoadPack.Translate(ci, "Version"),
                    LoadPack.ProductVersionToString()));
                ret.Add(new EnvInfo("os-version", LoadResources.LoadPack.Translate(ci, "Système d'exploitation"),
                    VersionOs.NameOs(Environment.OSVersion)));

                string machineVersion = "Microsoft .NET";
                // Mono exposes its version through the non-public static
                // Mono.Runtime.GetDisplayName, found here by reflection; on other runtimes the
                // type is absent and "Microsoft .NET" is kept.
                var monoRuntime = typeof(object).Assembly.GetType("Mono.Runtime");
                if (monoRuntime != null)
                {
                    var displayName = monoRuntime.GetMethod(
                        "GetDisplayName",
                        BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.ExactBinding |
                        BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    if (displayName != null)
                    {
                        machineVersion = "Mono " + (string)displayName.Invoke(null, null);
                    }
                }
                ret.Add(new EnvInfo("csharp-clr", LoadResources.LoadPack.Translate(ci, "Machine virtuelle"),
                    machineVersion));
                ret.Add(new EnvInfo("framework-version", LoadResources.LoadPack.Translate(ci, "Framework .NET"),
                    Environment.Version.ToString()));
                    
                // Joins the two-letter codes of the supported neutral cultures with ", ", e.g.
                // "fr, en".
                StringBuilder acceptedCulture = new StringBuilder();
                foreach (System.Globalization.CultureInfo nci in LoadResources.LoadPack.NeutralCultures)
                {
                    if (acceptedCulture.Length > 0)
                        acceptedCulture.Append(", ");
                    acceptedCulture.Append(nci.TwoLetterISOLanguageName);
                }
                ret.Add(new EnvInfo("system-accepted-culture", LoadResources.LoadPack.Translate(ci, "Langues prises en charge"),
                    acceptedCulture.ToString()));
                ret.Add(new EnvInfo("system-culture", LoadResources.LoadPack.Translate(ci, "Culture du système"),
                    LoadPack.CurrentCulture.DisplayName + " (" + LoadPack.CurrentCulture.TwoLetterISOLanguageName + ")"));
                ret.Add(new EnvInfo("cpu-number", LoadResources.LoadPack.Translate(ci, "Nombre de processeurs"),
                    Environment.ProcessorCount.ToString()));
                ret.Add(new EnvInfo("gc-size", LoadResources.LoadPack.Translate(ci, "Mémoire occupée"),
                    LoadPack.FormatSize(ci, false, Environment.WorkingSet)));
                // GetTotalMemory(true) forces a full collection before measuring, so this call can
                // pause the process briefly.
                ret.Add(new EnvInfo("gc-memory", LoadResources.LoadPack.Translate(ci, "Mémoire GC"),
                    LoadPack.FormatSize(ci, false, GC.GetTotalMemory(true))));
                ret.Add(new EnvInfo("pid",  LoadResources.LoadPack.Translate(ci, "Processus ID"),
                    System.Diagnostics.Process.GetCurrentProcess().Id.ToString()));

                var jsonEps = new HashSet<string>();
                var endPointsSummary = new StringBuilder();
                foreach (var endPoint in response.Request.HttpServer.CurrentlyListenOn)
                {
                    var endPointKey = endPoint.ToString();
                    endPointsSummary.Append(endPointKey);
                    endPointsSummary.AppendLine();
                    jsonEps.Add(endPointKey);
                }

                foreach (var configEndPoint in response.Request.HttpServer.Configuration.BindAddresses)
                {
                    var configKey = configEndPoint.ToString();
                    if (!jsonEps.Contains(configKey))
                    {
                        endPointsSummary.Append(configKey);
                        endPointsSummary.Append(" [ERR]");
                        endPointsSummary.AppendLine();
                    }
                }
                
                ret.Add(new EnvInfo("web-address", LoadResources.LoadPack.Translate(ci, "Adresses d'écoute"),
                    endPointsSummary.ToString()));
                if (parentDaemon.IsIsolated)
                    ret.Add(new EnvInfo("isolation-mode", LoadResources.LoadPack.Translate(ci, "Fonctionnement en mode isolé"),
                        LoadResources.LoadPack.Translate(ci, "Actif")));
                else
                    ret.Add(new EnvInfo("isolation-mode", LoadResources.LoadPack.Translate(ci, "Fonctionnement en mode isolé"),
                        LoadResources.LoadPack.Translate(ci, "Non, mode normal")));

                StringBuilder sbHost = new StringBuilder();
                // The start type depends on the static executing method: console mode reports
                // "Console", any other mode reports "Service".
                if (RepDaemon._ExecutingMethod == UpdateParams.ExecutingMethod._CONSOLE)
                    sbHost.Append(LoadResources.LoadPack.Translate(ci, "Console"));
                else
                    sbHost.Append(LoadResources.LoadPack.Translate(ci, "Service"));
                ret.Add(new EnvInfo("start-type", LoadResources.LoadPack.Translate(ci, "Type de démarrage"),
                    sbHost.ToString()));

                if (parentDaemon.PreviouslyCleanlyClosed)
                    ret.Add(new EnvInfo("start-state", LoadResources.LoadPack.Translate(ci, "Etat de démarrage"),
                        LoadResources.LoadPack.Translate(ci, "Propre")));
                else
                    ret.Add(new EnvInfo("start-state", LoadResources.LoadPack.Translate(ci, "Etat de démarrage"),
                        LoadResources.LoadPack.Translate(ci, "Redémarrage après plantage ou blocage")));

                ret.Add(new EnvInfo("classic-max-ta", LoadResources.LoadPack.Translate(ci, "Nombre de connexions TA ancien système"),
                    parentDaemon.NbConnexionsTA.ToString()));
                ret.Add(new EnvInfo("classic-max-rep", LoadResources.LoadPack.Translate(ci, "Nombre de connexions Réplication ancien système"),
                    parentDaemon.NbConnexionsREP.ToString()));
                ret.Add(new EnvInfo("classic-busy-slots", LoadResources.LoadPack.Translate(ci, "Nombre de slot occupés ancien système"),
                    parentDaemon.NbBusySlots.ToString()));
                ret.Add(new EnvInfo("classic-max-slots", LoadResources.LoadPack.Translate(ci, "Nombre de slots maximums"),
                    parentDaemon.NbSlotsMaximum.ToString()));

                ret.Add(new EnvInfo("telemaintenance", LoadResources.LoadPack.Translate(ci, "Télémaintenance"),
                    parentDaemon.CurrentGlobalParams.GetBool("ParamsRemoteMaintenance") ? "autorisée" : "non active"));

                // Always reported as unlimited; no daemon value is read for it.
                ret.Add(new EnvInfo("max-concurrent-wan-download", LoadResources.LoadPack.Translate(ci, "Nombre max. de téléchargement de fichiers distants"),
                    "∞"));
            }

            // Filtering happens after the whole list is built, so a key always costs the full
            // collection, including the forced garbage collection.
            if (key != null)
            {
                var filtered = new List<EnvInfo>();
                foreach (var k in ret)
                {
                    if (k.ID == key)
                        filtered.Add(k);
                }

                return filtered;
            }
            else
            {
                return ret;
            }
        }



        /// <summary>
        /// Readed and Written hold per-second byte rates averaged over the sampling interval in
        /// NetStats.
        /// </summary>
        [Description("Description d'une statistique d'entrées/sorties d'une adresse d'écoute")]
        public class IOStatistic
        {
            [Description("Nom du dispositif d'écoute")]
            public string Device;

            [Description("Nombre d'octets reçus par seconde")]
            public long Readed;

            [Description("Nombre d'octets envoyés par seconde")]
            public long Written;
        }


        [Description("Description des statistiques d'entrées/sorties")]
        public class IOStatistics
        {
            /// <summary>
            /// Sums the per-link-type rates only; the per-address rates are not added into it.
            /// </summary>
            [Description("Aggrégation de toutes les statistiques pour ce serveur")]
            public IOStatistic Total;
            
            [Description("Statistiques par type de lien réseau")]
            public IOStatistic[] StatsPerLinkType;
            
            [Description("Statistiques par adresses d'écoute")]
            public IOStatistic[] StatsPerListenAddress;
        } 
             

        [PHCAPI(null, null, true)]
        [PHCAPIMethodDoc("Renvoi la liste des processus et fils d'exécution en cours sur le système, ainsi que leur état et leur tâche respective.", null, "Liste de description de processus")]
        public IOStatistics NetStats(RepDaemon parentDaemon, HttpServer server, HttpResponse response)
        {
            IOStatsCollection c1 = server.GetStatistics();
            System.Threading.Thread.Sleep(1000);
            IOStatsCollection c2 = server.GetStatistics();

            // Uses the difference between the snapshots' CopiedSince values rather than assuming
            // exactly 1000 ms; e.g. 2,500,000 bytes over 1.25 s gives 2,000,000 per second.
            var interval = c2.CopiedSince - c1.CopiedSince;
            var newStats = c2 - c1;

            IOStatistic total = new IOStatistic();
            total.Device = "Total";

            IOStatistics retval = new IOStatistics();
            retval.Total = total;

            var linkTypes = (LinkType[])Enum.GetValues(typeof(LinkType));
            retval.StatsPerLinkType = new IOStatistic[linkTypes.Length];
            foreach (LinkType lt in linkTypes)
            {
                IOStatistic stat = new IOStatistic();
                // Entries are indexed by the LinkType numeric value, so the array lines up only if
                // those values run from 0 to Length-1.
                retval.StatsPerLinkType[(int)lt] = stat;
                
                stat.Device = lt.ReturnDescription();
                
                IOStats s = newStats[lt];
                stat.Readed = (long)((double)(s.Readed) / interval.TotalSeconds);
                stat.Written = (long)((double)(s.Written) / interval.TotalSeconds);

                // The total adds up the already truncated per-type rates.
                total.Readed += stat.Readed;
                total.Written += stat.Written;
            }

            var addresses = newStats.ListenAddresses;
            retval.StatsPerListenAddress = new IOStatistic[addresses.Length];
            
            // Addresses are stored in the order the new statistics list them, with a running
            // index.
            int i = 0;
            foreach (ListenAddressDirective addr in addresses)
            {
                IOStatistic stat = new IOStatistic();
                retval.StatsPerListenAddress[i++] = stat;

                stat.Device = addr.ToString();
                
                IOStats s = newStats[addr];
                stat.Readed = (long)((double)(s.Readed) / interval.TotalSeconds);
                stat.Written = (long)((double)(s.Written) / interval.TotalSeconds);
            }

            return retval;
        }




    }
}
