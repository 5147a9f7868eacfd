/*
 * Adds ISO 3166 code and telephone prefix columns to pays and fills them as the version 6.02
 * conversion. After the columns are created and the schema is reloaded, and only when the context
 * reports IsTLR, it first makes sure five overseas departments exist. It then copies codes from
 * the embedded pays.csv onto rows matched by name, and finally sets prefixes on rows found by
 * their two-letter code. This order matters: rows created first still get codes from the file, and
 * Prefixes finds only countries whose iso_3166a2 the file has already filled.
 */
using System;
using System.IO;
using System.Reflection;
using norroZo;
using RepDaemon.Utilitaires.MiseAJour.Formats.V6;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using TemplateObjet;
using TemplateObjet.API;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V6.V6_00
{
    class pays_6_00 : ConversionTable
    {
        protected override string Table
        {
            get { return "pays"; }
        }

        protected override decimal Version
        {
            get { return 6.02M; }
        }

        public override bool DoDelayed()
        {
            return false;
        }

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
        }

        /// <summary>
        /// Returns as soon as any pays row matches the lowercased name case-insensitively.
        /// Otherwise it creates a row with the given name, province and locale and tax name "TVA",
        /// and saves it.
        /// </summary>
        protected void AssurePaysExists(ContexteMetier ctx, string pays, string province = "", string locale = "fr-FR") {
            foreach (long no_pays in ctx.SqlList<long>(String.Format("SELECT no_pays FROM pays WHERE pays ILIKE '{0}'", pays.SqlEscape().ToLower())))
                return;
            MetierPays mpays = new MetierPays();
            mpays.SetPaysPays(pays);
            mpays.SetPaysProvince(province);
            mpays.SetPaysCodeISO(locale);
            mpays.SetPaysNomTaxe1("TVA");
            mpays.Sauvegarde(ctx, false);
		}

        /// <summary>
        /// Sets the three codes on every row whose name matches and saves each one. It returns
        /// false when no row matched, which lets the caller retry with the other name field.
        /// </summary>
        protected bool UpdateCodesPays(ContexteMetier ctx, string pays, int code, string code_alpha2, string code_alpha3) {
            bool result = false;
            foreach (long no_pays in ctx.SqlList<long>(String.Format("SELECT no_pays FROM pays WHERE pays ILIKE '{0}'", pays.SqlEscape().ToLower()))) {
                MetierPays mpays = MetierPays.LoadFromPays(ctx, no_pays.ToString());
                mpays.SetPaysCodeISO3166n1(code);
                mpays.SetPaysCodeISO3166a2(code_alpha2);
                mpays.SetPaysCodeISO3166a3(code_alpha3);
				mpays.Sauvegarde(ctx, false);
				result = true;
			}
            return result;
        }

        /// <summary>
        /// Acts only on an existing country found by its two-letter code, and saves it even when no
        /// international prefix is given. The mobile list, such as "06,07", is sent to the
        /// replicator as a separate update.
        /// </summary>
        protected void Prefixes(ContexteMetier ctx, string code_alpha2, string prefixInternational = null, string prefixMobile = null) {
            MetierPays mpays = MetierPays.GetPaysByISO3166a2(ctx, code_alpha2);
            if(mpays != null && !mpays.IsCreation()) {              
                if (prefixInternational != null)
                    mpays.SetPaysPrefixTelephoneInternational(prefixInternational);
                mpays.Sauvegarde(ctx, false);
                if (prefixMobile != null)
                    ctx.SendToReplicateur(new InsUpdateMagic("pays", new Field("mobile_prefix", prefixMobile), mpays.GetNoPays()));
			}
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

			SQLCreateColumn("pays", "iso_3166n1", "integer", "0", true, true);
			SQLCreateColumn("pays", "iso_3166a2", "varchar(2)", "", true, true);
			SQLCreateColumn("pays", "iso_3166a3", "varchar(3)", "", true, true);
			SQLCreateColumn("pays", "phone_prefix", "varchar(10)", "", true, true);
			SQLCreateColumn("pays", "mobile_prefix", "varchar(10)", "", true, true);

			// The pool's schema is reloaded after the five columns are added and before any
			// MetierPays is loaded or saved.
			_RepDaemon.SqlPool.ReloadSchema(_SqlConnection);

			ContexteReplicateur contexte = GetContexteMetier(ConversionTraitment);
            if (contexte.IsTLR) {
				AssurePaysExists(contexte, "martinique");
				AssurePaysExists(contexte, "guadeloupe");
				AssurePaysExists(contexte, "guyane française");
				AssurePaysExists(contexte, "mayotte");
				AssurePaysExists(contexte, "la réunion");

				using (StreamReader reader = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("RepDaemon.Utilitaires.MiseAJour.Formats.V6.V6_00.pays.csv"))) {
                    while (!reader.EndOfStream) {
                        // The line is split on plain commas, and each field is stripped of spaces
                        // and quotes. Field 1 holds the numeric code, fields 2 and 3 the alpha
                        // codes, and fields 4 and 5 the names tried in turn.
                        string[] line = reader.ReadLine().Split(',');
						for (int i = 0; i < line.Length; ++i)
							line[i] = line[i].Trim().Trim('"');
						// A line with a non-numeric code, or with fewer than six fields, throws
						// and is skipped by the empty catch.
						try {
							if (!UpdateCodesPays(contexte, line[4], Convert.ToInt32(line[1]), line[2], line[3]))
								UpdateCodesPays(contexte, line[5], Convert.ToInt32(line[1]), line[2], line[3]);
						} catch {
						}
                    }
                }

                // The calls below pass no mobile list, so the values set here are kept.
                foreach(string defprefmob in new string[] { "FR", "MQ", "GP", "GF", "YT", "RE" })
                    Prefixes(contexte, defprefmob, null, "06,07");
                Prefixes(contexte, "FR", "+33");
                Prefixes(contexte, "MQ", "+596");
                Prefixes(contexte, "GP", "+590");
                Prefixes(contexte, "GF", "+594");
                Prefixes(contexte, "YT", "+262");
                Prefixes(contexte, "RE", "+262");
                Prefixes(contexte, "CH", "+41", "074,075,076,077,078,079");
                Prefixes(contexte, "SE", "+46", "070,071,072,073,076");
                Prefixes(contexte, "BE", "+32", "045,046,047,048,049");
                Prefixes(contexte, "AD", "+376", "03,04,06");
                Prefixes(contexte, "GB", "+44", "074,075,07624,077,078,079");
            }

		}
    }
}
