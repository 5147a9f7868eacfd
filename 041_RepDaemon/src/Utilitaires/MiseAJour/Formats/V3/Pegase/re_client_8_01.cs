/*
 * Registers version 8.01000 for table "re_client" with no schema or data change: its conversion
 * only sets the progress count and its cleanup is empty.
 */
using System;
using TemplateObjet;
using RepGestionBase;
using RepGestionSQL;
using RepCommon;
using RepCommon.Constantes;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class re_client_8_01 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "re_client";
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

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
        }
    }
}
