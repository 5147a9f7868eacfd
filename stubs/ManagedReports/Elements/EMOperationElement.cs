// Stand-in for a report element computed from other elements, of the ManagedReports report engine
// (ManagedReports.Elements.EMOperationElement), whose engine is not part of the shipped source.
using TemplateObjet;

namespace ManagedReports.Elements
{
    /// <summary>
    /// Elément d'analyse calculé à partir d'autres : the stand-in engine does not compute it; its
    /// XML is kept whole (EMElement.Autres) so that it can be stored and read back.
    /// </summary>
    public class EMOperationElement : EMElement
    {
        public static EMElement FromXml(string Xml)
        {
            return SerializableXml<EMOperationElement>.LoadFromXMLWithError(Xml);
        }

        public override string ExportToXml()
        {
            return SerializableXml<EMOperationElement>.ToXml(this);
        }
    }
}
