/*
 * Version 7.05000 of "ligvte" adds a heureutc timestamp column without time zone and fills it from
 * heure shifted back two hours.
 */
using System;
using TemplateObjet;
using RepGestionBase;
using RepGestionSQL;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class ligvte_7_05 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "ligvte";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 7.05000M;
            }
        }

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            SQLExecuteNoError("ALTER TABLE ligvte  ADD COLUMN heureutc timestamp without time zone; ");
            // Every row is updated, as there is no WHERE clause; e.g. heure 14:30 gives heureutc
            // 12:30, and 01:00 gives 23:00 on the previous day.
            SQLExecuteNoError("UPDATE ligvte SET heureutc = heure - interval '2 hour' ");
        }
    }
}
