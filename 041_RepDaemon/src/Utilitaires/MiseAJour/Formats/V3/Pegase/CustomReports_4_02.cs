/*
 * Declares a non-transactional step on customreports at version 4.02 (40200 at scale 4). Its
 * conversion runs no SQL and only marks its single unit of work done.
 */
using System;
using System.Data.SqlClient;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	internal class CustomReports_4_02 : ConversionTable
	{
		protected override string Table
		{
			get
			{
				return "customreports";
			}
		}

		protected override decimal Version
		{
			get
			{
				return new decimal(40200, 0, 0, false, 4);
			}
		}

		protected override bool DoTransaction()
		{
			return false;
		}

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;
			Progress.Done++;
		}
	}
}
