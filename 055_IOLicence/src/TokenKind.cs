namespace IOLicence
{
    /// <summary>
    /// Kinds of seat tokens that a licence grants and that a session works as.
    /// </summary>
    public enum TokenKind
    {
        Nothing,
        NotApplicable,
        Void,
        Auto,
        User,
        Administrator,
        Maintenance,
        Protocol,
        CAISSE,
        CENTRALE,
        CONSOLE,
        CONSOLE_NEGOCE,
        CONSULTATION,
        PG,
        SHOWROOM,
        Manual,
        Test,
        Temp,
        External,
        Locale,
        User_Metier,
        Admin_Groupe,
        Admin_Metier,
        Admin_Systeme,
        Service_App_Externe,
    }
}
