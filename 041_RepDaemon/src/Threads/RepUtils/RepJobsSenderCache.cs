/*
 * Keeps a window of operations still to send to a remote peer for each replication priority. The
 * window is loaded from the operations table in OA ranges of up to 1000 and filtered against the
 * remote map and the job flags. RepJobsSenderCache owns one RepJobPCache for each RepPriorities
 * value, indexed by the enum's integer, together with a RemoteMap of what the peer already holds
 * and the filter settings. Peek reloads a cache only when it is empty and new operations were
 * signalled, then returns its first item. Done records the operation in RemoteMap, removes it from
 * the cache and moves the OA position past it. ResetCache clears everything so that the next Peek
 * starts again from a key step.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using LoadResources;
using RepCommon.Constantes;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionBase.Replication.Utilities;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Threads.RepUtils
{
    /// <summary>
    /// Per-priority cache. Every access to the item list goes through the list's monitor, taken
    /// with CancelableEnterMonitor, and the counter lock is always taken inside it.
    /// </summary>
    internal class RepJobPCache
    {
        /// <summary>
        /// Width of each OA range requested per query while looking for operations to send.
        /// </summary>
        public const int CacheMaxNoItems = 1000;
        public RepPriorities PriorityHandled;
        private RepJobsSenderCache _ParentCentralCache;
        private object _OpCountSyncObj = new object();
        /// <summary>
        /// Count of operations signalled since the last load. It starts at 1 so the first Peek
        /// loads, and 0 means an empty cache is not reloaded.
        /// </summary>
        private int _OpCount = 1;
        private readonly List<RepJobsSenderCacheItem> _Cache = new List<RepJobsSenderCacheItem>();
        /// <summary>
        /// OA at which the next load starts. 0 means unknown and makes the next load call
        /// FindKeyStep first. It is read directly by GetOAPosition.
        /// </summary>
        internal ulong _CachePositionOA = 0;
        /// <summary>
        /// True during a query, so HaveOperationToSend reports pending work while the cache is
        /// briefly empty.
        /// </summary>
        private bool _Loading = false;

        public RepJobPCache(RepJobsSenderCache ParentCache, RepPriorities PriorityHandled)
        {
            _ParentCentralCache = ParentCache;
            this.PriorityHandled = PriorityHandled;
        }

        public void SignalNewOperation()
        {
            lock (_OpCountSyncObj)
            {
                _OpCount++;
            }
        }

        public void ResetCache(ProgressTraitment ClearCacheTraitment)
        {
            // Same order as Peek, list monitor first and then counter lock, so the two cannot
            // deadlock. Setting the counter to 1 and the position to 0 makes the next Peek search
            // for a key step and reload.
            ClearCacheTraitment.CancelableEnterMonitor(_Cache);
            try
            {
                lock (_OpCountSyncObj)
                {
                    _OpCount = 1;
                    _CachePositionOA = 0; // Force un rechargement du cache
                    _Cache.Clear();
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(_Cache);
            }
        }

        /// <summary>
        /// Read without locking. It is true while loading, while items remain, or when new
        /// operations were signalled.
        /// </summary>
        public bool HaveOperationToSend()
        {
            return _Loading || _Cache.Count > 0 || _OpCount > 0;
        }

        public bool IsLoadingCache()
        {
            return _Loading;
        }

        /// <summary>
        /// Finds the item by OpId. When it is found, the item is removed and the position becomes
        /// its LOA plus one, so a later reload starts after it. An unknown id changes nothing, and
        /// the result is always 0.
        /// </summary>
        public ulong Done(ProgressTraitment DoneTraitment, ulong OpId)
        {
            DoneTraitment.CancelableEnterMonitor(_Cache);
            try
            {
                int foundIndex = -1;
                int i = 0;
                foreach (RepJobsSenderCacheItem item in _Cache)
                {
                    if (item.OpId == OpId)
                    {
                        foundIndex = i;
                        _CachePositionOA = item.LOA + 1;
                        break;
                    }

                    i++;
                }

                if (foundIndex >= 0)
                {
                    _Cache.RemoveAt(foundIndex);
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(_Cache);
            }

            return 0;
        }

        /// <summary>
        /// Starts from one past the daemon's max LOA for this priority. It takes the lowest oa
        /// matched by the local map's condition against the remote map, if one is found. If the
        /// condition generator returns false or no row matches, the default stays: a max LOA of
        /// 5000 gives 5001.
        /// </summary>
        public void FindKeyStep(ProgressTraitment LoadTraitment, ReplicationDaemon Daemon, DbConnection SqlConnection)
        {
            var clueId = Daemon.GetMaxLOA(PriorityHandled) + 1;
            using (LoadTraitment.Doing("Recherche étape clée ({0})", EnumDescription.ReturnDescription(PriorityHandled)))
            {
                try
                {
                    _Loading = true;
                    StringBuilder SqlQuery = new StringBuilder();
                    SqlQuery.Append("SELECT op_id, oa, opsize FROM operations WHERE priority = ");
                    SqlQuery.Append((int) PriorityHandled);
                    SqlQuery.Append(" AND ");

                    if (Daemon.LocalReplicationMap.GenerateWhereConditionForPriority(_ParentCentralCache.RemoteMap, SqlQuery,
                        PriorityHandled))
                    {
                        // Only the row with the smallest oa is needed.
                        SqlQuery.Append(" ORDER BY oa ASC LIMIT 1");
                        SQLDirectReader Query = new SQLDirectReader(SqlConnection, SqlQuery.ToString());
                        {
                            Query.DatasTraitment += (Reader, SqlDataResult) =>
                            {
                                while (SqlDataResult.DataReader.Read())
                                {
                                    Reader.CancelCheck();

                                    // With LIMIT 1 at most one row arrives, so this keeps that
                                    // row's oa.
                                    clueId = Convert.ToUInt64(SqlDataResult.DataReader.GetValue(1));
                                }
                            };
                            Query.Execute(LoadTraitment);
                        }
                    }
                }
                finally
                {
                    _Loading = false;
                }
            }

            _CachePositionOA = clueId;
        }

        /// <summary>
        /// Chargement par palier de 1000
        /// </summary>
        public RepJobsSenderCacheItem Peek(ProgressTraitment LoadTraitment, ReplicationDaemon Daemon, bool SendToChilds)
        {
            // Holds the list monitor for the whole call, so Done, ResetCache and a load cannot
            // interleave. The list is reloaded only when it is empty and at least one operation
            // was signalled. Otherwise the first item, or Empty, is returned at once.
            LoadTraitment.CancelableEnterMonitor(_Cache);
            try
            {
                if (_Cache.Count == 0 && _OpCount != 0)
                {
                    /// Attention - le OpCount peut être incrémenté et il faut le compter ici !
                    int backupOpCount = 0;
                    lock (_OpCountSyncObj)
                    {
                        // The counter is moved to a local and set to 0 under its lock. Signals
                        // that arrive during the load are then counted apart and are not lost when
                        // the saved value is added back.
                        backupOpCount = _OpCount;
                        _OpCount = 0;
                    }

                    using (var cacheTkl = LoadTraitment.Doing("Mise en cache des opérations à envoyer ({0})", EnumDescription.ReturnDescription(PriorityHandled)))
                    {
                        try
                        {
                            _Loading = true;
                            _Cache.Clear();

                            ReplicationFiltersConfig filterConf = _ParentCentralCache.RepPartArgs;

                            // Unknown position: the key step is searched first. If that still
                            // leaves 0, the smallest non-null oa of this priority is used, or 0
                            // when there is none.
                            if (_CachePositionOA == 0)
                            {
                                DbConnection cn = Daemon.SqlPool.GetConnection(LoadTraitment);
                                try
                                {
                                    FindKeyStep(LoadTraitment, Daemon, cn);
                                    if (_CachePositionOA == 0)
                                    {
                                        // Il n'y a absolument rien à charger pour l'instant...
                                        SQLDirectReader SCMLoader = new SQLDirectReader(cn, string.Format("SELECT COALESCE(MIN(oa), 0) FROM operations WHERE priority = {0} AND oa IS NOT NULL", (int)PriorityHandled));
                                        SCMLoader.DatasTraitment += SQLDirectReader.ReadScalarDataTraitment;
                                        SCMLoader.ContextReturnData = 0;
                                        SCMLoader.Execute(LoadTraitment);
                                        _CachePositionOA = (ulong)Convert.ToInt64(SCMLoader.ContextReturnData);
                                    }
                                }
                                finally
                                {
                                    Daemon.SqlPool.Delock(cn);
                                }
                            }

                            /// petites requetes à chaque fois
                            ulong Cs, Ce;

                            // Walks OA ranges until an item is kept or the range passes the max
                            // LOA. Example: position 100 and max 5000 query 100 to 1100. If
                            // nothing is kept the position becomes 1101 and the next range is 1101
                            // to 2101. With max 650 the only range is 100 to 650, and after an
                            // empty result the position becomes 651, the start is past the end and
                            // the loop stops.
                            do
                            {
                                Cs = _CachePositionOA;
                                Ce = Cs + CacheMaxNoItems;

                                ulong max = Daemon.GetMaxLOA(PriorityHandled);
                                if (Ce > max)
                                {
                                    Ce = max;
                                }

                                if (Cs <= Ce)
                                {
                                    cacheTkl.SetProgress("Examen des OA de {0} à {1}/{2}", Cs, Ce, max);
                                    SQLDirectReader Query;

                                    // The store-filtered procedure also gets the SQL array of
                                    // stores. Columns read below are op id, oa, size and flags,
                                    // plus a boolean in column 4 that is read only in this
                                    // variant.
                                    if (SendToChilds && filterConf != null && (filterConf.Magasins != null && filterConf.Magasins.Length > 0))
                                    {
                                        Query = new SQLDirectReader(Daemon.SqlPool,
                                        "EXECUTE nextrepjobmag (" + (int) PriorityHandled + ", " +
                                        Cs + ", " + Ce + ", " + filterConf.SqlArrayMagasins + ")");
                                    }
                                    else
                                    {
                                        Query = new SQLDirectReader(Daemon.SqlPool,
                                        "EXECUTE nextrepjob (" + (int) PriorityHandled +
                                        ", " + Cs + ", " + Ce + ")");
                                    }


                                    Query.DatasTraitment += (Reader, SqlDataResult) =>
                                    {
                                        bool CanFilterOnMagasin = (SendToChilds && filterConf != null && (filterConf.Magasins != null && filterConf.Magasins.Length > 0));
                                        while (SqlDataResult.DataReader.Read())
                                        {
                                            Reader.CancelCheck();

                                            var JobFlags = SqlDataResult.DataReader.GetInt32(3);
                                            ulong currentOpId = Convert.ToUInt64(SqlDataResult.DataReader.GetValue(0));

                                            // Operations the remote map already records are not
                                            // cached again.
                                            if (!_ParentCentralCache.RemoteMap.Exists(PriorityHandled, currentOpId))
                                            {
                                                // For sends to children with a filter config:
                                                // JobType 0 drops operations whose flags have bit 2
                                                // or 4 set (mask 6), and any other JobType keeps
                                                // only operations sharing a bit with it. When a
                                                // store list is set, rows whose column 4 is false
                                                // are also dropped. Without child filtering, only
                                                // bit 2 drops an operation. Example: flags 4 is
                                                // dropped for a child with JobType 0 and kept
                                                // otherwise.
                                                if (SendToChilds && filterConf != null)
                                                {
                                                    if (filterConf.JobType == 0)
                                                    {
                                                        if ((JobFlags & 6) > 0)
                                                        {
                                                            // On ignore les opérations de l'interreplicateur pour les envois aux clients
                                                            continue;
                                                        }   
                                                    }
                                                    else
                                                    {
                                                        if ((JobFlags & (int)filterConf.JobType) == 0)
                                                        {
                                                            continue;
                                                        }
                                                    }

                                                    if (CanFilterOnMagasin)
                                                    {
                                                        if (!SqlDataResult.DataReader.GetBoolean(4))
                                                        {
                                                            continue;
                                                        }
                                                    }
                                                }
                                                else if ((JobFlags & 2) > 0)
                                                {
                                                    continue; // ligne client normale + operation associée à l'inter-réplicateur --> on n'envoie pas
                                                }
                                                                                                
                                                RepJobsSenderCacheItem Operationitem = new RepJobsSenderCacheItem();
                                                Operationitem.Priority = PriorityHandled;
                                                Operationitem.OpId = currentOpId;
                                                Operationitem.LOA = Convert.ToUInt64(SqlDataResult.DataReader.GetValue(1));
                                                // Integer division: an opsize of 3000 gives 2, and
                                                // anything under 1024 gives 0.
                                                Operationitem.Size = SqlDataResult.DataReader.GetInt32(2)/1024;
                                                _Cache.Add(Operationitem);
                                            }
                                        }
                                    };
                                    Query.Execute(LoadTraitment);
                                }

                                if (_Cache.Count == 0)
                                {
                                    // Vu qu'on n'a pas envoyé le MAx on passe directement au suivant
                                    _CachePositionOA = (ulong) (Ce + 1);
                                }
                            } while (_Cache.Count == 0 && Cs <= Ce); // lancer des requêtes tant qu'on n'a rien dans le cache et que le station est toujours à jour

                            // Requetage a réussi !
                            if (_Cache.Count > 0)
                            {
                                // On success the saved count is added back, so the next time the
                                // cache empties it reloads again. When nothing was found the
                                // signals count as handled and stay cleared.
                                lock (_OpCountSyncObj)
                                {
                                    _OpCount += backupOpCount;
                                }
                            }
                        }
                        catch
                        {
                            lock (_OpCountSyncObj)
                            {
                                // After a failure the count is restored, so the next Peek retries
                                // the load.
                                _OpCount += backupOpCount; // restore back les anciens opcount
                            }

                            throw;
                        }
                        finally
                        {
                            _Loading = false;
                        }
                    }
                }

                // The first item is returned without being removed; only Done removes it.
                if (_Cache.Count > 0)
                {
                    return _Cache[0];
                }

                return RepJobsSenderCacheItem.Empty;
            }
            finally
            {
                System.Threading.Monitor.Exit(_Cache);
            }
        }
    }

    /// <summary>
    /// One sender cache per remote peer; it holds a priority cache for each enum value, the remote
    /// map and the filter settings.
    /// </summary>
    public class RepJobsSenderCache
    {
        public RepMap RemoteMap;
        public ReplicationFiltersConfig RepPartArgs;
        private readonly RepJobPCache[] _Caches;

        public RepJobsSenderCache(ReplicationDaemon Daemon)
        {
            RemoteMap = new RepMap();

            // The caches are indexed by (int)v, so the distinct enum values must be exactly 0 to
            // n-1; any other value would fall outside the array. Distinct removes aliased names
            // that share a value.
            var arr = Enum.GetValues(typeof (RepPriorities)).Cast<RepPriorities>().Distinct().ToArray();
            _Caches = new RepJobPCache[arr.Length];
            foreach (RepPriorities v in arr)
            {
                _Caches[(int) v] = new RepJobPCache(this, v);
            }
        }

        public void ResetCache(ProgressTraitment ClearCacheTraitment)
        {
            foreach (RepJobPCache va in _Caches)
            {
                va.ResetCache(ClearCacheTraitment);
            }
        }

        public bool HaveOperationToSend(RepPriorities Priority)
        {
            return _Caches[(int) Priority].HaveOperationToSend();
        }

        public bool IsLoadingCache(RepPriorities Priority)
        {
            return _Caches[(int) Priority].IsLoadingCache();
        }

        public void FindKeySteps(ProgressTraitment ForceLoadCacheTraitment, ReplicationDaemon Daemon, DbConnection SqlConnection)
        {
            foreach (RepJobPCache va in _Caches)
            {
                va.FindKeyStep(ForceLoadCacheTraitment, Daemon, SqlConnection);
            }
        }

        public ulong GetOAPosition(RepPriorities Priority)
        {
            return _Caches[(int) Priority]._CachePositionOA;
        }

        public void SignalNewOperation(RepPriorities Priority)
        {
            _Caches[(int) Priority].SignalNewOperation();
        }

        public ulong Done(ProgressTraitment DoneTraitment, PriorityOPID POpId)
        {
            // Stores the ID part of the op id under the priority and NUR part, so RemoteMap.Exists
            // skips it on later loads. The item is then removed from its priority cache.
            RemoteMap[POpId.Priority, OpIdUtils.NUR(POpId.OpId)] = OpIdUtils.ID(POpId.OpId);
            return _Caches[(int) POpId.Priority].Done(DoneTraitment, POpId.OpId);
        }

        /// <summary>
        /// Tries the caches in ascending priority integer and returns the first one that has an
        /// item. Each empty cache may run its own load on the way, and OpId 0 marks an empty
        /// result.
        /// </summary>
        public RepJobsSenderCacheItem Peek(ProgressTraitment LoadTraitment, ReplicationDaemon Daemon)
        {
            foreach (RepJobPCache va in _Caches)
            {
                RepJobsSenderCacheItem value = va.Peek(LoadTraitment, Daemon, false);
                if (value.OpId != 0)
                {
                    return value;
                }
            }
            return RepJobsSenderCacheItem.Empty;
        }

        /// <summary>
        /// Only priorities whose integer is below PrioMini are tried, so PrioMini 2 covers 0 and 1.
        /// RepFiltre is passed as SendToChilds, which turns the child filters on.
        /// </summary>
        public RepJobsSenderCacheItem Peek(ProgressTraitment LoadTraitment, ReplicationDaemon Daemon, bool RepFiltre, int PrioMini)
        {
            foreach (RepJobPCache va in _Caches)
            {
                if ((int)va.PriorityHandled < PrioMini)
                {
                    RepJobsSenderCacheItem value = va.Peek(LoadTraitment, Daemon, RepFiltre);
                    if (value.OpId != 0)
                    {
                        return value;
                    }                    
                }
            }
            
            return RepJobsSenderCacheItem.Empty;
        }

    }

    /// <summary>
    /// Value describing one operation to send. An OpId of 0 means no operation.
    /// </summary>
    public struct RepJobsSenderCacheItem
    {
        public ulong OpId;
        public RepPriorities Priority;
        public int Size;
        public ulong LOA;

        public static RepJobsSenderCacheItem Empty
        {
            get { return new RepJobsSenderCacheItem() {OpId = 0, LOA = 0}; }
        }

        public PriorityOPID ConvertToPriorityOpId()
        {
            return new PriorityOPID() {Priority = Priority, OpId = OpId};
        }

        /// <summary>
        /// Produces "priority-opid-size", so priority 1, op 42 and size 3 give "1-42-3". LOA is not
        /// included, which is why the parsing constructor sets it to 0.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append((int) Priority);
            sb.Append('-');
            sb.Append(OpId);
            sb.Append('-');
            sb.Append(Size);

            return sb.ToString();
        }

        /// <summary>
        /// Reads the form written by ToString. Fewer than three parts throws ArgumentException,
        /// extra parts are ignored, and non-numeric parts throw from Convert.
        /// </summary>
        public RepJobsSenderCacheItem(string Txt)
        {
            string[] spl = Txt.Split(new char[] {'-'});

            if (spl.Length < 3)
            {
                throw new ArgumentException(LoadPack.Translate("Paramètre inattendu !"), "RepJobsSenderCacheItem");
            }

            Priority = (RepPriorities) Convert.ToInt32(spl[0]);
            OpId = Convert.ToUInt64(spl[1]);
            Size = Convert.ToInt32(spl[2]);
            LOA = 0;
        }
    }

    /// <summary>
    /// State for one remote session. Each session owns its own sender cache, so remote maps and OA
    /// positions are never shared between peers.
    /// </summary>
    public class RepRemoteSessionData
    {
        public int RemoteNUR;
        public ulong LastIDReceived;
        public string RemoteServiceName = "";
        public RepJobsSenderCache SendSupplier;
        public PriorityOPID OpIdReceivedUpdate = PriorityOPID.Empty;

        public RepRemoteSessionData(ReplicationDaemon Parent)
        {
            SendSupplier = new RepJobsSenderCache(Parent);
        }
    }


}
