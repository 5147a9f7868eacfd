using AvForm;
using LoadResources;

namespace Inventaires
{
    /// <summary>
    /// Inventory window opened by the plug-in's Stock menu entry.
    /// </summary>
    public class ListeInventaires : VForm
    {
        public ListeInventaires()
        {
            Text = LoadPack.Translate("Inventaires");
        }
    }
}
