/*
 * Registers brirarix at version 2.0206 with DoTransaction returning true. Its Conversion runs no
 * SQL and only marks its single step as done.
 */
using System;
using RepCommon;
using RepDaemon.Utilitaires.MiseAJour.Formats;
using RepGestionBase;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
	class Brirarix_2_02 : ConversionTable
	{
		protected override string Table { get { return "brirarix"; } }

		protected override decimal Version { get { return (decimal)2.0206; } }

		protected override bool DoTransaction()
		{
			return true;
		}

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;

			Progress.Done++;
		}
	}
}
