/*
 * Keeps one SqlModifiedDates record per SQL table name, each holding three timestamps, in a
 * dictionary guarded by a lock on the dictionary itself. Reading the indexer creates the record on
 * first use, while Exists only checks and never creates.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace RepDaemon
{
    public class RepSqlTableCacheControler : IEnumerable
    {
        private Dictionary<string, SqlModifiedDates> _CacheControl = new Dictionary<string, SqlModifiedDates>();

        public SqlModifiedDates this[string Table]
        {
            get
            {
                lock (_CacheControl)
                {
                    // A missing table gets a new record whose three dates equal its creation time,
                    // so the indexer never returns null.
                    if (!_CacheControl.ContainsKey(Table))
                        _CacheControl.Add(Table, new SqlModifiedDates(Table));
                    return _CacheControl[Table];
                }
            }
        }

        public bool Exists(string Table)
        {
            lock (_CacheControl)
            {
                return _CacheControl.ContainsKey(Table);
            }
        }

        /// <summary>
        /// Enumeration runs over a copy taken under the lock, so adds from the indexer
        /// on other threads do not disturb it.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            lock (_CacheControl)
            {
                return new List<KeyValuePair<string, SqlModifiedDates>>(_CacheControl).GetEnumerator();
            }
        }
    }

    public class SqlModifiedDates
    {
        public readonly string SqlTable = "";

        /// <summary>
        /// Local time taken from DateTime.Now when the record is built, as for the two dates below.
        /// </summary>
        public DateTime Modified_ID_Date = DateTime.Now;

        public DateTime Modified_LIB_Date = DateTime.Now;

        public DateTime Modified_OTHER_Date = DateTime.Now;

        public SqlModifiedDates(string Table)
        {
            SqlTable = Table;
        }
    }
}
