namespace EmbeddedHttpServer
{
    using System.ComponentModel;

    /// <summary>
    /// Type de lien réseau
    /// </summary>
    /// <remarks>
    /// Les appelants nomment ces quatre valeurs de plusieurs façons : les noms supplémentaires sont des alias.
    /// </remarks>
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
        WAN,

        /// <summary>Boucle locale IPv4</summary>
        [Description("Boucle locale")]
        LocalIP4 = Local,

        /// <summary>Boucle locale IPv6</summary>
        [Description("Boucle locale")]
        LocalIP6 = Local,

        [Description("Boucle locale")]
        LOCAL = Local,

        [Description("Boucle locale")]
        _LOCAL_HOST = Local,

        [Description("Boucle locale")]
        OpenLocalHost = Local,

        [Description("Boucle locale")]
        NetLocal = Local,

        /// <summary>Poste de développement : la machine elle-même par la boucle locale</summary>
        [Description("Boucle locale")]
        LINK_DEVELOPPEMENT = Local,

        [Description("Machine")]
        INTERNAL = Host,

        [Description("Machine")]
        NamedLocal = Host,

        /// <summary>Relais ou poste en local : une des adresses de la machine</summary>
        [Description("Machine")]
        _RELAY = Host,

        [Description("Machine")]
        Unknow = Host,

        [Description("Lien local")]
        LINK_LOCAL = LAN,

        [Description("Lien local")]
        NetPrivate = LAN,

        [Description("Lien distant")]
        ExternalConnection = WAN
    }
}
