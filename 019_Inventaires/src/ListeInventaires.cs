/*
 * Lists the inventories not in quarantine with their label, date and store. The LEFT JOIN keeps an
 * inventory whose store row is missing, with its store column left empty.
 */
using Browse;
using LoadResources;
using Templates;

namespace Inventaires
{
    /// <summary>
    /// Window of the inventories (invent), opened from the plug-in's menu entry: their label,
    /// date and store.
    /// </summary>
    public class ListeInventaires : ManagingWindow
    {
        public ListeInventaires()
        {
            Text = LoadPack.Translate("Inventaires");
            Intro = LoadPack.Translate("Les inventaires des magasins.");
            browse.SqlAddTable = "invent AS i LEFT JOIN magasin AS mag ON (mag.no_magasin = i.no_magasin)";
            // The browse identifies each row by the inventory number.
            browse.SqlChampDeReference = "i.no_invent";
            browse.SqlAddWhere = "i.quarantaine = 0";
            browse.Columns.AddRange(new[]
            {
                new BrowseColumnHeader { Text = LoadPack.Translate("Libellé"), ChampSQL = "i.libelle", Width = 180 },
                new BrowseColumnHeader { Text = LoadPack.Translate("Date"), ChampSQL = "i.date_inv", Width = 80 },
                new BrowseColumnHeader { Text = LoadPack.Translate("Magasin"), ChampSQL = "mag.nom", Width = 120 },
            });
        }
    }
}
