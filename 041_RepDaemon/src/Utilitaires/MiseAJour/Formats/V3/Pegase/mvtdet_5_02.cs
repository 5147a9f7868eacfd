/*
 * Declares a delayed, non-transactional step for dif.mvtdet4 at version 5.03 (503 at scale 2). Its
 * conversion only sets the work count to one and issues no SQL.
 */
using System;
using System.Data.SqlClient;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	internal class mvtdet_5_02 : ConversionTable
	{
		protected override string Table
		{
			get
			{
				return "dif.mvtdet4";
			}
		}

		protected override decimal Version
		{
			get
			{
				return new decimal(503, 0, 0, false, 2);
			}
		}

		protected override bool DoTransaction()
		{
			return false;
		}
		
		public override bool DoDelayed()
		{
			return true;
		}

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;
		}
	}
}
