/*
 * Compacts old log files into bzip2 archives, reassigns free licence tokens that other replicators
 * have asked this service for, and hands out free tokens locally, falling back to other kinds when
 * the requested kind is exhausted. It also registers this replicator in the replication tables: a
 * master service first deletes other top-level replicators that have no children, then inserts its
 * own row. It refreshes the replicator numbers and master address held in Env, deletes tokens by
 * uid, and loads the licence's tokens from the database, purging expired ones. The in-memory token
 * list _LTokens is read and changed only under LTokensMutex. Two semaphores keep log compaction
 * and pending-transfer runs from overlapping.
 */
using System;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ICSharpCode.SharpZipLib.BZip2;
using IDaemon;
using IOLicence;
using logger;
using LoadResources;
using NetworkLayer;
using NetworkLayer.Comm;
using RepClient.Utilitaires;
using RepCommon;
using RepCommon.Constantes;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using TemplateObjet;
using TemplateObjet.API;

namespace RepDaemon
{
    public sealed partial class RepDaemon : ReplicationDaemon, IServiceDaemon
    {
        #region HTTPS Service Repositories

        #region jetons !
        /// <summary>
        /// Compresses every .log file of each NUR folder under LogSystem.LogFilePath into a sibling
        /// .bz2 file and deletes the source, reporting each step through tt; errors are logged and
        /// never reach the caller.
        /// </summary>
        public async Task CompactLogFilesAsync(ProgressTraitment tt)
        {
            using (tt.Doing("Archivage des journaux"))
            {
                using (tt.Doing("Attente disponibilité"))
                {
                    // The wait sits outside the try, so the finally below releases the semaphore
                    // only after it was actually acquired; the wait itself takes no cancellation
                    // token.
                    await _CompactLogSyncObj.WaitAsync();
                }
                try
                {
                    using (tt.Doing("Archivage"))
                    {
                        // Returning from inside the try still runs the finally, so the semaphore
                        // is released when there is no log folder.
                        if (!Directory.Exists(LogSystem.LogFilePath)) return;
                        foreach (int nur in tt.Logs.LogSystem.ListLogNURs())
                        {
                            using (tt.Doing("Archivage des journaux du NUR {0}", nur))
                            {
                                
                                string nurPath = Path.Combine(LogSystem.LogFilePath, nur.ToString());
                                // The last file that ULogSystem.FetchLogFiles lists for the folder
                                // is compared by full path below and left uncompressed; null when
                                // the folder lists nothing, which excludes no file.
                                var lastAlowed = ULogSystem.FetchLogFiles(nurPath).LastOrDefault();
                                foreach (var fic in Directory.GetFiles(nurPath))
                                {
                                    // Cancellation surfaces as an exception that the outer catch
                                    // logs, ending the whole pass; files already archived stay
                                    // archived.
                                    tt.CancelCheck();
                                    // Only files ending in .log are candidates, so existing .bz2
                                    // archives and other files in the folder are never touched.
                                    if (fic.EndsWith(".log") && lastAlowed != fic)
                                    {
                                        string target_fic = fic + ".bz2";
                                        // An archive already on disk is kept as is and only the
                                        // source is removed, so a later pass never recompresses a
                                        // file and never overwrites its archive.
                                        if (File.Exists(target_fic))
                                        {
                                            File.Delete(fic);
                                        }
                                        else
                                        {
                                            using (var doingArchive = tt.Doing("Archivage du fichier {0}", Path.GetFileName(fic)))
                                            {
                                                // Compression writes to a temporary file that is
                                                // moved onto the .bz2 name only when complete, so a
                                                // cancelled or failed run never leaves a truncated
                                                // archive under the final name.
                                                var new_fic = GetNewTmpFilename();
                                                doingArchive.SetProgress("compression (initialisation)");
                                                try
                                                {
                                                    // 512 << 10 is 524288 bytes, a 512 KiB read buffer.
                                                    byte[] tmpBuffer = new byte[512 << 10];
                                                    using (Stream FromStream = new FileStream(fic, FileMode.Open, FileAccess.Read, FileShare.Read))
                                                    {
                                                        long totalLength, readed;
                                                        totalLength = FromStream.Length; readed = 0;
                                                        using (var toStream = new BZip2OutputStream(new FileStream(new_fic, FileMode.Create, FileAccess.ReadWrite, FileShare.None)))
                                                        {
                                                            int curLen;
                                                            do
                                                            {
                                                                tt.CancelCheck();
                                                                curLen = FromStream.Read(tmpBuffer, 0, tmpBuffer.Length);
                                                                if (curLen > 0)
                                                                {
                                                                    toStream.Write(tmpBuffer, 0, curLen);
                                                                    readed += curLen;
                                                                    // The fraction read drives the progress text; for
                                                                    // example 1 MiB read out of 4 MiB gives 0.25, shown
                                                                    // as about 25 % by the P0 format.
                                                                    doingArchive.SetProgress("compression ({0:P0})", totalLength == 0 ? 100.0 : ((double)readed / totalLength));
                                                                }
                                                            } while (curLen > 0);
                                                        }
                                                    }
                                                    // Attributes are set on the temporary file before
                                                    // the move, so the archive appears under its final
                                                    // name already read-only and hidden.
                                                    File.SetAttributes(new_fic, FileAttributes.ReadOnly | FileAttributes.Archive | FileAttributes.Hidden);
                                                    doingArchive.SetProgress("déplacement archive");
                                                    File.Move(new_fic, target_fic);
                                                    doingArchive.SetProgress("suppression journal");
                                                    // The source log is deleted only after the move
                                                    // succeeded, so a failure never loses the only copy.
                                                    File.Delete(fic);
                                                }
                                                catch
                                                {
                                                    // Any failure, including cancellation, removes the
                                                    // partial temporary file and rethrows to the outer
                                                    // catch, which stops the pass for all remaining
                                                    // NURs.
                                                    File.Delete(new_fic);
                                                    throw;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        return;
                    }
                }
                catch (Exception ex)
                {
                    tt.Logs.Error(ex, "Erreur lors de l'archivage des journaux");
                    return;
                }
                finally
                {
                    // Runs on every exit path once the wait has completed, including the early
                    // returns and logged errors.
                    _CompactLogSyncObj.Release();
                }
            }
        }
        /// <summary>
        /// Starts a background task that satisfies rows of rep_wanted_token asking this service to
        /// give up tokens, in a single prioritised operation.
        /// </summary>
        private void RunPendingTokensTransferts()
        {
            BackgroundTaskRun(async ctx =>
            {
                using (ctx.Doing("Traitement des transferts de jetons en souffrance"))
                {
                    using (ctx.Doing("Attente de la ressource"))
                    {
                        // Unlike log compaction, this wait honours the task's cancellation token;
                        // a cancelled wait throws before the try, so no release happens.
                        await _DoingTokenPendingTransfert.WaitAsync(ctx.ProgressTraitment.CancellationToken).ConfigureAwait(false);
                    }
                    try
                    {
                        // Built lazily by the row callback, so an empty result performs no
                        // database write.
                        Operation op = null;
                        // Selects requests whose source replicator (no_rep_replicateur_from) is
                        // this service, matched on its host name and listen port, with the
                        // requesting replicator and the wanted token kind as text.
                        await ctx.SqlForEachAsync("SELECT wt.no_rep_wanted_token::varchar, wt.no_rep_replicateur::varchar, wt.type::varchar FROM rep_wanted_token AS wt LEFT JOIN rep_replicateur AS r ON (r.no_rep_replicateur = wt.no_rep_replicateur_from) WHERE r.url = {0} AND r.port = {1}", r =>
                        {
                            string no_interne = r.GetString(0), no_rep_replicateur = r.GetString(1);
                            // The kind text must be a TokenKind member name; anything else throws,
                            // and the catch below logs the error and abandons the whole batch.
                            var ttk = (TokenKind)Enum.Parse(typeof(TokenKind), r.GetString(2));
                            lock (LTokensMutex)
                            {
                                var next = FindNextFreeToken(ctx.ProgressTraitment, ttk);

                                // For each request the first free local token of the wanted kind
                                // is moved to the requester and the request row deleted; requests
                                // with no matching free token are left for a later run.
                                if (next != null && next.State.HasFlag(TokenState.Free))
                                {
                                    if (op == null) op = new Operation();
                                    op.Instructions.Add(new InstructionUpdate("rep_token", new[] { new Field("no_rep_replicateur", no_rep_replicateur) }, next.NoInterne));
                                    op.Instructions.Add(new InstructionDelete("rep_wanted_token", no_interne));
                                    // Removing the token from the in-memory list at once keeps the
                                    // following request rows from being given the same token.
                                    _LTokens.Remove(next);
                                }
                            }
                        }, _config.HostName, (int)_config.ListenPort).ConfigureAwait(false);
                        if (op != null && op.Instructions.Count > 0)
                        {
                            op.Priority = RepPriorities.Prioritaire;
                            using (ctx.Doing("Transfert des jetons"))
                            {
                                // TraitementOperation is synchronous, so it is pushed to the
                                // thread pool to avoid blocking the async flow.
                                await Task.Run(() => op.TraitementOperation(ctx)).ConfigureAwait(false);
                            }
                        }
                        return;
                    }
                    catch (Exception ex)
                    {
                        ctx.Logs.Error(new UEG_Exception(ex, 33554579));
                    }
                    finally
                    {
                        _DoingTokenPendingTransfert.Release();
                    }
                }
            });
        }

        /// <summary>
        /// Returns the first token, in list order, that is free and whose original kind matches
        /// exactly, or null; the lock is re-entrant, so callers already holding LTokensMutex can
        /// call it.
        /// </summary>
        public Token FindNextFreeToken(ProgressTraitment OperationTraitment, TokenKind KindWanted)
        {
            lock (LTokensMutex)
            {
                foreach (var token in LTokens)
                {
                    if (token.State.HasFlag(TokenState.Free) && token.OriginalToken.Kind == KindWanted) return token;
                }
            }
            return null;
        }

        /// <summary>
        /// Reserves a free token, falling back to other kinds and marking the result Substituted
        /// when the exact kind is exhausted.
        /// </summary>
        public Token GetAvailableToken(ProgressTraitment OperationTraitment, TokenKind KindWanted)
        {
            Token TheToken = null;
            try
            {
                lock (LTokensMutex)
                {
                    TheToken = FindNextFreeToken(OperationTraitment, KindWanted);
                    if ((TheToken == null))
                    {
                        // Auto falls back through Manual, Test, Temp, External and Locale in that
                        // order; Temp falls back to Manual then Test; every other kind has no
                        // fallback and may yield null.
                        if (KindWanted == TokenKind.Auto)
                        {
                            TheToken = FindNextFreeToken(OperationTraitment, TokenKind.Manual);
                            if (TheToken == null) TheToken = FindNextFreeToken(OperationTraitment, TokenKind.Test);
                            if ((TheToken == null))
                            {
                                TheToken = FindNextFreeToken(OperationTraitment, TokenKind.Temp);
                            }
                            if ((TheToken == null))
                            {
                                TheToken = FindNextFreeToken(OperationTraitment, TokenKind.External);
                            }
                            if ((TheToken == null))
                            {
                                TheToken = FindNextFreeToken(OperationTraitment, TokenKind.Locale);
                            }
                        }
                        else if (KindWanted == TokenKind.Temp)
                        {
                            TheToken = FindNextFreeToken(OperationTraitment, TokenKind.Manual);
                            if (TheToken == null) TheToken = FindNextFreeToken(OperationTraitment, TokenKind.Test);
                        }
                        if ((TheToken != null))
                        {
                            // Example: Auto requested, no free Auto or Manual token, a free Test
                            // token exists; that token ends with Substituted and Used set and Free
                            // cleared.
                            TheToken.State |= TokenState.Substituted;
                        }
                    }

                    // Search and state change happen under the same lock, so two concurrent
                    // callers cannot reserve the same token.
                    if ((TheToken != null))
                    {
                        TheToken.State &= ~TokenState.Free;
                        TheToken.State |= TokenState.Used;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one while the lock is held, is rethrown wrapped in
                // UEG_Exception; the lock is released by the lock statement first.
                throw new UEG_Exception(ex, 33554554);
            }
            return TheToken;
        }
        /// <summary>
        /// Returns the no_profil chosen by the handler below: the first profile in ascending order
        /// whose type_prog is the Locale kind's number, else the last profile read, or "" when the
        /// table is empty.
        /// </summary>
        public string SearchMainTokenProfil(ProgressTraitment SearchTraitment, DbConnection SqlConnection)
        {
            SQLDirectReader MainTokenProfilReader = new SQLDirectReader(SqlConnection, "SELECT no_profil, type_prog FROM profil ORDER BY no_profil ASC");
            MainTokenProfilReader.DatasTraitment += searchMainTokenProfilTraitment_DatasTraitment;
            MainTokenProfilReader.Execute(SearchTraitment);
            return (string)MainTokenProfilReader.ContextReturnData;
        }

        /// <summary>
        /// Example: rows (1, Manual), (2, Locale), (3, Locale) stop at the second row and yield
        /// "2"; with no Locale row the last no_profil read is kept.
        /// </summary>
        private void searchMainTokenProfilTraitment_DatasTraitment(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
        {
            Reader.ContextReturnData = "";
            while (SqlDataResult.DataReader.Read())
            {
                Reader.CancelCheck();
                Reader.ContextReturnData = SqlDataResult.DataReader.GetString(0);
                // The comparison uses the integer value of TokenKind.Locale, so type_prog must
                // store the enum's numeric value.
                if (SqlDataResult.DataReader.GetInt32(1) == Convert.ToInt32(TokenKind.Locale)) break;
            }
        }

        /// <summary>
        /// Returns the smallest store number as text, or null when the store table is empty; MIN
        /// then yields a single NULL row.
        /// </summary>
        private string GetNoFirstMagasin(ProgressTraitment GetNoMagTraitment, DbConnection SqlConnection)
        {
            SQLDirectReader ReaderNoMagasin = new SQLDirectReader(SqlConnection, "SELECT MIN(no_magasin) FROM magasin");
            ReaderNoMagasin.DatasTraitment += SQLDirectReader.ReadScalarDataTraitment;
            ReaderNoMagasin.Execute(GetNoMagTraitment);
            if (ReaderNoMagasin.ContextReturnData == null || Convert.ToString(ReaderNoMagasin.ContextReturnData) == "")
            {
                return null;
            }

            return Convert.ToString(ReaderNoMagasin.ContextReturnData);
        }

        /// <summary>
        /// Makes sure this replicator is registered and loads its store number into _No_Magasin;
        /// only a master service cleans up and creates rows.
        /// </summary>
        private void CheckReplicateurs(ContexteReplicateur ctx)
        {
            RefreshEnv(ctx);
            if (_config.IsMasterRep)
            {
                var rep_tlr = new List<string[]>();
                // Top-level replicators are those with a null or zero master; this service is
                // excluded by its own host and port, so any row found is an extra top-level
                // service.
                SQLDirectReader reader = new SQLDirectReader(ctx.SqlConnection, string.Format("SELECT no_rep_replicateur, url, port FROM rep_replicateur WHERE (no_replicateur_maitre IS NULL OR no_replicateur_maitre = 0) AND NOT (url = '{0}' AND port = {1})", SqlEscape(_config.HostName), _config.ListenPort));
                reader.DatasTraitment += (rdr, result) =>
                {
                    while (result.DataReader.Read())
                    {
                        rep_tlr.Add(new string[] { result.DataReader.GetString(0), result.DataReader.GetString(1) + ":" + result.DataReader.GetString(2) });
                    }
                };
                reader.ContextReturnData = rep_tlr;
                reader.Execute(ctx.ProgressTraitment);
                if (rep_tlr.Count > 0)
                {
                    ctx.Logs.Warning("Votre schéma de réplication présente plusieurs services de niveau TLR, un nettoyage est nécessaire...");
                    var op = new Operation();
                    foreach (var arr in rep_tlr)
                    {
                        // A candidate that other replicators list as their master is kept and only
                        // warned about, because deleting it would orphan them.
                        SQLDirectReader child = new SQLDirectReader(ctx.SqlConnection, string.Format("SELECT count(*) FROM rep_replicateur WHERE no_replicateur_maitre = '{0}'", SqlEscape(arr[0])));
                        child.DatasTraitment += SQLDirectReader.ReadScalarDataTraitment;
                        child.Execute(ctx.ProgressTraitment);
                        if (Convert.ToInt32(child.ContextReturnData) > 0)
                        {
                            var desc = LoadPack.StringFormat("Le service de réplication «{0}» n'a pas pu être supprimé du schéma de réplication car d'autres services en dépendent...", arr[1]);
                            ctx.Logs.Warning("{0}", desc);
                        }
                        else
                        {
                            ctx.Logs.Info("Le service de réplication «{0}» va être supprimé du schéma de réplication...", arr[1]);
                            // Deletion order matters: token requests made by or addressed to the
                            // replicator, then its tokens, then the replicator row itself.
                            op.Instructions.Add(new InstructionDeleteWithCondition("rep_wanted_token", string.Format("no_rep_replicateur = '{0}' OR no_rep_replicateur_from = '{0}'", SqlEscape(arr[0])), new[] { new Field("no_rep_replicateur", arr[0]), new Field("no_rep_replicateur_from", arr[0]) }, false));
                            op.Instructions.Add(new InstructionDeleteWithCondition("rep_token", string.Format("no_rep_replicateur = '{0}'", SqlEscape(arr[0])), new[] { new Field("no_rep_replicateur", arr[0]) }, false));
                            op.Instructions.Add(new InstructionDelete("rep_replicateur", arr[0]));
                        }
                    }
                    if (op.Instructions.Count > 0)
                    {
                        // Triggers are disabled for these deletions, and Env and the queue are
                        // refreshed afterwards because the replication tables changed.
                        op.DisableTriggers = true;
                        op.TraitementOperation(ctx.ProgressTraitment, CreateEnvironment(), ctx.SqlConnection);
                        RefreshEnv(ctx);
                        InvalidateQueue();
                    }
                }
                // An empty NoReplicateur, set by RefreshEnv, means no row matches this service's
                // host and port.
                if (Env.NoReplicateur == "")
                {
                    ctx.Logs.Warning("Le service de réplication n'est pas référencé, création...");
                    if (_config.IsMasterRep)
                        _config.RemoteConfiguration.ChargeReplication = 100;
                    // If the remote configuration cannot be serialised the exception is swallowed
                    // and an empty repconf is stored.
                    string repconf = "";
                    try
                    {
                        using (var writer = new StringWriter())
                        {
                            var xs = new System.Xml.Serialization.XmlSerializer(typeof(RepRemoteConfig));
                            xs.Serialize(writer, _config.RemoteConfiguration);
                            repconf = writer.ToString();
                        }
                    }
                    catch
                    {
                    }

                    var str_magasin = GetNoFirstMagasin(ctx.ProgressTraitment, ctx.SqlConnection);
                    if (str_magasin == null) str_magasin = "";
                    var in_no_mag = new MagicField("no_magasin", str_magasin);

                    // Registers the service by lower-cased host name, listen port, serialised
                    // configuration and the public part of its certificate in Base64, linked to
                    // the store through in_no_mag.
                    var ins_replicateur = new InsInsertMagic("rep_replicateur", in_no_mag, new Field("url", _config.HostName.ToLower()),
                        new Field("port", _config.ListenPort.ToString()),
                        new Field("repconf", repconf),
                        new Field("pem_certificate", Convert.ToBase64String(ServiceCertificate.Export(X509ContentType.Cert)))
                    );

                    Operation op = new Operation();
                    op.DisableTriggers = true;
                    // With no store in the database, placeholder country, company, currency and
                    // store rows are created first; the same MagicField objects appear in several
                    // instructions, and their order puts each referenced row before the rows that
                    // use it.
                    if (str_magasin == "")
                    {
                        var ins_pys_magic = new MagicField("no_pays");
                        var ins_pays = new InstInsertToUpdateMagic("pays",
                            new Field("pays", LoadPack.Translate("inconnu")), ins_pys_magic,
                            new Field("province", ""));

                        var ins_societe_magic = new MagicField("no_societe");
                        var ins_societe = new InstInsertToUpdateMagic("societe",
                            new Field("nom", LoadPack.Translate("Société sans nom")),
                                new Field("siret", ""), ins_societe_magic,
                                new Field("ordrecheque", ""), ins_pys_magic);

                        var ins_mon_magic = new MagicField("no_monnaies");
                        var ins_mon = new InstInsertToUpdateMagic("monnaies",
                            new Field("nom", LoadPack.Translate("Monnaie inconnue")),
                            new Field("symbole", LoadPack.Translate("MI")),
                            ins_mon_magic,
                            new Field("code_int", "MI"));

                        var ins_mag = new InstInsertToUpdateMagic("magasin",
                            new Field("code_magasin", "0"),
                            new Field("nom", LoadPack.Translate("magasin sans nom")),
                            ins_pys_magic,
                            ins_societe_magic,
                            ins_mon_magic,
                            in_no_mag);

                        op.Instructions.Add(ins_pays);
                        op.Instructions.Add(ins_societe);
                        op.Instructions.Add(ins_mon);
                        op.Instructions.Add(ins_mag);
                        op.Instructions.Add(ins_replicateur);
                    }
                    else
                    {
                        op.Instructions.Add(ins_replicateur);
                    }
                    op.TraitementOperation(ctx.ProgressTraitment, CreateEnvironment(), ctx.SqlConnection);
                    RefreshEnv(ctx);
                    InvalidateQueue();
                }
            }
            // Env and the queue are refreshed for every caller, master or not, so the following
            // read of NoReplicateur sees the current registration.
            RefreshEnv(ctx);
            InvalidateQueue();
            String no_rep_replicateur_tmp = this.Env.NoReplicateur;

            if (no_rep_replicateur_tmp != "")
            {
                SQLDirectReader ReaderFindMagasin = new SQLDirectReader(ctx.SqlConnection, string.Format("SELECT no_magasin FROM rep_replicateur WHERE no_rep_replicateur = '{0}'", SqlEscape(no_rep_replicateur_tmp)));
                ReaderFindMagasin.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult)
                {
                    if (SqlDataResult.DataReader.Read())
                    {
                        _No_Magasin = SqlDataResult.DataReader.GetString(0);
                    }
                    else
                    {
                        // A registered number with no matching row throws, so a registration
                        // deleted between the refresh and this read fails loudly rather than
                        // leaving the store number unset.
                        throw new UEG_Exception(16777372);
                    }
                };
                ReaderFindMagasin.Execute(ctx.ProgressTraitment);
            }
        }

        /// <summary>
        /// Throws when the service is not installed; otherwise fills Env.NoReplicateur,
        /// Env.NoReplicateurTLR and Env.TLRUrl from rep_replicateur.
        /// </summary>
        public void RefreshEnv(ContexteReplicateur ctx)
        {
            if (!Installed)
            {
                throw new Exception(LoadPack.Translate("Service de réplication non installé, informations non disponible !"));
            }
            var tlr_url = "https://" + ctx.Daemon.Env.Domain + (ctx.Daemon.Env.SecuredPort != 443 ? ":" + ctx.Daemon.Env.SecuredPort.ToString() : "");
            bool found = false;
            ctx.SqlForEach("SELECT r.no_rep_replicateur::VARCHAR,  r.no_replicateur_maitre::VARCHAR FROM rep_replicateur AS r WHERE r.url = {0} AND r.port = {1}", d =>
            {
                found = true;
                Env.NoReplicateur = d.GetString("no_rep_replicateur");
                // A service without a master is its own TLR, so NoReplicateurTLR falls back to its
                // own number.
                Env.NoReplicateurTLR = d.GetString("no_replicateur_maitre") ?? Env.NoReplicateur;
            }, _config.HostName, (int)_config.ListenPort);
            if (!found)
            {
                Env.NoReplicateur = "";
                Env.NoReplicateurTLR = "";
            }

            // Only a non-master service rebuilds the address from the master's row, which is the
            // service's own row when it has no master.
            if (!ctx.IsTLR && Env.NoReplicateurTLR != null && Env.NoReplicateurTLR != "")
            {
                int port = ctx.UserParams.GetInt32("autoport");
                try
                {
                    ctx.SqlForEach("SELECT r.no_rep_replicateur::VARCHAR, r.bddnur::BIGINT, r.port::BIGINT FROM rep_replicateur AS r WHERE r.no_rep_replicateur = {0}", d =>
                    {
                        var bddnur = d.GetInt32("bddnur");
                        if (port == 0) port = d.GetInt32("port");
                        // The autoport parameter, or the row's port when that is zero, is offset
                        // by 443; for example a stored port of 100 gives 543 and a ":543" suffix,
                        // and an offset of zero adds no suffix.
                        port += (443);
                        tlr_url = $"https://nur{bddnur}.{ctx.IOLicence.LicenceID.ToLower().Trim()}.stores.example";
                        if (port != 443) tlr_url += ":" + port;
                    }, Convert.ToInt64(Env.NoReplicateurTLR));
                }
                catch (Exception ex)
                {
                    // Failures here are only logged, and TLRUrl keeps the default address built
                    // above.
                    ctx.AddLogWarning(ex.ToString());
                }
            }
            Env.TLRUrl = tlr_url;
        }

        /// <summary>
        /// Deletes the given tokens from rep_token in one operation, matching them by uid; an empty
        /// argument list does nothing.
        /// </summary>
        public void KillTokens(ProgressTraitment tt, DbConnection SqlConnection, params Token[] Tokens)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var tk in Tokens)
            {
                sb.Append(" OR uid = '" + SqlEscape(tk.OriginalToken.Uid) + "'");
            }
            if (sb.Length <= 0) return;
            // Substring(4) drops the leading " OR ", so tokens with uids a and b give "uid = 'a'
            // OR uid = 'b'".
            var str = sb.ToString().Substring(4);
            Operation op = new Operation { Instructions = { new InstructionDeleteWithCondition("rep_token", str, false) } };
            op.TraitementOperation(tt, this.CreateEnvironment(), SqlConnection);
            InvalidateQueue();
        }
        /// <summary>
        /// Reads every stored token, keeps those of the current licence in licenceTokens and, among
        /// them, those held by this service in repTokens, then purges expired ones.
        /// </summary>
        private void LoadTokensFromBase(ProgressTraitment LoadTraitment, DbConnection SqlConnection, out TokensCollection licenceTokens, out TokensCollection repTokens)
        {
            using (LoadTraitment.Doing("Chargement des jetons depuis la base de données"))
            {
                var baseTkCollection = new TokensCollection(Licence);
                var repTkCollection = new TokensCollection(Licence);
                SQLDirectReader LoadTokensReader = new SQLDirectReader(SqlConnection, "SELECT r.url, r.port, t.xml_def, t.no_rep_token FROM rep_token AS t LEFT JOIN rep_replicateur AS r ON (r.no_rep_replicateur = t.no_rep_replicateur)");
                LoadTokensReader.DatasTraitment += delegate (SQLDirectReader reader, SQLReaderResult result)
                {
                    var licid = Licence.LicenceID;
                    while (result.DataReader.Read())
                    {
                        var tokenLoaded = new Token(OriginalToken.LoadFromXml(result.DataReader.GetString(2)));
                        // Tokens of another licence, and any token the collection already reports
                        // as contained, are skipped, so the first row read for a duplicate wins.
                        if (tokenLoaded.OriginalToken.LicenceID == licid && !baseTkCollection.Contains(tokenLoaded))
                        {
                            tokenLoaded.NoInterne = result.DataReader.GetString(3);
                            baseTkCollection.Add(tokenLoaded);
                            // A token is this service's when its replicator's host and port equal
                            // the configured ones; the same object sits in both collections.
                            if (result.DataReader.GetString(0) == _config.HostName && result.DataReader.GetInt32(1) == _config.ListenPort)
                            {
                                repTkCollection.Add(tokenLoaded);
                            }
                        }
                    }
                };
                LoadTokensReader.Execute(LoadTraitment);
                repTokens = repTkCollection;
                licenceTokens = baseTkCollection;
            }
            using (LoadTraitment.Doing("Nettoyage des jetons de la base de données"))
            {
                // Expired tokens leave both in-memory collections, but only those removed from the
                // licence collection are deleted from the database and reported in the warning.
                repTokens.PurgeExpiredTokens();
                var removedTokens = licenceTokens.PurgeExpiredTokens();
                if (removedTokens.Length > 0)
                {
                    KillTokens(LoadTraitment, SqlConnection, removedTokens);
                    LoadTraitment.Logs.Warning(new UEG_Exception(33554537, removedTokens.Length));
                }
            }
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a quoted SQL literal, turning l'art
        /// into l''art; a null value becomes an empty string.
        /// </summary>
        private static string SqlEscape(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }
        #endregion
        #endregion
    }
}
