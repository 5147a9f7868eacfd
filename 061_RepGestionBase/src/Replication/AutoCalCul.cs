using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Champ calculé à l'insertion d'une ligne (InsInsertMagic, InstInsertToUpdateMagic): its
    /// value is that of the magic number IdAuto, given when the insertion runs: ForceValeur when
    /// set, else what Calcul gives, else a new number of the column's counter (as a magic field
    /// gets). The instructions and the object saved then have it.
    /// </summary>
    [Serializable]
    public class AutoCalCul
    {
        /// <summary>
        /// Colonne calculée
        /// </summary>
        public string ChampAutoCalcul;

        /// <summary>
        /// Numéro magique de la valeur calculée
        /// </summary>
        public long IdAuto;

        /// <summary>
        /// Valeur imposée ; "" to calculate it
        /// </summary>
        public string ForceValeur = "";

        public AutoCalCul()
        {
        }

        public AutoCalCul(string ChampAutoCalcul)
        {
            this.ChampAutoCalcul = ChampAutoCalcul;
            IdAuto = MagicNumber.CreateMagic().Magic;
        }

        /// <summary>
        /// Valeur calculée pour la ligne insérée (the fields of the instruction); null lets the
        /// column's counter number it.
        /// </summary>
        protected internal virtual string Calcul(DbConnection Connection, string Table, Fields Fields)
        {
            return null;
        }

        /// <summary>
        /// Donne aux champs calculés de l'instruction leur valeur, before it runs: the field of
        /// magic number IdAuto (added when missing) replaces any other field of the column.
        /// </summary>
        internal static void Apply(IEnumerable<AutoCalCul> AutoCalCuls, InstructionIU Instruction, OperationExecution Execution)
        {
            foreach (AutoCalCul auto in AutoCalCuls)
            {
                Fields fields = Instruction.Fields;
                MagicField magic = fields.OfType<MagicField>().FirstOrDefault(f => f.MagicID == auto.IdAuto);
                if (magic == null)
                {
                    magic = new MagicField(auto.ChampAutoCalcul, "", auto.IdAuto);
                    fields.Add(magic);
                    MagicField added = magic;
                    Execution.OnUndo(() => fields.Remove(added));
                }
                foreach (Field field in fields.Where(f => f != magic && string.Equals(f.Champ, magic.Champ, StringComparison.OrdinalIgnoreCase)).ToList())
                {
                    int index = fields.IndexOf(field);
                    fields.RemoveAt(index);
                    Execution.OnUndo(() => fields.Insert(index, field));
                }
                if (!magic.IsPending)
                    continue;
                string value = !string.IsNullOrEmpty(auto.ForceValeur) ? auto.ForceValeur : auto.Calcul(Execution.Connection, Instruction.Table, fields);
                if (value == null)
                    continue;
                Execution.SetValue(magic, value);
                Execution.SetMagic(magic.MagicID, value);
                Execution.Returns.AddMagic(magic.MagicID, Instruction.Table, magic.Champ, value);
            }
        }
    }
}
