/*
 * Extends si_site at version 4.044 by adding an integer site_type that defaults to 1 and making
 * no_si_template optional.
 */
using System;
using RepCommon;
using RepGestionBase;
using Npgsql;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class si_site_4_044 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "si_site";
            }
        }

        // Conversion
        protected override decimal Version
        {

            get
            {
                return 4.04400M;
            }
        }

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            this.SQLCreateColumn("si_site", "site_type", "integer", "1",true,false);
            // Dropping NOT NULL lets a site row have no template. PostgreSQL also accepts DROP NOT
            // NULL on a column that is already nullable.
            this.SQLExecuteNoError("ALTER TABLE si_site ALTER COLUMN no_si_template DROP NOT NULL");
            Progress.Done++;
        }
    }
}
