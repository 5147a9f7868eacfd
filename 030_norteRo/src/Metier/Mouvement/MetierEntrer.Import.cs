/*
 * Builds stock movement vouchers of one store in memory, as an entmvt row holding ligmvt lines
 * that hold detmvt rows, and saves them. ImportAEParDIC prepares one voucher for increases and one
 * for decreases, fills them through AddDetail, then saves those that have lines in a single
 * transaction. GetNoEntetes reads the saved numbers back from the returned voucher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LoadResources;
using RepCommon;
using RepGestionBase;
using RepMetier;

namespace norteRo.Metier.Mouvement
{
    /// <summary>
    /// Bon de mouvement d'un magasin (a row of entmvt) with its model lines (ligmvt) and size
    /// details (detmvt.qt_liv). An adjustment on error (AE) is made of an "entrée diverse" for the
    /// quantities to add and a "sortie diverse" for those to take away (RepCommon.TypeMvt in
    /// flag_type), both returned by GetNoEntetes.
    /// </summary>
    public partial class MetierEntrer : CMetier
    {
        private TClassTable _EntMvt;
        /// <summary>
        /// Vouchers saved by ImportAEParDIC, both kept on the increase voucher; empty for any other
        /// instance.
        /// </summary>
        private readonly List<MetierEntrer> _Entetes = new List<MetierEntrer>();

        protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
        {
            _EntMvt = new TClassTable(Parent, new Ref_EntMvt(), ContexteCMetier);
            return new[] { _EntMvt };
        }

        /// <summary>
        /// Code 1 added below is the number in this attribute's text; keep the two in step when
        /// adding checks.
        /// </summary>
        [ErreurAttribut("1 : le magasin du mouvement n'est pas défini")]
        public override List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            var erreurs = new List<int>();
            if (_EntMvt["no_magasin"] == null)
                erreurs.Add(1);
            return erreurs;
        }

        /// <summary>
        /// Ajustement sur erreur d'un magasin : quantities by model (no_critmod) and size
        /// (no_libtaille), positive to add, negative to take away, saved at once. A size without an
        /// article in the store is refused.
        /// </summary>
        public static MetierEntrer ImportAEParDIC(ContexteMetier Contexte, long NoMagasin, Dictionary<long, Dictionary<long, int>> Quantites, string Libelle)
        {
            var entrees = new MetierEntrer();
            var sorties = new MetierEntrer();
            entrees.Prepare(NoMagasin, TypeMvt.Entree, Libelle);
            sorties.Prepare(NoMagasin, TypeMvt.Sortie, Libelle);
            // Example: {10: {3: 2, 4: -1, 5: 0}} puts 2 of size 3 of model 10 on the increase
            // voucher and 1 of size 4 on the decrease voucher, and skips size 5.
            foreach (var modele in Quantites)
            {
                foreach (var taille in modele.Value)
                {
                    // A zero quantity moves nothing, so it creates neither a lookup nor a line.
                    if (taille.Value == 0)
                        continue;
                    long noArticle = 0;
                    decimal pa = 0, pva = 0;
                    // If several articles match, the last row read wins; if none does, noArticle
                    // stays 0.
                    Contexte.SqlForEach("SELECT no_article, pa, pva FROM article WHERE no_critmod = {0} AND no_libtaille = {1} AND no_magasin = {2}", row =>
                    {
                        noArticle = row.GetInt64(0);
                        pa = row.GetDecimal(1);
                        pva = row.GetDecimal(2);
                    }, modele.Key, taille.Key, NoMagasin);
                    // This throws before the transaction opens, so a missing size leaves the
                    // database untouched.
                    if (noArticle == 0)
                        throw new LException("Aucun article du modèle {0} dans la taille {1} pour ce magasin", modele.Key, taille.Key);
                    (taille.Value > 0 ? entrees : sorties).AddDetail(modele.Key, noArticle, Math.Abs(taille.Value), pa, pva);
                }
            }
            Contexte.Transaction(true);
            try
            {
                foreach (MetierEntrer entete in new[] { entrees, sorties })
                {
                    // A voucher with no line is neither saved nor recorded, so an import with only
                    // increases saves one voucher.
                    if (entete._EntMvt.GetTables("ligmvt").Any())
                    {
                        entete.Sauvegarde(Contexte, true);
                        // Both vouchers are recorded on entrees, the one returned, even when
                        // entrees itself was not saved.
                        entrees._Entetes.Add(entete);
                    }
                }
                Contexte.Commit();
            }
            catch
            {
                // Any save failure undoes both vouchers before the exception goes on to the
                // caller.
                Contexte.RollBack();
                throw;
            }
            return entrees;
        }

        /// <summary>
        /// Numéros des bons de mouvement créés
        /// </summary>
        public IEnumerable<long> GetNoEntetes()
        {
            // With nothing recorded, the instance itself is read, so a voucher built otherwise
            // still yields its own number. Vouchers without no_entmvt are skipped.
            foreach (MetierEntrer entete in _Entetes.Count > 0 ? _Entetes : new List<MetierEntrer> { this })
            {
                if (entete._EntMvt["no_entmvt"] != null)
                    yield return (long)entete._EntMvt["no_entmvt"];
            }
        }

        private void Prepare(long NoMagasin, TypeMvt Type, string Libelle)
        {
            _EntMvt["no_magasin"] = NoMagasin;
            _EntMvt["date_ent"] = DateTime.Today;
            _EntMvt["datevaleur"] = DateTime.Today;
            _EntMvt["flag_type"] = (short)Type;
            _EntMvt["memo"] = Libelle ?? "";
        }

        /// <summary>
        /// Keeps one ligmvt per model, whose qt_liv is the sum over its sizes. For example, 2 of
        /// size 3 and then 5 of size 4 of model 10 give one line with qt_liv 7 and two detmvt rows.
        /// </summary>
        private void AddDetail(long NoCritmod, long NoArticle, int Qte, decimal PA, decimal PV)
        {
            TClassTable ligne = _EntMvt.GetTables("ligmvt").FirstOrDefault(l => (long?)l["no_critmod"] == NoCritmod);
            if (ligne == null)
            {
                ligne = _EntMvt.GetTables("ligmvt").AddNewClassTable();
                ligne["no_critmod"] = NoCritmod;
                // Set to 0 so that the unboxing cast below finds an int rather than null.
                ligne["qt_liv"] = 0;
            }
            ligne["qt_liv"] = (int)ligne["qt_liv"] + Qte;
            TClassTable detail = ligne.GetTables("detmvt").AddNewClassTable();
            detail["no_article"] = NoArticle;
            detail["qt_liv"] = Qte;
            detail["pa"] = PA;
            detail["pv"] = PV;
        }

        /// <summary>
        /// Each entmvt built gets a ligmvt collection through EvConstruction, which is what
        /// GetTables("ligmvt") reads above.
        /// </summary>
        class Ref_EntMvt : TRefTable
        {
            public Ref_EntMvt() : base("entmvt")
            {
                TypeRW = TypeRW.Read;
                EvConstruction += (sender, e) =>
                {
                    new TClassTables(e.Parent, new Ref_LigMvt());
                };
            }
        }

        /// <summary>
        /// In the same way, each ligmvt gets the detmvt collection that AddDetail fills.
        /// </summary>
        class Ref_LigMvt : TRefTable
        {
            public Ref_LigMvt() : base("ligmvt")
            {
                TypeRW = TypeRW.Read;
                EvConstruction += (sender, e) =>
                {
                    new TClassTables(e.Parent, new TRefTable("detmvt") { TypeRW = TypeRW.Read });
                };
            }
        }
    }
}
