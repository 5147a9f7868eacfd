using System.Collections.Generic;
using piu_Referencier2020.Common;

namespace piu_Referencier2020.Utilitaire
{
    /// <summary>
    /// Réglages d'un type d'importation: where each value is on a line (InfoChamps) and the
    /// options (InfoParams).
    /// </summary>
    public class InfoImportation
    {
        public TImp Type;
        public List<InfoChamp> InfoChamps = new List<InfoChamp>();
        public List<InfoParam> InfoParams = new List<InfoParam>();

        /// <summary>
        /// Le champ de ce nom; null when the settings do not place it.
        /// </summary>
        public InfoChamp Champ(string Nom)
        {
            return InfoChamps.Find(c => c.Nom == Nom);
        }

        /// <summary>
        /// La valeur de l'option de ce nom; Defaut when it is not set.
        /// </summary>
        public object Param(string Nom, object Defaut)
        {
            InfoParam param = InfoParams.Find(p => p.OptionImportion == Nom);
            return param == null || param.Donnee == null ? Defaut : param.Donnee;
        }
    }
}
