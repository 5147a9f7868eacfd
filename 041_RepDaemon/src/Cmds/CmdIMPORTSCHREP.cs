/*
 * Imports a replication schema (currencies, companies, stores, profiles, parameters, groups,
 * replication services, scheduled tasks and token assignments) into the master database and then
 * resets administrative sessions. ExecuteQuery deserializes the XML payload, queues insert and
 * delete instructions in an Instructions batch, and hands each batch to the replication context in
 * stages. Between stages it reads the freshly written rows back, so that exported numbers can be
 * mapped to the local ones the database assigned. After the success reply, every pooled connection
 * is closed and a new one is opened to hand out tokens directly with triggers disabled.
 * ValidateQuery restricts the command to logged-in super users on a master service.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using IOLicence;
using NetworkLayer.Comm;
using RepClient;
using RepClient.Constantes;
using RepClient.RepMessaging;
using RepClient.Utilitaires;
using RepCommon;
using RepCommon.Constantes;
using RepCommon.Utilitaires;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Cmds
{
    // Magic master
    class CmdIMPORTSCHREP : CmdGeneric
    {
        /// <summary>
        /// Allows the import to be cancelled; the CancelableSleep call and the CancelException
        /// handler inside ExecuteQuery depend on this.
        /// </summary>
        public override bool Cancelable => true;

        /// <summary>
        /// Runs the whole import in stages. Each stage appends instructions to ops, sends them with
        /// SendToReplicateur, then starts a fresh Instructions. Later stages need database numbers
        /// produced by earlier ones, so that order must be kept. The method returns null once its
        /// replies have been sent through slot.SendPacket. It returns a response packet only for a
        /// bad payload, a refused connection or an exception.
        /// </summary>
        public override VNWPacket ExecuteQuery(VNWSlot slot, ProgressTraitment OperationTraitment, RepSessionData SessionData, VNWPacket ReceivedPacket, object[] args)
        {
            // Any exception escaping the body, including a rethrown cancellation, ends up in the
            // outer catch and becomes a 500 reply carrying the error serialized as XML.
            try
            {
                RepDaemon daemon = (RepDaemon)slot.ParentDaemon;
                // The packet data is read as XML into an ExportSchema. A null result is treated as
                // a payload in the wrong format.
                ExportSchema inportedSchema = SerializableXml<ExportSchema>.LoadFromXML(ReceivedPacket.Data);
                if (inportedSchema == null)
                {
                    return VNWPacket.BuildResponse(ReceivedPacket, 500, LoadResources.LoadPack.Translate(slot.SlotCulture, "Mauvais format d'importation !"));
                }

                // Front ends are warned of the coming disconnection before any change is made.
                daemon.AlertFrontEnds(OperationTraitment, LoadResources.LoadPack.Translate("Un nouveau schéma de réplication a été importé, vous serez déconnecté d'ici quelques secondes..."));

                try
                {
                    // Waits one second so the warning can reach the front ends. Because the wait
                    // is cancelable, a cancel at this point throws CancelException before anything
                    // is written.
                    OperationTraitment.CancelableSleep(1000);
                    // Maps "url:port" of each replication service to its no_rep_replicateur. It is
                    // filled after the services are written and read again both for the hierarchy
                    // and for token distribution.
                    Dictionary<string, string> dicoReplicateurs = new Dictionary<string, string>();
                    RepEnvironment env = daemon.CreateEnvironment();
                    // Opens a log scope named "Importation" around the whole import. The nested
                    // LogDoing marks the schema-import step.
                    using (OperationTraitment.UseLog("Importation", true, true, false))
                    {
                        using (OperationTraitment.LogDoing("Importation du schéma de réplication"))
                        {
                            Instructions ops = new Instructions();
                            DbConnection connection1;
                            try
                            {
                                // Takes a pooled connection. Any failure here ends the command
                                // with BdConnectionRefuse before anything has been queued or sent.
                                connection1 = daemon.SqlPool.GetConnection(OperationTraitment);
                            }
                            catch
                            {
                                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.BdConnectionRefuse);
                            }
                            try
                            {
                                // Every SendToReplicateur and SQLReader call below goes through
                                // this context and this connection.
                                ContexteReplicateur ctxReplicateur = new ContexteReplicateur(OperationTraitment, env, connection1);

                                // When requested, all rows of the profile-related tables are
                                // deleted, because the condition "true" matches every row.
                                // Profiles are quarantined with a warning rather than deleted,
                                // except the one whose no_profil is '16384'.
                                if (inportedSchema.DelProfils)
                                {
                                    ops.Add(new InstructionDeleteWithCondition("params_magasin_profil", "true", false));
                                    ops.Add(new InstructionDeleteWithCondition("params_base", "true")); //delparams
                                    ops.Add(new InstructionDeleteWithCondition("params_profil", "true"));
                                    ops.Add(new InstructionDeleteWithCondition("groupe_profils", "true"));
                                    ops.Add(new InstQuanrantaineWithCondition("profil", "no_profil != '16384'", TypeQuarantaine.Avertissement));
                                }

                                // When requested, tokens, wanted tokens and replication services
                                // are all deleted, so the services imported below replace them.
                                if (inportedSchema.DelServices)
                                {
                                    ops.Add(new InstructionDeleteWithCondition("rep_wanted_token", "true"));
                                    ops.Add(new InstructionDeleteWithCondition("rep_token", "true"));
                                    ops.Add(new InstructionDeleteWithCondition("rep_replicateur", "true"));
                                }

                                // NoMagVersCodeMag maps a store number to a store code.
                                // isExistMagasin maps an integer code to a Magasin holding its
                                // exported and current numbers. dicoMagasinIns maps a store code
                                // to the store's insert, so child rows can be nested beneath it.
                                Dictionary<string, string> NoMagVersCodeMag = new Dictionary<string, string>();
                                Dictionary<int, Magasin> isExistMagasin = new Dictionary<int, Magasin>();
                                Dictionary<string, InstInsToUpdate> dicoMagasinIns = new Dictionary<string, InstInsToUpdate>();
                                int nInserted = 0;
                                if (inportedSchema.traiterMagasins)
                                {
                                    // dicMonnaies keeps the exported currency for each name.
                                    // dicNoMonnaies maps an exported currency number to the number
                                    // found in the database.
                                    Dictionary<string, RepClient.Utilitaires.ExpSchema.ExpSchemaMonnaie> dicMonnaies = new Dictionary<string, RepClient.Utilitaires.ExpSchema.ExpSchemaMonnaie>();
                                    Dictionary<string, string> dicNoMonnaies = new Dictionary<string, string>();
                                    foreach (var monnaie in inportedSchema.Monnaies)
                                    {
                                        Fields f = new Fields();
                                        f.Add(new Field("nom", monnaie.nom));
                                        f.Add(new Field("symbole", monnaie.symbole));
                                        f.Add(new Field("code_int", monnaie.code_int));
                                        f.Add(new Field("flag", monnaie.flag));
                                        InstInsToUpdate ins = new InstInsToUpdate("monnaies", f.ToArray());
                                        ops.Add(ins);
                                        // When two exported currencies share a name, only the
                                        // first is kept for number mapping, though both inserts
                                        // are queued.
                                        if (!dicMonnaies.ContainsKey(monnaie.nom))
                                        {
                                            dicMonnaies.Add(monnaie.nom, monnaie);
                                        }
                                    }
                                    // Currencies are sent on their own, first, because stores
                                    // below need the database's currency numbers.
                                    ctxReplicateur.SendToReplicateur(ops, RepPriorities.Highest, JobTypes.High);
                                    ops = new Instructions();
                                    // Reads the currencies back and matches them by name to build
                                    // the exported-to-local number map. For example, an exported
                                    // currency "Euro" numbered 3 that the database stores as 12
                                    // gives the entry 3 → 12.
                                    ctxReplicateur.SQLReader("SELECT nom, no_monnaies FROM monnaies", delegate (SQLReaderResult data)
                                    {
                                        if (dicMonnaies.ContainsKey(data.DataReader.GetString(0)))
                                        {
                                            dicNoMonnaies.Add(dicMonnaies[data.DataReader.GetString(0)].no_monnaie, data.DataReader.GetString(1));
                                        }
                                    });
                                    // Guarantees that the number "16384" maps to itself, even when
                                    // no imported currency produced that entry.
                                    if (!dicNoMonnaies.ContainsKey("16384")) dicNoMonnaies.Add("16384", "16384");
                                    // Keyed by the exported company number, so each store can be
                                    // attached under its company's insert. A duplicate company
                                    // number makes Add throw and aborts the import.
                                    Dictionary<string, InstInsToUpdate> dicoSociete = new Dictionary<string, InstInsToUpdate>();
                                    foreach (var soc in inportedSchema.Societes)
                                    {
                                        Fields fields = new Fields();
                                        fields.Add(new Field("no_pays", soc.No_pays));
                                        fields.Add(new Field("no_societe", soc.No_societe));
                                        fields.Add(new Field("nom", soc.Nom));
                                        fields.Add(new Field("adresse1", soc.Adresse1));
                                        fields.Add(new Field("adresse2", soc.Adresse2));
                                        fields.Add(new Field("adresse3", soc.Adresse3));
                                        fields.Add(new Field("code_postal", soc.Code_postal));
                                        fields.Add(new Field("ville", soc.Ville));
                                        fields.Add(new Field("tel1", soc.Tel));
                                        fields.Add(new Field("fax", soc.Fax));
                                        fields.Add(new Field("date_exercice", soc.Date_exercice));
                                        fields.Add(new Field("siret", soc.Siret));
                                        fields.Add(new Field("ordrecheque", soc.Ordrecheque));
                                        fields.Add(new Field("mail1", soc.Mail));
                                        fields.Add(new Field("web1", soc.Web));

                                        InstInsToUpdate ins = new InstInsToUpdate("societe", fields.ToArray());
                                        ops.Add(ins);
                                        dicoSociete.Add(soc.No_societe, ins);
                                        OperationTraitment.Logs.Info(LoadResources.LoadPack.Translate("Ajout de la société " + soc.Nom + "."));
                                    }

                                    foreach (var mag in inportedSchema.Magasins)
                                    {
                                        Fields fields = new Fields();

                                        fields.Add(new Field("code_magasin", mag.Code_Magasin));
                                        fields.Add(new Field("no_pays", mag.No_pays));
                                        fields.Add(new Field("no_magasin", mag.No_magasin));
                                        // Each store's currency number must be one mapped above;
                                        // otherwise the indexer throws and the whole import fails
                                        // through the outer catch.
                                        fields.Add(new Field("no_monnaies", dicNoMonnaies[mag.No_monnaies]));
                                        // An empty second-currency number leaves the field out
                                        // entirely instead of looking it up.
                                        if (mag.No_double_monnaie != "")
                                        {
                                            fields.Add(new Field("no_double_monnaie", dicNoMonnaies[mag.No_double_monnaie]));
                                        }
                                        fields.Add(new Field("nom", mag.Nom));
                                        fields.Add(new Field("adresse1", mag.Adresse1));
                                        fields.Add(new Field("adresse2", mag.Adresse2));
                                        fields.Add(new Field("adresse3", mag.Adresse3));
                                        fields.Add(new Field("code_postal", mag.Code_postal));
                                        fields.Add(new Field("ville", mag.Ville));
                                        fields.Add(new Field("tel1", mag.Tel1));
                                        fields.Add(new Field("tel2", mag.Tel2));
                                        fields.Add(new Field("tel3", mag.Tel3));
                                        fields.Add(new Field("fax", mag.Fax));
                                        fields.Add(new Field("mail1", mag.Mail));
                                        fields.Add(new Field("web1", mag.Web));
                                        fields.Add(new Field("flag", mag.Flag));
                                        // An empty Code_depot leaves the field out. The same check
                                        // guards the integer conversion two lines below.
                                        if (mag.Code_depot != "")
                                        {
                                            fields.Add(new Field("code_depot", mag.Code_depot));
                                        }
                                        fields.Add(new Field("jourouverture", mag.JourOuverture));

                                        // Records the store under the integer value of its
                                        // Code_depot, keeping the exported store number as
                                        // Last_No. A non-numeric Code_depot makes Convert.ToInt32
                                        // throw.
                                        if (mag.Code_depot != "" && !isExistMagasin.ContainsKey(Convert.ToInt32(mag.Code_depot)))
                                        {
                                            isExistMagasin.Add(Convert.ToInt32(mag.Code_depot), new Magasin(mag.No_magasin, Convert.ToInt32(mag.Code_depot)));
                                        }
                                        InstInsToUpdate ins = new InstInsToUpdate("magasin", fields.ToArray());
                                        // When the store's company is part of this import, the
                                        // store's insert is attached as a child of that company's
                                        // insert.
                                        if (dicoSociete.ContainsKey(mag.No_societe))
                                        {
                                            dicoSociete[mag.No_societe].Instructions.Add(ins);
                                        }
                                        // The first code seen for a store number wins; later
                                        // duplicates are ignored.
                                        if (NoMagVersCodeMag.ContainsKey(mag.No_magasin))
                                        { }
                                        else
                                        {
                                            NoMagVersCodeMag.Add(mag.No_magasin, mag.Code_Magasin);
                                        }
                                        // Store codes must be unique within the import, since Add
                                        // throws on a duplicate key.
                                        dicoMagasinIns.Add(mag.Code_Magasin, ins);
                                        OperationTraitment.Logs.Info(LoadResources.LoadPack.Translate("Ajout du magasin " + mag.Nom + "."));
                                    }

                                    nInserted = 0;
                                    foreach (var param in inportedSchema.ParamsMagasin)
                                    {
                                        Fields fields = new Fields();

                                        fields.Add(new Field("params_key", param.Params_key));
                                        fields.Add(new Field("params_value", param.Params_value));
                                        fields.Add(new Field("flag", param.Flag));

                                        InstInsToUpdate ins = new InstInsToUpdate("params_magasin", fields.ToArray());
                                        // Resolves the parameter's store number to a code, and the
                                        // code to that store's insert, then nests the parameter
                                        // under it. Both lookups throw when the store is not part
                                        // of the import.
                                        dicoMagasinIns[NoMagVersCodeMag[param.No_magasin]].Instructions.Add(ins);
                                        nInserted++;
                                    }
                                    OperationTraitment.Logs.Info(LoadResources.LoadPack.Translate("Ajout de " + nInserted.ToString() + " paramètres de magasin"));
                                }
                                //Pour les profils ils faut bien un code magasin 
                                // et il faut les récupérer 

                                ctxReplicateur.SQLReader("SELECT no_magasin, code_magasin FROM magasin", delegate (SQLReaderResult data)
                                {
                                    int codeMagasin = data.DataReader.GetInt32(1);
                                    if (isExistMagasin.ContainsKey(codeMagasin))
                                    {
                                        isExistMagasin[codeMagasin].Current_No = data.DataReader.GetString(0);
                                    }
                                    else
                                    {
                                        isExistMagasin.Add(codeMagasin, new Magasin(data.DataReader.GetString(0), codeMagasin));
                                        isExistMagasin[codeMagasin].Current_No = data.DataReader.GetString(0);
                                    }

                                    if (NoMagVersCodeMag.ContainsKey(data.DataReader.GetString(0)))
                                    { }
                                    else
                                    {
                                        NoMagVersCodeMag.Add(data.DataReader.GetString(0), data.DataReader.GetString(0));
                                    }

                                });
                                // isExistProfil maps a user name to a User holding its exported
                                // and current profile numbers. dicoProfilIns maps an exported
                                // profile number to its insert, for nesting profile parameters.
                                Dictionary<string, User> isExistProfil = new Dictionary<string, User>();
                                Dictionary<string, InstInsToUpdate> dicoProfilIns = new Dictionary<string, InstInsToUpdate>();
                                if (inportedSchema.traiterProfils)
                                {
                                    foreach (var profil in inportedSchema.Profils)
                                    {
                                        Fields fields = new Fields();

                                        fields.Add(new Field("utilisateur", profil.Utilisateur));
                                        fields.Add(new Field("password", profil.Password));
                                        fields.Add(new Field("type_prog", profil.Type_prog));
                                        fields.Add(new Field("sqlpoint", profil.Sqlpoint));
                                        fields.Add(new Field("rights", profil.Rights));
                                        fields.Add(new Field("startprog", profil.Startprog));
                                        fields.Add(new Field("icon", profil.Icon));
                                        fields.Add(new Field("flag", profil.Flag));
                                        fields.Add(new Field("datafilters", profil.Datafilters));
                                        fields.Add(new Field("tel", profil.Tel));
                                        fields.Add(new Field("poste", profil.Poste));
                                        fields.Add(new Field("email", profil.Mail));
                                        fields.Add(new Field("work", profil.Work));
                                        // Only the time part of the working hours is stored; for
                                        // example, 08:30 becomes "08:30:00".
                                        fields.Add(new Field("workhourstart", profil.Workhourstart.TimeOfDay.ToString()));
                                        fields.Add(new Field("workhourend", profil.Workhourend.TimeOfDay.ToString()));
                                        fields.Add(new Field("workstrdays", profil.Workstrdays));
                                        fields.Add(new Field("workstrmonths", profil.Workstrmonths));
                                        fields.Add(new Field("outside_allowed", profil.Outsideallowed));
                                        // Imported profiles always start out of quarantine.
                                        fields.Add(new Field("quarantaine", 0));
                                        fields.Add(new Field("no_magasin", profil.No_magasin));
                                        // User names must be unique in the import, or Add throws.
                                        isExistProfil.Add(profil.Utilisateur, new User(profil.No_profil, profil.Utilisateur));

                                        InstInsToUpdate ins = new InstInsToUpdate("profil", fields.ToArray());
                                        // The profile's store number must be in NoMagVersCodeMag.
                                        // When that store was imported, the profile is nested
                                        // under the store's insert; otherwise it is queued at the
                                        // top level.
                                        if (dicoMagasinIns.ContainsKey(NoMagVersCodeMag[profil.No_magasin]))
                                        {
                                            dicoMagasinIns[NoMagVersCodeMag[profil.No_magasin]].Instructions.Add(ins);
                                        }
                                        else
                                        {
                                            ops.Add(ins);
                                        }

                                        dicoProfilIns.Add(profil.No_profil, ins);
                                        OperationTraitment.Logs.Info(LoadResources.LoadPack.Translate("Ajout du profil " + profil.Utilisateur + "."));
                                    }

                                    //Ajout des params profils
                                    nInserted = 0;
                                    foreach (var param in inportedSchema.ParamsProfil)
                                    {
                                        Fields fields = new Fields();

                                        fields.Add(new Field("params_key", param.Params_key));
                                        fields.Add(new Field("params_value", param.Params_value));
                                        fields.Add(new Field("flag", param.Flag));

                                        InstInsToUpdate ins = new InstInsToUpdate("params_profil", fields.ToArray());
                                        // Each profile parameter must reference a profile imported
                                        // above; otherwise the indexer throws.
                                        dicoProfilIns[param.No_profil].Instructions.Add(ins);
                                        nInserted++;
                                    }
                                    OperationTraitment.Logs.Info(LoadResources.LoadPack.Translate("Ajout de " + nInserted.ToString() + " paramètres de profil"));
                                }

                                //Ajout des groupes de profils
                                foreach (RepClient.Utilitaires.ExpSchema.ExpSchemaGroupeProfils group in inportedSchema.GroupeProfil)
                                {
                                    Fields fields = new Fields();

                                    fields.Add(new Field("groupname", group.groupname));
                                    fields.Add(new Field("rights", group.rights));

                                    InstInsToUpdate ins = new InstInsToUpdate("groupe_profils", fields.ToArray());
                                    ops.Add(ins);
                                    nInserted++;
                                }
                                // The count gathered by the group loop is discarded here, so the
                                // log line below counts only base parameters.
                                nInserted = 0;

                                //Ajout des params bases
                                foreach (var param in inportedSchema.ParamsBase)
                                {
                                    Fields fields = new Fields();

                                    fields.Add(new Field("params_key", param.Params_key));
                                    fields.Add(new Field("params_value", param.Params_value));
                                    fields.Add(new Field("flag", param.Flag));

                                    InstInsToUpdate ins = new InstInsToUpdate("params_base", fields.ToArray());
                                    ops.Add(ins);
                                    nInserted++;
                                }
                                OperationTraitment.Logs.Info(LoadResources.LoadPack.Translate("Ajout de " + nInserted.ToString() + " paramètres de base"));

                                //Ajout des params magasin-profil
                                nInserted = 0;
                                // Store-profile parameters are written with the exported store and
                                // profile numbers exactly as they appear in the import, without
                                // mapping them to local numbers.
                                foreach (var param in inportedSchema.ParamsMagasinProfil)
                                {
                                    Fields fields = new Fields();

                                    fields.Add(new Field("no_magasin", param.No_magasin));
                                    fields.Add(new Field("no_profil", param.No_profil));
                                    fields.Add(new Field("params_key", param.Params_key));
                                    fields.Add(new Field("params_value", param.Params_value));
                                    fields.Add(new Field("flag", param.Flag));

                                    InstInsToUpdate ins = new InstInsToUpdate("params_magasin_profil", fields.ToArray());
                                    ops.Add(ins);
                                    nInserted++;
                                }
                                OperationTraitment.Logs.Info(LoadResources.LoadPack.Translate("Ajout de " + nInserted.ToString() + " paramètres de magasin-profil"));
                                // Second batch, holding companies, stores, profiles and every kind
                                // of parameter. It must be sent before the re-reads below, which
                                // pick up the numbers it produced.
                                ctxReplicateur.SendToReplicateur(ops, RepPriorities.Highest, JobTypes.High);
                                ops = new Instructions();
                                // Stores are now written, so their current numbers are read again.
                                ctxReplicateur.SQLReader("SELECT no_magasin, code_magasin FROM magasin", delegate (SQLReaderResult data)
                                {
                                    int codeMagasin = data.DataReader.GetInt32(1);
                                    // Stores not seen before are added, and every store found gets
                                    // the number now present in the database.
                                    if (!isExistMagasin.ContainsKey(codeMagasin))
                                        isExistMagasin.Add(codeMagasin, new Magasin(data.DataReader.GetString(0), codeMagasin));
                                    isExistMagasin[codeMagasin].Current_No = data.DataReader.GetString(0);
                                });
                                // Profiles are read back by user name, so scheduled tasks can
                                // reference the profile's current number.
                                ctxReplicateur.SQLReader("SELECT no_profil, utilisateur FROM profil", delegate (SQLReaderResult data)
                                {
                                    string no_profil = data.DataReader.GetString(0);
                                    string utilisateur = data.DataReader.GetString(1);
                                    if (isExistProfil.ContainsKey(utilisateur))
                                    {
                                        isExistProfil[utilisateur].Current_No = no_profil;
                                    }
                                    else
                                    {
                                        isExistProfil.Add(utilisateur, new User(no_profil, utilisateur));
                                        isExistProfil[utilisateur].Current_No = no_profil;
                                    }

                                });

                                Dictionary<string, InstInsToUpdate> dicoGroupeIns = new Dictionary<string, InstInsToUpdate>();
                                // Store groups are processed only when stores are imported and the
                                // group list is present.
                                if (inportedSchema.traiterMagasins && inportedSchema.GroupesMagasins != null)
                                {
                                    foreach (var groupe in inportedSchema.GroupesMagasins)
                                    {
                                        InstInsToUpdate ins = new InstInsToUpdate("groupe_magasins", new Field("libelle", groupe.Libelle));
                                        foreach (var mag in groupe.Magasins)
                                        {
                                            // Each member is a store code that must exist in
                                            // isExistMagasin. Its current database number, taken
                                            // from the re-read above, is written into the link
                                            // row.
                                            InstructionInsert ins_struct = new InstructionInsert("magasin_groupe", new Field("no_magasin", isExistMagasin[mag].Current_No));
                                            ins.Instructions.Add(ins_struct);
                                        }
                                        ops.Add(ins);
                                        // Keyed by the exported group number, so services can be
                                        // nested under their group's insert.
                                        dicoGroupeIns.Add(groupe.No_Groupe_Magasins, ins);
                                    }


                                }

                                // An audit entry for removing all replication services is written
                                // once here, whether or not DelServices was set.
                                OperationTraitment.Logs.NF525.Audit127_SuppressionPointDeVente("Suppression de tous les réplicateurs pour faire place à une importation");
                                foreach (var rep in inportedSchema.Services)
                                {
                                    // Services whose store code is not known, either from the
                                    // import or from the database, are skipped without a log
                                    // entry.
                                    if (isExistMagasin.ContainsKey(rep.CodeMagasin))
                                    {

                                        Fields fields = new Fields();

                                        fields.Add(new Field("no_magasin", isExistMagasin[rep.CodeMagasin].Current_No));
                                        fields.Add(new Field("url", rep.URL));
                                        fields.Add(new Field("port", rep.Port));
                                        fields.Add(new Field("complete_name", rep.CompleteName));
                                        fields.Add(new Field("action", rep.Action));
                                        fields.Add(new Field("pem_certificate", rep.PEMCertificate));
                                        fields.Add(new Field("repconf", rep.RepConf));
                                        fields.Add(new Field("extraconf", rep.ExtraConf));
                                        InstInsToUpdate ins = new InstInsToUpdate("rep_replicateur", fields);
                                        // A service that names a group imported above is nested
                                        // under that group's insert; otherwise it goes to the
                                        // top-level batch.
                                        if (rep.No_Groupe_Magasins != "" && dicoGroupeIns.ContainsKey(rep.No_Groupe_Magasins))
                                            dicoGroupeIns[rep.No_Groupe_Magasins].Instructions.Add(ins);
                                        else
                                            ops.Add(ins);
                                        OperationTraitment.Logs.NF525.Audit126_AjoutPointDeVente(string.Format("Ajout du réplicateur {0} pour le magasin : {1}", rep.CompleteName, rep.CodeMagasin));
                                        OperationTraitment.Logs.Info(LoadResources.LoadPack.Translate("Ajout du réplicateur " + rep.URL + ":" + rep.Port.ToString()));

                                        // Scheduled tasks become children of their service's
                                        // insert and use the current number of the profile they
                                        // run as.
                                        foreach (var ctab in rep.ListesCronTab)
                                        {
                                            // Tasks whose user is not known locally are not
                                            // imported; an error naming the task's operation is
                                            // logged instead.
                                            if (isExistProfil.ContainsKey(ctab.User))
                                            {
                                                Instruction insCrob = new InstructionInsert("crontab",
                                                new Field("no_profil", isExistProfil[ctab.User].Current_No),
                                                new Field("libelle", ctab.Libelle),
                                                new Field("minutes", ctab.Minutes),
                                                new Field("heures", ctab.Heures),
                                                new Field("jom", ctab.Jom),
                                                new Field("mois", ctab.Mois),
                                                new Field("annee", ctab.Annee),
                                                new Field("jos", ctab.Jos),
                                                new Field("operation", ctab.Operation),
                                                new Field("args", ctab.Args),
                                                new Field("options", ctab.Options),
                                                new Field("lastexecution", ctab.Lastexecution),
                                                new Field("nextexecution", ctab.Nextexecution));
                                                ins.Instructions.Add(insCrob);
                                                OperationTraitment.Logs.Info(LoadResources.LoadPack.StringFormat("Ajout de la tâche «{0}» au réplicateur {1}:{2}", ctab.Libelle, rep.URL, rep.Port));
                                            }
                                            else
                                            {
                                                OperationTraitment.Logs.Error(LoadResources.LoadPack.StringFormat("La tâche automatisée «{0}» n'a pas pu être importée : le profil associé n'existe pas sur cette installation !", ctab.Operation));
                                            }
                                        }
                                    }
                                }
                                // Third batch, holding store groups, services and scheduled tasks.
                                // Its rows must exist before the compositions and the hierarchy
                                // below can look them up.
                                ctxReplicateur.SendToReplicateur(ops, RepPriorities.Highest, JobTypes.High);
                                ops = new Instructions();

                                foreach (RepClient.Utilitaires.ExpSchema.ExpSchemaGroupeProfilsComposition groupProfilCompo in inportedSchema.GroupeProfilsCompositions)
                                {
                                    // Looks up the local group and profile numbers by name; single
                                    // quotes in the names are doubled to stay inside the SQL
                                    // literals. Either result is null when no row matches.
                                    long? noGroupeProfil = (long?)ctxReplicateur.SQLReader(string.Format("SELECT no_groupe_profils FROM groupe_profils WHERE groupname = '{0}' ", groupProfilCompo.groupname.Replace("'", "''")));
                                    long? noProfil = (long?)ctxReplicateur.SQLReader(string.Format("SELECT no_profil FROM profil WHERE utilisateur = '{0}' ", groupProfilCompo.profils.Replace("'", "''")));
                                    // A composition is queued only when both the group and the
                                    // profile exist; otherwise it is skipped without a log entry.
                                    if (noGroupeProfil != null && noProfil != null)
                                    {
                                        ops.Add(new InstInsertLienMagic("groupe_profils_composition", new Field[] {
                                            new Field("no_groupe_profils", noGroupeProfil),
                                            new Field("no_profil", noProfil),
                                            new Field("actif", groupProfilCompo.actif) }, false));
                                    }
                                    // This count is not logged anywhere afterwards.
                                    nInserted++;
                                }
                                // Compositions are sent as their own batch.
                                ctxReplicateur.SendToReplicateur(ops, RepPriorities.Highest, JobTypes.High);
                                ops = new Instructions();
                                //Mise en place de la hiérarchie des services
                                try
                                {
                                    // Builds dicoReplicateurs from the services now in the table.
                                    // On a duplicate "url:port", the first row read is kept.
                                    ctxReplicateur.SQLReader("SELECT no_rep_replicateur, url, port FROM rep_replicateur", delegate (SQLReaderResult data)
                                    {
                                        string serviceInformation = data.DataReader.GetString(1) + ":" + data.DataReader.GetString(2);
                                        string no_rep = data.DataReader.GetString(0);
                                        if (!dicoReplicateurs.ContainsKey(serviceInformation))
                                        {
                                            dicoReplicateurs.Add(serviceInformation, no_rep);
                                        }
                                    });

                                    foreach (var rep in inportedSchema.Services)
                                    {
                                        // A parent port of 0 means the service has no parent and
                                        // is left out of the hierarchy.
                                        if (rep.ParentServicePort != 0)
                                        {
                                            string no_rep_master_numero_parent = "";
                                            string no_rep_maitre_actuel = "";
                                            string serviceInformation = rep.URL + ":" + rep.Port.ToString();
                                            if (dicoReplicateurs.ContainsKey(serviceInformation))
                                            {
                                                no_rep_maitre_actuel = dicoReplicateurs[serviceInformation];

                                            }
                                            serviceInformation = rep.ParentServiceURL + ":" + rep.ParentServicePort.ToString();
                                            if (dicoReplicateurs.ContainsKey(serviceInformation))
                                            {
                                                no_rep_master_numero_parent = dicoReplicateurs[serviceInformation];
                                            }
                                            // The update runs only when both the service and its
                                            // parent were found by "url:port". It sets the parent
                                            // number on the service's row and writes its URL and
                                            // port again.
                                            if (no_rep_master_numero_parent != "" && no_rep_maitre_actuel != "")
                                            {
                                                Instruction ins = new InstructionUpdate("rep_replicateur", new Field[] {
                                                                                                            new Field("no_replicateur_maitre", no_rep_master_numero_parent),
                                                                                                            new Field("url", rep.URL),
                                                                                                            new Field("port", rep.Port) }
                                                                                                            , no_rep_maitre_actuel);
                                                ops.Add(ins);
                                            }

                                        }
                                    }


                                    ctxReplicateur.SendToReplicateur(ops, RepPriorities.Highest, JobTypes.High);
                                    ops = new Instructions();
                                }
                                catch (Exception ex)
                                {
                                    OperationTraitment.Logs.Error(ex);
                                    slot.SendPacket(OperationTraitment, VNWPacket.BuildResponse(ReceivedPacket, 500, ex.Message));
                                }
                            }
                            finally
                            {
                                // The first connection is released to the pool whether or not the
                                // staged import succeeded.
                                daemon.SqlPool.Delock(connection1);
                            }

                            // The success reply is sent, administrative sessions are dropped with
                            // the GlobalReset reason, and the pool closes its connections. A new
                            // connection is taken afterwards for the token step.
                            slot.SendPacket(OperationTraitment, GetResponsePacket(slot, ReceivedPacket, RepProtocol.BdOperationSuccessfull));
                            daemon.AdministrativeKick(OperationTraitment, RepBrokeReason.GlobalReset, SessionType.Administration);

                            daemon.SqlPool.CloseConnections(OperationTraitment);

                            try
                            {
                                connection1 = daemon.SqlPool.GetConnection(OperationTraitment);
                            }
                            catch
                            {
                                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.BdConnectionRefuse);
                            }
                            try
                            {
                                // Holds one queue of token numbers per token kind, filled from
                                // rep_token in the order the rows are read.
                                Dictionary<IOLicence.TokenKind, Queue<string>> noJetonsARepartir = new Dictionary<TokenKind, Queue<string>>();
                                SQLDirectReader reader1 = new SQLDirectReader(connection1, "SELECT no_rep_token, type FROM rep_token");
                                reader1.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult)
                                {
                                    // The handler loops over Read itself, so it consumes the whole
                                    // result set in a single callback.
                                    while (SqlDataResult.DataReader.Read())
                                    {
                                        // The type column must hold the name of a TokenKind value;
                                        // any other text makes Enum.Parse throw and fails the
                                        // command through the outer catch.
                                        TokenKind TokenType = (TokenKind)Enum.Parse(typeof(TokenKind), SqlDataResult.DataReader.GetString(1));
                                        if (noJetonsARepartir.ContainsKey(TokenType))
                                        {
                                            noJetonsARepartir[TokenType].Enqueue(SqlDataResult.DataReader.GetString(0));
                                        }
                                        else
                                        {
                                            Queue<string> to_add = new Queue<string>();
                                            to_add.Enqueue(SqlDataResult.DataReader.GetString(0));
                                            noJetonsARepartir.Add(TokenType, to_add);
                                        }
                                    }
                                };

                                reader1.Execute(OperationTraitment);

                                //Mise en place des jetons pour les replicateurs
                                foreach (var rep in inportedSchema.Services)
                                {
                                    // Per-kind counters of tokens granted and refused for this one
                                    // service, sized to the number of TokenKind values.
                                    int[] failTokenRepartition = new int[Enum.GetValues(typeof(TokenKind)).Length];
                                    int[] successToken = new int[Enum.GetValues(typeof(TokenKind)).Length];
                                    bool error = false;
                                    string serviceInformation = rep.URL + ":" + rep.Port.ToString();
                                    // Only services found in the table by "url:port" take part in
                                    // token distribution.
                                    if (dicoReplicateurs.ContainsKey(serviceInformation))
                                    {

                                        //pour distribuer des jetons pour des replicateurs esclaves 
                                        //on écrit le no du rep_repliacteur de l'esclave dans rep_token pour un jeton
                                        //controle nb jeton répartis par rapport à type!
                                        if (rep.ParentServicePort != 0)
                                        {
                                            // For each kind the service requests, one token is
                                            // dequeued per unit, so a token number is given to at
                                            // most one service and services earlier in the import
                                            // are served first. For example, 3 requested with 2
                                            // queued gives two updates, successToken 2,
                                            // failTokenRepartition 1 and an error log.
                                            foreach (var tokenType in rep.NbJetons)
                                            {
                                                // The token kind's integer value is used as the
                                                // index into both counter arrays.
                                                int tokenNumber = Convert.ToInt32(tokenType.Key);
                                                for (int i = 0; i < tokenType.Value; i++)
                                                {
                                                    // A requested kind with no tokens in the table at
                                                    // all is skipped without being counted as a failure.
                                                    if (noJetonsARepartir.ContainsKey(tokenType.Key))
                                                    {
                                                        if (noJetonsARepartir[tokenType.Key].Count > 0)
                                                        {
                                                            string currentRepID = dicoReplicateurs[serviceInformation];
                                                            string idJetonToAttribute = noJetonsARepartir[tokenType.Key].Dequeue();
                                                            // Writes the service's database number onto the
                                                            // token row identified by the dequeued number.
                                                            Instruction insJetonUpdate = new InstructionUpdate("rep_token", new Field[] { new Field("no_rep_replicateur", currentRepID) }, idJetonToAttribute);
                                                            insJetonUpdate.DNRAM = true;
                                                            ops.Add(insJetonUpdate);
                                                            successToken[tokenNumber] += 1;
                                                        }
                                                        else
                                                        {
                                                            failTokenRepartition[tokenNumber] += 1;
                                                            error = true;
                                                        }
                                                    }

                                                }

                                            }
                                        }




                                        StringBuilder strBuilder = new StringBuilder();
                                        // The info line is logged only when at least one token of
                                        // some kind was granted.
                                        bool noToken = true;
                                        strBuilder.Append("Ajout de ");
                                        for (int i = 0; i < successToken.Length; i++)
                                        {
                                            if (successToken[i] > 0)
                                            {
                                                noToken = false;
                                                strBuilder.Append(successToken[i].ToString() + " jeton(s) de type " + Enum.GetName(typeof(TokenKind), i).ToString() + ", ");
                                            }
                                        }
                                        // Drops the last character of the text built so far,
                                        // before the service suffix is appended.
                                        strBuilder.Remove(strBuilder.Length - 1, 1);

                                        strBuilder.Append(" au réplicateur " + serviceInformation);
                                        if (!noToken)
                                            OperationTraitment.Logs.Info(strBuilder.ToString());
                                        if (error)
                                        {
                                            StringBuilder strBuilder1 = new StringBuilder();
                                            strBuilder1.Append("Impossible d'attribuer ");
                                            for (int i = 0; i < failTokenRepartition.Length; i++)
                                            {
                                                if (failTokenRepartition[i] > 0)
                                                {
                                                    strBuilder1.Append(failTokenRepartition[i].ToString() + " jetons de type " + Enum.GetName(typeof(TokenKind), i).ToString() + " ,");
                                                }
                                            }
                                            strBuilder1.Remove(strBuilder1.Length - 1, 1);
                                            strBuilder1.Append(" au réplicateur " + serviceInformation);
                                            OperationTraitment.Logs.Error(strBuilder1.ToString());
                                        }
                                    }
                                }
                                // The token updates are not sent through the replication context.
                                // They are executed directly on the new connection as one
                                // operation with triggers disabled.
                                Operation op = new Operation();
                                op.DisableTriggers = true;
                                op.Instructions.Add(ops);
                                op.TraitementOperation(OperationTraitment, daemon.CreateEnvironment(), connection1);
                                // Reloads the daemon's tokens from the database once the
                                // assignments have been written.
                                daemon.LoadTokens(OperationTraitment, connection1);
                            }
                            finally
                            {
                                // The second connection is released even if token distribution
                                // fails.
                                daemon.SqlPool.Delock(connection1);
                            }
                        }
                    }
                    
                }
                catch (CancelException ex)
                {
                    // On cancellation the front ends are told they will stay connected, and the
                    // exception is rethrown to the outer catch.
                    daemon.AlertFrontEnds(OperationTraitment, LoadResources.LoadPack.Translate("L'importation du schéma a été annulée vous ne serez pas déconnecté !"));
                    throw ex;
                }

            }
            catch (Exception ex)
            {
                return VNWPacket.BuildResponse(ReceivedPacket, 500, new RepError(ex).ToXml());
            }
            // Replies for the normal path have already been sent with slot.SendPacket, so no
            // packet is returned here.
            return null;
        }

        public override string GetQueryCmd()
        {
            // Keyword that routes a request to this command.
            return "importschrep";
        }

        public override VNWPacket ValidateQuery(VNWSlot slot, RepSessionData SessionData, VNWPacket ReceivedPacket, out object[] args)
        {
            // Rejects the request unless the session is logged in, holds the SuperUser right, and
            // the daemon is configured as a master. Null means the request is accepted, with no
            // arguments.
            args = null;
            if (!SessionData.bIsLoggued || !SessionData.UserRights.ContainsAll(new CSTRights[] { CSTRights.SuperUser }) || !((RepDaemon)slot.ParentDaemon).Config.IsMasterRep)
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.UserUnAuthorized);
            return null;
        }

        /// <summary>
        /// Permet à un profil de récupérer son numero en base 
        /// </summary>
        private class User
        {
            /// <summary>
            /// Last_No is the profile number from the import; Current_No is the number found in the
            /// database by user name.
            /// </summary>
            public string Last_No = "";
            public string Current_No = "";
            public string UserName = "";

            /// <summary>
            /// Current_No starts empty and is filled only by the profile re-read.
            /// </summary>
            public User(string last_no, string username)
            {
                Last_No = last_no;
                UserName = username;
            }
        }

        /// <summary>
        /// Permet à un magasin de récupérer son numero en base
        /// </summary>
        private class Magasin
        {
            /// <summary>
            /// Code_Mag is the integer key used in isExistMagasin; Last_No is the store number it
            /// was first recorded with, and Current_No is the number read from the database.
            /// </summary>
            public int Code_Mag;
            public string Last_No = "";
            public string Current_No = "";

            /// <summary>
            /// Current_No stays empty until a read of the store table sets it.
            /// </summary>
            public Magasin(string last_no, int Code_Mag)
            {
                Last_No = last_no;
                this.Code_Mag = Code_Mag;
            }
        }
    }
}
