/*
 * Exports clients page by page to a callback, skipping chosen members, and defines the data and
 * table shapes behind client records. ExportClient calls GetClients repeatedly with a cursor of
 * modification date and member number taken from the last row, until it returns null. Diffusion
 * wraps one distribution list and sends membership reads and writes to its owning MetierClient or
 * MetierMembre, or else to a static list. The Ref_ classes build a tree of linked tables as each
 * is constructed, setting column defaults. The enum and the two comparable classes carry match
 * criteria and duplicate candidates ordered by member number.
 */
using RepCommon;
using RepGestionBase;
using RepGestionSQL;
using RepMetier;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using TemplateObjet.API;
using TemplateObjet;
using norroZo.MetaCentral;

namespace torbeZo
{  
    public partial class MetierClient : CMetier
    {
        public partial class Client
        {
            /// <summary>
            /// Starts empty but never null; ExportClient reads only the first entry, so each
            /// exported client needs at least one member.
            /// </summary>
            [Description("Liste des membres de la famille (généralement un)")]
            public List<Membre> Membres = new List<Membre>();

            /// <summary>
            /// One person or company in a client family; birth and two event dates are held as
            /// separate nullable day, month and year parts.
            /// </summary>
            public class Membre
            {
                [Description("Identifient")]
                public string Ident;
                [Description("Raison sociale")]
                public string RaisonSociale;
                [Description("Numéro de TVA intra-communautaire")]
                public string TvaIntra;
                [Description("Nom")]
                public string Nom;
                [Description("Prénom")]
                public string Prenom;
                [Description("Téléphone portable")]
                public string Tel1;
                [Description("Téléphone fixe")]
                public string Tel2;
                [Description("E-mail")]
                public string Mail;
                [Description("Jour de naissance")]
                public int? jj1;
                [Description("Mois de naissance")]
                public int? mm1;
                [Description("Année de naissance")]
                public int? aa1;
                [Description("Jour de l'événement 1")]
                public int? jj2;
                [Description("Mois de l'événement 1")]
                public int? mm2;
                [Description("Année de l'événement 1")]
                public int? aa2;
                [Description("Jour de l'événement 2")]
                public int? jj3;
                [Description("Mois de l'événement 1")]
                public int? mm3;
                [Description("Année de l'événement 1")]
                public int? aa3;
                [Description("Type sexuel")]
                public Sexe? Sexe;
                [Description("Numéro interne du membre dans Polaris")]
                public long? NoMembre;
                
                /// <summary>
                /// Passes the identifying fields to FormatString.SansChaineVide in this order:
                /// Ident, RaisonSociale, Nom, Prenom, Mail, Tel1.
                /// </summary>
                public override string ToString()
                {
                    return FormatString.SansChaineVide(Ident, RaisonSociale, Nom, Prenom, Mail, Tel1);
                }

                [Description("Listes de diffusion par défaut")]
                public List<long> LDDefaut = new List<long>();
                [Description("Listes de diffusion par Meta")]
                public List<string> LDMeta = new List<string>();
                [Description("Clés d'identifications extérieurs")]
                public List<string> Cles = new List<string>();
            } 

