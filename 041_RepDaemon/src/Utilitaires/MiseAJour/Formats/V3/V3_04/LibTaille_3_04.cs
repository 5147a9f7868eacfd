/*
 * Lowercases the libelle of every libtaille row in a single statement, for version 3.04.
 */
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.V3_04
{
    class LibTaille_3_04 : ConversionTable
    {
        protected override string Table
        {
            get { return "libtaille"; }
        }

        protected override decimal Version
        {
            get
            {
                return new decimal(3.04);
            }
        }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // lower() keeps NULL as NULL, and running it a second time changes nothing.
            SQLExecute("UPDATE libtaille SET libelle = lower(libelle);");
            Progress.Done++;
        }
    }
}
