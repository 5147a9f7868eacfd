/*
 * Adds indexes for version 4.001 to four tables, although Table names only entmvt: header tables
 * entmvt and entcde and line tables ligmvt and ligcde. Each pair gets the same two kinds of index,
 * one on a multi column and one composite index. Every CREATE INDEX runs through
 * SQLExecuteNoError, each as its own call. The progress total is 1 and is marked done once all
 * eight statements have run.
 */
using System;
using TemplateObjet;
using TemplateObjet.API;
using LoadResources;
using RepGestionBase;
using RepGestionSQL;
using RepMetier;
using Npgsql;
using NpgsqlTypes;
using Filters;

using norroZo;

using norteRo.Metier;
using norteRo.Metier.BaseSetup;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	internal class EntX_4_00 : ConversionTable
	{
		protected override string Table
		{
			get { return "entmvt"; }
		}

		protected override decimal Version
		{
			get { return 4.001M; }
		}

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;

			// Plain btree indexes on the entmulti and ligmulti columns of the header and line
			// tables.
			this.SQLExecuteNoError("CREATE INDEX ix_entmulti_entmvt_entmvt ON entmvt USING btree  (entmulti);");
			this.SQLExecuteNoError("CREATE INDEX ix_entmulti_entcde_entcde ON entcde USING btree  (entmulti);");

			this.SQLExecuteNoError("CREATE INDEX ix_ligmulti_ligmvt_ligmvt ON ligmvt USING btree  (ligmulti);");
			this.SQLExecuteNoError("CREATE INDEX ix_ligmulti_ligcde_ligcde ON ligcde USING btree  (ligmulti);");

			// Expression index on no_collection plus the two complementary bit-masked parts of
			// code_ent: the bits kept by 16383 and the bits kept by its complement.
			this.SQLExecuteNoError("CREATE INDEX ix_col_entmvt_id_nur  ON entmvt  USING btree  (no_collection, (code_ent & 16383::bigint) , (code_ent & (~ 16383)::bigint));");
			this.SQLExecuteNoError("CREATE INDEX ix_col_entcde_id_nur  ON entcde  USING btree  (no_collection, (code_ent & 16383::bigint) , (code_ent & (~ 16383)::bigint));");

			// The same expression-index shape for the line tables, keyed by their parent header
			// number and code_ligne.
			this.SQLExecuteNoError("CREATE INDEX ix_col_ligmvt_id_nur  ON ligmvt  USING btree  (no_entmvt, (code_ligne & 16383::bigint) , (code_ligne & (~ 16383)::bigint));");
			this.SQLExecuteNoError("CREATE INDEX ix_col_ligcde_id_nur  ON ligcde  USING btree  (no_entcde, (code_ligne & 16383::bigint) , (code_ligne & (~ 16383)::bigint));");

			Progress.Done++;
		}
	}
}
