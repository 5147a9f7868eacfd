/*
 * Select-list entry for client lists: its data kind is ListClient, and SQL holds a FROM clause
 * joining members to client families and addresses.
 */
using System;
using IOLicence;

namespace PlugIns
{
    public class PluginSelectClient : PluginSelectList
    {
        public const string SQL = "FROM membre AS m LEFT JOIN familleclient AS ac ON (m.no_familleclient = ac.no_familleclient) LEFT JOIN adresses AS ad";

        public PluginSelectClient(string SelectListName, Type SelectListType, params CSTRights[] Rights) :
            base(SelectListName, SelectListType, Rights)
        {
        }

        public override TypeParam TypeDonnees
        {
            get
            {
                return TypeParam.ListClient;
            }
        }
    }
}
