using System;
using Npgsql;
using RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase;
using RepGestionBase;
using RepGestionBase.Replication;
using RepCommon;
using RepMetier;
using RepCommon.Constantes;
using RepDaemon;
using IDaemon;
using piu_Ventes;
using norroZo;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	/// <summary>
	/// UPDATE pays SET phone_prefix = '+93',  formattel = '+93 CC CCC CCCC',  formattelmobile = ''  WHERE no_pays = 16384;
	/// UPDATE pays SET phone_prefix = '+27',  formattel = '+27 CC CCC CC CC',  formattelmobile = ''  WHERE no_pays = 32768;
	/// UPDATE pays SET phone_prefix = '+355', formattel = '+355 CCCC CCCC',    formattelmobile = ''  WHERE no_pays = 49152;
	/// UPDATE pays SET phone_prefix = '+213', formattel = '+213 C CC CC CC CC',formattelmobile = ''  WHERE no_pays = 65536;
	/// UPDATE pays SET phone_prefix = '+49',  formattel = '+49 CC CCCC CCCC',  formattelmobile = '+49 1CC CCC CCCC'  WHERE no_pays = 81920;
	/// UPDATE pays SET phone_prefix = '+376', formattel = '+376 CC CC CC',     formattelmobile = '+376 [4|5|6]C CC CC'  WHERE no_pays = 98304;
	/// UPDATE pays SET phone_prefix = '+54',  formattel = '+54-CCC-CCC-CC-CC', formattelmobile = '+54-9-CCC-CCC-CC-CC.'  WHERE no_pays = 163840;
	/// UPDATE pays SET phone_prefix = '+61',  formattel = '+61 C CCCC CCCC',   formattelmobile = '+61 4CC CCC CCC'  WHERE no_pays = 196608;
	/// UPDATE pays SET phone_prefix = '+43',  formattel = '+43 C CCC CCC',     formattelmobile = ''  WHERE no_pays = 212992;
	/// UPDATE pays SET phone_prefix = '+32',  formattel = '+32 ? CC CC CC CC', formattelmobile = '+32 4[5|6|7|8|9]C CC CC CC'  WHERE no_pays = 327680;
	/// UPDATE pays SET phone_prefix = '+229', formattel = '+229 CC CC CC CC',  formattelmobile = ''  WHERE no_pays = 360448;
	/// UPDATE pays SET phone_prefix = '+855', formattel = '+855 CC CCC CCC',   formattelmobile = ''  WHERE no_pays = 540672;
	/// UPDATE pays SET phone_prefix = '+237', formattel = '+237 CCC CC CC CC', formattelmobile = '+237 6CC CC CC CC'  WHERE no_pays = 557056;
	/// UPDATE pays SET phone_prefix = '+1',   formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''  WHERE no_pays = 573440;
	/// UPDATE pays SET phone_prefix = '+1',   formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''  WHERE no_pays = 589824;
	/// UPDATE pays SET phone_prefix = '+1',   formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''  WHERE no_pays = 606208;
	/// UPDATE pays SET phone_prefix = '+1',   formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''  WHERE no_pays = 622592;
	/// UPDATE pays SET phone_prefix = '+1',   formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''  WHERE no_pays = 638976;
	/// UPDATE pays SET phone_prefix = '+1',   formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''  WHERE no_pays = 655360;
	/// UPDATE pays SET phone_prefix = '+1',   formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''  WHERE no_pays = 4096000;
	/// UPDATE pays SET phone_prefix = '+1',   formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''  WHERE no_pays = 671744;
	/// UPDATE pays SET phone_prefix = '+1',   formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''  WHERE no_pays = 688128;
	/// UPDATE pays SET phone_prefix = '+1',   formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''  WHERE no_pays = 704512;
	/// UPDATE pays SET phone_prefix = '+1',   formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''  WHERE no_pays = 720896;
	/// UPDATE pays SET phone_prefix = '+1',   formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''  WHERE no_pays = 4112384;
	/// UPDATE pays SET phone_prefix = '+1',   formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''  WHERE no_pays = 737280;
	/// UPDATE pays SET phone_prefix = '+56',  formattel = '+56 CCC CCC CCC',   formattelmobile = ''  WHERE no_pays = 770048;
	/// UPDATE pays SET phone_prefix = '+242', formattel = '',                  formattelmobile = ''  WHERE no_pays = 835584;
	/// UPDATE pays SET phone_prefix = '+225', formattel = '+225 CC.CC.CC.CC',  formattelmobile = ''  WHERE no_pays = 917504;
	/// UPDATE pays SET phone_prefix = '+385', formattel = '+385 C CC CCCCC',   formattelmobile = ''  WHERE no_pays = 933888;
	/// UPDATE pays SET phone_prefix = '+45',  formattel = '+45 CC CC CC CC',   formattelmobile = ''  WHERE no_pays = 966656;
	/// UPDATE pays SET phone_prefix = '+20',  formattel = '+20 CC CC CC CC',   formattelmobile = ''  WHERE no_pays = 1015808;
	/// UPDATE pays SET phone_prefix = '+291', formattel = '+291 CCC CC CC CC', formattelmobile = ''  WHERE no_pays = 1048576;
	/// UPDATE pays SET phone_prefix = '+34',  formattel = '+34 CCC.CC.CC.CC',  formattelmobile = '+34 6CC.CCC.CCC'  WHERE no_pays = 1064960;
	/// UPDATE pays SET phone_prefix = '+372', formattel = '+372 ? CCC CCC',   formattelmobile = '+372 5CCC CCCC'  WHERE no_pays = 1081344;
	/// UPDATE pays SET phone_prefix = '+1',   formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''  WHERE no_pays = 1327104;
	/// UPDATE pays SET phone_prefix = '+1',   formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''  WHERE no_pays = 1097728;
	/// UPDATE pays SET phone_prefix = '+1',   formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''  WHERE no_pays = 1114112;
	/// UPDATE pays SET phone_prefix = '+1',   formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''  WHERE no_pays = 1130496;
	/// UPDATE pays SET phone_prefix = '+1',   formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''  WHERE no_pays = 1146880;
	/// UPDATE pays SET phone_prefix = '+1',   formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''  WHERE no_pays = 1163264;
	/// UPDATE pays SET phone_prefix = '+1',   formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''  WHERE no_pays = 1179648;
	/// UPDATE pays SET phone_prefix = '+1',   formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''  WHERE no_pays = 1196032;
	/// UPDATE pays SET phone_prefix = '+1',   formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''  WHERE no_pays = 1212416;
	/// UPDATE pays SET phone_prefix = '+1',   formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''  WHERE no_pays = 1228800;
	/// UPDATE pays SET phone_prefix = '+1',   formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''  WHERE no_pays = 1245184;
	/// UPDATE pays SET phone_prefix = '+1',   formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''  WHERE no_pays = 1261568;
	/// UPDATE pays SET phone_prefix = '+1',   formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''  WHERE no_pays = 1277952;
	/// UPDATE pays SET phone_prefix = '+1',   formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''  WHERE no_pays = 1294336;
	/// UPDATE pays SET phone_prefix = '+1',   formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''  WHERE no_pays = 1310720;
	/// UPDATE pays SET phone_prefix = '+1',   formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''  WHERE no_pays = 1441792;
	/// UPDATE pays SET phone_prefix = '+1',   formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''  WHERE no_pays = 1343488;
	/// UPDATE pays SET phone_prefix = '+1',   formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''  WHERE no_pays = 1359872;
	/// UPDATE pays SET phone_prefix = '+1',   formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''  WHERE no_pays = 1376256;
	/// UPDATE pays SET phone_prefix = '+1',   formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''  WHERE no_pays = 1392640;
	/// UPDATE pays SET phone_prefix = '+1',   formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''  WHERE no_pays = 1409024;
	/// UPDATE pays SET phone_prefix = '+1',   formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''  WHERE no_pays = 1425408;
	/// UPDATE pays SET phone_prefix = '+1',   formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''  WHERE no_pays = 1458176;
	/// UPDATE pays SET phone_prefix = '+1',   formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''  WHERE no_pays = 1490944;
	/// UPDATE pays SET phone_prefix = '+1',   formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''  WHERE no_pays = 1507328;
	/// UPDATE pays SET phone_prefix = '+1',   formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''  WHERE no_pays = 1523712;
	/// UPDATE pays SET phone_prefix = '+1',   formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''  WHERE no_pays = 1540096;
	/// UPDATE pays SET phone_prefix = '+1',   formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''  WHERE no_pays = 1556480;
	/// UPDATE pays SET phone_prefix = '+1',   formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''  WHERE no_pays = 1474560;
	/// UPDATE pays SET phone_prefix = '+1',   formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''  WHERE no_pays = 1572864;
	/// UPDATE pays SET phone_prefix = '+1',   formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''  WHERE no_pays = 1589248;
	/// UPDATE pays SET phone_prefix = '+1',   formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''  WHERE no_pays = 1605632;
	/// UPDATE pays SET phone_prefix = '+1',   formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''  WHERE no_pays = 1622016;
	/// UPDATE pays SET phone_prefix = '+1',   formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''  WHERE no_pays = 1654784;
	/// UPDATE pays SET phone_prefix = '+1',   formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''  WHERE no_pays = 1638400;
	/// UPDATE pays SET phone_prefix = '+1',   formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''  WHERE no_pays = 1671168;
	/// UPDATE pays SET phone_prefix = '+1',   formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''  WHERE no_pays = 1687552;
	/// UPDATE pays SET phone_prefix = '+1',   formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''  WHERE no_pays = 1703936;
	/// UPDATE pays SET phone_prefix = '+1',   formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''  WHERE no_pays = 1720320;
	/// UPDATE pays SET phone_prefix = '+1',   formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''  WHERE no_pays = 1736704;
	/// UPDATE pays SET phone_prefix = '+1',   formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''  WHERE no_pays = 1753088;
	/// UPDATE pays SET phone_prefix = '+1',   formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''  WHERE no_pays = 1769472;
	/// UPDATE pays SET phone_prefix = '+1',   formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''  WHERE no_pays = 1785856;
	/// UPDATE pays SET phone_prefix = '+1',   formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''  WHERE no_pays = 1802240;
	/// UPDATE pays SET phone_prefix = '+1',   formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''  WHERE no_pays = 1818624;
	/// UPDATE pays SET phone_prefix = '+1',   formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''  WHERE no_pays = 1835008;
	/// UPDATE pays SET phone_prefix = '+1',   formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''  WHERE no_pays = 1851392;
	/// UPDATE pays SET phone_prefix = '+1',   formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''  WHERE no_pays = 1867776;
	/// UPDATE pays SET phone_prefix = '+1',   formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''  WHERE no_pays = 1884160;
	/// UPDATE pays SET phone_prefix = '+358', formattel = '+358 CC CCC CCCC', formattelmobile = ''  WHERE no_pays = 1933312;
	/// UPDATE pays SET phone_prefix = '+33',  formattel = '+33 C CC CC CC CC',formattelmobile = '+33 [6|7] CC CC CC CC'  WHERE no_pays = 1949696;
	/// UPDATE pays SET phone_prefix = '+509', formattel = '+509 CCCC CCCC',   formattelmobile = ''  WHERE no_pays = 2146304;
	/// UPDATE pays SET phone_prefix = '+36',  formattel = '+36 ?C CCC CCC',   formattelmobile = '+36 [20|30|70] CCC CCCC'  WHERE no_pays = 2179072;
	/// UPDATE pays SET phone_prefix = '+91',  formattel = '+91 (CC) CC CC CC CC',             formattelmobile = ''  WHERE no_pays = 2195456;
	/// UPDATE pays SET phone_prefix = '+98',  formattel = '+98 (CC) CC CC CC CC',             formattelmobile = ''  WHERE no_pays = 2228224;
	/// UPDATE pays SET phone_prefix = '+972', formattel = '+972 C CCC CCCC',                  formattelmobile = '+972 5 CCCC CCCC'  WHERE no_pays = 2277376;
	/// UPDATE pays SET phone_prefix = '+39',  formattel = '+39 0C CCCC CCCC',                 formattelmobile = '+39 3CC CCC CCCC'  WHERE no_pays = 2293760;
	/// UPDATE pays SET phone_prefix = '+81',  formattel = '+81 C CCCC CCCC',                  formattelmobile = ''  WHERE no_pays = 2326528;
	/// UPDATE pays SET phone_prefix = '+371', formattel = '+371 CCCC CCCC',                 formattelmobile = ''  WHERE no_pays = 2473984;
	/// UPDATE pays SET phone_prefix = '+961', formattel = '+961 C CC CC CC',                 formattelmobile = '+961 [3|70] CCC CCC'  WHERE no_pays = 2490368;
	/// UPDATE pays SET phone_prefix = '+423', formattel = '',                                 formattelmobile = ''  WHERE no_pays = 2539520;
	/// UPDATE pays SET phone_prefix = '+352', formattel = '+352 CC CC CC CC',                 formattelmobile = '+352 6[2|6|9]1 CCC CCC'  WHERE no_pays = 2572288;
	/// UPDATE pays SET phone_prefix = '+389', formattel = '+389 C CCC CCCC',                  formattelmobile = ''  WHERE no_pays = 2588672;
	/// UPDATE pays SET phone_prefix = '+261', formattel = '+261 CC CCCCCCC',                  formattelmobile = '+261 [30|32|33|34] CCCCCCC'  WHERE no_pays = 2605056;
	/// UPDATE pays SET phone_prefix = '+60',  formattel = '',                                 formattelmobile = ''  WHERE no_pays = 2621440;
	/// UPDATE pays SET phone_prefix = '+223', formattel = '+223 CC CC CC CC',                 formattelmobile = '+223 [6|7|9]C CC CC CC'  WHERE no_pays = 2670592;
	/// UPDATE pays SET phone_prefix = '+212', formattel = '+212 5 CC CC CC CC',               formattelmobile = '+212 6 CC CC CC CC'  WHERE no_pays = 2703360;
	/// UPDATE pays SET phone_prefix = '+230', formattel = '+230 CCC CC CC',                   formattelmobile = '+230 5CCC CC CC'  WHERE no_pays = 2736128;
	/// UPDATE pays SET phone_prefix = '+52',  formattel = '+52 (CC) CC CC CC CC',             formattelmobile = ''  WHERE no_pays = 2768896;
	/// UPDATE pays SET phone_prefix = '+227', formattel = '+227 CC CC CC CC',                 formattelmobile = ''  WHERE no_pays = 2932736;
	/// UPDATE pays SET phone_prefix = '+47',  formattel = '+47 CC CC CC CC',                  formattelmobile = ''  WHERE no_pays = 2981888;
	/// UPDATE pays SET phone_prefix = '+64',  formattel = '+64 C CCC CC CC',                  formattelmobile = ''  WHERE no_pays = 2998272;
	/// UPDATE pays SET phone_prefix = '+31',  formattel = '+31 CC CCC CC CC',                 formattelmobile = ''  WHERE no_pays = 3129344;
	/// UPDATE pays SET phone_prefix = '+51',  formattel = '+51(C) CCC CCC CCC',               formattelmobile = ''  WHERE no_pays = 3145728;
	/// UPDATE pays SET phone_prefix = '+48',  formattel = '+48 CC CCC CC CC',                 formattelmobile = ''  WHERE no_pays = 3178496;
	/// UPDATE pays SET phone_prefix = '+351', formattel = '+351 CCC CCC CCC',                 formattelmobile = ''  WHERE no_pays = 3194880;
	/// UPDATE pays SET phone_prefix = '+377', formattel = '+377 CC CC CC CC',                 formattelmobile = ''  WHERE no_pays = 2818048;
	/// UPDATE pays SET phone_prefix = '+92',  formattel = '+92 (CC) CCC CC CC',               formattelmobile = ''  WHERE no_pays = 3063808;
	/// UPDATE pays SET phone_prefix = '+86',  formattel = '+86.?CC.CCCC.CCCC',                formattelmobile = '+86.1CC.CC.CC.CC.CC'  WHERE no_pays = 786432;
	///UPDATE pays SET phone_prefix = '+420', formattel = '+420 CCC CCC CCC',                 formattelmobile = ''  WHERE no_pays = 3244032;
	/// UPDATE pays SET phone_prefix = '+40',  formattel = '+40 CC CCC CC CC',                 formattelmobile = '+40 70 CCC CC CC'  WHERE no_pays = 3260416;
	/// UPDATE pays SET phone_prefix = '+44',  formattel = '+44 CC CC CC CC CC',               formattelmobile = '+44 [74|75|76|77|78|79] CC CC CC CC'  WHERE no_pays = 3276800;
	/// UPDATE pays SET phone_prefix = '+7',   formattel = '',                                 formattelmobile = ''  WHERE no_pays = 3293184;
	/// UPDATE pays SET phone_prefix = '+221', formattel = '+221[33|70|77|76|88]CCCCCC',       formattelmobile = ''  WHERE no_pays = 3473408;
	/// UPDATE pays SET phone_prefix = '+65',  formattel = '+65 CC CC CC CC',                  formattelmobile = ''  WHERE no_pays = 3522560;
	/// UPDATE pays SET phone_prefix = '+421', formattel = '+421 CCC CCCCCC',                  formattelmobile = ''  WHERE no_pays = 3538944;
	/// UPDATE pays SET phone_prefix = '+94',  formattel = '+94 CC CCC CC CC',                 formattelmobile = ''  WHERE no_pays = 3604480;
	/// UPDATE pays SET phone_prefix = '+46',  formattel = '+46 C CC CC CCC',                  formattelmobile = '+46 [70|71|72|73|76] CC CC CC'  WHERE no_pays = 3620864;
	/// UPDATE pays SET phone_prefix = '+41',  formattel = '+41 CC CCC CC CC',                 formattelmobile = '+41 [75|76|77|78|79] CCC CC CC'  WHERE no_pays = 3637248;
	/// UPDATE pays SET phone_prefix = '+235', formattel = '+235 [22/66/99/77]CCCCCC',         formattelmobile = ''  WHERE no_pays = 3735552;
	/// UPDATE pays SET phone_prefix = '+228', formattel = '+228 [22/9C] CC CC CC',            formattelmobile = ''  WHERE no_pays = 3768320;
	/// UPDATE pays SET phone_prefix = '+216', formattel = '+216 CC CCC CCC',                  formattelmobile = ''  WHERE no_pays = 3817472;
	/// UPDATE pays SET phone_prefix = '+90',  formattel = '+90 CCC CCC CCCC',                 formattelmobile = ''  WHERE no_pays = 3850240;
	/// UPDATE pays SET phone_prefix = '+58',  formattel = '+58 CCC CCC CC CC',                formattelmobile = ''  WHERE no_pays = 3932160;
	/// </summary>
	/// <remarks>
	/// http://fr.wikipedia.org/wiki/Indicatif_t%C3%A9l%C3%A9phonique_par_pays
	/// http://fr.wikipedia.org/wiki/Format_des_num%C3%A9ros_de_t%C3%A9l%C3%A9phone
	/// </remarks>
	internal class pays_8_06 : ConversionTable
	{
		/// <summary>
		/// The upgrade framework targets the pays table with this step; the column additions and
		/// row updates below all address that same table by name.
		/// </summary>
		protected override string Table { get { return "pays"; } }
		/// <summary>
		/// The schema version this step brings the database to. It is distinct from the 8.06 in the
		/// class name, so keep it unique and ordered among the other steps.
		/// </summary>
		protected override decimal Version { get { return 9.008M; } }
		/// <summary>
		/// Returning false means the framework does not wrap this step in a transaction. A failure
		/// partway through can leave the columns added but only some rows updated, so every
		/// statement here has to be safe to run again.
		/// </summary>
		protected override bool DoTransaction() { return false; }

		/// <summary>
		/// There is nothing to undo or tidy up: the step only adds nullable columns and overwrites
		/// values.
		/// </summary>
		protected override void CleanUp(ProgressTraitment CleanUpTraitment) {}

		/// <summary>
		/// This runs on every site. The two columns are created everywhere, but the data is written
		/// only on the central site and reaches the others through replication.
		/// </summary>
		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			// The whole step counts as a single unit of progress, whether or not the data block
			// below runs.
			Progress.Todo = 1;
			// Columns are added before any UPDATE that names them. Without this, the statements
			// sent to the replicator would reference columns that do not exist yet. Fifty
			// characters is enough for the longest pattern below, the +44 mobile form at 37
			// characters.
			SQLCreateColumn("pays", "formattel", "character varying(50)", null, false, true);
			// Same size and options as formattel, so both patterns can be stored and edited the
			// same way.
			SQLCreateColumn("pays", "formattelmobile", "character varying(50)", null, false, true);
#pragma warning disable CS0618 // Type or member is obsolete
			// The obsolete-member warning is suppressed only around this call. The context is
			// needed both for the central-site check and to send statements to the replicator.
			ContexteReplicateur ctx = GetContexteMetier(ConversionTraitment);
#pragma warning restore CS0618 // Type or member is obsolete
			// Only the central site sets the values. Other sites receive them by replication, so
			// they neither duplicate the updates nor diverge from the central data.
			if (ctx.IsTLR)
			{
				// Normes
				Instructions MiseAJour = new Instructions();
				// In the patterns, C stands for a digit slot and the rest is literal text. A
				// pattern starts with the same prefix as phone_prefix, so the two must be changed
				// together. An empty pattern means no format is set for that number type.
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+93', formattel = '+93 CC CCC CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 16384;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+27', formattel = '+27 CC CCC CC CC', formattelmobile = ''"
					+ "  WHERE no_pays = 32768;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+355', formattel = '+355 CCCC CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 49152;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+213', formattel = '+213 C CC CC CC CC', formattelmobile = ''"
					+ "  WHERE no_pays = 65536;"));
				// Where a mobile pattern exists, it fixes the leading digits that tell a mobile
				// number apart from a landline. Here a German mobile is +49 followed by 1 and then
				// nine free digits.
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+49', formattel = '+49 CC CCCC CCCC', formattelmobile = '+49 1CC CCC CCCC'"
					+ "  WHERE no_pays = 81920;"));
				// Square brackets list alternatives separated by |. For +376, the first digit of a
				// mobile number is 4, 5 or 6, followed by one free digit.
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+376', formattel = '+376 CC CC CC', formattelmobile = '+376 [4|5|6]C CC CC'"
					+ "  WHERE no_pays = 98304;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+54', formattel = '+54-CCC-CCC-CC-CC', formattelmobile = '+54-9-CCC-CCC-CC-CC.'"
					+ "  WHERE no_pays = 163840;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+61', formattel = '+61 C CCCC CCCC', formattelmobile = '+61 4CC CCC CCC'"
					+ "  WHERE no_pays = 196608;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+43', formattel = '+43 C CCC CCC', formattelmobile = ''"
					+ "  WHERE no_pays = 212992;"));
				// Some landline patterns contain a ?. It is stored as written, and its meaning is
				// defined by whatever reads formattel.
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+32', formattel = '+32 ? CC CC CC CC', formattelmobile = '+32 4[5|6|7|8|9]C CC CC CC'"
					+ "  WHERE no_pays = 327680;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+229', formattel = '+229 CC CC CC CC', formattelmobile = ''"
					+ "  WHERE no_pays = 360448;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+855', formattel = '+855 CC CCC CCC', formattelmobile = ''"
					+ "  WHERE no_pays = 540672;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+237', formattel = '+237 CCC CC CC CC', formattelmobile = '+237 6CC CC CC CC'"
					+ "  WHERE no_pays = 557056;"));
				// Many rows share the +1 prefix and pattern. Each row is still updated separately
				// by its own no_pays, so adding or removing one country never affects the others.
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+1', formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 573440;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+1', formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 589824;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+1', formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 606208;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+1', formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 622592;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+1', formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 638976;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+1', formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 655360;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+1', formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 4096000;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+1', formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 671744;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+1', formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 688128;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+1', formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 704512;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+1', formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 720896;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+1', formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 4112384;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+1', formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 737280;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+56', formattel = '+56 CCC CCC CCC', formattelmobile = ''"
					+ "  WHERE no_pays = 770048;"));
				// This country gets only a prefix. Both patterns are set to empty strings, not
				// NULL, so the row still differs from rows that this step never touched.
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+242', formattel = '', formattelmobile = ''"
					+ "  WHERE no_pays = 835584;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+225', formattel = '+225 CC.CC.CC.CC', formattelmobile = ''"
					+ "  WHERE no_pays = 917504;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+385', formattel = '+385 C CC CCCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 933888;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+45', formattel = '+45 CC CC CC CC', formattelmobile = ''"
					+ "  WHERE no_pays = 966656;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+20', formattel = '+20 CC CC CC CC', formattelmobile = ''"
					+ "  WHERE no_pays = 1015808;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+291', formattel = '+291 CCC CC CC CC', formattelmobile = ''"
					+ "  WHERE no_pays = 1048576;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+34', formattel = '+34 CCC.CC.CC.CC', formattelmobile = '+34 6CC.CCC.CCC'"
					+ "  WHERE no_pays = 1064960;"));
				// The landline pattern here has both a ? and fixed digit slots. Keep the spacing
				// exactly as written if it is edited, since the stored string is the whole format.
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+372', formattel = '+372 ? CCC CCC', formattelmobile = '+372 5CCC CCCC'"
					+ "  WHERE no_pays = 1081344;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+1', formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 1327104;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+1', formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 1097728;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+1', formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 1114112;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+1', formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 1130496;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+1', formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 1146880;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+1', formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 1163264;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+1', formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 1179648;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+1', formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 1196032;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+1', formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 1212416;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+1', formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 1228800;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+1', formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 1245184;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+1', formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 1261568;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+1', formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 1277952;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+1', formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 1294336;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+1', formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 1310720;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+1', formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 1441792;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+1', formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 1343488;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+1', formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 1359872;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+1', formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 1376256;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+1', formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 1392640;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+1', formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 1409024;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+1', formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 1425408;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+1', formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 1458176;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+1', formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 1490944;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+1', formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 1507328;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+1', formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 1523712;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+1', formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 1540096;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+1', formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 1556480;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+1', formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 1474560;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+1', formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 1572864;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+1', formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 1589248;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+1', formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 1605632;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+1', formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 1622016;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+1', formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 1654784;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+1', formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 1638400;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+1', formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 1671168;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+1', formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 1687552;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+1', formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 1703936;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+1', formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 1720320;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+1', formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 1736704;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+1', formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 1753088;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+1', formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 1769472;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+1', formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 1785856;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+1', formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 1802240;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+1', formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 1818624;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+1', formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 1835008;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+1', formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 1851392;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+1', formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 1867776;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+1', formattel = '+1 (CCC) CCC-CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 1884160;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+358', formattel = '+358 CC CCC CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 1933312;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+33', formattel = '+33 C CC CC CC CC', formattelmobile = '+33 [6|7] CC CC CC CC'"
					+ "  WHERE no_pays = 1949696;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+509', formattel = '+509 CCCC CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 2146304;"));
				// Bracketed alternatives can be multi-digit. [20|30|70] picks one two-digit group,
				// followed by seven free digits.
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+36', formattel = '+36 ?C CCC CCC', formattelmobile = '+36 [20|30|70] CCC CCCC'"
					+ "  WHERE no_pays = 2179072;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+91', formattel = '+91 (CC) CC CC CC CC', formattelmobile = ''"
					+ "  WHERE no_pays = 2195456;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+98', formattel = '+98 (CC) CC CC CC CC', formattelmobile = ''"
					+ "  WHERE no_pays = 2228224;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+972', formattel = '+972 C CCC CCCC', formattelmobile = '+972 5 CCCC CCCC'"
					+ "  WHERE no_pays = 2277376;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+39', formattel = '+39 0C CCCC CCCC', formattelmobile = '+39 3CC CCC CCCC'"
					+ "  WHERE no_pays = 2293760;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+81', formattel = '+81 C CCCC CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 2326528;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+371', formattel = '+371 CCCC CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 2473984;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+961', formattel = '+961 C CC CC CC', formattelmobile = '+961 [3|70] CCC CCC'"
					+ "  WHERE no_pays = 2490368;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+423', formattel = '', formattelmobile = ''"
					+ "  WHERE no_pays = 2539520;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+352', formattel = '+352 CC CC CC CC', formattelmobile = '+352 6[2|6|9]1 CCC CCC'"
					+ "  WHERE no_pays = 2572288;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+389', formattel = '+389 C CCC CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 2588672;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+261', formattel = '+261 CC CCCCCCC', formattelmobile = '+261 [30|32|33|34] CCCCCCC'"
					+ "  WHERE no_pays = 2605056;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+60', formattel = '', formattelmobile = ''"
					+ "  WHERE no_pays = 2621440;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+223', formattel = '+223 CC CC CC CC', formattelmobile = '+223 [6|7|9]C CC CC CC'"
					+ "  WHERE no_pays = 2670592;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+212', formattel = '+212 5 CC CC CC CC', formattelmobile = '+212 6 CC CC CC CC'"
					+ "  WHERE no_pays = 2703360;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+230', formattel = '+230 CCC CC CC', formattelmobile = '+230 5CCC CC CC'"
					+ "  WHERE no_pays = 2736128;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+52', formattel = '+52 (CC) CC CC CC CC', formattelmobile = ''"
					+ "  WHERE no_pays = 2768896;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+227', formattel = '+227 CC CC CC CC', formattelmobile = ''"
					+ "  WHERE no_pays = 2932736;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+47', formattel = '+47 CC CC CC CC', formattelmobile = ''"
					+ "  WHERE no_pays = 2981888;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+64', formattel = '+64 C CCC CC CC', formattelmobile = ''"
					+ "  WHERE no_pays = 2998272;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+31', formattel = '+31 CC CCC CC CC', formattelmobile = ''"
					+ "  WHERE no_pays = 3129344;"));
				// There is no space after +51 in this pattern, so it does not begin with
				// phone_prefix followed by a space the way most rows do.
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+51', formattel = '+51(C) CCC CCC CCC', formattelmobile = ''"
					+ "  WHERE no_pays = 3145728;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+48', formattel = '+48 CC CCC CC CC', formattelmobile = ''"
					+ "  WHERE no_pays = 3178496;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+351', formattel = '+351 CCC CCC CCC', formattelmobile = ''"
					+ "  WHERE no_pays = 3194880;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+377', formattel = '+377 CC CC CC CC', formattelmobile = ''"
					+ "  WHERE no_pays = 2818048;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+92', formattel = '+92 (CC) CCC CC CC', formattelmobile = ''"
					+ "  WHERE no_pays = 3063808;"));
				// Dots are the separators in this row, and the mobile pattern fixes a leading 1.
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+86', formattel = '+86.?CC.CCCC.CCCC', formattelmobile = '+86.1CC.CC.CC.CC.CC'"
					+ "  WHERE no_pays = 786432;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+420', formattel = '+420 CCC CCC CCC', formattelmobile = ''"
					+ "  WHERE no_pays = 3244032;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+40', formattel = '+40 CC CCC CC CC', formattelmobile = '+40 70 CCC CC CC'"
					+ "  WHERE no_pays = 3260416;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+44', formattel = '+44 CC CC CC CC CC', formattelmobile = '+44 [74|75|76|77|78|79] CC CC CC CC'"
					+ "  WHERE no_pays = 3276800;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+7', formattel = '', formattelmobile = ''"
					+ "  WHERE no_pays = 3293184;"));
				// In this pattern the bracketed alternatives come straight after the prefix, with
				// no separator, followed by six free digits.
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+221', formattel = '+221[33|70|77|76|88]CCCCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 3473408;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+65', formattel = '+65 CC CC CC CC', formattelmobile = ''"
					+ "  WHERE no_pays = 3522560;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+421', formattel = '+421 CCC CCCCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 3538944;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+94', formattel = '+94 CC CCC CC CC', formattelmobile = ''"
					+ "  WHERE no_pays = 3604480;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+46', formattel = '+46 C CC CC CCC', formattelmobile = '+46 [70|71|72|73|76] CC CC CC'"
					+ "  WHERE no_pays = 3620864;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+41', formattel = '+41 CC CCC CC CC', formattelmobile = '+41 [75|76|77|78|79] CCC CC CC'"
					+ "  WHERE no_pays = 3637248;"));
				// Inside the brackets, alternatives are separated by /, not |. The string is
				// stored exactly as written.
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+235', formattel = '+235 [22/66/99/77]CCCCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 3735552;"));
				// Again / separates the alternatives, and one of them mixes a fixed digit with a C
				// slot.
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+228', formattel = '+228 [22/9C] CC CC CC', formattelmobile = ''"
					+ "  WHERE no_pays = 3768320;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+216', formattel = '+216 CC CCC CCC', formattelmobile = ''"
					+ "  WHERE no_pays = 3817472;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+90', formattel = '+90 CCC CCC CCCC', formattelmobile = ''"
					+ "  WHERE no_pays = 3850240;"));
				MiseAJour.Add(new InstSQL("UPDATE pays SET phone_prefix = '+58', formattel = '+58 CCC CCC CC CC', formattelmobile = ''"
					+ "  WHERE no_pays = 3932160;"));
				// The whole batch goes to the replicator in a single call, after every statement
				// has been queued. The order of the statements does not matter, because each one
				// touches a different no_pays.
				ctx.SendToReplicateur(200, MiseAJour);
				// These are ISO 3166 alpha-2 codes. They are looked up by code rather than by
				// no_pays, so rows that exist on this site receive the formats, whatever their
				// numeric key is.
				string[] codes_alpha2 = { "MQ", "GP", "GF", "YT", "RE" };
				// Each code is handled on its own. If one code is missing, it is skipped and the
				// others are still processed.
				foreach ( var code_alpha2 in codes_alpha2)
				{
					// These strings are identical to the patterns given to the +33 row above. If
					// that row changes, change these too so they stay aligned. phone_prefix is not
					// set for these countries.
					Prefixes(ctx, code_alpha2, "+33 C CC CC CC CC", "+33 [6|7] CC CC CC CC");
				}
			}
		}
		/// <summary>
		/// Updates a single country found by its alpha-2 code: its landline format through the
		/// business object, its mobile format (which the object has no setter for) through a
		/// replicated update of that field. A null argument means that value is left as it is.
		/// </summary>
		protected void Prefixes(ContexteMetier ctx, string code_alpha2, string formattel = null, string formattelmobile = null)
		{
			// The lookup uses the code as given. A code with no matching country returns null and
			// is handled by the next check.
			MetierPays pays = MetierPays.GetPaysByISO3166a2(ctx, code_alpha2);
			// A country that is only being created is skipped as well as a missing one. Only
			// existing rows are modified, and this step never inserts a new country.
			if ((pays != null) && !pays.IsCreation())
			{
				// Passing null leaves the stored value unchanged. An empty string would instead
				// overwrite it with an empty string.
				if (formattel != null)
					pays.SetPaysFormatRel(formattel);
				// The same null rule applies to the second pattern argument, which goes to
				// formattelmobile.
				if (formattelmobile != null)
					ctx.SendToReplicateur(new InsUpdateMagic("pays", new Field("formattelmobile", formattelmobile), pays.GetNoPays()));
				// The save goes through the business object, so its own rules and replication
				// handling apply, unlike the raw SQL batch sent above.
				pays.Sauvegarde(ctx, false); // NOSONAR
			}
		}
	}
}
