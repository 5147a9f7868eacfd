/*
 * Adds a unique constraint on magasin.code_magasin, tagged version 2.027, through
 * SQLExecuteNoError. If stores already share a code_magasin value, the ALTER fails.
 */
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class Magasin_1_12 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "magasin";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 2.027M;
            }
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            this.SQLExecuteNoError("ALTER TABLE magasin ADD CONSTRAINT magasin_code_magasin_key UNIQUE (code_magasin)");
            Progress.Done++;
        }
    }
}
