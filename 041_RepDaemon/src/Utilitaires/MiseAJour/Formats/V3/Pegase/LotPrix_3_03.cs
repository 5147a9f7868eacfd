/*
 * Moves lotprix to version 3.03 in one step. It deletes every row whose no_tarification differs
 * from one fixed value, then drops that column with CASCADE, which removes the objects that depend
 * on it.
 */
using RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase;
using System;
using System.Data.Common;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	#region LotPrix_3.03
	internal class LotPrix_3_03 : ConversionTable
	{
		protected override string Table { get { return "lotprix"; } }
		protected override decimal Version { get { return 3.0300m; } }

		protected override bool DoTransaction()
		{
			return true;
		}

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			// The delete must run before the drop, because it filters on the column being removed.
			Progress.Todo = 1;

			//suppression du N°2 de la table des Prix_lot
			SQLExecute("DELETE FROM lotprix WHERE no_tarification <> '16384'");

			//Suppression des Clé étrangères
			SQLExecute("ALTER TABLE lotprix DROP COLUMN no_tarification CASCADE;");

			Progress.Done++;
		}
	}
	#endregion
}
