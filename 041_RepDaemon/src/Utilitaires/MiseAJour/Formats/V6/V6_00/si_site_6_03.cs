/*
 * Ties URL redirections to a site and installs the trigger function that maintains them, as the
 * version 6.033 conversion. All existing redirections are deleted, then a no_si_site column is
 * added with a foreign key to si_site. Finally controlsmarturlchanges is created or replaced; it
 * reads old.no_si_site and old.smart_url from the row that fires it.
 */
using System;
using norroZo;
using RepDaemon.Utilitaires.MiseAJour.Formats.V6;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V6.V6_00
{
    class si_site_6_03 : ConversionTable
    {
        protected override string Table
        {
            get { return "si_site"; }
        }

        protected override decimal Version
        {
            get { return 6.033M; }
        }

        public override bool DoDelayed()
        {
            return false;
        }

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // Emptying the table first means no existing row is left without a site when the new
            // column and its key are added.
            SQLExecute("DELETE FROM si_alias_redirection");
            SQLCreateColumn("si_alias_redirection", "no_si_site", "bigint", null, true, true);
            SQLExecute("ALTER TABLE si_alias_redirection ADD CONSTRAINT si_site_no_si_site_fkey FOREIGN KEY (no_si_site) REFERENCES si_site (no_si_site) ON UPDATE CASCADE ON DELETE RESTRICT");

            // On delete, the site's redirections from or to the removed URL are quarantined. When
            // a non-empty smart_url changes, redirections that pointed to the old URL are
            // repointed, an old-to-new redirection is inserted or refreshed, and any self-loop is
            // quarantined. For example, renaming /a to /b adds /a to /b; renaming /b back to /a
            // turns that row into /a to /a, adds /b to /a, and quarantines /a to /a.
            SQLExecute(@"
                CREATE OR REPLACE FUNCTION controlsmarturlchanges()
                      RETURNS trigger AS
                    $BODY$
                    DECLARE
                      old_redir RECORD;
								BEGIN
									IF TG_OP = 'DELETE' THEN
											UPDATE si_alias_redirection SET quarantaine = 1 WHERE no_si_site = old.no_si_site AND (url_source = old.smart_url OR url_destination = old.smart_url);
										RETURN old;
									ELSE
                                        IF (old.smart_url <> new.smart_url AND old.smart_url IS NOT NULL AND old.smart_url <> '') THEN
											UPDATE si_alias_redirection SET quarantaine = 0, url_destination = new.smart_url WHERE no_si_site = old.no_si_site AND url_destination = old.smart_url;
                                            SELECT * INTO old_redir FROM si_alias_redirection WHERE no_si_site = old.no_si_site AND url_source = old.smart_url;
											IF (old_redir IS NULL) THEN
												INSERT INTO si_alias_redirection (no_si_alias_redirection, no_si_site, url_source, url_destination, date_redirection) VALUES((SELECT COALESCE(MAX(no_si_alias_redirection), 0) + 1 FROM si_alias_redirection), old.no_si_site, old.smart_url, new.smart_url, CURRENT_DATE);
											ELSE
												UPDATE si_alias_redirection SET quarantaine = 0, url_destination = new.smart_url, date_redirection = CURRENT_DATE WHERE no_si_site = old.no_si_site AND url_source = old.smart_url;
											END IF;
                                            UPDATE si_alias_redirection SET quarantaine = 1 WHERE no_si_site = old.no_si_site AND url_source = url_destination;
										END IF;
										RETURN new;
									END IF;
								END
                    $BODY$
                      LANGUAGE plpgsql VOLATILE;");
        }
    }
}
