namespace EmbeddedHttpServer
{
    using System.ComponentModel;

    /// <summary>
    /// Type de lien réseau
    /// </summary>
    public enum LinkType
    {
        /// <summary>
        /// The Description texts are the display labels for each kind.
        /// </summary>
        [Description("Boucle locale")]
        Local,

        [Description("Machine")]
        Host,

        [Description("Lien local")]
        LAN,

        [Description("Lien distant")]
        WAN
    }
}
