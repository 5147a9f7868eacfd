using AvForm;

namespace FicheStock
{
    /// <summary>
    /// Stock card window with its tab container "conteneurTabForm1"; plug-ins add tabs to it by
    /// naming this type.
    /// </summary>
    public class TabFicheStock : VForm
    {
    }
}
