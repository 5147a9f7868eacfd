/*
 * Creates the ticket table with one statement built from fragments, and drops it in cleanup after
 * the base class cleanup has run.
 */
using RepDaemon;
using RepGestionSQL;
using System;
using System.Linq;
using System.Text;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.V3_04
{
	class Ticket_3_04 : ConversionTable
	{
        protected override string Table { get { return "ticket"; } }
        protected override decimal Version { get { return 3.0401M; } }

		protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
		{
			base.CleanUp(CleanUpTraitment);

			SQLExecuteCleanUp(CleanUpTraitment, @"DROP TABLE ticket;");
		}

		protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;
			
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append("CREATE TABLE ticket (");
			sb.Append("no_ticket bigint NOT NULL,");
			sb.Append("libelle character varying(50) NOT NULL,");
			// no_magasin may be NULL. When it is set, it must match a magasin row, and deleting
			// that magasin also deletes its tickets through ON DELETE CASCADE.
			sb.Append("no_magasin bigint,");
			sb.Append("xml_def text NOT NULL DEFAULT ''::text,");
			sb.Append("quarantaine integer NOT NULL DEFAULT 0,");
			// libelle must be unique across the whole table, not just within one magasin.
			sb.Append("CONSTRAINT ticket_lib_unique UNIQUE (libelle),");
			sb.Append("CONSTRAINT ticket_pkey PRIMARY KEY(no_ticket),");
			sb.Append("CONSTRAINT ticket_fkey_magasin FOREIGN KEY(no_magasin) REFERENCES magasin(no_magasin) ON DELETE CASCADE");
			sb.Append(")");

			SQLExecute(sb.ToString());

			Progress.Done++;

		}
	}
}
