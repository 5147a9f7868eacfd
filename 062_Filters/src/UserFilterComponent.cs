using RepGestionSQL;
using TemplateObjet.ParamsControl;

namespace Filters
{
	/// <summary>
	/// Filtre d'un profil, with the standard categories.
	/// </summary>
	public class UserFilterComponent : FilterComponent
	{
		private readonly IParamsValues _UserParams;

		public override IParamsValues UserParams
		{
			get
			{
				return _UserParams;
			}
		}

		public UserFilterComponent(ISqlConnectionsPool SqlPool, IParamsValues UserParams)
			: this(SqlPool, UserParams, "")
		{
		}

		/// <summary>
		/// Filtre du profil du contexte
		/// </summary>
		public UserFilterComponent(RepGestionBase.ContexteMetier Contexte)
			: this(Contexte.Pool, Contexte.UserParams, "")
		{
		}

		/// <summary>
		/// XmlFilter is the user's filter to start from (XMLFilter), "" for none. No category reads
		/// the base, so SqlPool is not kept.
		/// </summary>
		public UserFilterComponent(ISqlConnectionsPool SqlPool, IParamsValues UserParams, string XmlFilter)
		{
			_UserParams = UserParams;
			AddBuiltinCategories();
			this.XMLFilter = XmlFilter;
		}
	}
}
