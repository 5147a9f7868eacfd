using System;
using System.Collections.Generic;
using System.Data.Common;
using LoadResources;
using TemplateObjet;

namespace RepGestionSQL
{
    /// <summary>
    /// Exécute une suite de requêtes sur une connexion, ou sur une connexion prise au pool le
    /// temps de l'exécution, et passe les résultats à DatasTraitment. It is the child of the
    /// traitment given to Execute, so cancelling that one cancels the running query.
    /// </summary>
    public class SQLDirectReader : ProgressTraitment
    {
        public delegate void DataTraitmentEventHandler(SQLDirectReader Reader, SQLReaderResult SqlDataResult);
        public delegate void RawTraitementEventHandler(SQLDirectReader Reader);

        /// <summary>
        /// Appelé pour chaque requête de lecture ou de valeur seule
        /// </summary>
        public DataTraitmentEventHandler DatasTraitment;

        /// <summary>
        /// Appelé une fois, avec la connexion ouverte dans SQLConnection, avant les requêtes
        /// </summary>
        public event RawTraitementEventHandler RawTraitement;

        /// <summary>
        /// Valeur lue par le dernier GetGeqo
        /// </summary>
        public static int Geqo_threshold;

        private readonly DbConnection _SqlConnection;
        private readonly ISqlConnectionsPool _SqlPool;
        private readonly List<SQLQuery> _Queries = new List<SQLQuery>();

        /// <summary>
        /// Connexion utilisée. For a reader on a pool it is set only during Execute.
        /// </summary>
        public DbConnection SQLConnection { get; private set; }

        /// <summary>
        /// Délai de chaque requête, en secondes ; 0 waits without limit.
        /// </summary>
        public int QueryTimeOut { get; set; } = 30;

        /// <summary>
        /// Arguments supplémentaires donnés à Execute
        /// </summary>
        public object[] ContextDatas { get; private set; }

        public SQLDirectReader(DbConnection SqlConnection, params SQLQuery[] Queries)
        {
            _SqlConnection = SqlConnection;
            SQLConnection = SqlConnection;
            _Queries.AddRange(Queries);
        }

        /// <summary>
        /// Query, when not empty, is read before the other queries.
        /// </summary>
        public SQLDirectReader(DbConnection SqlConnection, string Query, params SQLQuery[] Queries)
            : this(SqlConnection, Queries)
        {
            if (!string.IsNullOrEmpty(Query))
                _Queries.Insert(0, new SQLQuery(0, TypeQuery.SQL, Query));
        }

        public SQLDirectReader(DbConnection SqlConnection, TypeQuery Type, string Query)
            : this(SqlConnection, new SQLQuery(0, Type, Query))
        {
        }

        public SQLDirectReader(ISqlConnectionsPool SqlPool, params SQLQuery[] Queries)
        {
            _SqlPool = SqlPool;
            _Queries.AddRange(Queries);
        }

        public SQLDirectReader(ISqlConnectionsPool SqlPool, string Query, params SQLQuery[] Queries)
            : this(SqlPool, Queries)
        {
            if (!string.IsNullOrEmpty(Query))
                _Queries.Insert(0, new SQLQuery(0, TypeQuery.SQL, Query));
        }

        public SQLDirectReader OnData(DataTraitmentEventHandler Traitment)
        {
            DatasTraitment += Traitment;
            return this;
        }

        /// <summary>
        /// Exécute RawTraitement puis les requêtes, dans l'ordre. A database error is thrown
        /// again with the query text, the DbException as inner exception; after a cancel it is a
        /// CancelException.
        /// </summary>
        public void Execute(ProgressTraitment ExecuteTraitment, params object[] ContextDatas)
        {
            this.ContextDatas = ContextDatas;
            if (ExecuteTraitment != null)
            {
                Parent = ExecuteTraitment;
                Logs = ExecuteTraitment.Logs;
                ExecuteTraitment.CancelCheck();
            }
            DbConnection connection = _SqlConnection ?? _SqlPool.GetConnection(this);
            try
            {
                SQLConnection = connection;
                RawTraitement?.Invoke(this);
                foreach (SQLQuery query in _Queries)
                {
                    CancelCheck();
                    _Execute(connection, query);
                }
            }
            finally
            {
                if (_SqlConnection == null)
                {
                    SQLConnection = null;
                    _SqlPool.Delock(connection);
                }
            }
        }

        private void _Execute(DbConnection Connection, SQLQuery Query)
        {
            using (DbCommand command = Connection.CreateCommand())
            using (CancellationToken.Register(command.Cancel))
            {
                command.CommandText = Query.Query;
                command.CommandTimeout = QueryTimeOut;
                try
                {
                    if (Query.Type == TypeQuery.EasyScalar)
                    {
                        object value = command.ExecuteScalar();
                        DatasTraitment?.Invoke(this, new SQLReaderResult(null, value is DBNull ? null : value));
                    }
                    else if (Query.Type == TypeQuery.NonQuery || DatasTraitment == null)
                        command.ExecuteNonQuery();
                    else
                    {
                        using (DbDataReader reader = command.ExecuteReader())
                            DatasTraitment(this, new SQLReaderResult(new SQLDataReader(reader), null));
                    }
                }
                catch (DbException ex)
                {
                    CancelCheck();
                    throw new Exception(LoadPack.StringFormat("Erreur de requête «{0}»", Query.Query), ex);
                }
            }
        }

        /// <summary>
        /// Traitement qui range dans ContextReturnData la première valeur du résultat (null for a
        /// NULL). Without a row, ContextReturnData keeps the value it had.
        /// </summary>
        public static void ReadScalarDataTraitment(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
        {
            if (SqlDataResult.DataReader == null)
                Reader.ContextReturnData = SqlDataResult.ScalarResult;
            else if (SqlDataResult.DataReader.Read())
                Reader.ContextReturnData = SqlDataResult.DataReader.IsDBNull(0) ? null : SqlDataResult.DataReader.GetValue(0);
        }

        /// <summary>
        /// Retourne la valeur seule de la requête, null for a NULL or no row.
        /// </summary>
        public static object Scalar(ProgressTraitment Traitment, DbConnection SqlConnection, string Query)
        {
            var reader = new SQLDirectReader(SqlConnection, TypeQuery.EasyScalar, Query);
            reader.DatasTraitment += ReadScalarDataTraitment;
            reader.Execute(Traitment);
            return reader.ContextReturnData;
        }

        /// <summary>
        /// Exécute une requête qui ne lit rien, sur la connexion directe.
        /// </summary>
        public static void QuickSql(ProgressTraitment Traitment, SqlDirectConnection Connection, string Query)
        {
            new SQLDirectReader(Connection.SqlConnection, TypeQuery.NonQuery, Query).Execute(Traitment);
        }

        /// <summary>
        /// Lit le réglage geqo_threshold de la session dans Geqo_threshold.
        /// </summary>
        public static void GetGeqo(ProgressTraitment Traitment, DbConnection SqlConnection)
        {
            Geqo_threshold = Convert.ToInt32(Scalar(Traitment, SqlConnection, "SHOW geqo_threshold"));
        }

        /// <summary>
        /// Change le réglage geqo_threshold de la session.
        /// </summary>
        public static void SetGeqo(ProgressTraitment Traitment, DbConnection SqlConnection, int Value)
        {
            new SQLDirectReader(SqlConnection, TypeQuery.NonQuery, "SET geqo_threshold = " + Value).Execute(Traitment);
        }
    }
}
