namespace RepDaemon.Manager
{
    /// <summary>
    /// Change of the DNS record of a service end point; a null field is left as it is.
    /// </summary>
    public class DnsUpdateRequest
    {
        /// <summary>Public IPv4 address ("" : none).</summary>
        public string IPv4 { get; set; }

        /// <summary>Public IPv6 address ("" : none).</summary>
        public string IPv6 { get; set; }

        /// <summary>Private address on the LAN ("" : none).</summary>
        public string PrivateIP { get; set; }

        /// <summary>ACME DNS-01 challenge to publish ("" : remove it).</summary>
        public string AcmeDns01 { get; set; }
    }
}
