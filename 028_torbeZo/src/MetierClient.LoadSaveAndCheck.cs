/*
 * Implements the load, save and validation behaviour of a client record made of a family table
 * with a member child table and the member's cards. The private constructor attaches three event
 * handlers. The after-load handler fills the card list. The before-save handler captures the merge
 * and separation flags and stamps anniversary changes. The after-save handler, which runs before
 * commit, creates or updates cards, realigns or separates cards, and registers the postal code.
 * Static loaders build an instance and call Load with one filter for the family table and one for
 * the member table. ListCheckData returns numeric error codes, or in import mode rewrites bad
 * values with a "?!" prefix instead.
 */
using LoadResources;
using norroZo;
using RepCommon;
using RepGestionBase;
using RepMetier;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TemplateObjet;
using TemplateObjet.API;
using TemplateObjet.SystemCaches;
using static RepGestionBase.Replication.Instructions;

namespace torbeZo
{
    /// <summary>
    /// Objet regroupant les information d'un clien
    /// </summary>
    public partial class MetierClient : CMetier
    {
        /// <summary>
        /// Only controls whether ListCheckData writes log warnings in import mode; the "?!" marking
        /// of bad values happens whatever its value.
        /// </summary>
        public bool Warning { get; set; } = true;

        /// <summary>
        /// Force l'insertion dans la BDD lorsque c'est un _import.
        /// </summary>
        public bool ForceInsertionImport = true;

        /// <summary>
        /// Cards of the member, filled by the after-load handler or by ADDCarte; on insert it
        /// decides whether a default card is created or these cards are saved with the new member
        /// number.
        /// </summary>
        private List<MetierCarteClient> _ListMetierCarteClient = new List<MetierCarteClient>();

