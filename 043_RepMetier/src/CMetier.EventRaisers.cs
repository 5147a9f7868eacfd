/*
 * Raises the business object's load, save and initialisation events with the matching argument
 * types. Each event gets its own new argument object, and an event with no handler is skipped.
 */
using System.Collections.Generic;
using RepCommon;
using RepGestionBase.Replication;
using RepGestionSQL;
using logger;
using LoadResources;
using RepCommon.Constantes;
using TemplateObjet;

namespace RepMetier
{
    public abstract partial class CMetier : IMetier
    {
        /// <summary>
        /// Defini la méthode à appeller pour charger l'objet
        /// </summary>
        /// <param name="ContexteMetier"></param>
        /// <param name="ChampWheres"></param>
        /// <param name="ContexteDeLecture"></param>
        protected internal void OnApresLoad(RepGestionBase.ContexteMetier ContexteMetier, List<ChampWhere> ChampWheres,
            ContexteDeLecture ContexteDeLecture)
        {
            // Same rule as in Load: after-load handlers run only when no class table reports a
            // creation.
            if (!IsCreation())
            {
                EvApresLoad?.Invoke(this, new ContexteMetierForLoadEventArgs(ContexteMetier, this, ChampWheres, ContexteDeLecture));
            }
        }

        protected internal void OnAvantSauvegarde(RepGestionBase.ContexteMetier ContexteMetier)
        {
            // Variable update runs first, then before-save, the same order BeginTransation uses,
            // so before-save handlers see the updated values.
            EvMiseAjourVariable?.Invoke(this, new ContexteMetierEventArgs(ContexteMetier, this));
            EvAvantSauvegarde?.Invoke(this, new ContexteMetierEventArgs(ContexteMetier, this));
        }

        protected internal void OnAvantLoad(RepGestionBase.ContexteMetier ContexteMetier, List<ChampWhere> ChampWheres,
            ContexteDeLecture ContexteDeLecture)
        {
            EvAvantLoad?.Invoke(this, new ContexteMetierForLoadEventArgs(ContexteMetier, this, ChampWheres, ContexteDeLecture));
        }


        protected internal void OnApresSauvegarde(RepGestionBase.ContexteMetier ContexteMetier, NoReturns NoReturns,
            ContexteDeSauvegarde ContexteDeSauvegarde)
        {
            EvApresSauvegarde?.Invoke(this,
                new ContexteMetierNoReturnsEventArgs(ContexteMetier, this, NoReturns, ContexteDeSauvegarde));
        }

        protected internal void OnInitialisation()
        {
            EvInitialisation?.Invoke(this, new MetierEventArgs(this));
        }


        /// <summary>
        /// The context, returned numbers and save context are read from the given
        /// ContextTransaction, so it must be the save in progress; a null argument throws here.
        /// </summary>
        protected internal void OnEvApresSauvegardeAvantCommit(ContextTransaction ContextTransaction)
        {
            EvApresSauvegardeAvantCommit?.Invoke(this,
                new ContexteMetierNoReturnsEnTransactionEventArgs(ContextTransaction.ContexteMetier, this,
                    ContextTransaction.Ret, ContextTransaction.ContextedeSauvegarde, ContextTransaction));
        }
    }
}
