/*
 * Converts the sms step by running the script V6.V6_08.SMS_6_08.sql as one unit of progress. Its
 * CleanUp removes the getvalidtelforsms function and the pays.mobile_prefix column.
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
	public class SMS_6_08 : ConversionTable
	{
		protected override string Table
		{
			get
			{
				return "sms";
			}
		}

		protected override decimal Version
		{
			get
			{
				return (decimal)6.0803m;
			}
		}

		/// <summary>
		/// Both statements go through SQLExecuteCleanUp with the cleanup progress object. The
		/// function is dropped by its exact (character, character) signature, so an overload with
		/// other argument types is not matched.
		/// </summary>
		protected override void CleanUp(ProgressTraitment CleanUpTraitment) {

			//Nettoyage fonction
			this.SQLExecuteCleanUp (CleanUpTraitment, "DROP FUNCTION getvalidtelforsms(character, character);");
			this.SQLExecuteCleanUp (CleanUpTraitment, "ALTER TABLE pays DROP COLUMN mobile_prefix;");

		}

		protected override bool DoTransaction()
		{
			return true; //On commence une transaction
		}

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;

			this.ExecuteSQLScript (ConversionTraitment, "V6.V6_08.SMS_6_08.sql");

			Progress.Done++;
		}
	}
}
