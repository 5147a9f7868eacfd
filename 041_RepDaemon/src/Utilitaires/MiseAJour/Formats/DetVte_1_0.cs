/*
 * Adds a sale date column to detvte and fills it from the header of each row's sale line. It then
 * rebuilds the imdetvte row trigger so that new rows get that date too, and indexes the column.
 * The old trigger is dropped before the backfill UPDATE and recreated only after it, so the bulk
 * update does not fire imdetvte on every row. Progress counts the whole step as one unit.
 */
using System;
using System.Linq;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class DetVte_1_0 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "detvte";
            }
        }

        protected override decimal Version
        {
            get
            {
                return (decimal)1.00005;
            }
        }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            SQLExecuteNoError("ALTER TABLE detvte ADD COLUMN date_vte date;");
            SQLExecuteNoError("DROP TRIGGER imdetvte ON detvte;");
            // A correlated subquery finds each row's ligvte line by no_ligvte and takes date_vte
            // from the linked entvte header. Rows with no matching line get null.
            SQLExecuteNoError("UPDATE detvte SET date_vte = (SELECT e.date_vte FROM ligvte AS l LEFT JOIN entvte AS e ON(e.no_entvte = l.no_entvte) WHERE l.no_ligvte = detvte.no_ligvte)");
            // On INSERT, the function fills no_sous_famille from the modele of no_critmod, and
            // copies the header date only when date_vte was not supplied. On UPDATE, it recomputes
            // no_sous_famille only when no_critmod changes, and clears it when no_critmod becomes
            // null. In both cases it strips leading spaces and then zeros from code (' 00123'
            // becomes '123'), and a zero qt_vte sets maj to 2. Quotes inside the body are doubled
            // because the body is a single-quoted literal.
            SQLExecuteNoError("CREATE OR REPLACE FUNCTION imdetvte()\nRETURNS trigger\nAS '\nBEGIN\n\tIF tg_op = upper(''INSERT'') THEN\n\t\tIF new.no_critmod is not null THEN\n\t\t\tSELECT m.no_sous_famille INTO new.no_sous_famille FROM modele AS m LEFT JOIN critmod AS c ON (c.no_modele = m.no_modele) WHERE c.no_critmod = new.no_critmod;\n\t\tEND IF;\n\t\tIF ( new.date_vte is null) THEN\n\t\t\tSELECT e.date_vte INTO new.date_vte FROM ligvte AS l LEFT JOIN entvte AS e ON(l.no_entvte = e.no_entvte) WHERE l.no_ligvte = new.no_ligvte;\n\t\tEND IF;\n\tELSEIF tg_op = upper(''UPDATE'') THEN\n\t\tIF new.no_critmod IS DISTINCT FROM old.no_critmod  THEN\n\t\t\tIF new.no_critmod is null THEN\n\t\t\t\tnew.no_sous_famille = null;\n\t\t\tELSE\n\t\t\t\tSELECT m.no_sous_famille INTO new.no_sous_famille FROM modele AS m LEFT JOIN critmod AS c ON (c.no_modele = m.no_modele) WHERE c.no_critmod = new.no_critmod;\n\t\t\tEND IF;\n\t\tEND IF;\n\tEND IF;\n\tSELECT trim(leading ''0'' from trim(leading '' '' from new.code)) INTO new.code;\n\tIF new.qt_vte = 0 THEN\n\t\tnew.maj = 2;\n\tEND IF;\n\tRETURN new;\nEND\n' LANGUAGE plpgsql;");
            SQLExecuteNoError("CREATE TRIGGER imdetvte BEFORE INSERT OR UPDATE ON detvte FOR EACH ROW EXECUTE PROCEDURE imdetvte();");
            // The composite index serves article lookups bounded by date, and the next index
            // serves date-only filters.
            SQLExecuteNoError("create index k_article_date on detvte using btree (no_article,date_vte);");
            SQLExecuteNoError("create index k_date_vte on detvte using btree (date_vte);");

            Progress.Done++;
        }
    }
}
