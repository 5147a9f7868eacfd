/*
 * Creates two btree indexes on membre at version 2.0101, one on (nom, prenom) and one on (prenom,
 * nom), so searches that start with either name column can use an index.
 */
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class Membre_2_01 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "membre";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 2.0101M;
            }
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            this.SQLExecuteNoError("create index k_nom_prenom on membre using btree (nom,prenom)");
            // A btree serves best a search on its leading column, hence the second index with the
            // reverse order.
            this.SQLExecuteNoError("create index k_prenom_nom on membre using btree (prenom,nom)");

            Progress.Done++;
        }
    }
}
