/*
 * Runs an embedded script for tauxtaxe. When _RepDaemon.IsTLR holds, it then checks each active
 * taxe of one pays for rates dated newDate. A single read of the rates, grouped by taxe, fills
 * three lists: taxes that need a 0.2 row, taxes that need a 0.1 row, and duplicate row ids. These
 * become insert and quarantine instructions sent in one RepJob through Operation. Cleanup drops
 * three triggers on tauxtaxe.
 */
using RepCommon;
using RepDaemon;
using RepGestionBase.Replication;
using RepGestionSQL;
using System;
using System.Collections.Generic;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.V3_04
{
    public class TauxTaxe_3_04 : ConversionTable
    {
        protected override string Table { get { return "tauxtaxe"; } }
        protected override decimal Version { get { return 3.0412M; } }

        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {
            //Suppression des triggers obleatoires non compatible avec ce format
            SQLExecuteNoError("DROP TRIGGER pbdatetaxe ON tauxtaxe;");
            SQLExecuteNoError("DROP TRIGGER pdatetaxe ON tauxtaxe;");
            SQLExecuteNoError("DROP TRIGGER pdatetaxeupdate ON tauxtaxe;");
        }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            ExecuteSQLScript(ConversionTraitment, "V3.V3_04.TauxTaxe_3_04.sql");


            // The rate checks run only when IsTLR is true; otherwise only the script runs before
            // progress is marked done.
            if (_RepDaemon.IsTLR)
            {
                string noPays = "";

                // The pays key is fixed in the query, and the reader sets noPays only if a row
                // comes back.
                SQLDirectReader f = new SQLDirectReader(_SqlConnection, "SELECT no_pays FROM pays WHERE no_pays = '1949696'");
                f.DatasTraitment += (SQLDirectReader Reader, SQLReaderResult SqlDataResult) =>
                {
                    if (SqlDataResult.DataReader.Read())
                    {
                        noPays = SqlDataResult.DataReader.GetString(0);
                    }
                };
                f.Execute(ConversionTraitment);

                // An empty noPays means no pays row was found: a warning is logged, progress is
                // completed and the rate checks are skipped.
                if (noPays == "")
                {
                    ConversionTraitment.Logs.Warning("Impossible de mettre à jour les TVA le pays France est introuvable");
                    Progress.Done++;
                    return;
                }

                // These flags record whether a 0.2 or 0.1 row dated newDate has been seen for the
                // taxe currently being read.
                bool tva20ok = false;
                bool tva10ok = false;

                System.Collections.Generic.List<string> taxe20toDo = new System.Collections.Generic.List<string>();
                System.Collections.Generic.List<string> taxe10toDo = new System.Collections.Generic.List<string>();

                string oldTaxe = "";

                DateTime newDate = new DateTime(2014, 1, 1);


                // Holds the no_tauxtaxe id of every 0.2 or 0.1 row dated newDate that comes after
                // the first row of the same rate within one taxe.
                List<Int64> doublon = new List<long>();

                // noPays is escaped by doubling its quotes before it goes into the literal. The
                // WHERE condition on t.no_pays keeps only rates whose taxe exists and belongs to
                // that pays, and both the rate row and the taxe row must be out of quarantine.
                SQLDirectReader r = new SQLDirectReader(_SqlConnection, string.Format(@"SELECT tt.taux, tt.no_taxe, tt.date, tt.no_tauxtaxe FROM tauxtaxe AS tt LEFT JOIN taxe AS t ON (tt.no_taxe = t.no_taxe) WHERE t.no_pays = '{0}' and tt.quarantaine = 0 and t.quarantaine = 0 ORDER BY tt.no_taxe", noPays.Replace("'", "''")));
                r.DatasTraitment += (SQLDirectReader Reader, SQLReaderResult SqlDataResult) =>
                {
                    while (SqlDataResult.DataReader.Read())
                    {
                        DateTime d = SqlDataResult.DataReader.GetDateTime(2);
                        double v = SqlDataResult.DataReader.GetDouble(0);
                        string n = SqlDataResult.DataReader.GetString(1);

                        // Rows arrive ordered by no_taxe, so a new value of n means a new taxe has
                        // started, and its flags start out false.
                        if (n != oldTaxe)
                        {
                            tva20ok = false;
                            tva10ok = false;
                        }

                        // A match needs the double read back to equal 0.2 exactly and the date to
                        // equal newDate, time included.
                        if (v == 0.2 && d == newDate)
                        {
                            // On a déjà rencontré une tva de 20%
                            if (tva20ok)
                            {
                                // Example: if taxe A has two 0.2 rows dated newDate, the first
                                // sets tva20ok, and the second finds it already set, so its id
                                // goes into doublon.
                                doublon.Add(SqlDataResult.DataReader.GetInt64(3));
                            }

                            tva20ok = true;
                            if (taxe20toDo.Contains(n))
                            {
                                taxe20toDo.Remove(n);
                            }
                        }
                        
                        if (v == 0.1 && d == newDate)
                        {
                            // On a déjà rencontré une tva de 10%
                            if (tva10ok)
                            {
                                doublon.Add(SqlDataResult.DataReader.GetInt64(3));
                            }

                            tva10ok = true;
                            if (taxe10toDo.Contains(n))
                            {
                                taxe10toDo.Remove(n);
                            }
                        }

                        // An old 19.6% rate queues the taxe for a 20% insert unless a 20% row was
                        // already read; if it comes later, the removal above undoes it. A taxe
                        // is queued at most once, even with several 19.6% rows.
                        if (v == 0.196)
                        {
                            if (!tva20ok && !taxe20toDo.Contains(n))
                            {
                                taxe20toDo.Add(n);
                            }
                        }
                        if (v == 0.07)
                        {
                            if (!tva10ok && !taxe10toDo.Contains(n))
                            {
                                taxe10toDo.Add(n);
                            }
                        }

                        oldTaxe = n;
                    }
                };
                r.Execute(ConversionTraitment);

                // Each queued taxe gets one tauxtaxe insert dated newDate with rate 0.2 or 0.1;
                // the date is formatted through StringSQL.FormatSQLDate.
                Instructions insts = new Instructions();
                if (taxe20toDo.Count > 0)
                {
                    foreach (string n in taxe20toDo)
                    {
                        insts.Add(new InstructionInsert("tauxtaxe", new Field("no_taxe", n),
                                                                    new Field("date", StringSQL.FormatSQLDate(newDate)),
                                                                    new Field("taux", 0.2)));
                    }
                }

                if (taxe10toDo.Count > 0)
                {
                    foreach (string n in taxe10toDo)
                    {
                        insts.Add(new InstructionInsert("tauxtaxe", new Field("no_taxe", n),
                                                                    new Field("date", StringSQL.FormatSQLDate(newDate)),
                                                                    new Field("taux", 0.1)));
                    }
                }

                // Duplicate rows are not deleted directly; each gets a quarantine instruction of
                // type suppression.
                if (doublon.Count > 0)
                {
                    foreach (long d in doublon)
                    {
                        insts.Add(new InstructionQuarantaine("tauxtaxe", d.ToString(), RepCommon.TypeQuarantaine.suppression));
                    }
                }

                // No job runs when nothing was queued. Otherwise all inserts and quarantines go as
                // one RepJob, run with the environment from _RepDaemon.CreateEnvironment and this
                // connection.
                if (insts.Count > 0)
                {
                    new Operation(new RepJob(insts)).TraitementOperation(ConversionTraitment, _RepDaemon.CreateEnvironment(), _SqlConnection);
                }

            }
            // Both the IsTLR and the non-IsTLR paths end here with the single unit of progress
            // marked done.
            Progress.Done++;

        }
    }
}
