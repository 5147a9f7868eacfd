/*
 * Adds three integer columns, Attrs, Taille and SituationGeo, to magasin for version 2.0280. NOT
 * NULL DEFAULT 0 fills every existing store with 0. The names are unquoted, so PostgreSQL stores
 * them in lower case.
 */
using System;
using ICSharpCode.SharpZipLib.Zip;
using RepCommon;
using RepDaemon.Utilitaires.MiseAJour.Formats;
using RepClient;
using RepGestionBase;

using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
	class Magasin_2_02 : ConversionTable
	{
		protected override string Table { get { return "magasin"; } }
		protected override decimal Version { get { return (decimal)2.0280; } }

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;
			SQLExecute("ALTER TABLE magasin ADD COLUMN Attrs INTEGER NOT NULL DEFAULT 0");
			SQLExecute("ALTER TABLE magasin ADD COLUMN Taille INTEGER NOT NULL DEFAULT 0");
			SQLExecute("ALTER TABLE magasin ADD COLUMN SituationGeo INTEGER NOT NULL DEFAULT 0");
			Progress.Done++;
		}
	}
}
