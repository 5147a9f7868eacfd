using System;
using System.Globalization;
using TemplateObjet.API;
using TemplateObjet.ParamsControl;

namespace RepCommon
{
	/// <summary>
	/// Procédures de formatage des colonnes : each takes the profile's parameters, the column that
	/// asks (null outside a grid) and the values the column's SQL fields read for the row, in the
	/// order of those fields, and gives the text shown. A null or DBNull value reads as "".
	/// </summary>
	public static class ProcedureFormatage
	{
		/// <summary>
		/// Nom d'un vendeur, from { code, nom, prénom }: { "5", "martin", "lea" } gives
		/// "5 - Martin Lea". The profile has no seller display type yet, so this is the plainest
		/// form, "code - nom" as the revision list shows it, followed by the first name.
		/// </summary>
		public static string NomVendeur(IParamsValues UserParams, IDonneeTransform DonneeTransform, params object[] Reader)
		{
			string prenom = _Text(Reader, 2);
			return _Text(Reader, 0) + " - " + FormatString.Style(_Text(Reader, 1)) + (prenom != "" ? " " + FormatString.StylePrenom(prenom) : "");
		}

		/// <summary>
		/// Code (de document, de ligne, de débit) : the number as it is, without grouping;
		/// 1234567 gives "1234567".
		/// </summary>
		public static string PCode(IParamsValues UserParams, IDonneeTransform DonneeTransform, params object[] Reader)
		{
			return _Text(Reader, 0);
		}

		/// <summary>
		/// Prix, from { prix } or { prix, symbole } : the amount with the profile's number of
		/// decimals (LocalComportement.TailleDecimal) in the profile's culture, then the currency
		/// symbol after a space; 1234.5 and "€" give "1 234,50 €" in French. No price gives "".
		/// </summary>
		public static string PPrix(IParamsValues UserParams, IDonneeTransform DonneeTransform, params object[] Reader)
		{
			if (_Text(Reader, 0) == "")
				return "";
			decimal prix = Convert.ToDecimal(Reader[0], CultureInfo.InvariantCulture);
			string symbole = _Text(Reader, 1);
			string texte = prix.ToString("N" + UserParams.LocalComportement.TailleDecimal, UserParams.ProfilCulture);
			return symbole != "" ? texte + " " + symbole : texte;
		}

		/// <summary>
		/// Jour de la semaine d'une date { date }, named in the profile's culture: a Monday gives
		/// "lundi" in French.
		/// </summary>
		public static string PJourSemaine(IParamsValues UserParams, IDonneeTransform DonneeTransform, params object[] Reader)
		{
			return UserParams.ProfilCulture.DateTimeFormat.GetDayName(((DateTime)Reader[0]).DayOfWeek);
		}

		private static string _Text(object[] Reader, int Index)
		{
			if (Reader == null || Index >= Reader.Length || Reader[Index] == null || Reader[Index] is DBNull)
				return "";
			return Convert.ToString(Reader[Index], CultureInfo.InvariantCulture);
		}
	}
}
