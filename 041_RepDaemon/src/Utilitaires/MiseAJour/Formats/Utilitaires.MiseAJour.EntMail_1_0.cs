/*
 * Adds no_cp_carte to modreg and runs the CartePaiement_2_00 script. It then makes sure two
 * prepaid-card reglement rows exist with their final type, labels and flags.
 */
using System;
using RepClient;
using RepCommon;
using RepDaemon.Utilitaires.MiseAJour.Formats;
using RepGestionBase;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
	class CartePaiement_2_00 : ConversionTable
	{
		protected override string Table { get { return "modreg"; } }
		protected override decimal Version { get { return (decimal)2.00005; } }

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;
			SQLCreateColumn("modreg", "no_cp_carte", "bigint", null, false, true);
			ExecuteSQLScript(ConversionTraitment, "V2.V2_0.CartePaiement_2_00.sql", true);
			// 1000001 << 14 gives 16384016384 as no_reglement, and 16 << 19 gives a flag of
			// 8388608.
			SQLExecuteNoError("INSERT INTO reglement (no_reglement, type_reg, libelle, libellecourt, flag) values (1000001 << 14, 'rgc', 'recharge des cartes pré-payée', 'recharge carte', 16 << 19);");
			SQLExecuteNoError("INSERT INTO reglement (no_reglement, type_reg, libelle, libellecourt, flag) values (1000002 << 14, 'cpp', 'cartes pré-payée', 'cartes pré-payée', 17 << 19);");

			// This runs whether or not the insert above took effect, so an existing row with this
			// id is also reset. The flag becomes 16 * 524288 + 2 = 8388610, which is the inserted
			// flag plus 2, and type_reg changes from rgc to rpp.
			SQLExecuteNoError("UPDATE reglement SET type_reg = 'rpp', flag = 16 * 524288 + 2, libelle = 'recharge des cartes pré-payée'  WHERE no_reglement = 1000001 << 14;");
			SQLExecuteNoError("UPDATE reglement SET type_reg = 'cpp', flag = 17 * 524288 + 1, libelle = 'cartes pré-payée', libellecourt = 'cartes pré-payée'  WHERE no_reglement = 1000002 << 14;");
			Progress.Done++;
		}
	}
}
