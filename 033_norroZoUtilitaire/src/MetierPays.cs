using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RepGestionBase;
using RepMetier;

namespace norroZo
{
    /// <summary>
    /// Pays (table pays), or a province of one: its name, its locale (codeiso), its tax name, its
    /// ISO 3166 codes, its international phone prefix and phone formats, and the patterns phone
    /// numbers are checked with, saved through the replication. Names and ISO codes are kept in
    /// lower case, as the program writes them.
    /// </summary>
    public class MetierPays : CMetier
    {
        private TClassTable _Pays;

        protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
        {
            _Pays = new TClassTable(Parent, new Ref_Pays(), ContexteCMetier);
            return new[] { _Pays };
        }

        public override List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            return new List<int>();
        }

        /// <summary>
        /// Le pays de ce numéro ; an unknown number leaves the object in creation (IsCreation).
        /// </summary>
        public static MetierPays LoadFromPays(ContexteMetier Contexte, long No_Pays)
        {
            var pays = new MetierPays();
            pays.Load(Contexte, No_Pays);
            return pays;
        }

        public static MetierPays LoadFromPays(ContexteMetier Contexte, string No_Pays)
        {
            long no;
            if (long.TryParse(No_Pays, out no))
            {
                return LoadFromPays(Contexte, no);
            }
            return new MetierPays();
        }

        /// <summary>
        /// Le pays de ce nom (whatever its case; the first by number), in creation when none has
        /// it.
        /// </summary>
        public static MetierPays LoadFromName(ContexteMetier Contexte, string Nom)
        {
            return LoadFromPays(Contexte, Contexte.SqlGet<long>("SELECT no_pays FROM pays WHERE lower(pays) = lower({0}) ORDER BY no_pays LIMIT 1", Nom ?? ""));
        }

        /// <summary>
        /// Le pays de ce code ISO 3166 alpha-2 (whatever its case; the first by number), or null
        /// when none has it.
        /// </summary>
        public static MetierPays GetPaysByISO3166a2(ContexteMetier Contexte, string Code)
        {
            long no = Contexte.SqlGet<long>("SELECT no_pays FROM pays WHERE lower(iso_3166a2) = lower({0}) ORDER BY no_pays LIMIT 1", Code ?? "");
            return no == 0 ? null : LoadFromPays(Contexte, no);
        }

        /// <summary>
        /// Numéro du pays ; 0 until it is saved.
        /// </summary>
        public long GetNoPays()
        {
            return (long?)_Pays["no_pays"] ?? 0;
        }

        public void SetPaysPays(string Pays)
        {
            _Pays["pays"] = Pays.Trim().ToLower();
        }

        public void SetPaysProvince(string Province)
        {
            _Pays["province"] = Province.Trim().ToLower();
        }

        /// <summary>
        /// Locale du pays ("fr-FR")
        /// </summary>
        public void SetPaysCodeISO(string CodeISO)
        {
            _Pays["codeiso"] = CodeISO;
        }

        public void SetPaysNomTaxe1(string NomTaxe)
        {
            _Pays["nomtaxe1"] = NomTaxe;
        }

        public void SetPaysCodeISO3166n1(int Code)
        {
            _Pays["iso_3166n1"] = Code;
        }

        public void SetPaysCodeISO3166a2(string Code)
        {
            _Pays["iso_3166a2"] = Code.Trim().ToLower();
        }

        public void SetPaysCodeISO3166a3(string Code)
        {
            _Pays["iso_3166a3"] = Code.Trim().ToLower();
        }

        /// <summary>
        /// Préfixe téléphonique international ("+33")
        /// </summary>
        public void SetPaysPrefixTelephoneInternational(string Prefix)
        {
            _Pays["phone_prefix"] = Prefix;
        }

        /// <summary>
        /// Format des numéros de téléphone (formattel): the international prefix, then C for each
        /// digit, [a|b] or [a/b] for alternatives and ? for an optional digit, separated as they
        /// are written ("+33 C CC CC CC CC").
        /// </summary>
        public void SetPaysFormatRel(string Format)
        {
            _Pays["formattel"] = Format;
        }

        /// <summary>
        /// Calcule les motifs de contrôle des numéros à partir des formats : regextel2 from the
        /// fixed format (formattel), regextel1 from the mobile one (formattelmobile). A number
        /// matches when it has the national 0, the + prefix or the 00 prefix, then the digits of
        /// the format: "+33 [6|7] CC CC CC CC" gives ^((0|\+33|0033)[67][0-9]{8})$. A format left
        /// empty leaves its pattern as it is.
        /// </summary>
        public void CalCulRegEx()
        {
            string prefixe = (string)_Pays["phone_prefix"] ?? "";
            string fixe = RegEx(prefixe, (string)_Pays["formattel"]);
            if (fixe != null)
            {
                _Pays["regextel2"] = fixe;
            }
            string mobile = RegEx(prefixe, (string)_Pays["formattelmobile"]);
            if (mobile != null)
            {
                _Pays["regextel1"] = mobile;
            }
        }

        /// <summary>
        /// Motif d'un format ; the format's own + prefix goes before the country's.
        /// </summary>
        private static string RegEx(string Prefixe, string Format)
        {
            if (string.IsNullOrWhiteSpace(Format))
            {
                return null;
            }
            string format = Format.Trim();
            int pos = 0;
            if (format.StartsWith("+"))
            {
                pos = 1;
                while (pos < format.Length && char.IsDigit(format[pos]))
                {
                    pos++;
                }
                Prefixe = format.Substring(0, pos);
            }
            string indicatif = Prefixe.TrimStart('+');
            var corps = new StringBuilder();
            int chiffres = 0;
            Action vide = () =>
            {
                if (chiffres > 0)
                {
                    corps.Append(chiffres == 1 ? "[0-9]" : "[0-9]{" + chiffres + "}");
                }
                chiffres = 0;
            };
            for (; pos < format.Length; pos++)
            {
                char c = format[pos];
                if (c == 'C')
                {
                    chiffres++;
                    continue;
                }
                if (c == '?')
                {
                    vide();
                    corps.Append("[0-9]?");
                }
                else if (char.IsDigit(c))
                {
                    vide();
                    corps.Append(c);
                }
                else if (c == '[' && format.IndexOf(']', pos) > pos)
                {
                    vide();
                    int fin = format.IndexOf(']', pos);
                    string[] choix = format.Substring(pos + 1, fin - pos - 1).Split('|', '/').Select(a => a.Trim()).ToArray();
                    if (choix.All(a => a.Length == 1 && char.IsDigit(a[0])))
                    {
                        corps.Append("[" + string.Concat(choix) + "]");
                    }
                    else
                    {
                        corps.Append("(" + string.Join("|", choix.Select(a => a.Replace("C", "[0-9]"))) + ")");
                    }
                    pos = fin;
                }
            }
            vide();
            string national = indicatif == "" ? "" : "(0|\\+" + indicatif + "|00" + indicatif + ")";
            return "^(" + national + corps + ")$";
        }

        class Ref_Pays : TRefTable
        {
            public Ref_Pays() : base("pays")
            {
                TypeRW = TypeRW.Read;
                EvConstruction += (sender, e) =>
                {
                    e.Parent.SetLecture("pays", "");
                    e.Parent.SetLecture("province", "");
                };
            }
        }
    }
}
