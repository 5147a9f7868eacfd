/*
 * Declares a delayed step for dif.facture at version 5.03 (5030 at scale 3), outside a
 * transaction. Its conversion sets one unit of work and issues no SQL for either value of
 * IsBELLEVIO.
 */
using System;
using System.Data.SqlClient;
using RepGestionBase;
using Npgsql;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	internal class facture_5_00_d : ConversionTable
	{
		protected override string Table
		{
			get
			{
				return "dif.facture";
			}
		}
		protected override decimal Version
		{
			get
			{
				return new decimal(5030, 0, 0, false, 3);
			}
		}

		protected override bool DoTransaction()
		{
			return false;
		}
		
		/// <summary>
		/// Returns true, so this step reports itself as delayed.
		/// </summary>
		public override bool DoDelayed()
		{
			return true;
		}

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;

			if (this._RepDaemon.IsBELLEVIO)
			{
			}
		}
	}
}
