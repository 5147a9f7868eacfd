/*
 * Runs the daemon's periodic and maintenance work. It pushes due orders and movements to the
 * replicator, and decides whether a session may log in from the current maintenance and sync
 * state. It kicks sessions whose mode or partial-replication filters no longer fit, sends internal
 * messages and NEWMSG notices, and cleans old messages, print preparations, error operations and
 * replication history. On the master, error operations older than three months are appended to one
 * gzip archive per day, then their rows are blanked. The resync methods wrap InstGeneralResync and
 * set _ResyncStep back to None.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using NetworkLayer.Comm;
using RepClient.Constantes;
using RepClient.RepMessaging;
using RepCommon;
using RepCommon.Constantes;
using RepCommon.Utilitaires;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionBase.Utilitaire;
using RepGestionBase.Replication.Utilities;
using RepGestionSQL;
using TemplateObjet;
using Instruction = RepGestionBase.Replication.Instruction;
using norroZo.IMail;
using norroZo;
using LoadResources;
using RepDaemon.Threads;

//*************************************************************************\\
// Déploiement des opérations                                              \\
//-------10--------20--------30--------40--------50--------60--------70-----\\

namespace RepDaemon
{
  public sealed partial class RepDaemon : ReplicationDaemon, IDaemon.IServiceDaemon
  { 
    #region MajBL

    /// <summary>
    /// Déclenche la mise à jour des commandes et mouvements dont la date de valeur est atteinte
    /// </summary>
    private void MajBL(RepHeartBeat.RepHeartProc HeartProc)
    {
      // Only a TLR instance does this work; any other instance returns at once. Any exception is
      // logged as a warning, and the whole pass is dropped until the next call.
      if (IsTLR)
      {
        try
        {
          using (var ctx = CreateContext(HeartProc.Traitment, null))
          {
            // Instructions are grouped by store number, so each store gets one send whose only
            // target string is that number. For example, two entcde rows and one entmvt row for
            // store 12 give one Instructions holding three updates, sent once.
            var dicins = new Dictionary<long, Instructions>();

            // Orders with maj = 1 whose value date has been reached each become an update that
            // sets maj to 2, keyed by the order number.
            ctx.SQLReader($"SELECT no_entcde, no_magasin FROM entcde WHERE maj = 1 and datevaleur <= '{StringSQL.FormatSQLDate(DateTime.Now)}'", data =>
            {
              long noMagasin = data.DataReader.GetInt64(1);
              if (dicins.ContainsKey(noMagasin) == false)
                dicins.Add(noMagasin, new Instructions());
              dicins[noMagasin].Add(new InsUpdateMagic("entcde", new Field[] { new Field("maj", 2) }, data.DataReader.GetInt64(0)));
            });

            // dateJour is computed again here, so it can differ slightly from the timestamp used
            // by the first query.
            string dateJour = StringSQL.FormatSQLDate(DateTime.Now);
            // A movement qualifies in one of two ways. Either maj = 1, its value date is reached
            // and majattend is not true, with null counting as false through COALESCE. Or maj =
            // -1, its entry date is reached and its tag contains "-api:" in any case. Both kinds
            // are set to maj = 2.
            ctx.SQLReader($"SELECT no_entmvt, no_magasin FROM entmvt WHERE (maj = 1 and datevaleur <= '{dateJour}' and NOT COALESCE(majattend, false)) or (maj = -1 and date_ent <= '{dateJour}' and tag ilike '%-api:%')", data =>
            {
              long noMagasin = data.DataReader.GetInt64(1);
              if (dicins.ContainsKey(noMagasin) == false)
                dicins.Add(noMagasin, new Instructions());
              dicins[noMagasin].Add(new InsUpdateMagic("entmvt", new Field[] { new Field("maj", 2) }, data.DataReader.GetInt64(0)));
            });

            // Each store's batch is sent at slow priority as a must-succeed job.
            foreach (var ins in dicins)
              ctx.SendToReplicateur(1, ins.Value, RepPriorities.Slow, JobTypes.MustSucceed, new string[] { ins.Key.ToString() }, false);
          }
        }
        catch (Exception ex) { Logs.Warning(ex); }
      }
    }

    #endregion

    #region SQLMaitenance

    /// <summary>
    /// Détermine si la connexion est possible
    /// </summary>
    public ExtendedRepProtocol CanLogIn(SessionType SessionType)
    {
      // The checks run in order and the first match wins; a null result lets the login through.
      // Admin sessions are refused in isolation mode and while any database dump is in progress.
      if (SessionType == SessionType.Admin && _IsolationMode)
        return new ExtendedRepProtocol(RepProtocol.E1A0_ISOLATION_MODE);

      if ((SessionType == SessionType.Admin) && 
        _NbDatabaseDumpInProgress > 0)
        return new ExtendedRepProtocol(RepProtocol.E1A7_DUMPING_ADMIN_DBS);

      // A started resync refuses only external sessions. On the master, a running resync refuses
      // every session type. On other instances, any sync step other than None or
      // SendReliquatRetard refuses every session type.
      if ((_ResyncStep == ResyncSteps.Started) && (SessionType == SessionType.External))
        return new ExtendedRepProtocol(RepProtocol.E19A_RESYNC_MODE); // Mode resync (admin ok)

      if (_config.IsMasterRep)
      {
        if (_ResyncStep == ResyncSteps.Running)
          return new ExtendedRepProtocol(RepProtocol.E19A_RESYNC_MODE); // Mode maintenance autorisé pour un admin
      }
      else if (SyncInProgress != SyncBddStep.None && SyncInProgress != SyncBddStep.SendReliquatRetard)
        return new ExtendedRepProtocol(RepProtocol.E199_SYNC_MODE); // Mode synchronisation (admin ok)

      // An exclusive pool lock turns its reason into a refusal code that carries the lock's
      // progress; any other reason falls through to the checks below.
      switch(SqlPool.ExclusiveLockReason)
      {
        case SqlMaintenanceOperation.SnapShot:
          return new ExtendedRepProtocol(RepProtocol.E19E_SNAPSHOT_MODE, 
            SqlPool.ExclusiveLockProgress); // Mode snapshot (pas d'admin)
        case SqlMaintenanceOperation.Synchro:
          return new ExtendedRepProtocol(RepProtocol.E199_SYNC_MODE, 
            SqlPool.ExclusiveLockProgress); // mode création (pas d'admin)
        case SqlMaintenanceOperation.Check:
          return new ExtendedRepProtocol(RepProtocol.E19A_RESYNC_MODE, 
            SqlPool.ExclusiveLockProgress); // mode maintenance (admin ok)
        case SqlMaintenanceOperation.CheckAuto:
          return new ExtendedRepProtocol(RepProtocol.E19B_CHECK_MODE, 
            SqlPool.ExclusiveLockProgress); // mode maintenance (admin ok)
      }

      // Insufficient database rights are reported as resync mode with a fixed progress of 25.
      if (SqlPool.State.HasFlag(PoolerState.InsufficientRight)) 
        return new ExtendedRepProtocol(RepProtocol.E19A_RESYNC_MODE, 25); // msg indéfini par défaut (p25)

      // An inconsistent base asks for installation on the master and for a version check elsewhere
      // when SQL is connected. When it is not connected, it asks for an SQL connection instead.
      if (SqlPool.IsBaseOkay == false)
        if (SqlPool.Connected) 
          return _config.IsMasterRep 
            ? new ExtendedRepProtocol(RepProtocol.E203_INSTALLATION_REQUIRED)
            : new ExtendedRepProtocol(RepProtocol.E1A1_CHECK_VERSION); // Base de données incohérente, check version
        else
          return new ExtendedRepProtocol(RepProtocol.E12D_SQL_CONNEXION_REQUIRED); // Base de données inaccessible

      // Reached only when every earlier check has passed but the daemon is not ready yet.
      if (_Ready == false)
        return new ExtendedRepProtocol(RepProtocol.E197_WAIT_FOR_READY);

      return null;
    }

    #endregion

    #region NotifyConnection

    /// <summary>
    /// Kick administratif de tous les slot connecté, à ne faire que dans le cas d'une maintenance
    /// </summary>
    public void AdministrativeKick(ProgressTraitment OperationTraitment, RepBrokeReason KickReason, SessionType Type)
    {
      // Slots are collected first and kicked together. Null and offline slots are skipped. The
      // bitwise AND selects a slot when its session mode shares any flag with Type.
      var slots = new List<VNWSlot>();
      foreach (var slot in Slots)
        if (slot?.Online == true && (((RepSessionData)slot.ContextData).SessionMode & Type) > 0)
          slots.Add(slot);
      KickSlots(OperationTraitment, KickReason, slots);
    }

    #endregion

    #region ProtectedService

    public override void SendUMessage(ContexteMetier ctx, string subject, string msgBody, string[] destinataires, string targetDirectory = null, RepGestionBase.Utilitaire.IMessage.UMessageAttachment[] Attachements = null, string expediteur = null)
    {
      // With no recipients nothing is sent. Otherwise the target directory defaults to the inbox
      // and the sender to the translated service name.
      if (destinataires == null || destinataires.Length == 0) return;
      if (targetDirectory == null) targetDirectory = MetierMsg.DirectoryINBOX;
      if (expediteur == null) expediteur = LoadPack.Translate("Service de réplication");

      var msg = new UMessage();
      msg.Subject = subject;
      msg.Priority = RepGestionBase.Utilitaire.IMessage.IMailPriorities.Highest;
      // The short body takes the first 160 characters of the raw text before the HTML conversion;
      // BigBody keeps the full text. A 500-character body gives a SmallBody built from characters
      // 0 to 159.
      msg.SmallBody = UMessage.ConvertHtmlMsg(msgBody.Length > 160 ? msgBody.Substring(0, 160) : msgBody);
      msg.BigBody = msgBody;
      msg.SystemName = expediteur;
      msg.TargetDirectory = targetDirectory;
      msg.AddRecipients(destinataires);

      // Each attachment is added with an empty second argument.
      if (Attachements != null)
      {
        foreach (var attachment in Attachements)
          msg.AddAttachment(attachment, "");
      }
      msg.Send(ctx);
    }

    /// <summary>
    /// Enfile une opération à vérifier à la prochaine période de contrôle
    /// </summary>
    /// <param name="ctx"></param>
    /// <param name="Work"></param>
    /// <param name="executionDate"></param>
    public override void EnqueueWork(ContexteReplicateur ctx, RepQueuedWork Work, DateTime executionDate)
    {
      // Hands the work to QueuedWorker, which holds it until executionDate.
      QueuedWorker.Enqueue(ctx, Work, executionDate);
    }

    /// <summary>
    /// Vérifie s'il faut notifier les utilisateurs qu'ils ont du nouveau courrier
    /// </summary>
    /// <param name="DispatchTraitment"></param>
    /// <param name="SqlConnection"></param>
    /// <param name="NoProfils"></param>
    internal void CheckNewMailForProfil(ProgressTraitment DispatchTraitment, DbConnection SqlConnection, IEnumerable<string> NoProfils)
    {
      try
      {
        // Each requested profile starts at 0 and LookMsgNbByProfils fills in its count. A
        // duplicate profile number makes Add throw, and the outer catch then skips every notice.
        var dicByProfil = new Dictionary<string, int>();
        foreach (var noprofil in NoProfils) dicByProfil.Add(noprofil, 0);
        MetierMsg.LookMsgNbByProfils(new ContexteReplicateur(DispatchTraitment, CreateEnvironment(), SqlConnection), dicByProfil);
        // Only online external sessions with a non-empty profile present in the dictionary get a
        // NEWMSG notice carrying that profile's count. A failure on one slot is logged and the
        // loop moves on to the next slot.
        foreach (var slt in Slots)
        {
          try
          {
            RepSessionData dat = slt.ContextData as RepSessionData;
            RepSessionData.TAPart ta = dat?.TA;
            if (slt.Online && dat != null && dat.SessionMode.HasFlag(SessionType.External) && 
              ta != null && ta.NoProfil != "" && dicByProfil.ContainsKey(ta.NoProfil))
              slt.PlanPacket(DispatchTraitment, VNWPacket.BuildNotice("NEWMSG", 
                dicByProfil[ta.NoProfil].ToString())); // Need to checkMsg
          }
          catch (Exception ex) { DispatchTraitment.Logs.Warning(ex, "Erreur lors d'un broadcast vers l{0}!", slt.ToString()); };
        }
      }
      catch (Exception ex) { DispatchTraitment.Logs.Warning(ex, "Erreur lors de la vérification des nouveaux messages"); };
    }

    /// <summary>
    /// Contrôle du dispatch du courrier
    /// </summary>
    internal void DispatchNewMail(ProgressTraitment DispatchTraitment, DbConnection SqlConnection, IEnumerable<string> NoMsg)
    {
      try
      {
        var dicByProfil = new Dictionary<string, int>();
        // The dictionary starts empty and LookMsgForMsgReceiver fills it from the receivers of the
        // given messages, so only those profiles are notified. An outer failure here is logged as
        // an error, not a warning.
        MetierMsg.LookMsgForMsgReceiver(new ContexteReplicateur(DispatchTraitment, CreateEnvironment(), SqlConnection), NoMsg, dicByProfil);
        foreach (var slt in Slots)
        {
          try
          {
            RepSessionData dat = slt.ContextData as RepSessionData;
            RepSessionData.TAPart ta = dat?.TA;
            if (slt.Online && dat != null && dat.SessionMode.HasFlag(SessionType.External) &&
              ta != null && ta.NoProfil != "" && dicByProfil.ContainsKey(ta.NoProfil))
              slt.PlanPacket(DispatchTraitment, VNWPacket.BuildNotice("NEWMSG", 
                dicByProfil[ta.NoProfil].ToString())); // Need to checkMsg
          }
          catch (Exception ex) { DispatchTraitment.Logs.Warning(ex, "Erreur lors d'un broadcast vers l{0}!", slt.ToString()); };
        }
      }
      catch (Exception ex) { DispatchTraitment.Logs.Error(ex, "Erreur lors du dispatch du courrier"); };
    }

    /// <summary>
    /// Recharge la configuration de réplication partielle et kick les vpn concernés
    /// </summary>
    /// <param name="ctx"></param>
    /// <param name="noChanged"></param>
    internal void _ReloadRepPartielleConf(ContexteMetier ctx, IEnumerable<string> noChanged)
    {
      // Replicators are keyed by "url:port". When several changed replicators share one address,
      // only the first row read keeps its number and filter config.
      var urls = new Dictionary<string, Tuple<string, ReplicationFiltersConfig>>();

      // Each entry of noChanged is parsed as a long before it goes into the IN list, so a
      // non-numeric entry throws before the query runs.
      ctx.SqlForEach($"SELECT no_rep_replicateur, url, port::VARCHAR FROM rep_replicateur WHERE no_rep_replicateur IN ({string.Join(",", noChanged.Select(no => long.Parse(no)))})", r => 
      {
        string url = $"{r.GetString(1)}:{r.GetString(2)}";
        if (urls.ContainsKey(url) == false)
          urls.Add(url, new Tuple<string, ReplicationFiltersConfig>(r.GetInt64(0).ToString(), new ReplicationFiltersConfig()));
      });

      // Each filter config is loaded from its replicator's number.
      foreach (var val in urls.Values)
        val.Item2.Load(ctx, val.Item1);

      var toKick = new List<VNWSlot>();
      // A slot is kicked when its service name matches a changed address and its current filter
      // arguments differ from the newly loaded config. Sessions whose filters are unchanged stay
      // connected.
      foreach (var s in Slots)
      {
        var rsd = s.ContextData as RepSessionData;
        if (rsd != null && rsd.Service is RepSessionData.RepPart srvname)
        {
          string name = srvname.ServiceName;
          if (urls.ContainsKey(name) && urls[name].Item2.IsSameAs(srvname.SendSupplier.RepPartArgs) == false)
            toKick.Add(s);
        }
      }

      KickSlots(ctx.ProgressTraitment, RepBrokeReason.S5_CONFIG_CHANGED, toKick);
    }

    /// <summary>
    /// Pose la carte de réplication du point de réplication, ajoute un travail de réplication de cette carte partout, 
    /// ajoute un travail de mise à la corbeille des messages trop vieux pour le TLR
    /// </summary>
    /// <param name="ctx"></param>
    public void SignalAndCleanMap(ContexteReplicateur ctx)
    {
      // Every instance signals its map. The cleaning below runs only on the master; other
      // instances only blank old error operations.
      SignalRepMap(ctx);

      if (_config.IsMasterRep)
      {
        using (var tkn = ctx.Doing("Mise à la corbeille automatique des messages trop vieux"))
        {
          // Messages outside the trash and unmodified for over 11 months move to the trash, and
          // date_modified is set to today's UTC date. The one-month delete below therefore counts
          // from the move: a message moved today is deleted about a month later.
          NoReturns ret = ctx.SendToReplicateur(new InstructionUpdateWithCondition("imessageprofil",
            new Field[]{new Field("directory", MetierMsg.DirectoryTRASH), new Field("date_modified", DateTime.UtcNow.Date)},
            $"imessageprofil.directory <> '{MetierMsg.DirectoryTRASH}' AND date_modified + interval '11 month' < current_timestamp "), RepPriorities.Slow);

          if (ret.NbModifs > 0)
            ctx.Logs.Info("{0} message(s) sont mis en attente(s) de suppression", ret.NbModifs);
        }

        using (var tkn = ctx.Doing("Nettoyage des messages"))
        {
          // Trashed messages untouched for more than a month are deleted.
          NoReturns ret = ctx.SendToReplicateur(new InstructionDeleteWithCondition("imessageprofil",
            $"imessageprofil.directory = '{MetierMsg.DirectoryTRASH}' AND date_modified + interval '1 month' < current_timestamp "), RepPriorities.Slow);

          if (ret.NbModifs > 0)
            ctx.Logs.Info("{0} message(s) ont été supprimés", ret.NbModifs);
        }

        using (var tkn = ctx.Doing("Nettoyage des préparations d'impression"))
        {
          // A print preparation is removed when it was printed more than a month ago or last
          // modified more than two months ago.
          NoReturns ret = ctx.SendToReplicateur(new InstructionDeleteWithCondition("prepaimpression",
            $"dateimpression + interval '1 month' < current_timestamp or t_lastmodif + interval '2 month'  < current_timestamp"), RepPriorities.Slow);

          if (ret.NbModifs > 0)
            ctx.Logs.Info("{0} préparation(s) d'impression ont été supprimées", ret.NbModifs);
        }

        using (var tkn = ctx.Doing("Nettoyage des opérations en erreur"))
        {
          // On the master, error operations older than three months are archived to disk before
          // being blanked.
          int nbErr = _CleanErrorOps(ctx);
          if (nbErr > 0)
            ctx.Logs.Info("{0} opérations en erreur ont été supprimées", nbErr);
        }

        using (var tkn = ctx.Doing("Nettoyage de la réplication"))
        {
          #region Détermination de la carte la plus basse

          // minimalMap starts as null and MinimumOf merges each map into it. The proxy point's
          // saved map counts only when it was saved within the last 48 hours; an empty or older
          // save is ignored.
          RepMap minimalMap = null;
          using (var tkn3 = ctx.Doing("Contrôle point proxy"))
          { 
            var replicationPointSaveDate = base.GetInternalValue(InternalDataTypes.InstructionMapDate);
            if (replicationPointSaveDate != "")
            {
              DateTime value = StringSQL.FromSQLDateTime(replicationPointSaveDate);
              if ((DateTime.Now - value).TotalHours <= 48)
                minimalMap = RepMap.MinimumOf(minimalMap, RepMap.CreateFromString(base.GetInternalValue(InternalDataTypes.InstructionMapData)));
            }
          }

          using (var tkn2 = ctx.Doing("Chargement des cartes de réplication"))
          {
            // Quarantined replicators, those with quarantaine other than 0, are left out, so they
            // do not hold back cleaning.
            ctx.SqlForEach("SELECT map_point FROM rep_replicateur WHERE quarantaine = 0", r => minimalMap = RepMap.MinimumOf(minimalMap, RepMap.CreateFromString(r.GetString(0))));
          }

          // With no map found at all, no clean instruction is sent.
          if (minimalMap != null)
          {
            using (var tkn2 = ctx.Doing("Opération de nettoyage"))
            {
              ctx.Logs.Debug("Cartographie de nettoyage : {0}", minimalMap.ToString());
              ctx.SendToReplicateur(new InstrCleanRep(minimalMap), RepPriorities.Normal, JobTypes.MustSucceed);
            }
          }
          #endregion
        }
      }
      else
        using (var tkn = ctx.Doing("Nettoyage des opérations en erreur"))
        {
          // Other instances blank error operations older than six months in place, with no
          // archive. Setting flag to 0 also clears the error bit.
          ctx.SqlExecute(
            "UPDATE operations SET instruction = '', flag = 0 WHERE (flag&" + Convert.ToString(Convert.ToInt16(OperationFlag.OF_ERROR)) + ") > 0 AND date_insert + interval '6 month' < CURRENT_DATE");
        }
    }

    /// <summary>
    /// Envoi la carte de réplication du point de réplication en cours
    /// </summary>
    /// <param name="ctx"></param>
    private void SignalRepMap(ContexteReplicateur ctx)
    {
      // Without a replicator number nothing is sent.
      string noRep = ctx.NoReplicateur;
      if (String.IsNullOrEmpty(noRep))
        return;

      // Stores this point's map, timestamp, host and port in its own rep_replicateur row. A plain
      // clean instruction then follows at low priority.
      ctx.SendToReplicateur(new InstructionUpdate("rep_replicateur", new Field[] 
      { 
        new Field("map_point", LocalReplicationMap.SaveToString()),
        new Field("map_point_date", StringSQL.FormatSQLDateTime(DateTime.Now)),
        new Field("url", _config.HostName),
        new Field("port", (int)_config.ListenPort)
      }, noRep), RepPriorities.Normal);
      ctx.SendToReplicateur(new InstrCleanRep(), RepPriorities.Low);
    }

    private int _CleanErrorOps(ContexteReplicateur ctx)
    {
      int nb = 0;
      using (var tkn = ctx.Doing("Nettoyage des opérations en erreur"))
      {
        // Operations are grouped by a yyyy-MM-dd key, so each day goes to its own archive file.
        // Sorting these string keys puts the days in date order.
        var opsToCleanByDay = new Dictionary<string, Queue<long>>();
        using (var tkn2 = ctx.Doing("Vérification"))
        {
          ctx.SqlForEach(
            "SELECT op_id, date_insert, instruction FROM operations WHERE flag&" + Convert.ToString(Convert.ToInt16(OperationFlag.OF_ERROR)) + " > 0 AND date_insert + interval '3 month' < CURRENT_DATE"
            , r =>
            {
              long opid = r.GetInt64(0);
              DateTime dt = DateTime.MinValue;
              try
              {
                // The day comes from UT in the job XML stored in the instruction. If that text
                // does not parse, date_insert is used instead.
                dt = SerializableXml<RepJob>.LoadFromXML(r.GetString(2)).UT;
              }
              catch
              {
                dt = r.GetDateTime(1);
              }
              string key = dt.Date.ToString("yyyy-MM-dd");
              if (opsToCleanByDay.ContainsKey(key) == false)
              {
                var tmpQ = new Queue<long>();
                tmpQ.Enqueue(opid);
                opsToCleanByDay.Add(key, tmpQ);
              }
              else
                opsToCleanByDay[key].Enqueue(opid);
            });
        }

        var listedDates = new List<string>(opsToCleanByDay.Keys);
        listedDates.Sort();
        foreach (var date in listedDates)
        {
          using (var tkn2 = ctx.Doing("Nettoyage du {0}", date))
          {
            #region Creation ou ouverture du fichier

            // No separator is inserted between ZonePath and op-errs; the path is concatenated as
            // is.
            string filePath = _config.ZonePath + "op-errs" + System.IO.Path.DirectorySeparatorChar + date + ".txt.gz";
            string tempPath = _config.ZonePath + "op-errs" + System.IO.Path.DirectorySeparatorChar + date + ".tmp";

            // A .tmp left behind by an interrupted run already holds the archive text plus the
            // rows taken since, so it is reused as the working copy and new rows go after it.
            System.IO.FileStream tempStream = null;
            bool keepTemp = false;
            if (System.IO.File.Exists(tempPath))
            {
              tempStream = System.IO.File.Open(tempPath, System.IO.FileMode.Open);
              tempStream.Seek(0, System.IO.SeekOrigin.End);
              keepTemp = true;
            }
            else if (System.IO.File.Exists(filePath))
              using (System.IO.FileStream archiveStream = System.IO.File.Open(filePath, System.IO.FileMode.Open))
              {
                var inflate = new ICSharpCode.SharpZipLib.GZip.GZipInputStream(archiveStream);
                tempStream = System.IO.File.Create(tempPath);
                inflate.CopyTo(tempStream);
              }
            else tempStream = System.IO.File.Create(tempPath);

            #endregion

            #region Traitement du fichier

            System.IO.StreamWriter sw = null;
            try
            {
              sw = new System.IO.StreamWriter(tempStream, System.Text.Encoding.UTF8);
              var q = opsToCleanByDay[date];
              while (q.Count > 0)
              {
                var opidQ = new List<long>();

                // Ids are taken in batches of up to 100; 250 queued ids give batches of 100, 100
                // and 50. nb counts every id dequeued, even one whose row is no longer returned.
                while (opidQ.Count < 100 && q.Count > 0)
                  opidQ.Add(q.Dequeue());

                nb += opidQ.Count;
                // Progress shows how many ids are still queued for this day.
                tkn2.SetProgress(date + " ({0})", q.Count);

                ctx.SqlForEach($"SELECT op_id, instruction, erreur FROM operations WHERE op_id IN ({StringSQL.GenerationIN(opidQ)})", r =>
                {
                  long opid = r.GetInt64(0);
                  // Each operation is written as a comment header with its formatted id and day,
                  // then its error text, its instruction and an end marker.
                  sw.WriteLine($"/*** Opération {OpIdUtils.Format((ulong)opid)} du {date} ***");
                  sw.WriteLine($" Erreur : {r.GetString(2)} ***/");
                  sw.WriteLine(r.GetString(1));
                  sw.WriteLine($"/*** fin opération {OpIdUtils.Format((ulong)opid)} ***/");
                });
                // The batch is flushed to disk before its rows are blanked below. If blanking
                // fails, the text is already in the temp file, and that file is kept for the next
                // run once rows have been blanked.
                sw.Flush();
                tempStream.Flush(true);
                ctx.SqlExecute($"UPDATE operations SET instruction = '', flag = 0 WHERE op_id IN ({StringSQL.GenerationIN(opidQ)})");
                keepTemp = true;
              }

              // After every batch, the archive is replaced by recompressing the whole temp file
              // from its start.
              if (System.IO.File.Exists(filePath)) System.IO.File.Delete(filePath);
              tempStream.Seek(0, System.IO.SeekOrigin.Begin);
              using (System.IO.FileStream finalStream = System.IO.File.Create(filePath))
              {
                using (var deflate = new ICSharpCode.SharpZipLib.GZip.GZipOutputStream(finalStream))
                  tempStream.CopyTo(deflate);
              }
              // With the archive written, clearing keepTemp lets finally delete the temp file.
              keepTemp = false;
            }
            finally
            {
              if (sw != null)
              {
                // Closing the writer also closes tempStream, which releases the file before the
                // delete below.
                sw.Close();
                sw.Dispose();
              }
              // The temp file is removed unless blanked rows are held only there after a failure.
              if (!keepTemp && System.IO.File.Exists(tempPath))
                System.IO.File.Delete(tempPath);
            }

            #endregion
          }
        }
      }

      // Returns the number of ids processed across all days.
      return nb;
    }

    public void GeneralResync(ContexteReplicateur ctx)
    {
      // Unpacks the context into the overload below.
      GeneralResync(ctx.ProgressTraitment, ctx.RepEnvironment, ctx.SqlConnection);
    }

    public void GeneralResync(ProgressTraitment SyncTraitment, RepEnvironment Environment, DbConnection SqlConnection)
    {
      var operation = new Operation();
      operation.Instructions.Add(new InstGeneralResync(true));
      // _ResyncStep is reset to None before the start instruction runs.
      _ResyncStep = ResyncSteps.None;
      operation.TraitementOperation(SyncTraitment, Environment, SqlConnection);
    }

    private void GeneralResyncEnd(ProgressTraitment SyncTraitment, RepEnvironment Environment, DbConnection SqlConnection)
    {
      try
      {
        var operation = new Operation();
        var inst = new InstGeneralResync(false);
        inst.DNRAM = true; // Ces informations sont temporaires ne pas les sauvegarder
        operation.Instructions.Add(inst);
        operation.TraitementOperation(SyncTraitment, Environment, SqlConnection);

        // Only the master closes the pooled SQL connections after the resync ends. The finally
        // block resets _ResyncStep even when the operation throws.
        if (Config.IsMasterRep)
        {
          SyncTraitment.Logs.Info("Resynchronisation terminée, invalidation lien SQL...");
          SqlPool.CloseConnections(SyncTraitment);
        }
      }
      finally
      {
        _ResyncStep = ResyncSteps.None;
      }
    }

    #endregion
  }
}
