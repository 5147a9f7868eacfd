// Stand-in for the distribution of report elements and editions of the ManagedReports report
// engine (ManagedReports.Fichiers.ElementsDistribution), whose engine is not part of the shipped
// source.
using System.Xml.Serialization;
using ManagedReports.Elements;
using ManagedReports.Params;
using TemplateObjet;

namespace ManagedReports.Fichiers
{
    /// <summary>
    /// Eléments et analyses distribués ensemble
    /// </summary>
    public class ElementsDistribution : SerializableXml<ElementsDistribution>
    {
        [XmlArrayItem(typeof(EMSQLElement)), XmlArrayItem(typeof(EMEdition))]
        public object[] Collection = new object[0];
    }
}