            /// <summary>
            /// NoMembres lists members to leave out of the export. DateRef is the starting cursor
            /// and is reassigned locally after each page. The action runs once per page, possibly
            /// with an empty list when every client on that page is excluded.
            /// </summary>
            public static void ExportClient(ContexteMetier ContexteMetier, EtatServeur EtatServeur, DateTime? DateRef, Action<List<Client>> action, List<long> NoMembres = null)
            {
                ContexteMetier.Logs.Info("Exportation des clients");

                List<Client> rPage = null;
                // Exclusion set built from NoMembres; repeated numbers collapse into one entry,
                // and a null NoMembres excludes nothing.
                HashSet<long> Membres = new HashSet<long>();
                if (NoMembres != null)
                {
                    foreach(long No_Membre in NoMembres)
                    {
                        if (!Membres.Contains(No_Membre))
                            Membres.Add(No_Membre);
                    }
                }
                // Null on the first call, so the first page is located from DateRef alone.
                long? No_MembreRef = null;
                do
                {
                    // Pages hold up to 100 clients; a null result is the only exit from the loop.
                    rPage = GetClients(ContexteMetier, EtatServeur.MetaComportement, DateRef, No_MembreRef, 100);

                    if (rPage != null)
                    {
                        List<Client> rPage2 = new List<Client>();
                        foreach (var R in rPage)
                        {
                            // Filters on the first member only, and relies on its NoMembre being
                            // set, since .Value throws on null.
                            if (!Membres.Contains(R.Membres[0].NoMembre.Value))
                                rPage2.Add(R);
                        }
                        ContexteMetier.Logs.Info("Exportation des clients : "+ rPage2.Count);
                        action(rPage2);
                        // The cursor comes from the last row of the unfiltered page, so excluded
                        // clients still move paging forward and are not fetched again. If a page
                        // ends with member 512 changed at date D, the next call receives D and
                        // 512.
                        No_MembreRef = rPage[rPage.Count - 1].Membres[0].NoMembre;
                        DateRef = rPage[rPage.Count - 1].DateModif;
                    }
                } while (rPage != null);
            }
        }

        /// <summary>
        /// One distribution list, identified by number and label, seen from one client, one member,
        /// or neither.
        /// </summary>
        public class Diffusion
        {
            MetierClient _MetierClient;
            MetierMembre _MetierMembre;

            long _No_CliDiffusion;
            string _Libelle;
            /// <summary>
            /// Static, so this fallback list is shared by every Diffusion built with a null owner,
            /// across all instances.
            /// </summary>
            static List<long> List = new List<long>();

            public string Libelle => _Libelle;
            public long No_CliDiffusion => _No_CliDiffusion;
            /// <summary>
            /// Reading checks membership and writing adds or removes the list number, all through
            /// the same owner routing.
            /// </summary>
            public bool Actif
            {
                get
                {
                    return IsListeDiffusion(_No_CliDiffusion);
                }
                set
                {
                    if(value)
                        AddListDiffusion(_No_CliDiffusion);
                    else
                        RemoveListDiffustion(_No_CliDiffusion);
                }
            }

            /// <summary>
            /// The owner is chosen in a fixed order: MetierClient first, then MetierMembre, then
            /// the static list. Add and remove below use the same order, so reads and writes stay
            /// consistent.
            /// </summary>
            bool IsListeDiffusion(long No_CliDiffusion)
            {
                if (_MetierClient != null)
                    return _MetierClient.IsListeDiffusion(No_CliDiffusion);
                if (_MetierMembre != null)
                    return _MetierMembre.IsListeDiffusion(No_CliDiffusion);
                return List.Contains(No_CliDiffusion);
            }

            void RemoveListDiffustion(long No_CliDiffusion)
            {
                if (_MetierClient != null)
                    _MetierClient.RemoveListDiffustion(No_CliDiffusion);
                else if (_MetierMembre != null)
                    _MetierMembre.RemoveListDiffustion(No_CliDiffusion);
                else List.Remove(No_CliDiffusion);
            }

            void AddListDiffusion(long No_CliDiffusion)
            {
                if (_MetierClient != null)
                    _MetierClient.AddListDiffusion(No_CliDiffusion);
                else if(_MetierMembre != null)
                    _MetierMembre.AddListDiffusion(No_CliDiffusion);
                else List.Add(No_CliDiffusion);
            }

            /// <summary>
            /// Leaves _MetierMembre null, so calls go to the client, or to the static list if
            /// MetierClient is null.
            /// </summary>
            public Diffusion(MetierClient MetierClient, long no_clidiffusion, string libelle)
            {
                _MetierClient = MetierClient;
                _No_CliDiffusion = no_clidiffusion;
                _Libelle = libelle;
            }

