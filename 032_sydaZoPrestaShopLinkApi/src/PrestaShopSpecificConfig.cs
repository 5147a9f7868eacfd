using System.Collections.Generic;
using System.ComponentModel;

namespace sydaZo.PrestaShop
{
    /// <summary>
    /// Réglages propres à un site PrestaShop, kept as JSON in si_site.config: where its
    /// PolarisLink module answers, what is sent to it, and how its orders become sales.
    /// </summary>
    public class PrestaShopSpecificConfig
    {
        [Description("Adresse du site")]
        public string URL = "";

        [Description("Adresse du site de préproduction")]
        public string PreprodURL = "";

        [Description("Clé de l'API du module PolarisLink")]
        public string APIKey = "";

        [Description("Options de synchronisation")]
        public PrestaShopSyncOptions Options;

        [Description("Numéro (1 à 3) de l'évènement du client envoyé comme date de naissance")]
        public int CritAnniv = 1;

        [Description("Niveaux (1 à 4) qui distinguent un produit du site dans un modèle")]
        public int[] _ModeleDefinition = new int[0];

        [Description("Ancienneté maximale (en mois) des commandes importées")]
        public int OrderBarrier = 6;

        [Description("Vendeur des ventes des commandes")]
        public long NoVendeur;

        [Description("Magasins dont le stock est envoyé (le magasin de référence si vide)")]
        public List<long> NosMagasinStock = new List<long>();

        [Description("Règlement de chaque moyen de paiement du site (par son nom)")]
        public Dictionary<string, long> Reglements = new Dictionary<string, long>();

        [Description("Règlement des moyens de paiement non listés")]
        public long NoReglementDefaut;

        [Description("Règle de taxe du site de chaque groupe de taxes")]
        public Dictionary<long, string> GroupesTaxes = new Dictionary<long, string>();

        [Description("Classification des lignes diverses des commandes")]
        public long NoClassificationDivers;

        [Description("Classification des frais de port")]
        public long NoClassificationFraisDePort;

        [Description("Classification des frais d'emballage")]
        public long NoClassificationEmballage;

        /// <summary>
        /// Règle de taxe du site pour un groupe de taxes ; "" when none is given.
        /// </summary>
        public string GetGroupeTaxeOnPrestaShop(long NoGroupeTaxe)
        {
            string regle;
            return GroupesTaxes != null && GroupesTaxes.TryGetValue(NoGroupeTaxe, out regle) ? regle : "";
        }
    }
}
