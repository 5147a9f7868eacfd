using AvForm;
using LoadResources;

namespace Gueltes
{
    /// <summary>
    /// Window of the incentive (guelte) plans, opened from the Sales menu entry of the plug-in.
    /// </summary>
    public class ListePlansGueltes : VForm
    {
        public ListePlansGueltes()
        {
            Text = LoadPack.Translate("Plans de Gueltes");
        }
    }
}
