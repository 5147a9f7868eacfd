/*
 * Wraps one row of bon, together with its code row, as a business object. NewClass builds the
 * table tree once, and the static loaders fill it by number, by code or by transaction. The
 * getters and setters then read and write its columns in place. Before the base save, Sauvegarde
 * gives a new voucher with no code a code row tied to its own number, and ListCheckData returns
 * the numbers of the rules the voucher breaks.
 */
using System;
using System.Collections.Generic;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepMetier;

namespace norteRo.Metier.Vente
{
    /// <summary>
    /// Bon (table bon) : a credit note, gift or discount voucher, an amount or a percentage, for a
    /// customer or anyone, with its barcode (bon.no_code → code). A new voucher without a code
    /// gets its own number as code. n_retour counts the times it was taken back in payment.
    /// </summary>
    public class MetierBon : CMetier
    {
        /// <summary>
        /// Genre (code.type) des codes de bon, apart from the article codes (RepCommon.ConditionCode).
        /// </summary>
        private const int TypeCodeBon = 3;

        /// <summary>
        /// Root table of the voucher, set by NewClass. Every getter and setter goes through it, so
        /// none of them can work before the tree is built.
        /// </summary>
        private TClassTable _Bon;

        protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
        {
            // Ref_Bon's construction handler adds the code child table and the column defaults,
            // and both GetTable("code") and the getters rely on them.
            _Bon = new TClassTable(Parent, new Ref_Bon(), ContexteCMetier);
            return new[] { _Bon };
        }

        /// <summary>
        /// The numbers returned below match this attribute's text: 1 for a missing currency, 2 for
        /// no value at all.
        /// </summary>
        [ErreurAttribut("1 : la monnaie du bon n'est pas définie\r\n2 : le bon n'a ni montant ni pourcentage")]
        public override List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            var erreurs = new List<int>();
            if (_Bon["no_monnaies"] == null)
                erreurs.Add(1);
            // Error 2 needs both values at 0, and a null pourcentage counts as 0. So montant 0
            // with pourcentage null or 0 fails, while montant 0 with pourcentage 10 passes.
            if (GetBonMontant() == 0 && ((decimal?)_Bon["pourcentage"] ?? 0) == 0)
                erreurs.Add(2);
            return erreurs;
        }

        public override void Sauvegarde(ContexteMetier ContexteMetier, bool Reload = false)
        {
            // Only a voucher being created and still without a code gets one. A code already set,
            // whatever its value, is kept.
            if (IsCreation() && _Bon.GetTable("code")["code"] == null)
            {
                TClassTable code = _Bon.GetTable("code");
                code["code"] = "";
                code["type"] = TypeCodeBon;
                // The magic field links the code to the MagicID of no_bon, which is how a new
                // voucher gets its own number as code. It has to be in place before
                // base.Sauvegarde writes the rows.
                code.SetMagicField("code", new MagicField("code", "", _Bon.GetMagicField("no_bon").MagicID));
            }
            base.Sauvegarde(ContexteMetier, Reload);
        }

        public static MetierBon LoadFromBon(ContexteMetier Contexte, long No_Bon)
        {
            var bon = new MetierBon();
            bon.Load(Contexte, No_Bon);
            return bon;
        }

        public static MetierBon LoadFromBon(ContexteMetier Contexte, string No_Bon)
        {
            // Convert.ToInt64 throws FormatException on text that is not an integer, and turns
            // null into 0.
            return LoadFromBon(Contexte, Convert.ToInt64(No_Bon));
        }

        /// <summary>
        /// Le bon de ce code ; in creation state when none has it.
        /// </summary>
        public static MetierBon LoadFromCode(ContexteMetier Contexte, string Code)
        {
            // The code is trimmed and a null code is searched as an empty one. When several
            // vouchers share the code, ORDER BY no_bon DESC keeps the highest number.
            long no = Contexte.SqlGet<long>("SELECT b.no_bon FROM bon AS b JOIN code AS c ON (c.no_code = b.no_code) WHERE c.code = {0} ORDER BY b.no_bon DESC LIMIT 1", (Code ?? "").Trim());
            var bon = new MetierBon();
            // When no voucher matches, the query gives 0 and nothing is loaded. The caller still
            // gets an object, never null, left in creation state.
            if (no != 0)
                bon.Load(Contexte, no);
            return bon;
        }

