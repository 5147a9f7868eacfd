/*
 * Data step at version 6.0403 that relabels the two payment modes whose type_reg is 'eb' and 'rb',
 * and only when the context reports IsTLR. For each mode it queues an update of libelle and
 * libellecourt, followed by an InsRevReglement on the same no_reglement. Both pairs then go to the
 * replicator in one call.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using RepCommon.Constantes;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V6.V6_00
{
    class reglement_6_04 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "reglement";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 6.0403M;
            }
        }

        public override bool DoDelayed()
        {
            return false;
        }

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {

        }

        /// <param name="ConversionTraitment">Le Traitement</param>
        /// <param name="Progress">Objet pour notifier la progresion</param>
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            var ctx = GetContexteMetier(ConversionTraitment);
            if (ctx.IsTLR)
            {
                Instructions ins = new Instructions();
                // Looks up the id of the 'eb' mode. Its new labels mark it obsolete.
                long ebon = ctx.SqlValue<long>("SELECT no_reglement FROM reglement WHERE type_reg = 'eb'");
                ins.Add(new InsUpdateMagic("reglement", new[] { new Field("libelle", "émission bon de remise (obsolète)"), new Field("libellecourt", "e bon de rem(obsolète)") }, ebon));
                // InsRevReglement is queued right after the label update on the same id, so the
                // list keeps that order.
                ins.Add(new InsRevReglement(new Field("no_reglement", ebon)));

                // The 'rb' mode is handled the same way, with labels for a returned remise
                // voucher.
                long rbon = ctx.SqlValue<long>("SELECT no_reglement FROM reglement WHERE type_reg = 'rb'");
                ins.Add(new InsUpdateMagic("reglement", new[] { new Field("libelle", "retour bon de remise"), new Field("libellecourt", "ret.bon remise") }, rbon));
                ins.Add(new InsRevReglement(new Field("no_reglement", rbon)));

                // Sent with low priority, and without the leading numeric argument that the
                // invoice steps pass.
                ctx.SendToReplicateur(ins, RepPriorities.Low, JobTypes.Replicator);
            }
        }
    }
}
