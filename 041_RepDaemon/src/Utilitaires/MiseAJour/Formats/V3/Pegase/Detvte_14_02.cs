/*
 * Adds the column p100remise to table detvte, as version 14.0200 of detvte.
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
    class Detvte_14_02 : ConversionTable
    {
        protected override string Table
        {
            get { return "detvte"; }
        }

        protected override decimal Version
        {
            get
            {
                return 14.0200M;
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
            // numeric(10,2) holds up to eight digits before the point and two after. For example,
            // 12.345 is stored as 12.35, and a value of 100000000 or more is rejected.
            SQLCreateColumn("detvte", "p100remise", "numeric(10,2)", null, false, true);
        }
    }
}
