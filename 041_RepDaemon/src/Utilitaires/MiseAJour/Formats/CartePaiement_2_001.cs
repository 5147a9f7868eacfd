/*
 * Conversion for the modreg table at version 2.0011. It first rewrites the type, flag and label of
 * one reglement row, then runs the CartePaiement_2_001 script with true as the last argument.
 */
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    public class CartePaiement_2_001 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "modreg";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 2.0011M;
            }
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // The WHERE clause names a single fixed no_reglement. If no row matches, the statement
            // changes nothing and the script still runs.
            this.SQLExecuteNoError("UPDATE reglement SET type_reg = 'rpp', flag = 16 * 524288 + 2 + 512, libelle = 'recharge des cartes pré-payée'  WHERE no_reglement = 1000001 << 14;");
            this.ExecuteSQLScript(ConversionTraitment, "V2.V2_0.CartePaiement_2_001.sql", true);

            Progress.Done++;
        }
    }
}
