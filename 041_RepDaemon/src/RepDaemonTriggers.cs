using LoadResources;
using RepClient.Utilitaires;
using RepClient.Utilitaires.Comm.Commands;
using RepCommon;
using RepCommon.Utilitaires;
using RepGestionBase;
using RepGestionSQL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using TemplateObjet;

namespace RepDaemon
{

    /// <summary>
    /// Collects what a batch of replicated instructions touched (Register) and then applies the
    /// matching reloads once in Commit, so a batch with many rows reloads each thing at most once.
    /// </summary>
    public class RepDaemonTriggers : ReplicationTriggers
    {
        RepDaemon ParentDaemon = null;
        
        /// <summary>
        /// Raw table names as received, without duplicates; the switch in _Register compares the
        /// lower-cased form.
        /// </summary>
        List<string> _ChangedTables = new List<string>();
        /// <summary>
        /// Bit set of pending actions, OR-ed together by _Register and tested in Commit.
        /// </summary>
        ToDo _Todo;
        /// <summary>
        /// Stay null until an instruction needs them, so Commit can skip the matching step with a
        /// null test.
        /// </summary>
        List<string> _ProfilsParamsToReload = null;
        List<string> _ChangedRep = null;
        List<string> _IMailToDeliver = null;

        [Flags]
        enum ToDo
        {
            /// <summary>
            /// Recharger tous les paramètres
            /// </summary>
            ReloadAllParams = 0x1,
            /// <summary>
            /// Recharger les droits utilisateurs en mémoire
            /// </summary>
            ReloadAllUserRigts = 0x2,
            /// <summary>
            /// Propager un événement de changement de base de donnée
            /// </summary>
            BaseChanged = 0x4,
            /// <summary>
            /// Recharger les crons
            /// </summary>
            ReloadCrons = 0x8,
            /// <summary>
            /// Recharger les tokens
            /// </summary>
            ReloadTokens = 0x10,
            /// <summary>
            /// Faire les transferts de token en attente
            /// </summary>
            TokensTransfert = 0x20,
            /// <summary>
            /// Rechager les informations de réplications du réplicateur
            /// </summary>
            ReloadRepConf = 0x40,
            /// <summary>
            /// Fin de synchronisation !
            /// </summary>
            GeneralSyncEnd = 0x80,
            /// <summary>
            /// Mise à jour des informations du site web
            /// </summary>
            IPSChanged = 0x100,
            /// <summary>
            /// La demande FIAnet du site a changé !
            /// </summary>
            FIAnetSAC = 0x200,
            /// <summary>
            /// Recharger les rapports personnalisés
            /// </summary>
            ReloadCustoms = 0x400
        }

        public RepDaemonTriggers(RepDaemon ParentDaemon)
        {
            this.ParentDaemon = ParentDaemon;
        }

