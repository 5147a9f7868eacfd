/*
 * Save event data that also carries the open ContextTransaction, for handlers of
 * EvAvantSauvegardeBlock and EvApresSauvegardeAvantCommit that run inside the save, before commit.
 */
using RepCommon;
using RepGestionSQL;
using TemplateObjet;

namespace RepMetier
{
    public abstract partial class CMetier : IMetier
    {
        public class ContexteMetierNoReturnsEnTransactionEventArgs : ContexteMetierNoReturnsEventArgs
        {
            /// <summary>
            /// Outside this assembly only InterContexteTransaction and the monitor methods of this
            /// context can be reached; its other fields are internal.
            /// </summary>
            public readonly ContextTransaction ContextTransaction;

            public ContexteMetierNoReturnsEnTransactionEventArgs(RepGestionBase.ContexteMetier ContexteMetier,
                CMetier Metier, RepGestionBase.Replication.NoReturns NoReturns,
                ContexteDeSauvegarde ContexteDeSauvegarde, ContextTransaction ContextTransaction) : base(ContexteMetier,
                Metier, NoReturns, ContexteDeSauvegarde)
            {
                this.ContextTransaction = ContextTransaction;
            }
        }
    }
}
