/*
 * Declares several table converters for the 3.0x versions, each naming a table and a decimal
 * version and counting a single progress step. Most of them just run an embedded SQL script.
 * remisebanque_3_030 and rayon_3_030 rebuild foreign keys with ON UPDATE and ON DELETE CASCADE
 * through direct SQL, with the remisebanque CleanUp preparing data for the constraint its
 * Conversion adds. si_site_3_005 fills in missing cards on sales lines by reading order numbers
 * out of the line labels.
 */
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3_0
{
    class si_site_3_022 : ConversionTable
    {
        protected override string Table
        {
            get { return "si_site"; }
        }

        protected override decimal Version
        {
            get { return 3.022m; }
        }

        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // A single step: the embedded script V3.V3_02.si_site_3_022.sql holds the whole
            // change.
            ExecuteSQLScript(ConversionTraitment, "V3.V3_02.si_site_3_022.sql");

            Progress.Done++;
        }
    }

    /// <summary>
    /// Version 3.020 counterpart of si_site_3_022, running si_site_3_020.sql from the same V3_02
    /// folder.
    /// </summary>
    class si_site_3_020 : ConversionTable
    {
        protected override string Table
        {
            get { return "si_site"; }
        }

        protected override decimal Version
        {
            get { return 3.020m; }
        }

        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            ExecuteSQLScript(ConversionTraitment, "V3.V3_02.si_site_3_020.sql");

            Progress.Done++;
        }
    }

    /// <summary>
    /// Pas dans le scripts car c'est pas throw => utilisation de ExecuteSQLNoError
    /// </summary>
    class remisebanque_3_030 : ConversionTable
    {
        protected override string Table
        {
            get { return "remisebanque"; }
        }

        protected override decimal Version
        {
            get { return 3.030m;}
        }

        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
            // The base cleanup runs first, then the two statements below through
            // SQLExecuteNoError.
            base.CleanUp(CleanUpTraitment);

            // Removes the rows whose no_modreg has no modreg row, since such rows would make the
            // foreign key added in Conversion fail.
            SQLExecuteNoError("DELETE FROM remisebanque WHERE no_modreg NOT IN (SELECT no_modreg FROM modreg)");
            // Drops any existing constraint of that name so that the ADD CONSTRAINT in Conversion
            // does not clash with it.
            SQLExecuteNoError("ALTER TABLE remisebanque DROP CONSTRAINT remisebanque_no_modreg_fkey");
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // With ON DELETE CASCADE, deleting a modreg row removes its remisebanque rows, and ON
            // UPDATE CASCADE carries changes of no_modreg over to them.
            SQLExecute("ALTER TABLE remisebanque ADD CONSTRAINT remisebanque_no_modreg_fkey FOREIGN KEY (no_modreg) REFERENCES modreg (no_modreg) MATCH SIMPLE ON UPDATE CASCADE ON DELETE CASCADE");

            Progress.Done++;
        }
    }

    class rayon_3_030 : ConversionTable
    {
        protected override string Table
        {
            get { return "rayon"; }
        }

        protected override decimal Version
        {
            get { return 3.030m;}
        }

        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // Both foreign keys are dropped and recreated with CASCADE. Deleting a rayon then
            // removes its famille rows and, through them, their sous_famille rows.
            SQLExecute("ALTER TABLE famille DROP CONSTRAINT famille_no_rayon_fkey");
            SQLExecute("ALTER TABLE sous_famille DROP CONSTRAINT sous_famille_no_famille_fkey;");
            SQLExecute("ALTER TABLE sous_famille ADD CONSTRAINT sous_famille_no_famille_fkey FOREIGN KEY (no_famille) REFERENCES famille (no_famille) MATCH SIMPLE  ON UPDATE CASCADE ON DELETE CASCADE;");
            SQLExecute("ALTER TABLE famille ADD CONSTRAINT famille_no_rayon_fkey FOREIGN KEY (no_rayon) REFERENCES rayon (no_rayon) MATCH SIMPLE  ON UPDATE CASCADE ON DELETE CASCADE;");

            Progress.Done++;
        }
    }
    
    /// <summary>
    /// Fills in no_carte on sales lines of the local shop and till whose label marks a deposit or a
    /// shipment of an internet order. The card is looked up from the member who placed that order.
    /// </summary>
    [System.Obsolete]
    class si_site_3_005 : ConversionTable
    {
        protected override string Table
        {
            get { return "si_site"; }
        }

        protected override decimal Version
        {
            get { return 3.0053m;}
        }

        protected override bool DoTransaction()
        {
            return false;
        }

        /// <summary>
        /// Overrides CleanUp without calling base.CleanUp, so no cleanup runs for this converter;
        /// si_site_3_004 does the same.
        /// </summary>
        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
            //Pas de nettoyage sur le si_site 
            return;
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // All repair work happens only when _RepDaemon.IsBELLEVIO is true; otherwise the step
            // is simply counted as done.
            if (_RepDaemon.IsBELLEVIO)
            {
                string no_typecarte = "";
                string no_magasin = "";
                string caisse = "";

                // Each row read overwrites the three values, so the last non-quarantined si_site
                // row read is the one used.
                RepGestionSQL.SQLDirectReader dtw = new RepGestionSQL.SQLDirectReader(_SqlConnection, "SELECT no_typecarte, no_magasin, caisse FROM si_site WHERE quarantaine = 0");
                dtw.DatasTraitment += new RepGestionSQL.SQLDirectReader.DataTraitmentEventHandler(delegate(RepGestionSQL.SQLDirectReader Reader, RepGestionSQL.SQLReaderResult SqlDataResult) 
                {
                    while (SqlDataResult.DataReader.Read())
                    {
                        no_typecarte = SqlDataResult.DataReader.GetString(0);
                        no_magasin = SqlDataResult.DataReader.GetString(1);
                        caisse = SqlDataResult.DataReader.GetString(2);
                    }
                });
                dtw.Execute(ConversionTraitment);

                // An empty no_typecarte, which is the case when no row was read, skips the repair.
                if(no_typecarte != "")
                {
                    System.Collections.Generic.List<string> work = new System.Collections.Generic.List<string>();
                    RepGestionSQL.SQLDirectReader dt = new RepGestionSQL.SQLDirectReader(_SqlConnection, "SELECT m.no_membre FROM membre AS m LEFT JOIN carte AS c ON (c.no_membre = m.no_membre) WHERE c.no_carte IS NULL");
                    dt.DatasTraitment += new RepGestionSQL.SQLDirectReader.DataTraitmentEventHandler(delegate(RepGestionSQL.SQLDirectReader Reader, RepGestionSQL.SQLReaderResult SqlDataResult)
                    {
                        while (SqlDataResult.DataReader.Read())
                        {
                            work.Add(SqlDataResult.DataReader.GetString(0));
                        }
                    });
                    dt.Execute(ConversionTraitment);

                    RepGestionSQL.SQLDirectReader dt8 = new RepGestionSQL.SQLDirectReader(_SqlConnection);
                    dt8.RawTraitement += new RepGestionSQL.SQLDirectReader.RawTraitementEventHandler(delegate(RepGestionSQL.SQLDirectReader Reader)
                    {
                    });
                    dt8.Execute(ConversionTraitment);

                    //On parcours toutes les ventes sans cartes rattachées
                    work = new System.Collections.Generic.List<string>();
                    System.Collections.Generic.Dictionary<string, string> vtes = new System.Collections.Generic.Dictionary<string,string>();
                    // Selects the card-less sales lines of this no_magasin and caisse. Single
                    // quotes are doubled so the values stay inside the SQL string literals.
                    RepGestionSQL.SQLDirectReader dt2 = new RepGestionSQL.SQLDirectReader(_SqlConnection, string.Format("SELECT l.no_ligvte, l.libelle FROM ligvte AS l LEFT JOIN entvte AS e ON (e.no_entvte = l.no_entvte) WHERE e.no_magasin = '{0}' AND e.caisse = '{1}' AND no_carte IS NULL", no_magasin.Replace("'", "''"), caisse.Replace("'", "''")));
                    dt2.DatasTraitment += new RepGestionSQL.SQLDirectReader.DataTraitmentEventHandler(delegate(RepGestionSQL.SQLDirectReader Reader, RepGestionSQL.SQLReaderResult SqlDataResult)
                    {
                        while (SqlDataResult.DataReader.Read())
                        {
                            // Keyed by no_ligvte, with the line label as the value that gets
                            // parsed below.
                            vtes.Add(SqlDataResult.DataReader.GetString(0), SqlDataResult.DataReader.GetString(1));
                        }
                    });
                    dt2.Execute(ConversionTraitment);

                    // Each line is handled in its own try block, so a label that does not parse or
                    // a failing update is logged as a warning and the loop moves on.
                    foreach (System.Collections.Generic.KeyValuePair<string, string> vte in vtes)
                    {
                        try
                        {
                            string no_ent = "";
                            if (vte.Value.StartsWith("Acompte commande internet n°"))
                            {
                                // The +1 skips one character after the prefix, so the remaining
                                // text starts at the order number.
                                no_ent = vte.Value.Substring("Acompte commande internet n°".Length + 1);
                            }
                            else if (vte.Value.StartsWith("Expédition commande internet n°"))
                            {
                                no_ent = vte.Value.Substring("Expédition commande internet n°".Length + 1);
                            }

                            if (no_ent != "")
                            {
                                // The order number is split by position: the first two digits are
                                // added to 2000 for the year, the next four give ent, and the rest
                                // is shifted left by 14 bits and added to ent. Example: text
                                // 0700120005 gives year 2000 + 7, ent 12 and code (5 << 14) + 12 =
                                // 81932.
                                int no_entcdecli_year = 2000 + System.Convert.ToInt32(no_ent.Substring(0, 2));
                                int ent = System.Convert.ToInt32(no_ent.Substring(2, 4));
                                int no_entcdecli = (System.Convert.ToInt32(no_ent.Substring(6)) << 14) + ent;

                                string no_carte = "";
                                // Looks up the card of the member who placed the si_entcdecli
                                // order with that year and code. If several rows come back, the
                                // last one read wins; with no match, no_carte stays empty and the
                                // line is left unchanged.
                                RepGestionSQL.SQLDirectReader dt3 = new RepGestionSQL.SQLDirectReader(_SqlConnection, string.Format("SELECT c.no_carte FROM si_entcdecli AS e LEFT JOIN carte AS c ON (c.no_membre = e.no_membre) WHERE date_cde_year = {0} and code_ent = {1}", no_entcdecli_year, no_entcdecli));
                                dt3.DatasTraitment += new RepGestionSQL.SQLDirectReader.DataTraitmentEventHandler(delegate(RepGestionSQL.SQLDirectReader Reader, RepGestionSQL.SQLReaderResult SqlDataResult)
                                {
                                    while (SqlDataResult.DataReader.Read())
                                    {
                                        no_carte = SqlDataResult.DataReader.GetString(0);
                                    }
                                });
                                dt3.Execute(ConversionTraitment);

                                if (no_carte != "")
                                {
                                    //Correction de la ligne de vente indiquant l'acompte ou l'expédition de la commande internet
                                    ConversionTraitment.Logs.Info("Correction de la vente n°{0}", vte.Key);
                                    // The change is applied as a replication Operation holding one
                                    // InstructionUpdate, which sets no_carte on the ligvte row
                                    // identified by vte.Key, run with an environment from
                                    // _RepDaemon.CreateEnvironment.
                                    new RepGestionBase.Replication.Operation() { Instructions = { new RepGestionBase.Replication.InstructionUpdate("ligvte", new RepGestionBase.Replication.Field("no_carte", no_carte), vte.Key) } }.TraitementOperation(ConversionTraitment, _RepDaemon.CreateEnvironment(), _SqlConnection);
                                }
                            }
                        }
                        catch(System.Exception e)
                        {
                            ConversionTraitment.Logs.Warning(e);
                        }
                    }
                }
            }

            Progress.Done++;
        }
    }

    class si_site_3_004 : ConversionTable
    {
        protected override string Table
        {
            get { return "si_site"; }
        }

        protected override decimal Version
        {
            get { return 3.0041m;}
        }

        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
            //Pas de nettoyage sur le si_site 
            return;
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // This script is read from the V3_0 folder, unlike the V3_02 scripts used by the 3.02x
            // converters above.
            ExecuteSQLScript(ConversionTraitment, "V3.V3_0.si_site_3_004.sql");
            
            Progress.Done++;
        }
    }
}
