/*
 * Defines trigger function ilastmodif() for version 3.06. It then adds t_lastmodif to photo with
 * default now() and attaches trigger tgphotolastmodif, so each insert or update on photo stamps
 * that column.
 */
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.V3_06
{
    class LastModif_3_06 : ConversionTable
    {
        protected override string Table
        {
            get { return "lastmodif"; }
        }

        protected override decimal Version
        {
            get
            {
                return new decimal(3.06);
            }
        }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            // Calcul la progression
            Progress.Todo = 1;
            // Runs first because CREATE TRIGGER needs the function to exist, and CREATE OR REPLACE
            // lets a rerun succeed. The function overwrites any t_lastmodif value the statement
            // itself supplied.
            SQLExecuteNoError("CREATE OR REPLACE FUNCTION ilastmodif() RETURNS trigger AS $BODY$ BEGIN new.t_lastmodif = CURRENT_TIMESTAMP; RETURN new; END $BODY$ LANGUAGE plpgsql VOLATILE;");
            SQLCreateColumn("photo", "t_lastmodif", "timestamp without time zone", "now()", true, true);
            SQLExecuteNoError("CREATE TRIGGER tgphotolastmodif BEFORE INSERT OR UPDATE ON photo FOR EACH ROW EXECUTE PROCEDURE ilastmodif();");

            Progress.Done++;
        }
    }
}
