/*
 * Links modreg to si_entcdecli by adding the bigint column no_si_entcdecli, a foreign key on it
 * and an index, as version 8.0601 of modreg.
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
    class modreg_8_06 : ConversionTable
    {
        protected override string Table
        {
            get { return "modreg"; }
        }

        protected override decimal Version
        {
            get
            {
                return 8.0601M;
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
            // ADD COLUMN has no IF NOT EXISTS, so PostgreSQL raises an error on a table that
            // already has the column. The constraint and the index that follow both need the
            // column.
            SQLExecuteNoError("ALTER TABLE modreg  ADD COLUMN no_si_entcdecli bigint;");
            // ON DELETE RESTRICT refuses to delete an si_entcdecli row that a modreg row still
            // references. ON UPDATE CASCADE carries key changes into modreg.
            SQLExecuteNoError("ALTER TABLE modreg ADD CONSTRAINT modreg_no_si_entcdecli_fkey FOREIGN KEY(no_si_entcdecli) REFERENCES si_entcdecli(no_si_entcdecli) MATCH SIMPLE ON UPDATE CASCADE ON DELETE RESTRICT;");
            SQLExecuteNoError("CREATE INDEX ix_si_entcdecli_modreg_modreg ON modreg USING btree (no_si_entcdecli ASC NULLS LAST)");
        }
    }
}
