/*
 * Adds a libelle column of type character varying(128) to ligcde, ligmvt and mvtlig. It then marks
 * some mvtmagasin rows as cancelled according to a bit test on soustype.
 */
using RepGestionBase.Replication;
using RepGestionBase;
using RepMetier;
using System;
using RepCommon;
using RepGestionSQL;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V10_02
{
    class ligcde_13_01 : ConversionTable
    {
        protected override string Table => "ligcde";

        protected override decimal Version => (decimal)13.0106;

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {
        }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // The same definition is applied to all three line tables, with "" as the fourth
            // argument.
            this.SQLCreateColumn("ligcde", "libelle", "character varying(128)", "", false, true);
            this.SQLCreateColumn("ligmvt", "libelle", "character varying(128)", "", false, true);
            this.SQLCreateColumn("mvtlig", "libelle", "character varying(128)", "", false, true);
            // x'FFFF'::integer is 65535, so a row matches only when all 16 low bits of soustype
            // are set. For example, 65535 and 131071 both give 65535 after the AND and match,
            // while 65534 does not. This runs through SQLExecute.
            this.SQLExecute("UPDATE mvtmagasin set annulation = true where soustype &x'FFFF'::integer = x'FFFF'::integer");
        }
    }
}
