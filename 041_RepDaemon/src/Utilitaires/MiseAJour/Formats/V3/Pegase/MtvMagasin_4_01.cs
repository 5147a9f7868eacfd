/*
 * Runs a stock-minimum SQL script, and when _RepDaemon.IsBELLEVIO is set, moves the rows of
 * enttra, ligtra and dettra into mvtent, mvtmagasin, mvtlig and mvtdet. It then drops the three
 * tables whether the move ran or not. Conversion gathers every enttra id first and passes each one
 * to ConverteEnttra. ConverteEnttra reads the header, its lines in code_ligne order, and the
 * detail rows of each line, and writes the new rows through the CreateNo… helpers. Those helpers
 * make new keys from instance counters that each advance by 16384 per row, not from values read
 * back from the database. The per-collection code dictionaries and the ligmulti counter also live
 * on the instance, so their values carry over from one header to the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TemplateObjet;
using norteRo.Metier.Mouvement;
using RepCommon;
using RepGestionSQL;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class MtvMagasin_4_01 : ConversionTable
    {
        /// <summary>
        /// Table name this conversion is registered under; rows are also written to mvtent, mvtlig
        /// and mvtdet.
        /// </summary>
        protected override String Table { get { return "mvtmagasin"; } }

        /// <summary>
        /// IPSREV ACTUEL = 40.0.1.9019
        /// Que l'on considere comme la version 4.0.1.9019
        /// </summary>
        protected override decimal Version { get { return new decimal(401901, 0, 0, false, 5); } }

        protected override bool DoTransaction()
        {
            return true;
        }

        /// <summary>
        /// Left empty: this conversion has no clean-up statements of its own.
        /// </summary>
        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            // Starts at one unit; it is replaced by the header count once the enttra ids are
            // known.
            Progress.Todo = 1;

            #region Traitement par sql

            ExecuteSQLScript(ConversionTraitment, "V4.V4_03._sp_stockmini_article_4_03.sql");

            #endregion

            //Si on est en Ticket cache, on aura une DB avec enttra, ligtra, dettra
            if (_RepDaemon.IsBELLEVIO)
            {
                try
                {
                    //quarantaine dans params doit tous etre passé à 0
                    SQLExecute("UPDATE params_base SET quarantaine = 0 WHERE quarantaine <> 0");
                    SQLExecute("UPDATE params_profil SET quarantaine = 0 WHERE quarantaine <> 0");

                    //trasfert de quarantaine = 1 dans mvtmagasin et det/lig ne sont pas supprimer dans enttra...
                    SQLExecute("DELETE FROM enttra WHERE quarantaine <> 0");

                    using (ProgressTraitment.DoLogToken dl = ConversionTraitment.Doing("conversion enttra"))
                    {
                        //traitement des entete

                        // recuperation des no_enttra
                        List<Int64> listtra = new List<Int64>();

                        // The delegate only fills listtra, so all ids are read before any header
                        // is converted and written.
                        SQLDirectReader sdreader = new SQLDirectReader(this._SqlConnection, "SELECT e.no_enttra FROM enttra AS e WHERE quarantaine = 0");

                        sdreader.DatasTraitment += delegate(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
                        {
                            while (SqlDataResult.DataReader.Read())
                            {
                                listtra.Add(SqlDataResult.DataReader.GetInt64(0));
                            }
                        };

                        sdreader.Execute(ConversionTraitment);

                        Progress.Todo = listtra.Count;

                        foreach (Int64 no_enttra in listtra)
                        {
                            // Reports progress before each header. For example, after 3 of 12
                            // headers it shows 3 * 100 / 12 = 25%.
                            dl.SetProgress("{0}%", Progress.Done * 100 / listtra.Count);
                            ConverteEnttra(ConversionTraitment, no_enttra);
                            Progress.Done++;
                        }
                    }
                }
                catch (Exception err)
                {
                    throw err;
                }
            }

            // These run after the branch, or in its place when it is skipped. IF EXISTS avoids an
            // error when a table is absent, and CASCADE also drops the objects that depend on it.
            // Details are dropped first, then lines, then headers.
            SQLExecuteNoError("DROP TABLE if exists dettra CASCADE");
            SQLExecuteNoError("DROP TABLE if exists ligtra CASCADE");
            SQLExecuteNoError("DROP TABLE if exists enttra CASCADE");
        }

        #region Private

        /// <summary>
        /// Converts one enttra header with all of its ligtra lines and dettra details. The header's
        /// maj and flag values decide whether it becomes one consumption movement per store pair,
        /// or a pair of sending and receiving movements. Only lines that have at least one detail
        /// row produce output.
        /// </summary>
        private void ConverteEnttra(ProgressTraitment ConversionTraitment, Int64 No_Enttra)
        {
            #region Entete
            // The id is written straight into the query text. If no row matches, the defaults
            // below stay in place, and if several rows match the last one read wins.
            String requete = String.Format("SELECT no_collection, code_ent, date_ent, libelle, coef_pa, flag, maj, flag2, action, tag, annulation FROM enttra WHERE no_enttra = {0}", No_Enttra);

            Int64 no_collection = 0;
            Int64 code_ent = 0;
            DateTime date_ent = DateTime.MinValue;
            String libelle = "";
            decimal coef_pa = 0;
            int flag = 0;
            int maj = 0;
            int flag2 = 0;
            bool action = false;
            bool annulation = false;
            String tag = "";

            SQLDirectReader sdreader = new SQLDirectReader(this._SqlConnection, requete);
            sdreader.DatasTraitment += delegate(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
            {
                while (SqlDataResult.DataReader.Read())
                {
                    no_collection = SqlDataResult.DataReader.GetInt64(0);
                    code_ent = SqlDataResult.DataReader.GetInt64(1);
                    date_ent = SqlDataResult.DataReader.GetDateTime(2);
                    libelle = SqlDataResult.DataReader.GetString(3);
                    coef_pa = SqlDataResult.DataReader.GetDecimal(4);
                    flag = SqlDataResult.DataReader.GetInt32(5);
                    maj = SqlDataResult.DataReader.GetInt32(6);
                    flag2 = SqlDataResult.DataReader.GetInt32(7);
                    action = SqlDataResult.DataReader.GetBoolean(8);
                    tag = SqlDataResult.DataReader.GetString(9);
                    annulation = SqlDataResult.DataReader.GetBoolean(10);
                }
            };

            sdreader.Execute(ConversionTraitment);
            #endregion

            Int64 EntTrans = 0;
            Int64 EntCI = 0;

            int TypeEntTrans = 0;
            int TypeEntCI = 0;
            int SousType = 0;

            //Je suis une entree
            bool Sortie = false;
            // The header counts as a Sortie when its maj is not 2 and the low byte of flag, flag &
            // 0xff, is 1 or 2. For example, flag 0x101 keeps 1 and gives subtype Avoir, and flag 2
            // gives Retour. A Sortie always gets the EntCI header, plus an EntTrans header when
            // maj is 1. Any other case gets only EntTrans, so EntCI stays 0.
            if (maj != 2 && ((((flag & 0xff) == 1) || ((flag & 0xff) == 2))))
            {
                Sortie = true;
                if ((flag & 0xff) == 1)
                {
                    SousType = (int)MetierMvt.SousTypeRealMvt.Avoir;
                }
                else
                {
                    SousType = (int)MetierMvt.SousTypeRealMvt.Retour;
                }
                EntCI = CreateNoMvtEnt(libelle, coef_pa, no_collection);
                if (maj == 1)
                {
                    EntTrans = CreateNoMvtEnt(libelle, coef_pa, no_collection);
                }
            }
            else
            {
                EntTrans = CreateNoMvtEnt(libelle, coef_pa, no_collection);
            }

            //Typage de l'entete
            if (coef_pa == 1)
            {
                TypeEntTrans = (int)MetierMvt.TypeRealMvt.Entree;
                TypeEntCI = (int)MetierMvt.TypeRealMvt.Sortie;
            }
            else
            {
                TypeEntTrans = (int)MetierMvt.TypeRealMvt.Cession;
                TypeEntCI = (int)MetierMvt.TypeRealMvt.Vente;
            }

            #region ligne
            //on a au moins 1 multi magasin car il y a une seul ligtra par no_enttra

            #region typage pour la police
            Int64 LigCI = 0;
            Int64 LigTrans = 0;
            #endregion

            // Lines are read in code_ligne order, so the line codes given below follow that order.
            requete = String.Format("SELECT no_ligtra, no_magasind, no_magasinc, maj, no_critmod FROM ligtra WHERE no_enttra = {0} ORDER BY code_ligne", No_Enttra);

            List<ligtra> ligtras = new List<ligtra>();
            SQLDirectReader sdreader1 = new SQLDirectReader(this._SqlConnection, requete);
            sdreader1.DatasTraitment += delegate(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
            {
                while (SqlDataResult.DataReader.Read())
                {
                    ligtra lt = new ligtra();
                    lt.no_ligtra = SqlDataResult.DataReader.GetInt64(0);
                    lt.no_magasind = SqlDataResult.DataReader.GetInt64(1);
                    lt.no_magasinc = SqlDataResult.DataReader.GetInt64(2);
                    lt.maj = SqlDataResult.DataReader.GetInt32(3);
                    lt.no_critmod = SqlDataResult.DataReader.GetInt64(4);
                    ligtras.Add(lt);
                }
            };

            sdreader1.Execute(ConversionTraitment);

            // Every mvtmagasin and mvtlig row written for this header gets maj 2. The header's own
            // maj was already used to decide Sortie above.
            maj = 2;

            //gestion du CodeEnt et code ligne
            if (!CodeEntCI.ContainsKey(no_collection))
            {
                CodeEntCI.Add(no_collection, 0);
            }
            if (!CodeEntTrans.ContainsKey(no_collection))
            {
                CodeEntTrans.Add(no_collection, 0);
            }

            //liste des no_magasin pour cacher la création et la MAJ des enttetes
            Dictionary<String, Int64> NoMvtMagasin = new Dictionary<String, Int64>();

            foreach (ligtra ligtra in ligtras)
            {
                //definition des lignes pour les dettra
                Int64 ligtransm = 0;
                // The line ids of the branch not taken stay 0 and are not used.
                Int64 ligcicm = 0;
                Int64 ligcipm = 0;

                #region dettra
                requete = String.Format("SELECT no_articled, no_articlec, qt_t, qt_d, qt_a, pad, pac, pvc FROM dettra WHERE no_ligtra = {0}", ligtra.no_ligtra);

                List<dettra> dettras = new List<dettra>();
                SQLDirectReader sdreader2 = new SQLDirectReader(this._SqlConnection, requete);
                sdreader2.DatasTraitment += delegate(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
                {
                    while (SqlDataResult.DataReader.Read())
                    {
                        dettra dt = new dettra();
                        dt.no_articled = SqlDataResult.DataReader.GetInt64(0);
                        dt.no_articlec = SqlDataResult.DataReader.GetInt64(1);
                        dt.qt_t = SqlDataResult.DataReader.GetInt32(2);
                        dt.qt_d = SqlDataResult.DataReader.GetInt32(3);
                        dt.qt_a = SqlDataResult.DataReader.GetInt32(4);
                        dt.pad = SqlDataResult.DataReader.GetDecimal(5);
                        dt.pac = SqlDataResult.DataReader.GetDecimal(6);
                        dt.pvc = SqlDataResult.DataReader.GetDecimal(7);
                        dettras.Add(dt);
                    }
                };

                sdreader2.Execute(ConversionTraitment);
                #endregion

                //cree au tant de lignes multi que d'article dans ligtra
                if (dettras.Count != 0)
                {
                    // Advanced once for each line that has details and never reset, so its value
                    // increases across headers. Both mvtlig rows of one transfer line share it.
                    ligmulti += 16384;

                    //pas forcement dans le bon ordre => un update sur l'ipsrevdatastore est accepté
                    if (ligtra.maj != 2 && Sortie)
                    {
                        String Mag = String.Format("0-{0}-{1}", ligtra.no_magasind, ligtra.no_magasinc);
                        if (!NoMvtMagasin.ContainsKey(Mag))
                        {
                            // The collection's code moves on only when a new consumption
                            // mvtmagasin is created, not for each line.
                            CodeEntCI[no_collection] += 16384;
                            NoMvtMagasin.Add(Mag, CreateNoMvtMagasin(ligtra.no_magasind, ligtra.no_magasinc, EntCI, CodeEntCI[no_collection], date_ent, (int)MetierMvt.TypeRealMvt.Consommation, SousType, annulation, action, tag, ProcedureFormatage.PCode(null, null, code_ent), no_collection, maj));
                        }

                        // Line codes count per header from 16384, so the first consumption line is
                        // 16384 and the second is 32768.
                        LigCI += 16384;
                        ligcicm = CreateNoMvtlig(NoMvtMagasin[Mag], ligtra.no_critmod, LigCI, ligmulti, maj);
                    }
                    else
                    {
                        // One line code serves both mvtlig rows of the transfer.
                        LigTrans += 16384;

                        //cree la transfert dans un sens
                        String Trans = String.Format("-1-{0}-{1}", ligtra.no_magasind, ligtra.no_magasinc);
                        if (!NoMvtMagasin.ContainsKey(Trans))
                        {
                            // Only the sending side moves the collection code on. The receiving
                            // side below reuses the same code_ent and swaps the store and linked
                            // store.
                            CodeEntTrans[no_collection] += 16384;
                            NoMvtMagasin.Add(Trans, CreateNoMvtMagasin(ligtra.no_magasind, ligtra.no_magasinc, EntTrans, CodeEntTrans[no_collection], date_ent, (int)MetierMvt.TypeRealMvt.MutationSortiePartielle, TypeEntTrans, annulation, action, tag, ProcedureFormatage.PCode(null, null, code_ent), no_collection, maj));
                        }
                        String Trans2 = String.Format("1-{0}-{1}", ligtra.no_magasind, ligtra.no_magasinc);
                        if (!NoMvtMagasin.ContainsKey(Trans2))
                        {
                            NoMvtMagasin.Add(Trans2, CreateNoMvtMagasin(ligtra.no_magasinc, ligtra.no_magasind, EntTrans, CodeEntTrans[no_collection], date_ent, (int)MetierMvt.TypeRealMvt.MutationEntreePartielle, TypeEntCI, annulation, action, tag, ProcedureFormatage.PCode(null, null, code_ent), no_collection, maj));
                        }

                        ligtransm = CreateNoMvtlig(NoMvtMagasin[Trans], ligtra.no_critmod, LigTrans, ligmulti, maj);
                        ligcipm = CreateNoMvtlig(NoMvtMagasin[Trans2], ligtra.no_critmod, LigTrans, ligmulti, maj);
                    }

                    #region traitement des lignes
                    if (ligtra.maj != 2 && Sortie)
                    {
                        foreach (dettra dt in dettras)
                        {
                            // Consumption details take pad as both pcf and paht, pad * coef_pa as
                            // pvht, and qt_d as qt_cde, with zero moved quantities. For example,
                            // pad 10 with coef_pa 1.5 gives a pvht of 15.
                            CreateNoMvtDetVteht(ligcicm, dt.no_articled, dt.pad, dt.pad, dt.pad * coef_pa, dt.qt_d, 0, 0);
                        }
                    }
                    else
                    {
                        foreach (dettra dt in dettras)
                        {
                            //Chiant on verifie pas ce pb => violation d'index unique!!!
                            //mvt 29 ticket cache de mai ou des qté traite avec des demesuré
                            try
                            {
                                // A detail row is written only when each of pvc, pad and pac times
                                // qt_d is below 9999999999. For example, pvc 100 with qt_d
                                // 200000000 gives 20000000000, so the row is skipped. Any
                                // exception thrown inside the try stops that row and the loop
                                // moves on to the next one.
                                if (dt.pvc * dt.qt_d < 9999999999 && dt.pad * dt.qt_d < 9999999999 && dt.pac * dt.qt_d < 9999999999)
                                {
                                    // The sending side gets article d at pad with a pvht of pad *
                                    // coef_pa. The receiving side gets article c at pac with a
                                    // pvttc of pvc.
                                    CreateNoMvtDetVteht(ligtransm, dt.no_articled, dt.pad, dt.pad, dt.pad * coef_pa, dt.qt_d, dt.qt_t, dt.qt_a);
                                    CreateNoMvtDetVtettc(ligcipm, dt.no_articlec, dt.pac, dt.pac, dt.pvc, dt.qt_d, dt.qt_t, dt.qt_a);

                                    if (dt.qt_t != 0)
                                    {
                                        //on decremente le stock de l'article bon quitte a mettre du negatif
                                        SQLExecute(String.Format("UPDATE article SET qrc = qrc - {0} WHERE article.no_article = {1}", dt.qt_t, dt.no_articlec));
                                        SQLExecute(String.Format("UPDATE article SET qrd = qrd - {0} WHERE article.no_article = {1}", dt.qt_t, dt.no_articled));
                                    }
                                }
                            }
                            catch
                            {
                            }
                        }
                    }

                    #endregion
                }
            }
            #endregion
        }

        /// <summary>
        /// Last mvtent key issued; the first call to CreateNoMvtEnt returns 16384, the next 32768.
        /// </summary>
        Int64 No_MvtEnt = 0;

        /// <summary>
        /// Inserts one mvtent row under the next key and returns that key. The label is escaped
        /// with AddSlash and the coefficient is formatted with FormatSQLDecimal before they go into
        /// the statement text. The other four values are fixed constants.
        /// </summary>
        private Int64 CreateNoMvtEnt(String Libelle, decimal Coef_Pa, Int64 No_Collection)
        {
            No_MvtEnt += 16384;

            SQLExecute(String.Format("INSERT INTO mvtent (no_mvtent, no_collection, libelle, coef_pa, parite, politiquedesaisie, politiqueprixcession, politiqueprixboutique) VALUES({0}, {1}, '{2}', {3}, 1, 259, 1, 1)",
                                     No_MvtEnt, No_Collection, Libelle.AddSlash(), Coef_Pa.FormatSQLDecimal()));

            return No_MvtEnt;
        }

        /// <summary>
        /// Last mvtmagasin key issued, advanced by 16384 per row.
        /// </summary>
        private Int64 No_MvtMagasin = 0;

        /// <summary>
        /// Per-collection code counters for transfer headers, keyed by no_collection.
        /// </summary>
        private Dictionary<Int64, Int64> CodeEntTrans = new Dictionary<Int64, Int64>();
        /// <summary>
        /// Per-collection code counters for consumption headers, keyed by no_collection.
        /// </summary>
        private Dictionary<Int64, Int64> CodeEntCI = new Dictionary<Int64, Int64>();

        /// <summary>
        /// Inserts one mvtmagasin row under the next key and returns that key. Date fills both
        /// datevaleur and datevalidation, and a null tag or AncienCode is written as an empty
        /// string.
        /// </summary>
        private Int64 CreateNoMvtMagasin(Int64 no_magasin, Int64 no_magasinlien, Int64 no_mvtent, Int64 code_ent, DateTime Date, Int32 TypeEnt, Int32 soustype, bool Annulation, bool action, String tag, String AncienCode, Int64 No_Collection, int maj)
        {
            No_MvtMagasin += 16384;

            // sens is 0 for Consommation, -1 for MutationSortiePartielle and 1 for
            // MutationEntreePartielle. Any other type keeps 0.
            int sens = 0;
            switch ((MetierMvt.TypeRealMvt)TypeEnt)
            {
                case MetierMvt.TypeRealMvt.Consommation: sens = 0; break;
                case MetierMvt.TypeRealMvt.MutationSortiePartielle: sens = -1; break;
                case MetierMvt.TypeRealMvt.MutationEntreePartielle: sens = 1; break;
            }

            SQLExecute(String.Format("INSERT INTO mvtmagasin (no_mvtmagasin, no_collection, no_mvtent, code_ent, datevaleur, datevalidation, typeent, soustype, annulation, tag, anciencode, action, sens, maj, no_magasin, no_magasinlien) VALUES({0}, {1}, {2}, {3}, '{4}', '{4}', {5}, {6}, {7}, '{8}', '{9}', {10}, {11}, {12}, {13}, {14})",
                                    No_MvtMagasin, No_Collection, no_mvtent, code_ent, Date.FormatSQLDate(), TypeEnt, soustype, Annulation, (tag ?? "").AddSlash(), (AncienCode ?? "").AddSlash(), action, sens, maj, no_magasin, no_magasinlien));

            return No_MvtMagasin;
        }

        /// <summary>
        /// Last mvtlig key issued, advanced by 16384 per row.
        /// </summary>
        Int64 No_Mvtlig = 0;

        /// <summary>
        /// Field read by ConverteEnttra; CreateNoMvtlig takes a parameter of the same name, which
        /// hides this field inside that method.
        /// </summary>
        Int64 ligmulti = 0;

        /// <summary>
        /// Inserts one mvtlig row under the next key and returns that key. The ligmulti written is
        /// the caller's argument, not the field.
        /// </summary>
        private Int64 CreateNoMvtlig(Int64 no_mvtmagasin, Int64 no_critmod, Int64 code_lig, Int64 ligmulti, int maj)
        {
            No_Mvtlig += 16384;
            SQLExecute(String.Format("INSERT INTO mvtlig (no_mvtlig, no_mvtmagasin, no_critmod,  code_ligne, ligmulti, maj) VALUES({0}, {1}, {2}, {3}, {4}, {5})",
                            No_Mvtlig, no_mvtmagasin, no_critmod, code_lig, ligmulti, maj));

            return No_Mvtlig;
        }

        /// <summary>
        /// Last mvtdet key, shared by both detail helpers, so their rows never reuse a key within
        /// one instance.
        /// </summary>
        Int64 No_MvtDet = 0;

        /// <summary>
        /// Writes PV into pvht. QteMvt fills both qt_mvt and qt_mvtcde, and manuel is always 3.
        /// </summary>
        private Int64 CreateNoMvtDetVteht(Int64 no_mvtlig, Int64 no_article, decimal PCF, decimal Pa, decimal PV, Int32 QteCde, Int32 QteMvt, Int32 QteA)
        {
            No_MvtDet += 16384;
            SQLExecute(String.Format("INSERT INTO mvtdet (no_mvtdet, no_mvtlig, no_article,  pcf, paht, pvht, qt_cde, qt_mvt, qt_mvtcde, qt_a, manuel) VALUES({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {7}, {8}, 3)",
                            No_MvtDet, no_mvtlig, no_article, PCF.FormatSQLDecimal(), Pa.FormatSQLDecimal(), PV.FormatSQLDecimal(), QteCde, QteMvt, QteA));
            return No_MvtDet;
        }

        /// <summary>
        /// Same as CreateNoMvtDetVteht, except that PV is written into pvttc instead of pvht.
        /// </summary>
        private Int64 CreateNoMvtDetVtettc(Int64 no_mvtlig, Int64 no_article, decimal PCF, decimal Pa, decimal PV, Int32 QteCde, Int32 QteMvt, Int32 QteA)
        {
            No_MvtDet += 16384;
            SQLExecute(String.Format("INSERT INTO mvtdet (no_mvtdet, no_mvtlig, no_article,  pcf, paht, pvttc, qt_cde, qt_mvt, qt_mvtcde, qt_a, manuel) VALUES({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {7}, {8}, 3)",
                           No_MvtDet, no_mvtlig, no_article, PCF.FormatSQLDecimal(), Pa.FormatSQLDecimal(), PV.FormatSQLDecimal(), QteCde, QteMvt, QteA));
            return No_MvtDet;
        }

        /// <summary>
        /// One row of the ligtra query; the fields are filled in the SELECT's column order.
        /// </summary>
        class ligtra
        {
            public Int64 no_ligtra;
            public Int64 no_magasind;
            public Int64 no_magasinc;
            public int maj;
            public Int64 no_critmod;
        }

        /// <summary>
        /// One row of the dettra query; the fields are filled in the SELECT's column order.
        /// </summary>
        class dettra
        {
            public Int64 no_articled;
            public Int64 no_articlec;
            public int qt_t;
            public int qt_d;
            public int qt_a;
            public decimal pad;
            public decimal pac;
            public decimal pvc;
        }

        #endregion
    }
}
