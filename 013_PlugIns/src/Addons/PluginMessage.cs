namespace PlugIns.Addons
{
    /// <summary>
    /// Explicit values. Keep them stable if they are stored or exchanged as numbers.
    /// </summary>
    public enum PluginMessage
    {
        DataCreate = 0,	// Création des paramètres par défaut
        DataSave = 1,	// Sauvegarde des paramètres fonction associée au bouton sauver
        DataLoad = 2,	// Chargement des paramètres fonction associée au bouton loader
        DataDelete = 3, // Suppression des paramètres fonction associée au bouton Supprimer
        DataShow = 4,   // Affichage des données (sur panel de synthèse par exemple)
        DataSaved  =5   // Données sauvegardés en table, pour maj automatique
    }

}