        /// <summary>
        /// Private so instances are obtained through CreateClient or the static Load methods, which
        /// all go through this constructor and its event wiring.
        /// </summary>
        private MetierClient()
            : base()
        {
            SetMembreChef(true);
            EvApresLoad += (sender, e) =>
            {//Chargement des cartes des membres.
                // Card numbers are read with a direct query on the member number, so the list
                // reflects the database state at load time.
                List<long> listcarte = e.ContexteMetier.SqlList<long>(string.Format("SELECT no_carte FROM carte WHERE no_membre = {0}", GetMembreNoMembre()));
                // Cleared first so a reload does not append duplicate cards to those from a
                // previous load.
                _ListMetierCarteClient.Clear();
                foreach (long l in listcarte)
                {
                    ADDCarte(MetierCarteClient.LoadFromCarteClient(e.ContexteMetier, l));
                }
            };
            // Locals captured by both the before-save and the after-save handlers, so the
            // after-save work uses the flags as they stood before the save ran.
            bool fusioncompte = false;
            bool annulationcompteunique = false;

            EvAvantSauvegarde += (sender, e) =>
            {
                fusioncompte = IsFusionAFaire;
                annulationcompteunique=IsAnnulationCompteUnique;
                
                // Only for an existing member. A change of day or month against a non-zero old
                // value stamps ModifAnniversaire, so the first entry of a birthday is not stamped.
                // Example: old jj1 12, new jj1 14 stamps; old jj1 0, new 14 does not.
                if (_Membre.IsPrimaryKey) //Modifiaction des dates de modif de l'anniveraire...
                {
                    // The old values are unboxed to short, so this expects jj1 and mm1 to have
                    // non-null previous values.
                    if ((GetMembreJJ1() != (short)_Membre.GetOldValue("jj1") && (short)_Membre.GetOldValue("jj1") != 0) || (GetMembreMM1() != (short)_Membre.GetOldValue("mm1") && (short)_Membre.GetOldValue("mm1") != 0))
                    {
                        ModifAnniversaire = DateTime.Now;
                    }
                }
            };

            EvApresSauvegardeAvantCommit += (sender, e) =>
            {
                // No primary key yet means the member was just inserted, and its cards must
                // receive the new member number.
                if (_Membre.IsPrimaryKey == false)
                {//Si Insert, on regarde s'il n'y a pas de la memeoire sur la carte a sauvgarder.
                    // With no card attached, a default card is built; no_typecarte is unboxed to
                    // Int64 here, which ListCheckData code 6 guards by requiring a card type or a
                    // card for new members.
                    if (_ListMetierCarteClient.Count == 0)
                    {

                        MetierCarteClient mcc = new MetierCarteClient();
                        mcc.SetCarteClientDateEmit(DateTime.Now);
                        mcc.SetCarteClientNoTypeCarte(e.ContexteMetier, (Int64)(_Membre["no_typecarte"]));
                        mcc.SetCarteClientNoMembre(_Membre.GetMagicField("no_membre"));
                        // Barcode and point count come from the family row fields set by
                        // SetCodeBarre and SetNPoint, and are copied only when present.
                        if (_FamilleClient["code_barre"] != null)
                        {
                            mcc.SetCode((string)_FamilleClient["code_barre"]);
                        }
                        if (_FamilleClient["n_point"] != null)
                        {
                            mcc.SetCarteClientNPoint((int)_FamilleClient["n_point"]);
                        }
                        // Saved with Reload false.
                        mcc.Sauvegarde(e.ContexteMetier, false); //Il faut que ce soit la troisième demande de codebarre.
                    }
                    else
                    {
                        foreach (MetierCarteClient mcc in _ListMetierCarteClient)
                        {
                            // Each preloaded card is attached to the newly assigned member number
                            // before being saved.
                            mcc.SetCarteClientNoMembre(_Membre.GetMagicField("no_membre"));
                            mcc.Sauvegarde(e.ContexteMetier, false); //Il faut que ce soit la troisième demande de codebarre.
                        }
                    }
                }
                else if (_Membre.IsPrimaryKey == true)
                {//Sinon en modif, on sauvegarde uniquement les champs dansle temporaire... 
                    // On update, a pending point count is written to the member's first card, the
                    // one returned by GetCarteNoCarte.
                    if (_FamilleClient["n_point"] != null)
                    {
                        MetierCarteClient mcc = MetierCarteClient.LoadFromCarteClient(e.ContexteMetier, GetCarteNoCarte());
                        mcc.SetCarteClientNPoint((int)_FamilleClient["n_point"]);
                        mcc.Sauvegarde(e.ContexteMetier, false); //Il faut que ce soit la troisième demande de codebarre.
                    }
                    //Si il y a fusion, on doit demander la recalcule pour toutes le famille.
                    if (fusioncompte)
                    {
                        // After a merge, every card of this member is reloaded and realigned.
                        List<long> listcarte = e.ContexteMetier.SqlList<long>(string.Format("SELECT no_carte FROM carte WHERE no_membre = {0}", GetMembreNoMembre()));
                        foreach (long l in listcarte)
                        {
                            MetierCarteClient mcc = MetierCarteClient.LoadFromCarteClient(e.ContexteMetier, l);
                            mcc.AlignementCarte(e.ContexteMetier);
                        }
                    }
                    //sortie des membres des comptes uniques
                    if (annulationcompteunique) // supprimer la fusion des comptes sur les membres de la famille spécifiés
                    {
                        // Separation works on the whole family: every card of every member sharing
                        // this family number is sent to the replicator as CompteSepare.
                        List<long> listcarte = e.ContexteMetier.SqlList<long>(string.Format("SELECT no_carte FROM carte LEFT JOIN membre USING(no_membre) WHERE no_familleclient = {0}", GetFamilleClientNoFamilleClient()));
                        foreach (long l in listcarte)
                        {
                            MetierCarteClient mcc = MetierCarteClient.LoadFromCarteClient(e.ContexteMetier, l);
                            mcc.SendToReplicateurHisCarte(e.ContexteMetier, MetierCarteClient.TypeModification.CompteSepare);
                        }
                    }
                }
                // Runs for inserts and updates alike, but only when both postal code and city are
                // non-empty and at least one of them was modified on the address table.
                if (GetAdressesCodePostal() != "" && GetAdressesVille() != "")
                {
                    if (_FamilleClient.GetTable("adresses").IsGetModificationChamp("code_postal") || _FamilleClient.GetTable("adresses").IsGetModificationChamp("ville"))
                    {
                        MetierClient.Localisation(e.ContexteMetier, GetAdressesVille(), GetAdressesCodePostal(), GetAdressesNoPays());
                    }
                }
            };
        }
        /// <summary>
        /// True only when an anniversary stamp exists and day or month still differ from a non-zero
        /// old value, the same test the before-save handler uses.
        /// </summary>
        public bool IsModificationAnniversaire
        {
            get
            {
                return this.ModifAnniversaire.HasValue && ((GetMembreJJ1() != (short)_Membre.GetOldValue("jj1") && (short)_Membre.GetOldValue("jj1") != 0)
                    || (GetMembreMM1() != (short)_Membre.GetOldValue("mm1") && (short)_Membre.GetOldValue("mm1") != 0));
            }
        }
        /// <summary>
        /// Delegates directly to the base save; the event handlers wired in the constructor carry
        /// the client-specific work.
        /// </summary>
        public override void Sauvegarde(ContexteMetier ContexteMetier, bool Reload = false)
        {
            base.Sauvegarde(ContexteMetier, Reload);
        }

        public void ADDCarte(MetierCarteClient MetierCarteClient)
        {
            _ListMetierCarteClient.Add(MetierCarteClient);
        }
        /// <summary>
        /// Returns the live list instance, so changes made by the caller affect which cards are
        /// saved.
        /// </summary>
        public List<MetierCarteClient> GetCartes()
        {
            return _ListMetierCarteClient;
        }

