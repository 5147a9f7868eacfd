/*
 * Handles the "SOAP" command on a daemon slot. ValidateQuery checks configuration, isolation and
 * session state, then splits the packet data into an entry name and an argument. ExecuteQuery
 * either runs Logon for "soap_login" or passes the argument to a SOAP plugin found by that entry
 * name. Logon checks the password against the configured supervisor account or the profile row for
 * the session username, in plaintext or challenge form, then checks the licence and loads the user
 * environment. Calls other than soap_login are refused until Logon has set bIsLoggued and Protocol
 * mode, and every path that borrows a pooled connection returns it in a finally block.
 */
using System;
using System.Text;
using logger;
using IOLicence;
using LoadResources;
using NetworkLayer.Comm;
using NetworkLayer;
using NetworkLayer.Utilitaires;
using RepClient.RepMessaging;
using RepClient;
using RepCommon;
using RepGestionBase;
using RepGestionSQL;
using TemplateObjet;
using System.Data;
using RepCommon.Utilitaires;
using PlugIns;

namespace RepDaemon.Cmds
{
  /// <summary>
  /// ExecuteQuery reads args in the shape ValidateQuery builds: args[0] is the entry name and
  /// args[1] is the argument string.
  /// </summary>
  class CmdSOAP
    : CmdGeneric
  {

    /// <summary>
    /// args is the soap_login argument split on QueryStdSep: args[0] is the method ("plaintext" or
    /// "challenge", any case) and args[1] is the password or the challenge response. Replies 250 on
    /// success, 504 on bad credentials and 500 on an unknown method or a licence refusal. Returns
    /// null after closing the slot once too many bad attempts have been made.
    /// </summary>
    NetworkLayer.Comm.VNWPacket Logon(ProgressTraitment OperationTraitment, VNWSlot slot, RepSessionData SessionData, VNWPacket ReceivedPacket, object[] args)
    {
      RepDaemon daemon = (RepDaemon)slot.ParentDaemon;

      // A method with no second part, such as a lone "plaintext", is rejected before any lookup is
      // done.
      if (args.Length < 2)
        return GetResponsePacket(slot, ReceivedPacket, RepProtocol.WrongNumberOfParams);

      // Used only in the debug log line, to say whether the packet arrived encrypted.
      string textCrypt = "clair";
      if ((ReceivedPacket.Properties & VNWPacket.VPacketProperties.VPP_ACC_PACKET_CRYPTED) > 0)
        textCrypt = "crypté";

      // This switch only validates and logs the method; the actual comparison is done later by a
      // second switch on the same value.
      switch (((string)args[0]).ToLower())
      {
        case "plaintext":
          slot.Logs.Log(LogLevel.DEBUG, "Mot de passe en texte brut (plaintext), en {0}", textCrypt);
          break;
        case "challenge":
          slot.Logs.Log(LogLevel.DEBUG, "Mot de passe sécurisé (par défi), en {0}", textCrypt);
          break;
        default:
          OperationTraitment.Logs.Error(new UEG_Exception(0x0200006F, args[0]));
          return VNWPacket.BuildResponse(ReceivedPacket, 500, LoadPack.Translate(slot.SlotCulture, "Méthode inconnue pour l'authentification, utilisez 'plaintext' ou 'challenge'!"));
      }

      // Stays null when neither the supervisor check nor the profile query yields a password, and
      // that leads to the refused branch.
      String mdpToHave = null;

      string pNoProfil = "";
      RepProfilAttribute pProfProps = RepProfilAttribute.NoAccess;

      // Cleared before checking, so a failed attempt also logs out a session that was already
      // logged in.
      SessionData.bIsLoggued = false;

      #region Mot de passe superviseur/utilisateur
      {
        RepConfig config = daemon.Config;

        // The supervisor path is taken only when both configured values are non-empty and the
        // login equals the session username with exact, case-sensitive equality.
        if (config.SOAPSuperAccessLogin != null
                    && config.SOAPSuperAccessPassword != null
                    && config.SOAPSuperAccessLogin != ""
                    && config.SOAPSuperAccessPassword != ""
                    && config.SOAPSuperAccessLogin == SessionData.TA.Username) // utilisateur = superviseur daemon rep$
        {
          // Connexion 'superviseur'
          pNoProfil = "16384";
          mdpToHave = config.SOAPSuperAccessPassword;
        }
        else // autre utilisateur, contrôlons avec la base de données des utilisateurs
        {
          // Connexion 'Utilisateur'
          try
          {
            // Quarantined profiles are excluded, and the username goes through StringSQL.AddSlash
            // before being placed in the query. If several rows match, the loop keeps the values
            // of the last one.
            new SQLDirectReader(daemon.SqlPool,
                String.Format(@"SELECT p.no_profil, p.password, p.flag, p.icon, p.no_magasin FROM profil AS p WHERE p.quarantaine = 0 AND p.utilisateur = '{0}'",
                StringSQL.AddSlash(SessionData.TA.Username)))
            .OnData((r, result) =>
            {
              while (result.DataReader.Read())
              {
                pNoProfil = result.DataReader.GetString(0);
                mdpToHave = result.DataReader.GetString(1).Trim();
                SessionData.TA.ProfilIcon = result.DataReader.GetString(3);
                // Access attributes are derived from the local store number, the profile's store
                // number and the integer flag column.
                pProfProps = RepConnectedUser.GetAttributes(daemon.Config.RemoteConfiguration.NoMagasin, result.DataReader.GetString(4), Convert.ToInt32(result.DataReader.GetValue(2)));
              }
            }).Execute(OperationTraitment);
          }
          catch (Exception e)
          {
            // A query failure is logged and leaves mdpToHave null, so the login is refused instead
            // of throwing.
            OperationTraitment.Logs.Error(new UEG_Exception(e, 0x02000070));
            SessionData.bIsLoggued = false;
          }        
        }

        // A missing or empty stored password never authenticates, because the whole check is
        // skipped and bIsLoggued stays false.
        if (mdpToHave != null && mdpToHave != "")
        {
          // A value starting with '_' is taken as already hashed; any other value becomes "_" plus
          // the hex MD5 of its UTF-8 bytes. Both stored forms therefore compare the same way.
          if (mdpToHave[0] != '_')
            mdpToHave = "_" + Md5Hash.HexaHash(System.Text.Encoding.UTF8.GetBytes(mdpToHave));

          /* Le principe de l'authentification est qu'on demande à l'utilisateur de crer un "MD5" du mot de passe avec des caractères aléatoires.
              * Le mot de passe est stocké en clair (donc théoriquement interdisant l'utilisation du même mot de passe pour ouvrir une session classique) 
              * afin d'éviter la recopie du mot de passe encodé et sa réutilisation pour accéder au poste distant.
          */
          String chaine = VNWAuthChallengeResponse.GetResponse(mdpToHave, SessionData.Password.mdpChallenge);
 
          // Without a match, bIsLoggued stays false and the refused branch counts a bad attempt.
          bool passwordMatch = false;
          switch (((string)args[0]).ToLower())
          {
            case "plaintext":
              {
                // The client's plaintext password is hashed the same way as the stored one and
                // compared to the normalised value.
                if ("_" + Md5Hash.HexaHash(System.Text.Encoding.UTF8.GetBytes(args[1] as string)) == mdpToHave)
                  passwordMatch = true;
                break;
              }
            case "challenge":
              {
                // The response must equal chaine, which is computed from the normalised stored
                // hash and the session's current challenge.
                if ((string)args[1] == chaine)
                  passwordMatch = true;
                break;
              }
          }

          // The licence is checked only after the password matches. A licence refusal returns with
          // bIsLoggued still false and does not count as a bad password.
          if (passwordMatch)
          {
            // mot de passe validé

            /*** validation interfacée de SOAP / licence ***/
            if (!daemon.LicenceAuthorized)
            {
              OperationTraitment.Logs.Info("Connexion interrompue : votre licence ne vous autorise pas à utiliser cette version du logiciel !");
              return VNWPacket.BuildResponse(ReceivedPacket, 500, LoadPack.Translate(slot.SlotCulture, "Votre licence ne vous autorise pas à utiliser cette version du logiciel !"));
            }
            if (daemon.LicenceDisallowed)
            {
              OperationTraitment.Logs.Info("La licence d'utilisation du logiciel semble erronée. Contactez votre revendeur pour obtenir une nouvelle copie.");
              return VNWPacket.BuildResponse(ReceivedPacket, 500, LoadPack.Translate(slot.SlotCulture, "La licence d'utilisation du logiciel semble erronée. Contactez votre revendeur pour obtenir une nouvelle copie."));
            }

            // Set only after both licence checks have passed.
            SessionData.bIsLoggued = true;
            
            slot.SlotName = "SOAP ";
          }

        }
      }
      #endregion

      if (SessionData.bIsLoggued)
      {
        // The challenge is consumed whatever the outcome: it is set to null here and to an empty
        // string on refusal.
        SessionData.Password.mdpChallenge = null;

        OperationTraitment.Logs.Info("Accès autorisé pour accès SOAP");

        // Waits a random 0 to 999 before replying, using the cancelable sleep.
        OperationTraitment.CancelableSleep(new Random().Next(1000)); // temporize to confuse password algorihm

        System.Data.Common.DbConnection BDDConn = null;
        try
        {
          BDDConn = daemon.SqlPool.GetConnection(OperationTraitment);
        }
        catch
        {
          return GetResponsePacket(slot, ReceivedPacket, RepProtocol.DatabaseLocked);
        }
        try
        {
          // Protocol mode is set here, and ValidateQuery requires it for any call other than
          // soap_login.
          SessionData.TA.WorkingAs = TokenKind.Protocol;
          SessionData.TA.NoProfil = pNoProfil;
          SessionData.TA.ProfilProperties = pProfProps;

          SessionData.SessionMode = SessionType.Protocol;
          SessionData.TA.UsedToken = null;
          // The context is disposed before the reply is built. The finally block returns the
          // connection to the pool even if LoadUsersEnv throws.
          using (var ctx = new ContexteReplicateur(OperationTraitment, daemon.CreateEnvironment(), BDDConn))
            SessionData.LoadUsersEnv(ctx);

          return VNWPacket.BuildResponse(ReceivedPacket, 250, LoadPack.Translate(slot.SlotCulture, "Mot de passe correct, bienvenue!"));

        }
        finally
        {
          daemon.SqlPool.Delock(BDDConn);
        }
      }
      else
      {
        SessionData.Password.mdpChallenge = "";

        OperationTraitment.Logs.Info("Accès refusé (connexion SOAP) : identifiants incorrects !");

        // Each failure increments the daemon-wide login error statistic and this session's
        // consecutive counter.
        slot.ParentDaemon.MainStats.LoginError.Collect(1);
        SessionData.Password.nbConsecutiveBadPasswords++;
        // With BadPasswordAccepted = 3, the fourth consecutive failure sends a 500 reply directly,
        // closes the slot and returns null so that no second reply is built.
        if (SessionData.Password.nbConsecutiveBadPasswords > daemon.Config.RemoteConfiguration.BadPasswordAccepted)
        {
          OperationTraitment.Logs.Info("Nb d'essais atteints, déconnexion!");
          slot.SendPacket(OperationTraitment, VNWPacket.BuildResponse(ReceivedPacket,500, LoadPack.Translate(slot.SlotCulture, "Trop d'erreurs dans la saisie du mot de passe!")));
          slot.Close();
          return null;
        }
        else
        {
          // Otherwise the delay grows linearly: with BadPasswordDelay = 500, the third failure
          // sleeps 1500 in the units CancelableSleep takes.
          if (daemon.Config.RemoteConfiguration.BadPasswordDelay > 0)
            OperationTraitment.CancelableSleep(daemon.Config.RemoteConfiguration.BadPasswordDelay * SessionData.Password.nbConsecutiveBadPasswords);
        }

        // pas de défi plus pour SOAP
        return VNWPacket.BuildResponse(ReceivedPacket, 504, LoadPack.Translate(slot.SlotCulture, "Identifiants SOAP incorrects !"));
      }
    }

    public override string GetQueryCmd()
    {
      return "SOAP";
    }

    /// <summary>
    /// Returns null when the query may proceed and fills args; otherwise returns the refusal
    /// packet.
    /// </summary>
    public override VNWPacket ValidateQuery(VNWSlot slot, RepSessionData SessionData, VNWPacket ReceivedPacket, out object[] args)
    {
      // The out parameter gets a value before any early refusal.
      args = new object[0];

      if (!((RepDaemon)slot.ParentDaemon).Config.HandleSOAP)
      {
        return GetResponsePacket(slot, ReceivedPacket, RepProtocol.Disabled);
      }

      if (((RepDaemon)slot.ParentDaemon).IsIsolated)
        return GetResponsePacket(slot, ReceivedPacket, RepProtocol.IsolatedService);

      // Both objects must exist even for soap_login, because Logon reads TA.Username and
      // Password.mdpChallenge.
      if (SessionData.TA == null || SessionData.Password == null)
        return GetResponsePacket(slot, ReceivedPacket, RepProtocol.NotLoggegIn);

      try
      {
        // The split has a limit of 2, so everything after the first separator stays in q[1]. Data
        // with no separator makes q[1] throw, and the catch below turns that into WrongOrderForm.
        string[] q = ReceivedPacket.Data.Split(QueryStdSep, 2);

        // soap_login is the only entry allowed before the session is logged in, and it is never
        // base64-decoded.
        if (q[0] == "soap_login")
        {
          args = new object[] { q[0], q[1] };
          return null;
        }

        // Requires a logged-in session whose mode includes the Administration or Protocol bit.
        if (!SessionData.bIsLoggued || SessionData.TA == null || ((int)SessionData.SessionMode & ((int)SessionType.Administration | (int)SessionType.Protocol)) == 0)
          return GetResponsePacket(slot, ReceivedPacket, RepProtocol.NotLoggegIn);

        // An argument starting with "base64 " is decoded from base64 into UTF-8 text. Invalid
        // base64 throws and is reported as WrongOrderForm.
        if (q[1].StartsWith("base64 ", StringComparison.InvariantCulture))
        {
          args = new object[] { q[0], Encoding.UTF8.GetString(Convert.FromBase64String(q[1].Substring("base64 ".Length))) };
        }
        else
        {
          args = new object[] { q[0], q[1] };
        }
      }
      catch
      {
        args = null;
        return GetResponsePacket(slot, ReceivedPacket, RepProtocol.WrongOrderForm);
      }

      return null;
    }

    public override VNWPacket ExecuteQuery(VNWSlot slot, ProgressTraitment OperationTraitment, RepSessionData SessionData, VNWPacket ReceivedPacket, object[] args)
    {
      RepDaemon daemon = (RepDaemon)slot.ParentDaemon;

      if ((string)args[0] == "soap_login")
      {
        // The daemon may refuse new Protocol sessions. Otherwise the login argument is split again
        // on QueryStdSep with no limit.
        ExtendedRepProtocol refusal = daemon.CanLogIn(SessionType.Protocol);
        if (refusal != null)
          return GetResponsePacket(slot, ReceivedPacket, refusal);
        return Logon(OperationTraitment, slot, SessionData, ReceivedPacket, ((string)args[1]).Split(QueryStdSep));
      }

      // Any other entry name is resolved through the default plugin manager.
      PluginSOAP plugin = PluginManager.DefaultManager.SearchSOAPByEntryName((string)args[0]);

      if (plugin == null)
        return GetResponsePacket(slot, ReceivedPacket, RepProtocol.NoMethodInP);

      System.Data.Common.DbConnection BDDConn;
      try
      {
        BDDConn = daemon.SqlPool.GetConnection(OperationTraitment);
      }
      catch
      {
        return GetResponsePacket(slot, ReceivedPacket, RepProtocol.DatabaseLocked);
      }

      try
      {
        // The plugin receives the connection, the argument string, the session's user rights, the
        // licence and an environment bound to this slot.
        var sp = new PluginSOAP.PluginSOAPEnvironment(OperationTraitment, BDDConn, (String)args[1], SessionData.UserRights, daemon.Licence, daemon.CreateEnvironment(slot));
        plugin.Launch(sp);
        // Reached only when Launch returns without throwing.
        daemon.InvalidateQueue();
        // A non-empty NoReturns is sent at once as a 200 reply wrapped in SOAPAnswer, and the OK
        // packet below is returned after it.
        if (sp.NoReturns != "")
        {
          slot.SendPacket(OperationTraitment, VNWPacket.BuildResponse(ReceivedPacket,200, "<SOAPAnswer>" + sp.NoReturns + "</SOAPAnswer>"));
        }
      }
      catch (Exception e)
      {
        // A plugin exception becomes a 500 reply carrying its message, and the finally block still
        // returns the connection.
        return VNWPacket.BuildResponse(ReceivedPacket, 500, e.Message);
      }
      finally
      {
        daemon.SqlPool.Delock(BDDConn);
      }

      return GetResponsePacket(slot, ReceivedPacket, RepProtocol.OK);
    }


  }
}
