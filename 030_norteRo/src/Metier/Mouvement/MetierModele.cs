using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RepCommon.Constantes;
using RepGestionBase;
using RepGestionBase.Replication;
using RepMetier;
using TemplateObjet.API;

namespace norteRo.Metier.Mouvement
{
    /// <summary>
    /// Modèles (table modele), their criteria (critmod) and their codes (code, linked to an
    /// article's criterion and size by critcode). An instance is one model, with its free
    /// properties (propriete1..60) and its criteria, saved through the replication.
    /// </summary>
    public class MetierModele : CMetier
    {
        private TClassTable _Modele;
        private TClassTables _CritMods;
        private readonly Dictionary<TClassTable, CritMod> _DicCritMod = new Dictionary<TClassTable, CritMod>();

        /// <summary>
        /// Tailles du modèle en saisie, in their order (see GetTailles)
        /// </summary>
        internal readonly List<Taille> _EncoursListeTaille = new List<Taille>();

        protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
        {
            var modele = new TRefTable("modele") { TypeRW = TypeRW.Read };
            modele.EvConstruction += (sender, e) =>
            {
                _CritMods = new TClassTables(e.Parent, new TRefTable("critmod") { TypeRW = TypeRW.Read });
            };
            _DicCritMod.Clear();
            _EncoursListeTaille.Clear();
            _Modele = new TClassTable(Parent, modele, ContexteCMetier);
            return new[] { _Modele };
        }

        /// <summary>
        /// Modèle-critère (critmod) du modèle, with the sizes its articles have (read by
        /// GetTailles).
        /// </summary>
        public class CritMod
        {
            internal readonly TClassTable _CritMod;
            internal readonly HashSet<long> _TaillesArticles = new HashSet<long>();

            internal CritMod(TClassTable CritMod)
            {
                _CritMod = CritMod;
            }

            public long? No_CritMod => (long?)_CritMod["no_critmod"];

            public MagicNumber MagicCritMod => _CritMod.MagicNumber;

            /// <summary>
            /// Indique si le critère a un article de cette taille (in any store)
            /// </summary>
            public bool isArticleExiste(long No_LibTaille)
            {
                return _TaillesArticles.Contains(No_LibTaille);
            }
        }

        /// <summary>
        /// Taille (libtaille) d'un modèle. A size without a label ("" or ".") is an empty column of
        /// its grid.
        /// </summary>
        public class Taille
        {
            internal Taille(long No_LibTaille, string Libelle, int OrdreTaille)
            {
                this.No_LibTaille = No_LibTaille;
                this.OrdreTaille = OrdreTaille;
                IsLibelle = Libelle.Trim() != "" && Libelle.Trim() != ".";
            }

            public long? No_LibTaille { get; }

            public int OrdreTaille { get; }

            public bool IsLibelle { get; }
        }

        /// <summary>
        /// Critères du modèle, hors ceux à supprimer
        /// </summary>
        public IEnumerable<CritMod> GetCritMods()
        {
            foreach (TClassTable critmod in _CritMods.A_Afficher)
            {
                CritMod crit;
                if (!_DicCritMod.TryGetValue(critmod, out crit))
                {
                    crit = new CritMod(critmod);
                    _DicCritMod.Add(critmod, crit);
                }
                yield return crit;
            }
        }

        public CritMod GetCritMod(long No_CritMod)
        {
            return GetCritMods().FirstOrDefault(c => c.No_CritMod == No_CritMod);
        }

        public CritMod GetCritMod(MagicNumber MagicCritMod)
        {
            return GetCritMods().FirstOrDefault(c => c.MagicCritMod.Magic == MagicCritMod.Magic);
        }

        public Taille GetTaille(long No_LibTaille)
        {
            return _EncoursListeTaille.FirstOrDefault(t => t.No_LibTaille == No_LibTaille);
        }

        /// <summary>
        /// Lit les tailles du modèle (_EncoursListeTaille): those of its size grid (No_Grille_Taille,
        /// else the model's) and those its criteria have articles in, with, when
        /// TaillesDesCodes, the sizes codes are entered for; in-quarantine sizes only when
        /// AvecQuarantaine. Each criterion learns which sizes it has articles in. Without Recharger,
        /// sizes already read are kept.
        /// </summary>
        public void GetTailles(ContexteMetier Contexte, bool Recharger, bool TaillesDesCodes, bool AvecQuarantaine, long? No_Grille_Taille)
        {
            if (!Recharger && _EncoursListeTaille.Count > 0)
            {
                return;
            }
            long[] critmods = GetCritMods().Where(c => c.No_CritMod.HasValue).Select(c => c.No_CritMod.Value).ToArray();
            long? grille = No_Grille_Taille ?? (_Modele["no_grille_taille"] == null ? (long?)null : Convert.ToInt64(_Modele["no_grille_taille"]));
            _EncoursListeTaille.Clear();
            Contexte.SqlForEach(@"SELECT no_libtaille, libelle, ordre FROM libtaille WHERE (no_grille_taille = {0}
                    OR no_libtaille IN (SELECT no_libtaille FROM article WHERE no_critmod = ANY({1}))
                    OR ({2} AND no_libtaille IN (SELECT no_libtaille FROM critcode WHERE no_critmod = ANY({1}))))
                    AND (quarantaine = 0 OR {3}) ORDER BY ordre, no_libtaille",
                r => _EncoursListeTaille.Add(new Taille(r.GetInt64(0), r.GetString(1), r.GetInt32(2))), grille, critmods, TaillesDesCodes, AvecQuarantaine);
            foreach (CritMod crit in GetCritMods())
            {
                crit._TaillesArticles.Clear();
            }
            Contexte.SqlForEach("SELECT DISTINCT no_critmod, no_libtaille FROM article WHERE no_critmod = ANY({0}) AND no_libtaille IS NOT NULL", r =>
            {
                GetCritMod(r.GetInt64(0))?._TaillesArticles.Add(r.GetInt64(1));
            }, critmods);
        }

