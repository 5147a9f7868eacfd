using System;
using RepCommon;
using RepDaemon.Utilitaires.MiseAJour.Formats;
using RepClient;
using RepGestionBase;

using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
	/// <summary>
	/// Adds a postal code of up to 8 characters to sale lines.
	/// </summary>
	class LigVte_2_02 : ConversionTable
	{
		protected override string Table { get { return "ligvte"; } }
		protected override decimal Version { get { return (decimal)2.0201; } }

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;
			SQLCreateColumn("ligvte", "code_postal", "character varying(8)", "", false, true);
			Progress.Done++;
		}
	}
}
