/*
 * XML-serializable array of table and number string pairs; its type converter lets TypeDescriptor
 * turn it to and from a string, as PersistentData does outside JSON mode.
 */
namespace RepDaemon.Utilitaires
{
    using System.ComponentModel;

    using TemplateObjet;
    using TemplateObjet.ParamsControl.TypeParametre;

    public class MaxTableSaveFormatItem
    {
        public string Tbl, No;
    }

    [TypeConverter(typeof(RawTypeConverterXml<MaxTableSaveFormat>))]
    public class MaxTableSaveFormat : SerializableXml<MaxTableSaveFormat>
    {
        public MaxTableSaveFormatItem[] Items = new MaxTableSaveFormatItem[0];
    }
}
