/*
 * Upgrade step for cpt_compte at version 13.0402, which sorts after the 13.04 and 13.0401 steps.
 * Its cleanup drops the k_societe_lien index. Its conversion adds the cpt_acomptetva flag and then
 * builds k_societe_lien as a unique partial index that includes the new flag.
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
    class Cpt_Compte_13_04 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "Cpt_Compte";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 13.0402M;
            }
        }

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
            SQLExecuteCleanUp(CleanUpTraitment, "DROP INDEX IF EXISTS k_societe_lien;");
        }

        /// <param name="ConversionTraitment">Le Traitement</param>
        /// <param name="Progress">Objet pour notifier la progression</param>
        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // The column has to exist before the index below, which lists it. Rows get false as
            // the default.
            SQLCreateColumn("cpt_compte", "cpt_acomptetva", "boolean", "false", false, true);
            // Uniqueness applies only to rows whose listed link columns are all NULL and whose
            // lien is not 6. Two such rows with the same no_societe, lien and sens now clash only
            // if cpt_acomptetva also matches, so one false row and one true row can coexist. IF
            // NOT EXISTS leaves any index already named k_societe_lien as it is.
            SQLExecuteNoError("CREATE UNIQUE INDEX IF NOT EXISTS k_societe_lien\r\n" +
                "    ON public.cpt_compte USING btree\r\n" +
                "    (no_societe ASC NULLS LAST, lien ASC NULLS LAST, sens ASC NULLS LAST, cpt_acomptetva ASC NULLS LAST)\r\n" +
                "    TABLESPACE pg_default\r\n" +
                "    WHERE no_magasin IS NULL AND no_familleclient IS NULL AND no_reglement IS NULL AND no_membre IS NULL AND no_groupe_taxe IS NULL AND no_fournisseur IS NULL AND lien<> 6;");
            Progress.Done++;
        }

      
    }
}
