/*
 * Lists the mapping rows of one mapping type, joined to their referencier configuration, supplier
 * and target table, and hands the editing form a shared context. UpdateIU lets a subclass set the
 * type, then builds the query from it. Filtre narrows the rows to one configuration. The browse
 * events copy the type and the configuration into the context.
 */
using System;
using System.Windows.Forms;
using TemplateObjet;
using LoadResources;
using Browse;
using Listes;
using norteRo.Metier.Import;
using IOLicence;
using Filters;
using Parametre;
using AvTextBox;

namespace Referencier2020.TableRef
{
    public partial class RefMappage : Templates.ManagingWindow
    {
        /// <summary>
        /// Used twice: its enum name becomes the joined table and key column, and its numeric value
        /// becomes the filter on r.typemapping.
        /// </summary>
        protected MetierRefMapping.TypeRefMapping TypeMapping;
        private string _No_Param_Referencier = "";
        protected DataRef _DataRef = new DataRef();
        public RefMappage()
        {
            this.InitializeComponent();
        }
        protected virtual void SetHandledCategorySpecifics()
        { }
        public override void UpdateIU(UserConfort UserConfort)
        {
            if (Parametre.Params.DesignMode)
                return;
            SetHandledCategorySpecifics();
            // For MAGASIN this produces "LEFT JOIN MAGASIN AS c ON(r.no_MAGASIN = c.no_MAGASIN)",
            // so the enum name must match a table and its key column.
            this.browse.SqlAddTable = string.Format("ref_mapping AS r LEFT JOIN param_referencier AS pr ON(r.no_param_referencier = pr.no_param_referencier) LEFT JOIN fournisseur AS f ON(f.no_fournisseur = pr.no_fournisseur) LEFT JOIN {0} AS c ON(r.no_{0} = c.no_{0})", this.TypeMapping.ToString());
            this.browse.SqlChampDeReference = "no_ref_mapping";
            this.bChamp.ChampSQL = "code_mapping";
            this.browse.SqlAddWhere = string.Format("r.typemapping = {0}", (int)this.TypeMapping);
            // The list is read once its query is set.
            base.UpdateIU(UserConfort);
        }

        /// <summary>
        /// The designer wires creation, modification and deletion to this one handler, and each of
        /// them receives the same _DataRef instance.
        /// </summary>
        void browse_EventCreation(object sender, BrowseEventDataArgs e)
        {
            this._DataRef.No_Referencier = this._No_Param_Referencier;
            this._DataRef.TypeMapping = this.TypeMapping;
            e.BrowseContext = this._DataRef;
        }
        public override void Filtre(object Filtre)
        {
            // A null filter leaves both the query and the context unchanged. TypeMapping is only
            // set inside UpdateIU, so this relies on that call having run first.
            if (Filtre != null)
            {
                // Single quotes are doubled so that the value stays inside the SQL string literal.
                // This assignment keeps the type condition from UpdateIU and adds the configuration condition.
                this.browse.SqlAddWhere = string.Format("r.typemapping = {0} AND r.no_param_referencier = '{1}'", (int)this.TypeMapping, Filtre.ToString().Replace("'", "''"));
                this._DataRef.No_Referencier = Filtre.ToString();
                this._No_Param_Referencier = this._DataRef.No_Referencier;
            }
        }
    }
}
