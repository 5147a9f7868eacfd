/*
 * Adds the column libelle, of type character varying(256), to table detvte, as version 9.0100 of
 * detvte.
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

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class detvte_9_01 : ConversionTable
    {
        protected override string Table
        {
            get { return "detvte"; }
        }

        protected override decimal Version
        {
            get
            {
                return 9.0100M;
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
            // varchar(256) counts characters, not bytes. PostgreSQL rejects a longer value unless
            // the excess is only spaces, which are trimmed.
            SQLCreateColumn("detvte", "libelle", "character varying(256)", null, false, true);
        }
    }
}
