/*
 * Turns code_postal.bureau from a text flag into a boolean. It builds a bureaub column beside the
 * old one, copies the flag, drops the old column and renames the new one into its place.
 */
using System;
using RepCommon;
using RepGestionBase;
using Npgsql;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class Code_Postal_4_00 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "code_postal";
            }
        }

        // Conversion
        protected override decimal Version
        {
            get
            {
                return 4.000M;
            }
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
        }

        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            this.SQLCreateColumn("code_postal", "bureaub", "boolean", "false", true, false);
            // Any value other than '0' becomes true. A NULL bureau makes the comparison NULL, so
            // that row keeps the false default.
            this.SQLExecute("UPDATE code_postal SET bureaub = true WHERE no_code_postal IN(SELECT no_code_postal FROM code_postal WHERE bureau <> '0')");
            // The copy above must come first, because once bureau is dropped its values are gone.
            this.SQLExecute("ALTER TABLE code_postal DROP COLUMN bureau");
            this.SQLExecute("ALTER TABLE code_postal RENAME bureaub TO bureau;");
            Progress.Done++;
        }
    }
}
