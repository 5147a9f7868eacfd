/*
 * Delayed conversion step for the photo table, tagged 7.10. It passes the id of every photo with
 * non-empty data to MetierSequencePhoto.RetrieveFromDb, reports progress and logs failures as
 * warnings.
 */
using norroZo.Utilitaire;
using RepGestionBase;
using RepGestionSQL;
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class photos_7_01 : ConversionTable
    {
        /// *********************************************
        protected override String Table
        {
            get { return "photo"; }
        }

        /// *********************************************
        protected override decimal Version
        {
            get { return 7.10M; }
        }

        // *********************************************
        public override bool DoDelayed()
        {
            // Returning true marks this step as delayed; it is the only step here that overrides
            // DoDelayed.
            return true;
        }

        /// *********************************************
        protected override bool DoTransaction()
        {
            return false;
        }

        /// *********************************************
        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {
        }

        /// *********************************************
        protected override void Conversion(TemplateObjet.ProgressTraitment ct, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            ContexteReplicateur ctx = GetContexteMetier(ct);
            // All ids are loaded first, so the total for the progress text is known before the
            // loop starts.
            var ids = ctx.SqlList<Int64>("SELECT no_photo FROM photo WHERE data != ''");
            using (var doLog = ctx.Doing("Conversion photos"))
            {
                int total = 0;
                foreach (var id in ids)
                {
                    // total is incremented after it is read, so the first photo shows 0/N and the
                    // last shows N-1/N.
                    doLog.SetProgress("{0}/{1}", total++, ids.Count);
                    // A failure on one photo is logged and the loop moves on to the next id.
                    try { MetierSequencePhoto.RetrieveFromDb(ctx, id); }
                    catch (Exception ex) { ctx.Logs.Warning(ex); }
                }
            }
        }
    }
}
