/*
 * Inverts the sign of membre.comptedepart on every row where it is non-zero, as version 9.0000 of
 * table client.
 */
using RepMetier;
using System;
using System.ComponentModel.DataAnnotations;
using Npgsql;
using VReport;
using System.ServiceProcess;
using System.Runtime;
using System.Security.Policy;
using RepCommon.Constantes;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class client_9_00 : ConversionTable
    {
        protected override string Table
        {
            get { return "client"; }
        }

        protected override decimal Version
        {
            get
            {
                return 9.0000M;
            }
        }

        protected override bool DoTransaction()
        {
            return false;
        }
        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {
        }
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // coalesce treats null as 0, so null and zero rows are left alone; 150 becomes -150
            // and -20 becomes 20. A second run flips the signs back, so the step must apply only
            // once.
            SQLExecuteNoError("UPDATE membre set comptedepart = -comptedepart WHERE coalesce(comptedepart, 0) != 0");
        }
    }
}
