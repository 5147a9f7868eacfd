/*
 * Describes a report option whose value is an XML filter applied to a configured SQL query.
 * GetHumanValue and GetSQLValue both load the query and that XML into a UserFilterComponent. The
 * first turns the filter into readable text, and the second merges the filter's SQL into the query
 * at the top-level where clause that FindTopLevelWhere locates.
 */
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
	/// The only filter type, and the default for FilterType.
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
		// A non-string value shows as the translated "Non défini". Otherwise each textual filter
		// becomes "Category : List", and the entries are joined with a translated " ET ".
		string s = value as string;
		if (s == null)
			return LoadPack.Translate(ctx.UserParams.ProfilCulture, "Non défini");
		FilterComponent fs = new UserFilterComponent(ctx.Pool, ctx.UserParams);
		fs.FilterQuery(_Query);
		fs.XMLFilter = s;
		StringBuilder sb = new StringBuilder();
		foreach (FilterShowData fsd in fs.GetTextualFilters(ctx.ProgressTraitment, ctx.UserParams.ProfilCulture, false)) {
			if (sb.Length > 0) sb.Append(LoadPack.Translate(ctx.UserParams.ProfilCulture, " ET "));
			sb.Append(fsd.Category); sb.Append(" : "); sb.Append(fsd.List);
		}
		return sb.ToString();
	}

	// --------------------------------------------
	internal override string GetSQLValue(ContexteMetier ctx, string sqlField, object value) {
		string s = value as string;
		// A missing value becomes an empty XML filter.
		if (s == null)
			s = "";
		FilterComponent fs = new UserFilterComponent(ctx.Pool, ctx.UserParams);
		fs.FilterQuery(_Query);
		fs.XMLFilter = s;
		// The query keeps its original case, so case-sensitive literals inside it are preserved.
		string sqlReq = _Query;

		if (fs.SQLFilter != "") {
			// Only the first pattern " where " outside parentheses is matched, with spaces on both
			// sides, so a nested subquery's where is left untouched.
			int wherePos = FindTopLevelWhere(sqlReq);
			// The filter goes first in parentheses and the old condition follows it; wherePos + 7
			// skips the seven characters of " where ". For example, "select id from t where a=1"
			// with filter F becomes "select id from t where (F) and a=1", and without a top-level
			// where " where F" is appended.
			if (wherePos >= 0)
				 sqlReq = sqlReq.Substring(0, wherePos) + " where (" + fs.SQLFilter + ") and " + sqlReq.Substring(wherePos + 7);
			else sqlReq += " where " + fs.SQLFilter;
		}

		// Without a field name the query is returned alone; otherwise it becomes a subquery, as in
		// "num IN (select ...)".
		if (sqlField == null)
			return sqlReq;
		else return String.Format("{0} IN ({1})", sqlField, sqlReq);
	}

	// --------------------------------------------
	private static int FindTopLevelWhere(string sql) {
		// Matches against a lowered copy. depth counts open parentheses, so a " where " inside a
		// subquery is skipped, and -1 means none was found at depth zero.
		string lower = sql.ToLower();
		int depth = 0;
		for (int i = 0; i < lower.Length; i++) {
			char c = lower[i];
			if (c == '(') depth++;
			else if (c == ')') depth--;
			else if (depth == 0 && String.CompareOrdinal(lower, i, " where ", 0, 7) == 0) return i;
		}
		return -1;
	}

}
} // namespace
