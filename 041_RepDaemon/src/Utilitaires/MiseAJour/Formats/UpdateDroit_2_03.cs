/*
 * Extends the rights strings in profil and groupe_profils for version 2.03, counted as one
 * progress step.
 */
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class UpdateDroit_2_03 : ConversionTable
    {
        protected override string Table { get { return "profil"; } }
        protected override decimal Version { get { return 2.03M; } }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // rpad pads or cuts rights to 315 characters using N, then eight Y are appended. A
            // 300-character value gets 15 N and ends at 323 characters; a NULL value becomes just
            // the eight Y, because CONCAT skips NULL.
            SQLExecuteNoError("UPDATE profil SET rights = CONCAT(rpad(rights, 315 ,'N'), 'YYYYYYYY' :: varchar)");
            SQLExecuteNoError("UPDATE groupe_profils SET rights = CONCAT(rpad(rights, 315 ,'N'), 'YYYYYYYY' :: varchar)");

            Progress.Done++;
        }
    }
}
