/*
 * Clears the bit of value 4 in reglement.flag, but only for rows whose flag is exactly one of five
 * listed values, at version 2.02.
 */
using System;
using RepCommon;
using RepDaemon.Utilitaires.MiseAJour.Formats;
using RepClient;
using RepGestionBase;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
	class Reglement_2_02 : ConversionTable
	{
		protected override string Table { get { return "reglement"; } }
		protected override decimal Version { get { return (decimal)2.020000; } }

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;
			//Retrait du flag compte collaborateur pour les différents paiments
			SQLExecuteNoError("UPDATE reglement SET flag = (flag & ~4) WHERE flag IN(5244037, 4719749, 5768325, 1574022, 1574021)");
			Progress.Done++;
		}
	}
}
