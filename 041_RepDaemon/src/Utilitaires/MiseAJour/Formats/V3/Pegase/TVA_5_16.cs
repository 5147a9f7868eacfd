/*
 * Adds a unique code_tva column to groupe_taxe. When IsTLR is true, it numbers every existing row
 * 1, 2, 3 and so on in a fixed order, then sets the column NOT NULL, sending everything to the
 * replicator as one batch.
 */
using System;
using System.Collections.Generic;
using RepCommon.Constantes;
using RepGestionBase.Replication;
using RepGestionBase;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class TVA_5_16 : ConversionTable
    {
        protected override string Table { get { return "tva"; } }
        protected override decimal Version { get { return 5.1600m; } }
        protected override bool DoTransaction() { return false; }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
            // rien
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            SQLExecuteNoError("ALTER TABLE groupe_taxe ADD COLUMN code_tva integer UNIQUE;");

            ContexteMetier Contexte = GetContexteMetier(ConversionTraitment);
            if (Contexte.IsTLR)
            {
                List<long> tva = new List<long>();
                // Rows sort by the value shifted right 14 bits, then by its low 14 bits. For
                // example, 16385 gives (1, 1) and 3 gives (0, 3), so 3 is numbered first.
                Contexte.SQLReader("SELECT no_groupe_taxe FROM groupe_taxe ORDER BY no_groupe_taxe >> 14, no_groupe_taxe & 16383"
                    , (SQLReaderResult data) => tva.Add(data.DataReader.GetInt64(0))
                    );
                int i = 0;
                Instructions Ins = new Instructions();
                foreach(long no_tva in tva)
                {
                    // The pre-increment starts codes at 1, and each row gets a distinct code,
                    // which satisfies UNIQUE.
                    Ins.Add(new InsUpdateMagic("groupe_taxe", new Field("code_tva", ++i), no_tva));
                }
                // Queued after every update, so each row has a code before NOT NULL applies. With
                // no rows, the batch holds only this statement.
                Ins.Add(new InstSQL("ALTER TABLE groupe_taxe ALTER COLUMN code_tva SET NOT NULL;"));
                Contexte.SendToReplicateur(Ins, RepPriorities.IncomingMovements, JobTypes.JobREPBase, null, false);
            }
        }
    }
}
