/*
 * Replays a block of link rows as one instruction. Execute first collects the distinct link-column
 * values found in the rows and deletes every existing row carrying one of them in a single DELETE
 * … IN. It then inserts each row through InstInsertLienMagic and adds up the affected-row counts.
 * FillParentKey fills empty link fields with a parent's number, and Execute reads those values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Remplace d'un bloc les lignes de lien d'un même parent : the rows of the table whose link
    /// column has the parent's value are deleted, then the rows given are inserted, in their
    /// order.
    /// </summary>
    [Serializable]
    public class InstBlockLienMagic : Instruction
    {
        [XmlArray("rows"), XmlArrayItem("r")]
        public List<Fields> Lignes = new List<Fields>();

        /// <summary>
        /// Colonne du parent
        /// </summary>
        [XmlAttribute("l")]
        public string ChampLien;

        public InstBlockLienMagic()
        {
        }

        public InstBlockLienMagic(string Table, IEnumerable<Fields> Lignes, string ChampLien)
        {
            this.Table = Table;
            this.ChampLien = ChampLien;
            if (Lignes != null)
                this.Lignes.AddRange(Lignes);
        }

        /// <summary>
        /// Only fields whose Value is still empty and whose column matches Champ, ignoring case,
        /// receive Key, so link values already set are left alone.
        /// </summary>
        internal override void FillParentKey(OperationExecution Execution, string Champ, string Key)
        {
            foreach (Fields ligne in Lignes)
                foreach (Field field in ligne)
                    if (field.Value == "" && string.Equals(field.Champ, Champ, StringComparison.OrdinalIgnoreCase))
                        Execution.SetValue(field, Key);
        }

        internal override int Execute(OperationExecution Execution)
        {
            var parents = new List<string>();
            foreach (Fields ligne in Lignes)
            {
                Field lien = ligne.ReturnObject(ChampLien);
                // A row without the link column adds no parent but is still inserted below.
                if (lien == null)
                    continue;
                string value = Execution.ValueOf(lien, false);
                // Duplicates are listed once; rows linked to 12, 12 and 15 give an IN list of two
                // values.
                if (!parents.Contains(value))
                    parents.Add(value);
            }
            int rows = 0;
            // With no parent found nothing is deleted, so the rows are only added.
            if (parents.Count > 0)
            {
                var delete = new SqlText();
                string values = string.Join(", ", parents.Select(p => delete.Value(p)));
                delete.Append("DELETE FROM " + SqlText.Identifier(Table) + " WHERE " + SqlText.Identifier(ChampLien) + " IN (" + values + ")");
                rows += Execution.Execute(delete);
            }
            // The inserts run after the delete, in list order, so the new rows are not removed by
            // it.
            foreach (Fields ligne in Lignes)
            {
                var insert = new InstInsertLienMagic(Table, ligne, false);
                rows += insert.Execute(Execution);
            }
            return rows;
        }

        public override string ToString()
        {
            return "LIENS " + Table + " (" + Lignes.Count + ")";
        }
    }
}
