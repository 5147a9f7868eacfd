/*
 * Renames the si_userrating column ipsrev to t_ipsrev at version 4.0 inside a requested
 * transaction. It uses SQLExecute rather than the NoError variant the other steps use. CleanUp is
 * an empty override, and Done is not incremented.
 */
using System;
using TemplateObjet;
using TemplateObjet.API;
using LoadResources;
using RepGestionBase;
using RepGestionSQL;
using RepMetier;
using norteRo.Metier;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	internal class si_userrating_4_00 : ConversionTable
	{
		protected override string Table
		{
			get { return "si_userrating"; }
		}

		protected override decimal Version
		{
			get { return 4.0000000M; }
		}

		protected override void CleanUp(ProgressTraitment CleanUpTraitment)
		{
		}

		protected override bool DoTransaction()
		{
			return true;
		}

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;

			this.SQLExecute("ALTER TABLE si_userrating RENAME ipsrev  TO t_ipsrev;");
		}
	}
}
