namespace IOLicence
{
    /// <summary>
    /// Options that a licence grants, some with a count.
    /// </summary>
    public enum IOLicenceOptions
    {
        EmbeddedWebServices,
        NB_CAISSES,
        NB_CONSOLES,
        NB_CONSOLES_NEGOCE,
        NB_CONSULTATIONS,
        NB_PG,
        NB_SHOWROOMS,
        OptionVersionMonitor,
        PRIVATE_LAST_SRV_UPDATE,
        PRIVATE_SERVICE_ID,
        ProxyPass,
        Ref_Modules_Inventaire,
        TYPE_LIMIT,
        _XVERSION,
    }
}
