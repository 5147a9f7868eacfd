/*
 * Manages the bar codes attached to a model's critmod and size pairs, held as critcode rows that
 * each own one child code row. The static AddGencod factory loads the sizes and existing codes of
 * a MetierModele and links each row to its CritMod and Taille. Callers then read codes, add them,
 * move them or lay them out as pages through TypeGencod wrappers. On save, the before-save handler
 * logs codes that move or duplicate, queues tmpmodele JSON updates and drops blank or duplicate
 * rows. The shared Instructions list built there is sent to the replicator before commit.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

using System.Linq;

using logger;

using TemplateObjet.API;

using RepCommon;
using RepCommon.Constantes;

using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;

using RepMetier;

using norteRo.Metier.Produit;
using norteRo.Metier.Produit.Modele;

using LoadResources;


namespace norteRo.Metier.Mouvement
{


    /// <summary>
    /// Instances only come from the static AddGencod factory, because both constructors are
    /// private. That factory also sets _MetierModele, which GetGencod, _CreePages and AddPageGencod
    /// read.
    /// </summary>
    public class MetierGencod : CMetier
    {
        /// <summary>
        /// Defini le type de code traité par CalleVan
        /// </summary>
        public TTypeDeCode TypeDeCode { get; internal set; } = TTypeDeCode.CodeBarre;


        ////***************************************************
        private TClassTables _CritCodes;
        /// <summary>
        /// Set only by the static AddGencod factory; it is the source of sizes for building pages
        /// and for resolving critmods by magic number.
        /// </summary>
        private MetierModele _MetierModele;
        /// <summary>
        /// When false, ListCheckData reports codes already used by other critmods as error 3. When
        /// true, the constructor calls NewMetier.
        /// </summary>
        public readonly bool MoveCode;

        /// <summary>
        /// Charge les informations du modèle
        /// </summary>
        private string LoadInfoModele(ContexteMetier ctx, long no_critmod, long no_libtaille)
        {
            string info = "";

            // Both ids are longs formatted straight into the SQL. If no row matches, info keeps
            // its initial empty value.
            ctx.SQLReader(String.Format(
@"SELECT m.code_modele, n1.libelle, n2.libelle, n3.libelle, n4.libelle, lt.libelle 
                            FROM critmod as c LEFT JOIN modele as m USING(no_modele) 
                            LEFT JOIN niveau1 as n1 using(no_niveau1)
                            LEFT JOIN niveau2 as n2 using(no_niveau2)
                            LEFT JOIN niveau3 as n3 using(no_niveau3)
                            LEFT JOIN niveau4 as n4 using(no_niveau4)
                            LEFT JOIN libtaille as lt on(lt.no_libtaille = {1}) WHERE c.no_critmod = {0}", no_critmod, no_libtaille)
                            , (data) =>
                           {
                               // Builds "CODE_MODELE Label - SIZE", where Label is the first
                               // non-empty niveau1 to niveau4 label after StylePrenom. If several
                               // rows are read, the last one wins.
                               info = String.Format("{0} {1} - {2}", data.DataReader.GetString(0).ToUpper(), FormatString.PremiereChaineNonVide(FormatString.StylePrenom(data.DataReader.GetString(1)),
                                                                                    FormatString.StylePrenom(data.DataReader.GetString(2)),
                                                                                    FormatString.StylePrenom(data.DataReader.GetString(3)),
                                                                                    FormatString.StylePrenom(data.DataReader.GetString(4))),
                                                                    data.DataReader.GetString(5).ToUpper());
                           });
            return info;

        }

        /// <summary>
        /// If null when a save runs duplicate checks, it falls back to the context's logs.
        /// </summary>
        public ULog ULog { get; set; }

        private MetierGencod()
        {

            // Saves run in a client transaction with import replication priority.
            TransactionClient = true;
            RepPriorities = RepPriorities.Importation;

            EvApresLoad += delegate (Object sender, ContexteMetierForLoadEventArgs e)
            {

            };

            // One instruction list is shared by the before-save and after-save handlers through
            // the closure. It is cleared at the start of each save so instructions from an earlier
            // save are not sent again.
            Instructions ins = new Instructions();
            EvAvantSauvegarde += delegate (Object sender, ContexteMetierEventArgs e)
            {
                ins.Clear();
                StringBuilder sb = new StringBuilder();
                // Only non-blank codes whose type is CodeBarre join the duplicate query, whatever
                // TypeDeCode is set to.
                foreach (TClassTable _Stat in (TClassTable)_CritCodes)
                {
                    long No_CritMod = ((long?)_Stat["no_critmod"]).GetValueOrDefault(),
                          No_LibTaille = ((long?)_Stat["no_libtaille"]).GetValueOrDefault();
                    TClassTable code = _Stat.GetTable("code");

                    if (code["code"] != null && (string)code["code"] != "" && (int)code["type"] == (int)TTypeDeCode.CodeBarre )
                    {
                        if (sb.Length > 0)
                        {
                            sb.Append(" UNION ALL ");
                        }
                        string codeInterne = ((string)code["code"]).Trim();
                        // For each code, this selects every bar code row that either sits on the
                        // target pair or has the same text. Each result row carries the target
                        // pair, the pair that currently owns that code row, the code, and a count
                        // of other bar codes on the owning pair. Quotes in the code are doubled
                        // for the SQL literal. Example: saving "123" on (5,2) while the database
                        // holds "123" on (7,1) yields the row (5,2,7,1,"123",n).
                        sb.AppendFormat(@"SELECT {2}, {3}, cc.no_critmod, cc.no_libtaille, co.code, 
                                    (SELECT count(*) FROM critcode as cc1 LEFT JOIN code as co1 USING(no_code) WHERE cc1.no_critmod = cc.no_critmod and cc1.no_libtaille = cc.no_libtaille and co1.type = {1} and co1.code != '{0}')
                                    FROM code as co LEFT JOIN critcode as cc USING(no_code) WHERE co.no_code IN ((SELECT no_code FROM critcode LEFT JOIN code USING(no_code) WHERE no_critmod = {2} and no_libtaille = {3} and  type = {1} UNION SELECT no_code FROM code WHERE code = '{0}' and type = {1}))", codeInterne.Replace("'", "''"), (int)TTypeDeCode.CodeBarre, No_CritMod, No_LibTaille);


                    }
                }
                // Modification des doublons
                if (sb.Length > 0)
                {
                    // The logger is resolved only when there is at least one query to run.
                    if (ULog == null)
                    {
                        ULog = e.ContexteMetier.Logs;
                    }
                    // LoadInfoModele runs while the outer reader is still iterating, so it uses
                    // this separate connection instead of e.ContexteMetier.
                    using (ContexteMetier ctx = e.ContexteMetier.GetNewConnexion())
                    {
                        e.ContexteMetier.SQLReader(String.Format(sb.ToString()), (data) =>
                        {
                            // Columns are read in the SELECT order: target pair, current pair,
                            // code text, count.
                            int index = 0;
                            long No_CritModNew = data.DataReader.GetInt64(index++),
                                No_LibTailleNew = data.DataReader.GetInt64(index++),
                                No_CritModOld = data.DataReader.GetInt64(index++),
                                No_LibTailleOld = data.DataReader.GetInt64(index++);
                            string Code = data.DataReader.GetString(index++).Trim();

                            int Existe = data.DataReader.GetInt32(index++);

                            // The code already sits on its target pair, but that pair also has
                            // Existe other bar codes, so a warning reports the extra codes.
                            if (No_CritModNew == No_CritModOld && No_LibTailleNew == No_LibTailleOld && Existe > 0)
                            {
                                ULog.Warning(Existe.ToString() + " Gencod [" + Code + "] de défini au modèle " + LoadInfoModele(ctx, No_CritModNew, No_LibTailleNew));

                            }
                            if (No_CritModNew != 0)
                            { //Pour  le sql des doublons, null à la même valeur
                                // The code currently belongs to another pair, so it is moving.
                                // Rows whose target critmod is 0 are skipped.
                                if (No_CritModNew != No_CritModOld || No_LibTailleNew != No_LibTailleOld)
                                {
                                    ULog.Warning("Déplacement d'un Gencod [" + Code + "] du modèle " + LoadInfoModele(ctx, No_CritModOld, No_LibTailleOld) + " vers " + LoadInfoModele(ctx, No_CritModNew, No_LibTailleNew));
                                    string codeSql = Code.Replace("'", "''");
                                    // Queues an update of the old critmod's tmpmodele JSON. Every
                                    // Tailles entry whose Gencod equals the moved code gets an
                                    // empty Gencod, and only rows whose Tailles array contains
                                    // that Gencod are touched.
                                    ins.Add(new InsUpdateConditionMagic("tmpmodele", new Field[]
                                        {
                                            new FieldJSON("modele",@"jsonb_set(modele, '{{Tailles}}', (SELECT coalesce(jsonb_agg(CASE WHEN(t.elem->> 'Gencod') = '"+codeSql+@"' THEN jsonb_set(t.elem, '{{Gencod}}', '""""'::jsonb, true) ELSE t.elem END), '[]'::jsonb) FROM jsonb_array_elements(modele->'Tailles') AS t(elem)), true)")
                                        }, "no_critmod = {0} and modele->'Tailles' @> '[{{\"Gencod\":\""+codeSql+"\"}}]'", new Field("no_critmod", No_CritModOld)));
                                }

                            }

                        });
                    }
                }

                // Suppréssion des gencods non utilisé
                List<TClassTable> lstToDelete = new List<TClassTable>();
                // Maps each code text to the first code row kept for it, to find duplicates within
                // the collection.
                Dictionary<string, TClassTable> dic = new Dictionary<string, TClassTable>();
                // Rows carrying auto-calculations are skipped, since their code is produced later
                // and cannot be judged blank or duplicate yet.
                foreach (TClassTable critcode in _CritCodes)
                {
                    TClassTable code1 = critcode.GetTable("code");
                    if (code1.AutoCalCuls == null || code1.AutoCalCuls.Count == 0)
                    {
                        // A null, blank or "1" code means the row holds no code to keep.
                        if (code1["code"] == null || ((string)code1["code"]).Trim() == "" || ((string)code1["code"]).Trim() == "1")
                        {
                            // A row with a primary key gets a delete instruction, and its code
                            // reverts to the old value. A row without one is only removed from
                            // memory, along with its critcode parent.
                            if (code1.IsPrimaryKey)
                            {
                                ins.Add(new InstructionDelete("code", ((long)code1["no_code"]).ToString()));
                                // Restores the old code value on the in-memory row after the
                                // delete instruction is queued.
                                code1["code"] = code1.GetOldValue("code");
                            }
                            else
                            {
                                lstToDelete.Add(code1);
                                lstToDelete.Add(critcode);
                            }
                        }
                        else
                        {
                            string code = (string)code1["code"];
                            // For duplicate texts, a row with a primary key wins over one without.
                            // Otherwise the later critcode is dropped. Example: a new "456" seen
                            // first, then a stored "456", deletes the new one's critcode and keeps
                            // the stored one.
                            if (dic.ContainsKey(code))
                            {
                                if (!dic[code].IsPrimaryKey && code1.IsPrimaryKey)
                                {
                                    lstToDelete.Add(dic[code].Parent);
                                    dic[code] = code1;
                                }
                                else
                                {
                                    lstToDelete.Add(critcode);
                                }
                            }
                            else
                            {
                                dic.Add(code, code1);
                            }
                        }
                    }
                }
                // Deletion is deferred until after the loop so _CritCodes is not changed while it
                // is being enumerated.
                foreach (TClassTable del in lstToDelete)
                {
                    del.Delete();
                }
            };

            // Runs inside the save transaction, so the queued updates and deletes reach the
            // replicator only when the save has gone through.
            EvApresSauvegardeAvantCommit += delegate (Object sender, ContexteMetierNoReturnsEnTransactionEventArgs e)
            {
                e.ContexteMetier.SendToReplicateur(ins, GetRepPriorities(), JobTypes, null, false);
            };
        }

        /// <summary>
        /// Runs the parameterless constructor first, so the event handlers are always attached.
        /// </summary>
        private MetierGencod(bool MoveCode) : this()
        {
            this.MoveCode = MoveCode;
            if (MoveCode)
            {
                NewMetier();
            }
        }

        /// <summary>
        /// Builds error codes from the loaded rows. It reports no codes and no auto-calculation as
        /// 1, repeated trimmed codes as 2, and, only when MoveCode is false, codes of TypeDeCode
        /// already used outside the loaded critmods as 3.
        /// </summary>
        [ErreurAttribut(@"1 : Aucun gencod de saisie
                         2 : Des codes sont des doublons
                         3 : Les codes sont déjà utilisé, seulement si MoveCode = false")]
        public override List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            List<int> lstErreur = new List<int>();
            bool contientDoublon = false;
            bool autocal = false;

            HashSet<string> gencosdoublon = new HashSet<string>();
            // Holds the distinct critmods present in the collection; rows with a null critmod are
            // left out.
            List<long> listcritmod = new List<long>();
            long? noCritmod = null;
            foreach (TClassTable critcode in _CritCodes)
            {
                noCritmod = (long?)critcode["no_critmod"];
                if (noCritmod.HasValue && !listcritmod.Contains(noCritmod.Value))
                {
                    listcritmod.Add(noCritmod.Value);
                }
                TClassTable code = critcode.GetTable("code");
                // A row with a primary key or an auto-calculation counts as a code even when its
                // text is empty, which avoids error 1.
                if (code.IsPrimaryKey || (code.AutoCalCuls != null && code.AutoCalCuls.Count != 0))
                {
                    autocal = true;
                }

                // The empty test uses the raw value but the set stores the trimmed one. " 12" and
                // "12" therefore count as duplicates.
                if (code["code"] != null && ((string)code["code"]) != "")
                {
                    string unCode = ((string)code["code"]).Trim();
                    if (gencosdoublon.Contains(unCode))
                    {
                        contientDoublon = true;
                    }
                    else
                    {
                        gencosdoublon.Add(unCode);
                    }

                }
            }

            if (gencosdoublon.Count == 0 && !autocal)
            {
                lstErreur.Add(1);
            }
            if (contientDoublon)
            {
                lstErreur.Add(2);
            }

            if (!MoveCode)
            {
                // Each returned critmod means the code already exists in the database under that
                // critmod.
                ContexteMetier.SQLReader(String.Format(@"SELECT no_critmod FROM code LEFT JOIN critcode USING(no_code) WHERE code IN({0}) and type = {1}", StringSQL.GenerationINCote(gencosdoublon), (int)TypeDeCode), (data) =>
                  {
                      // With loaded critmods, a code is in error only if it belongs to some other
                      // critmod. With none loaded, any existing use is an error. Error 3 is added
                      // at most once.
                      if (!listcritmod.Contains(data.DataReader.GetInt64(0)) && listcritmod.Count != 0)
                      {
                          if (!lstErreur.Contains(3))
                          {
                              lstErreur.Add(3);
                          }
                      }
                      else if (listcritmod.Count == 0 && !lstErreur.Contains(3))
                      {
                          lstErreur.Add(3);
                      }
                  });
            }

            return lstErreur;
        }
        ////***************************************************
        private class Ref_Code : TRefTable
        {
            /// <summary>
            /// Code rows write through OnCreateInstructionForManual rather than the generic writer.
            /// </summary>
            public Ref_Code(bool CodeMove) : base("code")
            {
                TypeInsWrite = TypeInsWrite.Manual;

                EvConstruction += delegate (Object sender, TRefTable.EventArgsConstruction e)
                {

                };
            }

            /// <summary>
            /// Chooses the write instruction for a code row: a magic insert or update path for type
            /// value 10, and an InstGencodMagic tied to the parent critcode for every other type.
            /// </summary>
            public override Instruction OnCreateInstructionForManual(TClassTable obj, string table, Fields fields)
            {
                if ((int)obj["type"] == 10)
                {
                    if (obj.IsCreation)
                    {
                        // Auto-calculations are only supported on the InstGencodMagic path; type
                        // 10 rows that have them throw here on creation.
                        if (obj.AutoCalCuls == null || obj.AutoCalCuls.Count == 0)
                        {
                            return new InstInsertToUpdateMagic(table, fields);
                        }
                        else
                        {
                            throw new UEG_Exception(16777379, LoadPack.Translate("AutoCalCuls n'est pas pris en charge par InsertToUpdate"));
                        }
                    }
                    else
                    {
                        // An update with no internal number yet is keyed by the magic number of
                        // that field instead of a concrete id.
                        if (obj[obj.Comportement.NomNo_Interne] == null)
                        {
                            return new InsUpdateMagic(table, fields, MagicNumber.CreateMagic(obj.GetMagicField(obj.Comportement.NomNo_Interne).MagicID));
                        }
                        else
                        {
                            return new InsUpdateMagic(table, fields, Convert.ToString(obj[obj.Comportement.NomNo_Interne]));
                        }
                    }
                }
                else
                {
                    // The instruction gets the parent's magic no_critmod and its no_libtaille, so
                    // it can point at a critmod that is not yet saved. The row's auto-calculations
                    // are copied onto it.
                    InstGencodMagic inst = new InstGencodMagic(fields, obj.Parent.GetMagicField("no_critmod"), (long)obj.Parent["no_libtaille"]);
                    if (obj.AutoCalCuls != null && obj.AutoCalCuls.Count != 0)
                    {
                        inst.AutoCalCuls.AddRange(obj.AutoCalCuls);
                    }
                    return (inst);


                }
            }
        }

        private class Ref_Critcode : TRefTable
        {
            public Ref_Critcode(bool CodeMove) : base("critcode")
            {
                // A critcode row produces no instruction of its own; its data reaches the database
                // through its child code row's instruction.
                TypeInsWrite = TypeInsWrite.NotWrite;

                EvConstruction += delegate (Object sender, TRefTable.EventArgsConstruction e)
                {
                    // Every critcode row is built with exactly one child code table, which
                    // GetTable("code") returns elsewhere.
                    new TClassTable(e.Parent, new Ref_Code(CodeMove));
                };
            }
        }


        /// <summary>
        /// Creates the single collection of critcode rows that every other member iterates.
        /// </summary>
        protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
        {
            _CritCodes = new TClassTables(Parent, new Ref_Critcode(MoveCode), ContexteCMetier);
            return new TClassTable[] { _CritCodes };
        }

        /// <summary>
        /// Permet de cree le Metier pour les gencods a partir d'un modele.
        /// </summary>
        /// <param name="ContexteMetier">Contexte Metier (Nouveau)</param>
        /// <param name="MetierModele">Instance de Modele (Peu importe où l'on en est coté saisie pour correctement définir les tailles)</param>
        /// <param name="MoveCode">Indique si lors de la sauvegarde on déplace les codes d'un modèle à l'autre</param>
        public static MetierGencod AddGencod(ContexteMetier ContexteMetier, MetierModele MetierModele, bool MoveCode = false, TTypeDeCode TypeDeCode = TTypeDeCode.CodeBarre)
        {
            // Loads the model's sizes without its entered codes, so GetTaille below can resolve
            // each loaded row's no_libtaille.
            MetierModele.GetTailles(ContexteMetier, true, false, false, null); //False pour de pas Charger les codes saisie
            MetierGencod _MetierGencod = new MetierGencod(MoveCode);
            _MetierGencod.TypeDeCode = TypeDeCode;

            List<long> critmod = new List<long>();
            foreach (MetierModele.CritMod _CritMod in MetierModele.GetCritMods())
            {
                if (_CritMod.No_CritMod.HasValue)
                {
                    critmod.Add(_CritMod.No_CritMod.Value);
                }

            }

            // Rows are loaded only when at least one critmod has an id; a model with only unsaved
            // critmods starts with an empty collection.
            if (critmod.Count > 0)
            {
                // The filter keeps critcode rows of those critmods whose code type is TypeDeCode.
                _MetierGencod.Load(ContexteMetier, new ChampWhere[] { new ChampWhere("critcode", String.Format("critcode.no_critmod IN({0}) and (SELECT type FROM code WHERE code.no_code = critcode.no_code) = {1}", StringSQL.GenerationIN(critmod), (int)_MetierGencod.TypeDeCode), "", "") });

            }



            _MetierGencod._MetierModele = MetierModele;

            // Creating TypeGencod here stores the resolved Taille and CritMod on each code row;
            // GetGencod later depends on Taille being set.
            foreach (TClassTable _TClassTable in (TClassTable)_MetierGencod._CritCodes)
            {
                TypeGencod _TypeGencod = new TypeGencod(_TClassTable.GetTable("code"), _TClassTable);
                _TypeGencod.Taille = MetierModele.GetTaille((long)_TClassTable["no_libtaille"]);
                _TypeGencod.Critmod = MetierModele.GetCritMod((long)_TClassTable["no_critmod"]);
            }
            return _MetierGencod;


        }

   

        /// <summary>
        /// Adds a blank code row of TypeDeCode for a critmod and size. The critmod link is a memory
        /// pointer, so it follows the critmod's id once that is known.
        /// </summary>
        private TypeGencod AddGencod(MetierModele.CritMod Critmod, MetierModele.Taille Taille)
        {
            TClassTable critcode = _CritCodes.AddNewClassTable();
            critcode.SetPointeurMemoire(Critmod._CritMod, "no_critmod");
            critcode["no_libtaille"] = Taille.No_LibTaille;
            TClassTable code = critcode.GetTable("code");
            code["type"] = (int)TypeDeCode;
            return new TypeGencod(code, critcode)
            {
                Critmod = Critmod,
                Taille = Taille
            };
        }

        /// <summary>
        /// Same as the private overload, but the caller chooses the code type.
        /// </summary>
        public TypeGencod AddGencod(MetierModele.CritMod Critmod, MetierModele.Taille Taille, TTypeDeCode TCode)
        {
            TClassTable critcode = _CritCodes.AddNewClassTable();
            critcode.SetPointeurMemoire(Critmod._CritMod, "no_critmod");
            critcode["no_libtaille"] = Taille.No_LibTaille;
            TClassTable code = critcode.GetTable("code");
            code["type"] = (int)TCode;
            return new TypeGencod(code, critcode)
            {
                Critmod = Critmod,
                Taille = Taille
            };
        }

        /// <summary>
        /// Returns the first non-blank code of TypeDeCode for this critmod and size, or null. A
        /// null size always gives null.
        /// </summary>
        public TypeGencod isGencod(MetierModele.CritMod Critmod, long? noLibTaille)
        {
            if (noLibTaille == null)
            {
                return null;
            }

            foreach (TClassTable critCode in (TClassTable)_CritCodes)
            {

                TClassTable code = critCode.GetTable("code");
                if (code["code"] != null && ((string)code["code"]).Trim() != "")
                {
                    if ((int)code["type"] == (int)TypeDeCode) { 
                    TypeGencod code1 = new TypeGencod(code, critCode);
                        if (code1.Critmod.Equals(Critmod) && code1.No_Libtaille == noLibTaille)
                    {
                        return code1;
                    }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Counts non-blank codes of TypeDeCode for the critmod across all sizes.
        /// </summary>
        public int NbGencod(MetierModele.CritMod Critmod)
        {
            int nbGen = 0;
            foreach (TClassTable critCode in (TClassTable)_CritCodes)
            {
                TClassTable code = critCode.GetTable("code");
                if (code["code"] != null && ((string)code["code"]).Trim() != "" && (int)code["type"] == (int)TypeDeCode)
                {
                    TypeGencod code1 = new TypeGencod(code, critCode);
                    if (code1.Critmod.Equals(Critmod))
                    {
                        nbGen++;
                    }
                }
            }
            return nbGen;
        }

        public TypeGencod AddGencod(MetierModele.CritMod Critmod, MetierModele.Taille Taille, string Code)
        {
            // Leading zeros are stripped, so " 0012345 " becomes "12345". A code made only of
            // zeros becomes empty, which the before-save cleanup treats as no code.
            Code = Code.Trim().TrimStart(new char[] { '0' });
            foreach (TClassTable critCode in (TClassTable)_CritCodes)
            {
                TClassTable code = critCode.GetTable("code");
                // An existing row with the same text is moved to the new critmod and size instead
                // of being duplicated.
                if (code["code"] != null && ((string)code["code"]).Trim() == Code && (int)code["type"] == (int)TypeDeCode)
                {
                    critCode.SetPointeurMemoire(Critmod._CritMod, "no_critmod");
                    critCode["no_libtaille"] = Taille.No_LibTaille;
                    return new TypeGencod(code, critCode)
                    {
                        Critmod = Critmod,
                        Taille = Taille
                    };
                }
            }
            // No match was found, so a new row of TypeDeCode is created with the code text.
            TClassTable critcode = _CritCodes.AddNewClassTable();
            critcode.SetPointeurMemoire(Critmod._CritMod, "no_critmod");
            critcode["no_libtaille"] = Taille.No_LibTaille;
            TClassTable code1 = critcode.GetTable("code");
            code1["type"] = (int)TypeDeCode;
            code1["code"] = Code;
            return new TypeGencod(code1, critcode)
            {
                Critmod = Critmod,
                Taille = Taille
            };
        }

        /// <summary>
        /// Adds a row whose code is produced by an AutoCodeBarres calculation from Codage. Its text
        /// stays empty, yet it passes ListCheckData and survives the blank cleanup.
        /// </summary>
        public TypeGencod AddGencodAutoCalcul(MetierModele.CritMod Critmod, MetierModele.Taille Taille, string Codage)
        {
            TClassTable critcode = _CritCodes.AddNewClassTable();
            critcode.SetPointeurMemoire(Critmod._CritMod, "no_critmod");
            critcode["no_libtaille"] = Taille.No_LibTaille;
            TClassTable code = critcode.GetTable("code");
            code["type"] = (int)TypeDeCode;
            code.AddAutoCalcul(new AutoCodeBarres(Codage, new TTypeDeCode[] { TypeDeCode }));
            return new TypeGencod(code, critcode)
            {
                Critmod = Critmod,
                Taille = Taille
            };
        }

        /// <summary>
        /// Wraps one code row with its critcode parent. Taille and Critmod are kept as objects in
        /// fields of the code row, so any wrapper built on the same row sees them.
        /// </summary>
        public class TypeGencod : MetierData
        {
            private TClassTable _Code;
            public MetierModele.Taille Taille
            {
                get
                {
                    return (MetierModele.Taille)_Code["taille"];
                }
                internal set
                {
                    _Code["taille"] = value;
                }
            }

            public MetierModele.CritMod Critmod
            {
                get
                {
                    return (MetierModele.CritMod)_Code["critmod"];
                }
                internal set
                {
                    _Code["critmod"] = value;
                }
            }

            public long? No_Code
            {
                get
                {
                    return (long?)_Code["no_code"];
                }

                set
                {
                    _Code["no_code"] = value;
                }
            }

            /// <summary>
            /// Reads return a trimmed value with null mapped to "". Writes store the trimmed value.
            /// </summary>
            public string Gencod
            {
                get
                {
                    return _Code["code"] == null ? "" : ((string)_Code["code"]).Trim();
                }
                set
                {
                    _Code["code"] = value.Trim();
                }
            }

            /// <summary>
            /// Indique si ce "code" correspond à un gencode, attention sa ne verifie pas si le code est unique.
            /// </summary>
            public bool IsGencod
            {
                get
                {
                    // Only checks for non-blank text; uniqueness is enforced in ListCheckData and
                    // at save.
                    return _Code["code"] != null && Gencod != "";
                }
            }

            /// <summary>
            /// Reads the size id from the critcode parent rather than from the stored Taille.
            /// </summary>
            public long No_Libtaille => (long)ParentClassTable["no_libtaille"];
            public MagicNumber MagicCritMod => Critmod.MagicCritMod;

            public TypeGencod(TClassTable Code, TClassTable CritCode) : base(CritCode) => _Code = Code;
        }

        ////***************************************************
        public Dictionary<long, List<List<TypeGencod>>> GetGencod(bool limitSaisie)
        {
            // Returns, for each critmod magic number, a list of pages with at most one code per
            // size per page. Rows without a resolved Taille are ignored.
            long key;
            Dictionary<long, List<TypeGencod>> dicOrigine = new Dictionary<long, List<TypeGencod>>();
            Dictionary<long, List<List<TypeGencod>>> gencod = new Dictionary<long, List<List<TypeGencod>>>();

            //Klasse les gencods par crit
            foreach (TClassTable _CodeBarre in (TClassTable)_CritCodes)
            {
                TypeGencod typeGencode = new TypeGencod(_CodeBarre.GetTable("code"), _CodeBarre);
                if (typeGencode.Taille != null)
                {
                    // Grouping is by the critmod's magic number, so critmods not yet saved are
                    // grouped too.
                    key = typeGencode.MagicCritMod.Magic;
                    if (!dicOrigine.ContainsKey(key))
                    {
                        dicOrigine.Add(key, new List<TypeGencod>());
                    }
                    dicOrigine[key].Add(typeGencode);
                }
            }
            foreach (KeyValuePair<long, List<TypeGencod>> _Gencod in dicOrigine)
            {
                // The key is turned back into a magic number to find the model's CritMod.
                gencod.Add(_Gencod.Key, _ReturnMultiList(_MetierModele.GetCritMod(MagicNumber.CreateMagic(_Gencod.Key)), _Gencod.Value, limitSaisie));
            }
            return gencod;
        }

        /// <summary>
        /// Numbers the non-blank codes within each size and returns the pages built from them. The
        /// highest count of codes in any size gives the number of pages.
        /// </summary>
        private List<List<TypeGencod>> _ReturnMultiList(MetierModele.CritMod CritMod, List<TypeGencod> Liste, bool limitSaisie)
        {
            int index = 0;
            long? no_lib = null;
            Dictionary<string, TypeGencod> d = new Dictionary<string, TypeGencod>();

            // Sorts by size order, then by code text. Blank codes get a string of nines so they
            // sort last within their size.
            Liste.Sort((x, y) =>
            {
                int diff = x.Taille.OrdreTaille.CompareTo(y.Taille.OrdreTaille);
                if (diff != 0)
                {
                    return diff;
                }
                string firstlinefile = x.Gencod;
                if (firstlinefile == "" || firstlinefile == null)
                {
                    firstlinefile = "99999999999999999999999999999"; //mettre à la fin d'une taille données les gencod vide
                }
                string lastlinefile = y.Gencod;
                if (lastlinefile == "" || lastlinefile == null)
                {
                    lastlinefile = "99999999999999999999999999999";//mettre à la fin d'une taille données les gencod vide
                }

                diff = firstlinefile.CompareTo(lastlinefile);
                return diff;
            });

            //Classe les gencods par portée
            int maj = -1;
            // Sizes are contiguous after the sort, so the index restarts at each new size.
            // Example: size A with codes x and y, then size B with z, gives keys "A-0", "A-1",
            // "B-0" and a maximum of 2.
            foreach (TypeGencod _Gencod in Liste)
            {
                if (no_lib != _Gencod.Taille.No_LibTaille)
                {
                    if (maj < index)
                    {
                        maj = index;
                    }
                    index = 0;
                    no_lib = _Gencod.Taille.No_LibTaille;
                }

                // Blank codes get no key and no index, so they never take a page slot.
                if (_Gencod.Gencod != "")
                {
                    string key = string.Format("{0}-{1}", _Gencod.Taille.No_LibTaille, index);
                    d.Add(key, _Gencod);
                    index++;
                }
            }
            // Covers the last size, which the change-of-size check inside the loop never sees.
            if (maj < index)
            {
                maj = index;
            }
            return _CreePages(CritMod, d, maj, limitSaisie);
        }

        /// <summary>
        /// Page j gets, for each size in model order, that size's j-th code. Any gap on a labeled
        /// size is filled with a new blank row. With the earlier example, page 0 holds x and z, and
        /// page 1 holds y and a new blank row for B.
        /// </summary>
        private List<List<TypeGencod>> _CreePages(MetierModele.CritMod CritMod, Dictionary<string, TypeGencod> dicGencod, int max, bool limitSaisie)
        {
            List<List<TypeGencod>> lstPage = new List<List<TypeGencod>>();
            // When no size has a code, max is 0 and no pages are returned, so no blank rows are
            // added.
            for (int inti = 0; inti < max; inti++)
            {
                lstPage.Add(new List<TypeGencod>());
            }
            for (int j = 0; j < max; j++)
            {
                foreach (MetierModele.Taille _Taille in _MetierModele._EncoursListeTaille)
                {
                    string key = string.Format("{0}-{1}", _Taille.No_LibTaille, j);
                    if (dicGencod.ContainsKey(key))
                    {
                        lstPage[j].Add(dicGencod[key]);
                    }
                    else if (_Taille.IsLibelle)
                    {
                        // With limitSaisie, sizes whose article does not exist for this critmod
                        // are left without a slot.
                        if (_Taille.No_LibTaille.HasValue)
                        {
                            if (limitSaisie)
                            {
                                if (!CritMod.isArticleExiste(_Taille.No_LibTaille.Value))
                                {
                                    continue;
                                }
                            }

                            // The new blank row is added to _CritCodes; if it stays blank, the
                            // before-save cleanup removes it.
                            TypeGencod code2 = AddGencod(CritMod, _Taille);
                            dicGencod.Add(key, code2);
                            lstPage[j].Add(dicGencod[key]);
                        }
                    }
                }
            }
            return lstPage;
        }

        /// <summary>
        /// Returns true when the critmod, matched by magic number, has a non-blank code for the
        /// size.
        /// </summary>
        public bool isSaisie(MetierModele.CritMod CritMod, long No_libtaille)
        {
            foreach (TClassTable _CodeBarre in (TClassTable)_CritCodes)
            {
                TypeGencod code = new TypeGencod(_CodeBarre.GetTable("code"), _CodeBarre);
                if (code != null)
                {
                    if (code.Critmod != null)
                    {
                        // Rows without a resolved Taille, or critmods with no _CritMod, cannot
                        // match.
                        if (code.Critmod._CritMod != null && code.Taille != null && CritMod._CritMod != null)
                        {
                            long magiccomare = code.Critmod._CritMod.MagicNumber.Magic;
                            if (magiccomare.Equals(CritMod._CritMod.MagicNumber.Magic))
                            {
                                if (code.Taille.No_LibTaille == No_libtaille)
                                {
                                    if (code.IsGencod)
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }

                }

            }
            return false;
        }

        /// <summary>
        /// Ajoute les gencods de chaque taille d'un modèle (sauf dans le cas des taille mulitiple)
        /// </summary>
        public List<TypeGencod> AddPageGencod(MetierModele.CritMod CritMod, bool limitSaisie)
        {
            // Returns one new blank code row for each labeled size with an id, in model size
            // order.
            List<TypeGencod> listeGencods = new List<TypeGencod>();

            foreach (MetierModele.Taille _taille in _MetierModele._EncoursListeTaille)
            {
                if (_taille.IsLibelle)
                {
                    if (_taille.No_LibTaille.HasValue)
                    {
                        // As in _CreePages, limitSaisie skips sizes that have no article for the
                        // critmod.
                        if (limitSaisie)
                        {
                            if (!CritMod.isArticleExiste(_taille.No_LibTaille.Value))
                            {
                                continue;
                            }
                        }

                        // Each call adds rows to _CritCodes even if the size already has a code.
                        // Rows left blank are dropped when the object is saved.
                        TypeGencod code2 = AddGencod(CritMod, _taille);
                        listeGencods.Add(code2);
                    }
                }
            }
            return listeGencods;
        }
    }
}
