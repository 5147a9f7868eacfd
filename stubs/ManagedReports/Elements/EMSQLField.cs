// Stand-in for the SQL expression of a report element of the ManagedReports report engine
// (ManagedReports.Elements.EMSQLField), whose engine is not part of the shipped source.
namespace ManagedReports.Elements
{
    /// <summary>
    /// Expression SQL d'un élément («modele.propriete1»)
    /// </summary>
    public class EMSQLField
    {
        public string SQLField = "";
    }
}