        /// <summary>
        /// Runs after the batch: first stamps the cache dates of every changed table, then applies
        /// the pending actions. Parameters are reloaded before rights, tokens and replicator
        /// configuration.
        /// </summary>
        public override void Commit(ProgressTraitment Traitment, IDbConnection SqlConnection, Replication.NoReturns Results)
        {
            if (ParentDaemon.ForceDebug)
                ParentDaemon.AddLogDebug("** Execution du COMMIT logiciel");

            ContexteReplicateur Contexte = new ContexteReplicateur(Traitment, ParentDaemon.CreateEnvironment(), SqlConnection);

            // Invalidation des tables modifiées : s'il ya bien eu quelques instructions...
            SqlModifiedDates CacheFiler;

            //IPS
            sydaZo.IPSIO.ipsPushToServer ipsCache = ParentDaemon.IPSPusher;

            // Each changed table gets all three modification dates set to now, so any cache keyed
            // on one of them is invalidated.
            foreach (string Table in _ChangedTables)
            {
                CacheFiler = ParentDaemon.CacheControler[Table];

                // Mise à jour des marques de dates
                CacheFiler.Modified_ID_Date = DateTime.Now;
                CacheFiler.Modified_LIB_Date = DateTime.Now;
                CacheFiler.Modified_OTHER_Date = DateTime.Now;

                // Pour les sites web
                if (ipsCache != null)
                    ipsCache.Invalidate(Table);
            }



            // Dans un premier temps, on regarde s'il y a des paramètres à recharger en mémoire...
            if ((_Todo & ToDo.ReloadAllParams) > 0)
                // On relit la totalité des paramètres
                ParentDaemon._ReloadRepParams(Traitment, SqlConnection);

            // Est-ce qu'il y a des paramètres pour les profils partiels à recharger
            if (_ProfilsParamsToReload != null)
            {
                // Reloads only the listed profiles, for params_profil and params_magasin_profil
                // changes that concern this store.
                foreach (string Profil in _ProfilsParamsToReload)
                    ParentDaemon._ReloadRepParams(Traitment, SqlConnection, Profil, true);
            }

            

            // S'il y a des droits utilisateurs à recharger...
            if ((_Todo & ToDo.ReloadAllUserRigts) > 0)
                // On relit la totalité des profils utilisateurs
                ParentDaemon.ReloadAllUserRights(SqlConnection);
            // Est-ce que des informations sur la base de donnée ont changée ?
            if ((_Todo & ToDo.BaseChanged) > 0)
                ParentDaemon.Notify(Traitment, "BASE_CHANGED", "MAG", SessionType.Daemon);
            // Est ce qu'il y a des messages a délivrer (IMessages)
            if (_IMailToDeliver != null)
                ParentDaemon.DispatchNewMail(Traitment, SqlConnection, _IMailToDeliver);
            // Est-ce qu'il y a des crons à recharger
            if ((_Todo & ToDo.ReloadCrons) > 0 && ParentDaemon.CronTabExe != null)
                ParentDaemon.CronTabExe.InvalidateCronTab();

            // Est-ce qu'il y a des paramètres de token qui ont changés ?
            if ((_Todo & ToDo.ReloadTokens) > 0)
            {
                // The slot ceiling is reset after the tokens are reloaded, from the reloaded
                // state.
                ParentDaemon.LoadTokens(Traitment, SqlConnection);
                ParentDaemon.SetMaximumSlots(ParentDaemon.Config);
            }
            // Besoin d'effectuer l'atttribution de tokens en attente...
            if ((_Todo & ToDo.TokensTransfert) > 0)
                ParentDaemon.DoPendingTokensTransferts(Traitment, SqlConnection);

            // Est-ce que la configuration d'un réplicateur a changé ?
            if (_ChangedRep != null)
                ParentDaemon._ReloadRepPartielleConf(Traitment, SqlConnection, _ChangedRep);

            // Est-ce que les informations de réplication sont à recharger ?
            if ((_Todo & ToDo.ReloadRepConf) > 0)
            {
                // Recharge la configuration des paramètres Client
                ParentDaemon.ReloadRemoteConf(SqlConnection);
                // Informe les enfants d'un changement structurel
                ParentDaemon.RefreshChild(Traitment, SqlConnection);
            }

            // Est ce qu'il faut recharger les rapports personnalisés
            if ((_Todo & ToDo.ReloadCustoms) > 0)
            {
                CustomReports.CustomChartsCollection.ChartsCollection.Invalidate();
                ParentDaemon.Notify(Traitment, "DEFINTIONS_CHANGED", "DEFINITIONS", SessionType.Daemon);
            }
            // Est-ce que la synchro générale est finie ?
            if ((_Todo & ToDo.GeneralSyncEnd) > 0)
                ParentDaemon._GeneralResyncHandler();
            // Est-ce qu'il est nécessaire de recharger la configuration du site web ?
            if ((_Todo & ToDo.IPSChanged) > 0)
                ParentDaemon.IPS_AutoStartSystem(Traitment, true, SqlConnection);

            // Est-ce que la demande FIAnet a changée ?
            if (ParentDaemon._UseFIAnet && (_Todo & ToDo.FIAnetSAC) > 0)
            {
                // Only set by _Register when FIAnet is used and this is the master replicator; the
                // controller may still be null here.
                if (ParentDaemon._FIAnetSACController != null)
                    ParentDaemon._FIAnetSACController.ExecuteNow();
            }

        }

        

