/*
 * Adds a boolean column majattend to both entmvt and entcde, as version 9.0103 of table entmvt.
 */
using System;
using Npgsql;
using VReport;
using System.ServiceProcess;
using System.Runtime;
using System.Security.Policy;
using RepCommon.Constantes;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class entmvt_9_01 : ConversionTable
    {
        protected override string Table
        {
            get { return "entmvt"; }
        }

        protected override decimal Version
        {
            get
            {
                return 9.0103M;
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
            // les 2 maj
            SQLCreateColumn("entmvt", "majattend", "boolean", null, false, true);
            // Same column and type, on entcde. Table reports only entmvt, so this second table is
            // changed from within the entmvt step.
            SQLCreateColumn("entcde", "majattend", "boolean", null, false, true);
        }
    }
}
