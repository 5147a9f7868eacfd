/*
 * Maintenance step registered under si_site at version 7.02. It finds bons of type 4 that are paid
 * from the lines of orders in state 40 or 50 and have n_retour below 1. Each such bon is marked as
 * returned and put in quarantine through the replicator. The whole run, and then each bon, is
 * written to the NF525 audit log before the data changes.
 */
using RepCommon.Constantes;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class si_site_7_01 : ConversionTable
    {
        /// *********************************************
        protected override String Table
        {
            get { return "si_site"; }
        }

        /// *********************************************
        protected override decimal Version
        {
            get { return 7.02M; }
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
            // This audit entry covers the whole run; another one follows for each bon below.
            ct.Logs.NF525.Audit240_OperationMaintenance("réparation des retours d'acompte non utilisés (bug #14294)");
            ContexteReplicateur ctx = GetContexteMetier(ct);

            // The join goes from order to sale line, then payment line, then bon, then code. The
            // sale line's tag must match 'ips:vte#' + order id + ';pay', so order 812 matches the
            // tag 'ips:vte#812;pay'. The WHERE clause drops orders with no such line or no code.
            // The result maps no_bon to the code.
            var retourAnnuler = ctx.SqlMap<Int64, String>(@"SELECT b.no_bon, c.code
                    FROM 
	                    si_entcdecli AS cde 
	                    LEFT JOIN ligvte AS lv ON (lv.tag = CONCAT('ips:vte#', cde.no_si_entcdecli::text, ';pay'))
	                    LEFT JOIN modreg AS mr ON (mr.no_ligvte = lv.no_ligvte)
	                    LEFT JOIN bon AS b ON (b.no_bon = mr.no_bon)
	                    LEFT JOIN code AS c ON (c.no_code = b.no_code)
                    WHERE 
                      cde.etat IN (40, 50)
                      AND lv.no_ligvte IS NOT NULL 
                      AND c.code IS NOT NULL
                      AND b.type_bon = 4
                      AND b.n_retour < 1");
            foreach (var r in retourAnnuler)
            {
                ct.Logs.NF525.Audit240_OperationMaintenance($"annulation du bon #{r.Value.Trim()} déjà utilisé");
                // Sets n_retour and quarantaine to 1 and date_retour to the current local time on
                // the bon found by no_bon, sent at high priority. The code is used only in the
                // trimmed log text.
                ctx.SendToReplicateur(new InstructionUpdate("bon", new RepGestionBase.Replication.Field[] { new RepGestionBase.Replication.Field("n_retour", "1"), new RepGestionBase.Replication.Field("quarantaine", "1"), new RepGestionBase.Replication.Field("date_retour", RepCommon.StringSQL.FormatSQLDate(DateTime.Now)) }
                    , r.Key.ToString()), RepPriorities.High, JobTypes.IU);
            }
        }
    }
}