        public override List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            return new List<int>();
        }

        /// <summary>
        /// Valeur de la propriété libre de ce niveau (propriete{Niveau}, as text); "" for none.
        /// </summary>
        public string GetModelePropriete(byte Niveau)
        {
            return Convert.ToString(_Modele["propriete" + Niveau]) ?? "";
        }

        /// <summary>
        /// Donne sa valeur à la propriété de ce niveau, as typed, or trimmed and in lower case as
        /// the labels are kept (Minuscule).
        /// </summary>
        public void SetModelePropriete(byte Niveau, string Valeur, bool Minuscule)
        {
            _Modele["propriete" + Niveau] = Minuscule ? (Valeur ?? "").Trim().ToLower() : Valeur;
        }

        /// <summary>
        /// Type de code des GTIN (code.type)
        /// </summary>
        private const int TypeGTIN = 14;

        /// <summary>
        /// Code de référence des modèles qui n'en ont pas (coderef empty): the numbers that follow
        /// the largest numeric one, in the order of the models, through the replication.
        /// </summary>
        public static void CalculRefModele(ContexteMetier Contexte)
        {
            long suivant = Contexte.SqlGet<long>("SELECT COALESCE(MAX(coderef::bigint), 0) FROM modele WHERE coderef ~ '^[0-9]+$' AND length(coderef) <= 18");
            var instructions = new Instructions();
            foreach (long no in Contexte.SqlList<long>("SELECT no_modele FROM modele WHERE COALESCE(coderef, '') = '' AND quarantaine = 0 ORDER BY no_modele"))
            {
                instructions.Add(new InsUpdateMagic("modele", new Field("coderef", (++suivant).ToString(CultureInfo.InvariantCulture)), no));
            }
            if (instructions.Count > 0)
            {
                Contexte.SendToReplicateur(instructions, RepPriorities.daemon, JobTypes.RDM);
            }
        }

        /// <summary>
        /// Code de référence des critères qui n'en ont pas (coderef empty): within its model, the
        /// numbers that follow the largest numeric one of the model's criteria.
        /// </summary>
        public static void CalculRefCritMod(ContexteMetier Contexte)
        {
            var suivants = Contexte.SqlMap<long, long>("SELECT no_modele, COALESCE(MAX(CASE WHEN coderef ~ '^[0-9]+$' AND length(coderef) <= 18 THEN coderef::bigint END), 0) FROM critmod GROUP BY no_modele");
            var instructions = new Instructions();
            Contexte.SqlForEach("SELECT no_critmod, no_modele FROM critmod WHERE COALESCE(coderef, '') = '' AND quarantaine = 0 ORDER BY no_critmod", r =>
            {
                long modele = r.GetInt64(1);
                long suivant;
                suivants.TryGetValue(modele, out suivant);
                suivants[modele] = ++suivant;
                instructions.Add(new InsUpdateMagic("critmod", new Field("coderef", suivant.ToString(CultureInfo.InvariantCulture)), r.GetInt64(0)));
            });
            if (instructions.Count > 0)
            {
                Contexte.SendToReplicateur(instructions, RepPriorities.daemon, JobTypes.RDM);
            }
        }

        /// <summary>
        /// GTIN des articles qui n'en ont pas (no code of type 14 for their criterion and size):
        /// EAN-13 codes of the in-store range (prefix 2), the serials following the largest one
        /// given, each a new code linked by critcode, through the replication.
        /// </summary>
        public static void CalculGTIN(ContexteMetier Contexte)
        {
            long serie = Contexte.SqlGet<long>("SELECT COALESCE(MAX(substring(code, 2, 11)::bigint), 0) FROM code WHERE type = {0} AND code ~ '^2[0-9]+$' AND length(code) = 13", TypeGTIN);
            var instructions = new Instructions();
            Contexte.SqlForEach("SELECT DISTINCT a.no_critmod, a.no_libtaille FROM article AS a WHERE a.quarantaine = 0 AND NOT EXISTS (SELECT 1 FROM critcode AS cc JOIN code AS co ON (co.no_code = cc.no_code) WHERE cc.no_critmod = a.no_critmod AND cc.no_libtaille = a.no_libtaille AND co.type = {0}) ORDER BY a.no_critmod, a.no_libtaille", r =>
            {
                string gtin = Ean13.CalculEan("2" + (++serie).ToString("D11", CultureInfo.InvariantCulture));
                var code = new MagicField("no_code");
                instructions.Add(new InsInsertMagic("code", code, new Field("code", gtin), new NumField("type", TypeGTIN.ToString(CultureInfo.InvariantCulture))));
                instructions.Add(new InsInsertMagic("critcode", new MagicField("no_code", "", code.MagicID), new Field("no_critmod", r.GetInt64(0)), new Field("no_libtaille", r.GetInt64(1))));
            }, TypeGTIN);
            if (instructions.Count > 0)
            {
                Contexte.SendToReplicateur(instructions, RepPriorities.daemon, JobTypes.RDM);
            }
        }
    }
}
