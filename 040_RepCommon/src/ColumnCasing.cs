namespace RepCommon
{
	/// <summary>
	/// Mise en forme d'une colonne de liste : the case of its text, its alignment and, for a
	/// number or a date read as is, the way it is written. A column whose text comes from a
	/// formatting procedure (ProcedureFormatage.P*) keeps that text and takes only the alignment.
	/// The extra names are those other versions of the callers use.
	/// </summary>
	public enum ColumnCasing
	{
		/// <summary>
		/// Texte tel quel, à gauche.
		/// </summary>
		Default = 0,
		Normal = Default,
		ccNone = Default,

		/// <summary>
		/// Texte en majuscules : "paris" gives "PARIS".
		/// </summary>
		UpperCase = 1,
		Uppercase = UpperCase,
		Majuscule = UpperCase,
		ForceMaj = UpperCase,
		CAP = UpperCase,

		/// <summary>
		/// Texte en minuscules : "PARIS" gives "paris".
		/// </summary>
		MIN = 2,

		/// <summary>
		/// Première lettre en capitale : "paris nord" gives "Paris nord".
		/// </summary>
		FirstUpperCase = 3,
		CAP_FIRST_LETTER = FirstUpperCase,

		/// <summary>
		/// Nombre entier, à droite, sans séparateur de milliers : 1234 gives "1234".
		/// </summary>
		Numeric = 4,

		/// <summary>
		/// Quantité entière, à droite, groupée : 1234 gives "1 234" in French.
		/// </summary>
		QTE = 5,

		/// <summary>
		/// Quantité à deux décimales, à droite : 12.5 gives "12,50" in French.
		/// </summary>
		QTE_DEC = 6,

		/// <summary>
		/// Prix, à droite, with the profile's number of decimals (LocalComportement.TailleDecimal).
		/// </summary>
		PRIX = 7,
		PRIX_HT = PRIX,
		NPrix = PRIX,

		/// <summary>
		/// Pourcentage déjà exprimé en pour cent, à droite : 12.5 gives "12,50 %".
		/// </summary>
		Percentage = 8,

		/// <summary>
		/// Taux exprimé en fraction, à droite : 0.125 gives "12,50 %".
		/// </summary>
		Rate = 9,

		/// <summary>
		/// Date courte : 2024-03-05 gives "05/03/2024" in French.
		/// </summary>
		Date = 10,

		/// <summary>
		/// Date et heure longues sans les secondes : "mardi 5 mars 2024 14:30" in French.
		/// </summary>
		ccDateTimeLongWithoutSecond = 11,

		/// <summary>
		/// Pictogramme : the value names an icon of the icon pack, drawn centred instead of text.
		/// </summary>
		ccPicto = 12,

		/// <summary>
		/// Taille (ou autre libellé court trié par son ordre), centrée.
		/// </summary>
		NTaille = 13,

		/// <summary>
		/// Code : texte sans les espaces autour.
		/// </summary>
		VNCodeTrim = 14,

		/// <summary>
		/// Code et libellé, tels que la procédure de formatage les donne.
		/// </summary>
		VNCoderef = 15,
		VNCoderefValue = 16,
		VNLabelCode = 17,
		VNLabelForcageCode = 18,
		VNQuality = 19,

		/// <summary>
		/// Colonne où l'on recherche une valeur par son texte, tel quel.
		/// </summary>
		Recherche = 20,

		/// <summary>
		/// Valeurs de paramétrage du référencier, telles que la procédure de la colonne les donne.
		/// </summary>
		ParamChampReferencier = 21,
		ParamValueRefTrans = 22,
	}
}
