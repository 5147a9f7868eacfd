/*
 * Saves the business object in three steps. BeginTransation validates the object, takes MutexRead,
 * raises the before-save events, opens or builds the transaction and save contexts and stores them
 * in _ContextTransaction. BlockSauvegarde writes each modified table and sends the resulting
 * instructions to the replicator, collecting returned numbers in Ret. Commit or RollBack then
 * releases the lock and clears _ContextTransaction. Reload after the save runs in a handler on the
 * inner transaction. Static helpers send bulk delete instructions outside this flow.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RepCommon;
using RepGestionBase.Replication;
using RepGestionSQL;
using logger;
using LoadResources;
using RepCommon.Constantes;
using TemplateObjet;

namespace RepMetier
{
    public abstract partial class CMetier : IMetier
    {
        /// <summary>
        /// Set only by BeginTransation and cleared by Commit and RollBack; BlockSauvegarde,
        /// SauvegardeParBlock, Commit and SetReload throw when it is null.
        /// </summary>
        private CMetier.ContextTransaction _ContextTransaction;


        /// <summary>
        ///     Générer une exception de type CheckException si le metier n'est pas valide,
        ///     où retourne la première exception si il y en a plusieurs.
        /// </summary>
        /// <param name="ContexteMetier"></param>
        public void DescriptionErrors(RepGestionBase.ContexteMetier ContexteMetier)
        {
            List<int> ListErreur = null;
            // CheckData can succeed in spite of errors when EvCheckData handlers force validation,
            // so this throws only when the check really fails.
            if (!CheckData(ContexteMetier, out ListErreur))
            {
                var builder = new StringBuilder();
                foreach (var r in ListErreur)
                {
                    builder.Append(DescriptionError(r));
                    builder.Append(" ,");
                }

                // A failed check always lists at least one error, so the builder ends with " ,"
                // and that separator is cut. Example: errors 3 and 7 with descriptions A and B
                // give "A ,B ," then "A ,B".
                builder.Remove(builder.Length - 2, 2);

                throw new UEG_Exception(ErrorCode.Critical,
                    LoadPack.StringFormat("Une des données n'est pas correcte : {0} dans l'objet {1} {2}",
                        builder.ToString(), GetType().ToString(),
                        GetQualification()))
                {
                    // The exception data carries the builder itself, the type name and the error
                    // number list, next to the formatted message.
                    Data =
                    {
                        {"details", builder},
                        {"metierobj", GetType().ToString()},
                        {"errorcodes", ListErreur}
                    }
                };
            }
        }


        /// <summary>
        /// The lock taken here stays held after return; only Commit, RollBack or the failure path
        /// of BlockSauvegarde release it.
        /// </summary>
        protected ContextTransaction BeginTransation(RepGestionBase.ContexteMetier ContexteMetier, bool Transaction = true, bool Reload = true)
        {
            // Validation runs before the lock is taken, so an invalid object throws without
            // locking or raising events.
            DescriptionErrors(ContexteMetier);
            var tr = new ContextTransaction();
            // The lock is taken outside the try, so the catch below releases only a lock that was
            // actually taken.
            tr.EnterMonitor(ContexteMetier.ProgressTraitment, MutexRead);
            try
            {
                // A context left from an earlier save is dropped, unless the business context
                // reports an open transaction, in which case this throws.
                if (_ContextTransaction != null)
                {
                    if (ContexteMetier.IsTransaction)
                    {
                        throw new UEG_Exception(ErrorCode.Critical,
                            LoadPack.StringFormat("Transaction déjà ouvert"));
                    }

                    _ContextTransaction = null;
                }

                tr.ContexteMetier = ContexteMetier;
                tr.Transaction = Transaction;
                tr.Reload = Reload;
                // ForceSauve is always set here; BlockSauvegarde then marks the tables as read
                // after writing, and RollBack calls AnnuleExist on them.
                tr.ForceSauve = true;

                if (EvMiseAjourVariable != null)
                {
                    EvMiseAjourVariable(this, new ContexteMetierEventArgs(ContexteMetier, this));
                }

                if (EvAvantSauvegarde != null)
                {
                    EvAvantSauvegarde(this, new ContexteMetierEventArgs(ContexteMetier, this));
                }

                foreach (var pmA in _ContexteCMetier.PluginMetiers.Values)
                foreach (var pm in pmA.Values)
                {
                    pm.OnAvantSauvegarde(ContexteMetier, this);
                }

                if (Transaction)
                {
                    // This passes the Reload parameter; a caller that changes Reload on the
                    // returned context afterwards changes only what the reload handler below
                    // reads.
                    tr.InterContexteTransaction = ContexteMetier.Transaction(tr.Reload);
                    // When several saved data entries are ContexteDeSauvegarde, the last one found
                    // is used.
                    foreach (var o in tr.InterContexteTransaction.DonneesTransaction)
                    {
                        if (o is ContexteDeSauvegarde)
                        {
                            tr.ContextedeSauvegarde = (ContexteDeSauvegarde) o;
                        }
                    }
                }
                else
                {
                    tr.InterContexteTransaction = new RepGestionBase.ContexteMetier.ContexteTransaction();
                }

                // With no save context found, or without a transaction, a new one is built from
                // the segmentation flag and ErreurStop and added to the transaction data, so later
                // lookups in the same transaction find it.
                if (tr.ContextedeSauvegarde == null)
                {
                    tr.ContextedeSauvegarde = new ContexteDeSauvegarde(_SegmentationMagasin, ErreurStop);
                    tr.InterContexteTransaction.DonneesTransaction.Add(tr.ContextedeSauvegarde);
                }

                // Runs when the inner transaction raises its reload event, for example from Commit
                // without a transaction. Numbers are added to Ret each time, whether Reload is set
                // or not.
                tr.InterContexteTransaction.EvReloadTClasseTable += (sender, e) =>
                {
                    tr.Ret.Add(e.NoReturns);
                    if (tr.Reload)
                    {
                        // One table marked for deletion is enough to reset the whole object to an
                        // empty, unread state; otherwise the collected numbers go to the save
                        // context and every RWW table is marked read in cascade, with one shared
                        // set across all tables.
                        var removetable = false;
                        foreach (var t in ClassTables)
                        {
                            if (t.A_Supprimer)
                            {
                                removetable = true;
                            }
                        }

                        if (removetable)
                        {
                            NewMetier();

                            _SqlPCState = SqlPCState.NonLue;
                        }
                        else
                        {
                            tr.ContextedeSauvegarde.SetMagic(tr.Ret);

                            var added = new HashSet<TClassTable>();
                            foreach (var t in ClassTables)
                            {
                                if ((t.TypeRW & TypeRW.RWW) == TypeRW.RWW)
                                {
                                    t.SetLectureAllCascade(added);
                                }
                            }

                            _SqlPCState = SqlPCState.Lue;
                        }
                    }

                    // Plugins and then EvApresSauvegarde are told of the save on every reload
                    // event, also when Reload is false.
                    foreach (var pmA in _ContexteCMetier.PluginMetiers.Values)
                    foreach (var pm in pmA.Values)
                    {
                        pm.OnApresSauvegarde(tr.ContexteMetier, this, tr.Ret, tr.ContextedeSauvegarde);
                    }

                    if (EvApresSauvegarde != null)
                    {
                        EvApresSauvegarde(this,
                            new ContexteMetierNoReturnsEventArgs(tr.ContexteMetier, this, tr.Ret,
                                tr.ContextedeSauvegarde));
                    }
                };
                // The context is stored only once every step above has succeeded.
                _ContextTransaction = tr;
                return tr;
            }
            catch
            {
                // Any failure after the lock was taken releases it before rethrowing.
                tr.ExitMonitor(MutexRead);
                throw;
            }
        }

        protected void BlockSauvegarde()
        {
            if (_ContextTransaction == null)
            {
                throw new UEG_Exception(ErrorCode.Critical,
                    LoadPack.StringFormat("Transaction n'est pas ouvert {0}", GetType().ToString()));
            }

            // A cancel request stops the save here, before anything is written, and each call
            // counts one item made in the progress stats.
            _ContextTransaction.ContexteMetier.ProgressTraitment.CancelCheck();
            _ContextTransaction.ContexteMetier.ProgressTraitment.Stats.CurrentNbMade++;
            try
            {
                if (EvAvantSauvegardeBlock != null)
                {
                    EvAvantSauvegardeBlock(this,
                        new ContexteMetierNoReturnsEnTransactionEventArgs(_ContextTransaction.ContexteMetier, this,
                            _ContextTransaction.Ret, _ContextTransaction.ContextedeSauvegarde, _ContextTransaction));
                }

                // Only tables that report a modification are written; each write may return
                // several instruction blocks.
                foreach (var t in ClassTables)
                {
                    if (t.IsModification)
                    {
                        var InfoBlocks = t.Write(_ContextTransaction.ContextedeSauvegarde);
                        if (InfoBlocks != null)
                        {
                            foreach (BlockInstructions.InformationBlock Bif in InfoBlocks)
                            {
                                _ContextTransaction.ContexteMetier.ProgressTraitment.CancelCheck();
                                if (Bif.Instructions.Count != 0)
                                {
                                    // Without segmentation the shop list sent is empty, even when
                                    // the block names shops.
                                    var magasins = new string[0];
                                    if (_SegmentationMagasin)
                                    {
                                        magasins = Bif.Magasins;
                                    }

                                    // Uses the object's own block size, where 0 means one send for
                                    // the whole block.
                                    SauvegardeParBlock(_TailleBlockInstructions, Bif.GetInstuctions(), magasins);
                                }
                            }
                        }
                    }
                }

                if (EvApresSauvegardeAvantCommit != null)
                {
                    EvApresSauvegardeAvantCommit(this,
                        new ContexteMetierNoReturnsEnTransactionEventArgs(_ContextTransaction.ContexteMetier, this,
                            _ContextTransaction.Ret, _ContextTransaction.ContextedeSauvegarde, _ContextTransaction));
                }

                // Every table is marked read here, not only the RWW ones as in the reload handler.
                if (_ContextTransaction.ForceSauve)
                {
                    var added = new HashSet<TClassTable>();
                    foreach (var t in ClassTables)
                    {
                        t.SetLectureAllCascade(added);
                    }
                }
            }
            catch
            {
                // On failure the database transaction is rolled back and the lock released, errors
                // from both are swallowed, and the first exception is rethrown.
                // _ContextTransaction stays set, so a later RollBack still runs; its second lock
                // release is ignored by the ContextTransaction counter.
                try
                {
                    try
                    {
                        if (_ContextTransaction.Transaction)
                        {
                            _ContextTransaction.ContexteMetier.RollBack();
                        }
                    }
                    finally
                    {
                        _ContextTransaction.ExitMonitor(MutexRead);
                    }
                }
                catch
                {
                }

                throw;
            }
        }

        /// <summary>
        /// A null shop list becomes an empty array, and priority and job type fall back to the
        /// object's own values when not given. Each send adds its returned number to Ret of the
        /// open save.
        /// </summary>
        protected void SauvegardeParBlock(int TailleBlockInstructions, Instructions Instructions,
            string[] No_Magasins = null, RepPriorities? RepPriorities = null, JobTypes? JobTypes = null,
            bool Differee = false)
        {
            if (No_Magasins == null)
            {
                No_Magasins = new string[0];
            }

            var rp = _RepPriorities;
            if (RepPriorities.HasValue)
            {
                rp = RepPriorities.Value;
            }

            var jt = _JobTypes;
            if (JobTypes.HasValue)
            {
                jt = JobTypes.Value;
            }

            if (_ContextTransaction == null)
            {
                throw new UEG_Exception(ErrorCode.Critical,
                    LoadPack.StringFormat("Transaction n'est pas ouvert {0}", GetType().ToString()));
            }

            // Size 0, or no more instructions than the size, means a single send. Otherwise
            // instructions are grouped until ConditionCoupureInstruction cuts: with size 3 and 7
            // instructions the sends hold 3, 3, then the remaining 1.
            if (TailleBlockInstructions == 0 || Instructions.Count <= TailleBlockInstructions)
            {
                _ContextTransaction.Ret.Add(_ContextTransaction.ContexteMetier.SendToReplicateur(Instructions,
                    rp,
                    jt,
                    No_Magasins,
                    Differee));
            }
            else
            {
                var LocalInstructions = new Instructions();
                foreach (Instruction instruction in Instructions)
                {
                    LocalInstructions.Add(instruction);
                    if (ConditionCoupureInstruction(LocalInstructions, instruction, TailleBlockInstructions))
                    {
                        // A cancel request can stop the save between two sends, leaving earlier
                        // sends already made.
                        _ContextTransaction.ContexteMetier.ProgressTraitment.CancelCheck();

                        _ContextTransaction.Ret.Add(_ContextTransaction.ContexteMetier.SendToReplicateur(LocalInstructions,
                            rp,
                            jt,
                            No_Magasins,
                            Differee));
                        LocalInstructions = new Instructions();
                    }
                }

                if (LocalInstructions.Count > 0)
                {
                    _ContextTransaction.Ret.Add(_ContextTransaction.ContexteMetier.SendToReplicateur(LocalInstructions, rp, jt, No_Magasins,
                        Differee));
                    LocalInstructions = new Instructions();
                }
            }
        }

        /// <summary>
        /// Ends the save whether it succeeds or fails: the finally block always releases the lock
        /// and clears the open save.
        /// </summary>
        protected void Commit()
        {
            RepGestionBase.ContexteMetier.ContexteTransaction ct = null;
            RepGestionBase.ContexteMetier.ContextEventCommitArgs argsContextEventComit = null;
            var ctr = _ContextTransaction;
            if (ctr == null)
            {
                throw new UEG_Exception(ErrorCode.Critical,
                    LoadPack.StringFormat("Transaction n'est pas ouvert {0}", GetType().ToString()));
            }

            try
            {
                // Moves the progress to the next step only when one remains. Example: step index 1
                // of 3 steps becomes 2; at index 2, 3 is not below 3 and nothing changes.
                if (ActiveAutoStepIndex &&
                    ctr.ContexteMetier.ProgressTraitment.Stats.CurrentStepIndex + 1 <
                    ctr.ContexteMetier.ProgressTraitment.Stats.NbSteps)
                {
                    ctr.ContexteMetier.ProgressTraitment.Stats.ChangeToStep(
                        ++ctr.ContexteMetier.ProgressTraitment.Stats.CurrentStepIndex, ctr.ContexteMetier.Compteur);
                }

                // With a transaction the business context commits it; without one the reload event
                // is raised here with the collected numbers, and the inner context is kept for the
                // closing event.
                if (ctr.Transaction)
                {
                    ctr.ContexteMetier.Commit();
                }
                else
                {
                    argsContextEventComit = new RepGestionBase.ContexteMetier.ContextEventCommitArgs(ctr.Ret);
                    ctr.InterContexteTransaction.OnEvReload(
                        argsContextEventComit);
                    ct = ctr.InterContexteTransaction;
                }
            }
            finally
            {
                // The closing event is raised only after the lock is released and the field
                // cleared, and only when the reload event above completed, since ct is set only
                // then.
                ctr.ExitMonitor(MutexRead);
                _ContextTransaction = null;
                ct?.OnEvCloture(
                    argsContextEventComit);
            }
        }

        protected void SetReload()
        {
            if (_ContextTransaction == null)
            {
                throw new UEG_Exception(ErrorCode.Critical,
                    LoadPack.StringFormat("Transaction n'est pas ouvert {0}", GetType().ToString()));
            }

            // Pushes the numbers collected so far into the save context, as the reload handler
            // does when Reload is set.
            _ContextTransaction.ContextedeSauvegarde.SetMagic(_ContextTransaction.Ret);
        }

        /// <summary>
        /// With no open save this only clears the field. The lock is released even when the
        /// database rollback throws, and the field is cleared even when the release throws.
        /// </summary>
        protected void RollBack()
        {
            try
            {
                if (_ContextTransaction != null)
                {
                    try
                    {
                        if (_ContextTransaction.Transaction)
                        {
                            _ContextTransaction.ContexteMetier.RollBack();
                        }

                        // Tables are told to undo their existence state only for saves started by
                        // BeginTransation, which always sets ForceSauve.
                        if (_ContextTransaction.ForceSauve)
                        {
                            foreach (var t in ClassTables)
                            {
                                t.AnnuleExist();
                            }
                        }
                    }
                    finally
                    {
                        _ContextTransaction.ExitMonitor(MutexRead);
                    }
                }
            }
            finally
            {
                _ContextTransaction = null;
            }
        }


        /// <summary>
        /// The block being filled already holds the current instruction; the default cuts once its
        /// count reaches the size.
        /// </summary>
        protected virtual bool ConditionCoupureInstruction(Instructions InsTemp, Instruction InsEnCours,
            int TailleBlockInstructions)
        {
            return InsTemp.Count >= TailleBlockInstructions;
        }

        #region DeleteMasse
        /// <summary>
        /// Fonction static permettant de génerer une instruction 
        /// delete masse
        /// Attention le template doit avoir pour premier colonne le numéro
        /// </summary>
        /// <param name="ContexteMetier"></param>
        /// <param name="query"></param>
        /// <param name="Table"></param>
        /// <param name="Maxcount"></param>
        protected static void DeleteMasseSQL(RepGestionBase.ContexteMetier ContexteMetier, string query, string Table, int Maxcount)
        {
            // The query's first column is read as a string per row, and one bulk delete is sent
            // every Maxcount numbers, then one for the rest. Example: Maxcount 100 and 250 rows
            // give sends of 100, 100 and 50. These sends do not go through an open save and are
            // not added to any Ret.
            var listno = new List<string>();
            ContexteMetier.SQLReader(query, (data) =>
            {
                listno.Add(data.DataReader.GetString(0));
                if (listno.Count >= Maxcount)
                {
                    var DeleteMasse = new InstructionDeleteMasse(Table, listno)
                    {
                        Erreur = false
                    };
                    ContexteMetier.SendToReplicateur(new Instructions { DeleteMasse }, RepPriorities.PreProduction, JobTypes.Command_Instruction, null);
                    listno = new List<string>();
                }
            });

            if (listno.Count > 0)
            {
                var DeleteMasse = new InstructionDeleteMasse(Table, listno)
                {
                    Erreur = false
                };
                ContexteMetier.SendToReplicateur(new Instructions { DeleteMasse }, RepPriorities.PreProduction, JobTypes.Command_Instruction, null);
                listno = new List<string>();
            }
        }

        /// <summary>
        /// Fonction static permettant de génerer une instruction 
        /// delete masse
        /// Attention le template doit avoir pour premier colonne le numéro
        /// </summary>
        /// <param name="ContexteMetier"></param>
        /// <param name="query"></param>
        /// <param name="Table"></param>
        /// <param name="condition"></param>
        /// <param name="refcondition1"></param>
        /// <param name="refcondition2"></param>
        /// <param name="Maxcount"></param>
        protected static void DeleteMasseSQL(RepGestionBase.ContexteMetier ContexteMetier, string query, string Table, string condition, string refcondition1, string refcondition2, int Maxcount)
        {
            // One conditional delete is built per row, using columns 0 and 1 as the values of
            // refcondition1 and refcondition2, and they are sent in groups of Maxcount, then the
            // rest.
            var ins = new Instructions();
            ContexteMetier.SQLReader(query, (data) =>
            {
                var DeleteDetail = new InstructionDeleteWithCondition(Table, condition, new Field(refcondition1, data.DataReader.GetString(0)), new Field(refcondition2, data.DataReader.GetString(1)))
                {
                    Erreur = false
                };
                ins.Add(DeleteDetail);
                if (ins.Count >= Maxcount)
                {
                    ContexteMetier.SendToReplicateur(ins, RepPriorities.PreProduction, JobTypes.Command_Instruction, null);
                    
                    ins = new Instructions();
                }
            });

            if (ins.Count > 0)
            {
                ContexteMetier.SendToReplicateur(ins, RepPriorities.PreProduction, JobTypes.Command_Instruction, null);
               
                ins = new Instructions();
            }
        }

        /// <summary>
        /// Fonction static permettant de génerer une instruction 
        /// delete
        /// </summary>
        /// <param name="ContexteMetier"></param>
        /// <param name="Table"></param>
        /// <param name="no"></param>
        protected static void DeleteMasseSQL(RepGestionBase.ContexteMetier ContexteMetier, string Table, long no)
        {
            // A single delete of one number, sent on its own and outside any open save.
            var DeleteMasse = new InstructionDelete(Table, no.ToString())
            {
                Erreur = false
            };
            ContexteMetier.SendToReplicateur(new Instructions { DeleteMasse }, RepPriorities.PreProduction, JobTypes.Command_Instruction, null);
        }

        /// <summary>
        /// Retourne true si l'enregistrement no de la table a une quarantaine renseignée et non nulle
        /// </summary>
        /// <param name="ContexteMetier"></param>
        /// <param name="Table"></param>
        /// <param name="no"></param>
        protected static bool IsDeleteMasseSQL(RepGestionBase.ContexteMetier ContexteMetier, string Table, long no)
        {
            // The table name fills both placeholders: table T and number 42 give "SELECT
            // quarantaine FROM T WHERE no_T = 42". A null or zero result gives false, anything
            // else true.
            var quarantaine =
                (int?)ContexteMetier.SQLReader(string.Format("SELECT quarantaine FROM {1} WHERE no_{1} = {0}", no, Table));
            if (quarantaine == 0 || !quarantaine.HasValue)
                return false;
            return true;
        }
        #endregion
        /// <summary>
        ///     Permet de signifier la modification.
        /// </summary>
        public void ForceNonModification()
        {
            // Skipped when any table reports a creation; otherwise each RWW table is marked read
            // in cascade, with one set shared across them.
            if (!IsCreation())
            {
                var added = new HashSet<TClassTable>();
                foreach (var t in ClassTables)
                {
                    if ((t.TypeRW & TypeRW.RWW) == TypeRW.RWW)
                    {
                        t.SetLectureAllCascade(added);
                    }
                }
            }
        }
    }
}
