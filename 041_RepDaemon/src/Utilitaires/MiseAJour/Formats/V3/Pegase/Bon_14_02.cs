/*
 * Adds the integer column typerb to table bon, as version 14.0200 of bon. CleanUp removes nothing
 * and DoTransaction answers false.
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
using RepGestionBase;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class Bon_14_02 : ConversionTable
    {
        protected override string Table
        {
            get { return "bon"; }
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
            // Every SQLCreateColumn call in these steps passes null as the fourth argument, as
            // this one does, except bon_9_00, which passes the text false.
            SQLCreateColumn("bon", "typerb", "integer", null, false, true);
        }
    }
}
