/*
 * Handles the file command, of which only the http form is accepted. ValidateQuery strips optional
 * surrounding quotes from the requested name and stores it, followed by a fixed suffix of empty
 * and zero fields, and ExecuteQuery echoes that string back with OK. OpenDistant is a separate
 * static helper that downloads a named file through the daemon's Synchronoton link.
 */
using System;
using System.IO;
using NetworkLayer.Comm;
using RepClient.RepMessaging;
using RepCommon;
using TemplateObjet;

namespace RepDaemon.Cmds
{
    class CmdFILE : CmdGeneric
    {
        public const Int32 BufferMaxLength = 0xFFFF;

        private enum FileOperation
        {
            Size,
            Retrieve,
            AdRetrieve,
            BufferSize,
            Create,
            Store,
            Finalize,
            Delete,
            OpenDistant,
            HttpDownload
        };

        public override VNWPacket ExecuteQuery(VNWSlot slot, ProgressTraitment OperationTraitment, RepSessionData SessionData, VNWPacket ReceivedPacket, object[] args)
        {
            var paren = (RepDaemon)slot.ParentDaemon;
            // Any operation other than HttpDownload is answered SERV_BROKEN.
            if((FileOperation)args[0] == FileOperation.HttpDownload) {
                return VNWPacket.BuildResponse(ReceivedPacket, (int)RepProtocol.OK, (String)args[1]);
            }
            return GetResponsePacket(slot, ReceivedPacket, RepProtocol.SERV_BROKEN);
        }
        public override string GetQueryCmd()
        {
            return "file";
        }

        /// <summary>
        /// Brings a file of the parent service's zone into this service's zone, under the same
        /// name.
        /// </summary>
        public static void OpenDistant(ProgressTraitment OpenTraitment, String FileName, RepDaemon Daemon)
        {
            RepSynchro parent = Daemon.Synchronoton;
            // It fails with IOException, without trying to download, when there is no parent link
            // or the link is not connected.
            if (parent == null || !parent.Connected)
                throw new IOException(LoadResources.LoadPack.StringFormat("Pas de liaison avec le service parent pour obtenir «{0}»", FileName));
            // The destination path is ZonePath and FileName joined as plain strings, so FileName
            // keeps its relative path under the zone.
            parent.WebAPI.DownloadFile(OpenTraitment, FileName, Daemon.Config.ZonePath + FileName, true, 3);
        }

        bool ControlName(String filename)
        {
            return filename.IndexOf(@"..\") <= -1 && filename.IndexOf(@"../") <= -1 && filename.IndexOf(@"~/") <= -1 && filename.IndexOf(@"~\") <= -1;
        }

        String ToCompatibleLocalFilename(String filename)
        {
            return (filename.Replace('/', Path.DirectorySeparatorChar)).Replace('\\', Path.DirectorySeparatorChar);
        }

        public override VNWPacket ValidateQuery(VNWSlot slot, RepSessionData SessionData, VNWPacket ReceivedPacket, out object[] args)
        {
            args = null;

            // A logged-in session may use this command, and so may a session in Urgency
            // maintenance mode.
            if (!SessionData.bIsLoggued && SessionData.MaintenanceMode!=RepSessionData.TypeMaintenance.Urgency)
                // Vous devez vous authentifier
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.UNAUTHORIZED);

            try
            {
                RepDaemon paren = (RepDaemon)slot.ParentDaemon;

                String[] ops = ReceivedPacket.Data.Split(QueryStdSep, 2);

                // The sub-command is matched case-insensitively, and anything else is FORBIDDEN.
                // With no text after the separator, indexing [1] throws and the catch also answers
                // FORBIDDEN.
                if (ops[0].ToLower() == "http" ) {
                    String fileToDownload = ReceivedPacket.Data.Split(QueryStdSep, 2)[1];
                    // At most one quote is removed at each end, e.g. a quoted a/b.txt becomes
                    // a/b.txt|0||0|0 in args[1].
                    if (fileToDownload.StartsWith("\""))
                        fileToDownload = fileToDownload.Substring(1);
                    if (fileToDownload.EndsWith("\""))
                        fileToDownload = fileToDownload.Substring(0, fileToDownload.Length - 1);
                    args = new object[] {
                        FileOperation.HttpDownload,
                        fileToDownload+"|0||0|0",
                    };
                } else {
                    return GetResponsePacket(slot, ReceivedPacket, RepProtocol.FORBIDDEN);
                }
            }
            catch
            {
                // L'opération de lecture de fichier doit mentionner un fichier !
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.FORBIDDEN);
            }

            return null;
        }
    }
}
