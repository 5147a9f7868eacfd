/*
 * Converts re_client at version 2.01080 in three ordered steps: the Client_2_01 script, a rewrite
 * of every membre row, then the SuiteClient_2_01 script.
 */
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class Client_2_01 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "re_client";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 2.01080M;
            }
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            this.ExecuteSQLScript(ConversionTraitment, "V2.V2_1.Client_2_01.sql", false);

            // Setting nom and prenom to themselves changes no values, but it writes every membre
            // row. Anything that reacts to updates of membre, such as triggers, therefore sees
            // each row between the two scripts.
            this.SQLExecute("UPDATE membre SET nom = nom, prenom = prenom");

            this.ExecuteSQLScript(ConversionTraitment, "V2.V2_1.SuiteClient_2_01.sql", true);

            Progress.Done++;
        }
    }
}
