using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Xml.Serialization;
using logger;
using RepCommon;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Révision d'une ligne (NF525: what a store, a company, a seller, a profile or a payment
    /// type said at a given time): the row of the table its key names (no_magasin → magasin) is
    /// copied into the revision table (Table, e.g. rev_entite) — the columns both tables have —
    /// with date_modif and md5 (of the key's name and the row's values, t_* columns and the
    /// revision's number left out), then the row points at its revision (no_rev_entite...). A
    /// row whose values are those of a revision already written points at that one. The number
    /// and date given are kept in the instruction, so that the operation writes the same
    /// revision on the other replicators.
    /// </summary>
    [Serializable]
    public abstract class InstRevision : Instruction
    {
        /// <summary>
        /// Clé de la ligne révisée (no_magasin, no_societe, no_vendeur, no_profil, no_reglement)
        /// </summary>
        [XmlElement("key")]
        public Field Cle;

        /// <summary>
        /// Numéro de la révision, once given
        /// </summary>
        [XmlAttribute("n")]
        public string Numero;

        /// <summary>
        /// Date de la révision, once given
        /// </summary>
        [XmlAttribute("d")]
        public string Date;

        protected InstRevision()
        {
        }

        protected InstRevision(string Table, Field Cle)
        {
            this.Table = Table;
            this.Cle = Cle;
        }

        internal override string RowKey
        {
            get { return Numero; }
        }

        internal override int Execute(OperationExecution Execution)
        {
            string revision = ChampInterne();
            string table = Cle.Champ.StartsWith("no_", StringComparison.OrdinalIgnoreCase) ? Cle.Champ.Substring(3) : Cle.Champ;
            string valeur = Execution.ValueOf(Cle, false);
            List<string> columns = Execution.ColumnsOf(table)
                .Where(c => c != revision && !c.StartsWith("t_"))
                .OrderBy(c => c, StringComparer.Ordinal).ToList();
            if (columns.Count == 0)
                return 0;
            var copied = new HashSet<string>(Execution.ColumnsOf(Table).Where(c => c != revision && c != "date_modif" && c != "md5"));

            var select = new SqlText("SELECT " + string.Join(", ", columns.Select(SqlText.Identifier)) + " FROM " + SqlText.Identifier(table) + " WHERE " + SqlText.Identifier(Cle.Champ) + " = ");
            select.Append(select.Value(valeur));
            var values = new List<string>();
            Execution.Traitment?.CancelCheck();
            using (DbCommand command = select.CreateCommand(Execution.Connection))
            using (DbDataReader reader = command.ExecuteReader())
            {
                if (!reader.Read())
                    return 0;
                for (int i = 0; i < columns.Count; i++)
                    values.Add(Field.ToSqlText(reader.GetValue(i)));
            }
            string md5 = Crypte.BaseMd5(Cle.Champ + "\t" + string.Join("\t", values));

            if (string.IsNullOrEmpty(Numero))
            {
                var same = new SqlText("SELECT " + SqlText.Identifier(revision) + "::text FROM " + SqlText.Identifier(Table) + " WHERE md5 = ");
                same.Append(same.Value(md5)).Append(" LIMIT 1");
                string found = (string)Execution.Scalar(same);
                string numero = found ?? Execution.NewId(Table);
                Numero = numero;
                Execution.OnUndo(() => Numero = null);
            }
            if (Date == null)
            {
                Date = StringSQL.FormatSQLDateTime(DateTime.Now);
                Execution.OnUndo(() => Date = null);
            }

            var exists = new SqlText("SELECT 1 FROM " + SqlText.Identifier(Table) + " WHERE " + SqlText.Identifier(revision) + " = ");
            exists.Append(exists.Value(Numero));
            if (Execution.Scalar(exists) == null)
            {
                var insert = new SqlText();
                var names = new List<string> { SqlText.Identifier(revision), "date_modif", "md5" };
                var parameters = new List<string> { insert.Value(Numero), insert.Value(Date), insert.Value(md5) };
                for (int i = 0; i < columns.Count; i++)
                {
                    if (values[i] == Field.NULL || !copied.Contains(columns[i]))
                        continue;
                    names.Add(SqlText.Identifier(columns[i]));
                    parameters.Add(insert.Value(values[i]));
                }
                insert.Append("INSERT INTO " + SqlText.Identifier(Table) + " (" + string.Join(", ", names) + ") VALUES (" + string.Join(", ", parameters) + ")");
                Execution.Execute(insert);
                Execution.Returns.AddMagic(0, Table, revision, Numero);
            }

            if (!Execution.HasColumn(table, revision))
                return 1;
            var update = new SqlText("UPDATE " + SqlText.Identifier(table) + " SET " + SqlText.Identifier(revision) + " = ");
            update.Append(update.Value(Numero)).Append(" WHERE " + SqlText.Identifier(Cle.Champ) + " = ").Append(update.Value(valeur));
            return Execution.Execute(update);
        }

        public override string ToString()
        {
            return "REVISION " + Table + " " + (Cle == null ? "" : Cle.Champ + "=" + Cle.Value);
        }
    }
}
