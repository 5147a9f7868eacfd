// Stand-in for a report element (a brick of an analysis) of the ManagedReports report engine
// (ManagedReports.Elements.EMElement), whose engine is not part of the shipped source.
using System.Xml;
using System.Xml.Serialization;
using TemplateObjet.ParamsControl;

namespace ManagedReports.Elements
{
    /// <summary>
    /// Elément d'analyse : its identifier, its translated name, title and legend, and whether it
    /// is one the program ships (Original).
    /// </summary>
    public abstract class EMElement
    {
        public string UID = "";
        public LocalizableString Name = new LocalizableString();
        public LocalizableString Title = new LocalizableString();
        public LocalizableString Legend = new LocalizableString();
        public bool Original;

        /// <summary>
        /// Parts of the element's XML that the stand-in engine does not use, kept as they are.
        /// </summary>
        [XmlAnyElement]
        public XmlElement[] Autres;

        /// <summary>
        /// The element as XML, in the form FromXml of its class reads.
        /// </summary>
        public abstract string ExportToXml();

        /// <summary>
        /// Makes the element the service's own: its texts keep only the service's language.
        /// </summary>
        public void TransformToLocal(IParamsValues UserParams)
        {
            Name.TransformToLocal();
            Title.TransformToLocal();
            Legend.TransformToLocal();
        }
    }
}
