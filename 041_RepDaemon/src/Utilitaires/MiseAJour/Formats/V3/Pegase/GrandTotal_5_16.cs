/*
 * Although registered for table grandtotal, this step only adds five columns to entvte: a closing
 * timestamp, two totals and two text columns. CleanUp is empty.
 */
using System;
using RepCommon.Constantes;
using RepGestionBase.Replication;
using RepGestionBase;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class GrandTotal_5_16 : ConversionTable
    {
        protected override string Table { get { return "grandtotal"; } }
        protected override decimal Version { get { return 5.16m; } }

        protected override bool DoTransaction() { return false; }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            SQLCreateColumn("entvte", "heurecloture", "timestamp without time zone");
            // gt is numeric(14,4) and gtp numeric(16,4), giving 10 against 12 integer digits. For
            // example, 99,999,999,999.9999 fits gtp but not gt.
            SQLCreateColumn("entvte", "gt", "numeric(14,4)");
            SQLCreateColumn("entvte", "gtp", "numeric(16,4)");
            SQLCreateColumn("entvte", "signature", "character varying");
            SQLCreateColumn("entvte", "montantpartaux", "character varying");
        }
    }
}