            /// <summary>
            /// Leaves _MetierClient null, so calls go to the member, or to the static list if
            /// MetierMembre is null.
            /// </summary>
            public Diffusion(MetierMembre MetierMembre, long no_clidiffusion, string libelle)
            {
                _MetierMembre = MetierMembre;
                _No_CliDiffusion = no_clidiffusion;
                _Libelle = libelle;
            }
        }

        /// <summary>
        /// Root of the client table tree, named familleclient. Its construction hook attaches the
        /// adresses and membre tables and passes down this instance's read/write and insert modes.
        /// </summary>
        internal class Ref_FamilleCLient : TRefTable
        {
            public Ref_FamilleCLient(TypeRW TypeRW, TypeInsWrite TypeInsWrite = TypeInsWrite.Write) : base("familleclient")
            {
                this.TypeRW = TypeRW;
                this.TypeInsWrite = TypeInsWrite;
                this.EvConstruction += (sender, e) =>
                {
                    // Children get this.TypeRW and this.TypeInsWrite as they stand when the hook
                    // runs, not when the constructor ran.
                    new TClassTable(e.Parent, new Ref_Adresses(this.TypeRW, this.TypeInsWrite));
                    new TClassTable(e.Parent, new Ref_Membre(this.TypeRW, this.TypeInsWrite));
                    // Stamped with the local clock each time construction fires, not once per Ref
                    // instance.
                    e.Parent["date_create"] = DateTime.Now;
                    e.Parent.SetLecture("flag", 0);
                };
            }
        }

        /// <summary>
        /// Address table; every text column starts as an empty string rather than null.
        /// </summary>
        internal class Ref_Adresses : TRefTable
        {
            public Ref_Adresses(TypeRW TypeRW, TypeInsWrite TypeInsWrite = TypeInsWrite.Write) : base("adresses")
            {
                this.TypeRW = TypeRW;
                this.TypeInsWrite = TypeInsWrite;
                this.EvConstruction += (sender, e) =>
                {
                    e.Parent["libelle"] = "";
                    e.Parent["memo"] = "";
                    e.Parent.SetLecture("adresse1", "");
                    e.Parent.SetLecture("adresse2", "");
                    e.Parent.SetLecture("adresse3", "");
                    e.Parent.SetLecture("tel1", "");
                    e.Parent.SetLecture("fax", "");
                    e.Parent.SetLecture("code_postal", "");
                    e.Parent.SetLecture("ville", "");
                    e.Parent.SetLecture("siret", "");
                    e.Parent.SetLecture("raisonsociale", "");
                    e.Parent.SetLecture("code_naf", "");
                    e.Parent.SetLecture("tva_intra", "");
                };
            }
        }

        /// <summary>
        /// Member table, with cachemembre and clidiffusionlien attached through TClassTables. Date
        /// parts and criteria are cast to short so the stored default is a short rather than an
        /// int.
        /// </summary>
        internal class Ref_Membre : TRefTable
        {
            public Ref_Membre(TypeRW TypeRW, TypeInsWrite TypeInsWrite = TypeInsWrite.Write) : base("membre")
            {
                this.TypeRW = TypeRW;
                this.TypeInsWrite = TypeInsWrite;
                this.EvConstruction += (sender, e) =>
                {
                    // These two children are built with their own defaults and do not take this
                    // table's TypeRW or TypeInsWrite.
                    new TClassTables(e.Parent, new Ref_CacheMembre());
                    new TClassTables(e.Parent, new Ref_CliDiffusionLien());
                    e.Parent.SetLecture("aa1", (short)0);
                    e.Parent.SetLecture("aa2", (short)0);
                    e.Parent.SetLecture("aa3", (short)0);
                    e.Parent.SetLecture("mm1", (short)0);
                    e.Parent.SetLecture("mm2", (short)0);
                    e.Parent.SetLecture("mm3", (short)0);
                    e.Parent.SetLecture("jj1", (short)0);
                    e.Parent.SetLecture("jj2", (short)0);
                    e.Parent.SetLecture("jj3", (short)0);
                    e.Parent.SetLecture("crit1", (short)0);
                    e.Parent.SetLecture("crit2", (short)0);
                    e.Parent.SetLecture("crit3", (short)0);
                    e.Parent.SetLecture("flag", 0);
                    e.Parent.SetLecture("mail", "");
                    e.Parent.SetLecture("okmail", false);
                    e.Parent.SetLecture("tel1", "");
                    e.Parent.SetLecture("tel2", "");
                    e.Parent.SetLecture("chef", false);
                    // Set through the indexer, like memo, whereas the other defaults use
                    // SetLecture.
                    e.Parent["sexe"] = (short)0;
                    e.Parent["memo"] = "";
                };
            }
        }

