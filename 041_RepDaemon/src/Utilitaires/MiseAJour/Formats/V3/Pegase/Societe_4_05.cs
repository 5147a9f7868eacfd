/*
 * Changes societe.siret to character varying(20) in a single ALTER TABLE sent through SQLExecute
 * rather than SQLExecuteNoError, with the step count set to one.
 */
using RepDaemon;
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class Societe_4_05:ConversionTable
    {

        protected override string Table => "Societe";

        protected override decimal Version => (decimal)4.05;

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            SQLExecute("ALTER TABLE societe ALTER COLUMN siret TYPE character varying(20);");
        }
    }
}
