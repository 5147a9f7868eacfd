/*
 * Repairs invoices whose tax-inclusive total pvtttc is smaller in absolute value than the pre-tax
 * total pvtht by swapping the two amounts, and only when the context reports IsTLR. DoDelayed
 * marks this conversion as delayed. Fixes are not written directly: each pass builds
 * InsUpdateMagic instructions keyed on no_facture, hands them to the replicator at low priority,
 * then queries again.
 */
using RepGestionBase;
using RepGestionBase.Replication;
using System;
using System.Collections.Generic;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V6.V6_00 {
    class FactureDiff2_6_03 : ConversionTable {
        protected override string Table {
            get { return "diff.facture"; }
        }

        protected override decimal Version {
            get { return 6.0342M; }
        }

        public override bool DoDelayed() {
            return true;
        }

        protected override bool DoTransaction() {
            return false;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment) {
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress) {
            Progress.Todo = 1;

            ContexteReplicateur contexte = GetContexteMetier(ConversionTraitment);

            if (contexte.IsTLR) {

                Instructions ins = new Instructions();

                bool more = false;
                do {
                    // vérification pour savoir si existe encore des factures a correcter
                    var listefact = contexte.SqlList<long>(string.Format("SELECT distinct f.no_facture FROM facture as f WHERE abs(pvtttc) < abs(pvtht)"));
                    // The loop repeats while the query still returns invoices, so it ends only
                    // once the swapped values are visible in facture.
                    more = listefact.Count > 0;

                    foreach (long numfact in listefact) {
                        decimal totalpvtht = 0, totalpvtttc = 0;
                        // Column 0 (pvtttc) goes into totalpvtht and column 1 (pvtht) into
                        // totalpvtttc, so the update swaps them: pvtht 120 with pvtttc 100 becomes
                        // pvtht 100 with pvtttc 120.
                        contexte.SQLReader(string.Format("SELECT pvtttc, pvtht FROM facture WHERE  no_facture = {0} ", numfact), data => {
                            totalpvtht = data.DataReader.GetDecimal(0);
                            totalpvtttc = data.DataReader.GetDecimal(1);

                        });
                        var param = new List<Field>();
                        param.Add(new Field("pvtht", totalpvtht));
                        param.Add(new Field("pvtttc", totalpvtttc));
                        ins.Add(new InsUpdateMagic("facture", param.ToArray(), new MagicField("no_facture", numfact)));
                    }

                    contexte.SendToReplicateur(200, ins, RepCommon.Constantes.RepPriorities.LOW_PRIORITY, RepCommon.Constantes.JobTypes.LAUNCH);
                } while (more);
            }
        }
    }
}
