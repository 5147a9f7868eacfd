using System.Windows.Forms;
using LoadResources;

namespace Inventaires
{
    /// <summary>
    /// Inventory tab that the plug-in adds to the stock card's tab container.
    /// </summary>
    public class InventByModele : UserControl
    {
        public InventByModele()
        {
            Text = LoadPack.Translate("Inventaires");
        }
    }
}
