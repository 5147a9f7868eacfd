using MelnoBex;

namespace AvForm.FormFlottante
{
    /// <summary>
    /// Tabs of a window whose pages hold its parts.
    /// </summary>
    public class ConteneurTabForm : VTabControl
    {
    }
}
