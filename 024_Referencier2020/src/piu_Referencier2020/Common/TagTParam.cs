using System.Collections.Generic;

namespace piu_Referencier2020.Common
{
    /// <summary>
    /// Genre de valeur de chaque option d'importation (InfoParam.OptionImportion), as the
    /// extractors read it: "Separateur" a text, "LigneEntete" a yes/no.
    /// </summary>
    public static class TagTParam
    {
        private static readonly Dictionary<string, TypeParam> _Types = new Dictionary<string, TypeParam>
        {
            { "Separateur", TypeParam.SBB },
            { "LigneEntete", TypeParam.Boolean },
        };

        /// <summary>
        /// Le genre de l'option de ce nom; a text for an option the extractors do not know.
        /// </summary>
        public static TypeParam Return(string OptionImportion)
        {
            TypeParam type;
            return OptionImportion != null && _Types.TryGetValue(OptionImportion, out type) ? type : TypeParam.SBB;
        }
    }
}
