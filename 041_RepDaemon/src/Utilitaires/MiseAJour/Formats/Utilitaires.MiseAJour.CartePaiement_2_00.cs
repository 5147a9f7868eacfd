/*
 * Upgrades prix to version 2.0102 by running the embedded V2_1 Prix script as one progress step.
 * It answers true when the base class asks DoTransaction.
 */
using System;
using RepClient;
using RepCommon;
using RepDaemon.Utilitaires.MiseAJour.Formats;
using RepGestionBase;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
	class Prix_2_01 : ConversionTable
	{
		protected override string Table { get { return "prix"; } }

		protected override decimal Version { get { return (decimal)2.0102; } }


		protected override bool DoTransaction()
		{
			return true;
		}

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;
			ExecuteSQLScript(ConversionTraitment, "V2.V2_1.Prix_2_01.sql", true);
			Progress.Done++;
		}
	}
}
