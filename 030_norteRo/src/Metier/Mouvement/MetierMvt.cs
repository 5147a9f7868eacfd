namespace norteRo.Metier.Mouvement
{
    /// <summary>
    /// Mouvements de stock entre magasins (tables mvtent, mvtmagasin, mvtlig, mvtdet): the kinds
    /// a movement is stored with.
    /// </summary>
    public partial class MetierMvt
    {
        /// <summary>
        /// Genre d'un mouvement. As mvtmagasin.typeent: the movements that take stock out of a
        /// store (64), those that bring it in (128, the ones the transfer quantities QTraRep and
        /// QTraEm count) and consumption (192, which moves no stock: sens 0), as the later steps
        /// read them. As the low part of mvtmagasin.soustype (soustype holds typeent &lt;&lt; 16
        /// plus it): how the goods of a transfer are valued, at cost (Entree, Sortie) or sold
        /// between the stores (Cession, Vente).
        /// </summary>
        public enum TypeRealMvt
        {
            Entree = 1,
            Sortie = 2,
            Cession = 3,
            Vente = 4,
            /// <summary>
            /// Document d'arrivée d'une commande interne (a request the sending store accepts)
            /// and of a direct transfer, as the low part of soustype.
            /// </summary>
            LCVDemande = 5,
            LCVTransfert = 6,
            MutationSortiePartielle = 0x40,
            MutationEntreePartielle = 0x80,
            Consommation = 0xC0,
            /// <summary>
            /// Documents whose lines the label printing (017 EltronBon) reads, from another
            /// version of this list; no movement is stored with them: invoices, receptions,
            /// credits and supplier receptions (entmvt, ligmvt, detmvt) and purchase orders
            /// (entcde, ligcde, detcde).
            /// </summary>
            facture = 0x100,
            reception = 0x101,
            avoir = 0x102,
            receptionf = 0x103,
            commande_achat = 0x104,
            /// <summary>
            /// Names of the label print queue (004 ListEdition), from another version of this
            /// list: a purchase order is commande_achat; transfers, productions and their label
            /// and pallet sheets are store movements.
            /// </summary>
            Commande = commande_achat,
            Transfert = 0x105,
            Production = 0x106,
            EtiquetteTransfert = 0x107,
            EtiquettePalette = 0x108,
        }

        /// <summary>
        /// Sous-genre d'une consommation (low part of mvtmagasin.soustype): a credit or a return,
        /// the values of the low byte of the transfer flags they come from.
        /// </summary>
        public enum SousTypeRealMvt
        {
            Avoir = 1,
            Retour = 2,
        }
    }
}
