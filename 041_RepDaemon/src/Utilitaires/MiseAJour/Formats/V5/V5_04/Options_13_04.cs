/*
 * Upgrade step for options at version 13.0401 that changes nothing in the database. The cleanup is
 * empty, and the conversion only sets one step to do and counts it as done.
 */
using System;
using TemplateObjet;
using RepGestionBase;
using RepCommon.Constantes;
using RepGestionSQL;
using RepMetier;
using RepGestionBase.Replication;
using norteRo.Metier.BaseSetup;
using RepCommon;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V5.V5_04
{
    class Options_13_04 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "options";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 13.0401M;
            }
        }

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
        }

        /// <param name="ConversionTraitment">Le Traitement</param>
        /// <param name="Progress">Objet pour notifier la progression</param>
        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            Progress.Done++;
        }

      
    }
}
