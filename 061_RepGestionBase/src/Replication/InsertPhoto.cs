using System;
using System.Collections.Generic;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Insertion d'une photo (table photo) with its number, replacing the row of that number if
    /// there is one: a photo whose number is already given is written again whole. A new photo
    /// gets its number as any magic insertion does.
    /// </summary>
    [Serializable]
    public class InsertPhoto : InsInsertMagic
    {
        public InsertPhoto()
        {
        }

        public InsertPhoto(IEnumerable<Field> Fields)
            : base("photo", Fields)
        {
        }

        internal override int Execute(OperationExecution Execution)
        {
            foreach (Field field in Fields)
            {
                var magic = field as MagicField;
                if (string.Equals(field.Champ, ChampInterne(), StringComparison.OrdinalIgnoreCase) && field.Value != "" && (magic == null || !magic.IsPending))
                {
                    var sql = new SqlText();
                    sql.Append("DELETE FROM " + SqlText.Identifier(Table) + " WHERE " + SqlText.Identifier(ChampInterne()) + " = " + sql.Value(field.Value));
                    Execution.Execute(sql);
                }
            }
            return base.Execute(Execution);
        }

        public override string ToString()
        {
            return "INSERT PHOTO " + Table;
        }
    }
}
