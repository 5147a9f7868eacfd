/*
 * Clears the quarantine flag on carte and familleclient, setting quarantaine from 1 to 0 in two
 * updates counted as one progress step; the table named by Table, Client, is not itself touched.
 */
using RepDaemon;
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class Client_4_13:ConversionTable
    {

        protected override string Table => "Client";

        protected override decimal Version => (decimal)4.1301;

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
            SQLExecute("UPDATE carte SET quarantaine = 0 WHERE quarantaine = 1");
            SQLExecute("UPDATE familleclient SET quarantaine = 0 WHERE quarantaine = 1");
            Progress.Done++;
        }
    }
}
