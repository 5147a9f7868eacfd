/*
 * Rebuilds two partial unique indexes on cpt_compte at version 2.0500. Each index is first dropped
 * by name and then created anew, so the create never meets an index of that name already in place.
 */
using System;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class Cpt_Compte_2_05 : ConversionTable
    {
        protected override string Table
        {
            get { return "cpt_compte"; }
        }

        protected override decimal Version
        {
            get
            {
                return 2.0500M;
            }
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            // In PostgreSQL a plain DROP INDEX fails when the index is absent. The drops go
            // through SQLExecuteNoError, while the creates use SQLExecute.
            SQLExecuteNoError("DROP INDEX k_societe_lien");
            // Uniqueness of (no_societe, lien, sens) binds only rows that meet the WHERE clause. A
            // row with lien = 6, or with any of the six listed keys set, is exempt from it.
            SQLExecute("CREATE UNIQUE INDEX k_societe_lien ON cpt_compte USING btree (no_societe, lien, sens) WHERE no_magasin IS NULL AND no_familleclient IS NULL AND no_reglement IS NULL AND no_membre IS NULL AND no_groupe_taxe IS NULL AND no_fournisseur IS NULL AND lien <> 6");
            SQLExecuteNoError("DROP INDEX k_magasin_lien");
            SQLExecute("CREATE UNIQUE INDEX k_magasin_lien ON cpt_compte USING btree (no_magasin, lien, sens) WHERE no_magasin IS NULL AND no_familleclient IS NULL AND no_reglement IS NULL AND no_membre IS NULL AND no_groupe_taxe IS NULL AND no_fournisseur IS NULL AND lien <> 6;");
        }
    }
}
