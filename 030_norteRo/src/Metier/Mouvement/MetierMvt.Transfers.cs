using System;
using System.Collections.Generic;
using System.Linq;
using logger;
using RepGestionBase;
using RepGestionBase.Replication;
using RepMetier;

namespace norteRo.Metier.Mouvement
{
    /// <summary>
    /// Transfert de marchandises d'un magasin à un autre (a row of mvtent) : the sending store's
    /// document (mvtmagasin, typeent MutationSortiePartielle, sens -1) and the receiving store's
    /// (MutationEntreePartielle, sens +1, whose soustype low part says whether it is an internal
    /// order, LCVDemande, or a direct transfer, LCVTransfert), linked by mvtmagasinlien, each with
    /// its model lines (mvtlig) and size details (mvtdet: qt_cde asked, qt_mvt moved, qt_a
    /// refused). An internal order moves nothing until the goods are received (MiseTransfertBarre);
    /// a transfer moves what is asked at once.
    /// </summary>
    public partial class MetierMvt : CMetier
    {
        /// <summary>
        /// Politique de contrôle d'un transfert ; none given (0) takes the general one.
        /// </summary>
        [Flags]
        public enum PolitiqueDeSaisie
        {
            Systeme = 0,
            UneseulTypeMvtAutorise = 1,
            TypeMvtAutoriseSortir = 2,
        }

        /// <summary>
        /// Genre d'un document de transfert demandé
        /// </summary>
        [Flags]
        public enum TypeUniversalMvt
        {
            Aucun = 0,
            Commande = 1,
            DocCommandeInterne = 2,
            DocTransfert = 4,
            DocPreparationTransfert = 8,
            Retour = 16,
            Valorise = 32,
            TransfertUniversel = Commande | DocCommandeInterne | DocTransfert,
        }

        /// <summary>
        /// Ligne de transfert : a model to move from one store to another, by size.
        /// </summary>
        public class LigneTra
        {
            public class CTailles
            {
                public long No_LibTaille;
                public int Ordre;
                public int Qte;

                public CTailles(int Ordre)
                {
                    this.Ordre = Ordre;
                }
            }

            public TypeUniversalMvt TypeUniversalMvt;
            public long No_CritMod;
            public long No_MagasinE;
            public long No_MagasinR;
            public DateTime DateTra;
            public long? No_Collection;
            public Dictionary<string, CTailles> Tailles = new Dictionary<string, CTailles>();
        }

        /// <summary>
        /// Quantité reçue d'un code barre
        /// </summary>
        public class CodeQte
        {
            public string Code;
            public int Qte;
        }

        /// <summary>
        /// Code barre refusé à la réception : refErreur is the part refused (null: all of it).
        /// </summary>
        public class MAJCBErreur
        {
            public string ean;
            public string erreur;
            public CodeQte refErreur;
        }

        private TClassTable _MvtEnt;
        private long? _NoMvtMagasinLu;

        protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
        {
            _MvtEnt = new TClassTable(Parent, new Ref_MvtEnt(), ContexteCMetier);
            return new[] { _MvtEnt };
        }

        [ErreurAttribut("1 : le transfert n'a aucune ligne")]
        public override List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            var erreurs = new List<int>();
            if (!Documents().Any(d => d.GetTables("mvtlig").Any(l => !l.A_Supprimer)))
                erreurs.Add(1);
            return erreurs;
        }

        private IEnumerable<TClassTable> Documents()
        {
            return _MvtEnt.GetTables("mvtmagasin").Where(d => !d.A_Supprimer);
        }

        #region Chargement

        /// <summary>
        /// Le transfert d'un document de magasin ; in creation state when there is none.
        /// </summary>
        public static MetierMvt LoadFromMetierMvtMagasin(ContexteMetier Contexte, string NoMvtMagasin)
        {
            var mvt = new MetierMvt();
            long noMvtEnt = Contexte.SqlGet<long>("SELECT no_mvtent FROM mvtmagasin WHERE no_mvtmagasin = {0}", Convert.ToInt64(NoMvtMagasin));
            if (noMvtEnt != 0)
            {
                mvt.Load(Contexte, noMvtEnt);
                mvt._NoMvtMagasinLu = Convert.ToInt64(NoMvtMagasin);
            }
            return mvt;
        }

