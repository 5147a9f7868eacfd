/*
 * Extends profil.rights at version 1.22003. Each value is padded with N to 290 characters, or cut
 * to 290 if longer as rpad does, and then a run of Y characters is appended. For example, "YNY"
 * becomes YNY, then 287 N, then the run of Y.
 */
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class Profil_1_12 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "profil";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 1.22003M;
            }
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            this.SQLExecuteNoError("UPDATE profil SET rights = CONCAT(rpad(rights, 290 ,'N'), 'YYYYYYYYYYYYYY' :: varchar)");

            Progress.Done++;
        }
    }
}
