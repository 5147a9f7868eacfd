/*
 * Creates the prioreappro table for version 2.03 with a single CREATE TABLE statement, run through
 * SQLExecute as one progress step.
 */
using System;
using System.Linq;
using System.Text;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class Prioreappro_2_03 : ConversionTable
    {
        protected override string Table { get { return "prioreappro"; } }
        protected override decimal Version { get { return 2.03M; } }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
                                    
            // on ne fait pas plus de 1024 signes par instructions
            System.Text.StringBuilder inst = new System.Text.StringBuilder("CREATE TABLE prioreappro ( ");
            inst.Append("no_prioreappro bigint not null, no_critmod bigint not null, code_reappro text not null, ");
            inst.Append("CONSTRAINT prioreappro_pkey PRIMARY KEY (no_prioreappro), CONSTRAINT prioreappro_no_critmod_fkey FOREIGN KEY (no_critmod) ");
            inst.Append("REFERENCES critmod (no_critmod) MATCH SIMPLE ON UPDATE CASCADE ON DELETE CASCADE, ");
            // The UNIQUE constraint allows at most one reappro code per critmod, and ON DELETE
            // CASCADE removes that row with its critmod: deleting critmod 7 deletes its
            // prioreappro row.
            inst.Append("CONSTRAINT prioreappro_no_critmod_key UNIQUE (no_critmod) )");

            SQLExecute(inst.ToString());

            Progress.Done++;
        }
    }
}
