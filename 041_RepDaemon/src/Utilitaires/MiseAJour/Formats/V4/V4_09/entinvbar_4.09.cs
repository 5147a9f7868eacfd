/*
 * Holds three schema steps at version 4.09. entinvbar_4_09 runs the script
 * V4.V4_09.entinvbar_4_09.sql, Crontab_4_09 widens crontab.libelle, and Inventaire_4_09 reshapes
 * the invent table. Each of them returns false from DoTransaction and counts as one progress step.
 */
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V4.V4_09
{
    public class entinvbar_4_09 : ConversionTable
    {
        protected override string Table { get { return "entinvbar"; } }
        protected override decimal Version { get { return 4.0902M; } }

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            ExecuteSQLScript(ConversionTraitment, @"V4.V4_09.entinvbar_4_09.sql");
            Progress.Done++;
        }
    }

    public class Crontab_4_09 : ConversionTable
    {
        protected override string Table { get { return "crontab"; } }
        /// <summary>
        /// Decimal 4.0900, which compares below the 4.0902 used by the other two classes here.
        /// </summary>
        protected override decimal Version { get { return 4.0900M; } }

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // PostgreSQL keeps the existing values under the new varchar(255) type and rejects the
            // change if any value is longer than that.
            SQLExecuteNoError("ALTER TABLE crontab  ALTER COLUMN libelle TYPE character varying(255);");
            Progress.Done++;
        }
    }

    public class Inventaire_4_09 : ConversionTable
    {
        protected override string Table { get { return "invent"; } }
        protected override decimal Version { get { return 4.0902M; } }

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // invent.libelle becomes varchar(127), and then the constraint named
            // invent_libelle_key is dropped.
            SQLExecuteNoError("ALTER TABLE invent ALTER COLUMN libelle TYPE character varying(127);");
            SQLExecuteNoError("ALTER TABLE invent DROP CONSTRAINT invent_libelle_key;");
            // Renames the column oldformat to newformat; the values in it stay as they are.
            SQLExecuteNoError("ALTER TABLE invent RENAME oldformat  TO newformat;");
            Progress.Done++;
        }
    }
}
