/*
 * Rebuilds the unique index k_mod_plus on modcrit over the model code, the four category columns,
 * the four level columns and no_critmod. It also adds date_reg and transacid columns to modreg.
 * The index is dropped first so that the create can reuse its name.
 */
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class ModReg_1_2 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "modreg";
            }
        }

        protected override decimal Version
        {
            get { return (decimal)1.20025; }
        }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            SQLExecuteNoError("drop index k_mod_plus;");
            SQLExecuteNoError("create unique index k_mod_plus on modcrit using btree (code_modele,categorie1,categorie2,categorie3,categorie4,niveau1,niveau2,niveau3,niveau4,no_critmod);");
            SQLCreateColumn("modreg", "date_reg", "date", null, false, true);
            SQLCreateColumn("modreg", "transacid", "varchar", "''", true, true);
        }
    }
}
