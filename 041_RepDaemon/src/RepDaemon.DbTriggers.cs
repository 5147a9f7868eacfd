using IDaemon;
using NetworkLayer;
using RepCommon;
using RepCommon.Utilitaires;
using RepGestionBase;
using System;
using System.Collections.Generic;
using System.ServiceProcess;
using TemplateObjet;
using norteRo.Metier.BaseSetup;
using norteRo.Metier.Mouvement;
using piu_Ventes;
using IOLicence;
using RepDaemon.Utilitaires;
using System.Linq;
using System.Security.Policy;
using System.Web;
using RepGestionBase.Replication;
using System.Net.Http;
using System.Threading.Tasks;
namespace RepDaemon
{
    /// <summary>
    /// Classe Daemon de réplication. Elle hérite des comportements de réplication
    /// de la classe de base <see cref="ReplicationDaemon"/>, mais surcharge certains
    /// évènements de la base de donnée pour fournir des comportements spécifiques
    /// à PVS-Suite.
    /// </summary>
    public sealed partial class RepDaemon :  ReplicationDaemon, IServiceDaemon
    {
        public class NUR
        {
            public int Id;
            public string Name;
        }
        class RepChild
        {
            public ulong No;
            public ulong NoGroupeMagasins;
            public ulong NoGroupeClients;
        }
#if DUPLICATE_IMAGE_FILE_HEADER // second copy of the struct declared in RepDaemon.DatabaseControl.cs
        private struct _IMAGE_FILE_HEADER
        {
            public ushort Machine;
            public ushort NumberOfSections;
            public uint TimeDateStamp;
            public uint PointerToSymbolTable;
            public uint NumberOfSymbols;
            public ushort SizeOfOptionalHeader;
            public ushort Characteristics;

