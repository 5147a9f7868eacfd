/*
 * Delayed version 8.01000 of "diff.detmvt" that drops taxe1 and taxe2 from detmvt and detcde only
 * when the table's recorded last modification is more than 60 days old, and otherwise throws
 * PlusTard; after the drops it reloads the pool's schema.
 */
using System;
using TemplateObjet;
using RepGestionBase;
using RepGestionSQL;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class Detmvt_8_01 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "diff.detmvt";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 8.01000M;
            }
        }

        protected override bool DoTransaction()
        {
            return false;
        }


        public override bool DoDelayed()
        {
            return true;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // MaxValue stays if tableversion has no row for 'diff.detmvt'; Now minus MaxValue is
            // negative, so that case throws PlusTard, and if several rows are read the last one
            // wins.
            DateTime last = DateTime.MaxValue;
            GetContexteMetier(ConversionTraitment).SQLReader("SELECT t_lastmodif FROM tableversion where nomtable = 'diff.detmvt'", delegate (SQLReaderResult data)
            {
                last = data.DataReader.GetDateTime(0);
            });
            // E.g. a t_lastmodif 61 days ago gives TotalDays of about 61 and runs the drops, while
            // 60 days or fewer defers.
            if ((DateTime.Now - last).TotalDays > 60)
            {
                SQLExecuteNoError("ALTER TABLE detmvt DROP COLUMN taxe1;");
                SQLExecuteNoError("ALTER TABLE detmvt DROP COLUMN taxe2;");
                SQLExecuteNoError("ALTER TABLE detcde DROP COLUMN taxe1;");
                SQLExecuteNoError("ALTER TABLE detcde DROP COLUMN taxe2;");
                // The reload follows the drops so the pool's schema for this connection no longer
                // lists the removed columns.
                _RepDaemon.SqlPool.ReloadSchema(_SqlConnection);
            }
            else
            {
                throw new PlusTard();
            }
        }
    }
}
