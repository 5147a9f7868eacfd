namespace norroZo.Core
{
    /// <summary>
    /// Anciens genres d'application, rangés par numéro dans app_access.app_id avant que
    /// app_access.apps_id ne les nomme (step app_access_10_01). The numbering was not shipped and
    /// nothing else names these genres, so none is listed: old numbers are left as they are.
    /// </summary>
    public enum AppTypeObsolete
    {
    }
}
