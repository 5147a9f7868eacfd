/*
 * Database schema and data upgrade steps, each a ConversionTable subclass that names a table key
 * and a decimal version. Each step also states whether it wants a transaction and whether it is
 * delayed, and Conversion does the work. Most steps run DDL or a bundled SQL script through the
 * base class helpers. definitions_5_02 moves analysis elements from mr_element into definitions,
 * then drops the old tables. The mvtdet steps rebuild stored quantities and subtypes with batched
 * UpdateDif runs, but only when IsTLR is set. Several steps also override CleanUp to drop what
 * their Conversion creates.
 */
using System;
using System.IO;
using RepClient;
using RepCommon;
using RepGestionSQL;
using RepMetier;
using RepGestionBase;
using logger;
using System.Text;
using TemplateObjet;
using Npgsql;
using System.Data.SqlClient;
using norteRo.Metier.BaseSetup;
using ManagedReports.Elements;
using ManagedReports.Params;
using IOLicence;
using ManagedReports;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    internal class definitions_5_02 : ConversionTable
    {
        /// <summary>
        /// definitions_5_01, Definitions_5_00 and this class all use the key "definitions" with
        /// different versions; 5.033 makes this the last of the three.
        /// </summary>
        protected override string Table { get { return "definitions"; } }
        protected override decimal Version { get { return 5.033m; } }
        protected override bool DoTransaction()
        {
            // Returns false, unlike definitions_5_01, which returns true while running the same
            // constraint statements.
            return false;
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // DEFAULT 0 lets the NOT NULL rule apply to rows already in definitions, which all get
            // protected = 0.
            SQLExecuteNoError("ALTER TABLE definitions ADD COLUMN protected INTEGER NOT NULL DEFAULT 0");

            // The foreign key is dropped and re-created with ON UPDATE CASCADE and ON DELETE
            // CASCADE. A new no_profil in profil then carries into definitions, and deleting a
            // profil row deletes its definitions.
            SQLExecuteNoError("ALTER TABLE definitions DROP CONSTRAINT definitions_no_profil_fkey;");
            SQLExecuteNoError("ALTER TABLE definitions ADD CONSTRAINT definitions_no_profil_fkey FOREIGN KEY (no_profil) REFERENCES profil(no_profil) MATCH SIMPLE ON UPDATE CASCADE ON DELETE CASCADE ");

            // Starts true and only becomes false when the probe query below throws. It controls
            // both the migration and the final DROP TABLE statements.
            bool elementExiste = true;
            using (ContexteReplicateur ctx = new ContexteReplicateur(ConversionTraitment, _RepDaemon.CreateEnvironment(), _SqlConnection))
            {
                try
                {
                    // The query is only a probe for the table, and the empty callback ignores the
                    // rows. Any exception, not just a missing table, counts as "no mr_element".
                    ctx.SQLReader("SELECT * FROM mr_element", delegate (SQLDirectReader src, SQLReaderResult result) { });
                }
                catch (Exception ex)
                {
                    elementExiste = false;
                }

                // Migration needs both IsTLR and the table. The DROP at the end depends only on
                // the table, so without IsTLR the old rows are dropped without being migrated.
                if(_RepDaemon.IsTLR && elementExiste)
                {
                    EMElement elt = null;
                    // Each pass reads at most one row with quarantaine = 0, converts it and
                    // deletes it, so the next pass's LIMIT 1 picks a different row. The loop stops
                    // when a pass leaves elt null. That happens when no row is left, when the XML
                    // does not parse, or when type_element is neither 0 nor 1.
                    do
                    {
                        // On en convertit un par un
                        elt = null;
                        // The row key is kept apart from the parsed element so the DELETE targets
                        // the source row even if the element's UID differs from it.
                        var oldNoElt = "";
                        ctx.SQLReader("SELECT no_mr_element, type_element, xml_def FROM mr_element WHERE quarantaine = 0 LIMIT 1", delegate (SQLDirectReader src, SQLReaderResult result)
                        {
                            while (result.DataReader.Read())
                            {
                                try
                                {
                                    // On passe par UID pour être sûr que y'a pas de problèmes d'UID existante
                                    oldNoElt = result.DataReader.GetString(0);

                                    // type_element 0 is read as an EMSQLElement and 1 as an
                                    // EMOperationElement. Any other value leaves elt null, which
                                    // ends the loop.
                                    if (result.DataReader.GetInt32(1) == 0)
                                        elt = EMSQLElement.FromXml(result.DataReader.GetString(2));
                                    else if (result.DataReader.GetInt32(1) == 1)
                                        elt = EMOperationElement.FromXml(result.DataReader.GetString(2));
                                }
                                catch (Exception e)
                                {
                                    // Parse errors are only logged. elt stays null, so the row is
                                    // neither migrated nor deleted.
                                    ctx.Logs.Warning(e);
                                }
                            }
                        });

                        // The delete of the source row sits inside this block, so a row is only
                        // removed after its element was parsed.
                        if (elt != null)
                        {
                            // on migre la définition
                            using (ctx.Doing("Migration brique d'analyse {0}", elt.Title.Translate()))
                            {
                                // The definition is looked up by the element's UID. It is only
                                // filled when IsCreation reports it as new, so an existing
                                // definition keeps its content while its mr_element row is still
                                // deleted.
                                var def = MetierDefinitions.LoadFromDefinitions(ctx, elt.UID);
                                if (def == null || def.IsCreation())
                                {
                                    var xml = elt.ExportToXml();
                                    // The file descriptor is worked out from the same exported XML
                                    // that is stored as the definition body.
                                    def.SetDefinitionsFileDescriptor(MetierDefinitions.ResolveFileDescription(xml));
                                    def.SetDefinitionsDef(xml);

                                    def.SetDefinitionsEnabled(true);
                                    // After saving, the matching mr_element row is deleted by its
                                    // key, with single quotes doubled: a key a'b is sent as
                                    // 'a''b'.
                                    def.Sauvegarde(ctx);
                                }

                                // Puis on supprime l'élément correspondant

                                ctx.SQLReader(string.Format("DELETE FROM mr_element WHERE no_mr_element = '{0}'", (oldNoElt ?? "").Replace("'", "''")), delegate (SQLDirectReader src, SQLReaderResult result) {
                                });
                            }
                        }
                    } while (elt != null);


                    // Recharge les elements anciens sql et les migre dans les defs
                    EMElementLibrary.CreateFromBdd(ctx, true);

                    // Remet les definitions de propriétés dans les éditions

                    var eds = MetierDefinitions.ListFiles(ctx, null, MetierDefinitions.Category.Editions, false, null, new[] { "" });
                    Progress.Todo = eds.Length;

                    foreach (var ed in eds)
                    {
                        try
                        {
                            // Each edition definition's XML is read back as an EMEdition. A null
                            // result skips the edition, but it is still counted.
                            var def = MetierDefinitions.LoadFromDefinitions(ctx, ed.UID);
                            var edition = SerializableXml<EMEdition>.LoadFromXML(def.GetDefinitionsDef());

                            if (edition != null)
                            {
                                    // A ManagedReport is built only to carry the edition as its
                                    // parameters so GuessSelector can work out a selector, which
                                    // is then saved on the definition.
                                    var mr = new ManagedReport(ctx, null, null);
                                    mr.Parametres = edition;
                                    def.SetDefinitionsSelector(mr.GuessSelector(ctx));
                                    def.Sauvegarde(ctx);

                            }
                        }
                        catch { }
                        // The empty catch above keeps one bad edition from stopping the others,
                        // and this line still counts it as done.
                        Progress.Done++;
                    }
                }
            }

            // mr_element_right is dropped before mr_element and errors are ignored for it, while
            // the mr_element drop goes through SQLExecute.
            if (elementExiste)
            {
                SQLExecuteNoError("DROP TABLE mr_element_right");
                SQLExecute("DROP TABLE mr_element");
            }
        }
    }

    internal class definitions_5_01 : ConversionTable
    {
        protected override string Table { get { return "definitions"; } }
        /// <summary>
        /// Same constraint work as definitions_5_02 but in a transaction and at version 5.0101; it
        /// does not add the protected column.
        /// </summary>
        protected override decimal Version { get { return 5.0101m; } }
        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            SQLExecuteNoError("ALTER TABLE definitions DROP CONSTRAINT definitions_no_profil_fkey;");
            SQLExecuteNoError("ALTER TABLE definitions ADD CONSTRAINT definitions_no_profil_fkey FOREIGN KEY (no_profil) REFERENCES profil(no_profil) MATCH SIMPLE ON UPDATE CASCADE ON DELETE CASCADE ");
        }

    }
    
    internal class Facture_5_00 : ConversionTable
    {
        protected override string Table { get { return "Facture"; } }
        /// <summary>
        /// The key is "Facture" with a capital F, while other steps use lower-case table names.
        /// </summary>
        protected override decimal Version { get { return 5.020m; } }
        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // Runs two scripts from different version folders, V3 first and then V4. This is one
            // of the few steps here that raises Progress.Done.
            ExecuteSQLScript(ConversionTraitment, "V3.Pegase.Facture_4_0.sql");
            ExecuteSQLScript(ConversionTraitment, "V4.V4_04.Facture_4_04.sql");

            Progress.Done++;
        }
    }

    internal class mvtdet_5_00_3 : ConversionTable
    {
        /// <summary>
        /// The keys under "dif." name update passes, not plain tables; three of them share the
        /// mvtdet stem.
        /// </summary>
        protected override string Table { get { return "dif.mvtdet3"; } }
        protected override decimal Version { get { return 5.030m; } }
        protected override bool DoTransaction()
        {
            return false;
        }

        /// <summary>
        /// Returns true, unlike most steps here. All three dif.mvtdet steps and dif.detvte do the
        /// same.
        /// </summary>
        public override bool DoDelayed()
        {
            return true;
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            // Only sets the progress total; it has no other effect.
            Progress.Todo = 1;

        }
    }
    internal class mvtdet_5_00_1 : ConversionTable
    {
        protected override string Table { get { return "dif.mvtdet1"; } }
        protected override decimal Version { get { return 5.030m; } }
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
                //QCIP
                var upt3 = new UpdateDif("no_article", "article",
                    "article WHERE no_article IN(SELECT distinct no_article FROM mvtdet WHERE t_typeent = x'20'::integer)",
                    new UpdateDifValeur[] {  new UpdateDifValeur("qcip", "COALESCE((SELECT SUM(qt_cde - qt_mvtcde - qt_a) FROM mvtdet WHERE mvtdet.no_article = article.no_article AND mvtdet.t_typeent = x'20'::integer), 0)", true),
                                                        new UpdateDifValeur("qcim", "COALESCE((SELECT SUM(qt_cde - qt_a - qt_mvtcde) FROM mvtdet LEFT JOIN mvtlig USING(no_mvtlig) LEFT JOIN mvtmagasin USING(no_mvtmagasin)\r\nLEFT JOIN article AS a USING(no_article) WHERE qt_cde - qt_a - qt_mvtcde > 0 AND t_typeent = x'20'::integer AND mvtmagasin.no_magasinlien = article.no_magasin AND a.no_libtaille = article.no_libtaille\r\nAND a.no_critmod = article.no_critmod), 0) ", true) },
                    "no_magasin");
                // qcip is set per article to the sum of qt_cde - qt_mvtcde - qt_a over its mvtdet
                // rows of one t_typeent. For example, qt_cde 10, qt_mvtcde 4 and qt_a 1 add 5.
                // qcim sums only positive remainders of movements whose no_magasinlien is the
                // article's store and whose article shares no_libtaille and no_critmod. COALESCE
                // turns an empty sum into 0.
                upt3.Traitement(GetContexteMetier(ConversionTraitment));

            }
        }
    }
    internal class mvtdet_5_00_2 : ConversionTable
    {
        protected override string Table { get { return "dif.mvtdet2"; } }
        protected override decimal Version { get { return 5.033m; } }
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
                // Caps detail rows of non-cancelled movements where qt_mvtcde exceeds qt_cde. For
                // example, qt_cde 5 with qt_mvtcde 7 sets both qt_mvtcde and qt_mvt to 5.
                var upmvtdet = new UpdateDif("no_mvtdet", "mvtdet",
                    "mvtdet as d LEFT JOIN mvtlig USING(no_mvtlig) LEFT JOIN mvtmagasin USING(no_mvtmagasin) WHERE d.qt_cde < d.qt_mvtcde and annulation = false",
                    new UpdateDifValeur[] {
                   new UpdateDifValeur("d.qt_mvtcde", "d.qt_cde", true),
                    new UpdateDifValeur("d.qt_mvt", "d.qt_cde", true),
                   },
                    "no_magasin");
                upmvtdet.Traitement(GetContexteMetier(ConversionTraitment));

                // Rebuilds soustype so its high 16 bits hold typeent and its low 16 bits keep
                // their value. For example, typeent 2 and soustype 5 give 2*65536 + 5 = 131077.
                // Rows already in that form are not selected.
                var upmvtmagasinsoustype = new UpdateDif("no_mvtmagasin", "mvtmagasin",
                    "mvtmagasin WHERE soustype <> (typeent << 16) + (soustype & 65535)",
                    new UpdateDifValeur[] {
                    new UpdateDifValeur("soustype", "(typeent << 16) + (soustype & 65535)", true),
                },
                    "no_magasin");
                upmvtmagasinsoustype.Traitement(GetContexteMetier(ConversionTraitment));

                // Copies the movement's soustype into each detail's t_soustype. It runs after the
                // pass above so details pick up the rebuilt values.
                var upmvtdetsoustype = new UpdateDif("no_mvtdet", "mvtdet",
                    "mvtdet as d\r\nLEFT JOIN mvtlig USING(no_mvtlig)\r\nLEFT JOIN mvtmagasin as mm USING(no_mvtmagasin)\r\nWHERE d.t_soustype <> mm.soustype",
                    new UpdateDifValeur[] {
                    new UpdateDifValeur("d.t_soustype", "mm.soustype", true),
                },
                    "no_magasin");
                upmvtdetsoustype.Traitement(GetContexteMetier(ConversionTraitment));

                // Selects even qt_cde rows of two t_soustype values that match a cancelled
                // movement's detail. The match needs the same article, t_typeent and t_datevaleur,
                // and that detail's qt_mvt must equal -qt_cde/2. For example, qt_cde -8 matches
                // qt_mvt 4. qt_cde and qt_mvt are then both set to qt_mvt / 2, and qt_mvtcde is
                // halved.
                var upArt1 = new UpdateDif("no_mvtdet", "mvtdet",
                    "mvtdet LEFT JOIN mvtlig USING(no_mvtlig)\r\nLEFT JOIN mvtmagasin as mm USING(no_mvtmagasin) \r\nWHERE (qt_cde & 1 = 0) and (t_soustype = 8454143 or t_soustype = 4259839) and  (\r\nSELECT count(*) \r\nFROM mvtmagasin as mm \r\nLEFT JOIN mvtlig USING(no_mvtmagasin) \r\nLEFT JOIN mvtdet as d USING(no_mvtlig) \r\nWHERE d.qt_mvt <> 0 and (-mvtdet.qt_cde) = d.qt_mvt * 2 and d.no_article = mvtdet.no_article and d.t_typeent = mvtdet.t_typeent and mm.annulation and mvtdet.t_datevaleur = d.t_datevaleur) > 0",
                    new UpdateDifValeur[] {
                   new UpdateDifValeur("qt_cde", "qt_mvt / 2", true),
                    new UpdateDifValeur("qt_mvt", "qt_mvt / 2", true),
                    new UpdateDifValeur("qt_mvtcde", "qt_mvtcde / 2", true),
                   },
                    "no_magasin");
                upArt1.Traitement(GetContexteMetier(ConversionTraitment));

                // Computes QTraRep and QTraEm like qcip and qcim above, but for a different
                // t_typeent and only over movements with maj = 1. It runs after the halving pass,
                // so the sums use the corrected quantities.
                var upArt2 = new UpdateDif("no_article", "article",
                    "article WHERE no_article IN(SELECT distinct no_article FROM mvtdet WHERE t_typeent = x'80'::integer or t_typeent = x'40'::integer)",
                    new UpdateDifValeur[] {  new UpdateDifValeur("QTraRep", "COALESCE((SELECT SUM(qt_cde - qt_mvtcde - qt_a) FROM mvtdet LEFT JOIN mvtlig USING(no_mvtlig) LEFT JOIN  mvtmagasin as mm USING(no_mvtmagasin) WHERE mvtdet.no_article = article.no_article AND mvtdet.t_typeent = x'80'::integer AND mm.maj = 1), 0)", true),
                                                          new UpdateDifValeur("QTraEm", "COALESCE((SELECT SUM(qt_cde - qt_a - qt_mvtcde) FROM mvtdet LEFT JOIN mvtlig USING(no_mvtlig) LEFT JOIN mvtmagasin as mm USING(no_mvtmagasin)\r\nLEFT JOIN article AS a USING(no_article) WHERE qt_cde - qt_a - qt_mvtcde > 0 AND mm.maj = 1 AND t_typeent = x'80'::integer AND mm.no_magasinlien = article.no_magasin AND a.no_libtaille = article.no_libtaille\r\nAND a.no_critmod = article.no_critmod), 0)", true) },
                    "no_magasin");
                upArt2.Traitement(GetContexteMetier(ConversionTraitment));
            }
        }
    }

    internal class Contraintes_5_00 : ConversionTable
    {
        protected override string Table { get { return "Contraintes"; } }
        protected override decimal Version { get { return 5.003m; } }
        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
            // CleanUp drops the three foreign keys on facture and mvtmagasinfacture, while
            // Conversion only runs the script.
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE facture DROP CONSTRAINT facture_last_fkey;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE facture DROP CONSTRAINT facture_new_fkey;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE mvtmagasinfacture DROP CONSTRAINT mvtmagasinfacture_fkey_facture;");
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            ExecuteSQLScript(ConversionTraitment, "V5.V5_00.Contraintes_5_00.sql");
        }
    }

    internal class AppExterne_5_00 : ConversionTable
    {
        protected override string Table { get { return "app_externe"; } }
        protected override decimal Version { get { return 5.002m; } }
        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
            // CleanUp drops the whole app_externe table, rows included, and it does not go through
            // SQLExecuteCleanUp like other CleanUp bodies.
            SQLExecuteNoError("DROP TABLE app_externe");
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            ExecuteSQLScript(ConversionTraitment, "V5.V5_00.AppExterne_5_00.sql");
        }
    }


    internal class soldeentete_5_00 : ConversionTable
    {
        protected override string Table { get { return "soldeentete"; } }
        protected override decimal Version { get { return 5.000m; } }
        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            
            // Tries to widen code to 50 characters first, and falls back to 250 if that call
            // throws.
            try {
                SQLExecuteNoError("ALTER TABLE soldeentete  ALTER COLUMN code TYPE character varying(50); ");
            }
            catch {
                SQLExecuteNoError("ALTER TABLE soldeentete  ALTER COLUMN code TYPE character varying(250); ");
            }
        }
    }

    internal class entinvbar_5_00 : ConversionTable
    {
        protected override string Table { get { return "entinvbar"; } }
        protected override decimal Version { get { return 5.001m; } }
        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            SQLExecuteNoError("ALTER TABLE entinvbar ALTER COLUMN libelle TYPE character varying(127);");
        }
    }

    internal class Maj_5_00 : ConversionTable
    {
        protected override string Table { get { return "maj"; } }
        protected override decimal Version { get { return 5.001m; } }
        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // ZonePath is joined with no separator, so the paths resolve only when ZonePath ends
            // with one. Each matching archive in updates goes through PrepareACLForUpdate.
            foreach (var f in Directory.GetFiles(_RepDaemon.Config.ZonePath + "updates", "polaris_5*.zip"))
            {
                GestionMiseAJour.PrepareACLForUpdate(f);
            }
            // The zone has no next-update folder until an update is staged there.
            if (Directory.Exists(_RepDaemon.Config.ZonePath + "next-update"))
            foreach (var f in Directory.GetFiles(_RepDaemon.Config.ZonePath + "next-update", "polaris_5*.zip"))
            {
                GestionMiseAJour.PrepareACLForUpdate(f);
            }
        }
    }
    internal class Definitions_5_00 : ConversionTable
    {
        protected override string Table { get { return "definitions"; } }
        protected override decimal Version { get { return 5.031m; } }
        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            // Only sets the progress total; at 5.031 it sits between the other two definitions
            // steps.
            Progress.Todo = 1;

            
        }
    }

    internal class ClaviersTactiles_5_01 : ConversionTable
    {
        protected override string Table { get { return "clavierstactiles"; } }
        protected override decimal Version { get { return 5.0100m; } }
        protected override bool DoTransaction()
        {
            return true;
        }

        /// <summary>
        /// Empty CleanUp, so only the script in Conversion has any effect.
        /// </summary>
        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            ExecuteSQLScript(ConversionTraitment, "V5.V5_01.clavierstactiles_5_1.sql");
        }
    }

}
