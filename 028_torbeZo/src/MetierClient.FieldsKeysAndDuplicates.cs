/*
 * Reads and writes a client's member fields in _Membre and its family-account and address fields
 * in _FamilleClient and its "adresses" child table, trimming, lower-casing or phone-formatting
 * text as it is stored. The account's integer flag packs the account type in bit 0 and the client
 * type in the bits of mask 30, and two private properties compare it with the value from
 * GetOldValue. Static methods make a member chef or move it to another account by sending
 * replication instructions and loyalty-card updates inside one transaction, with rollback on
 * failure. Other methods send mail or SMS messages, export a semicolon line, manage external keys
 * in cachemembre, anonymise a member and search for duplicate clients through SQL queries.
 */
using RepMetier;
using System.Collections.Generic;
using RepCommon;
using System;
using RepGestionBase;
using RepGestionSQL;
using RepGestionBase.Replication;
using LoadResources;
using Filters;
using RepGestionBase.Utilitaire;
using RepGestionBase.Utilitaire.IMessage;
using System.Text;
using TemplateObjet;
using TemplateObjet.API;
using norroZo.IMail;
using Parametre;
using System.Linq;
using PlugIns;
using Constantes = RepCommon.Constantes;


namespace torbeZo
{
    public partial class MetierClient : CMetier
    {
        #region Date naissance
        /// <summary>
        /// Each birth-date and criterion getter unboxes the stored value straight to short, so the
        /// field must hold a boxed short: a boxed int makes the cast throw InvalidCastException and
        /// a null makes it throw NullReferenceException.
        /// </summary>
        public short GetMembreMM1()
        {
            return (short)_Membre["mm1"];
        }
        public short GetMembreMM2()
        {
            return (short)_Membre["mm2"];
        }
        public short GetMembreMM3()
        {
            return (short)_Membre["mm3"];
        }

        public short GetMembreAA1()
        {
            return (short)_Membre["aa1"];
        }
        public short GetMembreAA2()
        {
            return (short)_Membre["aa2"];
        }
        public short GetMembreAA3()
        {
            return (short)_Membre["aa3"];
        }

        public short GetMembreCrit1()
        {
            return (short)_Membre["crit1"];
        }
        public short GetMembreCrit2()
        {
            return (short)_Membre["crit2"];
        }
        public short GetMembreCrit3()
        {
            return (short)_Membre["crit3"];
        }

        public TemplateObjet.Sexe GetMembreSexe()
        {
            // Convert.ToInt16 accepts any numeric boxed type, unlike the short casts above, and
            // turns a null field into 0 before the enum cast.
            return (TemplateObjet.Sexe)Convert.ToInt16(_Membre["sexe"]);
        }
        #endregion

        #region Quarantaine client
        public bool GetMembreQuarantaine()
        {
            // The quarantine field is written as the int 1 or 0 by the setter below; any non-zero
            // int reads as true, and the unboxing cast needs an int, not a bool or a short.
            return (int)_Membre["quarantaine"] != 0;
        }

        public void SetMembreQuarantaine(bool quarantaine)
        {
            _Membre["quarantaine"] = quarantaine ? 1 : 0;
        }

        public void SetFamilleClientQuarantaine(bool quarantaine)
        {
            // Sets the flag on the family account row, not on the member, so GetMembreQuarantaine
            // does not read this value back.
            _FamilleClient["quarantaine"] = quarantaine ? 1 : 0;
        }

        #endregion

        #region Divers
        public DateTime GetMembreLastMajDate()
        {
            // Unboxed directly, so a null t_lastmaj throws instead of giving a default date.
            return (DateTime)_Membre["t_lastmaj"];
        }


