/*
 * Holds two conversions at version 13.0302. Print_13_03 adds an integer print flag to entcde,
 * entmvt and mvtmagasin and adds t_datecreate to mvtlig. It also installs the trigger functions
 * datemvtlig and pmvtmagasinapres, runs a bundled SQL script, and attaches datemvtlig to mvtlig.
 * PrintDiff_13_03 is marked delayed: for each mvtmagasin it copies the header's maj onto the
 * mvtlig lines whose maj is still 0.
 */
using System;
using TemplateObjet;
namespace RepDaemon.Utilitaires.MiseAJour.Formats.V10_01
{
    class PrintDiff_13_03 : ConversionTable
    {

        protected override string Table
        {
            get
            {
                return "diff.print";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 13.0302m;
            }

        }

        protected override bool DoTransaction()
        {
            return false;
        }

        /// <summary>
        /// Returns true, unlike Print_13_03, which does not override this method.
        /// </summary>
        public override bool DoDelayed()
        {
            return true;
        }
        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {

        }


        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // The context is obtained through an as-cast. The SqlList call below assumes it is a
            // RepGestionBase.ContexteMetier.
            RepGestionBase.ContexteMetier ctx = GetContexteMetier(ConversionTraitment) as RepGestionBase.ContexteMetier;
         
            // Works one mvtmagasin at a time in ascending key order. CancelCheck runs between
            // updates, so cancelling stops between two movements rather than in the middle of one.
            foreach(var ent in ctx.SqlList<long>("SELECT no_mvtmagasin FROM mvtmagasin ORDER BY no_mvtmagasin asc"))
            {
                ConversionTraitment.CancelCheck();
                // Only lines still at maj = 0 are touched. Running the loop a second time changes
                // nothing for lines that already took a non-zero maj from their header.
                SQLExecute("UPDATE mvtlig SET maj = (select maj FROM mvtmagasin WHERE no_mvtmagasin = mvtlig.no_mvtmagasin) WHERE  maj = 0 and no_mvtmagasin =  " + ent);
            }
        }
    }

    class Print_13_03 : ConversionTable
    {

        protected override string Table
        {
            get
            {
                return "print";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 13.0302m;
            }

        }

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {

        }


        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // The arguments are table first, then column, so this adds a print column to entcde
            // with a default of "0".
            this.SQLCreateColumn("entcde", "print", "integer", "0", false, true);
            this.SQLCreateColumn("entmvt", "print", "integer", "0", false, true);
            this.SQLCreateColumn("mvtmagasin", "print", "integer", "0", false, true);

            // Sets rows that are still NULL to 0 after the column is added, so every row holds an
            // explicit value whatever default the column received.
            SQLExecute("UPDATE entcde SET print = 0 WHERE print IS NULL");
            SQLExecute("UPDATE entmvt SET print = 0 WHERE print IS NULL");
            SQLExecute("UPDATE mvtmagasin SET print = 0 WHERE print IS NULL");

            SQLExecuteNoError("ALTER TABLE IF EXISTS mvtlig ADD COLUMN IF NOT EXISTS t_datecreate timestamp without time zone;");




            // This trigger function stamps t_datecreate with now() when maj moves from ≤0 to >0,
            // or when t_qt_cde changes while maj > 0. In every other case it keeps the old value,
            // so a direct UPDATE of t_datecreate is discarded. For example, maj going from 0 to 2
            // sets the date; maj going from 2 to 3 with no quantity change keeps it.
            SQLExecuteNoError(@"CREATE OR REPLACE FUNCTION datemvtlig()
    RETURNS trigger
    LANGUAGE 'plpgsql'
   
    VOLATILE NOT LEAKPROOF
        AS $BODY$

     BEGIN
            if (new.maj > 0 and old.maj <= 0) or (new.t_qt_cde != old.t_qt_cde and new.maj > 0) then
                new.t_datecreate = now();
            else
                new.t_datecreate = old.t_datecreate;
            END IF;
        RETURN new; 
    END
$BODY$
;");

            // On every call this function sets t_lastmodif. On UPDATE, when both maj and
            // datevaleur change, both are pushed to mvtdet and maj also goes to mvtlig. Otherwise
            // each changed field is pushed on its own, and a change to datevaleur alone updates
            // only mvtdet.
            SQLExecuteNoError(@"CREATE OR REPLACE FUNCTION public.pmvtmagasinapres()
    RETURNS trigger
    LANGUAGE 'plpgsql'
    COST 100
    VOLATILE NOT LEAKPROOF
AS $BODY$
begin
        new.t_lastmodif = now();
        IF(TG_OP = UPPER('UPDATE')) THEN
            IF new.maj<> old.maj and new.datevaleur<> old.datevaleur THEN
                UPDATE mvtdet SET t_maj = new.maj, t_datevaleur = new.datevaleur WHERE no_mvtlig IN(SELECT no_mvtlig FROM mvtlig WHERE no_mvtmagasin = new.no_mvtmagasin);
                UPDATE mvtlig SET maj = new.maj WHERE no_mvtmagasin = new.no_mvtmagasin;
        ELSE
            IF new.maj<> old.maj THEN
                UPDATE mvtdet SET t_maj = new.maj WHERE no_mvtlig IN(SELECT no_mvtlig FROM mvtlig WHERE no_mvtmagasin = new.no_mvtmagasin);
                UPDATE mvtlig SET maj = new.maj WHERE no_mvtmagasin = new.no_mvtmagasin;
        END IF;
        IF new.datevaleur<> old.datevaleur THEN
            UPDATE mvtdet SET t_datevaleur = new.datevaleur WHERE no_mvtlig IN(SELECT no_mvtlig FROM mvtlig WHERE no_mvtmagasin = new.no_mvtmagasin);
        END IF;
        END IF;
        END IF;		
	return new;
end
$BODY$
;");

            // The script runs after both functions are defined and before the trigger is attached.
            ExecuteSQLScript(ConversionTraitment, "V13.V13_03.print_13_03.sql");
            // CREATE TRIGGER has no IF NOT EXISTS here, so the statement errors on a second run.
            // It goes through SQLExecuteNoError, and it needs datemvtlig to have been created
            // above.
            SQLExecuteNoError(@"CREATE TRIGGER idatemvtlig
    BEFORE UPDATE 
    ON mvtlig
    FOR EACH ROW
    EXECUTE FUNCTION datemvtlig();");
        }
    }


}
