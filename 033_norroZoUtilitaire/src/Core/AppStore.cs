using System.Collections.Generic;

namespace norroZo.Core
{
    /// <summary>
    /// Le magasin d'applications : les applications que les accès applicatifs peuvent déclarer
    /// </summary>
    public class AppStore
    {
        /// <summary>
        /// Les applications du magasin
        /// </summary>
        public List<AppInfo> Products { get; set; } = new List<AppInfo>();
    }
}
