namespace torbeZo
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Text;
    using Filters;
    using LoadResources;
    using norroZo;
    using RepCommon;
    using RepGestionBase;
    using RepGestionSQL;
    using RepMetier;
    using TemplateObjet;
    using TemplateObjet.API;
    using WebServiceCore;

    /// <summary>
    /// Business object for one 'membre' row. ListCheckData returns error codes, or in import mode
    /// prefixes bad e-mail and phone values with "?!" and logs a warning. The loyalty card is
    /// written in the same transaction as the member, and the mailing-list links are child rows of
    /// the member.
    /// </summary>
    public class MetierMembre : CMetier
    {
        private TClassTable _Membre;

        /// <summary>
        /// Public flag that is not read anywhere in this class.
        /// </summary>
        public bool ImportFidelisa;

        /// <summary>
        /// When true (the default), ListCheckData flags bad e-mail and phone values with "?!"
        /// instead of returning errors 5, 13 and 14, so an imported row still saves.
        /// </summary>
        public bool ForceInsertionImport = true;

        /// <summary>
        /// Turns off only the warning logs written when a value is flagged. The "?!" prefixes are
        /// still applied.
        /// </summary>
        public bool Warning { set; get; } = true;
        /// <summary>
        /// Metier 'membre'
        /// </summary>
        private MetierMembre()
        {
            EvApresSauvegarde += (object sender, ContexteMetierNoReturnsEventArgs e) =>
            {
                if (_Membre.IsPrimaryKey)
                {
                    // A birthday counts as changed only if the old day or month was non-zero.
                    // Filling in a birthday that was unknown (0) does not set ModifAnniversaire.
                    if (((GetMembreJJ1() != (short)_Membre.GetOldValue("jj1") && (short)_Membre.GetOldValue("jj1") != 0) ||
                         (GetMembreMM1() != (short)_Membre.GetOldValue("mm1") && (short)_Membre.GetOldValue("mm1") != 0)))
                    {
                        this.ModifAnniversaire = DateTime.Now;
                    }
                }
            };

            EvApresSauvegardeAvantCommit += (object sender, ContexteMetierNoReturnsEnTransactionEventArgs e) =>
            {
                // A new member gets a card once, before commit, so it goes into the same
                // transaction. The card needs the member number from GetMagicField, so this must
                // run after the member row is written.
                if (!_Membre.IsPrimaryKey && mcc == null)
                {
                    mcc = new MetierCarteClient();
                    mcc.SetCarteClientDateEmit(DateTime.Now);
                    mcc.SetCarteClientNoTypeCarte(e.ContexteMetier, (long)_Membre["no_typecarte"]);
                    mcc.SetCarteClientNoMembre(_Membre.GetMagicField("no_membre"));
                    mcc.Sauvegarde(e.ContexteMetier);
                }
                // Also runs for existing members that have a card attached. It copies the member's
                // current card type and member number onto the card and saves it again.
                if (mcc != null)
                {
                    mcc.SetCarteClientNoTypeCarte(e.ContexteMetier, (long)_Membre["no_typecarte"]);
                    mcc.SetCarteClientNoMembre(_Membre.GetMagicField("no_membre"));
                    mcc.Sauvegarde(e.ContexteMetier);
                }
            };
        }

        /// <summary>
        /// Création de la classe mère de l'objet ainsi que la classe des tables liées à l'objet.
        /// </summary>
        /// <param name="Parent">TClassParent : Classe de type TClassTableParent qui est ne classe sans implémentation utilisée pour la généricité.</param>
        /// <param name="ContexteCMetier">CMetier.ContexteCMetier : Classe permettant d'obtenir des informations utile du context selon le type de projet.</param>
        /// <returns>retourne un tableau de TClassTable qui sont les tables liées à l'objet.</returns>
        protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
        {
            // 'membre' is the only table class built here. Child tables such as 'clidiffusionlien'
            // are reached through _Membre.GetTables.
            _Membre = new TClassTable(Parent, new MetierClient.Ref_Membre(TypeRW.READ_AND_WRITE, TypeInsWrite.AUTO), ContexteCMetier);

            return new TClassTable[] { _Membre };
        }

        public override void Sauvegarde(ContexteMetier ContexteMetier, bool Reload = false)
        {
            base.Sauvegarde(ContexteMetier, Reload);
        }

        /// <summary>
        /// Contrôle les données avant de la sauvegarder
        /// </summary>
        /// <param name="ContexteCMetier">ContexteCMetier : Le context métier les informations (selon le type de projet)</param>
        /// <returns>retourn une liste d'entier contenant le numéro d'erreur, null si rien à signaler</returns>
        [ErreurAttribut("1 : Le nom n'est pas définie\r\n" +
                        "                         2 : Date 1 incohérente\r\n" +
                        "                         3 : Date 2 incohérente\r\n" +
                        "                         4 : Date 3 incohérente\r\n" +
                        "                         5 : l'email n'est pas correct\r\n" +
                        "                         6 : le type de carte n'est pas défini\r\n" +
                        "                         7 : La famille client n'est pas définie\r\n" +
                        "                         8 : La date de compte n'est pas renseigné \r\n" +
                        "                         13 : Le téléphone portable n'est pas correct\r\n" +
                        "                         14 : Le Téléphone fixe n'est pas correct")]
        public override List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            List<int> retour = new List<int>();

            // Error 1 covers both a null and an empty name.
            if (_Membre["nom"] == null || (string)_Membre["nom"] == "")
                retour.Add(1);

            // A zero day, month or year means that part is unknown and is not checked. Otherwise a
            // year before 1850, a month above 12 or a day above 31 gives error 2. Day 31 in a
            // 30-day month passes.
            if (GetMembreAA1() < 1850 && GetMembreAA1() != 0 || GetMembreMM1() > 12 && GetMembreMM1() != 0 || GetMembreJJ1() > 31 && GetMembreJJ1() != 0)
                retour.Add(2);

            if (GetMembreAA2() < 1850 && GetMembreAA2() != 0 || GetMembreMM2() > 12 && GetMembreMM2() != 0 || GetMembreJJ2() > 31 && GetMembreJJ2() != 0)
                retour.Add(3);

            if (GetMembreAA3() < 1850 && GetMembreAA3() != 0 || GetMembreMM3() > 12 && GetMembreMM3() != 0 || GetMembreJJ3() > 31 && GetMembreJJ3() != 0)
                retour.Add(4);

            if (ForceInsertionImport)
            {
                // The IndexOf test keeps an e-mail that is already flagged from being prefixed
                // again. For example, "x@" becomes "?!x@" once and then stays that way on later
                // checks.
                if (this.GetMembreMail() != "" && !FormatString.IsMail(this.GetMembreMail()) && this.GetMembreMail().IndexOf("?!") < 0)
                {
                    if(this.Warning)
                        ContexteMetier.Logs.Warning(LoadPack.StringFormat("L'e-mail n'est pas correct {0}"), this.GetMembreMail());
                    // SetMembreMail trims and lowercases, so the stored value is "?!" plus the
                    // normalised address.
                    this.SetMembreMail("?!" + this.GetMembreMail());
                }
            }
            else
            {
                // The e-mail is optional: an empty address never gives error 5.
                if (this.GetMembreMail() != "" && !FormatString.IsMail(this.GetMembreMail()))
                retour.Add(5);
            }


            // A card type is required only for a new member, because the card is created from it
            // on first save.
            if (!_Membre.IsPrimaryKey && _Membre["no_typecarte"] == null)
                retour.Add(6);

            if (_Membre["no_familleclient"] == null)
                retour.Add(7);
            else
            {
                // Phone numbers are validated against the country of the family's head member's
                // address, not the member's own address.
                MetierClient chef = MetierClient.LoadChefFromFamille(ContexteMetier, (long)_Membre["no_familleclient"]);
                MetierPays pays = MetierPays.LoadFromPays(ContexteMetier, chef.GetAdressesNoPays().ToString());
                string telfixe = GetMembreTel1();
                string telportable = GetMembreTel2();
                // tel1 is checked as a mobile number and tel2 as a landline (last IsPhone argument
                // true for tel1, false for tel2). If tel1 holds a valid landline that is not a
                // mobile, the two fields are swapped. Both locals keep the values read before the
                // swap.
                if (telfixe != "" && FormatString.IsPhone(telfixe, ContexteMetier.UserParams, pays.GetNoPays(), false) &&
                    !FormatString.IsPhone(telfixe, ContexteMetier.UserParams, pays.GetNoPays(), true))
                {
                    this.SetMembreTel2(telfixe);
                    this.SetMembreTel1(telportable);
                }
                // If tel2 holds a mobile number and tel1 does not, the mobile number is put into
                // tel1 and the old tel1 value into tel2.
                if (telportable != "" && FormatString.IsPhone(telportable, ContexteMetier.UserParams, pays.GetNoPays(), false) &&
                    FormatString.IsPhone(telportable, ContexteMetier.UserParams, pays.GetNoPays(), true) && !FormatString.IsPhone(telfixe, ContexteMetier.UserParams, pays.GetNoPays(), true))
                {
                    this.SetMembreTel1(telportable);
                    this.SetMembreTel2(telfixe);
                }

                // The checks below read the fields again, so they see any swap made above.
                if (ForceInsertionImport)
                {
				    // nb counts the flagged phone numbers but is not returned.
				    int nb = 0;
                    if (!FormatString.IsPhone(this.GetMembreTel1(), ContexteMetier.UserParams, pays.GetNoPays(), true))
                    {
                        if(this.Warning)
                            ContexteMetier.Logs.Warning(LoadPack.StringFormat("Le téléphone portable n'est pas correct {0}"), this.GetMembreTel1());
                        this.SetMembreTel1("?!" + GetMembreTel1());
						nb++;
                    }
                    if (!FormatString.IsPhone(this.GetMembreTel2(), ContexteMetier.UserParams, pays.GetNoPays(), false))
                    {
                        if(this.Warning)
                            ContexteMetier.Logs.Warning(LoadPack.StringFormat("Le Téléphone fixe n'est pas correct {0}"), this.GetMembreTel2());
                        this.SetMembreTel2("?!" + GetMembreTel2());
						nb++;
                    }
                }
                else
                {
                    if (!FormatString.IsPhone(this.GetMembreTel1(), ContexteMetier.UserParams, pays.GetNoPays(), true))
                        retour.Add(13);
                    if (!FormatString.IsPhone(this.GetMembreTel2(), ContexteMetier.UserParams, pays.GetNoPays(), false))
                        retour.Add(14);
                }
            }

            // A non-zero starting balance needs a date (error 8). A null or 0 balance needs none.
            if (_Membre["comptedepart"] != null && ((decimal)_Membre["comptedepart"] != 0.0M) && _Membre["datecomptedepart"] == null)
                retour.Add(8);

            // An empty list means the data passed all checks. The method never returns null.
            return retour;
        }

        public DateTime? ModifAnniversaire
        {
            internal set => _Membre["modifanniversaire"] = value;
            get => (DateTime?)_Membre["modifanniversaire"];
        }

        public bool IsModificationAnniversaire
        {
            // True only when ModifAnniversaire is set and the day or month now differs from a
            // non-zero stored value. This uses the same rule as the after-save handler.
            get => ModifAnniversaire != null && ((GetMembreJJ1() != (short)_Membre.GetOldValue("jj1") && (short)_Membre.GetOldValue("jj1") != 0) ||
                                                 (GetMembreMM1() != (short)_Membre.GetOldValue("mm1") && (short)_Membre.GetOldValue("mm1") != 0));
        }

        public static MetierMembre LoadFromMembre(ContexteMetier Contexte, long No_Membre)
        {
            MetierMembre membre = new MetierMembre();
            membre.Load(Contexte, new ChampWhere("membre", $"membre.no_membre = {No_Membre}", "", ""));
            return membre;
        }

        public static MetierMembre LoadMail(ContexteMetier Contexte, string Mail, List<PluginMetier> PluginMetiers = null, bool includeQuarantaine = true)
        {
            MetierMembre membre = new MetierMembre();
            // The address is trimmed and lowercased so it matches the form SetMembreMail stores.
            // When includeQuarantaine is false, members in quarantine are excluded.
            Mail = Mail.Trim().ToLower();
            membre.Load(Contexte, new ChampWhere("membre", String.Format(includeQuarantaine ? "membre.mail = '{0}'" : "membre.mail = '{0}' AND membre.quarantaine = 0", FormatString.SqlEscape(Mail.Trim().ToLower())), "", ""));
            return membre;
        }

        public static MetierMembre LoadCode(ContexteMetier Contexte, string Code, List<PluginMetier> PluginMetiers = null)
        {
            MetierMembre membre = new MetierMembre();
            // Leading zeros are stripped before the lookup. For example, " 000123 " is searched as
            // "123", so the stored code must be stored without them.
            Code = Code.Trim().TrimStart('0').ToLower();
            // The member is found through carte → codecarte → code.
            membre.Load(Contexte, new ChampWhere("membre", $"membre.no_membre IN(SELECT no_membre FROM membre LEFT JOIN carte USING(no_membre) LEFT JOIN codecarte USING (no_carte) LEFT JOIN code USING(no_code) WHERE code = '{FormatString.SqlEscape(Code)}')", "", ""));
            return membre;
        }

        /// <summary>
        /// Affecte la valeur du champ 'no_membre'
        /// </summary>
        /// <param name="NoMembre">Identifiant unique du membre</param>
        public void SetMembreNoMembre(long NoMembre)
        {
            _Membre["no_membre"] = NoMembre;
        }

        public static MetierMembre CreateClient(ContexteMetier ctx)
        {
            MetierMembre retour = new MetierMembre();
            // A new member starts with the default ident and sex taken from the user parameters.
            retour.SetMembreIdent(ctx.UserParams.GetString("IdentDefaut"));
            retour.SetMembreSexe((Sexe)ctx.UserParams.GetValue("SexeDefaut"));
            return retour;
        }

        /// <summary>
        /// Obtient la valeur du champ 'no_membre'
        /// </summary>
        /// <returns>Identifiant unique du membre</returns>
        public long? GetMembreNoMembre()
        {
            return (long?)_Membre["no_membre"];
        }

        /// <summary>
        /// Obtient la valeur du champ 'no_familleclient'
        /// </summary>
        /// <returns>Famille du client</returns>
        public long GetMembreNoFamilleClient()
        {
            return (long)_Membre["no_familleclient"];
        }

        /// <summary>
        /// Obtient la valeur du champ 'ident'
        /// </summary>
        /// <returns>Identifiant alphanumérique du membre</returns>
        public string GetMembreIdent()
        {
            return (string)_Membre["ident"];
        }

        /// <summary>
        /// Obtient la valeur du champ 'nom'
        /// </summary>
        /// <returns>Nom du membre</returns>
        public string GetMembreNom()
        {
            return (string)_Membre["nom"];
        }

        /// <summary>
        /// Obtient la valeur du champ 'prenom'
        /// </summary>
        /// <returns>Prénom du membre</returns>
        public string GetMembrePrenom()
        {
            return (string)_Membre["prenom"];
        }

        /// <summary>
        /// Obtient la valeur du champ 'tel2'
        /// </summary>
        /// <returns>Téléphone 2 du membre</returns>
        public string GetMembreTel2()
        {
            return (string)_Membre["tel2"];
        }

        /// <summary>
        /// Obtient la valeur du champ 'tel1'
        /// </summary>
        /// <returns>Téléphone 1 du membre</returns>
        public string GetMembreTel1()
        {
            return (string)_Membre["tel1"];
        }

        /// <summary>
        /// Obtient la valeur du champ 'mail'
        /// </summary>
        /// <returns>Email du membre</returns>
        public string GetMembreMail()
        {
            return (string)_Membre["mail"];
        }

        /// <summary>
        /// Obtient la valeur du champ 'jj1'
        /// </summary>
        /// <returns>Jour de l'anniversaire</returns>
        public short GetMembreJJ1()
        {
            return (short)_Membre["jj1"];
        }

        /// <summary>
        /// Obtient la valeur du champ 'jj2'
        /// </summary>
        /// <returns>Jour de l'anniversaire</returns>
        public short GetMembreJJ2()
        {
            return (short)_Membre["jj2"];
        }

        /// <summary>
        /// Obtient la valeur du champ 'jj3'
        /// </summary>
        /// <returns>Jour de l'anniversaire</returns>
        public short GetMembreJJ3()
        {
            return (short)_Membre["jj3"];
        }

        /// <summary>
        /// Obtient la valeur du champ 'mm1'
        /// </summary>
        /// <returns>Mois de l'anniversaire</returns>
        public short GetMembreMM1()
        {
            return (short)_Membre["mm1"];
        }

        /// <summary>
        /// Obtient la valeur du champ 'mm2'
        /// </summary>
        /// <returns>Mois de l'anniversaire</returns>
        public short GetMembreMM2()
        {
            return (short)_Membre["mm2"];
        }

        /// <summary>
        /// Obtient la valeur du champ 'mm3'
        /// </summary>
        /// <returns>Mois de l'anniversaire</returns>
        public short GetMembreMM3()
        {
            return (short)_Membre["mm3"];
        }

        /// <summary>
        /// Obtient la valeur du champ 'aa1'
        /// </summary>
        /// <returns>Année de l'anniversaire</returns>
        public short GetMembreAA1()
        {
            return (short)_Membre["aa1"];
        }

        /// <summary>
        /// Obtient la valeur du champ 'aa2'
        /// </summary>
        /// <returns>Année de l'anniversaire</returns>
        public short GetMembreAA2()
        {
            return (short)_Membre["aa2"];
        }

        /// <summary>
        /// Obtient la valeur du champ 'aa3'
        /// </summary>
        /// <returns>Année de l'anniversaire</returns>
        public short GetMembreAA3()
        {
            return (short)_Membre["aa3"];
        }

        /// <summary>
        /// Obtient la valeur du champ 'crit1'
        /// </summary>
        /// <returns>Attribut 1</returns>
        public short GetMembreCrit1()
        {
            return (short)_Membre["crit1"];
        }

        /// <summary>
        /// Obtient la valeur du champ 'crit2'
        /// </summary>
        /// <returns>Attribut 2</returns>
        public short GetMembreCrit2()
        {
            return (short)_Membre["crit2"];
        }

        /// <summary>
        /// Obtient la valeur du champ 'crit3'
        /// </summary>
        /// <returns>Attribut 3</returns>
        public short GetMembreCrit3()
        {
            return (short)_Membre["crit3"];
        }

        /// <summary>
        /// Obtient la valeur du champ 'sexe'
        /// </summary>
        /// <returns>Sexe</returns>
        public Sexe GetMembreSexe()
        {
            // Goes through Convert.ToInt16 so the stored value is accepted whatever integer type
            // it holds.
            return (Sexe)Convert.ToInt16(_Membre["sexe"]);
        }

        public void SetDateCompteDepart(DateTime? datecomptedepart)
        {
            _Membre["datecomptedepart"] = datecomptedepart;
        }

        public void SetCompteDepart(decimal? comptedepart)
        {
            // The comparison must run before the assignment. Any change, including to or from
            // null, resets the balance date to the date one month back, with no time part. For
            // example, a call on 15 March sets the date to 15 February.
            if ((decimal?)_Membre["comptedepart"] != comptedepart)
            {
                SetDateCompteDepart(DateTime.Now.AddMonths(-1).Date);
            }

            _Membre["comptedepart"] = comptedepart;
        }

        /// <summary>
        /// Obtient la date du compte de départ
        /// </summary>
        public DateTime? GetDateCompteDepart()
        {
            return (DateTime?)_Membre["datecomptedepart"];
        }

        /// <summary>
        /// Obtient le compte de départ
        /// </summary>
        public decimal? GetCompteDepart()
        {
            return (decimal?)_Membre["comptedepart"];
        }

        private int Flag
        {
            get => (int)_Membre["flag"];
            set => _Membre["flag"] = value;
        }

        public int GetAge()
        {
            // Returns 0 when any part of the first birth date is null. A stored 0 is still passed
            // to CalculAge.
            if (_Membre["jj1"] != null && _Membre["mm1"] != null && _Membre["aa1"] != null)
                return FormatDate.CalculAge(GetMembreJJ1(), GetMembreMM1(), GetMembreAA1());
            return 0;
        }

        public bool GetMembreChef()
        {
            return (bool)_Membre["chef"];
        }

        public string GetMembreMemo()
        {
            return (string)_Membre["memo"];
        }

        public void SetMembreMemo(string memo)
        {
            _Membre["memo"] = memo;
        }

        public bool GetMembreOkMail()
        {
            // True when the member is linked to mailing list 65536 and that link is not marked for
            // deletion.
            return this.IsListeDiffusion(65536L);
        }

        /// <summary>
        /// Affectation de la valeur du champ 'no_familleclient'
        /// </summary>
        /// <param name="NoFamilleClient">Famille du client</param>
        public void SetMembreNoFamilleClient(long NoFamilleClient)
        {
            _Membre["no_familleclient"] = NoFamilleClient;
        }

        /// <summary>
        /// Affectation de la valeur du champ 'chef'
        /// </summary>
        /// <param name="Chef">Chef de famille</param>
        public void SetMembreChef(bool Chef)
        {
            _Membre["chef"] = Chef;
        }

        /// <summary>
        /// Affectation de la valeur du champ 'ident'
        /// </summary>
        /// <param name="Ident">Identifiant alphanumérique du membre</param>
        public void SetMembreIdent(string ident)
        {
            // Ident, name, first name and e-mail are stored trimmed and lowercased. IsExistBase
            // and LoadMail compare against that form.
            _Membre["ident"] = ident.Trim().ToLower();
        }

        /// <summary>
        /// Affectation de la valeur du champ 'nom'
        /// </summary>
        /// <param name="Nom">Nom du membre</param>
        public void SetMembreNom(string nom)
        {
            _Membre["nom"] = nom.Trim().ToLower();
        }

        /// <summary>
        /// Affectation de la valeur du champ 'prenom'
        /// </summary>
        /// <param name="Prenom">Prénom du membre</param>
        public void SetMembrePrenom(string prenom)
        {
            _Membre["prenom"] = prenom.Trim().ToLower();
        }

        /// <summary>
        /// Affectation de la valeur du champ 'tel2'
        /// </summary>
        /// <param name="Tel2">Téléphone 2 du membre</param>
        public void SetMembreTel2(string tel2)
        {
            // Phone numbers are trimmed, then stored in the form returned by PhoneNumberToSQL.
            // IsExistBase matches on that stored form.
            _Membre["tel2"] = StringSQL.PhoneNumberToSQL(tel2.Trim());
        }

        /// <summary>
        /// Affectation de la valeur du champ 'tel1'
        /// </summary>
        /// <param name="Tel1">Téléphone 1 du membre</param>
        public void SetMembreTel1(string tel1)
        {
            _Membre["tel1"] = StringSQL.PhoneNumberToSQL(tel1.Trim());
        }

        /// <summary>
        /// Affectation de la valeur du champ 'mail'
        /// </summary>
        /// <param name="Mail">Email du membre</param>
        public void SetMembreMail(string mail)
        {
            _Membre["mail"] = mail.Trim().ToLower();
        }

        /// <summary>
        /// Affectation de la valeur du champ 'jj1'
        /// </summary>
        /// <param name="JJ1">Jour de l'anniversaire</param>
        public void SetMembreJJ1(short jj1)
        {
            _Membre["jj1"] = jj1;
        }

        /// <summary>
        /// Affectation de la valeur du champ 'jj2'
        /// </summary>
        /// <param name="JJ2">Jour de l'anniversaire 2</param>
        public void SetMembreJJ2(short jj2)
        {
            _Membre["jj2"] = jj2;
        }

        /// <summary>
        /// Affectation de la valeur du champ 'jj3'
        /// </summary>
        /// <param name="JJ3">Jour de l'anniversaire 3</param>
        public void SetMembreJJ3(short jj3)
        {
            _Membre["jj3"] = jj3;
        }

        /// <summary>
        /// Affectation de la valeur du champ 'mm1'
        /// </summary>
        /// <param name="MM1">Mois de l'anniversaire</param>
        public void SetMembreMM1(short mm1)
        {
            _Membre["mm1"] = mm1;
        }

        /// <summary>
        /// Affectation de la valeur du champ 'mm2'
        /// </summary>
        /// <param name="MM2">Mois de l'anniversaire 2</param>
        public void SetMembreMM2(short mm2)
        {
            _Membre["mm2"] = mm2;
        }

        /// <summary>
        /// Affectation de la valeur du champ 'mm3'
        /// </summary>
        /// <param name="MM3">Mois de l'anniversaire 3</param>
        public void SetMembreMM3(short mm3)
        {
            _Membre["mm3"] = mm3;
        }

        /// <summary>
        /// Affectation de la valeur du champ 'aa1'
        /// </summary>
        /// <param name="AA1">Année de l'anniversaire</param>
        public void SetMembreAA1(short aa1)
        {
            _Membre["aa1"] = aa1;
        }

        /// <summary>
        /// Affectation de la valeur du champ 'aa2'
        /// </summary>
        /// <param name="AA2">Année de l'anniversaire 2</param>
        public void SetMembreAA2(short aa2)
        {
            _Membre["aa2"] = aa2;
        }

        /// <summary>
        /// Affectation de la valeur du champ 'aa3'
        /// </summary>
        /// <param name="AA3">Année de l'anniversaire 3</param>
        public void SetMembreAA3(short aa3)
        {
            _Membre["aa3"] = aa3;
        }

        /// <summary>
        /// Affectation de la valeur du champ 'crit1'
        /// </summary>
        /// <param name="Crit1">Attribut 1</param>
        public void SetMembreCrit1(short Crit1)
        {
            _Membre["crit1"] = Crit1;
        }

        /// <summary>
        /// Affectation de la valeur du champ 'crit2'
        /// </summary>
        /// <param name="Crit2">Attribut 2</param>
        public void SetMembreCrit2(short Crit2)
        {
            _Membre["crit2"] = Crit2;
        }

        /// <summary>
        /// Affectation de la valeur du champ 'crit3'
        /// </summary>
        /// <param name="Crit3">Attribut 3</param>
        public void SetMembreCrit3(short Crit3)
        {
            _Membre["crit3"] = Crit3;
        }

        /// <summary>
        /// Affectation de la valeur du champ 'sexe'
        /// </summary>
        /// <param name="Sexe">Sexe</param>
        public void SetMembreSexe(Sexe Sexe)
        {
            // The value is stored as a short. GetMembreSexe reads it back through Convert.ToInt16.
            _Membre["sexe"] = (short)Sexe;

        }

        public void SetNoTypeCarte(long? no_typecarte)
        {
            this._Membre["no_typecarte"] = no_typecarte;
        }

        public long? GetNoTypeCarte()
        {
            return ((long?)this._Membre["no_typecarte"]);
        }

        /// <summary>
        /// The card saved with the member. If it is set before a new member's first save, no extra
        /// card is created.
        /// </summary>
        public MetierCarteClient mcc { internal get; set; }

        public bool IsMail
        {
            // An empty e-mail counts as valid here. IsPostEMail also needs the mailing-list
            // subscription.
            get => !(GetMembreMail() != "" && !FormatString.IsMail(GetMembreMail()));
        }

        public bool IsPostEMail
        {
            get
            {
                if (IsMail && GetMembreOkMail())
                {
                    return true;
                }
                return false;
            }
        }

        List<MetierClient.Diffusion> _ListDiffusion;
        public List<MetierClient.Diffusion> GetDiffusions(ContexteMetier ContexteMetier)
        {
            // The lists are read once per instance and cached. Later calls ignore their
            // ContexteMetier argument, and lists in quarantine are never included.
            if (_ListDiffusion == null)
            {
                this._ListDiffusion = new List<MetierClient.Diffusion>();
                ContexteMetier.SQLReader("SELECT no_clidiffusion, libelle FROM clidiffusion WHERE quarantaine = 0", (data) =>
                {
                    this._ListDiffusion.Add(new MetierClient.Diffusion(this, data.DataReader.GetInt64(0), data.DataReader.GetString(1)));
                });
            }
            return this._ListDiffusion;
        }

        public bool IsListeDiffusion(long No_CliDiffusion)
        {
            // A link marked for deletion but not yet saved counts as unsubscribed.
            foreach (TClassTable clidiffus in ((TClassTable)this._Membre.GetTables("clidiffusionlien")))
            {
                if ((long)clidiffus["no_clidiffusion"] == No_CliDiffusion)
                {
                    return !clidiffus.A_Supprimer;
                }
            }
            return false;
        }

        public void RemoveListDiffustion(long No_CliDiffusion)
        {
            foreach (TClassTable clidiffus in ((TClassTable)this._Membre.GetTables("clidiffusionlien")))
            {
                if ((long)clidiffus["no_clidiffusion"] == No_CliDiffusion)
                {
                    // Only marks the link for deletion. The row is removed when the member is
                    // saved, and AddListDiffusion can restore it until then.
                    clidiffus.Delete();
                }
            }
            IsListeDiffusion(No_CliDiffusion);
        }

        public void RemoveListDiffustionAll()
        {
            foreach (TClassTable clidiffus in ((TClassTable)this._Membre.GetTables("clidiffusionlien")))
            {
                clidiffus.Delete();
            }
        }

        public void AddListDiffusion(long No_CliDiffusion)
        {
            foreach (TClassTable clidiffus in ((TClassTable)this._Membre.GetTables("clidiffusionlien")))
            {
                // An existing link, even one marked for deletion, is restored instead of adding a
                // second link for the same list.
                if ((long)clidiffus["no_clidiffusion"] == No_CliDiffusion)
                {
                    clidiffus.Restore();
                    return;
                }
            }
            TClassTable noClidiffus = this._Membre.GetTables("clidiffusionlien").AddNewClassTable();
            noClidiffus["no_clidiffusion"] = No_CliDiffusion;
            // The subscription date is the current UTC date, with no time part.
            noClidiffus["dateentrer"] = DateTime.UtcNow.Date;
        }

        public List<long> IsExistBase(ContexteMetier ctx, ref bool doublon)
        {
            // The duplicate search runs only for a member not yet saved. An existing member always
            // gets an empty list and doublon is left unchanged.
            if (!this.IsCreation())
                return new List<long>();

            // The current user's filter on membre/familleclient is added to each sub-query, unless
            // it is empty or "()".
            UserFilterComponent f = ctx.CreateFilter("");
            f.FilterQuery("FROM membre as m LEFT JOIN familleclient as fc USING(no_familleclient)");
            string filter = f.SQLFilter;
            StringBuilder query = new StringBuilder();
            // A matching e-mail alone counts as a duplicate. Phone matches below also need the
            // same name.
            if (GetMembreMail() != "")
                query.Append($"SELECT no_membre FROM membre as m LEFT JOIN familleclient as fc USING(no_familleclient) WHERE mail = '{FormatString.SqlEscape(GetMembreMail())}'" + (filter == "" || filter == "()" ? "" : " and " + filter));
            if (GetMembreTel1() != "")
            {
                if (query.Length > 0)
                    query.Append(" UNION ");
                // A member's phone is matched against both phone columns of other members, so a
                // number stored in the other field still counts as a match.
                query.Append($"SELECT no_membre FROM membre as m LEFT JOIN familleclient as fc USING(no_familleclient) WHERE (tel1 = '{FormatString.SqlEscape(GetMembreTel1())}' or tel2 = '{FormatString.SqlEscape(GetMembreTel1())}') and nom = polaris_unaccent('{FormatString.SqlEscape(GetMembreNom().ToLower())}')" + (filter == "" || filter == "()" ? "" : " and " + filter));
            }
            if (GetMembreTel2() != "")
            {
                if (query.Length > 0)
                    query.Append(" UNION ");
                query.Append($"SELECT no_membre FROM membre as m LEFT JOIN familleclient as fc USING(no_familleclient) WHERE (tel1 = '{FormatString.SqlEscape(GetMembreTel2())}' or tel2 = '{FormatString.SqlEscape(GetMembreTel2())}') and nom = polaris_unaccent('{FormatString.SqlEscape(GetMembreNom().ToLower())}')" + (filter == "" || filter == "()" ? "" : " and " + filter));
            }
            // The sub-queries are combined with UNION, so each member number appears only once.
            List<long> list = ctx.SqlList<long>($"{query}");
            // doublon is only ever set to true here, never cleared, so the caller must initialise
            // it.
            if (list.Count > 0)
                doublon = true;
            return list;
        }
    }
}
