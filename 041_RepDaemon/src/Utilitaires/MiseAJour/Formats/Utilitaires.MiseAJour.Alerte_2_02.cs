/*
 * Adds a flag_type column to detmvt and fills it from the entmvt header reached through each row's
 * ligmvt line. Before that it recreates the row-level idetmvt trigger, which fires before every
 * insert or update of detmvt. The whole conversion is reported as one progress step.
 */
using System;
using RepCommon;
using RepDaemon.Utilitaires.MiseAJour.Formats;
using RepClient;
using RepGestionBase;

using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
	class DetMvt_2_02 : ConversionTable
	{
		protected override string Table { get { return "detmvt"; } }
		protected override decimal Version { get { return (decimal)2.0201; } }

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;
			SQLExecuteNoError(@"DROP TRIGGER IF EXISTS idetmvt ON detmvt;");
			SQLExecuteNoError(@"CREATE TRIGGER idetmvt BEFORE INSERT OR UPDATE ON detmvt FOR EACH ROW EXECUTE PROCEDURE idetmvt();");

			SQLExecuteNoError("ALTER TABLE detmvt ADD COLUMN flag_type smallint NOT NULL DEFAULT 0;");
			// Every row has just received the default 0, so the WHERE matches all of them. Each
			// row needs a ligmvt line whose entmvt gives a non-null flag_type, because the column
			// is NOT NULL.
			SQLExecuteNoError("UPDATE detmvt SET flag_type = (SELECT e.flag_type FROM ligmvt AS l LEFT JOIN entmvt AS e ON(l.no_entmvt = e.no_entmvt) WHERE l.no_ligmvt = detmvt.no_ligmvt) WHERE flag_type = 0;");
			Progress.Done++;
		}
	}
}
