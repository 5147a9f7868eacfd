using System;
using System.Data.Common;
using System.Threading;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Transaction d'une opération sur une connexion : a transaction of its own, or a savepoint
    /// when the connection is already in one (a context's transaction, an upgrade step's), so
    /// that a failing operation undoes only itself.
    /// </summary>
    internal class ConnectionTransaction : IDisposable
    {
        private static int _Savepoints;

        private readonly DbConnection _Connection;
        private readonly DbTransaction _Transaction;
        private readonly string _Savepoint;
        private bool _Done;

        private ConnectionTransaction(DbConnection Connection, DbTransaction Transaction, string Savepoint)
        {
            _Connection = Connection;
            _Transaction = Transaction;
            _Savepoint = Savepoint;
        }

        public static ConnectionTransaction Begin(DbConnection Connection)
        {
            DbTransaction transaction = null;
            try
            {
                transaction = Connection.BeginTransaction();
            }
            catch (InvalidOperationException)
            {
                // Npgsql refuses a second transaction: the connection is already in one.
            }
            if (transaction != null)
                return new ConnectionTransaction(Connection, transaction, null);
            string savepoint = "repop" + Interlocked.Increment(ref _Savepoints);
            Execute(Connection, "SAVEPOINT " + savepoint);
            return new ConnectionTransaction(Connection, null, savepoint);
        }

        /// <summary>
        /// True when the operation has a transaction of its own.
        /// </summary>
        public bool Own
        {
            get { return _Transaction != null; }
        }

        public void Commit()
        {
            _Done = true;
            if (_Transaction != null)
                _Transaction.Commit();
            else
                Execute(_Connection, "RELEASE SAVEPOINT " + _Savepoint);
        }

        public void Rollback()
        {
            if (_Done)
                return;
            _Done = true;
            if (_Transaction != null)
                _Transaction.Rollback();
            else
                Execute(_Connection, "ROLLBACK TO SAVEPOINT " + _Savepoint);
        }

        private static void Execute(DbConnection Connection, string Sql)
        {
            using (DbCommand command = Connection.CreateCommand())
            {
                command.CommandText = Sql;
                command.ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            if (!_Done)
                Rollback();
            _Transaction?.Dispose();
        }
    }
}
