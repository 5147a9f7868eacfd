using RepGestionBase;
using RepMetier;
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V10_02
{
    /// <summary>
    /// Step for the params tables at version 11.0501. It drops their unique keys and opens the
    /// rights to everyone.
    /// </summary>
    class params_11_5 : ConversionTable
    {
        protected override string Table => "params";

        protected override decimal Version => (decimal)11.050100;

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
            // Suppression des contraintes uniques qui empêcher d'avoir les même clefs sur
            // la maison mère et les magasins.

            this.SQLExecuteNoError("ALTER TABLE params_base DROP CONSTRAINT IF EXISTS params_base_params_key_key;");
            // Each table is handled on its own line with IF EXISTS, so a base missing one of the
            // constraints still drops the others.
            this.SQLExecuteNoError("ALTER TABLE params_magasin_profil DROP CONSTRAINT IF EXISTS params_magasin_profil_params_key_key;");
            this.SQLExecuteNoError("ALTER TABLE params_profil DROP CONSTRAINT IF EXISTS params_profil_params_key_key;");
            this.SQLExecuteNoError("ALTER TABLE params_magasin DROP CONSTRAINT IF EXISTS params_magasin_params_key_key;");

            // Modification des rights de la table paramètre pour mettre tout le monde en création modification et suppression

            ChangeRightsForEveryone(ConversionTraitment, true, RepCommon.Constantes.RepConstantes.CRIGHTS_EVERYONE);
        }

    }
}
