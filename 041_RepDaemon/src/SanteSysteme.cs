/*
 * Gathers health alerts about the running system and returns them as hand-built JSON strings for
 * display. GetData runs a fixed sequence of checks covering company data, storage, backups,
 * replication, the OS, e-mail settings, the database server and updates. It passes one counter by
 * reference, so each InfoSante gets the next index. Each check catches its own errors, so a
 * failure in one does not stop the others. A success entry is added when nothing was reported, and
 * a store-identifier entry is then placed first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RepGestionBase;
using TemplateObjet;
using TemplateObjet.API;
using IOLicence;
using RepGestionSQL;
using LoadResources;
using System.IO;

namespace RepDaemon
{
    using C = WebService2.ConnecteurWebFrom;

    /// <summary>
    /// Santé d'un système Révision 15.01.2022
    /// </summary>
    public class SanteSysteme : IProcUI
    {
        /// <summary>
        /// Les couleurs liés à la santé
        /// </summary>
        public enum TypeSante
        {
            /// <summary>
            /// [0] Meilleur santé
            /// </summary>
            success = 0,
            /// <summary>
            /// [1] Information
            /// </summary>
            info,
            /// <summary>
            /// [2] Possiblité de problème
            /// </summary>
            warning,
            /// <summary>
            /// [3] C'est urgent
            /// </summary>
            danger,
            /// <summary>
            /// [4] Rien à voir
            /// </summary>
            rien,
            /// <summary>
            /// [5] Note
            /// </summary>
            note,
        }

        /// <summary>
        /// Un objet avec des informations sur état de santé d'un système
        /// </summary>
        public class InfoSante
        {
            /// <summary>
            /// [No_reference] Le numéro de l'objet retourné.
            /// </summary>
            public int Index;
            /// <summary>
            /// [Titre] la cause du problème possible
            /// </summary>
            public string Cause;
            /// <summary>
            /// [Message] l'information sur l'état de santé 
            /// </summary>
            public string Informations;
            /// <summary>
            /// [InfoCouleur] Une constante sur le niveau de l'alerte donnée.
            /// </summary>
            public TypeSante TSante;
            /// <summary>
            /// [QrCode] s'il y a un lien associé à l'information
            /// </summary>
            public string Lien;
            /// <summary>
            /// La page visé lorsque l'utilisateur clique sur le lien.
            /// </summary>
            public string Target = "_self";

            /// <summary>
            /// Générique
            /// </summary>
            public InfoSante()
            {
            }

            /// <summary>
            /// Avec toutes les données d'initialisation d'un objet InfoSante.
            /// </summary>
            /// <param name="index"></param>
            /// <param name="cause"></param>
            /// <param name="informations"></param>
            /// <param name="tSante"></param>
            /// <param name="lien"></param>
            /// <param name="target"></param>
            public InfoSante(int index, string cause, string informations, TypeSante tSante, string lien = "", string target = "_self") : this()
            {
                // Lien defaults to an empty string here, while an object built with the
                // parameterless constructor keeps Lien null. ToJson writes both as an empty JSON
                // string, because appending a null string adds nothing.
                Index = index;
                Cause = cause;
                Informations = informations;
                TSante = tSante;
                Lien = lien;
                Target = target;
            }

            /// <summary>
            /// Retourner un texte qui respecte la syntaxe d'un json.
            /// </summary>
            /// <returns></returns>
            public string ToJson()
            {
                // Builds the JSON text by hand with no escaping, so Cause, Informations, Lien and
                // Target must not contain double quotes or backslashes. Example for a danger entry
                // with index 3:
                // {"no_reference":3,"Cause":"…","Informations":"…","InfoType":"alert-danger","InfoIcone":"☢","Lien":"","Target":"_self"}.
                var responseString = new StringBuilder();
                responseString.Append("{\"no_reference\":");
                responseString.Append(Index);
                responseString.Append(',');

                responseString.Append("\"Cause\":");
                responseString.Append('"');
                responseString.Append(Cause);
                responseString.Append('"');
                responseString.Append(',');

                responseString.Append("\"Informations\":");
                responseString.Append('"');
                responseString.Append(Informations);
                responseString.Append('"');
                responseString.Append(',');

                responseString.Append("\"InfoType\":");
                responseString.Append("\"alert-");
                // The enum member name is written as is, e.g. TypeSante.warning gives
                // "alert-warning", so renaming a member changes this output.
                responseString.Append(TSante.ToString());
                responseString.Append('"');
                responseString.Append(',');

                responseString.Append("\"InfoIcone\":");
                responseString.Append('"');
                // Each defined level maps to one symbol; a value outside the enum falls to default
                // and leaves InfoIcone as an empty string.
                switch (TSante)
                {
                    case TypeSante.danger:
                        responseString.Append('☢');
                        break;
                    case TypeSante.info:
                        responseString.Append('ℹ');
                        break;
                    case TypeSante.success:
                        responseString.Append('✔');
                        break;
                    case TypeSante.warning:
                        responseString.Append('⚠');
                        break;
                    case TypeSante.rien:
                        responseString.Append('▣');
                        break;
                    case TypeSante.note:
                        responseString.Append('⚹');
                        break;
                    default:
                        break;
                }
                responseString.Append('"');
                responseString.Append(',');

                responseString.Append("\"Lien\":");
                responseString.Append('"');
                responseString.Append(Lien);
                responseString.Append('"');
                responseString.Append(',');

                responseString.Append("\"Target\":");
                responseString.Append('"');
                responseString.Append(Target);
                responseString.Append('"');

                responseString.Append('}');

                return responseString.ToString();
            }
        }

        /// <summary>
        /// Retourne la liste des alertes sur l'état de santé du système (au format json).
        /// </summary>
        /// <param name="ContexteMetier"></param>
        /// <returns></returns>
        public object[] GetData(ContexteReplicateur ContexteMetier)
        {
            // Collects JSON strings from each check in a fixed order. cpt is shared by reference,
            // so every entry gets the next no_reference number across all checks.
            var dset = new List<object>();

            int cpt = 0;

            dset.AddRange(GetSaisieSociete(ContexteMetier, ref cpt));

            dset.AddRange(GetDeTailleDisque(ContexteMetier, ref cpt));

            dset.AddRange(GetSauvegarde(ContexteMetier, ref cpt));

            dset.AddRange(GetOperation(ContexteMetier, ref cpt));

            dset.AddRange(GetOs(ContexteMetier, ref cpt));

            dset.AddRange(GetMail(ContexteMetier, ref cpt));

            dset.AddRange(GetPostgres(ContexteMetier, ref cpt));

            dset.AddRange(GetEMailMagasin(ContexteMetier, ref cpt));

            dset.AddRange(GetMiseAJour(ContexteMetier, ref cpt));

            // The success entry is added only when no check reported anything. The identifier
            // entry below is added afterwards, so it never counts as a finding.
            if (dset.Count == 0)
            {
                dset.Add(new InfoSante(cpt++, LoadPack.Translate("Rien à signaler"), LoadPack.Translate("Le centre de contrôle de Polaris a détecté aucune anomalie"), TypeSante.success).ToJson());
            }

            var webStore = new C.DataCommandeUI("QrCode", "0");
            // The store-identifier entry is inserted at position 0 so it shows first, yet it takes
            // the last index, because cpt has already been advanced by every other entry.
            dset.Insert(0, new InfoSante(cpt++, LoadPack.Translate("Identifiant magasin"), LoadPack.Translate("(Obtenir le QR Code)"), TypeSante.rien, $"?ta={webStore.JsonURL()}").ToJson());


            return dset.ToArray();
        }

        /// <summary>
        /// Reports each company that lacks a required legal field, but only for the listed profile
        /// kinds; with no profile token the list stays empty.
        /// </summary>
        private List<object> GetSaisieSociete(ContexteMetier ContexteMetier,ref int cpt)
        {
            var lstJson = new List<object>();

            if (ContexteMetier.UserParams.ProfilToken is null)
                return lstJson;

            switch(ContexteMetier.UserParams.ProfilToken)
            {
                case TokenKind.User_Metier:
                case TokenKind.Admin_Groupe:
                case TokenKind.Admin_Metier:
                case TokenKind.Admin_Systeme:
                case TokenKind.Service_App_Externe:
                    // A ref parameter cannot be captured by the lambda passed to SQLReader, so the
                    // counter is copied into _cpt. It is written back to cpt only after the query
                    // completes; if the query throws, cpt keeps its entry value.
                    int _cpt = cpt;
                    try
                    {
                        // A row matches when any of siret, code_naf, date_exercice,
                        // FormeJuridique, CapitalSocial, RCS or VilleDuGreffe is null. It also
                        // matches when siret, code_naf, FormeJuridique, CapitalSocial or
                        // VilleDuGreffe is empty.
                        ContexteMetier.SQLReader("SELECT no_societe, nom FROM societe WHERE siret is null or siret = ''  or code_naf is null or code_naf = ''  or date_exercice is null or FormeJuridique is null or CapitalSocial is null or RCS is null or VilleDuGreffe is null or FormeJuridique = '' or CapitalSocial = ''  or VilleDuGreffe = ''"
                            , data =>
                            {
                                // Column 0 (no_societe) goes into the link, so a click opens that
                                // company. Column 1 (nom) is shown in the message with double
                                // quotes turned into two single quotes, which keeps the ToJson
                                // output valid.
                                var stock = new C.DataCommandeUI("societe", data.DataReader.GetString(0));
                                lstJson.Add(new InfoSante(_cpt++, LoadPack.Translate("Informations manquantes"), LoadPack.StringFormat("Il manque une donnée obligatoire dans la société ''{0}'' (Cliquer ici pour la saisir)", data.DataReader.GetString(1).Replace("\"", "''")), TypeSante.danger, $"?ta={stock.JsonURL()}").ToJson());
                            });
                        cpt = _cpt;
                    }
                    catch (Exception ex)
                    {
                        ContexteMetier.Logs.Error(ex);
                    }
                    break;
            }

            return lstJson;
        }

        /// <summary>
        /// Flags each fixed, ready drive with less than 15 GiB free (16106127360 = 15 × 1024³
        /// bytes). At 5 GiB (5368709120 bytes) or less the level is danger, otherwise warning.
        /// </summary>
        private List<object> GetDeTailleDisque(ContexteMetier ContexteMetier,ref int cpt)
        {
            var lstJson = new List<object>();

            int _cpt = cpt;
            try
            {
                foreach (var item in DriveInfo.GetDrives())
                {
                    if (item.DriveType == DriveType.Fixed && item.IsReady && item.AvailableFreeSpace < 16106127360L)
                    {
                        // TrimEnd turns a root such as "C:\" into "C:" for the message, which is
                        // also logged as a warning.
                        string Info = LoadPack.StringFormat("L'espace disponible sur le disque [{0}] ({1}) est faible", item.Name.TrimEnd('\\'), item.VolumeLabel);
                        ContexteMetier.Logs.Warning(Info);

                        // Example: a drive with 10 GiB free gives warning, and one with 4 GiB
                        // gives danger.
                        lstJson.Add(new InfoSante(_cpt++, LoadPack.Translate("Espace disque faible"), Info, item.AvailableFreeSpace <= 5368709120 ? TypeSante.danger : TypeSante.warning).ToJson());
                    }
                }
                // cpt is advanced only when the whole drive scan finishes without an exception.
                cpt = _cpt;
            }
            catch (Exception ex)
            {
                ContexteMetier.Logs.Error(ex);
            }

            return lstJson;
        }

        /// <summary>
        /// Dans le chagement du GetData
        /// </summary>
        /// <param name="ContexteMetier"></param>
        /// <param name="cpt"></param>
        /// <returns></returns>
        private List<object> GetSauvegarde(ContexteMetier ContexteMetier, ref int cpt)
        {
            var lstJson = new List<object>();

            try
            {
                // The backup check runs only when IsTLR is set; otherwise nothing is reported and
                // cpt is unchanged.
                if(ContexteMetier.IsTLR)
                {
                    int _cpt = cpt;
                    try
                    {

                        // The LAST_BACKUP value from internaldatas is converted to a DateTime. A
                        // failed read or conversion is logged by the inner catch, and no alert is
                        // added.
                        var ldate = Convert.ToDateTime(ContexteMetier.SQLReader(@"select data_value from internaldatas where data_name = 'LAST_BACKUP'")) ;
                        // An alert appears once the last backup is more than 30 hours old: a
                        // warning under 7 days, danger from 7 days on. Example: a backup 3 days
                        // old (72 hours) gives warning, and one 10 days old gives danger.
                        if (DateTime.Now - ldate > TimeSpan.FromHours(30))
                        {
                            string message = string.Format("Votre dernière sauvegarde date du {0:d} (Cliquer ici pour utiliser une sauvegarde automatique et sécurisée)", ldate);
                            lstJson.Add(new InfoSante(_cpt++, LoadPack.Translate("Alerte sauvegarde"), message, (DateTime.Now - ldate).TotalDays < 7.0 ? TypeSante.warning : TypeSante.danger, "?url=https://shop.example/services/pack-sav.html?polaris_access=<ACCESS_KEY>",target:"_self").ToJson());
                        }
                    }
                    catch (Exception ex)
                    {
                        ContexteMetier.Logs.Error(ex);
                    }
                    // Unlike in GetSaisieSociete, the write-back sits after the inner try, so it
                    // runs whether or not the query failed.
                    cpt = _cpt;
                }

            }
            catch (Exception ex)
            {
                ContexteMetier.Logs.Error(ex);
            }

            return lstJson;
        }

        /// <summary>
        /// Adds at most one security alert about the Windows version, chosen from
        /// Environment.OSVersion and, on version 10, from release values in the registry.
        /// </summary>
        private List<object> GetOs(ContexteMetier ContexteMetier, ref int cpt)
        {
            var lstJson = new List<object>();

            try
            {
                    int _cpt = cpt;
                    try
                    {
                        var os = Environment.OSVersion;
                        // The switch key maps Windows NT 6.x minor versions to marketing numbers:
                        // 6.1 gives 7, 6.2 and above give 8, and 6.0 gives 6. Any other major
                        // version is used as is, so major 10 reaches case 10 and other majors
                        // match no case. Example: 6.3 gives 8 and then takes the 8.1 branch below.
                        switch(os.Platform == PlatformID.Win32NT && os.Version.Major == 6 ? (os.Version.Minor == 1 ? 7 : os.Version.Minor >= 2 ? 8 : 6) : os.Version.Major)
                        {
                            case 7:
                                // Windows 7 starts as info, turns to warning within 130 days of
                                // the hardcoded end date, and to danger from that date on, when
                                // the message also switches wording.
                                TypeSante TypeSante_7 = TypeSante.info;
                                var fin7 = new DateTime(2020, 1, 14);

                                string message7 = LoadPack.Translate("Votre Windows 7 sera obsolète le 14 janvier 2020 (cliquez ici pour plus d'information)");

                                if (DateTime.Now >= fin7)
                                {
                                    TypeSante_7 = TypeSante.danger;
                                    message7 = LoadPack.Translate("Votre Windows 7 est obsolète le 14 janvier 2020 (cliquez ici pour plus d'information)");
                                }
                                else if ((fin7 - DateTime.Now).Days < 130)
                                {
                                    TypeSante_7 = TypeSante.warning;
                                }

                                lstJson.Add(new InfoSante(_cpt++, LoadPack.Translate("Alerte sécurité"), message7, TypeSante_7, "?url=https://support.microsoft.com/fr-fr/help/4057281/windows-7-support-will-end-on-january-14-2020", "_blank").ToJson());
                                break;

                            case 8:

                                // Version 6.0 builds do not match any case, so they produce no OS
                                // alert.
                                if (os.Version.Minor == 2)
                                {
                                    // Version 6.2 is always reported as danger, with no date test.
                                    string message8 = LoadPack.Translate("Votre Windows 8.0 est obsolète. Il faut le mettre à jour en 8.1 ou 10 (cliquez ici pour plus d'information)");
                                    lstJson.Add(new InfoSante(_cpt++, LoadPack.Translate("Alerte sécurité"), message8, TypeSante.danger, "?url=https://support.microsoft.com/fr-fr/help/13853/windows-lifecycle-fact-sheet", "_blank").ToJson());
                                }
                                else
                                {
                                    //Version 8.1

                                    Nullable<TypeSante> TypeSante_8 = null;
                                    // The 8.1 alert escalates toward the hardcoded end date:
                                    // nothing more than 360 days before it, info under 360 days,
                                    // warning under 130, and danger once it has passed. The
                                    // nullable level stays null when no entry should be added.
                                    var fin8 = new DateTime(2023, 1, 10);
                                    string message8 = LoadPack.Translate("Votre Windows 8.1 sera obsolète le 10 janvier 2023 (cliquez ici pour plus d'information)");

                                    if (DateTime.Now >= fin8)
                                    {
                                        TypeSante_8 = TypeSante.danger;
                                        message8 = LoadPack.Translate("Votre Windows 8.1 est obsolète le 10 janvier 2023 (cliquez ici pour plus d'information)");
                                    }
                                    else if ((fin8 - DateTime.Now).Days < 130)
                                    {
                                        TypeSante_8 = TypeSante.warning;
                                    }
                                    else if ((fin8 - DateTime.Now).Days < 360)
                                    {
                                        TypeSante_8 = TypeSante.info;
                                    }

                                    if (TypeSante_8.HasValue)
                                    {
                                        lstJson.Add(new InfoSante(_cpt++, LoadPack.Translate("Alerte sécurité"), message8, TypeSante_8.Value, "?url=https://support.microsoft.com/fr-fr/help/13853/windows-lifecycle-fact-sheet", "_blank").ToJson());
                                    }

                                    
                                }
                                break;

                            case 10:
                                //Version 10

                                string ReleaseId = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ReleaseId", "0000")?.ToString();
                                // Both values come from the CurrentVersion registry key, and the
                                // given defaults "0000" and "00H0" are used when a value is
                                // absent.
                                string DisplayVersion = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "DisplayVersion", "00H0")?.ToString();

                                Nullable<TypeSante> TypeSante_9 = null;

                                // ReleaseId is read as YYMM and DisplayVersion as YYHn, each
                                // giving the 15th of a month. Example: "1909" gives month 9 of
                                // 2019; "21H1" gives month 4 of 2021, and any other half gives
                                // month 10.
                                var date_ReleaseId = new DateTime(2000 + Convert.ToInt32(ReleaseId.Substring(0, 2)), Convert.ToInt32(ReleaseId.Substring(2, 2)), 15);
                                var date_DisplayVersion = new DateTime(2000 + Convert.ToInt32(
                                            DisplayVersion.Substring(0, 2)),
                                        Convert.ToInt32(DisplayVersion.Substring(3, 1)=="1"? 4 : 10),
                                        15);

                                // The later of the two dates is used, so a system that reports
                                // both values is judged by the newer one.
                                var last_date = date_ReleaseId > date_DisplayVersion ? date_ReleaseId : date_DisplayVersion;

                                string message9 = LoadPack.StringFormat("Votre {0} est obsolète. Il faut le mettre à jour (cliquez ici pour plus d'information)", VersionOs.NameOs(os));

                                // The thresholds are negative day counts for how long ago
                                // last_date was: older than 670 days gives danger and older than
                                // 450 gives warning, while builds 22000 and above use 900 and 700.
                                // Example: a release 500 days old gives warning on build 19045 and
                                // nothing on build 22621.
                                int fin9_2 = -670;
                                int fin9_3 = -450;
                                if (os.Version.Major==10 && os.Version.Build >= 22000)
                                {
                                    fin9_2 = -900;
                                    fin9_3 = -700;
                                }


                                if ((last_date - DateTime.Now).Days < fin9_2)
                                {
                                    TypeSante_9 = TypeSante.danger;
                                }
                                else if ((last_date - DateTime.Now).Days < fin9_3)
                                {
                                    TypeSante_9 = TypeSante.warning;
                                }

                                if (TypeSante_9.HasValue)
                                {
                                    lstJson.Add(new InfoSante(_cpt++, LoadPack.Translate("Alerte sécurité"), message9, TypeSante_9.Value, "?url=https://support.microsoft.com/fr-fr/help/13853/windows-lifecycle-fact-sheet", "_self").ToJson());
                                }

                                break;
                        }
                        

                    }
                    catch (Exception ex)
                    {
                        ContexteMetier.Logs.Error(ex);
                    }
                    cpt = _cpt;



            }
            catch (Exception ex)
            {
                ContexteMetier.Logs.Error(ex);
            }

            return lstJson;
        }

        /// <summary>
        /// Runs only when IsTLR is set and counts the rows in operations. More than 300000 raises
        /// an alert: danger from 800000, warning below that. Example: 500000 queued rows give
        /// warning.
        /// </summary>
        private List<object> GetOperation(ContexteMetier ContexteMetier, ref int cpt)
        {
            var lstJson = new List<object>();

            try
            {
                if (ContexteMetier.IsTLR)
                {
                    int _cpt = cpt;
                    try
                    {
                        var qop = Convert.ToInt64(ContexteMetier.SQLReader(@"select count(*) from operations"));
                        if(qop > 300000)
                        {
                            string message = string.Format("Votre système a trop d'opérations ({0}) dans la file d'attente", qop);
                            lstJson.Add(new InfoSante(_cpt++, LoadPack.Translate("Alerte réplication"), message, qop >= 800000 ? TypeSante.danger : TypeSante.warning).ToJson());
                        }
                    }
                    catch (Exception ex)
                    {
                        ContexteMetier.Logs.Error(ex);
                    }
                    cpt = _cpt;
                }

            }
            catch (Exception ex)
            {
                ContexteMetier.Logs.Error(ex);
            }

            return lstJson;
        }

        /// <summary>
        /// Prompts the user to set up e-mailed tickets when the ticket-mail option is off or no
        /// usermail is set. This applies only to a store whose NoPays equals the tested code, and
        /// only up to a hardcoded cut-off date. The level is warning before an earlier hardcoded
        /// date and danger after it.
        /// </summary>
        private List<object> GetMail(ContexteMetier ContexteMetier, ref int cpt)
        {
            var lstJson = new List<object>();
            
            try
            {
                if (ContexteMetier.UserParams.ProfilToken == null)
                {
                    return lstJson;
                }

                var magasin = ContexteMetier.UserParams.SystemCache.Magasins.GetByNo(ContexteMetier.RepNoMagasin);

                C.DataCommandeUI WebStore = new C.DataCommandeUI("mail", "");
                if (!ContexteMetier.UserParams.GetBool("OptionsTicketMailActif") || ContexteMetier.UserParams.GetString("usermail") == "")
                {
                    if (DateTime.Now.Date <= new DateTime(2023, 8, 1) && magasin.NoPays == 1949696)
                    {
                        // cpt is incremented directly here, since no lambda captures it as in
                        // GetSaisieSociete.
                        lstJson.Add(new InfoSante(cpt++, LoadPack.Translate("Fin de l'impression et de la distribution systématique du ticket de caisse pour le 1er août 2023 (article L.541-15-10 du Code de l'environnement). Passage à l'envoi par e-mail en option."), LoadPack.StringFormat("Paramétrer l'envoi des tickets par e-mail (Cliquer ici pour le faire)", ""), DateTime.Now < new DateTime(2023, 1, 1)? TypeSante.warning : TypeSante.danger, "?ta=" + WebStore.JsonURL(), "_self").ToJson());
                    }
                }
            }
            catch(Exception ex)
            {
                ContexteMetier.Logs.Error(ex);
            }

            return lstJson;
        }

        /// <summary>
        /// Adds a danger alert when the current store's EMail is an empty string; a failed lookup
        /// is logged and yields no alert.
        /// </summary>
        private List<object> GetEMailMagasin(ContexteMetier ContexteMetier, ref int cpt)
        {
            var lstJson = new List<object>();
            try
            {
                if(ContexteMetier.UserParams.SystemCache.Magasins.GetByNo(ContexteMetier.RepNoMagasin).EMail == "")
                {
                    lstJson.Add(new InfoSante(cpt++, LoadPack.Translate("Alerte paramètre"), string.Format("L'adresse e-mail du magasin n'est pas renseignée."), TypeSante.danger).ToJson());
                }
            }
            catch(Exception ex)
            {
                ContexteMetier.Logs.Error(ex);
            }

            return lstJson;
        }

        /// <summary>
        /// Warns when the PostgreSQL server version is below the required one. An alert with an
        /// upgrade link is offered only for a database on this machine, and only when IsTLR is
        /// false, exactly one non-quarantined replicator exists, or the major version is unchanged.
        /// Otherwise the alert asks the user to contact the hot-line and has no link.
        /// </summary>
        private List<object> GetPostgres(ContexteReplicateur ContexteMetier, ref int cpt)
        {
            var lstJson = new List<object>();

            try
            {
                if (ContexteMetier.UserParams.ProfilToken == null)
                {
                    return lstJson;
                }

                SqlConnectionsPool pool = ContexteMetier.Daemon.SqlPool;

                if (pool.Version_Actuelle < pool.Version_A_Avoir)
                {
                    if (NetworkLayer.Comm.VNWNetworks.IsLocalMachine(pool.DbURL.Host))
                    {
                        // Short-circuit order matters: the rep_replicateur query runs only when
                        // IsTLR is true, and the SQL count(*) = 1 yields the boolean that the cast
                        // expects.
                        if (!ContexteMetier.IsTLR || (bool)ContexteMetier.SQLReader("select count(*) = 1 FROM rep_replicateur where quarantaine = 0") || pool.Version_Actuelle.Major== pool.Version_A_Avoir.Major)
                        {
                            try
                            {
                                var webStore = new C.DataCommandeUI("postegres", "");
                                // With the same major version the level is warning and the text
                                // says the update is quick. With a different major it is danger,
                                // and the text warns it may take over an hour and should run at
                                // end of day.
                                lstJson.Add(new InfoSante(cpt++, LoadPack.Translate("Alerte sécurité"), LoadPack.StringFormat("Postgres doit être mis à jour (Cliquer ici pour le faire)."
                                + (pool.Version_Actuelle.Major== pool.Version_A_Avoir.Major ? " La mise à jour sera rapide" : " La mise à jour peut prendre plus d'une heure.  Veuillez la faire en fin de journée et n'éteignez pas votre machine"), ""), pool.Version_Actuelle.Major == pool.Version_A_Avoir.Major? TypeSante.warning: TypeSante.danger, "?ta=" + webStore.JsonURL()).ToJson());
                            }
                            catch
                            {

                            }
                        }
                        else
                        {
                            // Errors while building this entry are swallowed without logging,
                            // unlike errors reaching the outer catch.
                            try
                            {
                                lstJson.Add(new InfoSante(cpt++, LoadPack.Translate("Alerte sécurité"), LoadPack.StringFormat("Postgres doit être mis à jour. Contacter notre Hot-line pour la réaliser l'opération"), pool.Version_Actuelle.Major == pool.Version_A_Avoir.Major ? TypeSante.warning : TypeSante.danger, "").ToJson());
                            }
                            catch
                            {
                            }
                        }
                    }
                    else
                    {
                        try
                        {
                            lstJson.Add(new InfoSante(cpt++, LoadPack.Translate("Alerte sécurité"), LoadPack.StringFormat("Postgres doit être mis à jour. Contacter notre Hot-line pour la réaliser l'opération"), pool.Version_Actuelle.Major == pool.Version_A_Avoir.Major ? TypeSante.warning : TypeSante.danger, "").ToJson());
                        }
                        catch
                        {
                        }
                    }
                        
                }

            }
            catch (Exception ex)
            {
                ContexteMetier.Logs.Error(ex);
            }

            return lstJson;
        }

        /// <summary>
        /// Describes a pending application update when IsMiseAjour reports one with a known
        /// NextVersion. It chooses between a licence block, an update in progress, an offer, a
        /// scheduled update and a fallback offer.
        /// </summary>
        private List<object> GetMiseAJour(ContexteReplicateur ContexteMetier, ref int cpt)
        {
            var lstJson = new List<object>();

            try
            {
                var MajExe = new Utilitaires.GestionMiseAJour();
                var data = MajExe.IsMiseAjour(ContexteMetier);

                if (data.IsMajExiste)
                {
                    if (data.NextVersion == null)
                        return lstJson;

                    // WantedVer is parsed from the configured VersionWanted and, together with
                    // DateWanted, decides which scheduled-update message applies.
                    data.WantedVer = Utilitaires.GestionMiseAJour.GetVersion(data.ParamMajPolaris.VersionWanted);

                    TypeSante TypeSante_10 = TypeSante.warning;
                    string message10 = LoadPack.Translate("Une mise à jour de Polaris est disponible");
                    // A newer major version than the running product raises the level to danger
                    // and uses the mandatory-update message. The offer branches below reuse this
                    // level and message.
                    if (LoadPack.ProductVersion.Major < data.NextVersion.Major)
                    {
                        TypeSante_10 = TypeSante.danger;
                        message10 = LoadPack.Translate("Une mise à jour du Polaris pour la NF525 est disponible, cette mise à jour est obligatoire");
                    }

                    string lien = $"?url=https://changelog.example/licence-validation/changelog.php?from={LoadPack.ProductVersion.ToString()}&to={data.NextVersion.ToString()}";

                    // When the next major exceeds the licence ReleaseInt, only a
                    // contact-your-reseller alert is shown, with no link.
                    if (data.NextVersion.Major > ContexteMetier.IOLicence.ReleaseInt)
                    {
                        lstJson.Add(new InfoSante(cpt++, message10, LoadPack.Translate("contactez votre revendeur pour l'installer"), TypeSante_10).ToJson());
                    }

                    else if (data.WantedVer != null)
                    {

                        // A null DateWanted is rewritten to DateTime.MaxValue, meaning no planned
                        // date. DateTime.MinValue with a wanted version newer than the product
                        // means the update is running now.
                        if (data.ParamMajPolaris.DateWanted == null)
                            data.ParamMajPolaris.DateWanted = DateTime.MaxValue;

                        if (data.ParamMajPolaris.DateWanted == DateTime.MinValue && data.WantedVer > LoadPack.ProductVersion)
                        {
                            lstJson.Add(new InfoSante(cpt++, LoadPack.Translate("Ne pas éteindre l'ordinateur").ToUpper(), LoadPack.StringFormat("La mise à jour à la version {0} est en cours...", LoadPack.VersionToString(data.WantedVer)), TypeSante.danger ,lien).ToJson());
                        }
                        else if (data.ParamMajPolaris.DateWanted == DateTime.MaxValue)
                        {
                            // With no planned date, the offer is shown only when the version to
                            // install differs from the wanted one.
                            if (data.VersionToInstall != data.ParamMajPolaris.VersionWanted)
                            {
                                lstJson.Add(new InfoSante(cpt++, message10, "Polaris version : " + LoadPack.VersionToString(data.WantedVer) + " (Consulter le journal des modifications)", TypeSante_10, lien).ToJson());
                            }
                        }
                        else if (data.ParamMajPolaris.DateWanted != DateTime.MaxValue && data.WantedVer > LoadPack.ProductVersion)
                        {
                            lien = $"?url=https://changelog.example/licence-validation/changelog.php?from={LoadPack.ProductVersion.ToString()}&to={data.WantedVer.ToString()}";
                            // DateWanted is treated as UTC and shown in local time. Example: a
                            // Saturday 10:00 UTC plan seen on Thursday at 12:00 UTC is 46 hours
                            // away and falls on a Saturday, so the danger do-not-switch-off
                            // message is used. The same gap to a Friday gives the success pending
                            // entry.
                            var ldate = DateTime.SpecifyKind(data.ParamMajPolaris.DateWanted.Value, DateTimeKind.Utc);
                            if ((ldate - DateTime.UtcNow).TotalHours < 24 || ((ldate - DateTime.UtcNow).TotalHours < 48 && ldate.DayOfWeek == DayOfWeek.Saturday))
                            {
                                lstJson.Add(new InfoSante(cpt++, LoadPack.Translate("Ne pas éteindre l'ordinateur").ToUpper(), LoadPack.StringFormat("La mise à jour de Polaris {2} a été planifiée le {0} par {1}", ldate.ToLocalTime().ToString("dd/MM/yyyy à HH:mm"), ContexteMetier.UserParams.SystemCache.Profils.GetByNo(data.ParamMajPolaris.NoProfil).Nom, LoadPack.VersionToString(data.WantedVer)), TypeSante.danger, lien).ToJson());
                            }
                            else
                            {
                                lstJson.Add(new InfoSante(cpt++, LoadPack.Translate("Mise à jour en attente"), LoadPack.StringFormat("La mise à jour de Polaris {2} a été planifiée le {0} par {1}", ldate.ToLocalTime().ToString("dd/MM/yyyy à HH:mm"), ContexteMetier.UserParams.SystemCache.Profils.GetByNo(data.ParamMajPolaris.NoProfil).Nom, LoadPack.VersionToString(data.WantedVer)), TypeSante.success, lien).ToJson());
                            }
                        }
                        else
                        {
                            // Reached when a planned or running date exists but WantedVer is not
                            // newer than the product; the generic offer then names NextVersion.
                            lstJson.Add(new InfoSante(cpt++, message10, "Polaris version : " + LoadPack.VersionToString(data.NextVersion) + " (Consulter le journal des modifications)", TypeSante_10, lien).ToJson());
                        }
                    }
                    else
                    {
                        // Without a wanted version, the generic offer names NextVersion.
                        lstJson.Add(new InfoSante(cpt++, message10, "Polaris version : " + LoadPack.VersionToString(data.NextVersion) + " (Consulter le journal des modifications)", TypeSante_10, lien).ToJson());
                    }
                }
            }
            catch (Exception ex)
            {
                ContexteMetier.Logs.Error(ex);
            }

            return lstJson;
        }
    }
}
