/*
 * Applies the same field values to many rows named by their numbers. The number list is cut into
 * blocks of InstructionDeleteMasse.BlockSize, and each block gets one UPDATE ... WHERE key IN
 * (...) statement. The affected row counts of all blocks are added up.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Mise à jour des mêmes champs dans les lignes de ces numéros.
    /// </summary>
    [Serializable]
    public class InstructionUpdateMasse : InstructionUpdate
    {
        [XmlArray("ns"), XmlArrayItem("n")]
        public List<string> Numeros = new List<string>();

        public InstructionUpdateMasse()
        {
        }

        public InstructionUpdateMasse(string Table, IEnumerable<Field> Fields, IEnumerable<string> Numeros)
            : base(Table, Fields)
        {
            if (Numeros != null)
                this.Numeros.AddRange(Numeros);
        }

        internal override string RowKey
        {
            // No single row key, since one instance touches many rows.
            get { return null; }
        }

        internal override int Execute(OperationExecution Execution)
        {
            int rows = 0;
            // Example: if BlockSize were 100, 250 numbers would give three statements of 100, 100
            // and 50 numbers. An empty list runs no statement and returns 0.
            for (int start = 0; start < Numeros.Count; start += InstructionDeleteMasse.BlockSize)
            {
                var sql = new SqlText();
                // The SET clause is produced anew into each block's fresh SqlText, so every
                // statement carries its own set values next to its own key values.
                string sets = Sets(Execution, sql);
                var values = new List<string>();
                for (int i = start; i < Numeros.Count && i < start + InstructionDeleteMasse.BlockSize; i++)
                    values.Add(sql.Value(Numeros[i]));
                sql.Append("UPDATE " + SqlText.Identifier(Table) + " SET " + sets + " WHERE " + SqlText.Identifier(ChampInterne()) + " IN (" + string.Join(", ", values) + ")");
                rows += Execution.Execute(sql);
            }
            return rows;
        }

        public override string ToString()
        {
            return "UPDATE " + Table + " (" + Numeros.Count + ")";
        }
    }
}
