using Browse;
using LoadResources;
using Templates;

namespace Gueltes
{
    /// <summary>
    /// Window of the commission plans (planguelte), opened from the Sales menu entry of the
    /// plug-in: their label and period.
    /// </summary>
    public class ListePlansGueltes : ManagingWindow
    {
        public ListePlansGueltes()
        {
            Text = LoadPack.Translate("Plans de Gueltes");
            Intro = LoadPack.Translate("Les plans de gueltes et leur période.");
            browse.SqlAddTable = "planguelte";
            browse.SqlChampDeReference = "no_planguelte";
            browse.SqlAddWhere = "quarantaine = 0";
            browse.Columns.AddRange(new[]
            {
                new BrowseColumnHeader { Text = LoadPack.Translate("Libellé"), ChampSQL = "libelle", Width = 180 },
                new BrowseColumnHeader { Text = LoadPack.Translate("Début"), ChampSQL = "datedebut", Width = 80 },
                new BrowseColumnHeader { Text = LoadPack.Translate("Fin"), ChampSQL = "datefin", Width = 80 },
            });
        }
    }
}
