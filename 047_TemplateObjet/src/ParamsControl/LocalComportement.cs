using LoadResources;
using TemplateObjet.ParamsControl.TypeParametre;

namespace TemplateObjet.ParamsControl
{
    /// <summary>
    /// How the program behaves for the session whose values it belongs to: number of decimals
    /// shown, rounding of amounts, theme of the windows, names and use of the classification
    /// levels, and how stores, members and sellers are shown in lists.
    /// </summary>
    public class LocalComportement
    {
        /// <summary>
        /// The values this behaviour belongs to.
        /// </summary>
        public IParamsValues ParamsValues { get; private set; }

        /// <summary>
        /// Number of decimals shown for amounts; 2 by default.
        /// </summary>
        public int TailleDecimal { get; set; } = 2;

        /// <summary>
        /// Rounding of amounts; to the nearest cent by default.
        /// </summary>
        public Arrondi Arrondi { get; set; } = new Arrondi();

        /// <summary>
        /// Fonts and colours of the windows, read from the same values.
        /// </summary>
        public Theme Theme { get; private set; }

        public LocalComportement(IParamsValues paramsValues)
        {
            ParamsValues = paramsValues;
            Theme = new Theme(paramsValues);
        }

        /// <summary>
        /// Type of a custom property of models (ParamsModTypePropriete{n}) or criteria
        /// (ParamsCritTypePropriete{n}), stored as its number.
        /// </summary>
        public enum TypePropriete
        {
            Aucun = 0,
            Text = 1,
            Booleen = 2,
            Int = 3,
            Decimal = 4,
            Table = 5,
            Formule = 6,
            Memo = 7,
            Date = 8,
            Quality = 9,
            Number = 10,
            Rate = 11,
            List = 12,
        }

        /// <summary>
        /// Use of a level, category or column (U* values, ParamsModUsePropriete{n}...): -1 not
        /// used, so its columns are hidden; 0 and 1 used, so they are shown.
        /// </summary>
        public enum TypeUtilisation
        {
            NonUtilise = -1,
            Utilise = 0,
            UtiliseAffiche = 1,
        }

        /// <summary>
        /// Names of the four categories and four levels, under the keys the web catalogue reads
        /// too (ParamsClassNameCat1, ParamsClassNameNiv1...); an unnamed one gives "Catégorie 1",
        /// "Niveau 1"...
        /// </summary>
        public string Categorie1 { get { return Name("ParamsClassNameCat1", "Catégorie 1"); } }
        public string Categorie2 { get { return Name("ParamsClassNameCat2", "Catégorie 2"); } }
        public string Categorie3 { get { return Name("ParamsClassNameCat3", "Catégorie 3"); } }
        public string Categorie4 { get { return Name("ParamsClassNameCat4", "Catégorie 4"); } }
        public string Niveau1 { get { return Name("ParamsClassNameNiv1", "Niveau 1"); } }
        public string Niveau2 { get { return Name("ParamsClassNameNiv2", "Niveau 2"); } }
        public string Niveau3 { get { return Name("ParamsClassNameNiv3", "Niveau 3"); } }
        public string Niveau4 { get { return Name("ParamsClassNameNiv4", "Niveau 4"); } }

        /// <summary>
        /// Names of the six selling prices (ParamsTarificationA...); an unnamed one gives
        /// "Tarif A"...
        /// </summary>
        public string TarificationA { get { return Name("ParamsTarificationA", "Tarif A"); } }
        public string TarificationB { get { return Name("ParamsTarificationB", "Tarif B"); } }
        public string TarificationC { get { return Name("ParamsTarificationC", "Tarif C"); } }
        public string TarificationD { get { return Name("ParamsTarificationD", "Tarif D"); } }
        public string TarificationE { get { return Name("ParamsTarificationE", "Tarif E"); } }
        public string TarificationF { get { return Name("ParamsTarificationF", "Tarif F"); } }

