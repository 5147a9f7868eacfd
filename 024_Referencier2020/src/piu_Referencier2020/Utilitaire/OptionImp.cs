using System.Collections.Generic;
using piu_Referencier2020.Common;
using TemplateObjet;

namespace piu_Referencier2020.Utilitaire
{
    /// <summary>
    /// Réglages d'importation d'un référencier fournisseur (param_referencier.donneexml): one
    /// InfoImportation per import type.
    /// </summary>
    public class OptionImp : SerializableXml<OptionImp>
    {
        public List<InfoImportation> Importations = new List<InfoImportation>();

        /// <summary>
        /// Les réglages de ce type; created empty the first time a type is asked for.
        /// </summary>
        public InfoImportation this[TImp Type]
        {
            get
            {
                InfoImportation info = Importations.Find(i => i.Type == Type);
                if (info == null)
                {
                    info = new InfoImportation { Type = Type };
                    Importations.Add(info);
                }
                return info;
            }
        }
    }
}
