// Stand-in for a report element read from an SQL expression, of the ManagedReports report engine
// (ManagedReports.Elements.EMSQLElement), whose engine is not part of the shipped source.
using TemplateObjet;

namespace ManagedReports.Elements
{
    /// <summary>
    /// Elément d'analyse fait d'une expression SQL. Type, PreferedUsing and ElementClass are kept
    /// as their names («Texte», «Data», «Classification»).
    /// </summary>
    public class EMSQLElement : EMElement
    {
        public string SQLGetRowLibs = "";
        public string Type = "";
        public string PreferedUsing = "";
        public string ElementClass = "";
        public bool NeedRight;
        public EMSQLField SQLField = new EMSQLField();

        public static EMElement FromXml(string Xml)
        {
            return SerializableXml<EMSQLElement>.LoadFromXMLWithError(Xml);
        }

        public override string ExportToXml()
        {
            return SerializableXml<EMSQLElement>.ToXml(this);
        }
    }
}
