/*
 * Adds a tag column to entmvt at version 2.0202 through SQLCreateColumn. The column is character
 * varying(50) with an empty-string default, and the change counts as one progress step.
 */
using System;
using RepCommon;
using RepDaemon.Utilitaires.MiseAJour.Formats;
using RepClient;
using RepGestionBase;

using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
	class EntMvt_2_02 : ConversionTable
	{
		protected override string Table { get { return "entmvt"; } }
		protected override decimal Version { get { return (decimal)2.0202; } }

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;

			//1- Ajout des colonnes TAG à la table entmvt
			SQLCreateColumn("entmvt", "tag", "character varying(50)", "", true, true);
			Progress.Done++;
		}
	}
}
