using ManagedReports;
using ManagedReports.Elements;
using ManagedReports.Params;
using RepGestionBase;
using TemplateObjet;

namespace norteRo.Metier.BaseSetup
{
    /// <summary>
    /// Definitions of the analysis engine (ManagedReports): its elements and editions stored as
    /// shared definitions, and the analysis a definition holds.
    /// </summary>
    public partial class MetierDefinitions
    {
        /// <summary>
        /// Enregistre l'élément d'analyse (added, or the definition of its UID replaced), shared.
        /// </summary>
        public static void Import(ContexteMetier Contexte, EMElement Element)
        {
            Import(Contexte, Element.UID, Category.Elements, Element.ExportToXml(), Element.Name.ToString());
        }

        /// <summary>
        /// Enregistre l'analyse (added, or the definition of its UID replaced), shared.
        /// </summary>
        public static void Import(ContexteMetier Contexte, EMEdition Edition)
        {
            Import(Contexte, Edition.EditionUID, Category.Analyse, Edition.ToXml(), Edition.Title);
        }

        private static void Import(ContexteMetier Contexte, string UID, Category Category, string Def, string Libelle)
        {
            MetierDefinitions definition = LoadFromDefinitions(Contexte, UID);
            definition.SetDefinitionsUID(UID);
            definition.SetDefinitionsCategory(Category);
            definition.SetDefinitionsDef(Def);
            definition.SetDefinitionsLibelle(Libelle);
            definition.SetDefinitionsCreator("%nil%");
            definition.Sauvegarde(Contexte, false);
        }

        /// <summary>
        /// L'analyse de la définition, with this filter (null: the profile's of the context).
        /// </summary>
        public ManagedReport CreateReport(ContexteMetier Contexte, Filters.UserFilterComponent Filter)
        {
            return new ManagedReport(Contexte, SerializableXml<EMEdition>.LoadFromXMLWithError(GetDefinitionsDef()), Filter);
        }
    }
}