        public long? GetMvtEntNoMvtEnt()
        {
            return (long?)_MvtEnt["no_mvtent"];
        }

        /// <summary>
        /// Numéros des documents de ce genre (low part of their soustype)
        /// </summary>
        public IEnumerable<long> GetMvtMagasinsNoMvtMagasins(TypeRealMvt Type)
        {
            foreach (TClassTable document in Documents())
            {
                if (document["no_mvtmagasin"] != null && Configuration(document) == Type)
                    yield return (long)document["no_mvtmagasin"];
            }
        }

        /// <summary>
        /// Genre du document par lequel le transfert a été lu (the receiving one otherwise).
        /// </summary>
        public TypeRealMvt GetMvtEntTypeEntConfiguration()
        {
            TClassTable document = Documents().FirstOrDefault(d => (long?)d["no_mvtmagasin"] == _NoMvtMagasinLu)
                ?? Documents().FirstOrDefault(d => Convert.ToInt32(d["sens"]) > 0);
            return document == null ? 0 : Configuration(document);
        }

        private static TypeRealMvt Configuration(TClassTable Document)
        {
            return (TypeRealMvt)(Convert.ToInt32(Document["soustype"] ?? 0) & 0xFFFF);
        }

        #endregion

        #region Création

        /// <summary>
        /// Crée les transferts des lignes, one per sending and receiving store (key "E-R" into
        /// Metiers, which may already hold some): an internal order (DocCommandeInterne) asks the
        /// quantities, the other kinds move them. Valorise values the goods at cost times
        /// CoefPA. A size without an article in the sending store is left out (and noted in
        /// Erreurs). The transfers are saved when Sauvegarde is set, all in one transaction when
        /// Transaction is set.
        /// </summary>
        public static void ImportationTransfert(ContexteMetier Contexte, Dictionary<string, LigneTra> Lignes, Dictionary<string, MetierMvt> Metiers, string Libelle, decimal CoefPA,
            TypeUniversalMvt Type, PolitiqueDeSaisie Politique, string Tag, ULog Log, bool Sauvegarde, bool Transaction, List<string> Erreurs)
        {
            foreach (LigneTra ligne in Lignes.Values)
            {
                string cle = ligne.No_MagasinE + "-" + ligne.No_MagasinR;
                MetierMvt mvt;
                if (!Metiers.TryGetValue(cle, out mvt))
                {
                    mvt = new MetierMvt();
                    mvt.Prepare(Contexte, ligne, Libelle, CoefPA, Type, Politique, Tag);
                    Metiers.Add(cle, mvt);
                }
                mvt.AddLigne(Contexte, ligne, Type, CoefPA, Log, Erreurs);
            }
            if (!Sauvegarde)
                return;
            if (Transaction)
                Contexte.Transaction(true);
            try
            {
                foreach (MetierMvt mvt in Metiers.Values)
                {
                    if (mvt.IsCreation())
                        mvt.Sauvegarde(Contexte, true);
                }
                if (Transaction)
                    Contexte.Commit();
            }
            catch
            {
                if (Transaction)
                    Contexte.RollBack();
                throw;
            }
        }

        private void Prepare(ContexteMetier Contexte, LigneTra Ligne, string Libelle, decimal CoefPA, TypeUniversalMvt Type, PolitiqueDeSaisie Politique, string Tag)
        {
            _MvtEnt["libelle"] = Libelle ?? "";
            _MvtEnt["no_collection"] = Ligne.No_Collection;
            _MvtEnt["coef_pa"] = CoefPA;
            _MvtEnt["politiquedesaisie"] = (int)Politique;
            TypeRealMvt arrivee = (Type & TypeUniversalMvt.DocCommandeInterne) != 0 ? TypeRealMvt.LCVDemande : TypeRealMvt.LCVTransfert;
            TypeRealMvt depart = (Type & TypeUniversalMvt.Valorise) != 0 ? TypeRealMvt.Cession : TypeRealMvt.Sortie;
            AddDocument(Contexte, Ligne.No_MagasinE, Ligne.No_MagasinR, TypeRealMvt.MutationSortiePartielle, depart, -1, Ligne, Tag);
            AddDocument(Contexte, Ligne.No_MagasinR, Ligne.No_MagasinE, TypeRealMvt.MutationEntreePartielle, arrivee, 1, Ligne, Tag);
            EvApresSauvegardeAvantCommit += (sender, e) =>
            {
                TClassTable[] documents = Documents().ToArray();
                if (documents.Length == 2)
                    SauvegardeParBlock(0, new Instructions { new InstInsertLienMagic("mvtmagasinlien", new Field[] { Lien("no_mvtmagasinref", documents[0]), Lien("no_mvtmagasinvers", documents[1]) }, true) });
            };
        }

