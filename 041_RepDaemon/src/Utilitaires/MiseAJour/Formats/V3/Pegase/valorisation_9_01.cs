using RepMetier;
using System.ComponentModel.DataAnnotations;
using System;
using Npgsql;
using VReport;
using System.ServiceProcess;
using System.Runtime;
using System.Security.Policy;
using RepCommon.Constantes;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class valorisation_9_01 : ConversionTable
    {
        protected override string Table
        {
            get { return "valorisation"; }
        }

        protected override decimal Version
        {
            get
            {
                return 9.0101M;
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
            // In PostgreSQL, decimal with no precision or scale is unconstrained numeric. A value
            // such as 12.3456 is stored as given, with no rounding to a fixed number of places.
            SQLCreateColumn("valorisation", "pvttc", "decimal", null, false, true);
            SQLCreateColumn("valorisation", "pvht", "decimal", null, false, true);
        }
    }
}
