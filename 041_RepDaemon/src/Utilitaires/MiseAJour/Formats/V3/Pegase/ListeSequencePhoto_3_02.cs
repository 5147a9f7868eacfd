/*
 * Moves listesequencephoto to version 3.02 in one progress step. It removes the index_tmp column,
 * then the ilistesequencephotoindex trigger, then the function of the same name.
 */
using RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase;
using System;
using System.Data.Common;
using TemplateObjet;
namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	#region ListeSequencePhoto_3.0.2

	internal class listesequencephoto_3_02 : ConversionTable
	{
		protected override string Table { get { return "listesequencephoto"; } }
		protected override decimal Version { get { return 3.0200m; } }

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;

			SQLExecuteNoError("ALTER TABLE listesequencephoto DROP COLUMN index_tmp;");
			// The trigger is dropped before the function, so it no longer refers to the function
			// when the function is dropped.
			SQLExecuteNoError("DROP TRIGGER ilistesequencephotoindex ON listesequencephoto;");
			SQLExecuteNoError("DROP FUNCTION ilistesequencephotoindex();");

			Progress.Done++;
		}
	}

	#endregion //ListeSequencePhoto_3.0.2

}
