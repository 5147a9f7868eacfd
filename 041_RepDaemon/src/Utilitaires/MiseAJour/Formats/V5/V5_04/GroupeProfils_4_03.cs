/*
 * Saves an administrator profile group with all rights. The group name is the name of the
 * administrateur member, and the rights are set to "*". It opens a replicator context from the
 * conversion treatment, a new environment and the daemon's SQL connection.
 */
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V5.V5_04
{
    class GroupeProfils_4_03 : ConversionTable
    {
        protected override string Table => "groupe_profils";

        protected override decimal Version => (decimal)5.040000;

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // The using block disposes the context once the save returns, even if the save throws.
            using (RepGestionBase.ContexteReplicateur Context = new RepGestionBase.ContexteReplicateur(
                ConversionTraitment, this._RepDaemon.CreateEnvironment(), this._SqlConnection))
            {
                norteRo.Metier.BaseSetup.MetierGroupeProfils leMetierGroupeProfil = new norteRo.Metier.BaseSetup.MetierGroupeProfils();
                // ToString on an enum member yields its identifier, so the group is named
                // "administrateur".
                leMetierGroupeProfil.SetGroupeProfilsGroupName(norroZo.IMail.TypeInfoSyst.administrateur.ToString());
                leMetierGroupeProfil.SetGroupeProfilsRights("*");
                leMetierGroupeProfil.Sauvegarde(Context, false);
            }
            // Counted after the using block, so the single step is marked done only once the save
            // has finished and the context has been disposed.
            Progress.Done++;
        }
    }
}
