/*
 * Schema upgrade step for the bon table at version 13.04. Its conversion adds one column and
 * reports a single unit of progress. It defines no cleanup.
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
    class Bon_13_04 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "bon";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 13.040000M;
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
            // Adds infotva as a jsonb column with no default value given.
            SQLCreateColumn("bon", "infotva", "jsonb", null, false, false);
            // Done is raised only after the column call returns, so progress reads complete only
            // once the column exists.
            Progress.Done++;
        }
    }
}
