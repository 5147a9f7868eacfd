/*
 * Adds the boolean column exterieur to table bon, as version 9.00 of bon.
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
    class bon_9_00 : ConversionTable
    {
        protected override string Table
        {
            get { return "bon"; }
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
            // Every other SQLCreateColumn call in these steps passes null as the fourth argument.
            // Here it is the text false, the only non-null value given.
            SQLCreateColumn("bon", "exterieur", "boolean", "false", false, true);
        }
    }
}
