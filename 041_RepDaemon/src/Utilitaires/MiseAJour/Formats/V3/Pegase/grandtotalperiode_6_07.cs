/*
 * Finds the earliest date_vte among this site's open, unclosed entvte rows. If it falls before the
 * current month, it logs a maintenance audit and clears terminer on this site's grandtotalperiode
 * rows from that month onward, and it runs on every site, filtered by ctx.NUR.
 */
using TemplateObjet;
using RepCommon;
using RepGestionBase;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    /// <summary>Conversion de la version 6.7 pour la table grandtotalperiode</summary>
    internal class grandtotalperiode_6_07 : ConversionTable
    {
        #region Méthodes surchargées

        #region Abstraites
        protected override string Table { get => "grandtotalperiode"; }

        protected override decimal Version { get => 6.07m; }

        public override bool DoDelayed()
        {
            return false;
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
            // Only rows whose masked key equals ctx.NUR count; when none match, MIN is null and
            // nothing else happens.
            System.DateTime? minDateOuvert = (System.DateTime?)ctx.SQLReader($"select min(date_vte)  from entvte where not cloture and ouverture is not null and no_entvte & 16383 = {ctx.NUR}");
            if (minDateOuvert.HasValue)
            {
                System.DateTime debutMois = System.DateTime.Now;
                // Moves back to day 1 of the current month and keeps the time: the 17th minus 16
                // days is the 1st.
                debutMois = debutMois.AddDays(-debutMois.Day + 1);
                if (minDateOuvert < debutMois)
                {
                    ctx.Logs.NF525.Audit240_OperationMaintenance("Réparation ticket BT14133");
                    // Codes are compared as year-month strings, so a month-3 date gives a code
                    // ending in 03, and every later code also matches.
                    SQLExecute($"UPDATE grandtotalperiode set terminer = null where no_grandtotalperiode & 16383 = {ctx.NUR} and code_grandtotalperiode >= '{minDateOuvert.Value.Year:0000}{minDateOuvert.Value.Month:00}'");
                }
            }
        }
        #endregion

        #region Virtuelles

        #endregion
        #endregion
    }
}