        /// <summary>
        /// Les bons créés sous ce code de transaction
        /// </summary>
        public static List<MetierBon> ObtenirBonsDeLaTransaction(ContexteMetier Contexte, string TransacGUID)
        {
            var bons = new List<MetierBon>();
            // One query collects the numbers in ascending order, then each voucher is loaded
            // separately. A transaction with no voucher gives an empty list.
            foreach (long no in Contexte.SqlList<long>("SELECT no_bon FROM bon WHERE transac_guid = {0} ORDER BY no_bon", TransacGUID))
                bons.Add(LoadFromBon(Contexte, no));
            return bons;
        }

        public long? GetBonNoBon()
        {
            return (long?)_Bon["no_bon"];
        }

        public string GetBonCode()
        {
            // Gives null when the code row has no code, otherwise the code without surrounding
            // spaces.
            return ((string)_Bon.GetTable("code")["code"])?.Trim();
        }

        public decimal GetBonMontant()
        {
            // Unboxing to decimal needs a value in montant. Ref_Bon sets 0 on construction, so a
            // new voucher reads 0.
            return (decimal)_Bon["montant"];
        }

        public long? GetBonNoMembre()
        {
            return (long?)_Bon["no_membre"];
        }

        public int GetBonNRetour()
        {
            return (int)_Bon["n_retour"];
        }

        public int GetBonReserve()
        {
            return (int)_Bon["reservation"];
        }

        public TypeQuarantaine GetBonQuarantaine()
        {
            // Uses Convert.ToInt32 rather than a cast, because SetBonQuarantaine stores a short
            // and a boxed short can't be unboxed straight to int.
            return (TypeQuarantaine)Convert.ToInt32(_Bon["quarantaine"]);
        }

        public DateTime? GetBonDateValidite()
        {
            return (DateTime?)_Bon["date_validite"];
        }

        public void SetBonDateEmis(ContexteMetier Contexte, DateTime DateEmis)
        {
            // Only the date part is kept, so any time of day is stored as midnight of that day.
            _Bon["date_emis"] = DateEmis.Date;
        }

        public void SetBonDateValidite(DateTime? DateValidite)
        {
            // A null clears the validity date. A value loses its time of day, as in
            // SetBonDateEmis.
            _Bon["date_validite"] = DateValidite?.Date;
        }

        public void SetBonLibelle(string Libelle)
        {
            _Bon["libelle"] = Libelle;
        }

        public void SetBonNoMonnaies(long NoMonnaies)
        {
            _Bon["no_monnaies"] = NoMonnaies;
        }

        public void SetBonMontant(decimal Montant)
        {
            _Bon["montant"] = Montant;
        }

        public void SetBonPourcentage(decimal Pourcentage)
        {
            _Bon["pourcentage"] = Pourcentage;
        }

        public void SetBonTypeBon(ContexteMetier Contexte, TType_Bon TypeBon)
        {
            // Stored as its int value, so Avoir is written as 0 and Arrhes as 4.
            _Bon["type_bon"] = (int)TypeBon;
        }

        public void SetBonNoMembre(long? NoMembre)
        {
            _Bon["no_membre"] = NoMembre;
        }

        public void SetBonTransacGUID(string TransacGUID)
        {
            _Bon["transac_guid"] = TransacGUID;
        }

        /// <summary>
        /// Réservation du bon (1 : réservé, 0 : libre)
        /// </summary>
        public void SetBonReserve(int Reserve)
        {
            _Bon["reservation"] = Reserve;
        }

        public void SetBonQuarantaine(TypeQuarantaine Quarantaine)
        {
            _Bon["quarantaine"] = (short)Quarantaine;
        }

        class Ref_Bon : TRefTable
        {
            public Ref_Bon() : base("bon")
            {
                TypeRW = TypeRW.Read;
                // The construction handler adds the code child table and seeds defaults. A voucher
                // in creation therefore reads montant, n_retour and reservation as 0, type_bon as
                // 0 (TType_Bon.Avoir) and an empty label.
                EvConstruction += (sender, e) =>
                {
                    new TClassTable(e.Parent, new TRefTable("code") { TypeRW = TypeRW.Read });
                    e.Parent.SetLecture("montant", 0m);
                    e.Parent.SetLecture("n_retour", 0);
                    e.Parent.SetLecture("reservation", 0);
                    e.Parent["type_bon"] = 0;
                    e.Parent["libelle"] = "";
                };
            }
        }
    }
}
