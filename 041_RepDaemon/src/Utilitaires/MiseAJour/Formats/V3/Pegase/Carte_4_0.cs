/*
 * Brings the carte table to version 4.0408. It runs the CartePointFlottant script, gives six
 * counter columns a default of 0, and then changes two presentation menu rights for everyone.
 * CleanUp drops the point table under two spellings of its name.
 */
using System;
using TemplateObjet;
using RepGestionBase;
using IOLicence;
using RepGestionSQL;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class Carte_4_0 : ConversionTable
    {
        protected override string Table
        {
            get { return "carte"; }
        }

        protected override decimal Version
        {
            get { return 4.0408m; }
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
            // Both spellings of the table name are dropped, each through SQLExecuteNoError rather
            // than the SQLExecute used in Conversion.
            SQLExecuteNoError("DROP TABLE cartepointFlotant;");
            SQLExecuteNoError("DROP TABLE cartepointflottant;");
        }

        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            ExecuteSQLScript(ConversionTraitment, "V4.V4_04.CartePointFlottant_4_04.sql");

            // SET DEFAULT only affects later inserts. New rows that omit n_article, n_passage,
            // total_article, total_passage, n_point or p_rem get 0 instead of NULL, and existing
            // rows keep their values.
            SQLExecute("ALTER TABLE carte ALTER COLUMN n_article SET DEFAULT 0;");
            SQLExecute("ALTER TABLE carte ALTER COLUMN n_passage SET DEFAULT 0;");
            SQLExecute("ALTER TABLE carte ALTER COLUMN total_article SET DEFAULT 0;");
            SQLExecute("ALTER TABLE carte ALTER COLUMN total_passage SET DEFAULT 0;");

            SQLExecute("ALTER TABLE carte ALTER COLUMN n_point SET DEFAULT 0;");
            SQLExecute("ALTER TABLE carte ALTER COLUMN p_rem SET DEFAULT 0;");

            // Runs after all SQL changes in the same step. It passes true with the card and point
            // presentation menu rights to ChangeRightsForEveryone.
            ChangeRightsForEveryone(ConversionTraitment, true, CSTRights.Menu_Session_Presentation_Card, CSTRights.Menu_Session_Presentation_Point);

            Progress.Done++;
        }
    }
}
