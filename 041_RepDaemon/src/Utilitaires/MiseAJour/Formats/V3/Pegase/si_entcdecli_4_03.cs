/*
 * Adds an INTEGER flags column, default 0, to si_entcdecli, with DoTransaction returning true. Its
 * Version is 3.0502, the same value CustomReports_3_05 returns. Conversion sets the progress total
 * without incrementing Done.
 */
using System;
using TemplateObjet;
using TemplateObjet.API;
using RepGestionBase;
using RepGestionSQL;
using RepMetier;
using norroZo;
using norteRo.Metier;
using norteRo.Metier.BaseSetup;
using RepDaemon.TachesCron;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	internal class si_entcdecli_4_03 : ConversionTable
	{
		protected override string Table
		{
			get { return "si_entcdecli"; }
		}

		protected override decimal Version
		{
			get { return 3.0502M; }
		}

		protected override bool DoTransaction()
		{
			return true;
		}

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;

			this.SQLCreateColumn("si_entcdecli", "flags", "INTEGER", "0", true, false);
		}
	}
}
