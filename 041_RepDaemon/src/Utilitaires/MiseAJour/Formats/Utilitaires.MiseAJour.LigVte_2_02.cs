/*
 * For version 2.0219, adds a boolean decalage column to modele, false by default, and then runs
 * the embedded Modele_2_02 script.
 */
using System;
using RepCommon;
using RepDaemon.Utilitaires.MiseAJour.Formats;
using RepGestionBase;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
	class Modele_2_02 : ConversionTable
	{
		protected override string Table { get { return "modele"; } }

		protected override decimal Version { get { return (decimal)2.0219; } }

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;
			SQLCreateColumn("modele", "decalage", "boolean", "false", true, true);
			ExecuteSQLScript(ConversionTraitment, "V2.V2_2.Modele_2_02.sql", false);
			// The single step is counted only after the script call returns.
			Progress.Done++;
		}
	}
}
