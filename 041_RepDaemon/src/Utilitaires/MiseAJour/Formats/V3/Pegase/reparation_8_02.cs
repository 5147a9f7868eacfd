/*
 * Repairs data at version 8.0501 without a transaction. It spreads the quarantaine flag from
 * quarantined classifications to the rows linked to them. It then appends classification0 and
 * classification1 to the profile parameter paramsprincipauxfiltre.
 */
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class reparation_8_02 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "reparation";
            }
        }
        protected override decimal Version
        {
            get
            {
                return 8.0501m;
            }
        }
        protected override bool DoTransaction()
        {
            return false;
        }
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ConversionTable.ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // Correction de l'attribut 'quarantaine'
            SQLExecute("UPDATE classification SET quarantaine = 1 WHERE no_classificationlien IN(SELECT no_classification FROM classification WHERE quarantaine = 1)");
            // Each repetition moves the flag one link further, since a row qualifies only once its
            // no_classificationlien parent has quarantaine = 1. If A is flagged, B links to A and
            // C links to B, the first pass marks B and the second marks C. The six passes reach
            // rows up to six links below a flagged one.
            SQLExecute("UPDATE classification SET quarantaine = 1 WHERE no_classificationlien IN(SELECT no_classification FROM classification WHERE quarantaine = 1)");
            SQLExecute("UPDATE classification SET quarantaine = 1 WHERE no_classificationlien IN(SELECT no_classification FROM classification WHERE quarantaine = 1)");
            SQLExecute("UPDATE classification SET quarantaine = 1 WHERE no_classificationlien IN(SELECT no_classification FROM classification WHERE quarantaine = 1)");
            SQLExecute("UPDATE classification SET quarantaine = 1 WHERE no_classificationlien IN(SELECT no_classification FROM classification WHERE quarantaine = 1)");
            SQLExecute("UPDATE classification SET quarantaine = 1 WHERE no_classificationlien IN(SELECT no_classification FROM classification WHERE quarantaine = 1)");

            // The text is appended to every matching row each time the statement runs, and the key
            // is compared in lower case.
            SQLExecuteNoError(
                "UPDATE params_profil set params_value = params_value || ', classification0, classification1' " +
                "WHERE lower(params_key) = 'paramsprincipauxfiltre';"
                );
        }
    }
}