        /// <summary>
        /// Returns the no_membre of the first row in the membre table, or an empty string when that
        /// table has no rows.
        /// </summary>
        public override string RetourRef()
        {
            foreach (RepMetier.TClassTable c in _FamilleClient.GetTable("membre"))
            {
                return c["no_membre"].ToString();
            }
            return "";
        }

        /// <summary>
        /// Création des instructions de suppression pour le réplicateur.
        /// </summary>
        public override RepGestionBase.Replication.Instructions InstructionDelete(string No_Metier, TypeQuarantaine Quarantaine)
        {
            // Deletion is expressed as a single quarantine instruction on the membre table for the
            // given identifier.
            RepGestionBase.Replication.Instructions instructions = new RepGestionBase.Replication.Instructions();
            instructions.Add(new RepGestionBase.Replication.InstructionQuarantaine("membre", No_Metier, Quarantaine));
            return instructions;
        }
        /// <summary>
        /// Registers a city and postal code pair for a country, and does nothing unless the user
        /// parameter ParamsSauvCP is on.
        /// </summary>
        public static void Localisation(ContexteMetier ContexteMetier, String ville, String code_postal, long no_pays)
        {
            if (!ContexteMetier.UserParams.GetBool("ParamsSauvCP"))
                    return;
            
            // Values are escaped with AddSlash before being embedded in the lookup query.
            string sql = string.Format("SELECT no_code_postal, quarantaine FROM code_postal as cp WHERE code_poste ='{0}' AND ville='{1}' and no_pays = {2}", RepCommon.StringSQL.AddSlash(code_postal), RepCommon.StringSQL.AddSlash(ville), no_pays);
            long? no_code_postal = null;
            int? quarantaine = null;
            // If several rows match, each callback overwrites the locals, so the last row read
            // wins.
            ContexteMetier.SQLReader(sql,
                (data) =>
                {
                    no_code_postal = data.DataReader.GetInt64(0);
                    quarantaine = data.DataReader.GetInt32(1);
                });
            // No match means an unknown pair: an insert is queued with lowercased values,
            // coordinates of 0 and bureau false.
            if (no_code_postal == null)
            {
                RepGestionBase.Replication.InsInsertMagic insert = null;
                RepGestionBase.Replication.Fields champs = new RepGestionBase.Replication.Fields();
                champs.Add(new RepGestionBase.Replication.Field("code_poste", code_postal.ToLower()));
                champs.Add(new RepGestionBase.Replication.Field("ville", ville.ToLower()));
                champs.Add(new RepGestionBase.Replication.Field("lat", 0));
                champs.Add(new RepGestionBase.Replication.Field("lng", 0));
                champs.Add(new RepGestionBase.Replication.Field("bureau", false));
                champs.Add(new RepGestionBase.Replication.Field("no_pays", no_pays));
                insert = new RepGestionBase.Replication.InsInsertMagic("code_postal", champs);
                ContexteMetier.SendToReplicateur(insert, RepCommon.Constantes.RepPriorities.Tres_Haute, RepCommon.Constantes.JobTypes.Insert);
            }
            else if (quarantaine > 0)
            {
                RepGestionBase.Replication.InsUpdateMagic update = null;
                RepGestionBase.Replication.Fields champs = new RepGestionBase.Replication.Fields();
                champs.Add(new RepGestionBase.Replication.Field("quarantaine", 0));
                update = new RepGestionBase.Replication.InsUpdateMagic("code_postal", champs.ToArray(), no_code_postal);
                ContexteMetier.SendToReplicateur(update, RepCommon.Constantes.RepPriorities.Tres_Haute, RepCommon.Constantes.JobTypes.Insert);
            }
        }
        /// <summary>
        /// Codes 7, 9 and 12 listed here are never added by ListCheckData below.
        /// </summary>
        [ErreurAttribut(@"1 : Le nom n'est pas définie
                         2 : Date 1 incohérente
                         3 : Date 2 incohérente
                         4 : Date 3 incohérente
                         5 : l'email n'est pas correct
                         6 : le type de carte n'est pas défini
                         7 : [impossible] La famille client n'est pas définie
                         8 : La date de compte n'est pas renseigné
                         10 : le pays n'est pas défini
                         11 : Le magasin n'est pas défini
                         12 : (obsolète) le code barre n'est pas correct
                         13 : Le téléphone portable n'est pas correct
                         14 : Le Téléphone fixe n'est pas correct
                         15 : Le téléphone sur l'adresse n'est pas correct
                         16 : Le fax n'est pas correct
                         17 : Le code NAF est obligatoire pour les personnes morales (obsolète)
                         18 : Le SIRET est obligatoire pour les personnes morales (obsolète)
                         19 : Le Numéro TVA Intracommunautaire est obligatoire pour les personnes morales
                         20 : La raison sociale n'est pas saisie
                         21 : l'adresse est obligatoire pour les personnes morales
                         22 : Le code postal ou la ville sont obligatoires pour les personnes morales")]

        public override List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            // Codes are appended in check order, and code 18 can appear twice when both SIRET
            // checks fail.
            List<int> lret = new List<int>();

            // The empty name check applies only outside import mode.
            if (!ForceInsertionImport)
            {
                if (_Membre["nom"] == null || (string)_Membre["nom"] == "")
                {
                    lret.Add(1);
                }
            }

            // Each date triple is checked part by part, and a part equal to 0 counts as unset and
            // is never flagged; a year below MinYear, a month above MaxMonth or a day above MaxDay
            // raises the code for that triple.
            if ((GetMembreAA1() < MinYear && GetMembreAA1() != 0) || (GetMembreMM1() > MaxMonth && GetMembreMM1() != 0) || (GetMembreJJ1() > MaxDay && GetMembreJJ1() != 0))
            {
                lret.Add(2);
            }
            if ((GetMembreAA2() < MinYear && GetMembreAA2() != 0) || (GetMembreMM2() > MaxMonth && GetMembreMM2() != 0) || (GetMembreJJ2() > MaxDay && GetMembreJJ2() != 0))
            {
                lret.Add(3);
            }
            if ((GetMembreAA3() < MinYear && GetMembreAA3() != 0) || (GetMembreMM3() > MaxMonth && GetMembreMM3() != 0) || (GetMembreJJ3() > MaxDay && GetMembreJJ3() != 0))
            {
                lret.Add(4);
            }
            if (ForceInsertionImport)
            {
                // In import mode an invalid mail is logged and prefixed with "?!". The IndexOf
                // test keeps a second call from prefixing it again: "abc" becomes "?!abc", then
                // stays "?!abc".
                if (GetMembreMail() != "" && !FormatString.IsMail(GetMembreMail()) && GetMembreMail().IndexOf("?!") < 0)
                {
                    if (Warning)
                    {
                        ContexteMetier.Logs.Warning(LoadPack.StringFormat("L'e-mail n'est pas correct {0}"), GetMembreMail());
                    }
                    SetMembreMail("?!" + GetMembreMail());
                }
            }
            else
            {
                if (GetMembreMail() != "" && !FormatString.IsMail(GetMembreMail()))
                {
                    lret.Add(5);
                }
            }
            // contrôle des pays
            if (_FamilleClient.GetTable("adresses")["no_pays"] == null)
            {
                lret.Add(10);
            }
            else
            {
                MetierPays mp = MetierPays.LoadFromPays(ContexteMetier, _FamilleClient.GetTable("adresses")["no_pays"].ToString());
                // on échange les tel fixe et portable s'il faut
                String TelMobile = GetMembreTel1();
                String TelFixe = GetMembreTel2();
                // tel1 is validated with the flag true and tel2 with false. A tel1 that passes the
                // false test but fails the true test is moved to tel2, and tel2 moves into tel1.
                if (TelMobile != "" && FormatString.IsPhone(TelMobile, ContexteMetier.UserParams, mp.GetNoPays(), false) && !FormatString.IsPhone(TelMobile, ContexteMetier.UserParams, mp.GetNoPays(), true))
                {
                    SetMembreTel2(TelMobile);
                    SetMembreTel1(TelFixe);
                }
                // A tel2 that passes both tests while the original tel1 fails the true test is
                // also swapped into tel1. When both conditions hold, both write the same swapped
                // result.
                if (TelFixe != "" && FormatString.IsPhone(TelFixe, ContexteMetier.UserParams, mp.GetNoPays(), false) && FormatString.IsPhone(TelFixe, ContexteMetier.UserParams, mp.GetNoPays(), true) && !FormatString.IsPhone(TelMobile, ContexteMetier.UserParams, mp.GetNoPays(), true))
                {
                    SetMembreTel1(TelFixe);
                    SetMembreTel2(TelMobile);
                }
                // Import mode marks each invalid number with "?!" and counts it. If any were
                // marked, the whole record is logged once through ToString.
                if (ForceInsertionImport)
                {
                    int err = 0;
                    if (!FormatString.IsPhone(GetMembreTel1(), ContexteMetier.UserParams, mp.GetNoPays(), true))
                    {
                        if (Warning)
                        {
                            ContexteMetier.Logs.Warning(LoadPack.StringFormat("Le téléphone portable n'est pas correct {0}"), GetMembreTel1());
                        }
                        SetMembreTel1("?!" + GetMembreTel1());
                        err++;
                    }
                    if (!FormatString.IsPhone(GetMembreTel2(), ContexteMetier.UserParams, mp.GetNoPays(), false))
                    {
                        if (Warning)
                        {
                            ContexteMetier.Logs.Warning(LoadPack.StringFormat("Le Téléphone fixe n'est pas correct {0}"), GetMembreTel2());
                        }
                        SetMembreTel2("?!" + GetMembreTel2());
                        err++;
                    }
                    if (!FormatString.IsPhone(GetAdressesTel1(), ContexteMetier.UserParams, mp.GetNoPays(), false))
                    {
                        if (Warning)
                        {
                            ContexteMetier.Logs.Warning(LoadPack.StringFormat("Le téléphone de l'adresse n'est pas correct {0}"), GetAdressesTel1());
                        }
                        SetAdressesTel1("?!" + GetAdressesTel1());
                        err++;
                    }
                    if (!FormatString.IsPhone(GetAdressesFax(), ContexteMetier.UserParams, mp.GetNoPays(), false))
                    {
                        if (Warning)
                        {
                            ContexteMetier.Logs.Warning(LoadPack.StringFormat("Le Fax l'adresse n'est pas correct {0}"), GetAdressesFax());
                        }
                        SetAdressesFax("?!" + GetAdressesFax());
                        err++;
                    }
                    if (err > 0)
                    {
                        if (Warning)
                        {
                            ContexteMetier.Logs.Warning(this.ToString());
                        }
                    }

                }
                else
                {
                    // For web input, an invalid number is reported only when the member is new or
                    // that specific field was modified, so untouched bad data on existing records
                    // does not block a save.
                    if (isWeb)
                    {
                        if (FormatString.IsPhone(GetMembreTel1(), ContexteMetier.UserParams, mp.GetNoPays(), true) == false)
                        {
                            if (_Membre.IsCreation || _Membre.IsGetModificationChamp("tel1"))
                            {
                                lret.Add(13);
                            }
                        }
                        if (FormatString.IsPhone(GetMembreTel2(), ContexteMetier.UserParams, mp.GetNoPays(), false) == false)
                        {
                            if (_Membre.IsCreation || _Membre.IsGetModificationChamp("tel2"))
                            {
                                lret.Add(14);
                            }
                        }
                        if (FormatString.IsPhone(GetAdressesTel1(), ContexteMetier.UserParams, mp.GetNoPays(), false) == false)
                        {
                            if (_Membre.IsCreation || _FamilleClient.GetTable("adresses").IsGetModificationChamp("tel1"))
                            {
                                lret.Add(15);
                            }
                        }
                        if (FormatString.IsPhone(GetAdressesFax(), ContexteMetier.UserParams, mp.GetNoPays(), false) == false)
                        {
                            if (_Membre.IsCreation || _FamilleClient.GetTable("adresses").IsGetModificationChamp("fax"))
                            {
                                lret.Add(16);
                            }
                        }
                    }
                    else
                    {
                        // This branch runs only when isWeb is false, so the first term of each
                        // condition holds and every invalid number is reported.
                        if (!FormatString.IsPhone(GetMembreTel1(), ContexteMetier.UserParams, mp.GetNoPays(), true))
                        {
                            if (!isWeb ||
                                this._Membre.IsCreation ||
                                !this._Membre.IsGetModificationChamp("tel1"))
                                lret.Add(13);
                        }
                        if (!FormatString.IsPhone(GetMembreTel2(), ContexteMetier.UserParams, mp.GetNoPays(), false))
                        {
                            if (!isWeb ||
                                this._Membre.IsCreation ||
                                !this._Membre.IsGetModificationChamp("tel2"))
                                lret.Add(14);
                        }
                        if (!FormatString.IsPhone(GetAdressesTel1(), ContexteMetier.UserParams, mp.GetNoPays(), false))
                        {
                            if (!isWeb ||
                                this._Membre.IsCreation ||
                                !this._FamilleClient.GetTable("adresses").IsGetModificationChamp("tel1"))
                                lret.Add(15);
                        }
                        if (!FormatString.IsPhone(GetAdressesFax(), ContexteMetier.UserParams, mp.GetNoPays(), false))
                        {
                            if (!isWeb ||
                                this._Membre.IsCreation ||
                                !this._FamilleClient.GetTable("adresses").IsGetModificationChamp("fax"))
                                lret.Add(16);
                        }
                    }
                }
                // A member being inserted needs either a card type or at least one attached card,
                // because the after-save handler unboxes no_typecarte when it creates a default
                // card.
                if (_Membre.IsPrimaryKey == false && _Membre["no_typecarte"] == null && _ListMetierCarteClient.Count == 0)
                {
                    lret.Add(6);
                }

            }
            if (_FamilleClient["no_magasin"] == null)
            {
                lret.Add(11);
            }

            // The legal entity checks run outside import mode, for a family typed PersonneMorale
            // or for any member with a non-blank company name.
            if (!ForceInsertionImport)
            {
                if (this.GetFamilleClientTypeClient() == TypeClient.PersonneMorale || (GetMembreRaisonSocial() != null && GetMembreRaisonSocial().Trim() != ""))
                {
                    if (this.GetAdressesAdresse1() == "")
                    {
                        lret.Add(21);// adresse obligatoire
                    }
                    if (this.GetAdressesCodePostal() == "" || this.GetAdressesVille() == "")
                    {
                        lret.Add(22);// code postal obligatoire
                    }

                    // The NAF, VAT and SIRET format checks run only when the address country id
                    // equals this constant.
                    bool IsFrance = GetAdressesNoPays() == 1949696L;
                    if (IsFrance)
                    {
                        // France			
                        if (GetMembreNAF() != null && GetMembreNAF() != "" && !Regex.IsMatch(GetMembreNAF(), @"^[0-9]{4}[a-zA-Z]{1}$"))
                        {//error code NAF
                            lret.Add(17);
                        }
                        // The VAT number must be two letters followed by at least three digits,
                        // for example "AB123"; an empty value is accepted.
                        if (GetMembreTVAIntra() != null && GetMembreTVAIntra() != "" && !Regex.IsMatch(GetMembreTVAIntra(), @"^[a-zA-Z]{2}[0-9]{3,}$"))
                        {
                            lret.Add(19);
                        }
                        if (GetMembreSIRET() != "" && GetMembreSIRET() != null)
                        {
                            // The SIRET must be three groups of three digits, each optionally
                            // separated by one space, and it must also appear inside the VAT
                            // number; each failure adds 18.
                            if (!Regex.IsMatch(GetMembreSIRET(), @"^[0-9]{3}[ ]{0,1}[0-9]{3}[ ]{0,1}[0-9]{3}$"))
                            {
                                lret.Add(18);
                            }
                            if (!(GetMembreTVAIntra() ?? "").Contains(GetMembreSIRET()))
                            {
                                lret.Add(18);
                            }
                        }
                    }
                    if (GetMembreRaisonSocial() == "" || GetMembreRaisonSocial() == null)
                    {
                        lret.Add(20);// raison sociale obligatoire
                    }
                }
            }

            // A non-zero starting balance requires its date. SetCompteDepart fills that date
            // whenever the balance changes.
            if (_Membre["comptedepart"] != null && (decimal)_Membre["comptedepart"] != 0m && _Membre["datecomptedepart"] == null)
            {
                lret.Add(8);
            }
            return lret;
        }

        /// <summary>
        /// Builds the family table as the single root, read mode, with UI or standard write mode
        /// chosen by IsTypeInsWriteUI. It caches the membre child table in _Membre, which every
        /// getter and setter uses.
        /// </summary>
        protected override RepMetier.TClassTable[] NewClass(RepMetier.TClassTable Parent, CMetier.ContexteCMetier ContexteCMetier)
        {
            _FamilleClient = new RepMetier.TClassTable(Parent, new Ref_FamilleCLient(TypeRW.Read, IsTypeInsWriteUI ? TypeInsWrite.MetierUI : TypeInsWrite.Metier), ContexteCMetier);
            _Membre = _FamilleClient.GetTable("membre");
            return new RepMetier.TClassTable[] { _FamilleClient };
        }

        /// <summary>
        /// Loads the family that contains the given member and restricts the member table to that
        /// member alone.
        /// </summary>
        public static MetierClient LoadFromClient(ContexteMetier Contexte, Int64 No_Membre, List<PluginMetier> PluginMetiers = null)
        {
            MetierClient mc = new MetierClient();
            mc.Load(Contexte, 
                new RepMetier.ChampWhere("familleclient", string.Format("familleclient.no_familleclient IN(SELECT no_familleclient FROM membre WHERE no_membre = {0})", No_Membre)),
                new RepMetier.ChampWhere("membre", string.Format("membre.no_membre = {0}", No_Membre)));
            return mc;
        }

        /// <summary>
        /// Loads a family by its number and restricts the member table to rows with chef true.
        /// </summary>
        public static MetierClient LoadChefFromFamille(ContexteMetier Contexte, Int64 No_Famille, List<PluginMetier> PluginMetiers = null)
        {
            MetierClient mc = new MetierClient();
            mc.Load(Contexte,
                new RepMetier.ChampWhere("familleclient", string.Format("familleclient.no_familleclient = {0}", No_Famille)),
                new RepMetier.ChampWhere("membre", string.Format("membre.chef = true")));
            return mc;
        }

        /// <summary>
        /// The mail is trimmed and lowercased before matching. When includeQuarantaine is false,
        /// the member filter also requires quarantaine 0, but the family filter does not.
        /// </summary>
        public static MetierClient LoadMail(ContexteMetier Contexte, string Mail, List<PluginMetier> PluginMetiers  = null, bool includeQuarantaine = true)
        {
            MetierClient mc = new MetierClient();
            Mail = Mail.Trim().ToLower().Replace("'", "''");
            mc.Load(Contexte,
                new RepMetier.ChampWhere("familleclient", string.Format("familleclient.no_familleclient IN(SELECT no_familleclient FROM membre WHERE mail = '{0}')", Mail.Trim().ToLower().SqlEscape())),
                new RepMetier.ChampWhere("membre", string.Format( includeQuarantaine ?
                 "membre.mail = '{0}'" : "membre.mail = '{0}' AND membre.quarantaine = 0", Mail.Trim().ToLower().SqlEscape())));
            return mc;
        }
        /// <summary>
        /// Matches through cachemembre on both prefix and key, each trimmed and escaped, for the
        /// family and for the member.
        /// </summary>
        public static MetierClient LoadCleExterne(ContexteMetier Contexte, string Prefix, string CodeExterne, List<PluginMetier> PluginMetiers = null)
        {
            MetierClient mc = new MetierClient();
            mc.Load(Contexte,
                new RepMetier.ChampWhere("familleclient", string.Format("familleclient.no_familleclient IN(SELECT no_familleclient FROM membre LEFT JOIN cachemembre ON (cachemembre.no_membre = membre.no_membre) WHERE cachemembre.prefix = '{0}' AND cachemembre.cle = '{1}')", Prefix.Trim().SqlEscape(), CodeExterne.Trim().SqlEscape())),
                new RepMetier.ChampWhere("membre", string.Format("membre.no_membre IN(SELECT no_membre FROM cachemembre WHERE cachemembre.prefix = '{0}' AND cachemembre.cle = '{1}')", Prefix.Trim().SqlEscape(), CodeExterne.Trim().SqlEscape())));
            return mc;
        }
        /// <summary>
        /// Trims, strips leading zeros and lowercases the code, the same zero stripping
        /// SetCodeBarre applies, so "00123" finds a card code stored as "123".
        /// </summary>
        public static MetierClient LoadCode(ContexteMetier Contexte, string Code, List<PluginMetier> PluginMetiers = null)
        {
            MetierClient mc = new MetierClient();
            Code = Code.Trim().TrimStart('0').ToLower().SqlEscape();
            mc.Load(Contexte,
                new RepMetier.ChampWhere("familleclient", string.Format("familleclient.no_familleclient IN(SELECT no_familleclient FROM membre LEFT JOIN carte USING(no_membre) LEFT JOIN codecarte USING (no_carte) LEFT JOIN code USING(no_code) WHERE code = '{0}')", Code)),
                new RepMetier.ChampWhere("membre", string.Format("membre.no_membre IN(SELECT no_membre FROM membre LEFT JOIN carte USING(no_membre) LEFT JOIN codecarte USING (no_carte) LEFT JOIN code USING(no_code) WHERE code = '{0}')", Code)));
            return mc;
        }

        /// <summary>
        /// Crée un compte client avec des valeur par défaut (magasin, compte, sexe...)
        /// </summary>
        public static MetierClient CreateClient(ContexteMetier ctx)
        {
            MetierClient mc = new MetierClient();
            Creation(mc, ctx);
            return mc;
        }

        private static void Creation(MetierClient metierclient,ContexteMetier ctx)
        {
            metierclient.SetMembreIdent(ctx.UserParams.GetString("IdentDefaut"));
            metierclient.SetMembreSexe((Sexe)ctx.UserParams.GetValue("SexeDefaut"));
            metierclient.SetFamilleClientTypeCompte((TypeCompte)ctx.UserParams.GetValue("TypeCompteDefaut"));
        }

        #region Setter


        /// <summary>
        /// Trim is called on the argument, so null must not be passed. A non-blank name makes the
        /// family PersonneMorale. A blank name turns a PersonneMorale family back into Particulier
        /// and leaves other types unchanged.
        /// </summary>
        public void SetMembreRaisonSocial(string RaisonSocial)
        {
            _Membre["raisonsociale"] = RaisonSocial.Trim();
            if (GetMembreRaisonSocial() != "" && GetMembreRaisonSocial() != null)
            {
                SetFamilleClientTypeClient(TypeClient.PersonneMorale);
            }
            else
            {
                // si pas de raison social
                if (this.GetFamilleClientTypeClient() == TypeClient.PersonneMorale)
                {
                    SetFamilleClientTypeClient(TypeClient.Particulier);
                }
            }
        }

        /// <summary>
        /// The NAF, SIRET and VAT setters store uppercase values, which the letter parts of the
        /// ListCheckData patterns accept; none of them accepts null.
        /// </summary>
        public void SetMembreNAF(String NAF)
        {
            _Membre["code_naf"] = NAF.ToUpper();
        }

        public void SetMembreSIRET(String SIRET)
        {
            _Membre["siret"] = SIRET.ToUpper();
        }

        public void SetMembreTVAIntra(String TVAIntra)
        {
            _Membre["tva_intra"] = TVAIntra.ToUpper();
        }

        /// <summary>
        /// The setter is internal; the before-save handler uses it to stamp the time of an
        /// anniversary change.
        /// </summary>
        public DateTime? ModifAnniversaire
        {
            get { return (DateTime?)_Membre["modifanniversaire"]; }
            internal set { _Membre["modifanniversaire"] = value; }

        }
        public string RCS
        {
            get
            {
                // Returns null when no value is stored; the setter trims and lowercases, and
                // throws on null.
                return _Membre["rcs"]?.ToString();
            }
            set
            {
                _Membre["rcs"] = value.Trim().ToLower(); 
            }
        }
        public void SetDateCompteDepart(DateTime? datecomptedepart)
        {
            _Membre["datecomptedepart"] = datecomptedepart;
        }

        /// <summary>
        /// Any change of value resets the starting date to the date part of now minus one month.
        /// For example, a change made on 15 March records 15 February at midnight. Setting the same
        /// value keeps the existing date.
        /// </summary>
        public void SetCompteDepart(decimal? comptedepart)
        {
            decimal? oldcompte = (decimal?)_Membre["comptedepart"];
            if (oldcompte != comptedepart)
            {
                DateTime datecompte = DateTime.Now;
                datecompte = datecompte.AddMonths(-1);
                SetDateCompteDepart(datecompte.Date);
            }
            _Membre["comptedepart"] = comptedepart;
        }

        public void SetCodeBarre(string code_barre)
        {
            // Null stays null. Otherwise the code is trimmed and leading zeros removed: " 00123"
            // becomes "123", and "000" becomes an empty string.
            _FamilleClient["code_barre"] = code_barre?.Trim().TrimStart('0');
        }
        public void SetNPoint(int n_point)
        {
            _FamilleClient["n_point"] = n_point;
        }

        public void SetNoTypeCarte(Int64? no_typecarte)
        {
            _Membre["no_typecarte"] = no_typecarte;
        }
        public void SetMembreMotDePasse(string MotDePasse)
        {
            _Membre["motdepasse"] = MotDePasse;
        }
        #endregion

        #region Getter
        public string GetMembreRaisonSocial()
        {
            return (string)_Membre["raisonsociale"];
        }
        public string GetMembreNAF()
        {
            return (string)_Membre["code_naf"];
        }

        public string GetMembreSIRET()
        {
            return (string)_Membre["siret"];
        }

        public string GetMembreTVAIntra()
        {
            return (string)_Membre["tva_intra"];
        }

        public DateTime? GetDateCompteDepart()
        {
            return (DateTime?)_Membre["datecomptedepart"];
        }

        public decimal? GetCompteDepart()
        {
            return (decimal?)_Membre["comptedepart"];
        }
        public Int64 GetCarteNoCarte()
        {
            // Reads no_carte from the first carte row under the membre table; the after-save
            // update path relies on it to pick the card that receives the point count.
            return (Int64)_FamilleClient.GetTable("membre").GetTables("carte")[0]["no_carte"];
        }
        public Int64? GetMembreNoMembre()
        {
            return (Int64?)_Membre["no_membre"];
        }
        public Int64? GetFamilleClientNoFamilleClient()
        {
            return (Int64?)_FamilleClient["no_familleclient"];
        }
        public string GetMembreIdent()
        {
            return (string)(_Membre["ident"]);
        }
        public string GetMembreNom()
        {
            return (string)(_Membre["nom"]);
        }
        public string GetMembrePrenom()
        {
            return (string)(_Membre["prenom"]);
        }
        public string GetMembreTel2()
        {
            return (string)(_Membre["tel2"]);
        }
        public string GetMembreTel1()
        {
            return (string)(_Membre["tel1"]);
        }
        public string GetMembreMail()
        {
            return (string)(_Membre["mail"]);
        }

        /// <summary>
        /// Reports whether the member belongs to the TicketParMail distribution list.
        /// </summary>
        public bool GetMembreOkMail()
        {
            return IsListeDiffusion(TicketParMail);
        }

        /// <summary>
        /// The JJ getters unbox to Int16, so the field must hold a short and not null.
        /// </summary>
        public Int16 GetMembreJJ1()
        {
            return (Int16)_Membre["jj1"];
        }

        public Int16 GetMembreJJ2()
        {
            return (Int16)_Membre["jj2"];
        }

        public Int16 GetMembreJJ3()
        {
            return (Int16)_Membre["jj3"];
        }

        #endregion
    }
}
