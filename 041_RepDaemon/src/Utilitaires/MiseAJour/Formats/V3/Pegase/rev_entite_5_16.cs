/*
 * Introduces rev_entite records and links sales, invoices, shops and companies to them. Conversion
 * adds no_rev_entite columns to five tables and no_rev_client to facture, runs an embedded script,
 * adds legal and code columns to rev_entite, societe, magasin and facture, and makes codefsoc
 * non-null. On TLR installations it then groups existing invoices by seller identity and, per
 * group, sends the replicator an insert into rev_entite plus an update pointing those invoices at
 * it, before queuing a code_naf fix and one InsRevEntite per shop and company. CleanUp drops the
 * table and every added link column.
 */
using RepCommon;
using Constantes = RepCommon.Constantes;
using RepDaemon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using logger;
using norteRo.Metier.BaseSetup;
using norroZo;
using System;
using System.Linq;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class rev_entite_5_16:ConversionTable
    {

        protected override string Table => "rev_entite";

        protected override decimal Version => (decimal)5.16095;

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
            
            // CASCADE also removes objects that depend on the table or column, such as views and
            // foreign keys, so the drops are not blocked by them.
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TABLE rev_entite CASCADE;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE ligvte DROP COLUMN no_rev_entite CASCADE;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE magasin DROP COLUMN no_rev_entite CASCADE;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE societe DROP COLUMN no_rev_entite CASCADE;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE entvte DROP COLUMN no_rev_entite CASCADE;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE facture DROP COLUMN no_rev_entite CASCADE;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE facture DROP COLUMN no_rev_client CASCADE;");
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            SQLExecuteNoError("ALTER TABLE ligvte ADD COLUMN no_rev_entite bigint;");
            SQLExecuteNoError("ALTER TABLE magasin ADD COLUMN no_rev_entite bigint;");
            SQLExecuteNoError("ALTER TABLE societe ADD COLUMN no_rev_entite bigint;");
            SQLExecuteNoError("ALTER TABLE entvte ADD COLUMN no_rev_entite bigint;");
            SQLExecuteNoError("ALTER TABLE facture ADD COLUMN no_rev_entite bigint;");
            SQLExecuteNoError("ALTER TABLE facture ADD COLUMN no_rev_client bigint;");
            ExecuteSQLScript(ConversionTraitment, "V5.V5_16.rev_entite_5_16.sql");

            SQLCreateColumn("rev_entite", "codefacture", "VARCHAR(5)", "", false, true);
            SQLCreateColumn("rev_entite", "formejuridique", "character varying(20)", null, false, true);
            SQLCreateColumn("rev_entite", "capitalsocial", "character varying(20)", null, false, true);
            SQLCreateColumn("rev_entite", "rcs", "character varying(128)", null, false, true);
            SQLCreateColumn("rev_entite", "villedugreffe", "character varying(128)", null, false, true);
            SQLCreateColumn("rev_entite", "rm", "character varying(128)", null, false, true);

            SQLCreateColumn("magasin", "siret", "character varying(20)", "", true, true);

            SQLCreateColumn("societe", "formejuridique", "character varying(20)", null, false, true);
            SQLCreateColumn("societe", "capitalsocial", "character varying(20)", null, false, true);
            SQLCreateColumn("societe", "rcs", "character varying(128)", null, false, true);
            SQLCreateColumn("societe", "villedugreffe", "character varying(128)", null, false, true);
            SQLCreateColumn("societe", "rm", "character varying(128)", null, false, true);
            SQLCreateColumn("societe", "codefacture", "VARCHAR(5)", "", false, true);

            SQLCreateColumn("rev_entite", "date_exercice", "date", null, false, true);

            SQLCreateColumn("rev_entite", "codefederal", "character varying(50)", "", true, true);
            SQLCreateColumn("rev_entite", "codeprovinciale", "character varying(50)", "", true, true);

            SQLCreateColumn("magasin", "codefederal", "character varying(50)", "", true, true);
            SQLCreateColumn("magasin", "codeprovinciale", "character varying(50)", "", true, true);

            SQLCreateColumn("rev_entite", "codefsoc", "VARCHAR(5)", "", false, true);
            SQLCreateColumn("societe", "codefsoc", "VARCHAR(5)", "", false, true);
            SQLCreateColumn("facture", "codefsoc", "VARCHAR(5)", "", false, true);

            // Nulls are replaced with '' first because SET NOT NULL fails on a column that still
            // holds any null.
            SQLExecute("UPDATE facture set codefsoc = '' where  codefsoc is null");
            SQLExecute("UPDATE societe set codefsoc = '' where  codefsoc is null");
            SQLExecute("UPDATE rev_entite set codefsoc = '' where  codefsoc is null");

            SQLExecuteNoError("ALTER TABLE facture ALTER COLUMN codefsoc SET NOT NULL;");
            SQLExecuteNoError("ALTER TABLE societe ALTER COLUMN codefsoc SET NOT NULL;");
            SQLExecuteNoError("ALTER TABLE rev_entite ALTER COLUMN codefsoc SET NOT NULL;");

            // Reloaded so that the business context built next sees all the columns added above.
            _RepDaemon.SqlPool.ReloadSchema(_SqlConnection);

            ContexteMetier ctxMetier = GetContexteMetier(ConversionTraitment);


            //pour les entité  (sociétés et magasins) de type TLR on genere des enregistrement dans rev_entite
            if (ctxMetier.IsTLR)
            {
                // Taken once, so every rev_entite row inserted below carries the same date_modif.
                var mDate = RepCommon.StringSQL.FormatSQLDateTime(System.DateTime.Now);
                Instructions requetes = new Instructions();
                // The transaction covers only the invoice grouping; it is committed after all
                // groups are sent, and rolled back then rethrown if any step throws.
                ctxMetier.Transaction(true);

                try
                {
                    // Each row is one distinct combination of the invoice's vd_ fields, currency
                    // symbol and company, with array_accum collecting its invoice numbers. The
                    // symbol falls back to the highest symbol among currencies of shops in that
                    // company, then ''; every text column is wrapped in COALESCE so GetString
                    // never meets a null.
                    ctxMetier.SQLReader(@"SELECT COALESCE(vd_adresse1, ''), COALESCE(vd_adresse2, ''), COALESCE(vd_adresse3, ''), COALESCE(vd_code_poste, ''), COALESCE(vd_ville, ''), COALESCE(vd_pays, ''), COALESCE(vd_nom, ''), COALESCE(vd_raisonsociale, ''),  COALESCE(mo.symbole, ((SELECT max(symbole) FROM monnaies LEFT JOIN magasin USING(no_monnaies) WHERE  magasin.no_societe = facture.no_societee)), ''), array_accum(no_facture) FROM facture LEFT JOIN magasin on(magasin.no_magasin = no_magasine) LEFT JOIN monnaies as mo USING(no_monnaies) GROUP BY  vd_nom, vd_adresse1, vd_adresse2, vd_adresse3, vd_code_poste, vd_ville, vd_pays, vd_raisonsociale, symbole, facture.no_societee", (data) =>
                    {
                        var i = 0;
                        var chaine = new System.Text.StringBuilder();
                        // The string hashed into md5 has a fixed layout: a leading tab, the five
                        // fields from adresse1 to ville, seven empty slots, then pays, nom,
                        // raisonsociale and symbole, and a closing tab, 18 tabs in all. Changing
                        // the order or count of slots changes every hash.
                        chaine.Append("\t");

                        chaine.Append(data.DataReader.GetString(i++) + "\t");
                        chaine.Append(data.DataReader.GetString(i++) + "\t");
                        chaine.Append(data.DataReader.GetString(i++) + "\t");
                        chaine.Append(data.DataReader.GetString(i++) + "\t");
                        chaine.Append(data.DataReader.GetString(i++) + "\t");
                        chaine.Append("\t");
                        chaine.Append("\t");
                        chaine.Append("\t");
                        chaine.Append("\t");
                        chaine.Append("\t");
                        chaine.Append("\t");
                        chaine.Append("\t");
                        chaine.Append(data.DataReader.GetString(i++) + "\t");
                        chaine.Append(data.DataReader.GetString(i++) + "\t");
                        chaine.Append(data.DataReader.GetString(i++) + "\t");
                        chaine.Append(data.DataReader.GetString(i++) + "\t");
                        chaine.Append("\t");
                        // Rewinds to column 0 so the insert reads the same nine text columns
                        // again, leaving i at 9 for the invoice array.
                        i = 0;
                        // The same MagicField instance goes into the insert and into the facture
                        // update, which ties both to one generated no_rev_entite.
                        var reventiteno = new MagicField("no_rev_entite");
                        requetes.Add(new InsInsertMagic("rev_entite", reventiteno, new Field("adresse1", data.DataReader.GetString(i++)),
                            new Field("adresse2", data.DataReader.GetString(i++)), new Field("adresse3", data.DataReader.GetString(i++)),
                            new Field("code_postal", data.DataReader.GetString(i++)), new Field("ville", data.DataReader.GetString(i++)),
                            new Field("pays", data.DataReader.GetString(i++)), new Field("nom", data.DataReader.GetString(i++)),
                            new Field("raisonsociale", data.DataReader.GetString(i++)), new Field("symbole", data.DataReader.GetString(i++)), new Field("date_modif", mDate),
                            new Field("md5", Crypte.BaseMd5(chaine.ToString()))));

                        // Column 9 holds the array_accum result and is cast to long[];
                        // GenerationIN turns it into the list inside IN(...). Example: invoices 7,
                        // 12 and 40 in one group receive the new no_rev_entite in a single update.
                        requetes.Add(new InsUpdateConditionMagic("facture", new Field[] { reventiteno }, string.Format("facture.no_facture IN({0})", StringSQL.GenerationIN((long[])data.DataReader.GetValue(i++)))));
                        // Each group goes out as its own SQLTransaction job, and a fresh
                        // Instructions replaces the sent one so the next group starts empty.
                        ctxMetier.SendToReplicateur(requetes, Constantes.RepPriorities.Real, Constantes.JobTypes.SQLTransaction);
                        requetes = new Instructions();
                    });
                    ctxMetier.Commit();
                }
                catch
                {

                    ctxMetier.RollBack();
                    throw;
                }
                // Runs after the commit on the Instructions left by the last group, which is
                // empty; code_naf takes code_ape when it is blank or a single dot.
                requetes.Add(new InstSQL("UPDATE societe SET code_naf = code_ape WHERE code_naf = '' or code_naf = '.'"));

                // These readers run outside the transaction and only queue one InsRevEntite per
                // shop, then per company; nothing is sent until the call below.
                ctxMetier.SQLReader("SELECT no_magasin FROM magasin", (data) =>
                {

                    requetes.Add(new InsRevEntite(new Field("no_magasin", data.DataReader.GetInt64(0))));
                });

                ctxMetier.SQLReader("SELECT no_societe FROM societe", (data) =>
                {

                    requetes.Add(new InsRevEntite(new Field("no_societe", data.DataReader.GetInt64(0))));
                });
                // All queued instructions, the code_naf update first, go to the replicator in one
                // call with 200 as its first argument.
                ctxMetier.SendToReplicateur(200, requetes, Constantes.RepPriorities.Real, Constantes.JobTypes.SQLTransaction);
            }
        }
    }
}
