using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Common;
using LoadResources;
using RepCommon.Constantes;
using TemplateObjet;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Exécution d'une opération en cours : la connexion (inside the operation's transaction),
    /// the magic numbers known so far, what the instructions return, and how to undo the values
    /// they wrote into themselves if the operation fails.
    /// </summary>
    internal class OperationExecution
    {
        /// <summary>
        /// Colonnes connues des tables, par base. Only tables found are kept.
        /// </summary>
        private static readonly ConcurrentDictionary<string, HashSet<string>> _Columns = new ConcurrentDictionary<string, HashSet<string>>();

        private readonly List<Action> _Undo = new List<Action>();
        private int _Savepoints;

        public readonly ProgressTraitment Traitment;
        public readonly DbConnection Connection;
        public readonly long NUR;
        public readonly Dictionary<long, string> Magics;
        public readonly NoReturns Returns = new NoReturns();

        /// <summary>
        /// Table dans laquelle l'instruction en cours insère, le temps qu'elle lit ses champs
        /// </summary>
        public string InsertTable;

        public OperationExecution(ProgressTraitment Traitment, DbConnection Connection, long NUR, Dictionary<long, string> Magics)
        {
            this.Traitment = Traitment;
            this.Connection = Connection;
            this.NUR = NUR;
            this.Magics = Magics ?? new Dictionary<long, string>();
        }

        public int Execute(SqlText Sql)
        {
            Traitment?.CancelCheck();
            using (DbCommand command = Sql.CreateCommand(Connection))
            {
                try
                {
                    return command.ExecuteNonQuery();
                }
                catch (DbException ex)
                {
                    throw new LException(ex, "Erreur de requête «{0}»", Sql.ToString());
                }
            }
        }

        public object Scalar(SqlText Sql)
        {
            Traitment?.CancelCheck();
            using (DbCommand command = Sql.CreateCommand(Connection))
            {
                try
                {
                    object value = command.ExecuteScalar();
                    return value is DBNull ? null : value;
                }
                catch (DbException ex)
                {
                    throw new LException(ex, "Erreur de requête «{0}»", Sql.ToString());
                }
            }
        }

        /// <summary>
        /// Retient de quoi défaire une valeur écrite dans une instruction.
        /// </summary>
        public void OnUndo(Action Undo)
        {
            _Undo.Add(Undo);
        }

        /// <summary>
        /// Remet les instructions comme avant l'exécution.
        /// </summary>
        public void Undo()
        {
            for (int i = _Undo.Count - 1; i >= 0; i--)
                _Undo[i]();
            _Undo.Clear();
        }

        /// <summary>
        /// Valeur d'un champ à écrire. A pending magic field takes the value of its magic number;
        /// in an insert, a new number when it has none yet.
        /// </summary>
        public string ValueOf(Field Field, bool Insert)
        {
            var magic = Field as MagicField;
            if (magic == null)
                return Field.Value;
            if (!magic.IsPending)
            {
                if (magic.MagicID != 0)
                    SetMagic(magic.MagicID, magic.Value);
                return magic.Value;
            }
            string value;
            if (!Magics.TryGetValue(magic.MagicID, out value))
            {
                if (!Insert || InsertTable == null)
                    throw new LException("Le numéro magique {0} du champ {1} n'est pas connu", magic.MagicID, magic.Champ);
                string counter = string.Equals(magic.Champ, "no_" + InsertTable, StringComparison.OrdinalIgnoreCase) ? InsertTable : magic.Champ;
                value = NewId(counter);
                SetMagic(magic.MagicID, value);
                Returns.AddMagic(magic.MagicID, InsertTable, magic.Champ, value);
            }
            SetValue(magic, value);
            return value;
        }

        /// <summary>
        /// Retient la valeur d'un numéro magique.
        /// </summary>
        public void SetMagic(long MagicID, string Value)
        {
            string old;
            if (Magics.TryGetValue(MagicID, out old))
            {
                Magics[MagicID] = Value;
                OnUndo(() => Magics[MagicID] = old);
            }
            else
            {
                Magics[MagicID] = Value;
                OnUndo(() => Magics.Remove(MagicID));
            }
        }

        /// <summary>
        /// Valeur d'un numéro magique déjà donné.
        /// </summary>
        public string MagicValue(long MagicID, string Champ)
        {
            string value;
            if (!Magics.TryGetValue(MagicID, out value))
                throw new LException("Le numéro magique {0} du champ {1} n'est pas connu", MagicID, Champ);
            return value;
        }

        /// <summary>
        /// Écrit la valeur dans le champ, pour que l'opération rangée et rejouée ailleurs la
        /// garde.
        /// </summary>
        public void SetValue(Field Field, string Value)
        {
            string old = Field.Value;
            Field.Value = Value;
            OnUndo(() => Field.Value = old);
        }

        /// <summary>
        /// Nouveau numéro du compteur (a table name, or the name of a column for a numbered
        /// column): the next count, shifted by ConstId.BITSSHIFT, plus the NUR. The counters are
        /// kept in maxtable; a counter not there yet starts after the highest number of this NUR
        /// already in the table of the same name (op_id for the operations).
        /// </summary>
        public string NewId(string Counter)
        {
            long id = NextCounter(Counter);
            if (id < 0)
            {
                long seed = 0;
                string key = Counter == "operations" ? "op_id" : "no_" + Counter;
                if (HasColumn(Counter, key))
                {
                    var max = new SqlText("SELECT COALESCE(MAX(" + SqlText.Identifier(key) + " >> " + ConstId.BITSSHIFT + "), 0) FROM " + SqlText.Identifier(Counter) + " WHERE " + key + " & " + ConstId.IDNUMMASK + " = ");
                    max.Append(max.Typed(NUR));
                    seed = Convert.ToInt64(Scalar(max));
                }
                var insert = new SqlText("INSERT INTO maxtable (nomtable, max_no_interne) VALUES (");
                insert.Append(insert.Typed(Counter)).Append(", ").Append(insert.Typed((seed << ConstId.BITSSHIFT) + NUR)).Append(") ON CONFLICT (nomtable) DO NOTHING");
                Execute(insert);
                id = NextCounter(Counter);
            }
            return id.ToString();
        }

        private long NextCounter(string Counter)
        {
            var update = new SqlText("UPDATE maxtable SET max_no_interne = (((max_no_interne >> " + ConstId.BITSSHIFT + ") + 1) << " + ConstId.BITSSHIFT + ") + ");
            update.Append(update.Typed(NUR)).Append(" WHERE nomtable = ").Append(update.Typed(Counter)).Append(" RETURNING max_no_interne");
            object value = Scalar(update);
            return value == null ? -1 : Convert.ToInt64(value);
        }

        /// <summary>
        /// True when the table has this column.
        /// </summary>
        public bool HasColumn(string Table, string Column)
        {
            string key = Connection.Database + "/" + Table.ToLowerInvariant();
            HashSet<string> columns;
            if (_Columns.TryGetValue(key, out columns) && columns.Contains(Column.ToLowerInvariant()))
                return true;
            columns = new HashSet<string>();
            var sql = new SqlText("SELECT column_name FROM information_schema.columns WHERE table_schema = current_schema() AND table_name = ");
            sql.Append(sql.Typed(Table.ToLowerInvariant()));
            using (DbCommand command = sql.CreateCommand(Connection))
            using (DbDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                    columns.Add(reader.GetString(0).ToLowerInvariant());
            }
            if (columns.Count > 0)
                _Columns[key] = columns;
            return columns.Contains(Column.ToLowerInvariant());
        }

        /// <summary>
        /// Colonnes de la table, en minuscules ; none for a table not found.
        /// </summary>
        public IEnumerable<string> ColumnsOf(string Table)
        {
            HasColumn(Table, "");
            HashSet<string> columns;
            return _Columns.TryGetValue(Connection.Database + "/" + Table.ToLowerInvariant(), out columns) ? columns : new HashSet<string>();
        }

        /// <summary>
        /// Oublie les colonnes connues des tables.
        /// </summary>
        public static void ClearColumns()
        {
            _Columns.Clear();
        }

        /// <summary>
        /// Exécute Action de sorte qu'une erreur ne défasse qu'elle : the rest of the operation
        /// goes on. Returns false on an error.
        /// </summary>
        public bool TryInSavepoint(Action Action)
        {
            string name = "repinst" + (++_Savepoints);
            Execute(new SqlText("SAVEPOINT " + name));
            try
            {
                Action();
                Execute(new SqlText("RELEASE SAVEPOINT " + name));
                return true;
            }
            catch (CancelException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Execute(new SqlText("ROLLBACK TO SAVEPOINT " + name));
                Traitment?.Logs?.Warning(ex);
                return false;
            }
        }
    }
}
