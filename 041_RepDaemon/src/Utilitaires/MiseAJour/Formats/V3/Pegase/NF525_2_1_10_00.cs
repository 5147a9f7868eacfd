/*
 * Extends the schema of several tables in one pass. It adds columns to ligvte, duplicata, societe,
 * rev_entite, magasin, membre and facture, gives the three grandtotal tables the same five _fac
 * columns, and then widens societe.fact_lib. Every new column goes through SQLCreateColumn with
 * its table, name, SQL type and default, so adding a column takes one line. Cleanup drops a column
 * from facture.
 */
using RepDaemon;
using RepGestionSQL;
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class NF525_2_1_10_00 : ConversionTable
    {
        protected override string Table
        {
            get { return "nf525"; }
        }

        protected override decimal Version
        {
            get { return 10.0010M; }
        }

        protected override bool DoTransaction()
        {
            // On modifie la récurrence d'un enregistrement déjà créé, pour ce faire on release la transaction
            return false;
        }

        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {
            // The dropped column is spelled accompte, with two c; the acompte column created in
            // Conversion has a different name and is not touched here.
            SQLExecuteCleanUp(CleanUpTraitment, @"ALTER TABLE facture DROP COLUMN accompte;");

        }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            // The whole batch of column additions is reported as one unit of work.
            Progress.Todo = 1;

            #region ligvte
            // numeric (12,2) allows at most ten digits before the point and two after, so the
            // largest value is 9999999999.99.
            SQLCreateColumn("ligvte", "tiketmail", "boolean", "false", false, true);
            SQLCreateColumn("ligvte", "tiketclient", "boolean", "false", false, true);
            SQLCreateColumn("ligvte", "nomlogiciel", "character varying(128)", null, false, true);
            SQLCreateColumn("ligvte", "remisettc", "numeric (12,2)", null, false, true);
            SQLCreateColumn("ligvte", "remiseht", "numeric (12,2)", null, false, true);
            #endregion

            SQLCreateColumn("duplicata", "version", "bigint", null, false, true);
            SQLCreateColumn("duplicata", "motif", "character varying(128)", null, false, true);

            // societe and rev_entite receive the same five columns with the same types, so a
            // change to one list should be mirrored in the other.
            SQLCreateColumn("societe", "formejuridique", "character varying(20)", null, false, true);
            SQLCreateColumn("societe", "capitalsocial", "character varying(20)", null, false, true);
            SQLCreateColumn("societe", "rcs", "character varying(128)", null, false, true);
            SQLCreateColumn("societe", "villedugreffe", "character varying(128)", null, false, true);
            SQLCreateColumn("societe", "rm", "character varying(128)", null, false, true);
            SQLCreateColumn("rev_entite", "formejuridique", "character varying(20)", null, false, true);
            SQLCreateColumn("rev_entite", "capitalsocial", "character varying(20)", null, false, true);
            SQLCreateColumn("rev_entite", "rcs", "character varying(128)", null, false, true);
            SQLCreateColumn("rev_entite", "villedugreffe", "character varying(128)", null, false, true);
            SQLCreateColumn("rev_entite", "rm", "character varying(128)", null, false, true);

            // Unlike the calls above, which pass a null default and false, siret passes an
            // empty-string default and true for both flags.
            SQLCreateColumn("magasin", "siret", "character varying(20)", "", true, true);

            SQLCreateColumn("membre", "rcs", "character varying(128)", null, false, true);

            // facture receives nine columns; its six amount columns use the same numeric (12,2)
            // type as the ligvte remise columns.
            SQLCreateColumn("facture", "ac_rcs", "character varying(128)", null, false, true);
            SQLCreateColumn("facture", "remiseht", "numeric (12,2)", null, false, true);
            SQLCreateColumn("facture", "remisettc", "numeric (12,2)", null, false, true);
            SQLCreateColumn("facture", "montantnet", "numeric (12,2)", null, false, true);
            SQLCreateColumn("facture", "acompte", "numeric (12,2)", null, false, true);
            SQLCreateColumn("facture", "tva", "numeric (12,2)", null, false, true);
            SQLCreateColumn("facture", "frais", "numeric (12,2)", null, false, true);
            SQLCreateColumn("facture", "nomlogiciel", "character varying(128)", null, false, true);
            SQLCreateColumn("facture", "typeversion", "integer", null, false, true);


            // grandtotal, grandtotalperiode and grandtotalperiodeexercice get identical column
            // sets. numeric(16,4) holds twelve digits before the point and four after. The numeric
            // columns default to 0 and the text ones to an empty string.
            SQLCreateColumn("grandtotal", "montantpartaux_fac", "character varying", "", true, true);
            SQLCreateColumn("grandtotal", "gt_fac", "numeric(16,4)", "0", true, true);
            SQLCreateColumn("grandtotal", "gtp_fac", "numeric(16,4)", "0", true, true);
            SQLCreateColumn("grandtotal", "gtr_fac", "numeric(16,4)", "0", true, true);
            SQLCreateColumn("grandtotal", "signature_fac", "character varying", "", true, true);

            SQLCreateColumn("grandtotalperiode", "montantpartaux_fac", "character varying", "", true, true);
            SQLCreateColumn("grandtotalperiode", "gt_fac", "numeric(16,4)", "0", true, true);
            SQLCreateColumn("grandtotalperiode", "gtp_fac", "numeric(16,4)", "0", true, true);
            SQLCreateColumn("grandtotalperiode", "gtr_fac", "numeric(16,4)", "0", true, true);
            SQLCreateColumn("grandtotalperiode", "signature_fac", "character varying", "", true, true);


            SQLCreateColumn("grandtotalperiodeexercice", "montantpartaux_fac", "character varying", "", true, true);
            SQLCreateColumn("grandtotalperiodeexercice", "gt_fac", "numeric(16,4)", "0", true, true);
            SQLCreateColumn("grandtotalperiodeexercice", "gtp_fac", "numeric(16,4)", "0", true, true);
            SQLCreateColumn("grandtotalperiodeexercice", "gtr_fac", "numeric(16,4)", "0", true, true);
            SQLCreateColumn("grandtotalperiodeexercice", "signature_fac", "character varying", "", true, true);
            // This statement changes the type of a column that already exists, so it goes through
            // SQLExecuteNoError rather than SQLCreateColumn.
            SQLExecuteNoError("ALTER TABLE societe ALTER COLUMN fact_lib TYPE character varying(512);");
        }
    }
}
