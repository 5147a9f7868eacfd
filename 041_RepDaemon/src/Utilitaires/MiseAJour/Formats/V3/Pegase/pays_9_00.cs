/*
 * Updates pays data at version 9.015. When IsTLR is true, it sends one pays update to the
 * replicator and recomputes and saves every pays row. It then runs the script
 * V8.V8_06.SMS_8_06.sql in all cases. CleanUp drops getvalidtelforsms(character, character).
 */
using RepMetier;
using System.ComponentModel.DataAnnotations;
using System;
using Npgsql;
using VReport;
using System.ServiceProcess;
using System.Runtime;
using System.Security.Policy;
using RepCommon.Constantes;
using System.Collections.Generic;
using System.Linq;
using RepGestionBase.Replication;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class pays_9_00 : ConversionTable
    {
        protected override string Table
        {
            get { return "pays"; }
        }

        protected override decimal Version
        {
            get
            {
                return 9.015M;
            }
        }
        protected override bool DoTransaction()
        {
            return false;
        }
        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {
            SQLExecuteCleanUp(CleanUpTraitment, "DROP FUNCTION getvalidtelforsms(character, character);");

        }
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            var contexte = GetContexteMetier(ConversionTraitment);

            if (contexte.IsTLR)
            {
                // The UPDATE is not run directly here. It is handed to SendToReplicateur with
                // priority VeryHigh and job type NORMAL.
                contexte.SendToReplicateur(new InstSQL("UPDATE pays SET phone_prefix = '+352', formattel = '+352 CC CC CC CC', formattelmobile = '+352 6[2|6|9]1 CCC CCC'  WHERE no_pays = 2572288;"), RepCommon.Constantes.RepPriorities.VeryHigh, RepCommon.Constantes.JobTypes.NORMAL);

                (new List<long>(contexte.SqlList<long>("select no_pays from pays"))).ForEach(u =>
                {
                    // The ids are copied into a List<long> first, because ForEach is a List<T>
                    // method. Each row is loaded, CalCulRegEx is called on it, and then it is
                    // saved.
                    var pays = norroZo.MetierPays.LoadFromPays(contexte, u);
                    pays.CalCulRegEx();

                    try
                    {
                        // The empty catch means a failing save moves on to the next id. Without
                        // it, the loop and the script that follows would both be stopped.
                        pays.Sauvegarde(contexte, false);
                    }
                    catch { }
                });
            }
            // execution du script
            ExecuteSQLScript(ConversionTraitment, @"V8.V8_06.SMS_8_06.sql", true);
        }
    }
}
