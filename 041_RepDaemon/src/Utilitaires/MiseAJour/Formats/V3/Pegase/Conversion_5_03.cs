/*
 * More upgrade steps in the same ConversionTable form, each with a table key, a decimal version,
 * transaction and delay flags, and a Conversion body. Some steps change column types or add
 * columns, indexes or scripts, and several pair that with a CleanUp. One step renames mapping
 * entries for sites of site_type 2 from a URL-based name to one built from the site number. The
 * dif.detvte step is delayed and only works when IsTLR is set. It uses two UpdateDif passes to fix
 * sale status and flag bits.
 */
using System;
using RepClient;
using RepCommon;
using RepGestionSQL;
using RepMetier;
using RepGestionBase;
using logger;
using System.Collections.Generic;
using TemplateObjet;
using Npgsql;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using IOLicence;
using ManagedReports.Elements;
using ManagedReports;
using System.ServiceProcess;
using Newtonsoft.Json;
using ManagedReports.Params;
using System.Web;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    internal class soldeprix_5_03 : ConversionTable
    {
        protected override string Table { get { return "soldeprix"; } }
        protected override decimal Version { get { return 5.030000m; } }
        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // Rows with any of P1 to P6 outside [-1, 1] are zeroed first, because numeric(6,4) holds at most
            // 99.9999 and the type change would otherwise fail on larger values. Each of P1 to P6 is
            // checked.
            SQLExecute("UPDATE soldeprix SET P1 = 0, p2 = 0, p3 = 0, p4 = 0, p5 = 0, p6 = 0 WHERE P1 < -1 or P1 > 1 or p2 < -1 or p2 > 1 or p3 < -1 or p3 > 1 or p4 < -1 or p4 > 1 or p5 < -1 or p5 > 1 or p6 < -1 or p6 > 1");

            // The six type changes must follow the zeroing update, and run in the same transaction
            // as it since DoTransaction returns true.
            SQLExecute("ALTER TABLE soldeprix ALTER COLUMN p1 TYPE numeric(6, 4);");
            SQLExecute("ALTER TABLE soldeprix ALTER COLUMN p2 TYPE numeric(6, 4);");
            SQLExecute("ALTER TABLE soldeprix ALTER COLUMN p3 TYPE numeric(6, 4);");
            SQLExecute("ALTER TABLE soldeprix ALTER COLUMN p4 TYPE numeric(6, 4);");
            SQLExecute("ALTER TABLE soldeprix ALTER COLUMN p5 TYPE numeric(6, 4);");
            SQLExecute("ALTER TABLE soldeprix ALTER COLUMN p6 TYPE numeric(6, 4);");
        }
    }
    internal class prestashop_5_04 : ConversionTable
    {
        protected override string Table { get { return "prestashop"; } }
        protected override decimal Version { get { return 5.040000m; } }
        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            using (ContexteReplicateur ctx = new ContexteReplicateur(ConversionTraitment, _RepDaemon.CreateEnvironment(), _SqlConnection))
            {
                var noSites = new List<long>();
                // Site numbers are collected first, and each site is then loaded outside the
                // reader callback.
                ctx.SQLReader("SELECT no_si_site FROM si_site WHERE site_type = 2", result =>
                {
                    noSites.Add(result.DataReader.GetInt64(0));
                });


                foreach (var noSite in noSites)
                {
                    try
                    {
                        // A failure for one site is logged as a warning with its number, and the
                        // loop goes on to the next site.
                        var site = new sydaZo.PrestaShop.PrestaShopWebSiteConfiguration(ctx, noSite);
                        if (site != null)
                        {
                            // Names built from the prefix plus the site URL become the prefix plus
                            // the site number, so site 12 gets the suffix "-12". A null URL
                            // matches the bare prefix with a dash, and single quotes in the URL
                            // are doubled.
                            ctx.SQLReader($"UPDATE mega_mappage_map SET nom = 'PrestaShop-{noSite}' WHERE nom = 'PrestaShop-{(site.Config.URL ?? "").Replace("'", "''")}'");
                        }
                    }
                    catch (Exception e)
                    {
                        ctx.Logs.Warning(e, "erreur à la conversion du site Prestashop #{0}", noSite);
                    }
                }
            }
        }
    }
    internal class detvte_5_04 : ConversionTable
    {
        protected override string Table { get { return "dif.detvte"; } }
        protected override decimal Version { get { return 5.040002m; } }
        protected override bool DoTransaction()
        {
            return false;
        }

        public override bool DoDelayed()
        {
            return true;
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            if (_RepDaemon.IsTLR)
            {
                // Sets statutvte to 1 where the line total exceeds the stored total in absolute
                // value. For example, qt_vte 3 and pv 10 give 30, which exceeds pvt 25.
                var upmvtdet1 = new UpdateDif("no_detvte", "detvte",
                    "detvte as d LEFT JOIN ligvte USING(no_ligvte) LEFT JOIN entvte AS e USING(no_entvte) WHERE ABS(d.qt_vte*d.pv) > ABS(d.pvt) AND d.statutvte = 0",
                    new UpdateDifValeur[]
                {
                    new UpdateDifValeur("d.statutvte", "1", false),
                },
                    "e.no_magasin");
                upmvtdet1.Traitement(GetContexteMetier(ConversionTraitment));

                // Only rows whose no_detvte is a multiple of 16384 are selected, and their two
                // lowest flag bits are cleared. For example, flag 7 becomes 4.
                var upmvtdet2 = new UpdateDif("no_detvte", "detvte",
                    "detvte as d LEFT JOIN ligvte USING(no_ligvte) LEFT JOIN entvte AS e USING(no_entvte) WHERE no_detvte &16383 = 0",
                    new UpdateDifValeur[]
                {
                    new UpdateDifValeur("d.flag", "d.flag & (~3)", false),
                },
                    "e.no_magasin");
                upmvtdet2.Traitement(GetContexteMetier(ConversionTraitment));

            }
        }
    }
    internal class CacheMembre_4_10 : ConversionTable
    {
        protected override string Table { get { return "cachemembre"; } }
        /// <summary>
        /// Runs the same 5_6 script as CacheMembre_5_06 under the same key, but at version 4.1 and
        /// with an empty CleanUp.
        /// </summary>
        protected override decimal Version { get { return 4.10000m; } }
        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            ExecuteSQLScript(ConversionTraitment, "V5.V5_06.CacheMembre_5_6.sql");
        }
    }
    internal class LigVte_5_06 : ConversionTable
    {
        protected override string Table { get { return "ligvte"; } }
        protected override decimal Version { get { return 5.06001m; } }
        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
            // CleanUp removes the column that Conversion adds.
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE ligvte DROP COLUMN fidelite;");
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // Adds fidelite as an integer column with default "0"; the two false flags are passed
            // through to SQLCreateColumn as they are.
            SQLCreateColumn("ligvte", "fidelite", "integer", "0", false, false);
        }
    }

    internal class CacheMembre_5_06 : ConversionTable
    {
        protected override string Table { get { return "cachemembre"; } }
        protected override decimal Version { get { return 5.06010m; } }
        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
            // CASCADE also drops any object that depends on cachemembre.
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TABLE cachemembre CASCADE;");
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            ExecuteSQLScript(ConversionTraitment, "V5.V5_06.CacheMembre_5_6.sql");
        }
    }

    internal class Article_5_07 : ConversionTable
    {
        protected override string Table { get { return "article"; } }
        protected override decimal Version { get { return 5.07000m; } }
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
            // Creating a unique index fails if article already holds duplicate (no_critmod,
            // no_magasin, no_libtaille) rows.
            SQLExecuteNoError("CREATE UNIQUE INDEX k_crit_mag_taille ON article USING btree (no_critmod, no_magasin, no_libtaille);");
        }
    }

    internal class PrixSolde_5_08 : ConversionTable
    {
        protected override string Table { get { return "prixsolde"; } }
        protected override decimal Version { get { return 5.08000m; } }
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
            // The key is "prixsolde" while the script is named after soldeprix; the step is not
            // run in a transaction.
            ExecuteSQLScript(ConversionTraitment, "V5.V5_08.soldeprix_5_8.sql");
        }
    }
}