        /// <summary>
        /// Use of each of them (a TypeUtilisation number), under the keys the web catalogue reads
        /// too where it has one (ParamsClassUseCat1, LibModeleUse...).
        /// </summary>
        public int UCategorie1 { get { return Int("ParamsClassUseCat1"); } }
        public int UCategorie2 { get { return Int("ParamsClassUseCat2"); } }
        public int UCategorie3 { get { return Int("ParamsClassUseCat3"); } }
        public int UCategorie4 { get { return Int("ParamsClassUseCat4"); } }
        public int UNiveau1 { get { return Int("ParamsClassUseNiv1"); } }
        public int UNiveau2 { get { return Int("ParamsClassUseNiv2"); } }
        public int UNiveau3 { get { return Int("ParamsClassUseNiv3"); } }
        public int UNiveau4 { get { return Int("ParamsClassUseNiv4"); } }
        public int ULibModeles { get { return Int("LibModeleUse"); } }
        public int ULibCritere { get { return Int("LibCritereUse"); } }
        public int USous_Famille { get { return Int("ParamsClassUseRfs"); } }
        public int UTarificationA { get { return Int("ParamsUseTarificationA"); } }
        public int UTarificationB { get { return Int("ParamsUseTarificationB"); } }
        public int UTarificationC { get { return Int("ParamsUseTarificationC"); } }
        public int UTarificationD { get { return Int("ParamsUseTarificationD"); } }
        public int UTarificationE { get { return Int("ParamsUseTarificationE"); } }
        public int UTarificationF { get { return Int("ParamsUseTarificationF"); } }

        /// <summary>
        /// How stores, members and sellers are shown in lists (numbers of RepCommon.Formats
        /// TypeMagasin, TypeMembre and TypeVendeur).
        /// </summary>
        public int TypeMagasin { get { return Int("ParamsTypeMagasin"); } }
        public int TypeMembre { get { return Int("ParamsTypeMembre"); } }
        public int TypeVendeur { get { return Int("ParamsTypeVendeur"); } }

        /// <summary>
        /// The site computes the reference codes of models and criteria itself
        /// (ParamsGenerationRefCode).
        /// </summary>
        public bool GenerationRefCode { get { return ParamsValues != null && ParamsValues.GetBool("ParamsGenerationRefCode"); } }

        /// <summary>
        /// Lists of models are read beforehand so that the pickers can step through them
        /// (ParamsPreChargementListe).
        /// </summary>
        public bool PreChargementListe { get { return ParamsValues != null && ParamsValues.GetBool("ParamsPreChargementListe"); } }

        /// <summary>
        /// Options de la vente
        /// </summary>
        public OptionVente OptionVente { get { return new OptionVente(ParamsValues); } }

        /// <summary>
        /// Options des clients
        /// </summary>
        public OptionClient OptionClient { get { return new OptionClient(ParamsValues); } }

        /// <summary>
        /// Pays (ParamsPaysDefaut) and currency (ParamsMonnaieDefaut) given by default, as their
        /// number; "" for none.
        /// </summary>
        public string PaysDefaut { get { return Text("ParamsPaysDefaut"); } }
        public string MonnaieDefaut { get { return Text("ParamsMonnaieDefaut"); } }

        /// <summary>
        /// Web site given by default (ParamsNoWebsiteDefaut), as its number; "" for none.
        /// </summary>
        public string NoWebsiteDefaut { get { return Text("ParamsNoWebsiteDefaut"); } }

        /// <summary>
        /// Largest side, in pixels, of a photo inserted in a slideshow
        /// (ParamsDiaporamaInsertPhotoMaxSize).
        /// </summary>
        public int DiaporamaInsertPhotoMaxSize { get { return Int("ParamsDiaporamaInsertPhotoMaxSize"); } }

        string Name(string Key, string Default)
        {
            string name = ParamsValues == null ? null : ParamsValues.GetString(Key);
            return string.IsNullOrEmpty(name) ? LoadPack.Translate(Default) : name;
        }

        string Text(string Key)
        {
            return ParamsValues == null ? "" : ParamsValues.GetString(Key) ?? "";
        }

        int Int(string Key)
        {
            return ParamsValues == null ? 0 : ParamsValues.GetInt32(Key);
        }
    }
}
