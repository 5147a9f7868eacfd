using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Insertion dont des champs sont des numéros magiques : a pending magic field gets a new
    /// number (the row's own number when it is the number column).
    /// </summary>
    [Serializable]
    public class InsInsertMagic : InstructionInsert
    {
        /// <summary>
        /// Champs calculés à l'insertion (see AutoCalCul); not kept in the operation, whose
        /// fields have the values given.
        /// </summary>
        [XmlIgnore]
        public readonly List<AutoCalCul> AutoCalCuls = new List<AutoCalCul>();

        public InsInsertMagic()
        {
        }

        public InsInsertMagic(string Table, params Field[] Fields)
            : base(Table, Fields)
        {
        }

        public InsInsertMagic(string Table, IEnumerable<Field> Fields)
            : base(Table, Fields)
        {
        }

        public InsInsertMagic(string Table, IEnumerable<Field> Fields, params AutoCalCul[] AutoCalCuls)
            : base(Table, Fields)
        {
            this.AutoCalCuls.AddRange(AutoCalCuls);
        }

        internal override int Execute(OperationExecution Execution)
        {
            AutoCalCul.Apply(AutoCalCuls, this, Execution);
            return base.Execute(Execution);
        }
    }
}
