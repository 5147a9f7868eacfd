/*
 * Moves attachment contents into the ressource table, and only on a daemon where IsTLR is true. It
 * empties ressource, then reads piece_jointe in pages of 50 rows ordered by no_piece_jointe. For
 * each page it saves one ressource header per attachment, named "pj-" plus its id, and then
 * streams that attachment's base64 chunks from piece_jointe_data, decoded and in ascending ordre,
 * into the matching resource. Paging stops at the first page that returns no rows.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using logger;
using RepDaemon.Utilitaires;
using Npgsql;
using TemplateObjet;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using norroZo.Utilitaire;
using InfosReaders;
using RepCommon;
using EmbeddedHttpServer.Core;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    /// <summary>
    /// Conversion de la table des pièces jointes
    /// </summary>
    class piece_jointe_4_05 : ConversionTable
    {
        protected override string Table
        {
            get { return "piece_jointe"; }
        }

        protected override decimal Version
        {
            get { return 4.05120m; }
        }

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ConversionTable.ProgressConversion Progress)
        {
            // Progress counts the whole conversion as one unit, and it is marked done even when
            // the daemon is not a TLR and nothing is copied.
            Progress.Todo = 1;
            if (_RepDaemon.IsTLR)
            {
                SqlDirectConnection __direct = new SqlDirectConnection(_RepDaemon.SqlPool, _SqlConnection);
                // Every existing resource is deleted first, so the later lookup by name finds the
                // headers inserted by this pass.
                SQLDirectReader.QuickSql(ConversionTraitment, __direct, "DELETE FROM ressource" );

                bool ContinueTransfert = false;
                // The offset grows by the number of rows read. With 123 attachments the pages
                // start at 0, 50 and 100, and the fourth page at 123 is empty, which ends the
                // loop.
                int offset = 0;
                while (!ContinueTransfert)
                {
                    // The ids are queued in the same order as their insert instructions, so the
                    // data pass below follows the header order.
                    Queue<string> pj = new Queue<string>();
                    Instructions inst = new Instructions();
                    using (var log = ConversionTraitment.Logs.Do("Sélection des pièces jointes"))
                    {
                        (new SQLDirectReader(_SqlConnection, String.Format(@"SELECT no_piece_jointe, type, size, md5, quarantaine FROM piece_jointe ORDER BY no_piece_jointe LIMIT 50 OFFSET {0}", offset))).OnData(delegate(SQLDirectReader reader, SQLReaderResult results)
                        {
                            while (results.DataReader.Read())
                            {
                                string id = results.DataReader.GetString(0);
                                // The type column is read as a file extension to derive the MIME
                                // type, and size must be readable as a 64-bit integer.
                                inst.Add(new InstructionInsert("ressource",
                                    new Field("name", "pj-" + id),
                                    new Field("mimetype", HttpResource.GetContentTypeFromFileExtension(results.DataReader.GetString(1))),
                                    new Field("size", results.DataReader.GetInt64(2)),
                                    new Field("md5", results.DataReader.GetString(3))
                                ));
                                pj.Enqueue(id);
                            }
                        }).Execute(ConversionTraitment);
                    }

                    if (inst.Count > 0)
                    {
                        using (var log = ConversionTraitment.Logs.Do("Sauvegarde des entêtes pièces jointes"))
                        {
                            // The headers are saved before any data is written, because the stream
                            // opened below finds its resource by the "pj-" name.
                            Operation Opp = new Operation(new RepJob(inst));
                            Opp.TraitementOperation(ConversionTraitment, _RepDaemon.CreateEnvironment(), _SqlConnection);
                        }

                        using (var log = ConversionTraitment.Logs.Do("Déplacement des données de PJ"))
                        {
                            while (pj.Count > 0)
                            {
                                string no_piece_jointe = pj.Dequeue();
                                // Single quotes are doubled because the id is placed inside a
                                // quoted SQL literal.
                                string no_piece_jointe_sql = no_piece_jointe.Replace("'", "''");
                                // Only the chunk numbers are collected here. Each chunk is then
                                // fetched by its own query, so only one decoded chunk is held in
                                // memory at a time.
                                Queue<int> ordres = new Queue<int>();
                                (new SQLDirectReader(_SqlConnection, String.Format("SELECT ordre FROM piece_jointe_data WHERE no_piece_jointe = '{0}' ORDER BY ordre ASC", no_piece_jointe_sql))).OnData(delegate(SQLDirectReader reader, SQLReaderResult results)
                                {
                                    while (results.DataReader.Read())
                                    {
                                        ordres.Enqueue(results.DataReader.GetInt32(0));
                                    }
                                }).Execute(ConversionTraitment);

                                // The first resource returned by the name search receives all of
                                // this attachment's chunks, written one after another.
                                using (System.IO.Stream fs = SqlResourceStream.__OpenWrite(ConversionTraitment, __direct, SqlResourceStream.SearchByName(ConversionTraitment, __direct, "pj-" + no_piece_jointe)[0], 256 * 1000))
                                {
                                    while (ordres.Count > 0)
                                    {
                                        byte[] buffer = null;

                                        (new SQLDirectReader(_SqlConnection, String.Format("SELECT data FROM piece_jointe_data WHERE no_piece_jointe = '{0}' AND ordre = {1}", no_piece_jointe_sql, ordres.Dequeue()))).OnData(delegate(SQLDirectReader reader, SQLReaderResult results)
                                        {
                                            while (results.DataReader.Read())
                                            {
                                                // If a query returns several rows, the last one
                                                // overwrites the buffer.
                                                buffer = Convert.FromBase64String(results.DataReader.GetString(0));
                                            }
                                        }).Execute(ConversionTraitment);

                                        // A chunk whose query returns no row is skipped without
                                        // writing anything.
                                        if (buffer != null)
                                            fs.Write(buffer, 0, buffer.Length);
                                    }
                                }
                            }
                        }

                        // The next pass reads the following attachments.
                        offset += inst.Count;
                    }
                    else
                        ContinueTransfert = true;
                }
            }
            Progress.Done += 1;
        }
    }
}
