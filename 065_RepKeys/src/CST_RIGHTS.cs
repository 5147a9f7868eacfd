using IOLicence;

namespace RepKeys
{
    /// <summary>
    /// Names that the service's commands give to user rights (the value is the CSTRights one, as
    /// the commands cast it).
    /// </summary>
    public enum CST_RIGHTS
    {
        CST_RIGHTS_ADMIN = CSTRights.Admin,
        CST_RIGHTS_SUPERVISOR = CSTRights.SuperUser,
    }
}
