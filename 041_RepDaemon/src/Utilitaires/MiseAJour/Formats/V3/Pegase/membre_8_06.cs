/*
 * Sets membre.ident to character varying(25) as a step at Version 9.000, with an empty CleanUp and
 * DoTransaction answering false.
 */
using System;
using RepCommon;
using RepGestionBase;
using Npgsql;
using TemplateObjet;
using IOLicence;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class membre_8_06 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "membre";
            }
        }

        // Conversion
        protected override decimal Version
        {

            get
            {
                return 9.000M;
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
            // PostgreSQL refuses this type change if any existing ident is longer than 25
            // characters. The call goes through SQLExecuteNoError, and no progress is marked done.
            this.SQLExecuteNoError("ALTER TABLE membre ALTER COLUMN ident TYPE character varying(25)");
        }
    }
}
