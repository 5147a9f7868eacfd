/*
 * Runs the 8.06 re_critmod script, then strips accents from every champ value with PostgreSQL's
 * unaccent function.
 */
using System;
using RepCommon;
using RepGestionBase;
using Npgsql;
using TemplateObjet;
using IOLicence;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class re_critmod_8_06 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "re_critmod";
            }
        }

        // Conversion
        protected override decimal Version
        {

            get
            {
                return 8.0605M;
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
            this.ExecuteSQLScript(ConversionTraitment, "V8.V8_06.re_critmod_8_06.sql", false);
            // Needs the unaccent extension in the database. With no WHERE clause every row is
            // rewritten; for example, 'Élément' becomes 'Element'.
            this.SQLExecute("UPDATE re_critmod set champ = unaccent(champ)");
        }
    }
}
