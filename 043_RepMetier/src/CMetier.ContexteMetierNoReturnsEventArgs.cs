/*
 * Event data for a finished save: NoReturns holds the numbers collected from each replicator send
 * of the save, and ContexteDeSauvegarde is the save context the tables were written with.
 */
using RepCommon;
using RepGestionSQL;
using TemplateObjet;

namespace RepMetier
{
    public abstract partial class CMetier : IMetier
    {
        public class ContexteMetierNoReturnsEventArgs : ContexteMetierEventArgs
        {
            public readonly RepGestionBase.Replication.NoReturns NoReturns;
            public readonly ContexteDeSauvegarde ContexteDeSauvegarde;
            public ContexteMetierNoReturnsEventArgs(RepGestionBase.ContexteMetier ContexteMetier, CMetier Metier, RepGestionBase.Replication.NoReturns NoReturns, ContexteDeSauvegarde ContexteDeSauvegarde) : base(ContexteMetier, Metier)
            {
                this.NoReturns = NoReturns;
                this.ContexteDeSauvegarde = ContexteDeSauvegarde;
            }
        }
    }
}
