/*
 * Widens mailing.libelle to character varying(250) as a step at Version 9.000, with an empty
 * CleanUp and DoTransaction answering false.
 */
using System;
using RepCommon;
using RepGestionBase;
using Npgsql;
using TemplateObjet;
using IOLicence;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class mailing_8_06 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "mailing";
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
            // The table is schema-qualified as public.mailing. Raising a varchar limit keeps every
            // existing value, and the statement goes through SQLExecuteNoError.
            this.SQLExecuteNoError("ALTER TABLE public.mailing ALTER COLUMN libelle TYPE character varying(250)");
        }
    }
}
