namespace NetworkLayer.Comm
{
    /// <summary>
    /// Chemin réseau vers l'autre bout d'une liaison, déduit de son adresse.
    /// </summary>
    public enum VNWTypeNetPath
    {
        /// <summary>The other end is this machine.</summary>
        CST_VTNETP_ENDPOINT = 0,

        /// <summary>A private, link-local or site-local address.</summary>
        LAN = 1,

        /// <summary>Any other address.</summary>
        Internet = 2,
    }
}
