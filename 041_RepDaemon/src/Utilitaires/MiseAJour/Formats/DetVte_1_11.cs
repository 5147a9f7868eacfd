/*
 * Updates detvte at version 1.11002. It renames statuvte to statutvte, makes sure the statutvte
 * and defectueux columns exist, and sets statutvte on rows whose quantity times price exceeds pvt.
 */
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class DetVte_1_11 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "detvte";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 1.11002M;
            }
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // The rename runs first, so an existing statuvte column keeps its data under the new
            // name before SQLCreateColumn is asked for statutvte.
            this.SQLExecuteNoError("ALTER TABLE detvte RENAME statuvte  TO statutvte");
            this.SQLCreateColumn("detvte", "statutvte", "toption", "0", true, true);
            this.SQLCreateColumn("detvte", "defectueux ", "boolean", "false", true, true);
            // Only rows with |qt_vte*pv| > |pvt| are updated, and for them the CASE always yields
            // 1. For example, qt_vte 2, pv 10 and pvt 15 give 20 > 15, so statutvte becomes 1. All
            // other rows keep their value.
            this.SQLExecute("UPDATE detvte AS d SET statutvte = (SELECT CASE WHEN ABS(d.qt_vte*d.pv) > ABS(d.pvt) THEN 1 ELSE 0 END) WHERE  ABS(d.qt_vte*d.pv) > ABS(d.pvt)");

            Progress.Done++;
        }
    }
}
