using System.Collections.Generic;
using RepGestionBase;
using RepMetier;

namespace norteRo.Metier.Mouvement
{
    /// <summary>
    /// Facture (table facture), saved through the replication.
    /// </summary>
    public class MetierFacture : CMetier
    {
        /// <summary>
        /// Genre d'une facture (facture.type): a customer invoice (of store movements, with a
        /// member or a customer family), a seller's (without store movements), or neither.
        /// </summary>
        public enum TypeFacture
        {
            Undefined = 0,
            Customer = 1,
            Seller = 2,
        }

        private TClassTable _Facture;

        protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
        {
            _Facture = new TClassTable(Parent, new TRefTable("facture") { TypeRW = TypeRW.Read }, ContexteCMetier);
            return new[] { _Facture };
        }

        public override List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            return new List<int>();
        }

        /// <summary>
        /// La facture de ce numéro, read to be changed; an unknown number leaves the object in
        /// creation (IsCreation).
        /// </summary>
        public static MetierFacture ModifyFromNoFacture(ContexteMetier Contexte, string No_Facture)
        {
            var facture = new MetierFacture();
            facture.Load(Contexte, long.Parse(No_Facture));
            return facture;
        }

        /// <summary>
        /// Annule la facture (t_annulation) and saves it.
        /// </summary>
        public void AnnulationFacture(ContexteMetier Contexte, bool Reload)
        {
            _Facture["t_annulation"] = true;
            Sauvegarde(Contexte, Reload);
        }
    }
}
