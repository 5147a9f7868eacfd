/*
 * Applies the embedded script V4.V4_04.mega_mappage_4_045.sql for mega_mappage at version 4.045.
 * It counts as one progress unit, with an empty CleanUp and DoTransaction answering false.
 */
using System;
using RepCommon;
using RepGestionBase;
using Npgsql;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class mega_mappage_4_045 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "mega_mappage";
            }
        }

        // Conversion
        protected override decimal Version
        {
            get
            {
                return 4.04500M;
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
            // All schema and data changes for this step live in the script; nothing else runs
            // here.
            this.ExecuteSQLScript(ConversionTraitment, "V4.V4_04.mega_mappage_4_045.sql");
            Progress.Done++;
        }


    }

}
