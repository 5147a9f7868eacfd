/*
 * On TLR databases only, logs the NF525 data-initialisation audit event, then finds the smallest
 * no_rev_entite for each shop in rev_entite. It fills that value into every entvte row of the shop
 * whose no_rev_entite is still null, sending one update per shop to the replicator, addressed to
 * that shop.
 */
using System.Collections.Generic;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using TemplateObjet;
using RepPriorities = RepCommon.Constantes.RepPriorities;
using JobTypes = RepCommon.Constantes.JobTypes;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    /// <summary>Conversion de la version 6.03.001 pour la table diff.NF525</summary>
    internal class NF525_6_03 : ConversionTable
    {
        #region Méthodes surchargées

        #region Abstraites
        protected override string Table { get => "diff.nf525"; }

        protected override decimal Version { get => 6.03001m; }

        public override bool DoDelayed()
        {
            return true;
        }

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            ContexteReplicateur ctx = GetContexteMetier(ConversionTraitment);
            if (!ctx.IsTLR)
            {
                return;
            }
            // The audit entry is written before any update, even when rev_entite lists no shop.
            ctx.Logs.NF525.Audit260_InitialisationDonnees();
            
            Dictionary<long, long> dicmagasin = new Dictionary<long, long>();
            // Rows with a null no_magasin are excluded; the dictionary is keyed by the minimum id,
            // with the shop number as value.
            ctx.SQLReader("SELECT MIN(m.no_rev_entite), m.no_magasin\r\n                            FROM rev_entite as m WHERE m.no_magasin is not null GROUP BY  m.no_magasin", ((data) =>
                        {
                            dicmagasin.Add(data.DataReader.GetInt64(0), data.DataReader.GetInt64(1));
                        }));
            foreach (KeyValuePair<long, long> pair in dicmagasin)
            {
                long no_magasin = pair.Value;

                // The condition keeps values already set: for example, shop 7 with minimum 42 gets
                // 42 only on its entvte rows whose no_rev_entite is null.
                ctx.SendToReplicateur(
                    new InsUpdateConditionMagic("entvte",
                        new[] {new Field("no_rev_entite", pair.Key)},
                        "no_magasin = {0} and no_rev_entite is null",
                        new[] {new Field("no_magasin", no_magasin)}), RepPriorities.Priority3, JobTypes.JobJournal,
                    new[] {no_magasin.ToString()}, false);
            }
        }
        #endregion

        #region Virtuelles

        #endregion
        #endregion
    }
}