            public _IMAGE_FILE_HEADER(bool empty = true)
            {
                Machine = 0;
                NumberOfSections = 0;
                TimeDateStamp = 0;
                PointerToSymbolTable = 0;
                NumberOfSymbols = 0;
                SizeOfOptionalHeader = 0;
                Characteristics = 0;
            }
        }
#endif
        private static string EscapeSql(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }
        /// <summary>
        /// Runs for every batch of table changes. Caches are invalidated first. Each table's
        /// modification dates are then stamped. The work is collected into flags so that each
        /// reload runs at most once per batch, after the loop.
        /// </summary>
        private void OnDbTriggerEvent(DbTriggerEventArgs args)
        {
            bool reloadRemoteConf = false, reloadMirroringConf = false, reloadAttachments = false,
                reloadCALNS = false, loadSynchPoints = false, reloadMail = false,
                cleanAttachmentsExp = false;
            Caches.Invalidate(args.Context, args.Tables, false);
            foreach (string tableName in args.Tables)
            {
                // An empty table name would still be used as a cache key, so it is skipped before
                // the dates are stamped.
                if (tableName == "")
                    continue;
                var now = DateTime.UtcNow;
                var cst = CacheControler[tableName];
                cst.Modified_ID_Date = now;
                cst.Modified_LIB_Date = now;
                 cst.Modified_OTHER_Date = now;

                // rep_replicateur still gets its dates stamped but takes no other action here; its
                // own trigger handles it.
                if (tableName == "rep_replicateur")
                    continue;

                switch (tableName.ToLower())
                {
                    case "magasin_groupe":
                        loadSynchPoints = IsTLR;

                        break;
                    case "photo":
                        reloadMirroringConf = true;
                        break;
                    case "piece_jointe_data":
                        reloadAttachments = true;
                        break;
                    case "magasin":
                        // Blocks the trigger thread until the asynchronous reload finishes, so the
                        // later steps see the new list.
                        ReloadNURs(args.Context).ConfigureAwait(false).GetAwaiter().GetResult();
                        break;
                    case "params_magasin":
                    case "userguid":
                    case "params_base":
                    case "params_profil":
                    case "params_magasin_profil":
                        reloadRemoteConf = true;
                        break;
                    case "groupe_profils":
                    case "profil":
                    case "groupe_profils_composition":
                        reloadCALNS = true;
                        break;
                    case "imessage":
                        reloadMail = true;
                        break;
                    case "imessageprofil":
                        // Attachment cleanup is wanted only when an imessageprofil row is updated;
                        // inserts and deletes do not set the flag.
                        foreach (var queryArgs in args.GetModifications("imessageprofil"))
                            if (queryArgs.TypeModification == Modification.UPDATE)
                            {
                                cleanAttachmentsExp = true;
                            }
                        break;
                    case "definitions":
                        MetierDefinitions.DateChange = DateTime.UtcNow;
                        break;
                    case "tmpmodele":
                        lock(piu_Referencier.Utilitaire.UtilitaireTmpModele._TmpModeleLock)
                        {
                            piu_Referencier.Utilitaire.UtilitaireTmpModele.controleTmp++;
                        args.Context.ProgressTraitment.Logs.Debug("modèles temporaires : " + piu_Referencier.Utilitaire.UtilitaireTmpModele.controleTmp.ToString());
                        }
                        break;
                }
            }

            if (loadSynchPoints)
                BddSyncBuilder.CreateNewSyncPoint(this);
            
            if (reloadMirroringConf)
            {
                foreach(var queryArgs in args.GetModifications())
                {
                    if (queryArgs.Table == "photo" && queryArgs.TypeModification == Modification.INSERT)
                    {
                        norroZo.Utilitaire.MetierSequencePhoto.RetrieveFromDb(args.Context, Convert.ToInt64(queryArgs.NoInterne));
                    }
                }
            }

            if (reloadAttachments)
            {
                HashSet<ulong> pjList = new HashSet<ulong>();
                foreach (var queryArgs in args.GetModifications())
                {
                    // An attachment is fetched only once all its blocks are stored (nb_block =
                    // total_block); the hash set stops one being fetched twice when several of its
                    // block rows arrive in the same batch.
                    if (queryArgs.Table == "piece_jointe_data" && queryArgs.TypeModification == Modification.INSERT
                        && ulong.TryParse(queryArgs.GetField("no_piece_jointe"), out ulong noPieceJointe))
                    {
                        args.Context.SQLReader(string.Format(@"SELECT no_piece_jointe FROM piece_jointe WHERE no_piece_jointe = {0} AND nb_block = total_block"
                            , noPieceJointe), (row) =>
                        {
                            pjList.Add(Convert.ToUInt64(row.DataReader.GetString(0)));
                        });
                    }
                }
                foreach (var pj in pjList)
                {
                    var helper = new global::RepDaemon.WebService2.CoreAPI.Medias.AttachmentHelper(args.Context.Daemon as RepDaemon, pj);
                    helper.RappatriementDepuisBase(args.Context);
                }
            }
            

            if (reloadRemoteConf)
            {
                bool one = false;
                List<string> authorizedProfile = new List<string>();
                foreach (var queryArgs in args.GetModifications())
                {
                    switch (queryArgs.Table)
                    {
                        // For TLR, a change to remote_configuration sets the pause to -1 when the
                        // value is "false" and to -99 otherwise. Any params_base row also forces a
                        // full reload. A null params_value is treated as not "false".
                        case "params_base":
                            one = true;
                            if (!IsTLR)
                                continue;

                                if ((queryArgs.GetField("params_key") ?? "").ToLower() != "remote_configuration")
                                    continue;
                                if ((queryArgs.GetField("params_value") ?? "").ToLower() == "false")
                                    args.Context.Daemon.SetInternalValue(args.Context, InternalDataTypes.PauseMins, "-1");
                                else
                                    args.Context.Daemon.SetInternalValue(args.Context, InternalDataTypes.PauseMins, "-99");
                            continue;
                        case "params_magasin":
                            // Only parameters of this daemon's own store count as global; other
                            // stores' rows are ignored.
                            if (queryArgs.GetField("no_magasin") != _config.RemoteConfiguration.NoMagasin)
                                continue;
                            one = true;
                            continue;
                        case "userguid":
                        case "params_profil":
                            {
                                authorizedProfile.Add(queryArgs.GetField("no_profil"));
                           }
                            continue;
                        default:
                            continue;
                    }
                }


                /*If
                    one == true,
                    c’est qu’on a au moins un paramètre touché qui concerne tous les magasins
                        => On recharge tout de façon classique
                    Else On recharge les seuls ParamSetup des (éventuels) magasins qui ont un paramprofil en updated
                */
                if (one)
                    _ReloadRepParams(args.Context, null);
                else
                    foreach (var profile in authorizedProfile)
                        _ReloadRepParams(args.Context, profile);
                    
            }

            // Changes to profiles or groups alter user rights, so the rights are reloaded before
            // the user list, and users who lost access are removed.
            if (reloadCALNS)
            {
                ReloadAllUserRights(args.Context);
                ReloadNURs(args.Context).ConfigureAwait(false).GetAwaiter().GetResult();
            }
            if (reloadMail)
            {
                List<string> imessageEvoqued = new List<string>();
                foreach (var queryArgs in args.GetModifications("imessage"))
                {
                    // Only inserted messages with a row number are passed on; updates are not
                    // dispatched again.
                    if (queryArgs.TypeModification == Modification.INSERT && queryArgs.NoInterne != null && queryArgs.NoInterne != "")
                    {
                        imessageEvoqued.Add(queryArgs.NoInterne);
                    }
                }

                DispatchNewMail(args.Context.ProgressTraitment, args.Context.SqlConnection, imessageEvoqued);
            }

            if (cleanAttachmentsExp)
            {                
                cleanAttachments(args.Context);
            }
        }

