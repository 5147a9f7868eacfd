/*
 * Base class for instructions that write field values into a row. It keeps the written fields
 * under XML element f and, through FillParentKey, fills empty fields of a parent's link column
 * once that parent's number is known.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Instruction qui écrit des champs dans une ligne (insertion ou mise à jour).
    /// </summary>
    [Serializable]
    public abstract class InstructionIU : Instruction
    {
        private Fields _Fields = new Fields();

        /// <summary>
        /// Champs écrits
        /// </summary>
        [XmlArray("f")]
        public Fields Fields
        {
            get { return _Fields; }
            // A null value becomes an empty set, so subclasses can enumerate Fields without
            // checking.
            set { _Fields = value ?? new Fields(); }
        }

        protected InstructionIU()
        {
        }

        protected InstructionIU(string Table, IEnumerable<Field> Fields)
        {
            this.Table = Table;
            _Fields = new Fields(Fields);
        }

        internal override void FillParentKey(OperationExecution Execution, string Champ, string Key)
        {
            foreach (Field field in _Fields)
            {
                // Only still-empty fields are filled; a field that already names a parent keeps
                // its value.
                if (field.Value == "" && string.Equals(field.Champ, Champ, StringComparison.OrdinalIgnoreCase))
                    Execution.SetValue(field, Key);
            }
        }
    }
}
