/*
 * Base for select-list entries that work on a list of records chosen by a filter. Each subclass
 * names its data kind through TypeDonnees, and the first two TypeParam values carry an attribute
 * with a filter id, tables, a UID list, an assembly and an action type name. Launching with a
 * filter control and a control goes through the base Launch. As a result, the launched IPluggable
 * receives an object array as its parameter.
 */
using System;
using System.ComponentModel;
using IOLicence;

namespace PlugIns
{
    public abstract class PluginSelectList : PluginEntry
    {
        public enum TypeParam
        {
            [TypeParamConvertorAttribute("Modele", "critmod", new string[] { "{9a3f05c0-389a-45e6-be45-ca2c9b3f42cf}" }, "SelectionUniversel", "SelectionUniversel.SelectionAction.ModeleAction")]
            [Description("Travaux sur liste de modèles")]            
            ListCrit,

            [TypeParamConvertorAttribute("Client", "membre", new string[] { "{b8b91ec6-eebd-4601-833f-88c88be8daa0}" }, "SelectionUniversel", "SelectionUniversel.SelectionAction.ClientAction")]
            [Description("Travaux sur liste de clients")]
            ListClient,

            /// <summary>
            /// A list given as a filter component, not as an entry of the list menus.
            /// </summary>
            TP_DATATABLE,
        };

        /// <summary>
        /// Holds plain strings only; it performs no lookup or loading itself.
        /// </summary>
        public class TypeParamConvertorAttribute : Attribute
        {
            public string FiltreId = "";

            public string FiltreTables = "";

            public string[] UIDs = new string[] { };

            public string SActionName = "";

            public string Assembly = "";

            public TypeParamConvertorAttribute(string FiltreId, string FiltreTables, string[] UIDs, string Assembly, string SActionName)
            {
                this.FiltreId = FiltreId;
                this.FiltreTables = FiltreTables;
                this.UIDs = UIDs;
                this.Assembly = Assembly;
                this.SActionName = SActionName;
            }
        }

        public interface ISAction
        {
            /// <summary>
            /// Importer dans la propriété du contrôle des filtres le filtre actif.
            /// </summary>
            /// <param name="XMLFilter">La sauvegarde propriétaire du filtre.</param>
            void ImporteXMLFilter(string XMLFilter);
        };

        /// <summary>
        /// Each subclass returns a fixed value, e.g. ListClient for client lists.
        /// </summary>
        public abstract TypeParam TypeDonnees
        {
            get;
        }

        public override bool IsDirectLaunchable()
        {
            return false;
        }

        public PluginSelectList(string SelectListName, Type SelectListType, params CSTRights[] Rights) :
            base(SelectListName, SelectListType, Rights)
        {
        }

        public virtual void Launch(object FilterControl, object Control)
        {
            // The receiver gets the array in this order: [TypeDonnees, FilterControl, Control].
            // The base Launch returns silently when the licence or rights check fails and logs any
            // exception.
            base.Launch(new object[] { TypeDonnees, FilterControl, Control });
        }

        public override string GetUniqueIdentifier()
        {
            // Appends the entry name, e.g. 'Asm.Plug|Ns.Select.MyList', so two lists sharing one
            // type get different identifiers.
            return base.GetUniqueIdentifier()+"."+Name;
        }
    }
}
