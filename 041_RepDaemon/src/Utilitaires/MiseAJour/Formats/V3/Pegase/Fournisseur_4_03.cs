/*
 * Gives fournisseur.code_compta and code_client an empty-string default, as one progress unit with
 * DoTransaction answering true.
 */
using System;
using RepCommon;
using RepGestionBase;
using Npgsql;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class Fournisseur_4_03 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "fournisseur";
            }
        }

        // Conversion
        protected override decimal Version
        {

            get
            {
                return 4.030010M;
            }
        }

        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // SET DEFAULT only affects rows inserted later; the values already stored in these
            // columns stay as they are.
            this.SQLExecute("ALTER TABLE fournisseur ALTER COLUMN code_compta SET DEFAULT '';");
            this.SQLExecute("ALTER TABLE fournisseur ALTER COLUMN code_client SET DEFAULT '';");
            Progress.Done++;
        }
    }
}