        internal class Ref_CacheMembre : TRefTable
        {
            public Ref_CacheMembre() : base("cachemembre")
            {
                this.EvConstruction += (sender, e) =>
                {
                };
            }
        }

        /// <summary>
        /// Link between a member and a distribution list; it uses SelectWrite and nests the
        /// clidiffusion table.
        /// </summary>
        internal class Ref_CliDiffusionLien : TRefTable
        {
            public Ref_CliDiffusionLien() : base("clidiffusionlien")
            {
                TypeInsWrite = TypeInsWrite.SelectWrite;
                this.EvConstruction += (sender, e) =>
                {
                    new TClassTable(e.Parent, new Ref_CliDiffusion());
                };
            }
        }

        /// <summary>
        /// Distribution list table opened read-only; only its key column is kept.
        /// </summary>
        internal class Ref_CliDiffusion : TRefTable
        {
            public Ref_CliDiffusion() : base("clidiffusion")
            {
                TypeRW = TypeRW.Read;
                this.EvConstruction += (sender, e) =>
                {
                    // Order matters: ForceAll clears every column first, and Force then re-enables
                    // only no_clidiffusion. Reversing the two calls would also switch the key off.
                    e.Parent.Comportement.ForceAll(TypeRW.None);
                    e.Parent.Comportement.Force(TypeRW.Read, "no_clidiffusion");
                };
            }
        }

        /// <summary>
        /// Bit flags to combine with |, for example NomPrenom | Mail = 17. All sets all sixteen
        /// bits, including bits with no named criterion.
        /// </summary>
        [Flags]
        public enum RechercheCorrespondance : ushort
        {
            All = 0xFFFF,
            Aucun = 0,
            NomPrenom = 1,
            Adresse = 2,
            CodePostalVille = 4,
            Tel = 8,
            Mail = 16
        }

        /// <summary>
        /// A member taken as the reference in a duplicate group, with its candidate matches in
        /// MembreFusion.
        /// </summary>
        public class ClientDouble : IComparable<ClientDouble>
        {
            public long No_Membre;
            public MetierClient MetierClient;
            public List<ClientIndice> MembreFusion = new List<ClientIndice>();
            /// <summary>
            /// Compares No_Membre only, so sorting groups entries by member regardless of
            /// MetierClient; a null other throws.
            /// </summary>
            public int CompareTo(ClientDouble other)
            {
                return No_Membre.CompareTo(other.No_Membre);
            }
        }

        /// <summary>
        /// One candidate match, with its score in Indice and a MembreNotDouble marker.
        /// </summary>
        public class ClientIndice : IComparable<ClientIndice>
        {
            public long No_Membre;
            public double Indice;
            public MetierClient MetierClient;
            public bool MembreNotDouble;
            /// <summary>
            /// Orders by No_Membre alone; Indice plays no part in sorting.
            /// </summary>
            public int CompareTo(ClientIndice other)
            {
                return No_Membre.CompareTo(other.No_Membre);
            }
        }

    }

}
