/*
 * Upgrade step at version 13.03 that inserts one profile group rather than changing the schema. It
 * opens a replication context on the current connection, fills a MetierGroupeProfils and saves it
 * through that context.
 */
using System;
using TemplateObjet;
using RepGestionBase;
using RepCommon.Constantes;
using RepGestionSQL;
using RepMetier;
using RepGestionBase.Replication;
using norteRo.Metier.BaseSetup;
using norroZo.IMail;
using RepCommon;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V5.V5_04
{
    class GroupeProfils_13_03 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "groupe_profils";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 13.030000M;
            }
        }

        protected override bool DoTransaction()
        {
            return false;
        }

        /// <param name="ConversionTraitment">Le Traitement</param>
        /// <param name="Progress">Objet pour notifier la progression</param>
        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // The context is built from the traitment, a new environment and the existing SQL
            // connection. The using block disposes it after the save returns.
            using (var ctx = new ContexteReplicateur(ConversionTraitment, _RepDaemon.CreateEnvironment(), _SqlConnection))
            {
                var metier = new MetierGroupeProfils();
                // ajout du profil cloud
                metier.SetGroupeProfilsGroupName(TypeInfoSyst.IsyCloud.ToString());
                // The group name is the text of the IsyCloud enum member, and the rights string is
                // the wildcard *.
                metier.SetGroupeProfilsRights("*");
                metier.Sauvegarde(ctx, false);
            }
            Progress.Done++;
        }
    }
}
