/*
 * Registers a version 4.04 step for _view_d_entmail_retours that does no work. CleanUp and
 * Conversion are both empty, and DoTransaction answers false.
 */
using System;
using RepCommon;
using RepGestionBase;
using Npgsql;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	class _view_d_entmail_retours:ConversionTable
	{
        protected override string Table
        {
            get
            {
                return "_view_d_entmail_retours";
            }
        }

        // Conversion
        protected override decimal Version
        {

            get
            {
                return 4.04M;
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
        }
		
	}
}
