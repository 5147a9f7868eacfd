/*
 * Handles replogin, the first step of a login between two replication services. ValidateQuery
 * requires hello, refuses sessions already logged in and isolated daemons, and deserializes the
 * payload as XML InterRepLoginParams. ExecuteQuery resets the session, checks licence, NUR and
 * whether a login is allowed, then looks up the caller's row in rep_replicateur by host or IP and
 * port. Depending on that row it refuses, redirects, or stores the service identity and adjusted
 * actions. In the last case it sends a challenge generated against the presented certificate's
 * public key.
 */
using System;
using System.Text;

using NetworkLayer.Comm;

using TemplateObjet;
using RepClient.RepMessaging;
using RepCommon.Constantes;
using RepCommon.Utilitaires;
using LoadResources;
using RepGestionSQL;
using RepGestionBase;
using NetworkLayer.Utilitaires;

using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace RepDaemon.Cmds
{
    class CmdREPLOGIN : CmdGeneric
    {
        public override VNWPacket ExecuteQuery(VNWSlot slot, 
            ProgressTraitment OperationTraitment,
            RepSessionData SessionData, VNWPacket ReceivedPacket, object[] args)
        { // LOGIN SYNCHRONEUR
            RepDaemon localDaemon = ((RepDaemon)slot.ParentDaemon);
            // en gestion de SessionData, on annonce une connexion en cours...
            SessionData.TA = null;
            // The session is reset before any check. A refused attempt therefore still leaves TA
            // and Password cleared and a fresh RepPart in Service.
            SessionData.Service = new RepSessionData.RepPart(localDaemon);
            SessionData.Password = null;

            // on doit vérifier l'identité
            InterRepLoginParams InfosLogin = (InterRepLoginParams)args[0];
            #region // Vérifie concordance BDD EDT // sécurisation sur BDD cible
            //// Vérifie concordance BDD EDT
            if (InfosLogin.LicenceSign != localDaemon.Environment.LicenceID)
            {
                // A licence signature mismatch is logged as an audit entry. The other refusals
                // below are logged as info.
                OperationTraitment.Logs.Audit("Connexion refusée : licences incompatibles");
                return VNWPacket.BuildResponse(ReceivedPacket,
                (int)RepProtocol.ServiceRefused,
                LoadPack.Translate(slot.SlotCulture, "Licences incompatibles"));
            }

            // Vérifie le NUR non-nul
            if (InfosLogin.NUR <= 0)
            {
                OperationTraitment.Logs.Info("Connexion refusée : mauvais NUR !");
                return VNWPacket.BuildResponse(ReceivedPacket,
                    (int)RepProtocol.ServiceRefused, LoadPack.Translate(slot.SlotCulture, "Mauvais NUR !"));
            }

            // Vérifie que le NUR soit différent
            if (InfosLogin.NUR == localDaemon.Environment.NUR)
            {
                OperationTraitment.Logs.Info("Connexion refusée : les deux services de réplication ont le même NUR ?!");
                return VNWPacket.BuildResponse(ReceivedPacket,
                (int)RepProtocol.ServiceRefused, LoadPack.Translate(slot.SlotCulture, "Les deux services de réplication ont le même NUR ?!"));
            }

            // Vérifie si on a une connection en cours
            ExtendedRepProtocol reason = localDaemon.CanLogIn(SessionType.InterRep);
            // CanLogIn returns null when an InterRep login may proceed. Otherwise the returned
            // status itself becomes the response.
            if (reason != null)
            {
                return GetResponsePacket(slot, ReceivedPacket, reason);
            }
            #endregion

            // These defaults stay in place when the query returns no row. The empty correctURL is
            // then treated as "not referenced".
            String correctCertificat = "";
            String correctURL = "";
            String noRep = "";
            int correctPORT = 0;
            RepActions actions = default(RepActions);
            bool isSyncDate = false;
            bool quarantaine = false;
            String myTag;
            using (OperationTraitment.Doing("Contrôle du service dans la base"))
            { // contrôle du service dans la base...
                System.Data.Common.DbConnection cConnexionLocale;
                try
                {
                    // If no pooled connection can be obtained, the caller gets OkDatabaseOffline
                    // rather than an error.
                    cConnexionLocale = localDaemon.SqlPool.GetConnection(OperationTraitment);
                }
                catch
                {
                    return GetResponsePacket(slot, ReceivedPacket, RepProtocol.OkDatabaseOffline);
                }

                try
                {
                    // Finds the caller's row by lowercased host name or by the socket's remote IP,
                    // plus the port. The left join supplies the URL and port of that row's master
                    // replicator, coalesced to empty and 0 when there is no master. Column 5 is
                    // true when no synchronisation is scheduled or its UTC time has passed.
                    String requeteSQL =
                        String.Format("SELECT COALESCE(rm.url, ''), COALESCE(rm.port, 0), r.pem_certificate, " +
                        "r.no_rep_replicateur, r.action, " +
                        "(r.synchro_a_faire IS NULL OR r.synchro_a_faire <= current_timestamp at time zone 'utc'), r.quarantaine " +
                        "FROM rep_replicateur AS r " +
                        "LEFT JOIN rep_replicateur AS rm ON (rm.no_rep_replicateur = r.no_replicateur_maitre) " +
                        "WHERE (r.url = '{0}' OR r.url = '{1}') AND r.port = '{2}'",
                        InfosLogin.HostName.ToLower().Replace("'", "''"), slot.RemoteHostIP, InfosLogin.Port.ToString());

                    SQLDirectReader ServiceReader = new SQLDirectReader(cConnexionLocale, requeteSQL);
                    // The handler reads every returned row, so with several matches the last row
                    // wins.
                    ServiceReader.DatasTraitment += delegate(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
                        {
                            while (SqlDataResult.DataReader.Read())
                            {
                                correctURL = SqlDataResult.DataReader.GetString(0);
                                correctPORT = SqlDataResult.DataReader.GetInt32(1);
                                correctCertificat = SqlDataResult.DataReader.GetString(2);
                                noRep = SqlDataResult.DataReader.GetString(3);
                                actions = (RepActions)SqlDataResult.DataReader.GetInt32(4);
                                isSyncDate = SqlDataResult.DataReader.GetBoolean(5);
                                quarantaine = SqlDataResult.DataReader.GetBoolean(6);
                            }
                        };
                    ServiceReader.Execute(OperationTraitment);
                    // Because the boot tag is read inside the try, a failure there is also
                    // reported as ProtocolError.
                    myTag = localDaemon.GetInternalValue(InternalDataTypes.TagBoot, null);
                }
                catch (Exception e)
                {
                    OperationTraitment.Logs.Error(e);
                    return GetResponsePacket(slot, ReceivedPacket, RepProtocol.ProtocolError);
                }
                finally
                {
                    // The connection goes back to the pool on every path, including the return
                    // from the catch.
                    localDaemon.SqlPool.Delock(cConnexionLocale);
                }
            }


            // Because of the COALESCE, a found row without a master also gives an empty
            // correctURL, and it is refused like a missing row.
            if (correctURL == "")
            { // pas de correspondance dans la base...
                OperationTraitment.Logs.Info("Connexion refusée : le service {0}:{1} (NUR {2}) n'est pas référencé comme pouvant se connecter",
                    InfosLogin.HostName, InfosLogin.Port, InfosLogin.NUR);
                return VNWPacket.BuildResponse(ReceivedPacket,
                    (int)RepProtocol.ServiceRefused,
                    LoadPack.Translate(slot.SlotCulture, "Votre service n'est pas référencé comme pouvant se connecter !"));
            }
            if (quarantaine)
            {
                OperationTraitment.Logs.Info("Connexion refusée : le service {0}:{1} (NUR {2}) est désactivé !",
                    InfosLogin.HostName, InfosLogin.Port, InfosLogin.NUR);
                return VNWPacket.BuildResponse(ReceivedPacket,
                    (int)RepProtocol.ServiceDisabled,
                    LoadPack.Translate(slot.SlotCulture, "Votre service est désactivé !"));
            }
            // When the Unlocked bit is set in the action flags, the login is refused as
            // temporarily suspended.
            if (((int)actions & (int)RepActions.Unlocked) == (int)RepActions.Unlocked)
            {
                OperationTraitment.Logs.Info("Connexion refusée : le service {0}:{1} (NUR {2}) est provisoirement suspendu !",
                    InfosLogin.HostName, InfosLogin.Port, InfosLogin.NUR);
                return VNWPacket.BuildResponse(ReceivedPacket,
                    (int)RepProtocol.ServiceRefused,
                    LoadPack.Translate(slot.SlotCulture, "Votre service est provisoirement suspendu !"));
            }

            // The master's URL must equal this daemon's HostName, and its port must be one of the
            // two listen ports. Otherwise the caller is redirected. Example: if the master row
            // says port 4000 while this daemon listens on 5000 and 5001, the caller gets
            // RedirectToOtherPort with that host and port 4000.
            if ((correctURL != localDaemon.Config.HostName) || 
                ((correctPORT != localDaemon.Config.StdListenPort) && (correctPORT != localDaemon.Config.ListenPort)))
            { // on s'identifie via les bons noms de sockets, mais ce n'est pas le socket qu'il doit utiliser :(
                // on lui lance une redirection vers le bon socket
                VNWURL url = new VNWURL();
                url.Host = correctURL;
                url.Port = (ushort)correctPORT;
                OperationTraitment.Logs.Info("Connexion redirigée : redirection vers : {0}", url.ToString(false));
                return VNWPacket.BuildResponse(ReceivedPacket, (int)RepProtocol.RedirectToOtherPort, url.ToString(false));
            }

            // The stored PEM certificate must equal the presented one as an exact string
            // comparison.
            if (correctCertificat != InfosLogin.Certificat)
            { // mauvais certificat
                OperationTraitment.Logs.Info("Connexion refusée : le service {0}:{1} (NUR {2}) présente un certificat différent de celui attendu !",
                    InfosLogin.HostName, InfosLogin.Port, InfosLogin.NUR);
                return VNWPacket.BuildResponse(ReceivedPacket,
                    (int)RepProtocol.ServiceRefused, LoadPack.Translate(slot.SlotCulture,
                    "Ce certificat n'était pas attendu pour identifier ce service ?!"));
            }

            // tout est bon, on génère un mot de passe...
            SessionData.Service.NoInterne = noRep;
            SessionData.Service.ServiceName = InfosLogin.HostName + ":" + InfosLogin.Port.ToString();
            SessionData.Service.RemoteNUR = InfosLogin.NUR;
            // A differing database tag marks the remote as Virgin unless an OpenBase action is
            // already pending. Matching tags clear both Virgin and OpenBase. Example: actions =
            // OpenBase stays OpenBase when the tags differ, and loses it when they are equal.
            if (InfosLogin.BDDTag != myTag)
            { // Les bases ne sont pas identiques...
                // Il faut vérifier si nous en sommes au stade de l'ouverture de la base...
                if (((int)actions & (int)RepActions.OpenBase) != (int)RepActions.OpenBase)
                    actions = actions | RepActions.Virgin;
            }
            else // BasesOk
                actions = actions & ~(RepActions.Virgin | RepActions.OpenBase);

            // SyncDate is kept only when column 5 reported that no synchronisation is scheduled or
            // its time has been reached.
            if (((int)actions & (int)RepActions.SyncDate) > 0)
            {
                if (isSyncDate == false)
                    actions = actions & ~RepActions.SyncDate;
            }

            SessionData.Service.Actions = actions;

            // A licence MD5 mismatch does not refuse the login. It only adds BadLicence to
            // LoginNotes.
            if (InfosLogin.LicenceMD5 != (localDaemon.Licence.LicenceMD5))
                SessionData.LoginNotes = SessionData.LoginNotes | RepSessionData.LoginObservations.BadLicence;

            // password...
            RepSessionData.PasswordPart password = new RepSessionData.PasswordPart();

            // GenerateChallenge fills both the challenge and its expected answer from the
            // presented certificate's public key. The matching ResolveChallenge, as used in
            // CmdCHECKKEY, needs the private key.
            VNWAuthChallengeResponse.GenerateChallenge(
                (RSACryptoServiceProvider)X509Utils.LoadFromPEM(InfosLogin.Certificat).PublicKey.Key,
                ref password.mdpChallenge,
                ref password.mdpChallengeResponse);

            // bIsLoggued is not set here. The session only holds the pending challenge, its
            // expected answer and the replicator number.
            password.No = noRep;
            SessionData.Password = password;

            // on envoit la question
            slot.SendPacket(OperationTraitment, VNWPacket.BuildResponse(ReceivedPacket,
                (int)RepProtocol.OkCompleted, LoadPack.Translate(slot.SlotCulture, "Please resolve :")));
            // The challenge goes out as its own response line, after the prompt line and before
            // the ready status.
            slot.SendPacket(OperationTraitment, VNWPacket.BuildResponse(ReceivedPacket,
                (int)RepProtocol.OkCompleted, LoadPack.Translate(slot.SlotCulture, SessionData.Password.mdpChallenge)));

            return GetResponsePacket(slot, ReceivedPacket, RepProtocol.OkReadyForCmds);
        }

        public override String GetQueryCmd()
        {
            return "replogin";
        }

        public override VNWPacket ValidateQuery(VNWSlot slot, RepSessionData SessionData, VNWPacket ReceivedPacket, out object[] args)
        {
            args = null;
            RepDaemon localDaemon = ((RepDaemon)slot.ParentDaemon);
            if (SessionData.bHaveHellowed != true)
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.HelloRequired);

            // Verification si la demande de password a déjà ete formulée
            if (SessionData.bIsLoggued == true)
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.WasLoggued);


            // verification des droits
            if (localDaemon.IsIsolated == true)
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.BusyDoing);


            // Vérifie si l'on a toutes les données voulues
            try
            {
                // A null result from the XML load gives ReqParamsError. A thrown parse error gives
                // ProtocolSyntaxError.
                Object convertedData = SerializableXml<InterRepLoginParams>.LoadFromXML(ReceivedPacket.Data);
                if (convertedData == null)
                    return GetResponsePacket(slot, ReceivedPacket, RepProtocol.ReqParamsError);
                args = new object[] { convertedData };
            }
            catch
            {
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.ProtocolSyntaxError);
            }
            return null;
        }
    }
}
