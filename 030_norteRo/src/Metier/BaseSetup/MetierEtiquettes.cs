using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using RepCommon;
using RepGestionBase;
using RepMetier;

namespace norteRo.Metier.BaseSetup
{
    /// <summary>
    /// Modèle d'étiquette (table etiquette): its name, its type and its layout (xml_def, the XML
    /// of the label designer), saved through the replication. Names are kept in lower case, as
    /// the program writes them.
    /// </summary>
    public class MetierEtiquettes : CMetier
    {
        private TClassTable _Etiquette;

        protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
        {
            _Etiquette = new TClassTable(Parent, new Ref_Etiquette(), ContexteCMetier);
            return new[] { _Etiquette };
        }

        public override List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            return new List<int>();
        }

        /// <summary>
        /// Le modèle de ce numéro ; an unknown number leaves the object in creation
        /// (IsCreation).
        /// </summary>
        public static MetierEtiquettes LoadFromEtiquettes(ContexteMetier Contexte, string No_Etiquette)
        {
            var etiquette = new MetierEtiquettes();
            long no;
            if (long.TryParse(No_Etiquette, out no))
            {
                etiquette.Load(Contexte, no);
            }
            return etiquette;
        }

        /// <summary>
        /// Crée les modèles d'un fichier d'import : root EtiquettesImport, one Etiquette element
        /// a label, with its name (Libelle) and its type (TypeEtiquette, by name or number) as
        /// attributes and its layout (an Etiquettes element) inside.
        /// </summary>
        public static void Importation(ContexteMetier Contexte, Stream Xml)
        {
            foreach (XElement element in XDocument.Load(Xml).Root.Elements("Etiquette"))
            {
                var etiquette = new MetierEtiquettes();
                etiquette.SetEtiquettesLibelle((string)element.Attribute("Libelle") ?? "");
                etiquette.SetEtiquettesTypeEtiquette((TypeEtiquette)System.Enum.Parse(typeof(TypeEtiquette), (string)element.Attribute("TypeEtiquette") ?? "0"));
                XElement layout = element.Elements().FirstOrDefault();
                if (layout != null)
                {
                    etiquette.SetEtiquettesXmlDef(layout.ToString(SaveOptions.DisableFormatting));
                }
                etiquette.Sauvegarde(Contexte, false);
            }
        }

        public void SetEtiquettesLibelle(string Libelle)
        {
            _Etiquette["libelle"] = Libelle.Trim().ToLower();
        }

        public void SetEtiquettesTypeEtiquette(TypeEtiquette Type)
        {
            _Etiquette["typeetiquette"] = (int)Type;
        }

        public void SetEtiquettesXmlDef(string XmlDef)
        {
            _Etiquette["xml_def"] = XmlDef;
        }

        class Ref_Etiquette : TRefTable
        {
            public Ref_Etiquette() : base("etiquette")
            {
                TypeRW = TypeRW.Read;
                EvConstruction += (sender, e) =>
                {
                    e.Parent.SetLecture("typeetiquette", 0);
                };
            }
        }
    }
}
