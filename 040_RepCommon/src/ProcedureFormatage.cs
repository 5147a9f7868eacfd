using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using RepCommon.Formats;
using TemplateObjet;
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
		/// Code visuel d'un numéro interne (of a transfer...): the NUR (low 14 bits), then the
		/// counter above them on 8 digits, then an EAN check digit; (5 &lt;&lt; 14) + 12 gives
		/// "12000000058".
		/// </summary>
		public static string RetourCode(long No)
		{
			string code = (No & 0x3FFF).ToString(CultureInfo.InvariantCulture) + (No >> 14).ToString("D8", CultureInfo.InvariantCulture);
			return code + Ean13.CalCulKey(code);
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
		/// Prix d'achat codé, from { prix as digits }, so that it can be printed where customers
		/// read it: each digit becomes the letter of that rank in the profile's code word
		/// (parameter ParamsCodePrixAchat, ten letters for 0 to 9); "BRAVOCHIEN" makes "125"
		/// "RAO". Without a ten-letter code word the digits stay as they are.
		/// </summary>
		public static string PrixAchatCode(IParamsValues UserParams, IDonneeTransform DonneeTransform, params object[] Reader)
		{
			string prix = _Text(Reader, 0).Trim();
			string code = UserParams == null ? null : UserParams.GetString("ParamsCodePrixAchat");
			if (code == null || code.Length != 10)
				return prix;
			StringBuilder texte = new StringBuilder();
			foreach (char c in prix)
				texte.Append(c >= '0' && c <= '9' ? code[c - '0'] : c);
			return texte.ToString();
		}

		/// <summary>
		/// Jour de la semaine d'une date { date }, named in the profile's culture: a Monday gives
		/// "lundi" in French.
		/// </summary>
		public static string PJourSemaine(IParamsValues UserParams, IDonneeTransform DonneeTransform, params object[] Reader)
		{
			return UserParams.ProfilCulture.DateTimeFormat.GetDayName(((DateTime)Reader[0]).DayOfWeek);
		}

		/// <summary>
		/// Number of fields ChampSqlMagasin selects, in the order PMagasin reads them.
		/// </summary>
		public const int NbSqlField_Magasin = 3;

		/// <summary>
		/// Champs d'un magasin { code, nom, ville } for PMagasin: "m" gives "m.code_magasin,
		/// m.nom, m.ville"; no alias, or an empty first one, gives the bare names. Only the first
		/// alias is read.
		/// </summary>
		public static string ChampSqlMagasin(params string[] Alias)
		{
			string a = _Prefixe(Alias);
			return string.Format("{0}code_magasin, {0}nom, {0}ville", a);
		}

		/// <summary>
		/// Champs d'un membre { numéro, nom, prénom } for PMembre: "m" gives "m.no_membre, m.nom,
		/// m.prenom". Only the first alias is read.
		/// </summary>
		public static string ChampSqlMembre(params string[] Alias)
		{
			string a = _Prefixe(Alias);
			return string.Format("{0}no_membre, {0}nom, {0}prenom", a);
		}

		/// <summary>
		/// Champs d'un vendeur { code, nom, prénom } for PVendeur: "v" gives "v.code_vendeur,
		/// v.nom, v.prenom".
		/// </summary>
		public static string ChampSqlVendeur(string Alias)
		{
			string a = _Prefixe(Alias);
			return string.Format("{0}code_vendeur, {0}nom, {0}prenom", a);
		}

		/// <summary>
		/// Champ de l'utilisateur qui a modifié la ligne en dernier, { rev_user }, shown by PVendeur
		/// as a code alone: "e" gives "e.rev_user".
		/// </summary>
		public static string ChampSqlRevUser(string Alias)
		{
			return _Prefixe(Alias) + "rev_user";
		}

		/// <summary>
		/// Champs d'un modèle et de ses quatre niveaux { code modèle, niveau 1 à 4, libellé du
		/// critère } for PModele, one alias per table: ("m", "n1", "n2", "n3", "n4", "c") gives
		/// "m.code_modele, n1.libelle, n2.libelle, n3.libelle, n4.libelle, c.libelle".
		/// </summary>
		public static string ChampModele(string Modele, string Niveau1, string Niveau2, string Niveau3, string Niveau4, string Critmod)
		{
			return string.Format("{0}code_modele, {1}libelle, {2}libelle, {3}libelle, {4}libelle, {5}libelle",
				_Prefixe(Modele), _Prefixe(Niveau1), _Prefixe(Niveau2), _Prefixe(Niveau3), _Prefixe(Niveau4), _Prefixe(Critmod));
		}

		/// <summary>
		/// Vendeur from { code, nom, prénom } (or { code } alone), as the profile's TypeVendeur
		/// says; for 5 "martin" "léa": SalerStaff "5 - Martin Léa", StaffSaler "Martin Léa - 5",
		/// TakerLabels "Martin Léa", Initial "ML", Ordinal "5", Caractere "Martin", Grade "Léa".
		/// A missing name gives the code.
		/// </summary>
		public static string PVendeur(IParamsValues UserParams, IDonneeTransform DonneeTransform, params object[] Reader)
		{
			string code = _Text(Reader, 0).Trim();
			string nom = FormatString.Style(_Text(Reader, 1).Trim());
			string prenom = FormatString.StylePrenom(_Text(Reader, 2).Trim());
			string nomPrenom = _Join(" ", nom, prenom);
			if (nomPrenom == "")
				return code;
			switch ((TypeVendeur)UserParams.LocalComportement.TypeVendeur)
			{
				case TypeVendeur.StaffSaler:
				case TypeVendeur.StuffSaler:
					return _Join(" - ", nomPrenom, code);
				case TypeVendeur.TakerLabels:
					return nomPrenom;
				case TypeVendeur.Initial:
					return _Initiales(nomPrenom);
				case TypeVendeur.Ordinal:
					return code;
				case TypeVendeur.Caractere:
					return nom;
				case TypeVendeur.Grade:
					return prenom;
				default:
					return _Join(" - ", code, nomPrenom);
			}
		}

		/// <summary>
		/// Magasin from { code, nom, ville } (ChampSqlMagasin), as the profile's TypeMagasin says;
		/// for 12 "paris nord" "Paris": Numerique "12", Initiale "PN", Caractere "012", Nom
		/// "Paris nord", Description "12 - Paris nord (Paris)", any other "12 - Paris nord".
		/// </summary>
		public static string PMagasin(IParamsValues UserParams, IDonneeTransform DonneeTransform, params object[] Reader)
		{
			string code = _Text(Reader, 0).Trim();
			string nom = FormatString.Style(_Text(Reader, 1).Trim());
			string ville = _Text(Reader, 2).Trim();
			switch ((TypeMagasin)UserParams.LocalComportement.TypeMagasin)
			{
				case TypeMagasin.Numerique:
					return code;
				case TypeMagasin.Initiale:
					return _Initiales(nom);
				case TypeMagasin.Caractere:
					return code.PadLeft(3, '0');
				case TypeMagasin.Nom:
					return nom;
				case TypeMagasin.Description:
					return _Join(" - ", code, nom) + (ville != "" ? " (" + ville + ")" : "");
				default:
					return _Join(" - ", code, nom);
			}
		}

		/// <summary>
		/// Membre from { numéro, nom, prénom } (ChampSqlMembre), as the profile's TypeMembre says;
		/// for 42 "durand" "paul": NomPrenom "Durand Paul", Identifiant "42 - Durand Paul",
		/// MembreReference "Durand Paul (42)".
		/// </summary>
		public static string PMembre(IParamsValues UserParams, IDonneeTransform DonneeTransform, params object[] Reader)
		{
			string numero = _Text(Reader, 0).Trim();
			string nomPrenom = _Join(" ", FormatString.Style(_Text(Reader, 1).Trim()), FormatString.StylePrenom(_Text(Reader, 2).Trim()));
			switch ((TypeMembre)UserParams.LocalComportement.TypeMembre)
			{
				case TypeMembre.Identifiant:
					return _Join(" - ", numero, nomPrenom);
				case TypeMembre.MembreReference:
					return nomPrenom == "" ? numero : nomPrenom + (numero != "" ? " (" + numero + ")" : "");
				default:
					return nomPrenom == "" ? numero : nomPrenom;
			}
		}

		/// <summary>
		/// Taille from { ordre, libellé }: the label, the order only sorts; { 3, "xl" } gives "XL".
		/// </summary>
		public static string PTaille(IParamsValues UserParams, IDonneeTransform DonneeTransform, params object[] Reader)
		{
			return _Text(Reader, Reader != null && Reader.Length > 1 ? 1 : 0).Trim().ToUpper(_Culture(UserParams));
		}

		/// <summary>
		/// Modèle from { code modèle, niveau 1 à 4[, libellé du critère] } (ChampModele): the code
		/// in capitals, then the levels and the criterion label that are not empty, styled;
		/// { "ab12", "rouge", "", "38", "", "" } gives "AB12 Rouge 38".
		/// </summary>
		public static string PModele(IParamsValues UserParams, IDonneeTransform DonneeTransform, params object[] Reader)
		{
			var parts = new List<string> { _Text(Reader, 0).Trim().ToUpper(_Culture(UserParams)) };
			for (int i = 1; Reader != null && i < Reader.Length; i++)
				parts.Add(FormatString.Style(_Text(Reader, i).Trim()));
			return _Join(" ", parts.ToArray());
		}

		/// <summary>
		/// Critères from { code modèle, niveau 1 à 4 } or from the four level labels alone: as
		/// PModele with five values, else the labels that are not empty, styled; { "rouge", "",
		/// "38", "" } gives "Rouge 38".
		/// </summary>
		public static string PCritere(IParamsValues UserParams, IDonneeTransform DonneeTransform, params object[] Reader)
		{
			if (Reader != null && Reader.Length == 5)
				return PModele(UserParams, DonneeTransform, Reader);
			var parts = new List<string>();
			for (int i = 0; Reader != null && i < Reader.Length; i++)
				parts.Add(FormatString.Style(_Text(Reader, i).Trim()));
			return _Join(" ", parts.ToArray());
		}

		/// <summary>
		/// Code de facture from { société, année, numéro }: { 1, 2024, 123 } gives "1-2024-123".
		/// </summary>
		public static string CodeFacture(IParamsValues UserParams, IDonneeTransform DonneeTransform, params object[] Reader)
		{
			return _Join("-", _Text(Reader, 0).Trim(), _Text(Reader, 1).Trim(), _Text(Reader, 2).Trim());
		}

		/// <summary>
		/// Code et libellé { code, libellé } of a family: { "rf1", "robes" } gives "RF1 - Robes".
		/// </summary>
		public static string PFamille(IParamsValues UserParams, IDonneeTransform DonneeTransform, params object[] Reader)
		{
			return _CodeLibelle(UserParams, Reader);
		}

		/// <summary>
		/// Sous-famille { code, libellé }, written as PFamille.
		/// </summary>
		public static string PSousFamille(IParamsValues UserParams, IDonneeTransform DonneeTransform, params object[] Reader)
		{
			return _CodeLibelle(UserParams, Reader);
		}

		/// <summary>
		/// Rayon { code, libellé }, written as PFamille.
		/// </summary>
		public static string PRayon(IParamsValues UserParams, IDonneeTransform DonneeTransform, params object[] Reader)
		{
			return _CodeLibelle(UserParams, Reader);
		}

		/// <summary>
		/// Libellé d'un mode de règlement { libellé }, styled: "carte bleue" gives "Carte bleue".
		/// </summary>
		public static string PLibReglement(IParamsValues UserParams, IDonneeTransform DonneeTransform, params object[] Reader)
		{
			return FormatString.Style(_Text(Reader, 0).Trim());
		}

		/// <summary>
		/// Mode de règlement { type, libellé, flag }: the styled label, or the type when it has
		/// none; { "cb", "carte bleue", 0 } gives "Carte bleue".
		/// </summary>
		public static string PReglement(IParamsValues UserParams, IDonneeTransform DonneeTransform, params object[] Reader)
		{
			return FormatString.PremiereChaineNonVide(FormatString.Style(_Text(Reader, 1).Trim()), _Text(Reader, 0).Trim());
		}

		/// <summary>
		/// Marque ou fournisseur { nom }, styled: "levis" gives "Levis".
		/// </summary>
		public static string PMarque(IParamsValues UserParams, IDonneeTransform DonneeTransform, params object[] Reader)
		{
			return FormatString.Style(_Text(Reader, 0).Trim());
		}

		/// <summary>
		/// Pays { pays, province }: { "france", "" } gives "France", { "canada", "quebec" } gives
		/// "Canada (Quebec)".
		/// </summary>
		public static string PPays(IParamsValues UserParams, IDonneeTransform DonneeTransform, params object[] Reader)
		{
			string province = FormatString.Style(_Text(Reader, 1).Trim());
			return FormatString.Style(_Text(Reader, 0).Trim()) + (province != "" ? " (" + province + ")" : "");
		}

		/// <summary>
		/// Téléphone { numéro }: ten digits or more are grouped by two from the left,
		/// "0123456789" gives "01 23 45 67 89"; any other text is kept as it is.
		/// </summary>
		public static string PTelephone(IParamsValues UserParams, IDonneeTransform DonneeTransform, params object[] Reader)
		{
			string tel = _Text(Reader, 0).Trim();
			if (!FormatString.IsNumeric(tel) || tel.Length < 10)
				return tel;
			var sb = new StringBuilder();
			for (int i = 0; i < tel.Length; i += 2)
			{
				if (sb.Length > 0)
					sb.Append(' ');
				sb.Append(tel.Substring(i, Math.Min(2, tel.Length - i)));
			}
			return sb.ToString();
		}

		/// <summary>
		/// Sexe { numéro }: the description of TemplateObjet.Sexe, 1 gives "Femme".
		/// </summary>
		public static string PSexe(IParamsValues UserParams, IDonneeTransform DonneeTransform, params object[] Reader)
		{
			return _Description<Sexe>(Reader);
		}

		/// <summary>
		/// Type de commande { flag_type }: the description of TypeCde, 0 gives "Commande
		/// fournisseur".
		/// </summary>
		public static string PTypeCde(IParamsValues UserParams, IDonneeTransform DonneeTransform, params object[] Reader)
		{
			return _Description<TypeCde>(Reader);
		}

		/// <summary>
		/// Type de bon de mouvement { flag_type }: the description of TypeMvt, 0 gives "Réception".
		/// </summary>
		public static string PTypeRec(IParamsValues UserParams, IDonneeTransform DonneeTransform, params object[] Reader)
		{
			return _Description<TypeMvt>(Reader);
		}

		/// <summary>
		/// The enum value's description, or the number itself when the enum has no such value; no
		/// value gives "".
		/// </summary>
		private static string _Description<T>(object[] Reader)
		{
			string text = _Text(Reader, 0).Trim();
			int value;
			if (!int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
				return text;
			if (!Enum.IsDefined(typeof(T), value))
				return text;
			return EnumDescription.ReturnDescription(Enum.ToObject(typeof(T), value));
		}

		private static string _CodeLibelle(IParamsValues UserParams, object[] Reader)
		{
			return _Join(" - ", _Text(Reader, 0).Trim().ToUpper(_Culture(UserParams)), FormatString.Style(_Text(Reader, 1).Trim()));
		}

		/// <summary>
		/// "a." for alias "a" (the first of several), "" for none or an empty one.
		/// </summary>
		private static string _Prefixe(params string[] Alias)
		{
			if (Alias == null || Alias.Length == 0 || Alias[0] == null || Alias[0].Trim() == "")
				return "";
			return Alias[0].Trim() + ".";
		}

		/// <summary>
		/// The texts that are not empty, joined by the separator.
		/// </summary>
		private static string _Join(string Separateur, params string[] Parts)
		{
			var kept = new List<string>();
			foreach (string part in Parts)
				if (!string.IsNullOrEmpty(part))
					kept.Add(part);
			return string.Join(Separateur, kept);
		}

		/// <summary>
		/// First letter of each word in capitals: "paris nord" gives "PN".
		/// </summary>
		private static string _Initiales(string Texte)
		{
			var sb = new StringBuilder();
			foreach (string mot in Texte.Split(new[] { ' ', '-' }, StringSplitOptions.RemoveEmptyEntries))
				sb.Append(char.ToUpperInvariant(mot[0]));
			return sb.ToString();
		}

		private static CultureInfo _Culture(IParamsValues UserParams)
		{
			return UserParams != null && UserParams.ProfilCulture != null ? UserParams.ProfilCulture : CultureInfo.InvariantCulture;
		}

		private static string _Text(object[] Reader, int Index)
		{
			if (Reader == null || Index >= Reader.Length || Reader[Index] == null || Reader[Index] is DBNull)
				return "";
			return Convert.ToString(Reader[Index], CultureInfo.InvariantCulture);
		}
	}
}
