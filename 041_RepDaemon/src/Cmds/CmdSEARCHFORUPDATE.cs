/*
 * Serves the "searchforupdate" command of the daemon. ValidateQuery splits the packet text into
 * lowercase arguments and refuses every non-empty subcommand except the three sgbdm_ ones unless
 * the daemon is the master; ExecuteQuery then dispatches on the first argument. Application
 * updates go to the daemon's SearchUpdates and InstallUpdates. The sgbdm_ subcommands either
 * signal that no database server update is wanted or go through UpdateSGBDM, which builds the
 * archive name from the pool's database type and target version and then either fetches it
 * remotely or installs it: it expands it into a temporary folder, warns front ends, kicks all
 * sessions, runs the upgrade script and reopens a connection. A per-instance flag checked under a
 * lock refuses a second concurrent server update on the same command object.
 */
using logger;
using IOLicence;
using NetworkLayer.Comm;
using RepClient.Constantes;
using RepClient.RepMessaging;
using RepCommon.Utilitaires;
using static RepCommon.StringSQL;
using System;
using System.IO;
using System.Data;
using System.Diagnostics;
using RepGestionBase;
using TemplateObjet;
using NetworkLayer.Utilitaires;
using System.Security.Cryptography;
using LoadResources;

namespace RepDaemon.Cmds
{
    internal class CmdSEARCHFORUPDATE : CmdGeneric
    {
        /// <summary>
        /// Set while UpdateSGBDM runs and cleared in its outermost finally; it is only read and
        /// written under lock(this).
        /// </summary>
        private bool _UpdatingSGBDM;
        /// <summary>
        /// Sur réception d'une requête provenant de la machine fixe, serveur de déchargement.
        /// </summary>
        /// <param name="slot">Lien ayant reçu la requête</param>
        /// <param name="OperationTraitment">Traitement de l'opération</param>
        /// <param name="SessionData">Données sur la session cliente(peut-être null)</param>
        /// <param name="ReceivedPacket">Paquet requête reçu</param>
        public override VNWPacket ExecuteQuery(VNWSlot slot, ProgressTraitment OperationTraitment, RepSessionData SessionData, VNWPacket ReceivedPacket, object[] args)
        {
            // Stays empty when no arguments are given, which selects the plain search branch
            // below.
            string cmdarg = "";

            if (args != null && args.Length > 0)
            {
                // Lowercasing makes the subcommand match whatever case the requester used.
                cmdarg = Convert.ToString(args[0]).ToLower();
            }
 
            RepDaemon repdaemon = (RepDaemon)slot.ParentDaemon;
            switch (cmdarg)
            {
                case "":
                    try
                    {
                        // A null result means no update was found and maps to the not-found
                        // protocol code; otherwise the found updates are serialised to XML in a
                        // DONE response.
                        var updates = repdaemon.SearchUpdates(OperationTraitment, false);
                        if (updates == null)
                        {
                            return GetResponsePacket(slot, ReceivedPacket, RepProtocol.PROT_CMDSEARCHFORUPDATEVERSIONNOTFOUND);
                        }
                        else
                        {
                            return VNWPacket.BuildResponse(ReceivedPacket, Convert.ToInt32(RepProtocol.PROT_RESPONSE_DONE), updates.ToXml());
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures are logged and returned to the requester as an ERROR response
                        // carrying only the exception message.
                        slot.ParentDaemon.Logs.Error(ex);
                        return VNWPacket.BuildResponse(ReceivedPacket, Convert.ToInt32(RepProtocol.PROT_RESPONSE_ERROR), ex.Message);
                    }

                case "download":
                    try
                    {
                        // Same search with the flag set to true; its result is ignored, and on
                        // success the shared DONE response at the end of the method is returned.
                        repdaemon.SearchUpdates(OperationTraitment,true);
                    }
                    catch (Exception ex)
                    {
                        slot.ParentDaemon.Logs.Error(ex);
                        return VNWPacket.BuildResponse(ReceivedPacket, Convert.ToInt32(RepProtocol.PROT_RESPONSE_ERROR), ex.Message);
                    }
                    break;

                case "install":
                    // Delay in seconds, default 20, converted to milliseconds for InstallUpdates:
                    // "install,120" gives 120000 ms, while any value above 3600 falls back to 20,
                    // so 20000 ms.
                    int InstallDelay = 20;
                    if (args != null && args.Length > 1)
                    {
                        try
                        {
                            InstallDelay = Convert.ToInt32(args[1]);
                            if (InstallDelay > 3600) InstallDelay = 20; //1 heure
                        }
                        catch
                        {
                            // A second argument that does not convert to an integer rejects the
                            // whole request as invalid parameters before anything is installed.
                            return GetResponsePacket(slot, ReceivedPacket, RepProtocol.PROT_RESPONSE_INVALID_PARAMETERS);
                        }
                    }
                    try
                    {
                        repdaemon.InstallUpdates(OperationTraitment, InstallDelay * 1000,true);
                        //Pas de RestartDaemon car il y aura déjà une restart effectuée lors de la mise à jour.
                    }
                    catch (Exception ex)
                    {
                        slot.ParentDaemon.Logs.Error(ex);
                        return VNWPacket.BuildResponse(ReceivedPacket, Convert.ToInt32(RepProtocol.PROT_RESPONSE_ERROR), ex.Message);
                    }
                    break;

                case "sgbdm_noupdate":
                    // The connection is taken from the pool before the try so that the finally can
                    // hand it back with Delock even if the signal throws.
                    System.Data.Common.DbConnection conn = repdaemon.SqlPool.GetConnection(OperationTraitment);
                    try
                    {
                        repdaemon.SqlPool.SignalNoSGBDMUpdateWanted(OperationTraitment, conn);
                    }
                    finally
                    {
                        repdaemon.SqlPool.Delock(conn);
                    }
                    break;

                case "sgbdm_download":
                    // The progress handle stays open for the whole download and is disposed in the
                    // outer finally on every exit path, the early returns included.
                    var downloadDoing = OperationTraitment.Doing("Téléchargement du nouveau SGBDM");
                    try {
                        try
                        {
                            // A pool that does not report the SGBDM as updatable gets a dedicated
                            // protocol code instead of an error.
                            if (repdaemon.SqlPool.Is_SGBDM_Updatable)
                            {
                                // With true, UpdateSGBDM only fetches the archive and returns
                                // without installing, so no slot or packet is needed.
                                UpdateSGBDM(OperationTraitment, repdaemon, true, null, null);
                            }
                            else
                            {
                                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.PROT_SEARCHUPDATE_SGBDM_NOT_AVAILABLE_FOR_DAEMON);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Failures here are logged as warnings and the full exception text,
                            // stack trace included, is sent back, unlike the search and install
                            // branches, which send only the message.
                            slot.ParentDaemon.Logs.Warning(ex);
                            return VNWPacket.BuildResponse(ReceivedPacket, Convert.ToInt32(RepProtocol.PROT_RESPONSE_ERROR), ex.ToString());
                        }
                    }
                    finally {
                        downloadDoing.Dispose();
                    }
                    break;

                case "sgbdm_update":
                    var installDoing = OperationTraitment.Doing("Installation du nouveau SGBDM");
                    try {
                        try
                        {
                            if (repdaemon.SqlPool.Is_SGBDM_Updatable)
                            {
                                // The slot and packet are passed so UpdateSGBDM can send the DONE
                                // answer itself once the archive is expanded and before it kicks
                                // every session; the DONE at the end of this method comes only
                                // after the whole installation returns.
                                UpdateSGBDM(OperationTraitment, repdaemon, false, slot, ReceivedPacket);
                            }
                            else
                            {
                                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.PROT_SEARCHUPDATE_SGBDM_NOT_AVAILABLE_FOR_DAEMON);
                            }
                        }
                        catch (Exception ex)
                        {
                            slot.ParentDaemon.Logs.Warning(ex);
                            return VNWPacket.BuildResponse(ReceivedPacket, Convert.ToInt32(RepProtocol.PROT_RESPONSE_ERROR), ex.ToString());
                        }
                    }
                    finally {
                        installDoing.Dispose();
                    }
                    break;

                default:
                    // Any other first argument is answered as invalid parameters.
                    return CmdGeneric.GetResponsePacket(slot, ReceivedPacket, RepProtocol.PROT_RESPONSE_INVALID_PARAMETERS);
            }
            // Reached by the download, install and sgbdm_ branches that did not return early.
            return CmdGeneric.GetResponsePacket(slot, ReceivedPacket,RepProtocol.PROT_RESPONSE_DONE);
        }
        /// <summary>
        /// Le nom de base de la commande actuelle.
        /// </summary>
        public override string GetQueryCmd()
        {
            return "searchforupdate";
        }
        /// <summary>
        /// Sur réception d'une requête provenant de l'extérieur(vérification des droits, paramètres, format de paquet, etc...).
        /// </summary>
        /// <param name="slot">Lien ayant reçu la requête</param>
        /// <param name="SessionData">Données sur la session cliente(peut-être null)</param>
        /// <param name="ReceivedPacket">Paquet requête reçu</param>
        /// <param name="args">Arguments de la requête si valide</param>
        /// <returns>Réponse à retourner si erreur sinon null si tout est ok</returns>
        public override VNWPacket ValidateQuery(VNWSlot slot, RepSessionData SessionData, VNWPacket ReceivedPacket, out object[] args)
        {
            // The packet text is lowercased and split on both commas and spaces, so "install,60"
            // and "install 60" give the same two arguments; Split on a string always yields at
            // least one element.
            args = ReceivedPacket.Data.ToLower().Split(new char[] { ',', ' ' });
            string cmdarg = "";

            if (args != null && args.Length > 0)
            {
                cmdarg = Convert.ToString(args[0]).ToLower();
            }
            // The plain search (empty first argument) and the three sgbdm_ subcommands are allowed
            // on any daemon; download, install and any other word are refused unless the
            // configuration marks this daemon as the master.
            if (cmdarg != "" && cmdarg != "sgbdm_noupdate" && cmdarg !="sgbdm_update" && cmdarg!="sgbdm_download" &&  !((RepDaemon)slot.ParentDaemon).Config.IsMasterRep)
            {
                return CmdGeneric.GetResponsePacket(slot, ReceivedPacket, RepProtocol.PROT_REPLICATE_NOT_CONFIGURED_TO_MASTER);
            }
            // Null tells the caller the request is valid and ExecuteQuery may run with the args
            // computed above.
            return null;
        }

