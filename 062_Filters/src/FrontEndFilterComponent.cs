using System.ComponentModel;
using TemplateObjet.ParamsControl;

namespace Filters
{
    /// <summary>
    /// Filtre d'une fenêtre : the filter of the user logged in (Parametre.CurrentUser.Params),
    /// with the standard categories, that a form's designer holds. Name_OwnedFilter and
    /// No_OwnedFilter name the saved filter it was loaded from, "" for none.
    /// </summary>
    public class FrontEndFilterComponent : FilterComponent
    {
        public override IParamsValues UserParams
        {
            get { return Parametre.CurrentUser.Params; }
        }

        public string Name_OwnedFilter { get; set; } = "";

        public string No_OwnedFilter { get; set; } = "";

        public FrontEndFilterComponent()
        {
            AddBuiltinCategories();
        }

        public FrontEndFilterComponent(IContainer Container)
            : this()
        {
            Container?.Add(this);
        }
    }
}
