/*
 * Version 3.0000 step that sets column defaults on critmod and modele and then removes three
 * tables. Every statement goes through SQLExecuteNoError, and the whole run counts as one progress
 * unit.
 */
using System;
using RepGestionSQL;
using TemplateObjet;
using RepCommon;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class ModificationGeneral_3_00 : ConversionTable
    {
        protected override string Table
        {
            get { return "modificationgeneral"; }
        }
        protected override decimal Version
        {
            get
            {
                return 3.0000M;
            }
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // SET DEFAULT changes only what later INSERTs that omit the column receive. Existing
            // rows keep their current values.
            SQLExecuteNoError("ALTER TABLE critmod ALTER COLUMN no_niveau1 SET DEFAULT 16384;");
            SQLExecuteNoError("ALTER TABLE critmod ALTER COLUMN no_niveau2 SET DEFAULT 16384;");
            SQLExecuteNoError("ALTER TABLE critmod ALTER COLUMN no_niveau3 SET DEFAULT 16384;");
            SQLExecuteNoError("ALTER TABLE critmod ALTER COLUMN no_niveau4 SET DEFAULT 16384;");
            SQLExecuteNoError("ALTER TABLE critmod ALTER COLUMN libelle SET DEFAULT '';");

            // Same four-plus-libelle pattern as critmod, applied to the no_categorie columns of
            // modele.
            SQLExecuteNoError("ALTER TABLE modele ALTER COLUMN no_categorie1 SET DEFAULT 16384;");
            SQLExecuteNoError("ALTER TABLE modele ALTER COLUMN no_categorie2 SET DEFAULT 16384;");
            SQLExecuteNoError("ALTER TABLE modele ALTER COLUMN no_categorie3 SET DEFAULT 16384;");
            SQLExecuteNoError("ALTER TABLE modele ALTER COLUMN no_categorie4 SET DEFAULT 16384;");
            SQLExecuteNoError("ALTER TABLE modele ALTER COLUMN libelle SET DEFAULT '';");


            // IF EXISTS lets each drop pass on a database that lacks the table. CASCADE also drops
            // objects that depend on the table, such as foreign keys in other tables or views.
            SQLExecuteNoError("DROP TABLE if exists typeclaviers cascade;");
            SQLExecuteNoError("DROP TABLE if exists touches cascade;");
            SQLExecuteNoError("DROP TABLE if exists sequencetouches cascade;");

            Progress.Done++;
        }
    }
}
