/*
 * Rebuilds the iupdligtra trigger function, which recomputes the maj state of the parent enttra
 * from the maj values of all its lines after each insert, update or delete on ligtra. The function
 * text is assembled line by line in a StringBuilder and run as one statement. The trigger is then
 * dropped and recreated on ligtra. Progress counts one unit.
 */
using System;
using System.Linq;
using System.Text;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class LigTra_1_0 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "ligtra";
            }
        }

        protected override decimal Version
        {
            get
            {
                return (decimal)1.00001;
            }
        }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            System.Text.StringBuilder builder = new StringBuilder();

            builder.Append("CREATE OR REPLACE FUNCTION iupdligtra() RETURNS trigger\n");
            builder.Append("AS 'declare\n");
            builder.Append("nbfull integer;\n");
            builder.Append("nbpartiel integer;\n");
            builder.Append("nbtotal integer;\n");
            builder.Append("begin\n");
            // Insert and update read new.no_enttra. Delete takes the mirrored branch below with
            // old.no_enttra, since a deleted row has no new record.
            builder.Append("if tg_op = upper(''insert'') or tg_op = upper(''update'') then\n");
            // Cas particulier : MAJ A 0 partielle car si toutes les lignes = 2 alors MAJ n°2 car pas de ligne supprimées
            builder.Append("select count(c.no_ligtra) into nbtotal from ligtra as c where c.no_enttra = new.no_enttra;\n");
            builder.Append("select sum(case when (c.maj = 2) then 1 else 0 end) into nbfull from ligtra as c where c.no_enttra = new.no_enttra;\n");
            builder.Append("select sum(case when (c.maj = 1) then 1 else 0 end) into nbpartiel from ligtra as c where c.no_enttra = new.no_enttra;\n");
            // The rule is: no line at 1 or 2 gives the header maj 0, every line at 2 gives 2, and
            // anything else gives 1. For example, lines with maj 2, 2 and 0 give nbtotal 3, nbfull
            // 2 and nbpartiel 0, so the header gets 1.
            builder.Append("if nbfull = 0 and nbpartiel = 0 then\n");
            builder.Append("update enttra set maj = 0 where no_enttra = new.no_enttra;\n");
            builder.Append("else\n");
            builder.Append("if (nbfull = nbtotal) then \n");
            builder.Append("update enttra set maj = 2 where no_enttra = new.no_enttra;\n");
            builder.Append("else\n");
            builder.Append("update enttra set maj = 1 where no_enttra = new.no_enttra;\n");
            builder.Append("end if;\n");
            builder.Append("end if;\n");
            builder.Append("elseif tg_op = upper(''delete'') then\n");
            // Cas particulier : MAJ A 0 partielle car si toutes les lignes = 2 alors MAJ n°2 car pas de ligne supprimées
            builder.Append("select count(c.no_ligtra) into nbtotal from ligtra as c where c.no_enttra = old.no_enttra;\n");
            builder.Append("select sum(case when (c.maj = 2) then 1 else 0 end) into nbfull from ligtra as c where c.no_enttra = old.no_enttra;\n");
            builder.Append("select sum(case when (c.maj = 1) then 1 else 0 end) into nbpartiel from ligtra as c where c.no_enttra = old.no_enttra;\n");
            builder.Append("if nbfull = 0 and nbpartiel = 0 then\n");
            builder.Append("update enttra set maj = 0 where no_enttra = old.no_enttra;\n");
            builder.Append("else\n");
            builder.Append("if (nbfull = nbtotal) then \n");
            builder.Append("update enttra set maj = 2 where no_enttra = old.no_enttra;\n");
            builder.Append("else\n");
            builder.Append("update enttra set maj = 1 where no_enttra = old.no_enttra;\n");
            builder.Append("end if;\n");
            builder.Append("end if;\n");
            // PostgreSQL ignores the return value of an AFTER row trigger, but the function still
            // has to return one.
            builder.Append("return old;\n");
            builder.Append("end if;\n");
            builder.Append("return new;\n");
            // This closing quote ends the single-quoted body, which is why literals inside it are
            // written with doubled quotes, as in ''insert''.
            builder.Append("end'\n");
            builder.Append("LANGUAGE plpgsql;\n");
            SQLExecuteNoError(builder.ToString());

            SQLExecuteNoError("DROP TRIGGER iupdligtra ON ligtra;");
            // The trigger runs AFTER rather than BEFORE, so the counts include the row just
            // inserted or updated and exclude the row just deleted.
            SQLExecuteNoError("CREATE TRIGGER iupdligtra AFTER INSERT OR DELETE OR UPDATE ON ligtra FOR EACH ROW EXECUTE PROCEDURE iupdligtra();");
            Progress.Done++;
        }
    }
}
