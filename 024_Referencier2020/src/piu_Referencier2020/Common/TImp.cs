/*
 * Enumerates the kinds of supplier-file import; the DescriptionAttribute from
 * System.ComponentModel on each member carries the French label shown for it.
 */
using System.ComponentModel;

namespace piu_Referencier2020.Common
{
    /// <summary>
    /// Type d'importation d'un fichier fournisseur. The import settings (OptionImp) keep one entry
    /// per type, by name. ESP_DropBox, FICHIER_TEXT and Max are not offered to the user.
    /// </summary>
    public enum TImp
    {
        /// <summary>
        /// No member sets a value, so each takes its position from zero: MODELE is 0, COMMANDE 1,
        /// and so on. Inserting or moving a member renumbers every member after it.
        /// </summary>
        [Description("Modèles")] MODELE,
        [Description("Commandes")] COMMANDE,
        [Description("Commandes (2)")] COMMANDE_TWO,
        [Description("Réceptions fournisseur")] RECEPTION_FR,
        [Description("Réceptions de commandes")] RECCDE,
        [Description("Prix")] PRIX,
        [Description("Soldes")] SOLDE,
        [Description("Ventes")] VENTE,
        [Description("Catégories 1")] CAT_1,
        [Description("Catégories 2")] CAT_2,
        [Description("Catégories 3")] CAT_3,
        [Description("Catégories 4")] CAT_4,
        [Description("Niveaux 1")] NIVEAU_1,
        [Description("Niveaux 2")] NIVEAU_2,
        [Description("Niveaux 3")] NIVEAU_3,
        [Description("Niveaux 4")] NIVEAU_4,
        [Description("Tailles")] TAILLE,
        [Description("Grilles de tailles")] GRILLE_TAILLE,
        [Description("Saisons")] SAISON,
        [Description("Collections")] COLLECTION,
        [Description("Magasins")] MAGASIN,
        [Description("Marques")] MARQUE,
        [Description("Sous-familles")] SOUS_FAMILLE,
        [Description("Référenciers")] REFERENCIER,
        [Description("Inventaires")] INVENTAIRE,
        [Description("Chèques cadeaux")] CHEQUE,
        [Description("Transferts")] TRANSFERT,
        [Description("Acquittements de commandes")] ACQUITTEMENT_CDE,
        [Description("Changements de modèles")] CHGT_MODELE,
        [Description("Disponibilités")] DISPO,
        [Description("Colis")] COLIS,
        [Description("Descriptions")] DESCRIPTION,
        [Description("Réservations")] RESERVATION,
        [Description("Clients")] CLIENT,
        /// <summary>
        /// The last three members carry no DescriptionAttribute, so code reading the label finds
        /// none for them.
        /// </summary>
        ESP_DropBox,
        FICHIER_TEXT,
        /// <summary>
        /// Max is last, so it equals the number of members before it, 36, and can bound a loop over
        /// the others.
        /// </summary>
        Max,
    }
}
