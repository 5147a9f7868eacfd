/*
 * Deletes the mappage rows whose nomtable is 'code' or 'critcode', as version 9.00 of mappage.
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
    class mappage_9_00 : ConversionTable
    {
        protected override string Table
        {
            get { return "mappage"; }
        }

        protected override decimal Version
        {
            get
            {
                return 9.00M;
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
            // The comparison is exact and case-sensitive, so rows holding 'Code' or ' code' stay.
            // A second run finds no rows and changes nothing.
            SQLExecuteNoError("DELETE FROM mappage WHERE nomtable ='code';");
            SQLExecuteNoError("DELETE FROM mappage WHERE nomtable ='critcode';");
        }
    }
}
