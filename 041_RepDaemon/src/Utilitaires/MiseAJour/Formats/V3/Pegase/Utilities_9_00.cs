/*
 * Runs no SQL itself. Conversion hands the progress object to _RepDaemon.CheckOrFindBddUtilities
 * with the value true, as version 9.00 of table utilities.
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
    class Utilities_9_00 : ConversionTable
    {
        protected override string Table
        {
            get { return "utilities"; }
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
            // All the work of this step happens inside CheckOrFindBddUtilities.
            // ConversionTraitment is passed through unchanged, together with the literal true.
            _RepDaemon.CheckOrFindBddUtilities(ConversionTraitment, true);
        }
    }
}
