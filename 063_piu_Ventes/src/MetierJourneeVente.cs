using System;
using System.Collections.Generic;
using LoadResources;
using RepGestionBase;
using RepMetier;

namespace piu_Ventes
{
    /// <summary>
    /// Journée de vente (table entvte) : the sales of one till of a store on one date. A closed day
    /// (cloture) takes no more sales: the same till then goes on in the next hundred (till 1 →
    /// 101 → 201...), as a new day of its own.
    /// </summary>
    public class MetierJourneeVente : CMetier
    {
        private TClassTable _EntVte;

        /// <summary>
        /// Les ventes créées sur la journée sont des ventes à distance.
        /// </summary>
        public bool InfoTicketVC { get; set; }

        protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
        {
            _EntVte = new TClassTable(Parent, new Ref_EntVte(), ContexteCMetier);
            return new[] { _EntVte };
        }

        [ErreurAttribut("1 : le magasin de la journée n'est pas défini")]
        public override List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            var erreurs = new List<int>();
            if (_EntVte["no_magasin"] == null)
                erreurs.Add(1);
            return erreurs;
        }

        #region Chargement

        /// <summary>
        /// La journée de la vente de ce numéro ; in creation state when there is no such sale.
        /// </summary>
        public static MetierJourneeVente LoadLigVte(ContexteMetier Contexte, long No_LigVte)
        {
            var jv = new MetierJourneeVente();
            long no = Contexte.SqlGet<long>("SELECT no_entvte FROM ligvte WHERE no_ligvte = {0}", No_LigVte);
            if (no != 0)
                jv.Load(Contexte, no);
            return jv;
        }

        /// <summary>
        /// La journée d'une caisse d'un magasin (by its code) à une date. When there is none it is
        /// in creation state: prepared for that store, date and till when retourNouvelle is set,
        /// empty otherwise.
        /// </summary>
        public static MetierJourneeVente LoadEntVte(ContexteMetier Contexte, DateTime DateVte, int CodeMagasin, int Caisse, bool retourNouvelle = true)
        {
            var jv = new MetierJourneeVente();
            long noMagasin = Contexte.SqlGet<long>("SELECT no_magasin FROM magasin WHERE code_magasin = {0}", CodeMagasin);
            long no = Contexte.SqlGet<long>("SELECT no_entvte FROM entvte WHERE no_magasin = {0} AND date_vte = {1} AND caisse = {2} ORDER BY no_entvte LIMIT 1", noMagasin, DateVte.Date, Caisse);
            if (no != 0)
                jv.Load(Contexte, no);
            else if (retourNouvelle && noMagasin != 0)
                jv.Prepare(noMagasin, DateVte, Caisse);
            return jv;
        }

        /// <summary>
        /// La journée où enregistrer des ventes d'une caisse (0 to 99) d'un magasin à une date: the
        /// first day of the till's hundreds (Caisse, Caisse + 100...) that is not closed, or a new
        /// one on the first free hundred; with NouvelleCaisse, always a new day on the first free
        /// hundred. A new day is saved here when Sauvegarde is set.
        /// </summary>
        public static MetierJourneeVente AutoCreateVente(ContexteMetier Contexte, DateTime DateVte, long NoMagasin, short Caisse, bool NouvelleCaisse = false, bool Sauvegarde = false, bool InfoTicketVC = false)
        {
            var jours = new Dictionary<int, bool>();
            Contexte.SqlForEach("SELECT caisse, cloture FROM entvte WHERE no_magasin = {0} AND date_vte = {1} AND caisse % 100 = {2}", row =>
                jours[Convert.ToInt32(row.GetValue(0))] = Convert.ToBoolean(row.GetValue(1)), NoMagasin, DateVte.Date, (int)Caisse % 100);
            var jv = new MetierJourneeVente { InfoTicketVC = InfoTicketVC };
            for (int caisse = Caisse % 100; ; caisse += 100)
            {
                bool cloture;
                if (!jours.TryGetValue(caisse, out cloture))
                {
                    jv.Prepare(NoMagasin, DateVte, caisse);
                    if (Sauvegarde)
                        jv.Sauvegarde(Contexte, true);
                    return jv;
                }
                if (!cloture && !NouvelleCaisse)
                {
                    jv.Load(Contexte, Contexte.SqlGet<long>("SELECT no_entvte FROM entvte WHERE no_magasin = {0} AND date_vte = {1} AND caisse = {2} ORDER BY no_entvte LIMIT 1", NoMagasin, DateVte.Date, caisse));
                    return jv;
                }
            }
        }

