/*
 * Runs the script V6.V6_08.empilestr_6_08.sql as a single unit of progress, with DoTransaction
 * returning false. Its CleanUp drops the empilestr(character, character) function.
 */
using System;
using TemplateObjet;
using RepGestionBase;
using RepGestionBase.Replication;
using RepCommon;
using norteRo.Metier.BaseSetup;
using RepMetier;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V4.V4_06
{
	public class empilestr_6_08 : ConversionTable
	{
		protected override string Table
		{
			get
			{
				return "empilestr";
			}
		}

		protected override decimal Version
		{
			get
			{
				return (decimal)6.0807m;
			}
		}

		protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
		{
			//Nettoyage fonction
			this.SQLExecuteCleanUp (CleanUpTraitment, "DROP FUNCTION empilestr(character, character);");
		}

		/// <summary>
		/// Returns false here, while SMS_6_08 in the same folder returns true.
		/// </summary>
		protected override bool DoTransaction()
		{
			return false;
		}

		protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ConversionTable.ProgressConversion Progress)
		{

			Progress.Todo = 1;
			this.ExecuteSQLScript (ConversionTraitment, "V6.V6_08.empilestr_6_08.sql");
			Progress.Done++;
		}
	}
}