        /// <summary>
        /// Performs one database server update: with DownloadUpdateAndStop true it only fetches the
        /// archive, otherwise it installs an archive already present in ZonePath. Slot may be null,
        /// in which case no early DONE packet is sent. It throws when another update is running on
        /// this instance, for an unsupported database type or for a missing archive, and the caller
        /// turns these into error responses.
        /// </summary>
        private void UpdateSGBDM(ProgressTraitment OperationTraitment, RepDaemon ParentDaemon, bool DownloadUpdateAndStop, VNWSlot Slot, VNWPacket ReceivedPacket)
        {
            // Test and set of the busy flag happen inside one lock so two concurrent requests
            // cannot both pass; the outermost finally clears the flag, so any exception below
            // releases it.
            lock (this)
            {
                if (_UpdatingSGBDM)
                {
                    throw new Exception(LoadResources.LoadPack.Translate("Une opération de mise à jour du serveur de bases de données est déjà en cours !"));
                }
                _UpdatingSGBDM = true;
            }
            try
            {
                string FileName = "";

                //Recherche du nom de fichier de l'upgrade
                switch (ParentDaemon.SqlPool.TypeBase)
                {
                    // Only PostgreSQL has an update archive; every other type throws before any
                    // file is touched, and the finally below still clears the busy flag.
                    case RepCommon.StringSQL.BaseType.PostgreSQL:
                        FileName = "postgresql";
                        break;
                    default:
                        throw new NotImplementedException(LoadResources.LoadPack.Translate("Le type de bases de données est introuvable dans les mises à jour proposées sur SEARCHFORUPDATE"));
                }

                // The archive name is the type name, a dash and the target version plus .zip, e.g.
                // a target version printing as 12.4 gives postgresql-12.4.zip.
                FileName += "-" + ParentDaemon.SqlPool.Version_A_Avoir.ToString() + ".zip";

                if (DownloadUpdateAndStop)
                {
                    // The download-only path returns right after the remote fetch; nothing is
                    // expanded or installed.
                    CmdFILE.OpenDistant(OperationTraitment,FileName, ParentDaemon);
                    return;
                }

                // ZonePath is concatenated directly with the file name, so it must end with a
                // directory separator for this check and the File.Open below to find the archive.
                if (!File.Exists(ParentDaemon.Config.ZonePath + FileName))
                {
                    throw new IOException(LoadResources.LoadPack.Translate("Les fichiers de mises à jour n'ont pas été trouvés !"));
                }

                //Ouverture du dossier temporaire contenant l'archive
                //======================================================================
                string TempFolder = ParentDaemon.GetNewTmpFilename();
                // The matching finally removes this folder recursively whatever happens during the
                // installation.
                Directory.CreateDirectory(TempFolder);

                try
                {
                    // Three warnings to front ends, separated by cancelable pauses of 3, 3 and 20
                    // seconds, give users 26 seconds before anything is expanded or kicked.
                    ParentDaemon.AlertFrontEnds(OperationTraitment, LoadResources.LoadPack.Translate("!!! ATTENTION !!!\nLe serveur de bases de données va être remplaçé..."));
                    OperationTraitment.CancelableSleep(3000);

                    ParentDaemon.AlertFrontEnds(OperationTraitment, LoadResources.LoadPack.Translate("Toutes les connexions vont être suspendues d'ici quelques instants."));
                    OperationTraitment.CancelableSleep(3000);

                    ParentDaemon.AlertFrontEnds(OperationTraitment, LoadResources.LoadPack.Translate("Il se peut que votre ordinateur redémarre au cours de l'opération !"));
                    OperationTraitment.CancelableSleep(20000);

                    //Extracting
                    //======================================================================
                    var archiveDoing = OperationTraitment.LogDoing("Décompression archive «{0}»", FileName);
                    try
                    {
                        //Récupération des fichiers de mise à jour du SGBDM
                        Stream m = File.Open(ParentDaemon.Config.ZonePath + FileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                        // From here on the pool is flagged as locked for the update; the matching
                        // finally clears the flag and closes the archive stream on every exit
                        // path.
                        try
                        {
                            //Verrouillage explicite pour la MAJ
                            ParentDaemon.SqlPool.SignalSGBDMLockForUpdate(true);
                            // The archive reader is given the licence module's RSA public key
                            // before it expands the archive into the temporary folder.
                            ZipSecurizedArchiveReader zarInstall = new ZipSecurizedArchiveReader(m, new RSACryptoServiceProvider[]{IOLicence.IOLicence.ZALVARENPublicKey});
                            
                            //Décompression
                            zarInstall.ExpandTo(TempFolder);

                            // When called from a request, DONE is sent here, only after a
                            // successful expansion and before AdministrativeKick breaks sessions
                            // of every type with the updating reason.
                            if (Slot != null) Slot.SendPacket(GetResponsePacket(Slot, ReceivedPacket, RepProtocol.PROT_RESPONSE_DONE));

                            ParentDaemon.AdministrativeKick(OperationTraitment, RepBrokeReason.BROKE_REASON_UPDATING, SessionType.ALL);

                            //Détection version actuelle & upgrade.bat
                            string UpgrSrc = TempFolder
                                    + System.IO.Path.DirectorySeparatorChar
                                    + "archive-data";

                            string runw = "";

                            // Looks for the most specific upgrade script first: i goes from 4 down
                            // to 0, builds upgrade-from-<current version with i fields>.bat and
                            // stops at the first one that exists; a ToString(i) that throws leaves
                            // runw as it was.
                            for (int i = 4; i >= 0; i--)
                            {
                                try
                                {
                                    runw = UpgrSrc
                                    + System.IO.Path.DirectorySeparatorChar
                                    + string.Format("upgrade-from-{0}.bat", ParentDaemon.SqlPool.Version_Actuelle.ToString(i));
                                }
                                catch { }
                                if (File.Exists(runw)) break;
                            }
                            // When no version-specific script exists, the generic upgrade.bat in
                            // the same archive-data folder is used.
                            if (!File.Exists(runw))
                            {
                                runw = UpgrSrc
                                    + System.IO.Path.DirectorySeparatorChar
                                    + string.Format("upgrade.bat");
                            }

                            archiveDoing.SetProgress("Exécution de l'installateur «{0}»", runw);

                            System.Diagnostics.Process p = new System.Diagnostics.Process();

                            p.StartInfo = new ProcessStartInfo(runw);
                                
                            // The script runs with the extracted archive-data folder as its
                            // working directory.
                            p.StartInfo.WorkingDirectory = UpgrSrc;

                            string wd = Directory.GetCurrentDirectory();
                            // The daemon's process-wide current directory is also switched to the
                            // script folder, and the finally restores it even when the start or
                            // the cancel check throws.
                            Directory.SetCurrentDirectory(UpgrSrc);
                            try
                            {
                                p.Start();

                                // Polls once per second instead of waiting without limit, so
                                // CancelCheck on the core traitment runs while the installer
                                // works.
                                while (!(p.WaitForExit(1000)))
                                {
                                    ParentDaemon.CoreTraitment.CancelCheck();
                                }

                                ParentDaemon.Logs.Info("Retour de l'installateur SGBDM «{0}» ...", runw);
                            }
                            finally
                            {
                                Directory.SetCurrentDirectory(wd);
                            }

                            //Invalidation des connexions SQL existantes
                            ParentDaemon.SqlPool.CloseConnections(OperationTraitment);

                            //Connexion au SGBDM testant les versions & assurant chargement et caching de la référence actuelle du SGBDM
                            System.Data.Common.DbConnection sqlCon = ParentDaemon.SqlPool.GetConnection(OperationTraitment);
                            // After the installer returns, pooled connections are closed and a
                            // fresh one is taken, so SignalUsing runs against the new server;
                            // Delock returns it in the finally.
                            try
                            {
                                ParentDaemon.SignalUsing(OperationTraitment);
                            }
                            finally
                            {
                                ParentDaemon.SqlPool.Delock(sqlCon);
                            }
                        }
                        finally {
                            // Cleared even if the installer or the reconnection throws, so the
                            // pool is not left flagged as locked.
                            ParentDaemon.SqlPool.SignalSGBDMLockForUpdate(false);
                            m.Close();
                        }
                    }
                    finally
                    {
                        archiveDoing.Dispose();
                    }
                }
                finally
                {
                    // Deletes the extracted files, script included, whatever the outcome of the
                    // installation.
                    Directory.Delete(TempFolder, true);
                }
            }
            finally
            {
                lock (this)
                {
                    // Cleared under the same lock as the check so a waiting request sees a
                    // consistent value.
                    _UpdatingSGBDM = false;
                }
            }
        }
    }
}
