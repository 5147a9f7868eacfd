using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Insertion ou mise à jour dont des champs sont des numéros magiques.
    /// </summary>
    [Serializable]
    public class InstInsertToUpdateMagic : InstInsToUpdate
    {
        /// <summary>
        /// Champs calculés à l'insertion (see AutoCalCul); not kept in the operation, whose
        /// fields have the values given.
        /// </summary>
        [XmlIgnore]
        public readonly List<AutoCalCul> AutoCalCuls = new List<AutoCalCul>();

        public InstInsertToUpdateMagic()
        {
        }

        public InstInsertToUpdateMagic(string Table, params Field[] Fields)
            : base(Table, Fields)
        {
        }

        public InstInsertToUpdateMagic(string Table, IEnumerable<Field> Fields)
            : base(Table, Fields)
        {
        }

        public InstInsertToUpdateMagic(string Table, IEnumerable<Field> Fields, params AutoCalCul[] AutoCalCuls)
            : base(Table, Fields)
        {
            this.AutoCalCuls.AddRange(AutoCalCuls);
        }

        internal override int Execute(OperationExecution Execution)
        {
            AutoCalCul.Apply(AutoCalCuls, this, Execution);
            return base.Execute(Execution);
        }

        public InstInsertToUpdateMagic(string Table, string[] Cles, params Field[] Fields)
            : base(Table, Cles, Fields)
        {
        }

        public InstInsertToUpdateMagic(string Table, string[] Cles, IEnumerable<Field> Fields)
            : base(Table, Cles, Fields)
        {
        }
    }
}
