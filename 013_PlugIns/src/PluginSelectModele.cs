/*
 * Select-list entry for model lists: its data kind is ListCrit, and SQL holds a FROM clause
 * joining critmod rows to their model through no_modele.
 */
using System;
using IOLicence;

namespace PlugIns
{
    public class PluginSelectModele : PluginSelectList
    {
        public const string SQL = "FROM critmod AS c LEFT JOIN modele AS m ON (m.no_modele = c.no_modele)";

        public PluginSelectModele(string SelectListName, Type SelectListType, params CSTRights[] Rights) :
            base(SelectListName, SelectListType, Rights)
        {
        }

        public override TypeParam TypeDonnees
        {
            get
            {
                return TypeParam.ListCrit;
            }
        }
    }
}