        private static MagicField Lien(string Champ, TClassTable Document)
        {
            MagicField numero = Document.GetMagicField("no_mvtmagasin");
            return new MagicField(Champ, numero.Value, numero.MagicID);
        }

        private void AddDocument(ContexteMetier Contexte, long NoMagasin, long NoMagasinLien, TypeRealMvt TypeEnt, TypeRealMvt SousType, int Sens, LigneTra Ligne, string Tag)
        {
            TClassTable document = _MvtEnt.GetTables("mvtmagasin").AddNewClassTable();
            document["no_magasin"] = NoMagasin;
            document["no_magasinlien"] = NoMagasinLien;
            document["no_collection"] = Ligne.No_Collection;
            document["code_ent"] = Contexte.SqlGet<long>("SELECT COALESCE(MAX(code_ent), 0) + 1 FROM mvtmagasin WHERE no_magasin = {0}", NoMagasin);
            document["datevaleur"] = Ligne.DateTra.Date;
            document["typeent"] = (int)TypeEnt;
            document["soustype"] = ((int)TypeEnt << 16) | (int)SousType;
            document["sens"] = Sens;
            document["maj"] = 0;
            document["tag"] = Tag ?? "";
            document["t_datecreate"] = DateTime.Now;
        }

        private void AddLigne(ContexteMetier Contexte, LigneTra Ligne, TypeUniversalMvt Type, decimal CoefPA, ULog Log, List<string> Erreurs)
        {
            bool demande = (Type & TypeUniversalMvt.DocCommandeInterne) != 0;
            foreach (TClassTable document in Documents())
            {
                long noMagasin = (long)document["no_magasin"];
                TClassTable ligne = document.GetTables("mvtlig").AddNewClassTable();
                ligne["no_critmod"] = Ligne.No_CritMod;
                ligne["maj"] = 0;
                foreach (LigneTra.CTailles taille in Ligne.Tailles.Values.OrderBy(t => t.Ordre))
                {
                    long noArticle = 0;
                    decimal pa = 0, pva = 0;
                    Contexte.SqlForEach("SELECT no_article, pa, pva, no_magasin = {2} FROM article WHERE no_critmod = {0} AND no_libtaille = {1} AND no_magasin IN ({2}, {3}) ORDER BY no_magasin = {2} DESC LIMIT 1", row =>
                    {
                        noArticle = row.GetInt64(0);
                        pa = row.GetDecimal(1);
                        pva = row.GetDecimal(2);
                    }, Ligne.No_CritMod, taille.No_LibTaille, noMagasin, Ligne.No_MagasinE);
                    if (noArticle == 0)
                    {
                        string message = string.Format("taille {0} du modèle {1} sans article dans le magasin {2}", taille.No_LibTaille, Ligne.No_CritMod, Ligne.No_MagasinE);
                        Log?.Warning(message);
                        Erreurs?.Add(message);
                        continue;
                    }
                    TClassTable detail = ligne.GetTables("mvtdet").AddNewClassTable();
                    detail["no_article"] = noArticle;
                    detail["qt_cde"] = taille.Qte;
                    detail["qt_mvt"] = demande ? 0 : taille.Qte;
                    detail["qt_a"] = 0;
                    detail["paht"] = (Type & TypeUniversalMvt.Valorise) != 0 ? Math.Round(pa * CoefPA, 4) : pa;
                    detail["pvttc"] = pva;
                }
            }
        }

        #endregion

        #region Réception

