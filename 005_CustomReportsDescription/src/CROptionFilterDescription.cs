using CROptionMandatory = CustomReports.Description.CROptionMandatoryDescription;
using System;
using System.ComponentModel;
using System.Text;
using System.Xml.Serialization;
using RepGestionBase;
using LoadResources;
using Filters;
namespace CustomReports.Description {


// ========================================================
public class CROptionFilterDescription : CROptionMandatory {

// ========================================================
public enum FilterTypes {
	/// <summary>
	/// Only one filter type exists, so the serialized value is always 0 unless more members are
	/// added.
	/// </summary>
	[Description("Personnalisé")]Custom = 0,
	};

// ----------------------------------------------
internal FilterTypes _FilterType;
[XmlElement("filter-type")]	[DefaultValue(FilterTypes.Custom)]
[Category("Données")] [DisplayName("Champ de filtre")] [Description("")]
public FilterTypes FilterType { get { return _FilterType; } set { _FilterType = value; } }
// ----------------------------------------------
internal string _Query;
[XmlElement("query")] [DefaultValue(null)]
[Category("Données")] [DisplayName("Requête de filtrage")] [Description("Spécifier ici la requête à utiliser pour trouver les numéros de filtre")]
public string Query { get { return _Query; } set { _Query = value; } }
// ----------------------------------------------

	// --------------------------------------------
	internal override string GetHumanValue(ContexteMetier ctx, object value) {
		string s = value as string;
		if (s == null)
			return LoadPack.Translate(ctx.UserParams.ProfilCulture, "Non défini");
		// A new filter component is built per call and given the query before the XML filter, so
		// the XML is read against that query.
		FilterComponent fs = new UserFilterComponent(ctx.Pool, ctx.UserParams);
		fs.FilterQuery(_Query);
		fs.XMLFilter = s;
		StringBuilder sb = new StringBuilder();
		foreach (FilterShowData fsd in fs.GetTextualFilters(ctx.ProgressTraitment, ctx.UserParams.ProfilCulture, false)) {
			// Each category after the first is joined with a translated " ET ", so two categories
			// give "A : x ET B : y".
			if (sb.Length > 0) sb.Append(LoadPack.Translate(ctx.UserParams.ProfilCulture, " ET "));
			sb.Append(fsd.Category); sb.Append(" : "); sb.Append(fsd.List);
		}
		return sb.ToString();
	}

	// --------------------------------------------
	internal override string GetSQLValue(ContexteMetier ctx, string sqlField, object value) {
		// A missing value becomes an empty filter, which still yields the bare query rather than
		// no subquery.
		string s = value as string;
		if (s == null)
			s = "";
		FilterComponent fs = new UserFilterComponent(ctx.Pool, ctx.UserParams);
		fs.FilterQuery(_Query);
		fs.XMLFilter = s;
		// The whole query is lowercased, so any case-sensitive literal inside it is lowercased
		// too.
		string sqlReq = _Query.ToLower();

		if (fs.SQLFilter != "") {
			// Only the first-found pattern " where " is matched, with spaces on both sides;
			// Replace rewrites every occurrence, so a nested subquery's where also gets the
			// filter.
			if (sqlReq.ToLower().Contains(" where "))
				 sqlReq = sqlReq.Replace(" where ", " where (" + fs.SQLFilter + ") and ");
			else sqlReq += " where " + fs.SQLFilter;
		}

		// With no field name the raw subquery is returned; otherwise it is wrapped, e.g. "id IN
		// (select ...)".
		if (sqlField == null)
			return sqlReq;
		else return String.Format("{0} IN ({1})", sqlField, sqlReq);
	}

}
} // namespace