        /// <summary>
        /// Handles changes to the replicator table. Inserts refresh the environment and, when there
        /// are no children yet, the child list. Any update forces a full reload of the remote
        /// configuration.
        /// </summary>
        private void OnRepReplicateurTrigger(TableTriggerEventArgs args)
        {
            bool reloadRemoteConfAll = false,
                 reloadNURActionsLogistiquesEurope = false;
            var ProgressTraitment = args.Context.ProgressTraitment;
            var SqlConnection = args.Context.SqlConnection;

            if ((args.TypeModification & Modification.INSERT) != 0)
            {
                RefreshEnv(args.Context);
                if (!HaveChild)
                    RefreshChild(args.Context);
            }
            if ((args.TypeModification & Modification.UPDATE) != 0)
                reloadRemoteConfAll = true;

            string our = Env.NoReplicateur;
            List<string> noRepreList = new List<string>();
            var modifications = args.GetModifications();
            if (modifications != null)
            {
                foreach (var i in modifications)
                {
                    bool normally = true;
                    var instr = i.BaseInstruction as InstructionIU;
                    if (instr != null && instr.Fields.Count > 0)
                    {
                    // Only the first field decides whether the row is bookkeeping. A mark or
                    // synchro timestamp there means the row is not treated as a configuration
                    // change, so these frequent writes do not trigger reloads.
                    switch (instr.Fields[0].Champ)
                    {
                        case "do_rcv_mark":
                            // The receive mark date is stored as given, and the row takes no
                            // further part in the reload decision.
                            _RepMarkDate = instr.Fields[0].Value;
                            normally = false;
                            break;
                        case "map_point":
                        case "snd_mark_medium":
                        case "rcv_mark_medium":
                        case "snd_mark_all":
                        case "rcv_mark_all":
                        case "last_synchro":
                            normally = false;
                            break;
                    }

                    foreach (Field f in instr.Fields)
                    {
                        switch (f.Champ)
                        {
                            case "no_groupe_magasins_cli":
                            case "no_groupe_magasins":
                            case "synchro_a_faire":
                                reloadNURActionsLogistiquesEurope = true;
                                break;
                            case "action":
                                {
                                    if (IsTLR)
                                    {
                                        var instru = instr as InstructionUpdate;
                                        var fu = f as UField;
                                        int actionData;
                                        if (fu != null
                                            && instru != null
                                            && fu.Value != ""
                                            && int.TryParse(fu.Value, out actionData)
                                            && (actionData & 0x1) == 1)
                                        {
                                            if (fu.Action == "|" || fu.Action == null || fu.Action == "")
                                            {
                                                var noUserConcerned = args.Context.SqlQueryScalar<string>($"SELECT CONCAT(url,':',port::varchar) FROM rep_replicateur WHERE no_rep_replicateur = '{EscapeSql(instru.Numero)}'");

                                                KickUser(args.Context.ProgressTraitment, RepClient.Constantes.RepBrokeReason.UserRestrained, noUserConcerned);
                                            }
                                        }
                                    }
                                }
                                break;
                        }
                    }}
                    if (normally)
                    {
                        string noRepReplicateur = i.NoInterne;
                        // If the row number is missing, the replicator is looked up by its url and
                        // port; both must be non-empty.
                        if ((noRepReplicateur == null || noRepReplicateur == "") && i.GetField("url") != null && i.GetField("url") != ""
                            && i.GetField("port") != null && i.GetField("port") != "")
                        {
                            noRepReplicateur = args.Context.SqlQueryScalar<string>(string.Format("SELECT no_rep_replicateur FROM rep_replicateur WHERE url = '{0}' AND port = '{1}'"
                                , EscapeSql(i.GetField("url")), EscapeSql(i.GetField("port"))));

                        }
                        if (noRepReplicateur != "" && noRepReplicateur != null)
                        {
                            noRepreList.Add(noRepReplicateur);
                            if (our != "")
                            {
                                string noParent = "";
                                args.Context.SQLReader(string.Format("SELECT no_replicateur_maitre FROM rep_replicateur WHERE no_rep_replicateur = '{0}'", EscapeSql(noRepReplicateur)), res => noParent = res.DataReader.GetString(0));
                                // A change to this replicator or to one of its direct children
                                // reloads everything.
                                if (noRepReplicateur == our || noParent == our)
                                    reloadRemoteConfAll = true;
                            }
                        }
                    }
                }
            }
            foreach (var no in noRepreList)
            {
                if (no == our)
                {
                    reloadRemoteConfAll = true;
                    break;
                }
            }
            if (reloadRemoteConfAll)
            {
                ReloadRemoteConf(args.Context.ProgressTraitment, args.Context.SqlConnection);
                RefreshChild(args.Context);
                ReloadNURs(args.Context).ConfigureAwait(false).GetAwaiter().GetResult();
            }
            else if (reloadNURActionsLogistiquesEurope)
            {
                RefreshChild(args.Context);
                ReloadNURs(args.Context).ConfigureAwait(false).GetAwaiter().GetResult();
            }

            // The partial reload runs for every touched replicator, in addition to any full
            // reload.
            if (noRepreList.Count > 0)
            {
                _ReloadRepPartielleConf(args.Context, noRepreList);
            }
        }
        
