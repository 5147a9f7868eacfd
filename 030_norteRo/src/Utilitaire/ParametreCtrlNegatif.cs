/*
 * Holds one public string field, Filtre, empty by default, on an XML-serializable base.
 */
using TemplateObjet;

namespace norteRo.Utilitaire
{
    public class ParametreCtrlNegatif : SerializableXml<ParametreCtrlNegatif>
    {
        public string Filtre = "";
    }
}