        /// <summary>
        /// Records one instruction and then its nested instructions recursively. When DNRAM is set,
        /// the instruction itself is ignored but its children are still visited.
        /// </summary>
        void _Register(ProgressTraitment Traitment, IDbConnection SqlConnection, Replication.Instruction Ins)
        {
            if (!Ins.DNRAM)
            {
                // Première chose : on inscrit la table touchée dans la liste des tables touchées !
                if (!_ChangedTables.Contains(Ins.Table))
                    _ChangedTables.Add(Ins.Table);

                // Nom de table comparé en minuscules
                string TableName = Ins.Table.ToLower();

                switch (TableName)
                {
                    case "params_base":
                        _Todo |= ToDo.ReloadAllParams;
                        // Est ce que l'on vient de faire un changement du paramètre de la configuration distante ?
                        if (ParentDaemon.IsTLR && Ins is Replication.InstructionIU)
                        {
                            Replication.InstructionIU InstIU = Ins as Replication.InstructionIU;
                            // On a TLR, switching remote_configuration off stores "-1" as the
                            // remote store number and any other value stores "-99".
                            if (InstIU.Fields.ValeurChamp("params_key") == "remote_configuration")
                            {
                                // Si c'est false on remet à zero la valeur du numéro du magasin...
                                string Value = InstIU.Fields.ValeurChamp("params_value").ToLower();
                                if (Value == "false")
                                    ParentDaemon.SqlPool.SetInternalDataValue(Traitment, SqlConnection, SqlConnectionsPool.InternalDataTypes.RemoteConfigurationNoMagasin, "-1");
                                else
                                    ParentDaemon.SqlPool.SetInternalDataValue(Traitment, SqlConnection, SqlConnectionsPool.InternalDataTypes.RemoteConfigurationNoMagasin, "-99");
                            }
                        }
                        break;
                    case "magasin":
                    case "societe":
                    case "monnaie":
                    case "pays":
                        _Todo |= ToDo.BaseChanged;
                        break;
                    case "profil":
                    case "groupe_profils":
                    case "groupe_profils_composition":
                        _Todo |= ToDo.ReloadAllUserRigts;
                        break;
                    case "imessage":
                        if (Ins is Replication.InstructionInsert)
                        {
                            if (_IMailToDeliver == null) _IMailToDeliver = new List<string>();
                            // The list is created even when the insert carries no fields, so
                            // Commit will still dispatch, possibly with an empty list.
                            if (((Replication.InstructionInsert)Ins).Fields == null) break;
                            Replication.Field F = ((Replication.InstructionInsert)Ins).Fields.ReturnObject(Ins.ChampInterne());
                            // Avant on ignorait s'il n'y avait pas de valeur
                            // mais dans le cas d'une synchro, le numéro peut être vide dans l'insert
                            // et non dans le update suivant
                            // donc il faut ajouter l'imessage Meme si le numéro n'est pas encore connu...
                            if (F == null) break;
                            // The number may be empty during a sync and is still queued, because
                            // the following update supplies it.
                            string NoIMessage = F.Value;
                            if (!_IMailToDeliver.Contains(NoIMessage))
                                _IMailToDeliver.Add(NoIMessage);
                        }
                        break;
                    case "crontab":
                        if (Ins is Replication.InstructionIU ||
                            Ins is Replication.InstructionQuarantaine ||
                            Ins is Replication.InstructionDelete ||
                            Ins is Replication.InstructionDeleteWithCondition ||
                            Ins is Replication.InstQuanrantaineWithCondition)
                        {
                            _Todo |= ToDo.ReloadCrons;
                        }
                        break;
                    case "rep_token":
                        // Le nombre de tokens à changé...
                        _Todo |= ToDo.ReloadTokens;
                        break;
                    case "rep_wanted_token":
                        // Une demande de token apparait, ou disparait (attribution)
                        // On signale le changement pour que le moteur interne se recharge et éventuellement accorde des tokens en attente
                        _Todo |= ToDo.TokensTransfert;
                        break;
                    case "rep_replicateur":
                        if (Ins is Replication.InstructionIU)
                        {
                            // Un réplicateur a changé.
                            // Si c'est lui même il faut que le token change et ses infos internes auusi
                            // Sinon il faut descendre ses infos pour ses enfants
                            // Si c'est le père il faut également que les infos de tokens soient descendus...
                            string IDRepl;
                            if (Ins is Replication.InstructionUpdate)
                            {
                                Replication.InstructionUpdate Ins2 = (Replication.InstructionUpdate)Ins;
                                IDRepl = Ins2.Numero;
                                if (Ins2.Fields.Count > 0)
                                {
                                    // Only the first updated field is checked. An update whose
                                    // first field is a marker or date column triggers no reload,
                                    // even if later fields differ.
                                    if (Ins2.Fields[0].Champ == "do_rcv_mark")
                                    {
                                        // Si c'est mon "do_rcv_mark" que l'on a mis à jour
                                        // tant pis pour les mises à jour de mes enfants
                                        // je reviens ici et je reçois cette instruction sans avoir
                                        // mis à jour rep_replicateur.do_rcv_mark ce qui me provoque une
                                        // boucle sans fin de mise à jour de mes enfants...
                                        // 
                                        // Solution : on sauvegarde le RCV_MARK de cette instruction
                                        // On va commit mes enfants
                                        // puis les réplicateurs parralèles
                                        // plus tard je me mettrait à jour moi même, je vais donc avoir le bon marqueur
                                        // je ne vais donc pas passer par cette section là de code le coup suivant
                                        // ce qui permettra de finaliser ma synchro générale et d'avancer soi même mon RCV_MARK
                                        // à 0 pour que la suivante marche bien
                                        ParentDaemon._RepMarkDate = Ins2.Fields[0].Value;
                                        // Storing the mark and leaving without ReloadRepConf
                                        // avoids updating the children again in a loop for this
                                        // daemon's own do_rcv_mark.
                                        break;
                                    }
                                    else if (Ins2.Fields[0].Champ == "map_point" ||
                                       Ins2.Fields[0].Champ == "snd_mark_medium" || Ins2.Fields[0].Champ == "rcv_mark_medium" ||
                                       Ins2.Fields[0].Champ == "snd_mark_all" || Ins2.Fields[0].Champ == "rcv_mark_all")
                                    {
                                        // Juste des marqueurs, inutile de reconfigurer
                                        break;
                                    }
                                    else if (Ins2.Fields[0].Champ == "last_synchro")
                                    {
                                        // Juste une marque de date, idem
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // C'est un nouveau profil
                                // On peut aller dès maintenant vérifier si c'est mon père
                                // Dans ce cas on envoie un petit paquet de plus dans la synchro
                                if (Ins is Replication.InstructionInsert)
                                {
                                    // On an insert, the replicator number is looked up again and
                                    // the children refreshed when none are known yet, in case the
                                    // new row is this daemon's parent.
                                    ParentDaemon.GetNoReplicateur(Traitment, SqlConnection, true, true);
                                    if (!ParentDaemon.HaveChild)
                                        ParentDaemon.RefreshChild(Traitment, SqlConnection);
                                }
                                Replication.Field F = ((Replication.InstructionIU)Ins).Fields.ReturnObject(Ins.ChampInterne());
                                if (F != null)
                                    IDRepl = F.Value;
                                else
                                    throw new Exception(LoadPack.Translate("Numéro de réplicateur introuvable ?!"));
                            }

                            if (_ChangedRep == null)
                                _ChangedRep = new List<string>();
                            // Not deduplicated: the same replicator can appear several times in
                            // one batch.
                            _ChangedRep.Add(IDRepl);

                            // Je suis concerné par le changement si l'enregistrement modifiée est lui même où si l'enregistrement est un enfant de moi même
                            string myNoRep = ParentDaemon.NoReplicateur;
                            if (myNoRep != "" && IDRepl != "")
                            {
                                string noParent = "";
                                // The single quotes of the ID are doubled before it is put into
                                // the query text.
                                SQLDirectReader Reader = new SQLDirectReader(SqlConnection, string.Format("SELECT no_replicateur_maitre FROM rep_replicateur WHERE no_rep_replicateur = '{0}'", IDRepl == null ? null : IDRepl.Replace("'", "''")));
                                Reader.DatasTraitment +=
                                    new SQLDirectReader.DataTraitmentEventHandler(delegate(SQLDirectReader Source, SQLReaderResult SqlResults)
                                    {
                                        while (SqlResults.DataReader.Read())
                                            noParent = SqlResults.DataReader.GetString(0);
                                    });
                                Reader.Execute(Traitment);

                                // Configuration is reloaded only if the changed row is this
                                // replicator or one of its direct children. When either number is
                                // empty, the reload always happens.
                                if (IDRepl != myNoRep && noParent != myNoRep)
                                    break;
                            }

                            // Marque à rechager des informations de réplication
                            _Todo |= ToDo.ReloadRepConf;
                        }
                        else if (Ins is Replication.InstructionDelete)
                            _Todo |= ToDo.ReloadRepConf;
                        break;

                    case "params_profil":
                        if (Ins is Replication.InstructionIU)
                        {
                            String ProfilID = ((Replication.InstructionIU)Ins).Fields.ValeurChamp("no_profil");
                            if (ProfilID != "")
                            {
                                if (_ProfilsParamsToReload == null)
                                    _ProfilsParamsToReload = new List<string>();
                                if (!_ProfilsParamsToReload.Contains(ProfilID))
                                    _ProfilsParamsToReload.Add(ProfilID);
                            }
                        }
                        break;
                    case "params_magasin_profil":
                        if (Ins is Replication.InstructionIU &&
                            ((Replication.InstructionIU)Ins).Fields.ValeurChamp("no_magasin") == ParentDaemon.Config.RemoteConfiguration.NoMagasin)
                        {
                            String ProfilID = ((Replication.InstructionIU)Ins).Fields.ValeurChamp("no_profil");
                            if (ProfilID != "")
                            {
                                if (_ProfilsParamsToReload == null)
                                    _ProfilsParamsToReload = new List<string>();
                                if (!_ProfilsParamsToReload.Contains(ProfilID))
                                    _ProfilsParamsToReload.Add(ProfilID);
                            }
                        }
                        break;

                    case "params_magasin":
                        // Un changement de paramètre de magasin...
                        // Regarder si ca impacte mes paramètres (dans le cas d'un client séparé)... on recharge si oui
                        if (Ins is Replication.InstructionIU && ((Replication.InstructionIU)Ins).Fields.ValeurChamp("no_magasin") == ParentDaemon.Config.RemoteConfiguration.NoMagasin)
                            _Todo |= ToDo.ReloadAllParams;

                        break;

                    case "rep_sync":
                        // Fin d'une synchronisation générale
                        _Todo |= ToDo.GeneralSyncEnd;
                        break;
                    case "si_site":
                        _Todo |= ToDo.IPSChanged;
                        break;
                    case "si_entcdecli":
                        // pas d'enregistrements dans la table des demandes FIAnet !
                        if (ParentDaemon._UseFIAnet && ParentDaemon.Config.IsMasterRep && Ins is Replication.InstructionIU && ((Replication.InstructionIU)Ins).Fields.ValeurChamp("fianet_sac") == Convert.ToString(1))
                            _Todo |= ToDo.FIAnetSAC;
                        break;

                    case "definitions":
                        _Todo |= ToDo.ReloadCustoms;
                        break;
                }
            }

            // La même chose pour les instructions contenues dans l'instruction...
            if (Ins.Instructions != null)
            {
                foreach (Replication.Instruction Ins2 in Ins.Instructions)
                    _Register(Traitment, SqlConnection, Ins2);
            }

        }

        /// <summary>
        /// Entry point for each operation: only the top level is walked here, and nesting is
        /// handled inside _Register.
        /// </summary>
        public override void Register(ProgressTraitment Traitment, IDbConnection SqlConnection, Replication.Operation Op)
        {
            // On enregistre les instructions du niveau supérieur...
            // Les autres niveaux sont dans les sous fonctions à la fin de _Register
            if (Op.Instructions != null)
            {
                foreach (Replication.Instruction Ins1 in Op.Instructions)
                    _Register(Traitment, SqlConnection, Ins1);
            }

        }


    }

}