        private void Prepare(long NoMagasin, DateTime DateVte, int Caisse)
        {
            _EntVte["no_magasin"] = NoMagasin;
            _EntVte["date_vte"] = DateVte.Date;
            _EntVte["caisse"] = Caisse;
            _EntVte["cloture"] = false;
        }

        #endregion

        #region Ventes de la journée

        /// <summary>
        /// Nouvelle vente de la journée par ce vendeur, numbered after the day's last sale of this
        /// station (n_debit: the counter above the 14 bits of the station's NUR).
        /// </summary>
        public MetierDebit CreateDebit(ContexteMetier Contexte, long NoVendeur, bool ModeEcole)
        {
            if (IsCreation())
                throw new LException("La journée de vente n'est pas enregistrée");
            // A day saved without reload (as the shop link saves a new one) has its number read back.
            if (GetEntVteNoEntVte() == 0)
                Load(Contexte, Contexte.SqlGet<long>("SELECT no_entvte FROM entvte WHERE no_magasin = {0} AND date_vte = {1} AND caisse = {2} ORDER BY no_entvte LIMIT 1", GetEntVteNoMagasin(), ((DateTime)_EntVte["date_vte"]).Date, Convert.ToInt32(_EntVte["caisse"])));
            long compteur = Contexte.SqlGet<long>("SELECT COALESCE(MAX(n_debit >> 14), 0) FROM ligvte WHERE no_entvte = {0} AND (n_debit & 16383) = {1}", GetEntVteNoEntVte(), Contexte.NUR);
            return MetierDebit.Create(Contexte, this, NoVendeur, ((compteur + 1) << 14) | Contexte.NUR, ModeEcole, InfoTicketVC);
        }

        /// <summary>
        /// La vente de ce numéro, read with its lines and payments.
        /// </summary>
        public MetierDebit LoadDebit(ContexteMetier Contexte, long No_LigVte)
        {
            return MetierDebit.LoadDebit(Contexte, No_LigVte, this);
        }

        /// <summary>
        /// La vente de la journée qui porte ce numéro de débit ; null when none does.
        /// </summary>
        public MetierDebit LoadNDebit(ContexteMetier Contexte, long NDebit)
        {
            long no = Contexte.SqlGet<long>("SELECT no_ligvte FROM ligvte WHERE no_entvte = {0} AND n_debit = {1}", GetEntVteNoEntVte(), NDebit);
            return no == 0 ? null : LoadDebit(Contexte, no);
        }

        #endregion

        public long GetEntVteNoEntVte()
        {
            return (long?)_EntVte["no_entvte"] ?? 0;
        }

        public long GetEntVteNoMagasin()
        {
            return (long?)_EntVte["no_magasin"] ?? 0;
        }

        public int? GetCodeMagasin()
        {
            return (int?)_EntVte.GetTable("magasin")?["code_magasin"];
        }

        public DateTime GetEntVteDateVte()
        {
            return (DateTime)_EntVte["date_vte"];
        }

        public int GetEntVteCaisse()
        {
            return (int)_EntVte["caisse"];
        }

        /// <summary>
        /// La journée est close.
        /// </summary>
        public bool IsFinDeJournee
        {
            get { return (bool?)_EntVte["cloture"] ?? false; }
        }

        class Ref_EntVte : TRefTable
        {
            public Ref_EntVte() : base("entvte")
            {
                TypeRW = TypeRW.Read;
                EvConstruction += (sender, e) =>
                {
                    new TClassTable(e.Parent, new TRefTable("magasin") { TypeRW = TypeRW.LECTURE });
                };
            }
        }
    }
}
