/*
 * Handles update, with which a logged-in client asks for the current update package. ExecuteQuery
 * sends an UPDATED_SYSTEM packet whose data is a fixed URL prefix followed by the archive path
 * relative to the zone, written with forward slashes. It then returns a separate OK reply. Without
 * a current archive it answers SERV_BROKEN.
 */
using System;
using System.IO;
using LoadResources;
using logger;
using NetworkLayer.Comm;
using RepClient.RepMessaging;
using RepCommon;
using RepGestionBase.Replication;
using TemplateObjet;

namespace RepDaemon.Cmds
{
    class CmdUPDATE : CmdGeneric
    {
        public override VNWPacket ExecuteQuery(VNWSlot slot, ProgressTraitment OperationTraitment, RepSessionData SessionData, VNWPacket ReceivedPacket, object[] args)
        {
            var paren = (RepDaemon)slot.ParentDaemon;

            try
            {
                // Recherche la mise à jour correspondante

                // On a besoin du chemin relatif de la MAJ (permet le changement d'environnement sans refaire la MAJ)
                int ezproot = paren.Config.ZonePath.Length;

                // Récupère le nom de la dernière MAJ envoyée
                String UpdName = paren.GetCurrentArchive();

                if (UpdName!=string.Empty) {
                    // The first ZonePath.Length characters are cut off and platform separators
                    // become /, e.g. ZonePath /zone/ with archive /zone/maj/u1.zip gives
                    // maj/u1.zip.
                    slot.SendPacket(OperationTraitment, VNWPacket.BuildResponse(ReceivedPacket, (int)RepProtocol.UPDATED_SYSTEM, "http://me/" + UpdName.Substring(ezproot).Replace(Path.DirectorySeparatorChar, '/')));
                    return GetResponsePacket(slot, ReceivedPacket, RepProtocol.OK);
                } else {
                    return VNWPacket.BuildResponse(ReceivedPacket, (int)RepProtocol.SERV_BROKEN, LoadPack.Translate("Mise à jour nécessaire non trouvée !"));
                }
            }
            catch (Exception ex)
            {
                OperationTraitment.Logs.Warning(ex);
                // The full exception text, stack trace included, is sent back as reply data.
                return VNWPacket.BuildResponse(ReceivedPacket, (int)RepProtocol.SERV_BROKEN, ex.ToString());
            }
        }
        public override string GetQueryCmd()
        {
            return "update";
        }

        public override VNWPacket ValidateQuery(VNWSlot slot, RepSessionData SessionData, VNWPacket ReceivedPacket, out object[] args)
        {
            // * cmd = Récupère une version + paramètres
            // * Réponse : ACK, Package avec URL MAJ, 404, Autre erreur...

            args = null;

            if (!SessionData.bIsLoggued)
                // Non autorisé
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.UNAUTHORIZED);

            // With two or more words, the first two become args. A single word, which includes
            // empty data, is tagged rX when it contains a dot and r1 otherwise.
            String[] Ops = ReceivedPacket.Data.Split(new[] { ' ' });
            if (Ops.Length > 1)
            {
                args = new object[] { Ops[0], Ops[1] };
                return null;
            }
            else if (Ops.Length == 1)
            {
                if(Ops[0].Contains("."))
                    args = new object[] { "rX", Ops[0] };
                else
                    args = new object[] { "r1", Ops[0] };
                return null;
            }

            // Mauvais format
            return GetResponsePacket(slot, ReceivedPacket, RepProtocol.BAD_FORMAT);

        }
    }
}
