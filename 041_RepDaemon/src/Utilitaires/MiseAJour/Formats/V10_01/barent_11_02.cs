/*
 * Schema upgrade step that brings the barreent table to version 11.0203 by adding a nullable
 * varchar(128) column named urllog with no default; it has no cleanup work.
 */
using RepClient;

using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V10_01
{
	class barent_11_02 : ConversionTable
	{
		protected override string Table { get { return "barreent"; } }
		protected override decimal Version { get { return 11.0203M; } }

        protected override bool DoTransaction()
		{
			return false;
		}

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            // One unit of work, matching the single column creation below.
            Progress.Todo = 1;
            SQLCreateColumn("barreent", "urllog", "varchar(128)", "", notnull: false, nodefault: true);
        }
    }
}
