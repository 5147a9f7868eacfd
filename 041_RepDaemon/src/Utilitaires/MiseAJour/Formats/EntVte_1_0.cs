/*
 * Replaces the iEntvte trigger function so that changing a sale header's date carries over to the
 * rows derived from it. The function is then re-attached as an AFTER UPDATE row trigger. The
 * function is created before the trigger is dropped and recreated, so the new trigger binds to the
 * new body. Progress counts one unit.
 */
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class EntVte_1_0 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "entvte";
            }
        }

        protected override decimal Version
        {
            get
            {
                return (decimal)1.00002;
            }
        }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // The body acts only when date_vte changes, and because it uses <>, a change to or
            // from null compares as null and does nothing. It rewrites the date on achats, compte
            // (through modreg), bon (by line or by payment) and detvte for this header's lines. It
            // recomputes each affected article's first and last sale dates, and each affected
            // carte's last visit, as MIN/MAX over all headers. For example, an article sold on
            // headers dated 3 and 10 March whose 10 March header moves to 12 March keeps 3 March
            // first and gets 12 March last. Because this is an AFTER trigger, the subqueries
            // already see the new date.
            SQLExecuteNoError("CREATE OR REPLACE FUNCTION iEntvte()\nRETURNS trigger\nAS '\nBEGIN\n\tIF old.date_vte <> new.date_vte THEN\n\t\tUPDATE achats SET date_vte = new.date_vte WHERE no_detvte IN(SELECT d.no_detvte FROM ligvte AS l LEFT JOIN detvte AS d ON(d.no_ligvte = l.no_ligvte) WHERE l.no_entvte = new.no_entvte);\n\t\tUPDATE compte SET date_vte = new.date_vte WHERE no_modreg IN(SELECT m.no_modreg FROM ligvte AS l LEFT JOIN modreg AS m ON(m.no_ligvte = l.no_ligvte) WHERE l.no_entvte = new.no_entvte);\n\t\tUPDATE bon SET date_emis = new.date_vte WHERE no_ligvte IN(SELECT l.no_ligvte FROM ligvte AS l WHERE l.no_entvte = new.no_entvte) OR no_modreg IN(SELECT m.no_modreg FROM ligvte AS l LEFT JOIN modreg AS m ON(m.no_ligvte = l.no_ligvte) WHERE l.no_entvte = new.no_entvte);\n\t\tUPDATE article SET premiere_date_vte = (\n\t\t\t\t\t\t\t\t\tSELECT MIN(e.date_vte)\n\t\t\t\t\t\t\t\t\tFROM entvte AS e\n\t\t\t\t\t\t\t\t\tLEFT JOIN ligvte AS l ON(l.no_entvte = e.no_entvte)\n\t\t\t\t\t\t\t\t\tLEFT JOIN detvte AS d ON(d.no_ligvte = l.no_ligvte)\n\t\t\t\t\t\t\t\t\tWHERE d.no_article = article.no_article)\n\t\t\t\t\t\t\t, derniere_date_vte = (\n\t\t\t\t\t\t\t\t\tSELECT MAX(e.date_vte)\n\t\t\t\t\t\t\t\t\tFROM entvte AS e\n\t\t\t\t\t\t\t\t\tLEFT JOIN ligvte AS l ON(l.no_entvte = e.no_entvte)\n\t\t\t\t\t\t\t\t\tLEFT JOIN detvte AS d ON(d.no_ligvte = l.no_ligvte)\n\t\t\t\t\t\t\t\t\tWHERE d.no_article = article.no_article)\n\t\tWHERE no_article IN(SELECT DISTINCT d.no_article\n\t\t\t\t\t\t\t FROM detvte As d\n\t\t\t\t\t\t\t LEFT JOIN ligvte AS l ON(d.no_ligvte = l.no_ligvte)\n\t\t\t\t\t\t\t WHERE l.no_entvte = new.no_entvte AND d.no_article is not null);\n\t\tUPDATE carte SET date_passage = (\n\t\t\t\t\t\t\t\t\tSELECT MAX(e.date_vte)\n\t\t\t\t\t\t\t\t\tFROM entvte AS e \n\t\t\t\t\t\t\t\t\tLEFT JOIN ligvte AS l ON(l.no_entvte = e.no_entvte)\n\t\t\t\t\t\t\t\t\tLEFT JOIN detvte AS d ON(d.no_ligvte = l.no_ligvte)\n\t\t\t\t\t\t\t\t\tWHERE l.no_carte = carte.no_carte)\n\t\tWHERE no_carte IN(SELECT DISTINCT l.no_carte\n\t\t\t\t\t\t   FROM ligvte AS l\n\t\t\t\t\t\t   WHERE l.no_entvte = new.no_entvte AND l.no_carte is not null);\n\t\tUPDATE detvte SET date_vte = new.date_vte WHERE no_detvte IN(SELECT d.no_detvte FROM ligvte AS l LEFT JOIN detvte AS d ON(d.no_ligvte = l.no_ligvte) WHERE l.no_entvte = new.no_entvte);\n\tEND IF;\n\tRETURN new;\nEND\n' LANGUAGE plpgsql;");
            SQLExecuteNoError("DROP TRIGGER iEntvte ON entvte;");
            SQLExecuteNoError("CREATE TRIGGER iEntvte AFTER UPDATE ON entvte FOR EACH ROW EXECUTE PROCEDURE iEntvte();");
            Progress.Done++;
        }
    }
}
