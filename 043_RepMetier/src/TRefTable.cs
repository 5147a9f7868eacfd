using System;
using LoadResources;
using RepGestionBase.Replication;

namespace RepMetier
{
    /// <summary>
    /// Référence d'une table de l'objet métier : its table, its alias in the object's query, how
    /// it is read and written, and what each new record of it is built with (EvConstruction,
    /// where child tables are made and default values set).
    /// </summary>
    public class TRefTable
    {
        /// <summary>
        /// Enregistrement en construction
        /// </summary>
        public class EventArgsConstruction : EventArgs
        {
            public readonly TClassTable Parent;

            public EventArgsConstruction(TClassTable Parent)
            {
                this.Parent = Parent;
            }
        }

        public TRefTable(string Table)
            : this(Table, Table)
        {
        }

        public TRefTable(string Table, string Alias)
        {
            this.Table = Table;
            this.Alias = Alias;
        }

        public string Table { get; private set; }

        public string Alias { get; private set; }

        /// <summary>
        /// Lecture et écriture par défaut
        /// </summary>
        public TypeRW TypeRW { get; set; } = TypeRW.RWR | TypeRW.RWW;

        public TypeInsWrite TypeInsWrite { get; set; } = TypeInsWrite.Normal;

        /// <summary>
        /// Appelé pour chaque enregistrement construit de cette table. A plain delegate, so the
        /// plugins' tables are run by the record being built.
        /// </summary>
        public EventHandler<EventArgsConstruction> EvConstruction;

        /// <summary>
        /// Construit l'enregistrement : runs EvConstruction on it.
        /// </summary>
        public void Construction(TClassTable Parent)
        {
            EvConstruction?.Invoke(this, new EventArgsConstruction(Parent));
        }

        /// <summary>
        /// Valeurs données à un enregistrement ajouté à une liste (TClassTables.AddNewClassTable
        /// with values); the tables that take values override it.
        /// </summary>
        public virtual void AddNewClassTable(TClassTable ClassTable, params object[] Champs)
        {
        }

        /// <summary>
        /// Instruction d'une table en écriture manuelle (Manuel); such a table overrides it.
        /// </summary>
        public virtual Instruction OnCreateInstructionForManual(TClassTable obj, string table, Fields fields)
        {
            throw new logger.UEG_Exception(ErrorCode.Critical,
                LoadPack.StringFormat("La table {0} n'écrit pas d'instruction manuelle", table));
        }
    }
}
