// Stand-in for the model importer of piu_Referencier's import engine
// (piu_Referencier.Importateur.IModeleNew), whose engine is not part of the shipped source: the
// structure of an imported model that tmpmodele.modele holds as JSON, and its order totals.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TemplateObjet;

namespace piu_Referencier.Importateur
{
    public class IModeleNew
    {
        /// <summary>
        /// Ligne commandée d'un modèle importé : its quantity, its purchase price and the
        /// catalogue (theoretical) one. Other values of the line are kept as they are.
        /// </summary>
        public class LigneModele
        {
            public decimal Qte;
            public decimal Pa;
            public decimal PaTheo;

            [JsonExtensionData]
            public IDictionary<string, JToken> Autres;
        }

        /// <summary>
        /// Modèle importé : its lines and its order totals (QteCde, PaCde, PaTheoCde). Other values
        /// of the model are kept as they are.
        /// </summary>
        public class StructureModele : SerializableJSON<StructureModele>
        {
            public List<LigneModele> Lignes = new List<LigneModele>();
            public decimal QteCde;
            public decimal PaCde;
            public decimal PaTheoCde;

            [JsonExtensionData]
            public IDictionary<string, JToken> Autres;

            /// <summary>
            /// Recalcule les totaux de la commande from the lines.
            /// </summary>
            public void CalculCde()
            {
                QteCde = Lignes.Sum(l => l.Qte);
                PaCde = Lignes.Sum(l => l.Qte * l.Pa);
                PaTheoCde = Lignes.Sum(l => l.Qte * l.PaTheo);
            }
        }
    }
}
