/*
 * Extends mvtmagasin, mvtent, mvtcde, entmvt and entcde for the sales-tag and website-member data
 * and for the clone links between records. Each new link column is created first, then indexed,
 * then tied to its target with a foreign key. Last, a recursive plpgsql function, getentmvtclone,
 * is installed to walk the clone links of entmvt. The calls use the NoError helper or CREATE ...
 * IF NOT EXISTS, and the step declares one unit of progress.
 */
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using RepMetier;
using System;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Web.UI;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V10_02
{
    class mvtmagasin_11_5 : ConversionTable
    {
        protected override string Table => "mvtmagasin";

        protected override decimal Version => (decimal)11.052000;

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {
        }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // tagvte is capped at 50 characters.
            SQLCreateColumn("mvtmagasin", "tagvte", "character varying(50)", null, false, true);

            #region Ajout des tables dans la regle de modification website
            {
                SQLCreateColumn("mvtent", "typeventeinternet", "integer", null, false, true);

                // ALTER TABLE IF EXISTS skips a missing mvtent. ADD COLUMN has no IF NOT EXISTS,
                // so a rerun errors on the existing column, through the NoError helper.
                SQLExecuteNoError(@"ALTER TABLE IF EXISTS mvtent ADD COLUMN no_membrevte bigint;");

                // ON DELETE RESTRICT refuses to delete a membre still referenced by
                // mvtent.no_membrevte, unlike the cascading keys elsewhere. ON UPDATE CASCADE
                // follows key changes.
                SQLExecuteNoError(@"ALTER TABLE IF EXISTS mvtent
                                        ADD CONSTRAINT mvtent_no_membrevte_fkey FOREIGN KEY (no_membrevte)
                                        REFERENCES membre (no_membre) MATCH SIMPLE
                                        ON UPDATE CASCADE
                                        ON DELETE RESTRICT;");

                // Created after the constraint; IF NOT EXISTS keeps reruns quiet.
                SQLExecuteNoError(@"CREATE INDEX IF NOT EXISTS ix_membrevte_mvtent_mvtent
                                        ON mvtent USING btree
                                        (no_membrevte ASC NULLS LAST)");
            }

            #endregion

            // numeric(10,6) keeps 6 decimals and 4 integer digits, for example at most
            // 9999.999999.
            SQLCreateColumn("mvtmagasin", "coef_pa_taxe", "numeric(10,6)", null, false, true);

            // Partie liée a la clonetion des écritures
            {
                // This links each mvtcde row to an entmvt row. The column comes before its index
                // and its foreign key.
                SQLCreateColumn("mvtcde", "no_entmvt", "bigint", null, false, true);
                SQLExecuteNoError("create index ix_entmvt_mvtcde_mvtcde on mvtcde (no_entmvt);");
                // Deleting an entmvt row also deletes the mvtcde rows that reference it.
                SQLExecuteNoError("alter table mvtcde add  foreign key(no_entmvt) references entmvt(no_entmvt) on update cascade on delete cascade;");

                SQLCreateColumn("entmvt", "no_entmvtclone", "bigint", null, false, true);
                SQLExecuteNoError("create index ix_entmvtclone_entmvt_entmvt on entmvt (no_entmvtclone);");
                // This is a self-reference inside entmvt. Deleting a row cascades to the rows
                // whose no_entmvtclone points to it, and from those along the chain.
                SQLExecuteNoError("alter table entmvt add CONSTRAINT entmvt_no_entmvtclone_fkey foreign key(no_entmvtclone) references entmvt(no_entmvt) on update cascade on delete cascade;");

                // entcde and mvtmagasin get the same self-referencing clone pattern as entmvt: a
                // column, an index, then a named foreign key with cascade.
                SQLCreateColumn("entcde", "no_entcdeclone", "bigint", null, false, true);
                SQLExecuteNoError("create index ix_entcdeclone_entcde_entcde on entcde (no_entcdeclone);");
                SQLExecuteNoError("alter table entcde add CONSTRAINT entcde_no_entcdeclone_fkey foreign key(no_entcdeclone) references entcde(no_entcde) on update cascade on delete cascade;");

                SQLCreateColumn("mvtmagasin", "no_mvtmagasinclone", "bigint", null, false, true);
                SQLExecuteNoError("create index ix_mvtmagasinclone_mvtmagasin_mvtmagasin on mvtmagasin (no_mvtmagasinclone);");
                SQLExecuteNoError("alter table mvtmagasin add CONSTRAINT mvtmagasin_no_mvtmagasinclone_fkey foreign key(no_mvtmagasinclone) references mvtmagasin(no_mvtmagasin) on update cascade on delete cascade;");

                // For each entmvt row cloned from noentmvt, the function first recurses into that
                // row's own clones. It returns a deeper result if one differs from the row itself.
                // Otherwise it returns the row when annulation is false. With no match it returns
                // noentmvt itself. Example: 10 is cloned by 11 (cancelled), and 11 by 12 (not
                // cancelled); the call for 10 returns 12. A null annulation is not treated as not
                // cancelled.
                SQLExecuteNoError(@"CREATE OR REPLACE FUNCTION getentmvtclone(noentmvt bigint)
RETURNS bigint  

AS $BODY$
DECLARE
    notemp bigint;
    vues RECORD;
BEGIN
    FOR vues IN SELECT mm.no_entmvt, mm.annulation 
        FROM entmvt AS mm
        WHERE mm.no_entmvtclone = noentmvt LOOP	
			IF vues.no_entmvt is not null THEN
                notemp = getentmvtclone(vues.no_entmvt);
                IF notemp is not null AND notemp <> vues.no_entmvt THEN
                    return notemp;
                END IF;
            END IF;
            IF not vues.annulation THEN
                return vues.no_entmvt;
            END IF;
	END LOOP;
    return noentmvt;
END
$BODY$                                       
LANGUAGE plpgsql STABLE;");
            }
        }
    }
}
