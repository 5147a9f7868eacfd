/*
 * Upgrade step for modreg at version 13.0400 that adds a b-tree index on transacid. The cleanup is
 * empty.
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
    class modreg_13_04 : ConversionTable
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
            get
            {
                return 13.0400M;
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
            // NULLS LAST places rows without a transacid after all others in the index order, for
            // example 3, 7, NULL rather than NULL, 3, 7.
            SQLExecuteNoError("CREATE INDEX k_transacid ON public.modreg USING btree (transacid ASC NULLS LAST);");
            Progress.Done++;
        }

      
    }
}
