/*
 * Adds a push_subscription text column and a no_rep_replicateur_use column to app_access. CleanUp
 * is not overridden.
 */
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V10_02
{
    class App_access_11_5 : ConversionTable
    {
        protected override string Table => "app_access";

        protected override decimal Version => (decimal)11.052000;

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            this.SQLCreateColumn("app_access", "push_subscription", "text", "", true, true);

            // tno_lien is not a built-in PostgreSQL type, so it must already exist in the database
            // for this column to be created. This call passes null where the call above passes "".
            this.SQLCreateColumn("app_access", "no_rep_replicateur_use", "tno_lien", null, false, true);
        }
    }
}
