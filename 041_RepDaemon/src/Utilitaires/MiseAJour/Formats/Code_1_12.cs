/*
 * Rebuilds the k_ean_type index on code at version 1.12000 as a unique btree on (code, type) that
 * leaves out rows with type 10.
 */
using RepGestionBase.Replication;
using RepGestionSQL;
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class Code_1_12 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "code";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 1.12000m;
            }
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // IF EXISTS lets the drop succeed when the index is absent, and the name is then free
            // for the create.
            SQLExecute("drop index if exists k_ean_type;");
            // The create fails if any two rows outside type 10 share the same (code, type) pair.
            SQLExecute("create unique index k_ean_type on code using btree (code,type) where type <> 10;");
            Progress.Done++;
        }
    }
}
