using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    /// <summary>
    /// Step that adds code_ent to si_entcdecli and makes it unique per order type and year.
    /// </summary>
    class Si_EntCdeCli_2_04 : ConversionTable
    {
        protected override string Table { get { return "si_entcdecli"; } }
        protected override decimal Version { get { return 2.04M; } }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            SQLCreateColumn("si_entcdecli", "code_ent", "bigint", null, false, true);
            // attention si on avait d'autres valeurs en code_ent, on a des doublons qui interdise l'index
            SQLExecuteNoError("create unique index k_type_date_code on si_entcdecli using btree (typecommande, date_part('years', date_cde), code_ent)");

            Progress.Done++;
        }
    }
}
