/*
 * Registered under the facture table at version 11.031. Its only statement widens a column of
 * facturelig, in one progress step.
 */
using System;
using RepGestionBase;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V10_01
{
    class facture_11_03 : ConversionTable
    {
        protected override string Table => "facture";

        protected override decimal Version => 11.031M;

        protected override bool DoTransaction()
        { return false; }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {

        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // The target is facturelig, not facture: classificationlibelle becomes varchar(100).
            SQLExecuteNoError("ALTER TABLE facturelig ALTER COLUMN classificationlibelle TYPE character varying(100);");
        }
    }
}
