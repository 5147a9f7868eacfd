/*
 * Holds three steps tied to rfs. rfsDIF_8_02, delayed and without a transaction, copies
 * no_sous_famille into no_classification in four tables, then refuses to finish while rfs was
 * modified in the last 60 days. rfs_8_021 shifts no_famille in sous_famille by 12000. rfs_8_022
 * runs the RFS3 script inside a transaction, and its clean-up removes the icategorie and iniveau
 * triggers and functions. As decimals, the versions order 8.020, 8.0236, 8.0253.
 */
using System;
using System.Data;
using RepGestionBase;
using RepGestionSQL;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class rfsDIF_8_02 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "diff.rfs";
            }
        }
        protected override decimal Version
        {
            get
            {
                return 8.020m;
            }
        }
        protected override bool DoTransaction()
        {
            return false;
        }
        public override bool DoDelayed()
        {
            return true;
        }

        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {
            SQLExecuteCleanUp(CleanUpTraitment, "DROP INDEX ix_famille_detplan_detplan;"); // pas re-création de la contrainte
            SQLExecuteCleanUp(CleanUpTraitment, "DROP INDEX ix_rayon_detplan_detplan;");
        }
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ConversionTable.ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // These two tables are updated in a single statement each, unlike modele and detvte
            // below, which are copied in batches.
            SQLExecute("UPDATE cpt_liencomptarfs set no_classification = no_sous_famille");
            SQLExecute("UPDATE si_transporteur set no_classification = no_sous_famille");
            
            ContexteReplicateur ctx = GetContexteMetier(ConversionTraitment);
            long result = 0;
            do
            {
                // Updates at most 10 rows per statement and loops until a pass changes nothing,
                // with a short pause between passes. Rows where no_sous_famille is null are not
                // selected, so the loop ends once no row remains to copy.
                result = ctx.SQLExecute("UPDATE modele set no_classification = no_sous_famille WHERE no_modele IN(SELECT no_modele FROM modele WHERE no_classification is null and no_sous_famille is not null limit 10)");
                System.Threading.Thread.Sleep(10);
            } while (result > 0);

            // detvte is copied the same way. For example, 25 pending rows take passes of 10, 10
            // and 5, then a pass of 0 ends the loop, with a 10 ms sleep after each pass.
            do
            {
                result = ctx.SQLExecute("UPDATE detvte set no_classification = no_sous_famille WHERE no_detvte IN(SELECT no_detvte FROM detvte WHERE no_classification is null and no_sous_famille is not null  limit 10)");
                System.Threading.Thread.Sleep(10);
            } while (result > 0);
            
            // modif starts at DateTime.MaxValue. When tableversion has no rfs row, DateTime.Now -
            // modif is a large negative span, TotalDays falls below 60 and PlusTard is thrown.
            // When several rows match, the last one read wins.
            DateTime modif = DateTime.MaxValue;
            GetContexteMetier(ConversionTraitment).SQLReader("SELECT t_lastmodif FROM tableversion where nomtable = 'rfs'",
                delegate (SQLReaderResult data)
                {
                    modif = data.DataReader.GetDateTime(0);
                });
            // PlusTard is thrown only after all the copies above have run, for example when rfs
            // was last modified 10 days ago. At 61 days the method returns normally.
            if ((DateTime.Now - modif).TotalDays <= 60.0)
                throw new PlusTard();
        }

    }

    class rfs_8_022 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "rfs";
            }
        }
        protected override decimal Version
        {
            get
            {
                return 8.0253m;
            }
        }
        protected override bool DoTransaction()
        {
            return true;
        }
        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {
            // Each trigger is dropped before the function of the same name, one pair for each of
            // categorie1 to categorie4 and niveau1 to niveau4. PostgreSQL refuses to drop a
            // function that a trigger still uses.
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TRIGGER icategorie1 ON categorie1");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TRIGGER icategorie2 ON categorie2");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TRIGGER icategorie3 ON categorie3");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TRIGGER icategorie4 ON categorie4");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP FUNCTION icategorie1");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP FUNCTION icategorie2");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP FUNCTION icategorie3");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP FUNCTION icategorie4");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TRIGGER iniveau1 ON niveau1");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TRIGGER iniveau2 ON niveau2");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TRIGGER iniveau3 ON niveau3");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TRIGGER iniveau4 ON niveau4");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP FUNCTION iniveau1");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP FUNCTION iniveau2");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP FUNCTION iniveau3");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP FUNCTION iniveau4");
        }
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ConversionTable.ProgressConversion Progress)
        {
            Progress.Todo = 1;

            ExecuteSQLScript(ConversionTraitment, "V8.V8_02.RFS3_8_02.sql");
        }

    }

    class rfs_8_021 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "rfs";
            }
        }
        protected override decimal Version
        {
            get
            {
                return 8.0236m;
            }
        }
        protected override bool DoTransaction()
        {
            return true;
        }
        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {

        }
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ConversionTable.ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // There is no WHERE clause, so every sous_famille row is moved by 12000 each time this
            // runs; 12000 is also the Famille offset used in mrfiltre_8_02.
            SQLExecuteNoError("UPDATE sous_famille SET no_famille = no_famille + 12000");
        }

        /// <summary>
        /// Builds an SQL literal. null or DBNull gives the bare word null; any other value is
        /// escaped with AddSlash, trimmed after escaping and wrapped in single quotes.
        /// </summary>
        private string GetValeur(Object v)
        {
            if (v == null || v is DBNull)
                return "null";
            return "'" + RepCommon.StringSQL.AddSlash(v.ToString()).Trim() + "'";
        }
    }
}