        private void OnTokensTrigger(TableTriggerEventArgs args)
        {
            LoadTokens(args.Context.ProgressTraitment, args.Context.SqlConnection);
            SetMaximumSlots(_config);
        }
        private void OnModeleTrigger(TableTriggerEventArgs args)
        {
            if (IsTLR)
            {
                if (args.Context.UserParams.LocalComportement.GenerationRefCode)
                {
                    MetierModele.CalculRefModele(args.Context);
                }
            }
        }

        private void OnCritModTrigger(TableTriggerEventArgs args)
        {
            if (IsTLR)
            {
                if (args.Context.UserParams.LocalComportement.GenerationRefCode)
                {
                    MetierModele.CalculRefCritMod(args.Context);
                }
            }
        }
        private void OnGtinTrigger(TableTriggerEventArgs args)
        {
            if (IsTLR)
            {
                // GTIN codes are computed only on the TLR site, and only when ParamGenerationGTIN
                // is enabled.
                if (args.Context.UserParams.GetBool("ParamGenerationGTIN"))
                {
                    MetierModele.CalculGTIN(args.Context);
                }
            }
        }
        private void OnDebitTrigger(TableTriggerEventArgs args)
        {
            if (IsTLR)
            {
                MetierDebit.CalculTLRKey(args.Context);
            }
        }
        private void OnEntrerTrigger(TableTriggerEventArgs args)
        {
            if (IsTLR)
            {
                MetierEntrer.CalculTLRKey(args.Context);
            }
        }
        private void OnEntrerLigneTrigger(TableTriggerEventArgs args)
        {
            if (IsTLR)
            {
                MetierEntrer.CalculTLRKey(args.Context);
            }
        }
        private void OnEntrerDetailTrigger(TableTriggerEventArgs args)
        {
            if (IsTLR)
            {
                MetierEntrer.CalculTLRKey(args.Context);
            }
        }
        /// <summary>
        /// Notifier les changements de la table sur les autre session de 
        /// réplication pour que celles-ci mettent à jour les caches de leur 
        /// environnement.
        /// </summary>
        /// <param name="args">Contexte d'appel de la méthode, définissant les 
        /// tables modifiées.</param>
        private void NotifyTablesChanged(DbTriggerEventArgs args)
        {
            foreach (string modified in args.Tables)
            {
                // One structural table in the batch is enough: the whole table list is sent once
                // and the loop stops.
                if (TablesNotifyTA.Contains(modified))
                {
                    // Les tables de la base ont été modifiées (ajout de tables, de colonnes, ou de contrainte).
                    // Ces modifications impactent une bonne partie du cache, notifier toutes les sessions de réplications
                    // pour qu'elles invalident leur cache.
                    args.Context.Daemon.Notify(args.Context.ProgressTraitment, "TBL_CHANGED", string.Join(",", args.Tables),
                        SessionType.RepGestionRep);
                    return;
                }
            }
        }
        private async Task PreloadMaximums(ContexteReplicateur lctx)
        { await PreloadNoMaximums(lctx).ConfigureAwait(false); }

        /// <summary>
        /// Paramètre de dédoublement photos
        /// </summary>
        public class PhotoMirroringParams : SerializableXml<PhotoMirroringParams>
        {
            /// <summary>
            /// Taille à télécharger. NULL s'il n'y a aucune restriction. 
            /// </summary>
            public PhotoSize? size;
            /// <summary>
            /// Heure de debut (Hour)
            /// </summary>
            public int StartHour = 22;
            /// <summary>
            /// Heure de Fin.
            /// </summary>
            public int EndHour = 8;
            /// <summary>
            /// URL du service de sauvegarde
            /// </summary>
            public string BackupServiceUrl = "";
        }
    }
}
