using System.Collections.Generic;
using ImpressionDirect.Eltron;
using norteRo.Metier.Mouvement;

namespace ImpressionDirect
{
    /// <summary>
    /// Ce qu'une impression d'étiquettes imprime : articles (Ligne holds article numbers, one
    /// selected twice prints twice Qte), or the lines of documents of TypeMvt (Ligne holds line
    /// numbers, or null to take the lines XmlFilter selects; Qte, when above 0, replaces each
    /// line's quantity). Labels already read can be given in EtiquetteDataLoaded instead.
    /// </summary>
    public class OptionBons
    {
        public enum Modes
        {
            Lignes,
            Articles,
        }

        public Modes Mode = Modes.Lignes;

        public MetierMvt.TypeRealMvt TypeMvt;

        public List<string> Ligne;

        public string XmlFilter;

        public int Qte;

        /// <summary>
        /// Type d'étiquette des modèles retenus ; "" for all
        /// </summary>
        public string No_Etiquette = "";

        /// <summary>
        /// Marque des modèles retenus ; "" for all
        /// </summary>
        public string NoFiltreMarque = "";

        /// <summary>
        /// Type d'étiquette imposé à toutes ; "" or null for each model's own
        /// </summary>
        public string PrintToEtqNo = "";

        /// <summary>
        /// Les étiquettes suivent l'ordre des bons, lines and sizes, to be divided by document.
        /// </summary>
        public bool Intercalaire;

        /// <summary>
        /// Ordre des étiquettes : columns named by table ("modele.code_modele", "libtaille.ordre
        /// DESC"), see PlancheEtiquettes.FormatSortAttributes.
        /// </summary>
        public List<string> SortingEtiquettesStock = new List<string>();

        /// <summary>
        /// Colonne dont le changement sépare les étiquettes d'articles
        /// </summary>
        public List<string> IntercalaireEtiquettesStock = new List<string>();

        public List<InfoEtiquetteEltron> EtiquetteDataLoaded;
    }
}