        /// <summary>
        /// Ne calcul l'age que si la date de naissance est renseignée
        /// </summary>
        public int GetAge()
        {
            // A day, month and year of zero is how SetMembreDateDeNaissance(null) marks a missing
            // date. The null checks run first so that the short unboxing casts after them never
            // see null.
            if (_Membre["jj1"] != null && _Membre["mm1"] != null && _Membre["aa1"] != null &&
                (short)_Membre["jj1"] != 0 && (short)_Membre["mm1"] != 0 && (short)_Membre["aa1"] != 0)
                return FormatDate.CalculAge(GetMembreJJ1(), GetMembreMM1(), GetMembreAA1());
            else
                return 0;
        }
        /// <summary>
        /// An empty address counts as valid: only a non-empty address that FormatString.IsMail
        /// rejects gives false. Code that needs a real address must also test for a non-empty mail,
        /// as SendMessage does.
        /// </summary>
        public bool IsMail
        {
            get
            {
                // A un mail
                if (GetMembreMail() != "")
                {
                    // Mail invalide?
                    if (!FormatString.IsMail(GetMembreMail()))
                        return false;
                }
                return true;
            }
        }
        /// <summary>
        /// Retourne vrai si le mail peut recevoir des postal
        /// </summary>
        public bool IsPostEMail
        {
            // Because IsMail is true for an empty address, the result is GetMembreOkMail alone
            // when no mail is set.
            get
            {
                // A un mail
                if (IsMail && GetMembreOkMail())
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Retourne la date de naissance que si le membre a une date de naissance
        /// </summary>
        public DateTime? GetMembreDateDeNaissance()
        {
            // Uses the same presence test as GetAge. A stored combination such as day 31 with
            // month 2 passes the test but makes the DateTime constructor throw
            // ArgumentOutOfRangeException.
            if (_Membre["jj1"] != null && _Membre["mm1"] != null && _Membre["aa1"] != null &&
                 (short)_Membre["jj1"] != 0 && (short)_Membre["mm1"] != 0 && (short)_Membre["aa1"] != 0)
                return new DateTime(GetMembreAA1(), GetMembreMM1(), GetMembreJJ1());
            else
                return null;
        }

        #endregion

        /// <summary>
        /// Retourne si le membre est le chef ou non
        /// </summary>
        public bool GetMembreChef()
        {
            // Unboxed as bool, which matches the value SetMembreChef writes.
            return (bool)_Membre["chef"];
        }

        /// <summary>
        /// Retourne le membre mémo du client
        /// Attention le separateur est le char §
        /// </summary>
        public string GetMembreMemo()
        {
            // A null memo reads as an empty string. The § characters that SetMembreMemo turns into
            // line feeds are not turned back here.
            if (_Membre["memo"] == null)
                return "";
            return (string)_Membre["memo"];
        }


        #region Adresse
        public long GetAdressesNoAdresses()
        {
            // Address fields belong to the family account row loaded in _FamilleClient, reached
            // through its "adresses" table, not to _Membre.
            return (long)_FamilleClient.GetTable("adresses")["no_adresses"];
        }
        public string GetAdressesAdresse1()
        {
            return (string)_FamilleClient.GetTable("adresses")["adresse1"];
        }
        public string GetAdressesAdresse2()
        {
            return (string)_FamilleClient.GetTable("adresses")["adresse2"];
        }
        public string GetAdressesAdresse3()
        {
            return (string)_FamilleClient.GetTable("adresses")["adresse3"];
        }

        public string GetAdressesCodePostal()
        {
            return (string)_FamilleClient.GetTable("adresses")["code_postal"];
        }

        public string GetAdressesVille()
        {
            return (string)_FamilleClient.GetTable("adresses")["ville"];
        }
        public string GetAdressesFax()
        {
            return (string)_FamilleClient.GetTable("adresses")["fax"];
        }
        public string GetAdressesTel1()
        {
            return (string)_FamilleClient.GetTable("adresses")["tel1"];
        }

        public long GetAdressesNoPays()
        {
            return (long)_FamilleClient.GetTable("adresses")["no_pays"];
        }
        #endregion

        /// <summary>
        /// Retourne la date de création de la famille client
        /// </summary>
        public DateTime GetFamilleClientDateCreate()
        {
            return (DateTime)_FamilleClient["date_create"];
        }

        /// <summary>
        /// Retourne l'adresse du membre concaténé avec un retour chariot entre chaque
        /// </summary>
        public string GetMembreAddressFull()
        {
            return FormatString.SansChaineVide(new string[] { GetAdressesAdresse1(), GetAdressesAdresse2(), GetAdressesAdresse3() });
        }
        #region Setter

        /// <summary>
        /// Set le mémo du client
        /// Attention le sparateur est le char §
        /// </summary>
        public void SetMembreMemo(string memo)
        {
            // A null memo is stored as an empty string, and each § becomes a line feed, so "a§b"
            // is saved as "a", a newline, then "b".
            if (memo != null)
                _Membre["memo"] = memo.Replace("§", "\n");
            else
                _Membre["memo"] = "";
        }

        public void SetMembreNoFamilleClient(long NoFamilleClient)
        {
            this._Membre["no_familleclient"] = NoFamilleClient;
        }

        public void SetMembreNoMembre(long NoMembre)
        {
            _Membre["no_membre"] = NoMembre;
        }


        /// <summary>
        /// Envoi le nouveau statut de chef d'un membre pour la sauvegarde.
        /// </summary>
        /// <param name="Chef">Le statut du membre</param>
        public void SetMembreChef(bool Chef)
        {
            _Membre["chef"] = Chef;
        }


        public void SetMembreIdent(string ident)
        {
            // The text setters trim and lower-case before storing, so a null argument throws
            // NullReferenceException here. The phone setters instead map null to an empty string.
            _Membre["ident"] = ident.Trim().ToLower();
        }

        public void SetMembreNom(string nom)
        {
            _Membre["nom"] = nom.Trim().ToLower();
        }

        public void SetMembrePrenom(string prenom)
        {
            _Membre["prenom"] = prenom.Trim().ToLower();
        }
        public void SetMembreTel2(string tel2)
        {
            // The ?. and ?? operators turn a null number into an empty string before
            // PhoneNumberToSQL runs, so the extension is never called on null.
            _Membre["tel2"] = (tel2?.Trim() ?? "").PhoneNumberToSQL();
        }

        public void SetMembreTel1(string tel1)
        {
            _Membre["tel1"] = (tel1?.Trim() ?? "").PhoneNumberToSQL();
        }
        public void SetMembreMail(string mail)
        {
            _Membre["mail"] = mail.Trim().ToLower();
        }

        public void SetMembreJJ1(short jj1)
        {
            _Membre["jj1"] = jj1;
        }
        public void SetMembreJJ2(short jj2)
        {
            _Membre["jj2"] = jj2;
        }
        public void SetMembreJJ3(short jj3)
        {
            _Membre["jj3"] = jj3;
        }

        public void SetMembreMM1(short mm1)
        {
            _Membre["mm1"] = mm1;
        }
        public void SetMembreMM2(short mm2)
        {
            _Membre["mm2"] = mm2;
        }
        public void SetMembreMM3(short mm3)
        {
            _Membre["mm3"] = mm3;
        }

        public void SetMembreAA1(short aa1)
        {
            _Membre["aa1"] = aa1;
        }
        public void SetMembreAA2(short aa2)
        {
            _Membre["aa2"] = aa2;
        }
        public void SetMembreAA3(short aa3)
        {
            _Membre["aa3"] = aa3;
        }

        public void SetMembreCrit1(short Crit1)
        {
            _Membre["crit1"] = Crit1;
        }
        public void SetMembreCrit2(short Crit2)
        {
            _Membre["crit2"] = Crit2;
        }
        public void SetMembreCrit3(short Crit3)
        {
            _Membre["crit3"] = Crit3;
        }

        public void SetMembreSexe(TemplateObjet.Sexe Sexe)
        {
            // Stored as a short so that the Convert.ToInt16 in GetMembreSexe reads it back.
            _Membre["sexe"] = (short)Sexe;
        }

        /// <summary>
        /// Remise à 0 de la date de naissance si null
        /// </summary>
        public void SetMembreDateDeNaissance(DateTime? Date)
        {
            if (Date != null)
            {
                // Year, month and day go through the setters cast to short. A DateTime year never
                // exceeds 9999, so the cast cannot overflow.
                SetMembreAA1((short)Date.Value.Year);
                SetMembreMM1((short)Date.Value.Month);
                SetMembreJJ1((short)Date.Value.Day);
            }
            else
            {
                // The zeros are written as explicit shorts. A plain 0 would box as int, and the
                // (short) unboxing casts in GetAge, GetMembreDateDeNaissance and GetMembreMM1
                // would then throw InvalidCastException.
                _Membre["jj1"] = (short)0;
                _Membre["mm1"] = (short)0;
                _Membre["aa1"] = (short)0;
            }
        }

        public override string GetQualification()
        {
            // Produces text of the form " [nom prénom code_postal mail]" with a leading space.
            // Names and mail come back lower-cased because their setters lower-case them.
            return string.Format(" [{0} {1} {2} {3}]", GetMembreNom(), GetMembrePrenom(), GetAdressesCodePostal(), GetMembreMail());
        }

        #endregion

        #region Adresse
        public void SetAdressesAdresse1(string adresse1)
        {
            // Address lines are trimmed but keep their case, while postal code and town are
            // lower-cased. A null line throws NullReferenceException on Trim.
            _FamilleClient.GetTable("adresses")["adresse1"] = adresse1.Trim();
        }
        public void SetAdressesAdresse2(string adresse2)
        {
            _FamilleClient.GetTable("adresses")["adresse2"] = adresse2.Trim();
        }
        public void SetAdressesAdresse3(string adresse3)
        {
            _FamilleClient.GetTable("adresses")["adresse3"] = adresse3.Trim();
        }

        public void SetAdressesCodePostal(string code_postal)
        {
            _FamilleClient.GetTable("adresses")["code_postal"] = code_postal.Trim().ToLower();
        }


        public void SetAdressesVille(string ville)
        {
            _FamilleClient.GetTable("adresses")["ville"] = ville.Trim().ToLower();
        }

        public void SetAdressesFax(string fax)
        {
            _FamilleClient.GetTable("adresses")["fax"] = (fax?.Trim() ?? "").PhoneNumberToSQL();
        }
        public void SetAdressesTel1(string tel1)
        {
            _FamilleClient.GetTable("adresses")["tel1"] = (tel1?.Trim() ?? "").PhoneNumberToSQL();
        }

        public void SetAdressesNoPays(long? no_pays)
        {
            // The nullable value is stored as is, so passing null clears the country.
            _FamilleClient.GetTable("adresses")["no_pays"] = no_pays;
        }

        public void SetFamilleClientDateCreate(DateTime date_create)
        {
            this._FamilleClient["date_create"] = date_create;
        }

        #endregion

        #region type client / compte
        /// <summary>
        /// The account's flag packs two values: bit 0 (mask 1) holds the TypeCompte and the bits of
        /// mask 30 (bits 1 to 4) hold the TypeClient. Both setters clear only their own mask, so
        /// any other bits are kept.
        /// </summary>
        private int Flag
        {
            get
            {
                return (int)_FamilleClient["flag"];
            }
            set
            {
                _FamilleClient["flag"] = value;
            }
        }

        private int FlagOld
        {
            get
            {
                // Reads the flag through GetOldValue. IsFusionAFaire and IsAnnulationCompteUnique
                // compare its bit 0 with the current Flag to detect a change of account type.
                return (int)_FamilleClient.GetOldValue("flag");
            }
        }

        public void SetFamilleClientNoMagasin(long no_magasin)
        {
            this._FamilleClient["no_magasin"] = no_magasin;
        }

        public void SetFamilleClientTypeClient(TypeClient TypeClient)
        {
            // A client with a non-empty raison sociale is never stored as Personnel: such a
            // request is turned into Entreprise.
            if (GetMembreRaisonSocial() != "" && TypeClient == TypeClient.Personnel)
                TypeClient = TypeClient.Entreprise;
            // Clears the client-type bits, then adds the new value. For example, Flag 35 (100011)
            // & ~30 gives 33 (100001), and adding a type of 4 gives 37 (100101). The addition
            // works as a bitwise OR only while the enum value uses no bits outside mask 30;
            // otherwise it would carry into other bits.
            Flag = (Flag & ~30) + (int)TypeClient;
        }

        public void SetFamilleClientTypeCompte(TypeCompte TypeCompte)
        {
            // Same pattern for bit 0: Flag 37 with a type value of 0 becomes 36, and with 1 it
            // stays 37. A value above 1 would carry into the client-type bits.
            Flag = (Flag & ~1) + (int)TypeCompte;
        }

        public TypeClient GetFamilleClientTypeClient()
        {
            // Keeps only the client-type bits, so for Flag 37 the result is 4, cast to TypeClient.
            return (TypeClient)(Flag & 30);
        }

        private bool IsFusionAFaire
        {
            get
            {
                // Le type familleclient => unique
                if (GetFamilleClientTypeCompte() == TypeCompte.Famille)
                {
                    // Only bit 0 is compared, so a change of client type alone does not count. For
                    // example, an old flag of 36 and a current flag of 37 give 0 against 1, so the
                    // result is true when the current type is Famille.
                    int a = Flag;
                    int b = FlagOld;

                    a &= 1;
                    b &= 1;

                    if (a != b)
                        return true;
                    else
                        return false;
                }
                return false;
            }
        }

        private bool IsAnnulationCompteUnique
        {
            get
            {
                // Le type familleclient => unique
                if (GetFamilleClientTypeCompte() == TypeCompte.Unique)
                {
                    // Mirrors IsFusionAFaire: the result is true only when bit 0 changed and the
                    // account is now Unique.
                    int a = Flag;
                    int b = FlagOld;

                    a &= 1;
                    b &= 1;

                    if (a != b)
                        return true;
                    else
                        return false;
                }
                return false;
            }
        }

        /// <summary>
        /// Retourne le type de famille client
        /// </summary>
        public TypeCompte GetFamilleClientTypeCompte()
        {
            // Bit 0 alone gives the account type, so only the values 0 and 1 can come out.
            return (TypeCompte)(Flag & 1);
        }
        #endregion

        #region Getter


        public long GetFamilleClientNoMagasin()
        {
            return (long)_FamilleClient["no_magasin"];
        }


        #endregion

        /// <summary>
        /// Change le chef de compte
        /// </summary>
        public static void ToChef(ContexteMetier ContexteMetier, long No_Membre)
        {
            // Créationd es instructions
            Instructions Instructions = new Instructions();

            // Ajout des instructions de replication pour retirer le chef actuel
            Instructions.Add(new InsUpdateConditionMagic("membre", new Field[] { new Field("chef", false) }, "membre.no_familleclient IN(SELECT no_familleclient FROM membre WHERE no_membre = {0})", new Field("no_membre", No_Membre)));
            // Mise à jour du chef
            Instructions.Add(new InsUpdateMagic("membre", new Field[] { new Field("chef", true) }, No_Membre));

            // Cherche les cartes fidélité du compte
            List<MetierCarteClient> hCarte = MetierCarteClient.LoadFromCarteClient(ContexteMetier, null, No_Membre);

            // Début d'écriture
            ContexteMetier.Transaction(true);
            // The first instruction clears chef on every member whose no_familleclient matches
            // that of No_Membre, including No_Membre itself, so it must come before the
            // instruction that sets chef back to true on that member. The cards were loaded before
            // the transaction opened. A CancelException rolls back and returns normally without
            // signalling the cancellation; any other exception rolls back and is rethrown.
            try
            {
                // Envoi de l'instruction de replication
                ContexteMetier.SendToReplicateur(Instructions, Constantes.RepPriorities.normal, Constantes.JobTypes.Object);

                // Envoi des histocartes vers le réplicateur en vue mise à jour
                foreach (MetierCarteClient hc in hCarte)
                    hc.SendToReplicateurHisCarte(ContexteMetier, MetierCarteClient.TypeModification.ToChef);

                // Ecriture
                ContexteMetier.Commit();

            }
            catch (CancelException) // exception de type annulation
            {
                //On restaure les transact
                ContexteMetier.RollBack();
            }
            catch // Une exception bizarre est arrivée donc on doit éviter un anneau de transact
            {
                // On restaure les transact
                ContexteMetier.RollBack();
                // On relance l'exception
                throw;
            }

        }

        /// <summary>
        /// Passe le membre en chef de son compte
        /// </summary>
        public static void ToClient(ContexteMetier ContexteMetier, long No_Membre)
        {
            // Charge le membre
            MetierClient Membre = MetierClient.LoadFromClient(ContexteMetier, No_Membre);

            // Cherche les cartes fidélité du compte
            List<MetierCarteClient> hCarte = MetierCarteClient.LoadFromCarteClient(ContexteMetier, null, No_Membre);

            // Le membre est chef?
            if (Membre.GetMembreChef() == false)
            {
                // Début d'écriture
                ContexteMetier.Transaction(true);
                // Runs only when the member is not already chef. Otherwise no transaction is
                // opened and nothing is written, although the cards were still loaded. Rollback
                // handling is the same as in ToChef.
                try
                {
                    // Obligatoire sinon elle ne sont pas pris en compte d'ou le "pas de changement"
                    Membre._FamilleClient.CloneTClassTable(new HashSet<string> { "membre" });

                    // Mise à jour vers chef
                    Membre.SetMembreChef(true);
                    // On envoi la sauvegarde
                    Membre.Sauvegarde(ContexteMetier, false);

                    // Envoi des histocartes vers le réplicateur en vue mise à jour
                    foreach (MetierCarteClient hc in hCarte)
                        hc.SendToReplicateurHisCarte(ContexteMetier, MetierCarteClient.TypeModification.ToClient);

                    // Ecriture
                    ContexteMetier.Commit();

                }
                catch (CancelException) // exception de type annulation
                {
                    //On restaure les transact
                    ContexteMetier.RollBack();
                }
                catch // Une exception bizarre est arrivée donc on doit éviter un anneau de transact
                {
                    // On restaure les transact
                    ContexteMetier.RollBack();
                    // On relance l'exception
                    throw;
                }
            }
        }

        /// <summary>
        /// Déplace le membre vers le compte d'un autre membre
        /// </summary>
        public static void ToMembre(ContexteMetier ContexteMetier, long No_Membre_De, long No_Membre_Ver)
        {
            // Charge le membre
            MetierMembre Membre = MetierMembre.LoadFromMembre(ContexteMetier, No_Membre_De);

            // Charge le membre où le mettre
            long No_Fam_Unique_Ver = (long)ContexteMetier.SQLReader(string.Format("SELECT no_familleclient FROM membre WHERE no_membre = {0}", No_Membre_Ver));

            // Cherche les cartes fidélité du compte
            List<MetierCarteClient> hCarte = MetierCarteClient.LoadFromCarteClient(ContexteMetier, null, No_Membre_De);

            // Créationd es instructions
            Instructions Instructions = new Instructions();

            // The target account number comes from a direct SQL read of No_Membre_Ver. The moved
            // member is set non-chef so that it does not arrive as a second chef in the target
            // account, and the change goes through a replication instruction.
            Instructions.Add(new InsUpdateMagic("membre", new Field[] { new Field("no_familleclient", No_Fam_Unique_Ver), new Field("chef", false) }, No_Membre_De));


            // Début d'écriture
            ContexteMetier.Transaction(true);
            // Same transaction pattern as ToChef: a CancelException rolls back quietly, and
            // anything else rolls back and is rethrown.
            try
            {
                // Envoi de l'instruction de replication
                ContexteMetier.SendToReplicateur(Instructions, Constantes.RepPriorities.normal, Constantes.JobTypes.Object);

                // Envoi des histocartes vers le réplicateur en vue mise à jour
                foreach (MetierCarteClient hc in hCarte)
                    hc.SendToReplicateurHisCarte(ContexteMetier, MetierCarteClient.TypeModification.ToMembre);

                // Ecriture
                ContexteMetier.Commit();

            }
            catch (CancelException) // exception de type annulation
            {
                //On restaure les transact
                ContexteMetier.RollBack();
            }
            catch // Une exception bizarre est arrivée donc on doit éviter un anneau de transact
            {
                // On restaure les transact
                ContexteMetier.RollBack();
                // On relance l'exception
                throw;
            }

        }

        /// <summary>
        /// Retourne le nom complet.
        /// </summary>
        public string GetMembreFullName()
        {
            // Joins ident, first name and last name in that order, each styled by
            // FormatString.StylePrenom. An empty part still leaves its separating space.
            return (FormatString.StylePrenom(GetMembreIdent())) + " " + (FormatString.StylePrenom(GetMembrePrenom())) + " " + (FormatString.StylePrenom(GetMembreNom()));
        }

        #region Champs fiche client

        public string GetAdressesRaisonSociale()
        {
            return (string)_FamilleClient.GetTable("adresses")["raisonsociale"];
        }

        public void SetAdressesRaisonSociale(string raisonsociale)
        {
            // Stored without trimming or lower-casing, unlike the other address setters.
            _FamilleClient.GetTable("adresses")["raisonsociale"] = raisonsociale;
        }
        #endregion

        #region Message

        /// <summary>
        /// Envoi un message
        /// </summary>
        public bool SendMessage(ContexteMetier ContexteMetier, bool isMail, bool IsSMS, string Sujet = "", string Body = "", IEnumerable<UMessageAttachment> Attachments = null)
        {
            UMessage Msg = new UMessage();
            Msg.Subject = Sujet;
            Msg.Priority = IMailPriorities.Maximum;
            // The short body keeps at most the first 160 characters before HTML conversion; a
            // 200-character Body is cut to 160 first. A null Body throws on Body.Length.
            Msg.SmallBody = UMessage.ConvertHtmlMsg(Body.Length > 160 ? Body.Substring(0, 160) : Body);
            Msg.BigBody = Body;

            // Envoi mail ?
            if (isMail && IsMail && GetMembreMail() != "")
            {
                // All three tests are needed: IsMail alone accepts an empty address, so the
                // non-empty check is what keeps a blank recipient out.
                Msg.AddRecipient(GetMembreMail());
            }
            // Envoi sms
            if (IsSMS)
            {
                // Cherche le code iso du pays
                string CodeIso = (string)ContexteMetier.SQLReader($"SELECT codeiso FROM pays WHERE no_pays = {GetAdressesNoPays()}");

                // Classe d'utilitaire pour les sms
                if (UMessageSMS.IsCompatible(GetMembreTel1(), CodeIso))
                {
                    Msg.AddRecipient("sms://" + UMessageSMS.IntPhoneNumber(GetMembreTel1(), CodeIso));
                }
                else if (UMessageSMS.IsCompatible(GetMembreTel2(), CodeIso))
                {
                    Msg.AddRecipient("sms://" + UMessageSMS.IntPhoneNumber(GetMembreTel2(), CodeIso));
                }
            }
            // With no mail and no SMS recipient, nothing is logged or sent and false is returned.
            // Attachments are added only after this test.
            if (Msg.Recipients.Length == 0)
                return false;
            if (Attachments != null)
            {
                foreach (var attachment in Attachments)
                    Msg.AddAttachment(attachment);
            }
            // Each recipient is logged under MsgCli with the upper-cased last name, first name,
            // postal code and full body, then the message is sent inside the same log scope. True
            // is returned once Send returns without throwing.
            using (ContexteMetier.UseLog("MsgCli", true))
            {
                foreach (string rec in Msg.Recipients)
                {
                    ContexteMetier.Logs.Info($"{rec} {GetMembreNom().ToUpper()} {GetMembrePrenom()} {GetAdressesCodePostal()} <br/> {Body}");
                }
                Msg.Send(ContexteMetier);
            }
            return true;
        }

        #endregion

        public override string ToString()
        {
            // Builds one semicolon-separated line of 16 fields, each followed by ';', the last
            // included. Semicolons inside text fields become commas so they cannot split a field,
            // and a null text field appends nothing, which leaves an empty field between
            // separators.
            StringBuilder Tmp = new StringBuilder();

            Tmp.Append(GetMembreIdent()?.Replace(';', ','));
            Tmp.Append(";");


            Tmp.Append(GetMembreNom()?.Replace(';', ','));
            Tmp.Append(";");


            Tmp.Append(GetMembrePrenom()?.Replace(';', ','));
            Tmp.Append(";");


            Tmp.Append(GetMembreTel1()?.Replace(';', ','));
            Tmp.Append(";");


            Tmp.Append(GetMembreTel2()?.Replace(';', ','));
            Tmp.Append(";");


            // Sexe is written as its enum name, not its number.
            Tmp.Append(GetMembreSexe().ToString());
            Tmp.Append(";");


            Tmp.Append(GetMembreMail()?.Replace(';', ','));
            Tmp.Append(";");


            Tmp.Append(GetAdressesAdresse1()?.Replace(';', ','));
            Tmp.Append(";");


            Tmp.Append(GetAdressesAdresse2()?.Replace(';', ','));
            Tmp.Append(";");


            Tmp.Append(GetAdressesAdresse3()?.Replace(';', ','));
            Tmp.Append(";");


            Tmp.Append(GetAdressesCodePostal()?.Replace(';', ','));
            Tmp.Append(";");


            Tmp.Append(GetAdressesVille()?.Replace(';', ','));
            Tmp.Append(";");


            Tmp.Append(GetAdressesTel1()?.Replace(';', ','));
            Tmp.Append(";");


            Tmp.Append(GetAdressesFax()?.Replace(';', ','));
            Tmp.Append(";");


            // The country number and creation date are not free text, so they need no semicolon
            // replacement; the date is formatted by StringSQL.FormatSQLDate.
            Tmp.Append(GetAdressesNoPays().ToString());
            Tmp.Append(";");


            Tmp.Append(StringSQL.FormatSQLDate(GetFamilleClientDateCreate()));
            Tmp.Append(";");



            return Tmp.ToString();
        }

        #region Cache extérieur
        public List<string> ObtenirClesExterieures(ContexteMetier ctx, string prefix)
        {
            // The prefix is trimmed and escaped with SqlEscape before being quoted, while the
            // member number is a long and is interpolated directly. DISTINCT removes repeated
            // keys, since AjoutCleExterieure inserts without checking for an existing row.
            return ctx.SqlList<string>($"SELECT DISTINCT cle FROM cachemembre WHERE no_membre = {GetMembreNoMembre()} AND prefix = '{prefix.Trim().SqlEscape()}'");
        }
        public void AjoutCleExterieure(ContexteMetier ctx, string prefix, string cle)
        {
            // The member must already exist in the database, because the inserted row refers to it
            // by no_membre.
            if (this.IsCreation())
                throw new Exception("AjoutCleExterieure ne fonctionne que sur les membres créés et existants dans la base !");
            Instructions instructions = new Instructions
            {
                new InsInsertMagic("cachemembre", new Field("prefix", prefix), new Field("cle", cle), new Field("no_membre", GetMembreNoMembre())),
            };
            // The row is inserted through the replicator rather than saved with the member, and
            // the string array carries the family account's store number.
            ctx.SendToReplicateur(instructions, this.RepPriorities, Constantes.JobTypes.Object, new string[] { this.GetFamilleClientNoMagasin().ToString() });
        }
        public void NettoyageCleExterieure(ContexteMetier ctx, string prefix)
        {
            if (this.IsCreation())
                throw new Exception("NettoyageCleExterieure ne fonctionne que sur les membres créés et existants dans la base !");
            Instructions instructions = new Instructions
            {
                new InstructionDeleteMasse("cachemembre", new List<string>(), "prefix = '{1}' AND no_membre = {2}", new Field("prefix", prefix), new Field("no_membre", GetMembreNoMembre()))
            };
            // Removes every cachemembre row of this member for the given prefix in one mass delete
            // sent through the replicator, with the same store-number target.
            ctx.SendToReplicateur(instructions, this.RepPriorities, Constantes.JobTypes.Object, new string[] { this.GetFamilleClientNoMagasin().ToString() });
        }
        #endregion

        /// <summary>
        /// Suppression du client suivant les règles du RGPD
        /// </summary>
        public void AnonymisationRGPD(ContexteMetier ctx, bool quarantaine = true)
        {
            // Mail
            this.SetMembreMail("");
            // Nom/Prénom
            this.SetMembreNom("");
            // Name, first name and mail pass through the same setters as normal input, so they are
            // stored as empty strings.
            this.SetMembrePrenom("");
            // Remise à 0 de tous les numéros de téléphones
            this.SetMembreTel1("");
            this.SetMembreTel2("");
            // Réinitialise les diffusion
            this.RemoveListDiffustionAll();

            // Quarantine is optional here. Whichever branch runs, the changes are written by the
            // single Sauvegarde call at the end.
            if (quarantaine)
            {
                // Suppression du membre
                this.SetMembreQuarantaine(true);
            }
            // Sauvegarde
            this.Sauvegarde(ctx, false);
        }

        /// <summary>
        /// Supprime le client en le mettant en quarantaine et en supprimant ses donnée perso
        /// </summary>
        public void Delete(ContexteMetier ctx)
        {
            // Deletion here means anonymisation plus quarantine; this method sends no delete
            // instruction.
            this.AnonymisationRGPD(ctx, true);
        }

        #region Cle exterieur
        public void AddCleExterieur(string Prefix, string Cle)
        {
            // Both parts are lower-cased before comparison and storage, so keys that differ only
            // by case are one key. For example, ("ABC","X1") matches an existing ("abc","x1"), and
            // nothing is added.
            Prefix = Prefix.ToLower();
            Cle = Cle.ToLower();

            bool Trouver = false;


            // Works on the cachemembre tables loaded with the member and sends nothing to the
            // replicator, unlike AjoutCleExterieure.
            TClassTables TClassTables = _Membre.GetTables("cachemembre");
            // Recherche clé existante
            foreach (TClassTable TClassTable in TClassTables)
            {
                // Linear scan that stops at the first matching prefix and key pair.
                if ((string)TClassTable["prefix"] == Prefix &&
                    (string)TClassTable["cle"] == Cle)
                {
                    Trouver = true;
                    break;
                }
            }
            // Ajout si pas trouver
            if (!Trouver)
            {
                TClassTable TClassTable = TClassTables.AddNewClassTable();
                TClassTable["prefix"] = Prefix;
                TClassTable["cle"] = Cle;
            }
        }

        #endregion



        public List<long> IsExistBase(ContexteMetier ctx, ref bool doublon)
        {
            // Runs only for a member being created. For an existing member an empty list is
            // returned and doublon is left unchanged.
            if (!IsCreation())
            {
                return new List<long>();
            }

            // The user's filter is built against the same membre/familleclient join, and its SQL
            // condition is appended to every query below unless it is empty or just "()".
            UserFilterComponent fc = ctx.CreateFilter("");
            fc.FilterQuery("FROM membre as m LEFT JOIN familleclient as fc USING(no_familleclient)");
            string query = fc.SQLFilter;

            StringBuilder stringBuilder = new StringBuilder();
            // Up to three strong-match queries are joined with UNION, which also removes member
            // numbers repeated among them. A match is the same mail, or tel1 or tel2 found in
            // either phone column together with the same last name.
            if (GetMembreMail() != "")
            {
                stringBuilder.Append($"SELECT no_membre FROM membre as m LEFT JOIN familleclient as fc USING(no_familleclient) WHERE mail = '{GetMembreMail().SqlEscape()}'" + (query == "" || query == "()" ? "" : " and " + query));
            }
            if (GetMembreTel1() != "")
            {
                if (stringBuilder.Length > 0)
                {
                    stringBuilder.Append(" UNION ");
                }
                // The input name is lower-cased and passed through polaris_unaccent on the SQL
                // side before being compared with the stored nom.
                stringBuilder.Append($"SELECT no_membre FROM membre as m LEFT JOIN familleclient as fc USING(no_familleclient)  WHERE (tel1 = '{GetMembreTel1().SqlEscape()}' or tel2 = '{GetMembreTel1().SqlEscape()}') and nom = polaris_unaccent('{GetMembreNom().ToLower().SqlEscape()}')" + (query == "" || query == "()" ? "" : " and " + query));
            }
            if (GetMembreTel2() != "")
            {
                if (stringBuilder.Length > 0)
                {
                    stringBuilder.Append(" UNION ");
                }
                stringBuilder.Append($"SELECT no_membre FROM membre as m LEFT JOIN familleclient as fc USING(no_familleclient) WHERE (tel1 = '{GetMembreTel2().SqlEscape()}' or tel2 = '{GetMembreTel2().SqlEscape()}') and nom = polaris_unaccent('{GetMembreNom().ToLower().SqlEscape()}')" + (query == "" || query == "()" ? "" : " and " + query));
            }

            List<long> result = ctx.SqlList<long>(stringBuilder.ToString());
            // doublon is only ever set to true, and only from the strong matches. Because it is
            // passed by ref, the caller's initial value stays when nothing is found.
            if (result.Count > 0)
            {
                doublon = true;
            }
            // The weak match on first name, last name and postal code is added without UNION and
            // does not set doublon. The list can therefore hold a number twice: a member found
            // both by mail and by name gives, for example, [12, 12] with doublon true.
            if (GetMembrePrenom() != "")
            {
                stringBuilder = new StringBuilder();
                stringBuilder.Append(
                    $"SELECT m.no_membre FROM membre as m LEFT JOIN familleclient as fc USING(no_familleclient) LEFT JOIN adresses as a USING(no_adresses) WHERE prenom = polaris_unaccent('{GetMembrePrenom().ToLower().SqlEscape()}') and nom = polaris_unaccent('{GetMembreNom().ToLower().SqlEscape()}') and a.code_postal = '{GetAdressesCodePostal().SqlEscape()}'" + (query == "" || query == "()" ? "" : " and " + query)
                    );
                result.AddRange(ctx.SqlList<long>(stringBuilder.ToString()));
            }

            return result;
        }
        #region Fonction client doublon

        /// <summary>
        /// Réalise une vérification des client en doublon avec un indice de similaritée
        /// </summary>
        public static List<ClientDouble> RetourClientEnDoublon(ContexteMetier ContexteMetier, RechercheCorrespondance RechercheCorrespondance = RechercheCorrespondance.All)
        {
            // Création du retour
            List<ClientDouble> ListClientDouble = new List<ClientDouble>();
            List<long> nomembres = new List<long>();
            // Examines at most 1000 members, those with the oldest t_lastmaj first, given the
            // ascending ORDER BY.
            ContexteMetier.SQLReader("SELECT no_membre FROM membre ORDER BY t_lastmaj limit 1000", rs =>
            {
                nomembres.Add(rs.DataReader.GetInt64(0));
            });


            // Affichage de l'avancement
            ContexteMetier.ProgressTraitment.Stats.ClearSteps();
            ContexteMetier.ProgressTraitment.Stats.AddStep(new ProgressStep(LoadPack.Translate("Traitement en cours"), LoadPack.Translate("Recherche des clients en doublons"), true));
            // The progress step is sized to the number of members read.
            ContexteMetier.ProgressTraitment.Stats.ChangeToStep(0, nomembres.Count);


            // One ClientDouble is reused across members until it collects a candidate; only then
            // is it stored and replaced, so members without candidates leave no entry.
            ClientDouble ClientDouble = new ClientDouble();
            HashSet<long> clientenfusion = new HashSet<long>();
            foreach (long No_Membre in nomembres)
            {
                // A member already taken as a candidate of an earlier member is skipped and gets
                // no group of its own. Skipped members do not advance the progress counter.
                if (!clientenfusion.Contains(No_Membre))
                {
                    ClientDouble.No_Membre = No_Membre;
                    // The query from CreateQuery yields, for this member and the chosen
                    // RechercheCorrespondance, rows of candidate member number, score and maximum
                    // score.
                    ContexteMetier.SQLReader(CreateQuery(ContexteMetier, No_Membre, RechercheCorrespondance), rs =>
                    {
                        ClientIndice ClientIndice = new ClientIndice();
                        ClientIndice.No_Membre = rs.DataReader.GetInt64(0);
                        int indice = rs.DataReader.GetInt32(1);
                        int indicemax = rs.DataReader.GetInt32(2);

                        // Both values are converted to double before dividing; an integer division
                        // would turn a score of 3 out of 4 into 0 instead of 0.75.
                        ClientIndice.Indice = (double)indice / (double)indicemax;

                        // Only scores below 1 are kept: 3/4 = 0.75 is kept and 4/4 = 1.0 is
                        // dropped. A maximum of 0 gives Infinity or NaN, and both fail the test
                        // and are dropped.
                        if (ClientIndice.Indice < 1)
                        {
                            if (!clientenfusion.Contains(ClientIndice.No_Membre))
                            {
                                clientenfusion.Add(ClientIndice.No_Membre);
                            }
                            ClientDouble.MembreFusion.Add(ClientIndice);
                        }
                    });
                    ContexteMetier.ProgressTraitment.Stats.CurrentNbMade++;

                    // Si trouver
                    if (ClientDouble.MembreFusion.Count > 0)
                    {
                        ListClientDouble.Add(ClientDouble);
                        ClientDouble = new ClientDouble();
                    }
                }
            }

            // Full clients are loaded only for the groups found, after the scan, with one load for
            // each principal and each candidate.
            foreach (ClientDouble ClientDouble1 in ListClientDouble)
            {
                ClientDouble1.MetierClient = LoadFromClient(ContexteMetier, ClientDouble1.No_Membre);
                foreach (ClientIndice ClientIndice in ClientDouble1.MembreFusion)
                {
                    ClientIndice.MetierClient = LoadFromClient(ContexteMetier, ClientIndice.No_Membre);
                    // A pair is marked MembreNotDouble when membrenotdouble holds it in either
                    // direction. This code only sets the flag and never clears it.
                    ContexteMetier.SQLReader($"SELECT no_membre FROM membrenotdouble WHERE (no_membre = {ClientDouble1.No_Membre} AND no_membredouble = {ClientIndice.No_Membre}) OR (no_membre = {ClientIndice.No_Membre} AND no_membredouble = {ClientDouble1.No_Membre})", rs =>
                    {
                        ClientIndice.MembreNotDouble = true;
                    });
                }
            }
            return ListClientDouble;

        }

        #endregion
    }
}
