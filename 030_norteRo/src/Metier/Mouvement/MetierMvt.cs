using System;
using System.Globalization;
using LoadResources;
using RepCommon;
using TemplateObjet.ParamsControl;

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

        /// <summary>
        /// Procédure de formatage du genre d'un mouvement, from { mvtmagasin.soustype } (typeent
        /// &lt;&lt; 16 plus the low part): the kind, then the low part, a consumption's as a
        /// SousTypeRealMvt, any other's as a TypeRealMvt; (0xC0 &lt;&lt; 16) + 1 gives
        /// "Consommation - Avoir". No value gives "".
        /// </summary>
        public static string PSousType(IParamsValues UserParams, IDonneeTransform DonneeTransform, params object[] Reader)
        {
            if (Reader == null || Reader.Length == 0 || Reader[0] == null || Reader[0] is DBNull)
                return "";
            int soustype = Convert.ToInt32(Reader[0], CultureInfo.InvariantCulture);
            var type = (TypeRealMvt)(soustype >> 16);
            int bas = soustype & 0xFFFF;
            string texte = LoadPack.Translate(type.ToString());
            if (bas != 0)
                texte += " - " + LoadPack.Translate(type == TypeRealMvt.Consommation ? ((SousTypeRealMvt)bas).ToString() : ((TypeRealMvt)bas).ToString());
            return texte;
        }
    }
}
