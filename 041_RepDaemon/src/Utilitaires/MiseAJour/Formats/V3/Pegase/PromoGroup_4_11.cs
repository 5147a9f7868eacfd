/*
 * Adds a boolean isroundeuro column to promogroup, passing "false" as its default argument. The
 * step runs inside a transaction at version 4.11 (41100 at scale 4), as one unit of progress.
 */
using System;
using System.Data.SqlClient;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	internal class PromoGroup_4_11 : ConversionTable
	{
		protected override string Table
		{
			get
			{
				return "PromoGroup";
			}
		}
		protected override decimal Version
		{
			get
			{
				return new decimal(41100, 0, 0, false, 4);
			}
		}
		
		protected override bool DoTransaction()
		{
			return true;
		}

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;
			base.SQLCreateColumn("promogroup", "isroundeuro", "boolean", "false", true, true);

			++Progress.Done;
		}
	}
}