        /// <summary>
        /// Réception par codes barres du document d'arrivée d'un transfert: each size received
        /// gets qt_mvt = its quantity (at most what was asked; the excess is refused) and qt_a the
        /// rest; a code absent from the document is refused. Unless Partiel, the sizes not
        /// received are refused and the document is closed (maj 2). False when there is no such
        /// open document.
        /// </summary>
        public static Tuple<bool, List<MAJCBErreur>> MiseTransfertBarre(ContexteMetier Contexte, List<CodeQte> Codes, long NoMvtMagasin, ref ULog Log, DateTime Date, bool Partiel, TypeUniversalMvt Type, string Libelle)
        {
            var erreurs = new List<MAJCBErreur>();
            MetierMvt mvt = LoadFromMetierMvtMagasin(Contexte, NoMvtMagasin.ToString());
            TClassTable document = mvt.Documents().FirstOrDefault(d => (long?)d["no_mvtmagasin"] == NoMvtMagasin);
            if (document == null || Convert.ToInt32(document["maj"]) == 2)
                return Tuple.Create(false, erreurs);

            var details = new Dictionary<string, TClassTable>();
            foreach (TClassTable ligne in document.GetTables("mvtlig"))
            {
                foreach (TClassTable detail in ligne.GetTables("mvtdet"))
                {
                    foreach (string code in Contexte.SqlList<string>("SELECT TRIM(c.code) FROM article AS a JOIN critcode AS cc ON (cc.no_critmod = a.no_critmod AND cc.no_libtaille = a.no_libtaille) JOIN code AS c ON (c.no_code = cc.no_code) WHERE a.no_article = {0}", detail["no_article"]))
                    {
                        if (!details.ContainsKey(code))
                            details.Add(code, detail);
                    }
                }
            }
            var recus = new HashSet<TClassTable>();
            foreach (CodeQte code in Codes)
            {
                string ean = (code.Code ?? "").Trim().TrimStart('0');
                TClassTable detail;
                if (!details.TryGetValue(ean, out detail) && !details.TryGetValue((code.Code ?? "").Trim(), out detail))
                {
                    erreurs.Add(new MAJCBErreur { ean = code.Code, erreur = "article absent du transfert" });
                    continue;
                }
                int demande = Convert.ToInt32(detail["qt_cde"]);
                int recu = (recus.Contains(detail) ? Convert.ToInt32(detail["qt_mvt"]) : 0) + code.Qte;
                if (recu > demande)
                {
                    erreurs.Add(new MAJCBErreur { ean = code.Code, erreur = "quantité reçue supérieure à la quantité attendue", refErreur = new CodeQte { Code = code.Code, Qte = recu - demande } });
                    recu = demande;
                }
                detail["qt_mvt"] = recu;
                detail["qt_a"] = Partiel ? 0 : demande - recu;
                recus.Add(detail);
            }
            if (!Partiel)
            {
                foreach (TClassTable detail in details.Values.Distinct().Where(d => !recus.Contains(d)))
                {
                    detail["qt_mvt"] = 0;
                    detail["qt_a"] = Convert.ToInt32(detail["qt_cde"]);
                }
                document["maj"] = 2;
                document["datevalidation"] = Date.Date;
            }
            Log?.Info("{0} : {1}", Libelle, document["code_ent"]);
            mvt.Sauvegarde(Contexte, true);
            return Tuple.Create(true, erreurs);
        }

        #endregion

        class Ref_MvtEnt : TRefTable
        {
            public Ref_MvtEnt() : base("mvtent")
            {
                TypeRW = TypeRW.Read;
                EvConstruction += (sender, e) =>
                {
                    new TClassTables(e.Parent, new Ref_MvtMagasin());
                };
            }
        }

        class Ref_MvtMagasin : TRefTable
        {
            public Ref_MvtMagasin() : base("mvtmagasin")
            {
                TypeRW = TypeRW.Read;
                EvConstruction += (sender, e) =>
                {
                    new TClassTables(e.Parent, new Ref_MvtLig());
                };
            }
        }

        class Ref_MvtLig : TRefTable
        {
            public Ref_MvtLig() : base("mvtlig")
            {
                TypeRW = TypeRW.Read;
                EvConstruction += (sender, e) =>
                {
                    new TClassTables(e.Parent, new TRefTable("mvtdet") { TypeRW = TypeRW.Read });
                };
            }
        }
    }
}
