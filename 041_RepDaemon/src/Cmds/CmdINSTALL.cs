/*
 * Handles the "install" command, which puts a licence in place on a daemon that has no tokens yet.
 * ValidateQuery refuses the request once LTokens is set. Otherwise it splits the packet data into
 * a NUR number, a sign string and a Base64 licence text, which it decodes as UTF-8. ExecuteQuery
 * checks the sign against a keeper built from the licence and NUR, writes licence.xml and
 * keeper.xml into the configured licence directory, and then reloads the licence. If the daemon
 * then reports itself installed, it re-initialises persistent data, closes pooled SQL connections
 * and starts services; failures in that last stage are swallowed, so the client still receives OK.
 */
using System;
using System.Text;
using System.IO;

using NetworkLayer.Comm;
using TemplateObjet;
using logger;
using IOLicence;
using RepKeys;
using LoadResources;
using RepDaemon.Cmds;
using RepClient.RepMessaging;

namespace RepDaemon.Cmds
{
    class CmdINSTALL : CmdGeneric
    {
        #region SaveLicenceToDisk
        /// <summary>
        /// Sauvegarde une licence sur le disque
        /// </summary>
        /// <returns>Chemin de la licence + KeepFile</returns>
        public static IOLicenceKeeper SaveLicenceToDisk(RepDaemon LocalDaemon, int NUR, string LicenceString, string KeepSign)
        {
            // The licence is parsed before any check because the keeper computes its signature
            // from the loaded licence together with the NUR.
            IOLicence.IOLicence Licence = new IOLicence.IOLicence();
            Licence.LoadLicenceFromString(LicenceString);

            IOLicenceKeeper LicenceKeeper = new IOLicence.IOLicenceKeeper(Licence, NUR);

            // A sign mismatch throws before anything touches the disk. ExecuteQuery turns that
            // exception into a 500 reply carrying the translated message.
            if (LicenceKeeper.GetSign() != KeepSign)
            {
                throw new Exception(LoadResources.LoadPack.Translate("Mauvaise signature !"));
            }
            
            // The path is a plain concatenation, so LicencePath must already end with a directory
            // separator. StreamWriter(path) creates the file or overwrites an existing
            // licence.xml.
            StreamWriter sw = new StreamWriter(LocalDaemon.Config.LicencePath + "licence.xml");
            try
            {
                sw.Write(Licence.LicenceXML);
            }
            finally
            {
                // Closing in finally releases the file handle even when Write throws; the
                // exception still propagates to the caller.
                sw.Close();
            }

            return (LicenceKeeper);
        }
        #endregion

        #region ExecuteQuery
        /// <summary>
        /// ExÃ©cution de la demande
        /// </summary>
        /// <param name="slot"></param>
        /// <param name="SessionData"></param>
        /// <param name="ReceivedPacket"></param>
        /// <param name="args"></param>
        /// <returns>RÃ©ponse correspondant Ã  la commande</returns>
        public override VNWPacket ExecuteQuery(
            VNWSlot slot,
            ProgressTraitment OperationTraitment,
            RepSessionData SessionData,
            VNWPacket ReceivedPacket,
            params object[] args
            )
        {
            RepDaemon ld = slot.ParentDaemon as RepDaemon;
            string LicenceDir = ld.Config.LicencePath;

            try
            {
                // ValidateQuery stores NUR, sign and licence text in args[0], args[1] and args[2].
                // SaveLicenceToDisk takes the licence before the sign, which is why args[2] is
                // passed ahead of args[1].
                IOLicenceKeeper LicenceKeeper = SaveLicenceToDisk(ld, (int)args[0], (string)args[2], (string)args[1]);
                // The keeper file is written only after licence.xml was saved successfully, and it
                // receives the same sign string as its second argument.
                LicenceKeeper.SaveToDisk(LicenceDir + "keeper.xml", (args[1] as string));
                // An exception from saving either file or from LoadLicence reaches the outer
                // catch, so the client gets a 500 reply instead of OK.
                ld.LoadLicence(OperationTraitment);
                
                // Si tout fonctionne, on va mettre en route tous les services
                // Si le daemon n'est pas installÃ©, alors tout cela n'aura pas lieu
                try
                {
                    // This inner try keeps any startup failure from changing the reply; once the
                    // licence has loaded, the client always gets OK.
                    if (ld.Installed)
                    {
                        ld._NewInstallation = true;
                        ld.InitPersistentData();
                        try
                        {
                            // A failure to close connections is ignored so that SignalUsing and
                            // StartServices still run.
                            ld.SqlPool.CloseConnections(OperationTraitment);
                        }
                        catch (Exception)
                        {
                        }
                        ld.SignalUsing(OperationTraitment);
                        ld.StartServices();
                    }
                }
                catch (Exception)
                {
                }
            }
            catch (Exception ex)
            {
                OperationTraitment.Logs.Error(ex);
                // The error is logged first; its message then travels back to the client as the
                // text of a 500 reply.
                return (VNWPacket.BuildResponse(ReceivedPacket, 500, ex.Message));
            }

            return (GetResponsePacket(slot, ReceivedPacket, RepProtocol.CST_REP_OK));
        }
        #endregion

        #region GetQueryCmd
        public override string GetQueryCmd()
        {
            return ("install");
        }
        #endregion

        #region ValidateQuery
        public override VNWPacket ValidateQuery(
            VNWSlot slot, 
            RepSessionData SessionData, 
            VNWPacket ReceivedPacket, 
            out object[] args
            )
        {
            args = null;

            #region Installation ?
            // A non-null token list counts as "already installed", and the request is refused
            // before its data is even parsed.
            if ((slot.ParentDaemon as RepDaemon).LTokens != null)
            {
                return VNWPacket.BuildResponse(ReceivedPacket, 500, LoadPack.Translate(slot.SlotCulture, "Service already installed !"));
            }
            #endregion
            
            try
            {
                // Fields are separated by CmdGeneric.QueryStdSep. At least three are required, and
                // any fields after the third are ignored.
                string[] convtab = ReceivedPacket.Data.Split(CmdGeneric.QueryStdSep);
                if (convtab.Length < 3)
                {
                    throw new ArgumentException();
                }

                // A non-numeric NUR or invalid Base64 throws here, and the catch answers 405 with
                // the usage text. Because the assignment never completes, args stays null in that
                // case.
                args = new object[] { Convert.ToInt32(convtab[0]), convtab[1], Encoding.UTF8.GetString(Convert.FromBase64String(convtab[2])) };
            }
            catch
            {
                return (VNWPacket.BuildResponse(ReceivedPacket, 405, 
                    LoadPack.Translate(slot.SlotCulture, "Use INSTALL <NUR> <DeLockID> <Base64ed Licence>")));
            }

            // Returning null tells the caller that the query is valid and args is filled.
            return null;
        }
        #endregion
    }
}
