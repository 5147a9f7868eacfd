/*
 * Converts topvente to version 4.042 with the TopVente_4_04 script. CleanUp drops both topvente
 * and topventeent, and DoTransaction is not overridden.
 */
using System;
using TemplateObjet;
using RepGestionBase;
using RepGestionSQL;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class TopVente_4_04 : ConversionTable
    {
        protected override string Table
        {
            get { return "topvente"; }
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
			// CASCADE also drops the objects that depend on each table, such as views or foreign
			// key constraints.
			SQLExecuteNoError("DROP TABLE topvente CASCADE;");
			SQLExecuteNoError("DROP TABLE topventeent CASCADE;");
		}

        protected override decimal Version
        {
            get { return 4.042m; }
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            ExecuteSQLScript(ConversionTraitment, "V4.V4_04.TopVente_4_04.sql");
            Progress.Done++;
        }
    }
}
