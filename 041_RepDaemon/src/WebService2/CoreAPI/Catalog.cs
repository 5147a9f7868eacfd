/*
 * Serves the catalogue side of an HTTP API. Each entry point checks the requested web site, builds
 * SQL text, reads rows through ctx.SQLReader callbacks and fills the nested result classes.
 * Site-specific labels, descriptions and photos come from si_* tables joined on no_si_site, and
 * they are preferred over base labels when not empty. GetCritmodQueryFromFilter supplies the IN
 * subquery that narrows most lists to values used by matching articles. FetchClassification chains
 * the list fetchers, while SearchProducts runs a count query, a paged product query and a stock
 * and price pass per size and per store.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Collections.Generic;
using System.Data;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Tar;
using TemplateObjet.API;
using WebServiceCore.API;
using EmbeddedHttpServer.Core;
using RepGestionBase;
using RepGestionSQL;
using TemplateObjet.ParamsControl;
using RepCommon;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Xml.Serialization;

namespace RepDaemon.WebService2.CoreAPI
{
    /// <summary>
    /// Each method marked with PHCAPIAttribute takes ctx and a noSite number. It calls CheckSite
    /// first, so noSite 0 reads base data with no si_site lookup, and an unknown site stops the
    /// call before any data query.
    /// </summary>
    [PHCAPIDoc("L'API Catalog permet d'interroger le système d'information sur les données publiques et le catalogue des produits gérés et proposés à la vente")]
    public class Catalog : IPHCAPI
    {
        /// <summary>
        /// Rights expression passed to the PHCAPIAttribute of every entry point in the class, so
        /// editing it changes access to all of them at once; its alternatives are joined with OR
        /// inside the string.
        /// </summary>
        private const string AccessRights = "droit:Connected OR lien:Local OR lien:Host OR lien:LAN";

        #region "Attributes API"
        /// <summary>
        /// One per attribute level type. FetchAttributes builds exactly four of these, with Index 1
        /// to 4, and routes each SQL row into the one at list position Index - 1.
        /// </summary>
        public class AttributesValues
        {
            [Description("Type de ces niveaux")]
            public int Index;
            [Description("Vrai si cet attribut est utilisé")]
            public bool Used;
            [Description("Nom de l'attribut")]
            public string Name;
            [Description("Niveaux")]
            public List<Attribute> Items = new List<Catalog.Attribute>();

            public AttributesValues()
            { }
            /// <summary>
            /// FetchAttributes passes the loop counter + 1, the label configured for that level,
            /// and whether the level's usage setting is zero or more.
            /// </summary>
            public AttributesValues(int index, string name, bool use)
            {
                Index = index;
                Name = name;
                Used = use;
            }
        }

        /// <summary>
        /// Root of the FetchAttributes result; its Items list holds the four level types in level
        /// order, so position and Index always differ by one.
        /// </summary>
        public class TypeAttributes
        {
            [Description("Types de niveaux")]
            public List<AttributesValues> Items = new List<Catalog.AttributesValues>();

            public TypeAttributes()
            { }
        }

        /// <summary>
        /// Name, Description, GenericName and ColorCode are all set through NullIfEmpty, so blank
        /// or whitespace-only database text reaches clients as null rather than as an empty string.
        /// </summary>
        public class Attribute
        {
            [Description("Numéro d'identification du niveau (unique)")]
            public long Id;
            [Description("Nom du niveau")]
            public string Name;
            [Description("Description du niveau")]
            public string Description;
            [Description("Nom générique de l'attribut quand il a été renseigné")]
            public string GenericName;
            [Description("Code couleur au format HTML #RRGGBB si l'attribut est une couleur et que son code a été renseigné")]
            public string ColorCode;

            public Attribute()
            { }
        }
        #endregion

        #region "Category API"
        /// <summary>
        /// Counterpart of AttributesValues for the four product category types, filled by
        /// FetchCategories with the same Index-based routing of rows.
        /// </summary>
        public class CategoriesValues
        {
            [Description("Type de ces catégories")]
            public int Index;
            [Description("Vrai si cette catégorie est utilisée")]
            public bool Used;
            [Description("Désignation de la catégories")]
            public string Name;
            [Description("Catégories")]
            public List<Category> Items = new List<Catalog.Category>();

            public CategoriesValues()
            { }
            public CategoriesValues(int index, string name, bool use)
            {
                Index = index;
                Name = name;
                Used = use;
            }
        }

        public class TypeCategories
        {
            [Description("Types de catégories")]
            public List<CategoriesValues> Items = new List<Catalog.CategoriesValues>();

            public TypeCategories()
            { }
        }

        /// <summary>
        /// Photos is built from the site category's photo sequence through Photo.FromNos, so it
        /// stays empty when the site row has no photo array.
        /// </summary>
        public class Category
        {
            [Description("Numéro d'identification de la catégorie (unique)")]
            public long Id;
            [Description("Nom de la catégorie")]
            public string Name;
            [Description("Description de la catégorie")]
            public string Description;
            [Description("Logos ou photos associés à cette catégorie")]
            public List<Photo> Photos = new List<Catalog.Photo>();

            public Category()
            { }
        }
        #endregion

        #region "Classification API"
        /// <summary>
        /// Aggregate returned by FetchClassification; each member is the exact result of the
        /// matching Fetch method called with the same noSite and filter.
        /// </summary>
        public class Classification
        {
            public Magasins Stores;
            public RFS RFS;
            public Manufacturers Manufacturers;
            public TypeCategories TypeCategories;
            public TypeAttributes TypeAttributes;
            public Collections Collections;
            public Seasons Seasons;
            public SizesGrid Sizes;

            public Classification()
            { }
        }
        #endregion

        #region "Magasins API"
        public class Magasins
        {
            [Description("Liste des magasins disponibles")]
            public List<Magasin> Items = new List<Magasin>();

            public Magasins()
            { }
        }

        /// <summary>
        /// Name is the display string that ProcedureFormatage.PMagasin builds from the leading
        /// formatted columns, while Enseigne prefers the site label over the store's own name.
        /// </summary>
        public class Magasin
        {
            [Description("Numéro d'identification du magasin (unique)")]
            public long Id;
            [Description("Code du magasin")]
            public int Code;
            [Description("Nom du magasin")]
            public string Name;
            [Description("Nom de l'enseigne")]
            public string Enseigne;
            [Description("Ville du magasin")]
            public string Ville;

            public Magasin()
            { }
        }
        #endregion

        #region "Seasons API"
        /// <summary>
        /// XmlRoot and XmlElement set the names XmlSerializer uses; XmlElement on a list writes
        /// each entry as a season element directly under seasons, with no Items wrapper.
        /// </summary>
        [XmlRoot(ElementName = "seasons")]
        public class Seasons
        {
            [XmlElement(ElementName = "season")]
            [Description("Liste des saisons disponibles")]
            public List<Season> Items = new List<Catalog.Season>();

            public Seasons()
            { }
        }

        public class Season
        {
            /// <summary>
            /// Id is written as an id XML attribute on the season element, while Name becomes a
            /// child name element.
            /// </summary>
            [XmlAttribute("id")]
            [Description("Numéro d'identification de la saison (unique)")]
            public long Id;

            [XmlElement("name")]
            [Description("Nom de la saison")]
            public string Name;

            public Season()
            { }
        }
        #endregion

        #region "Collections API"
        /// <summary>
        /// Same flattened XML layout as Seasons: each entry is a collection element placed directly
        /// under the collections root.
        /// </summary>
        [XmlRoot(ElementName = "collections")]
        public class Collections
        {
            [XmlElement(ElementName = "collection")]
            [Description("Liste des collections disponibles")]
            public List<Collection> Items = new List<Catalog.Collection>();

            public Collections()
            { }
        }

        public class Collection
        {
            [XmlAttribute("id")]
            [Description("Numéro d'identification de la collection (unique)")]
            public long Id;

            [XmlElement("name")]
            [Description("Nom de la collection")]
            public string Name;

            /// <summary>
            /// Kept as text because FetchCollections fills it with StringSQL.FormatSQLDate of
            /// date_debut rather than storing a DateTime.
            /// </summary>
            [XmlElement("date")]
            [Description("Date de début")]
            public string DateDeDebut;

            public Collection()
            { }
        }
        #endregion

        #region "Size-grid API"
        /// <summary>
        /// Each grid is a direct grid child of sizes-grid, because XmlElement on the list removes
        /// the Items wrapper.
        /// </summary>
        [XmlRoot(ElementName = "sizes-grid")]
        public class SizesGrid
        {
            [XmlElement(ElementName = "grid")]
            [Description("Liste des grilles de tailles")]
            public List<SizeGrid> Items = new List<Catalog.SizeGrid>();

            public SizesGrid()
            { }
        }

        public class Size
        {
            [XmlAttribute("id")]
            [Description("Numéro d'identification de la taille (unique)")]
            public long Id;

            /// <summary>
            /// Comes from libtaille.ordre. FetchSizes appends sizes in ascending ordre, so position
            /// in the Sizes list already follows this value.
            /// </summary>
            [XmlAttribute("order")]
            [Description("Ordre de la taille")]
            public int Order;

            [XmlElement("name")]
            [Description("Nom de la taille")]
            public string Name;

            public Size()
            { }
        }

        public class SizeGrid
        {
            [XmlAttribute("id")]
            [Description("Numéro d'identification de la grille de tailles (unique)")]
            public long Id;

            [XmlElement("name")]
            [Description("Nom de la grille de tailles")]
            public string Name;

            /// <summary>
            /// XmlArray plus XmlArrayItem give a sizes wrapper element holding size elements,
            /// unlike the flattened lists on the root classes.
            /// </summary>
            [XmlArray("sizes")]
            [XmlArrayItem("size")]
            [Description("Liste des tailles de cette grille")]
            public List<Size> Sizes = new List<Catalog.Size>();

            public SizeGrid()
            { }
        }
        #endregion

        #region "Products API"
        /// <summary>
        /// PageNo echoes the request value unchanged. TotalPages is computed from TotalItems and
        /// PageSize after a page size of zero or less has been replaced by Int32.MaxValue.
        /// </summary>
        public class ProductsFound
        {
            [Description("Numéro de la page")]
            public int PageNo;
            [Description("Nombre total d'enregistrements")]
            public int TotalItems;
            [Description("Nombre d'enregistrement par pages")]
            public int PageSize;
            [Description("Nombre total de pages")]
            public int TotalPages;

            [Description("Liste des produits trouvés")]
            public List<Product> Items = new List<Catalog.Product>();

            public ProductsFound()
            { }
        }

        /// <summary>
        /// One row of the stock pass in SearchProducts. PVTTC falls back to PVNTTC when the sale
        /// function returns zero or less, and Stock is stock minus qrev minus qcim.
        /// </summary>
        public class ProductStockParMagasin
        {
            [Description("Numéro interne du magasin")]
            public long NoMagasin;
            [Description("Prix de vente actuel, solde et promo comprises")]
            public decimal PVTTC;
            [Description("Prix de vente normal")]
            public decimal PVNTTC;
            [Description("Stocks disponibles au magasin (Stock physique - commandes)")]
            public int Stock;
            [Description("Stocks en attente de réception prochaine")]
            public int StockEnAttente;

            public ProductStockParMagasin()
            { }
        }

        /// <summary>
        /// SKU, EAN and NoTaille are taken from the first stock row seen for this size label; later
        /// rows with the same label only add Stocks entries.
        /// </summary>
        public class ProductTaille
        {
            [Description("Identification unique de l'article (Code barres Polaris)")]
            public string SKU;
            [Description("S'il est connu et a été renseigné, code barres EAN fournisseur (public) du produit.")]
            public string EAN;

            [Description("Numéro interne de la taille")]
            public long NoTaille;
            [Description("Taille du produit")]
            public string Taille;
            [Description("Stocks du produit")]
            public List<ProductStockParMagasin> Stocks = new List<ProductStockParMagasin>();

            public ProductTaille()
            { }
        }

        /// <summary>
        /// Filled in two passes: the paged query sets identifiers, labels, prices and photos, then
        /// the stock query adds Tailles and may set Solde.
        /// </summary>
        public class Product
        {
            [Description("Numéro d'identification du produit (unique)")]
            public long Id;
            [Description("Code du produit")]
            public string Code;
            [Description("Nom du produit")]
            public string ModeleName;
            [Description("Nom du produit")]
            public string DeclinaisonName;
            [Description("Description du produit")]
            public string Description;
            [Description("Date de dernière modification des propriétés du produit")]
            public DateTime LastModif;
            /// <summary>
            /// Set only when some store row has a current price different from its normal price and
            /// a non-promotion sale is active for that article.
            /// </summary>
            [Description("Vrai si le produit est soldé")]
            public bool Solde;
            /// <summary>
            /// LEAST of the normal minimum and the lowest active store sale price, so it cannot
            /// exceed the normal price it is compared with.
            /// </summary>
            [Description("Prix de vente actuel le plus bas (TTC, comprenant les soldes et promos)")]
            public decimal PriceTTC;
            [Description("Prix de vente normal le plus bas (TTC, hors soldes et promos)")]
            public decimal NormalPriceTTC;

            [Description("Numéro interne de la marque du produit")]
            public long NoMarque;
            [Description("Numéro interne de la collection de cette déclinaison")]
            public long NoCollection;
            [Description("Numéro interne de la saison de cette déclinaison")]
            public long NoSaison;
            [Description("Numéro interne du rayon du produit")]
            public long NoRayon;
            [Description("Numéro interne de la famille du produit")]
            public long NoFamille;
            [Description("Numéro interne de la sous-famille du produit")]
            public long NoRFS;
            [Description("Numéro interne de la catégorie de type 1 du produit")]
            public long NoCategorie1;
            [Description("Numéro interne de la catégorie de type 2 du produit")]
            public long NoCategorie2;
            [Description("Numéro interne de la catégorie de type 3 du produit")]
            public long NoCategorie3;
            [Description("Numéro interne de la catégorie de type 4 du produit")]
            public long NoCategorie4;

            [Description("Numéro interne du niveau 1 constituant cette déclinaison")]
            public long NoNiveau1;
            [Description("Numéro interne du niveau 2 constituant cette déclinaison")]
            public long NoNiveau2;
            [Description("Numéro interne du niveau 3 constituant cette déclinaison")]
            public long NoNiveau3;
            [Description("Numéro interne du niveau 4 constituant cette déclinaison")]
            public long NoNiveau4;
            [Description("Libellé du niveau 1 constituant cette déclinaison")]
            public string LNiveau1;
            [Description("Libellé du niveau 2 constituant cette déclinaison")]
            public string LNiveau2;
            [Description("Libellé du niveau 3 constituant cette déclinaison")]
            public string LNiveau3;
            [Description("Libellé du niveau 4 constituant cette déclinaison")]
            public string LNiveau4;
            [Description("Logos ou photos associés à cette marque")]
            public List<Photo> Photos = new List<Catalog.Photo>();
            [Description("Tailles disponibles")]
            public List<ProductTaille> Tailles = new List<Catalog.ProductTaille>();

            public Product()
            { }
        }
        #endregion

        #region "Manufacturer API"
        [XmlRoot(ElementName = "manufacturers")]
        public class Manufacturers
        {
            [XmlElement(ElementName = "manufacturer")]
            [Description("Liste des marques disponibles")]
            public List<Manufacturer> Items = new List<Catalog.Manufacturer>();

            public Manufacturers()
            { }
        }

        public class Manufacturer
        {
            [XmlAttribute("id")]
            [Description("Numéro d'identification de la marque (unique)")]
            public long Id;

            [XmlElement("name")]
            [Description("Nom de la marque")]
            public string Name;

            [XmlElement("description")]
            [Description("Description de la marque")]
            public string Description;

            /// <summary>
            /// XmlArray and XmlArrayItem wrap the brand's pictures in a photos element, each
            /// written as a photo element with its id attribute and its URL as text.
            /// </summary>
            [XmlArray("photos")]
            [XmlArrayItem("photo")]
            [Description("Logos ou photos associés à cette marque")]
            public List<Photo> Photos = new List<Catalog.Photo>();

            public Manufacturer()
            { }
        }
        #endregion

        #region "RFS API"
        /// <summary>
        /// Three-level tree: rays hold families, and families hold sub-families. FetchRFS fills it
        /// top-down and drops any child whose parent was not loaded.
        /// </summary>
        [XmlRoot(ElementName = "rfs")]
        public class RFS
        {
            [XmlElement(ElementName = "ray")]
            [Description("Liste des rayons")]
            public List<Ray> Items = new List<Catalog.Ray>();

            public RFS()
            { }
        }

        /// <summary>
        /// Shared shape of every tree level, so rays, families and sub-families all serialize with
        /// the same id, code, name, description and photos layout.
        /// </summary>
        public class RFSCommonInfo
        {
            [XmlAttribute("id")]
            [Description("Numéro interne (unique)")]
            public long Id;

            [XmlElement("code")]
            [Description("Code de référence (unique)")]
            public string Code;

            [XmlElement("name")]
            [Description("Nom")]
            public string Name;

            [XmlElement("description")]
            [Description("Description")]
            public string Description;

            [XmlArray("photos")]
            [XmlArrayItem("photo")]
            [Description("Photos associées")]
            public List<Photo> Photos = new List<Catalog.Photo>();
        }

        /// <summary>
        /// Leaf of the tree; it adds nothing to the shared fields and holds no children.
        /// </summary>
        public class SubFamilies : RFSCommonInfo
        {
        }

        public class Family : RFSCommonInfo
        {
            [XmlArray("sub-families")]
            [XmlArrayItem("sub-family")]
            [Description("Liste des sous-familles composant cette famille")]
            public List<SubFamilies> SubFamilies = new List<Catalog.SubFamilies>();
        }

        public class Ray : RFSCommonInfo
        {
            [XmlArray("families")]
            [XmlArrayItem("family")]
            [Description("Liste des familles composant ce rayon")]
            public List<Family> Families = new List<Catalog.Family>();
        }

        public class Photo
        {
            /// <summary>
            /// Declared as UInt64, so Convert.ToUInt64 in FromNos throws OverflowException if the
            /// database ever returns a negative photo number.
            /// </summary>
            [XmlAttribute("id")]
            [Description("Numéro interne de la photo (unique)")]
            public UInt64 id;
            [XmlText()]
            [Description("URL absolue de téléchargement de la photo")]
            public string url;

            /// <summary>
            /// Turns a database photo array into download links. The base is RootURI plus core/api/
            /// when the request path starts with /core/api, otherwise api/, so links go back
            /// through the same prefix the caller used. Only a long[] value is expanded; any other
            /// value, including a database null, gives an empty list. Example: photo 42 on a
            /// /core/api request becomes RootURI + core/api/Medias.FetchPhoto?noPhoto=42.
            /// </summary>
            public static List<Photo> FromNos(HttpRequest request, object nos)
            {
                string url = request.RootURI;
                if (request.URI.LocalPath.StartsWith("/core/api"))
                {
                    url += "core/api/";
                }
                else
                {
                    url += "api/";
                }

                var result = new List<Photo>();
                if (nos is long[])
                {
                    long[] t = (long[])nos;
                    foreach (var no in t)
                    {
                        // Boxing once lets the same value feed both Convert.ToUInt64 and the
                        // query-string text.
                        object val = no;
                        result.Add(new Photo { id = Convert.ToUInt64(val), url = url + "Medias.FetchPhoto?noPhoto=" + val.ToString() });
                    }
                }
                return result;
            }

            public Photo()
            { }
        }
        #endregion

        #region "Filters API"
        /// <summary>
        /// Every member is optional: a null or empty array means no restriction, and each non-empty
        /// one adds an IN condition, ANDed with the others in GetCritmodQueryFromFilter.
        /// </summary>
        public class Filter
        {
            [Description("Filtre l'existence sur les sites internet mentionnés")]
            public long[] noSites;
            [Description("Filtre les marques spécifiées")]
            public long[] noMarques;
            [Description("Filtre les rayons spécifiés")]
            public long[] noRayons;
            [Description("Filtre les familles spécifiées")]
            public long[] noFamilles;
            [Description("Filtre les RFS spécifiées")]
            public long[] noRFS;
            [Description("Filtre les magasins spécifiés")]
            public long[] noMagasins;
            [Description("Filtre sur les tailles spécifiées")]
            public long[] noTailles;
            [Description("Filtre sur les collections spécifiés")]
            public long[] noCollections;
            [Description("Filtre sur les saisons spécifiés")]
            public long[] noSaisons;
            [Description("Filtre sur les catégories de type 1 spécifiées")]
            public long[] noCategories1;
            [Description("Filtre sur les catégories de type 2 spécifiées")]
            public long[] noCategories2;
            [Description("Filtre sur les catégories de type 3 spécifiées")]
            public long[] noCategories3;
            [Description("Filtre sur les catégories de type 4 spécifiées")]
            public long[] noCategories4;
            [Description("Filtre sur les niveaux de type 1 spécifiés")]
            public long[] noNiveaux1;
            [Description("Filtre sur les niveaux de type 2 spécifiés")]
            public long[] noNiveaux2;
            [Description("Filtre sur les niveaux de type 3 spécifiés")]
            public long[] noNiveaux3;
            [Description("Filtre sur les niveaux de type 4 spécifiés")]
            public long[] noNiveaux4;
            [Description("Filtre sur les tailles aux noms spécifiés")]
            public string[] nomsTailles;
            /// <summary>
            /// When true, at least one matching article must have stock minus qrev minus qcim above
            /// zero.
            /// </summary>
            [Description("Filtre sur les articles en stock uniquement")]
            public bool withStock = false;
            [Description("Filtre les articles qui ont une photo")]
            public bool withPhoto = false;
            /// <summary>
            /// Used twice. SearchProducts first tries the whole text as an exact code, and
            /// GetCritmodQueryFromFilter splits it into words matched against re_critmod.
            /// </summary>
            [Description("Recherche sur les mots clés")]
            public string searchTxt;
            /// <summary>
            /// Compared with the latest of four modification timestamps after formatting with the u
            /// pattern, which writes the value as given without converting it to UTC.
            /// </summary>
            [Description("Ne renvoyer que les produits modifiés depuis la date spécifiée")]
            public DateTime? lastModifDate;
        }
        #endregion

        #region "API Entry points"
        [PHCAPIAttribute(rights: AccessRights)]
        [PHCAPIMethodDoc("Obtient les attributs des produits")]
        public static TypeAttributes FetchAttributes(
            HttpResponse response,
            ContexteReplicateur ctx,
            [PHCAPIParamDoc("Numéro de site internet pour lequel nous tirons les données. "
                        + "Indiquer 0 pour tirer les informations de base, en dehors de toute considération de données de site Internet.")]
            long noSite = 0,
            [PHCAPIParamDoc("Si précisé, ne renvoi que la classification existante les modèles correspondant au filtrage")]
            Filter filter = null
            )
        {
            CheckSite(ctx, noSite);

            var results = new TypeAttributes();
            var sbSQL = new StringBuilder();

            // Four fixed attribute levels. The loop records each level's label and usage flag,
            // then appends one SELECT per level to a single UNION query, so the database is read
            // once.
            for (int i = 0; i < 4; i++)
            {
                string txt = "";
                bool useL = false;
                switch (i)
                {
                    // A level counts as used when its U setting is zero or more; a negative value
                    // marks it unused, but its values are still queried and returned.
                    case 0: txt = ctx.UserParams.LocalComportement.Niveau1; useL = ctx.UserParams.LocalComportement.UNiveau1 >= 0; break;
                    case 1: txt = ctx.UserParams.LocalComportement.Niveau2; useL = ctx.UserParams.LocalComportement.UNiveau2 >= 0; break;
                    case 2: txt = ctx.UserParams.LocalComportement.Niveau3; useL = ctx.UserParams.LocalComportement.UNiveau3 >= 0; break;
                    case 3: txt = ctx.UserParams.LocalComportement.Niveau4; useL = ctx.UserParams.LocalComportement.UNiveau4 >= 0; break;
                    default: txt = ""; useL = false; break;
                }
                results.Items.Add(new AttributesValues(i + 1, txt, useL));
                // UNION goes between parts only, never before the first; plain UNION also removes
                // duplicate rows across the four parts.
                if (sbSQL.Length > 0)
                {
                    sbSQL.AppendLine("UNION");
                }
                // {0} is noSite, {1} the level number and {2} the filter subquery. The first
                // column carries the level number, so the reader knows which list a row belongs
                // to. COALESCE with NULLIF takes the site label unless it is null or empty.
                // Example: i = 1 queries niveau2 joined to si_niveau2 and keeps only no_niveau2
                // values returned for critmod.no_niveau2.
                sbSQL.AppendLine(String.Format(@"SELECT {1}, n.no_niveau{1}, COALESCE(NULLIF(sn.libelle, ''), n.libelle) AS libelle, sn.description, sn.generic_name, sn.code_couleur
                            FROM niveau{1} AS n FULL JOIN si_niveau{1} AS sn ON (sn.no_niveau{1} = n.no_niveau{1} AND sn.no_si_site = {0})
                            WHERE n.quarantaine = 0 AND n.no_niveau{1} IN ({2})", noSite, i + 1, GetCritmodQueryFromFilter("critmod.no_niveau" + (i + 1).ToString(), filter, noSite)));
            }

            // The single ORDER BY after the last UNION part sorts the whole combined result by
            // label, so each level's list ends up alphabetical after routing.
            sbSQL.Append(" ORDER BY libelle ASC");
            ctx.SQLReader(sbSQL.ToString(),
                delegate(SQLDirectReader src, SQLReaderResult result)
                {
                    while (result.DataReader.Read())
                    {
                        // Turns level number 1 to 4 into a 0-based position; a row for level 3
                        // lands in results.Items[2].
                        var index = result.DataReader.GetInt32(0) - 1;
                        var item = new Catalog.Attribute();
                        item.Id = result.DataReader.GetInt64(1);
                        item.Name = NullIfEmpty(result.DataReader.GetString(2));
                        item.Description = NullIfEmpty(result.DataReader.GetString(3));
                        item.GenericName = NullIfEmpty(result.DataReader.GetString(4));
                        item.ColorCode = NullIfEmpty(result.DataReader.GetString(5));
                        results.Items[index].Items.Add(item);
                    }
                });
            return results;
        }

        [PHCAPIAttribute(rights: AccessRights)]
        [PHCAPIMethodDoc("Obtient les catégories des produits")]
        public static TypeCategories FetchCategories(
            HttpResponse response,
            ContexteReplicateur ctx,
            [PHCAPIParamDoc("Numéro de site internet pour lequel nous tirons les données. "
                        + "Indiquer 0 pour tirer les informations de base, en dehors de toute considération de données de site Internet.")]
            long noSite = 0,
            [PHCAPIParamDoc("Si précisé, ne renvoi que la classification existante les modèles correspondant au filtrage")]
            Filter filter = null)
        {
            CheckSite(ctx, noSite);

            var results = new TypeCategories();
            var sbSQL = new StringBuilder();

            // Same shape as FetchAttributes: one UNION part per category type, with the type
            // number as first column. It filters through modele.no_categorieN rather than critmod
            // and adds the site category's photo array.
            for (int i = 0; i < 4; i++)
            {
                string txt = "";
                bool useL = false;
                switch (i)
                {
                    case 0: txt = ctx.UserParams.LocalComportement.Categorie1; useL = ctx.UserParams.LocalComportement.UCategorie1 >= 0; break;
                    case 1: txt = ctx.UserParams.LocalComportement.Categorie2; useL = ctx.UserParams.LocalComportement.UCategorie2 >= 0; break;
                    case 2: txt = ctx.UserParams.LocalComportement.Categorie3; useL = ctx.UserParams.LocalComportement.UCategorie3 >= 0; break;
                    case 3: txt = ctx.UserParams.LocalComportement.Categorie4; useL = ctx.UserParams.LocalComportement.UCategorie4 >= 0; break;
                    default: txt = ""; useL = false; break;
                }
                results.Items.Add(new CategoriesValues(i + 1, txt, useL));
                if (sbSQL.Length > 0)
                {
                    sbSQL.AppendLine("UNION");
                }
                // ARRAY_ACCUM over a subquery sorted by index keeps photos in sequence order; the
                // array arrives as column 4 and Photo.FromNos turns it into links.
                sbSQL.AppendLine(String.Format(@"SELECT {1}, c.no_categorie{1}, COALESCE(NULLIF(sc.libelle, ''), c.libelle) AS libelle, sc.description,
                            (SELECT ARRAY_ACCUM(no_photo) FROM (SELECT no_photo FROM listesequencephoto WHERE no_sequencephoto = sc.no_sequencephoto ORDER BY index) as photo_tri) AS photos
                            FROM categorie{1} AS c FULL JOIN si_categorie{1} AS sc ON (sc.no_categorie{1} = c.no_categorie{1} AND sc.no_si_site = {0})
                            WHERE c.quarantaine = 0 AND c.no_categorie{1} IN ({2})", noSite, i + 1, GetCritmodQueryFromFilter("modele.no_categorie" + (i + 1).ToString(), filter, noSite)));
            }

            sbSQL.Append(" ORDER BY libelle ASC");
            ctx.SQLReader(sbSQL.ToString(),
                delegate(SQLDirectReader src, SQLReaderResult result)
                {
                    while (result.DataReader.Read())
                    {
                        var index = result.DataReader.GetInt32(0) - 1;
                        var item = new Catalog.Category();
                        item.Id = result.DataReader.GetInt64(1);
                        item.Name = NullIfEmpty(result.DataReader.GetString(2));
                        item.Description = NullIfEmpty(result.DataReader.GetString(3));
                        item.Photos = Photo.FromNos(response.Request, result.DataReader.GetValue(4));
                        results.Items[index].Items.Add(item);
                    }
                });
            return results;
        }

        [PHCAPIAttribute(rights: AccessRights)]
        [PHCAPIMethodDoc("Obtient les informations de classification des produits")]
        public static Classification FetchClassification(
            HttpResponse response,
            ContexteReplicateur ctx,
            [PHCAPIParamDoc("Numéro de site internet pour lequel nous tirons les données. "
                        + "Indiquer 0 pour tirer les informations de base, en dehors de toute considération de données de site Internet.")]
            long noSite = 0,
            [PHCAPIParamDoc("Si précisé, ne renvoi que la classification existante les modèles correspondant au filtrage")]
            Filter filter = null)
        {
            CheckSite(ctx, noSite);

            // Runs eight fetches in sequence with the same arguments; none reads another's result.
            // Together they issue eleven data queries, plus nine site checks when noSite is not 0,
            // counting this method's own check.
            var result = new Classification();
            result.Stores = FetchStores(response, ctx, noSite, filter);
            result.RFS = FetchRFS(response, ctx, noSite, filter);
            result.Collections = FetchCollections(response, ctx, noSite, filter);
            result.Seasons = FetchSeasons(response, ctx, noSite, filter);
            result.Manufacturers = FetchManufacturers(response, ctx, noSite, filter);
            result.TypeCategories = FetchCategories(response, ctx, noSite, filter);
            result.TypeAttributes = FetchAttributes(response, ctx, noSite, filter);
            result.Sizes = FetchSizes(response, ctx, noSite, filter);
            return result;
        }

        [PHCAPIAttribute(rights: AccessRights)]
        [PHCAPIMethodDoc("Obtient les magasins")]
        public static Magasins FetchStores(
            HttpResponse response,
            ContexteReplicateur ctx,
            [PHCAPIParamDoc("Numéro de site internet pour lequel nous tirons les données. "
                        + "Indiquer 0 pour tirer les informations de base, en dehors de toute considération de données de site Internet.")]
            long noSite = 0,
            [PHCAPIParamDoc("Si précisé, ne renvoi que la classification existante les modèles correspondant au filtrage")]
            Filter filter = null)
        {
            CheckSite(ctx, noSite);

            var results = new Magasins();
            // ChampSqlMagasin("m") supplies the leading columns. code_magasin, nom and ville are
            // read by name below but are not in the explicit list, so they must be among the
            // columns the helper emits. The LEFT JOIN keeps stores that have no site row; their
            // site label is then null.
            ctx.SQLReader(String.Format(@"SELECT " + ProcedureFormatage.ChampSqlMagasin("m") + @", m.no_magasin, sm.no_sequencephoto, sm.description, sm.libelle AS nom_enseigne                            
                            FROM magasin AS m
                            LEFT JOIN si_magasin AS sm ON (sm.no_magasin = m.no_magasin AND sm.no_si_site = {0})
                            WHERE m.quarantaine = 0 AND m.no_magasin IN ({1})
                            ORDER BY m.code_magasin ASC", noSite, GetCritmodQueryFromFilter("article.no_magasin", filter, noSite)),
                delegate(SQLDirectReader src, SQLReaderResult result)
                {
                    while (result.DataReader.Read())
                    {
                        var item = new Magasin();
                        List<String> toSend = new List<String>();
                        int i = 0;
                        // Reading by index relies on the helper's fields coming first in the
                        // SELECT, ahead of no_magasin and the si_magasin columns.
                        for (; i < ProcedureFormatage.NbSqlField_Magasin; i++)
                        {
                            toSend.Add(result.DataReader.GetString(i));
                        }
                        item.Name = ProcedureFormatage.PMagasin(ctx.UserParams, null, toSend.ToArray());
                        item.Id = result.DataReader.GetInt64("no_magasin");
                        item.Code = result.DataReader.GetInt32("code_magasin");
                        // The site label nom_enseigne is passed first and the store's own nom
                        // second.
                        item.Enseigne = result.DataReader.GetFirstNonEmpty("nom_enseigne", "nom");
                        item.Ville = result.DataReader.GetString("ville");
                        results.Items.Add(item);
                    }
                });
            return results;
        }

        [PHCAPIAttribute(rights: AccessRights)]
        [PHCAPIMethodDoc("Obtient les saisons des produits")]
        public static Seasons FetchSeasons(
            HttpResponse response,
            ContexteReplicateur ctx,
            [PHCAPIParamDoc("Numéro de site internet pour lequel nous tirons les données. "
                        + "Indiquer 0 pour tirer les informations de base, en dehors de toute considération de données de site Internet.")]
            long noSite = 0,
            [PHCAPIParamDoc("Si précisé, ne renvoi que la classification existante les modèles correspondant au filtrage")]
            Filter filter = null)
        {
            CheckSite(ctx, noSite);

            var results = new Seasons();
            // No si_ table is joined here, so noSite only reaches CheckSite and the filter
            // subquery.
            ctx.SQLReader(String.Format(@"SELECT s.no_saison, s.libelle
                            FROM saison AS s
                            WHERE s.quarantaine = 0 AND s.no_saison IN ({0})
                            ORDER BY s.libelle ASC", GetCritmodQueryFromFilter("critmod.no_saison", filter, noSite)),
                delegate(SQLDirectReader src, SQLReaderResult result)
                {
                    while (result.DataReader.Read())
                    {
                        var item = new Catalog.Season();
                        item.Id = result.DataReader.GetInt64(0);
                        item.Name = NullIfEmpty(result.DataReader.GetString(1));
                        results.Items.Add(item);
                    }
                });
            return results;
        }

        [PHCAPIAttribute(rights: AccessRights)]
        [PHCAPIMethodDoc("Obtient les collections des produits")]
        public static Collections FetchCollections(
            HttpResponse response,
            ContexteReplicateur ctx,
            [PHCAPIParamDoc("Numéro de site internet pour lequel nous tirons les données. "
                        + "Indiquer 0 pour tirer les informations de base, en dehors de toute considération de données de site Internet.")]
            long noSite = 0,
            [PHCAPIParamDoc("Si précisé, ne renvoi que la classification existante les modèles correspondant au filtrage")]
            Filter filter = null)
        {
            CheckSite(ctx, noSite);

            var results = new Collections();
            // Sorted by newest start date first, with the label as tie-break for collections
            // starting on the same date.
            ctx.SQLReader(String.Format(@"SELECT c.no_collection, c.libelle, c.date_debut
                            FROM collection AS c
                            WHERE c.quarantaine = 0 AND c.no_collection IN ({0})
                            ORDER BY c.date_debut DESC, c.libelle ASC", GetCritmodQueryFromFilter("critmod.no_collection", filter, noSite)),
                delegate(SQLDirectReader src, SQLReaderResult result)
                {
                    while (result.DataReader.Read())
                    {
                        var item = new Catalog.Collection();
                        item.Id = result.DataReader.GetInt64(0);
                        item.Name = NullIfEmpty(result.DataReader.GetString(1));
                        item.DateDeDebut = StringSQL.FormatSQLDate(result.DataReader.GetDateTime(2));
                        results.Items.Add(item);
                    }
                });
            return results;
        }

        [PHCAPIAttribute(rights: AccessRights)]
        [PHCAPIMethodDoc("Obtient les informations de grilles de tailles des produits")]
        public static SizesGrid FetchSizes(
            HttpResponse response,
            ContexteReplicateur ctx,
            [PHCAPIParamDoc("Numéro de site internet pour lequel nous tirons les données. "
                        + "Indiquer 0 pour tirer les informations de base, en dehors de toute considération de données de site Internet.")]
            long noSite = 0,
            [PHCAPIParamDoc("Si précisé, ne renvoi que la classification existante les modèles correspondant au filtrage")]
            Filter filter = null)
        {
            CheckSite(ctx, noSite);

            // Indexes grids by id so the second query can attach sizes without scanning
            // results.Items; both refer to the same grid objects.
            var grilles = new Dictionary<long, SizeGrid>();
            var results = new SizesGrid();
            // Grids are loaded without the filter, so a grid with no matching size still appears,
            // with an empty Sizes list.
            ctx.SQLReader(@"SELECT t.no_grille_taille, t.libelle
                            FROM grille_taille AS t
                            WHERE t.quarantaine = 0
                            ORDER BY t.libelle ASC",
                delegate(SQLDirectReader src, SQLReaderResult result)
                {
                    while (result.DataReader.Read())
                    {
                        var item = new Catalog.SizeGrid();
                        item.Id = result.DataReader.GetInt64(0);
                        item.Name = result.DataReader.GetString(1);
                        grilles.Add(item.Id, item);
                        results.Items.Add(item);
                    }
                });

            // Only this query applies the filter, through modele.no_grille_taille. Rows come in
            // ascending ordre, so each grid's Sizes ends up ordered by ordre even though rows of
            // different grids interleave.
            ctx.SQLReader(String.Format(@"SELECT t.no_grille_taille, t.no_libtaille, t.libelle, t.ordre
                            FROM libtaille AS t
                            WHERE t.quarantaine = 0 AND t.no_grille_taille IN ({0})
                            ORDER BY t.ordre ASC", GetCritmodQueryFromFilter("modele.no_grille_taille", filter, noSite)),
                delegate(SQLDirectReader src, SQLReaderResult result)
                {
                    while (result.DataReader.Read())
                    {
                        var index = result.DataReader.GetInt64(0);
                        // Sizes whose grid was not returned by the first query, for example a
                        // quarantined grid, are skipped.
                        if (grilles.ContainsKey(index))
                        {
                            var grille = grilles[index];
                            var item = new Catalog.Size();
                            item.Id = result.DataReader.GetInt64(1);
                            item.Name = result.DataReader.GetString(2);
                            item.Order = result.DataReader.GetInt32(3);
                            grille.Sizes.Add(item);
                        }
                    }
                });
            return results;
        }

        [PHCAPIAttribute(rights: AccessRights)]
        [PHCAPIMethodDoc("Recherche de produits")]
        public static ProductsFound SearchProducts(
            HttpRequest request,
            ContexteReplicateur ctx,
            [PHCAPIParamDoc("Numéro de site internet pour lequel nous tirons les données. "
                        + "Indiquer 0 pour tirer les informations de base, en dehors de toute considération de données de site Internet.")]
            long noSite = 0,
            [PHCAPIParamDoc("Filtre de recherche")]
            Filter filter = null,
            [PHCAPIParamDoc("Numéro de magasin de référence de prix pour le tri par prix")]
            long? noMagasinPrix = null,
            [PHCAPIParamDoc("Tri des données (ref, prix, nouveau, modif)")]
            string tri = null,
            [PHCAPIParamDoc("Ordre du tri (ASC ascendant / DESC descendant)")]
            string ordreTri = "ASC",
            [PHCAPIParamDoc("Numéro de la page de résultats souhaités")]
            int pageNo = 1,
            [PHCAPIParamDoc("Nombre de produits par page de résultats")]
            int pageSize = 24)
        {
            CheckSite(ctx, noSite);
            var results = new ProductsFound();

            // Exact code lookup: when the whole search text equals a code, the matching product
            // ids are collected and later replace the filter entirely.
            var searchMatches = new List<long>();
            if (filter != null && filter.searchTxt != null && filter.searchTxt.Trim() != "")
            {
                // The text goes through FormatString.SqlEscape before being placed inside the
                // quoted literal.
                searchMatches = ctx.SqlList<long>(String.Format(@"SELECT cc.no_critmod FROM critcode AS cc LEFT JOIN code AS c ON (c.no_code = cc.no_code) WHERE c.code = '{0}'", FormatString.SqlEscape(filter.searchTxt)));
            }

            var sbSQL = new System.Text.StringBuilder();
            // The SELECT list is built piece by piece; the column aliases here are the names the
            // reader uses below, so renaming one means changing both.
            sbSQL.AppendLine("SELECT c.no_critmod, ");
            sbSQL.AppendLine("m.code_modele, ");
            sbSQL.AppendLine("COALESCE(NULLIF(sm.libelle, ''), m.libelle) AS m_libelle,");
            sbSQL.AppendLine("COALESCE(NULLIF(sc.libelle, ''), c.libelle) AS c_libelle,");
            sbSQL.AppendLine("sm.description AS m_description,");
            sbSQL.AppendLine("sc.description AS c_description,");
            sbSQL.AppendLine("c.no_saison, c.no_collection, m.no_marque, m.no_sous_famille, sf.no_famille, f.no_rayon, ");
            sbSQL.AppendLine("m.no_categorie1, m.no_categorie2, m.no_categorie3, m.no_categorie4,");
            sbSQL.AppendLine("c.no_niveau1, c.no_niveau2, c.no_niveau3, c.no_niveau4,");
            sbSQL.AppendLine("COALESCE(NULLIF(sn1.libelle, ''), n1.libelle) AS l_niv1, COALESCE(NULLIF(sn2.libelle, ''), n2.libelle) AS l_niv2, COALESCE(NULLIF(sn3.libelle, ''), n3.libelle) AS l_niv3, COALESCE(NULLIF(sn4.libelle, ''), n4.libelle) AS l_niv4, ");
            // Normal price: the lowest pva for this product at the reference store, falling back
            // through COALESCE to the lowest over every store when that store has none. With a
            // null noMagasinPrix both subqueries are the same.
            sbSQL.Append("COALESCE((SELECT MIN(a.pva) FROM article AS a WHERE a.no_critmod = c.no_critmod");
            if (noMagasinPrix != null)
            {
                sbSQL.AppendFormat(" AND a.no_magasin = {0}", noMagasinPrix.Value);
            }
            sbSQL.Append("), (SELECT MIN(a.pva) FROM article AS a WHERE a.no_critmod = c.no_critmod))");
            sbSQL.AppendLine(" AS pvnttc, ");

            // Requête de tarifSolde
            var sbEASolde = new System.Text.StringBuilder();
            // Built separately so the same expression can be reused for the price sort, which
            // keeps ORDER BY in step with the pvttc column.
            sbEASolde.Append("LEAST(");

            // Calcul du prix normal le plus bas pour le magsin de référence
            sbEASolde.Append("COALESCE((SELECT MIN(a.pva) FROM article AS a WHERE a.no_critmod = c.no_critmod");
            if (noMagasinPrix != null)
            {
                sbEASolde.AppendFormat(" AND a.no_magasin = {0}", noMagasinPrix.Value);
            }
            sbEASolde.Append("), (SELECT MIN(a.pva) FROM article AS a WHERE a.no_critmod = c.no_critmod))");
            sbEASolde.Append(", ");

            // Selection du prix soldé le plus bas
            sbEASolde.Append("(SELECT MIN(");
            // The latest stage date already reached wins: date6 is tested first, then down to
            // date2, and pvs1 applies when none is reached. Example: if date3 has passed but
            // date4, date5 and date6 are still ahead, the price is pvs3.
            sbEASolde.Append("CASE WHEN (CURRENT_DATE >= sm.date6) THEN sp.pvs6 ELSE ");
            sbEASolde.Append("CASE WHEN (CURRENT_DATE >= sm.date5) THEN sp.pvs5 ELSE ");
            sbEASolde.Append("CASE WHEN (CURRENT_DATE >= sm.date4) THEN sp.pvs4 ELSE ");
            sbEASolde.Append("CASE WHEN (CURRENT_DATE >= sm.date3) THEN sp.pvs3 ELSE ");
            sbEASolde.Append("CASE WHEN (CURRENT_DATE >= sm.date2) THEN sp.pvs2 ELSE ");
            sbEASolde.Append("sp.pvs1 ");
            sbEASolde.Append("END ");
            sbEASolde.Append("END ");
            sbEASolde.Append("END ");
            sbEASolde.Append("END ");
            sbEASolde.Append("END ");
            sbEASolde.Append(") FROM ");
            // Only rows of an active store sale count: today lies between date1 and date_fin,
            // nothing is quarantined and se.magasin is true. With a reference store, the sale must
            // belong to it. When nothing qualifies, MIN gives NULL and PostgreSQL's LEAST skips
            // it, leaving the normal price.
            sbEASolde.Append("soldeprix AS sp LEFT JOIN soldemagasin AS sm ON(sp.no_soldemagasin = sm.no_soldemagasin) LEFT JOIN soldeentete AS se ON(se.no_soldeentete = sm.no_soldeentete) LEFT JOIN article AS sa ON (sa.no_article = sp.no_article) ");
            sbEASolde.Append("WHERE sa.no_critmod = c.no_critmod AND sp.quarantaine = 0 AND sm.quarantaine = 0 AND se.quarantaine = 0 AND se.magasin = TRUE AND CURRENT_DATE BETWEEN sm.date1 AND sm.date_fin");
            if (noMagasinPrix != null)
            {
                sbEASolde.AppendFormat(" AND sm.no_magasin = {0}", noMagasinPrix.Value);
            }
            sbEASolde.Append("))");
            sbSQL.Append(sbEASolde);
            sbSQL.AppendLine(" AS pvttc, ");

            // GREATEST covers the model, the variant and both site rows; PostgreSQL's GREATEST
            // skips NULL site timestamps, so a missing site row does not blank the result.
            sbSQL.AppendLine("GREATEST(m.t_lastmodif, c.t_lastmaj, sm.t_lastmodif, sc.t_lastmodif) AS last_modif, ");
            sbSQL.AppendLine("(SELECT ARRAY_ACCUM(no_photo) FROM(SELECT no_photo FROM listesequencephoto WHERE no_sequencephoto = c.no_sequencephoto ORDER BY index) as photo_tri) AS photos");
            // The {0} placeholders are filled later, when the whole text is formatted once with
            // noSite. Nothing added to sbSQL may therefore contain braces other than {0},
            // including text from the filter subquery.
            sbSQL.AppendLine(@"FROM critmod AS c FULL JOIN si_critmod AS sc ON(sc.no_critmod = c.no_critmod AND sc.no_si_site = {0})
                                LEFT JOIN modele AS m ON (m.no_modele = c.no_modele) FULL JOIN si_modele AS sm ON(sm.no_modele = m.no_modele AND sm.no_si_site = {0})
                                LEFT JOIN sous_famille AS sf ON (sf.no_sous_famille = m.no_sous_famille) FULL JOIN si_sous_famille AS ssf ON (ssf.no_sous_famille = sf.no_sous_famille AND ssf.no_si_site = {0})
                                LEFT JOIN famille AS f ON (f.no_famille = sf.no_famille) FULL JOIN si_famille AS sif ON (sif.no_famille = f.no_famille AND sif.no_si_site = {0})
                                LEFT JOIN rayon AS r ON (r.no_rayon = f.no_rayon) FULL JOIN si_rayon AS sr ON (sr.no_rayon = r.no_rayon AND sr.no_si_site = {0})
                                LEFT JOIN marque AS ma ON (ma.no_marque = m.no_marque) FULL JOIN si_marque AS sma ON (sma.no_marque = ma.no_marque AND sma.no_si_site = {0})");
            sbSQL.AppendLine(@"LEFT JOIN niveau1 AS n1 ON (n1.no_niveau1 = c.no_niveau1) FULL JOIN si_niveau1 AS sn1 ON (sn1.no_niveau1 = n1.no_niveau1 AND sn1.no_si_site = {0})
                                LEFT JOIN niveau2 AS n2 ON (n2.no_niveau2 = c.no_niveau2) FULL JOIN si_niveau2 AS sn2 ON (sn2.no_niveau2 = n2.no_niveau2 AND sn2.no_si_site = {0})
                                LEFT JOIN niveau3 AS n3 ON (n3.no_niveau3 = c.no_niveau3) FULL JOIN si_niveau3 AS sn3 ON (sn3.no_niveau3 = n3.no_niveau3 AND sn3.no_si_site = {0})
                                LEFT JOIN niveau4 AS n4 ON (n4.no_niveau4 = c.no_niveau4) FULL JOIN si_niveau4 AS sn4 ON (sn4.no_niveau4 = n4.no_niveau4 AND sn4.no_si_site = {0})
                                LEFT JOIN categorie1 AS c1 ON (c1.no_categorie1 = m.no_categorie1) FULL JOIN si_categorie1 AS sc1 ON (sc1.no_categorie1 = c1.no_categorie1 AND sc1.no_si_site = {0})
                                LEFT JOIN categorie2 AS c2 ON (c2.no_categorie2 = m.no_categorie2) FULL JOIN si_categorie2 AS sc2 ON (sc2.no_categorie2 = c2.no_categorie2 AND sc2.no_si_site = {0})
                                LEFT JOIN categorie3 AS c3 ON (c3.no_categorie3 = m.no_categorie3) FULL JOIN si_categorie3 AS sc3 ON (sc3.no_categorie3 = c3.no_categorie3 AND sc3.no_si_site = {0})
                                LEFT JOIN categorie4 AS c4 ON (c4.no_categorie4 = m.no_categorie4) FULL JOIN si_categorie4 AS sc4 ON (sc4.no_categorie4 = c4.no_categorie4 AND sc4.no_si_site = {0})                                
                                ");

            sbSQL.AppendLine("WHERE ");
            sbSQL.AppendLine("c.quarantaine = 0 AND m.quarantaine = 0 AND ");
            sbSQL.AppendLine(String.Format("(m.flag & {0}) = {0}", 0));
            // A successful exact-code match takes priority: the product list is then those ids
            // only, and no other filter field applies. Without a match but with a filter, the
            // subquery restricts the list to variants of matching articles. With neither, only the
            // quarantine tests apply.
            if (searchMatches.Count > 0)
            {
                sbSQL.AppendLine(String.Format("AND c.no_critmod IN ({0})", StringSQL.GenerationIN(searchMatches)));
            }
            else if (filter != null)
            {
                sbSQL.AppendLine(String.Format("AND c.no_critmod IN ({0})", GetCritmodQueryFromFilter("critmod.no_critmod", filter, noSite)));
            }

            sbSQL.Append("ORDER BY ");
            // tri picks the main sort key; a null or unknown value falls through to the default,
            // sorting by code_modele.
            switch (tri)
            {
                case "prix":
                    sbSQL.Append(sbEASolde);
                    break;
                case "nouveau":
                    // For nouveau, products with a first delivery date come before those without.
                    // With a site, its new_until date is considered first, most recent first.
                    if (noSite == 0)
                    {
                        sbSQL.Append("c.premiere_date_liv IS NOT NULL DESC, c.premiere_date_liv");
                    }
                    else
                    {
                        sbSQL.Append("sc.new_until IS NOT NULL DESC, sc.new_until DESC, c.premiere_date_liv IS NOT NULL DESC, c.premiere_date_liv");
                    }
                    break;
                case "modif":
                    sbSQL.Append("GREATEST(m.t_lastmodif, c.t_lastmaj, sm.t_lastmodif, sc.t_lastmodif)");
                    break;
                default:
                    sbSQL.Append("m.code_modele");
                    break;
            }

            // The direction applies only to the last expression of the chosen key, and the fixed
            // tie-break on code and id keeps paging stable. Example: tri nouveau, ordreTri DESC
            // and noSite 0 give ORDER BY c.premiere_date_liv IS NOT NULL DESC, c.premiere_date_liv
            // DESC, m.code_modele ASC, c.no_critmod ASC. ordreTri must not be null, because
            // ToLower is called on it.
            if (ordreTri.ToLower() == "desc")
            {
                sbSQL.Append(" DESC, ");
            }
            else
            {
                sbSQL.Append(" ASC, ");
            }
            sbSQL.Append("m.code_modele ASC, c.no_critmod ASC");

            // A single substitution puts noSite into every {0} of the assembled query.
            string requeteBase = String.Format(sbSQL.ToString(), noSite);

            // A page size of zero or less turns paging off: it becomes Int32.MaxValue, and LIMIT
            // and OFFSET are left out of the page query.
            if (pageSize <= 0) { pageSize = Int32.MaxValue; }

            // The count wraps the full sorted query as a subselect, and the return value of the
            // single-argument SQLReader is converted to int.
            results.TotalItems = Convert.ToInt32(ctx.SQLReader(String.Format("SELECT COUNT(cnt.*) FROM ({0}) AS cnt", requeteBase)));
            // Example: 50 products with pageSize 24 give 50 / 24 = 2.08, rounded up to 3 pages.
            // With paging off, any non-zero count gives 1 page and zero gives 0.
            results.TotalPages = (int)Math.Ceiling((double)results.TotalItems / (double)pageSize);
            results.PageSize = pageSize;
            results.PageNo = pageNo;

            var productsFoundId = new Dictionary<long, Product>();
            // OFFSET is (pageNo - 1) * pageSize, so page 3 of size 24 reads LIMIT 24 OFFSET 48.
            // pageNo is used as given, so a value below 1 yields a negative offset.
            ctx.SQLReader(requeteBase + (pageSize < Int32.MaxValue ? String.Format(" LIMIT {1} OFFSET {0}", (results.PageNo - 1) * results.PageSize, results.PageSize) : ""),
                delegate(SQLDirectReader src, SQLReaderResult result)
                {
                    var dvReader = result.DataReader;

                    while (dvReader.Read())
                    {
                        var item = new Product();
                        item.Id = dvReader.GetInt64("no_critmod");
                        // Indexed by id so the stock pass can find each product; Dictionary.Add
                        // throws if the same no_critmod appears twice in one page.
                        productsFoundId.Add(item.Id, item);
                        item.LastModif = dvReader.GetDateTime("last_modif");
                        item.NoMarque = dvReader.GetInt64("no_marque");
                        item.NoCollection = dvReader.GetInt64("no_collection");
                        item.NoSaison = dvReader.GetInt64("no_saison");
                        item.NoRayon = dvReader.GetInt64("no_rayon");
                        item.NoFamille = dvReader.GetInt64("no_famille");
                        item.NoRFS = dvReader.GetInt64("no_sous_famille");
                        item.NoCategorie1 = dvReader.GetInt64("no_categorie1");
                        item.NoCategorie2 = dvReader.GetInt64("no_categorie2");
                        item.NoCategorie3 = dvReader.GetInt64("no_categorie3");
                        item.NoCategorie4 = dvReader.GetInt64("no_categorie4");
                        item.PriceTTC = dvReader.GetDecimal("pvttc");
                        item.NormalPriceTTC = dvReader.GetDecimal("pvnttc");
                        item.Code = dvReader.GetString("code_modele");
                        item.ModeleName = dvReader.GetString("m_libelle");
                        item.DeclinaisonName = dvReader.GetString("c_libelle");
                        // The model description comes first, then the variant description on a new
                        // line. When the model text is empty, only the variant text is used.
                        // Example: model Shirt and variant Blue give Shirt, a newline, then Blue.
                        item.Description = dvReader.GetStringNotNull("m_description");
                        if (item.Description == "")
                        {
                            item.Description = dvReader.GetStringNotNull("c_description");
                        }
                        else
                        {
                            item.Description += "\n" + dvReader.GetStringNotNull("c_description");
                        }
                        item.NoNiveau1 = dvReader.GetInt64("no_niveau1");
                        item.NoNiveau2 = dvReader.GetInt64("no_niveau2");
                        item.NoNiveau3 = dvReader.GetInt64("no_niveau3");
                        item.NoNiveau4 = dvReader.GetInt64("no_niveau4");
                        item.LNiveau1 = dvReader.GetString("l_niv1");
                        item.LNiveau2 = dvReader.GetString("l_niv2");
                        item.LNiveau3 = dvReader.GetString("l_niv3");
                        item.LNiveau4 = dvReader.GetString("l_niv4");
                        // Photos come from the variant's own photo sequence in critmod, not from a
                        // site override.
                        item.Photos = Photo.FromNos(request, dvReader.GetValue("photos"));
                        results.Items.Add(item);
                    }
                });

            // Its text is inserted right after a.quarantaine = 0 in the stock query, so anything
            // put here must begin with AND.
            string sqlWhereMag = "";
            // Skipped when the page is empty, which also keeps an empty IN list out of the stock
            // query.
            if (productsFoundId.Count > 0)
            {
                // Returns one row per article of the page's products, carrying net stock, pending
                // quantity, normal price pva, current price from returnsolde, whether a
                // non-promotion sale is active, and the lowest trimmed code of type 0 and of type
                // 1 for that product and size. Sorting by product, size order and store keeps each
                // product's rows together, which the reader relies on.
                ctx.SQLReader(String.Format(@"SELECT a.no_critmod, a.no_magasin, lt.no_libtaille, lt.libelle, (a.stock - a.qrev - a.qcim) AS stock, a.qtrarep AS stock_attente, a.pva,
                                            returnsolde(a.no_article, CURRENT_DATE, TRUE, TRUE, TRUE, TRUE, ''::VARCHAR) AS pvs,
                                            EXISTS((
                                                SELECT no_soldeprix 
                                                FROM soldeprix AS sp 
                                                LEFT JOIN soldemagasin AS sm ON (sm.no_soldemagasin = sp.no_soldemagasin) 
                                                LEFT JOIN soldeentete AS se ON (se.no_soldeentete = sm.no_soldeentete)
                                                WHERE sp.no_article = a.no_article AND sp.quarantaine = 0 AND sm.quarantaine = 0 AND se.quarantaine = 0 AND
                                                    CURRENT_DATE BETWEEN sm.date1 AND sm.date_fin AND se.promotion = FALSE
                                            )) AS solde,
                                            (SELECT TRIM(MIN(code)) FROM code AS c LEFT JOIN critcode AS cc ON (c.no_code = cc.no_code) WHERE cc.no_critmod = a.no_critmod AND cc.no_libtaille = a.no_libtaille AND c.type = 0) AS ean_polaris,
                                            (SELECT TRIM(MIN(code)) FROM code AS c LEFT JOIN critcode AS cc ON (c.no_code = cc.no_code) WHERE cc.no_critmod = a.no_critmod AND cc.no_libtaille = a.no_libtaille AND c.type = 1) AS ean_fournisseur
                                            FROM article AS a LEFT JOIN libtaille AS lt ON (lt.no_libtaille = a.no_libtaille)
                                            WHERE a.quarantaine = 0 {1} AND a.no_critmod IN ({0}) ORDER BY a.no_critmod ASC, lt.ordre ASC, a.no_magasin ASC"
                , String.Join(", ", productsFoundId.Keys), sqlWhereMag),
                    delegate(SQLDirectReader src, SQLReaderResult result)
                    {
                        Product product = null;
                        ProductTaille sizeItem = null;

                        while (result.DataReader.Read())
                        {
                            // Rows arrive grouped by product, so the lookup in productsFoundId
                            // runs only when the id changes. The current size is reset then,
                            // because sizes belong to one product.
                            if (product == null || product.Id != result.DataReader.GetInt64("no_critmod"))
                            {
                                product = productsFoundId[result.DataReader.GetInt64("no_critmod")];
                                sizeItem = null;
                            }

                            // Sizes are grouped by trimmed label rather than by no_libtaille, so
                            // two size rows with the same label merge into one entry.
                            var noTaille = result.DataReader.GetString("libelle").Trim();
                            if (sizeItem == null || sizeItem.Taille != noTaille)
                            {
                                sizeItem = null;
                                // The linear search covers a label that reappears after a
                                // different one, since rows are sorted by size order and not by
                                // label.
                                foreach (var taille in product.Tailles)
                                {
                                    if (taille.Taille == noTaille)
                                    {
                                        sizeItem = taille;
                                        break;
                                    }
                                }

                                if (sizeItem == null)
                                {
                                    sizeItem = new ProductTaille();
                                    sizeItem.NoTaille = result.DataReader.GetInt64("no_libtaille");
                                    sizeItem.Taille = noTaille;
                                    sizeItem.SKU = result.DataReader.GetString("ean_polaris");
                                    sizeItem.EAN = result.DataReader.GetString("ean_fournisseur");
                                    product.Tailles.Add(sizeItem);
                                }
                            }

                            var item = new ProductStockParMagasin();
                            item.NoMagasin = result.DataReader.GetInt64("no_magasin");
                            item.PVTTC = result.DataReader.GetDecimal("pvs");
                            item.PVNTTC = result.DataReader.GetDecimal("pva");
                            // A returnsolde result of zero or less is treated as no sale price, so
                            // the normal price is reported as the current price.
                            if (item.PVTTC <= 0)
                            {
                                item.PVTTC = item.PVNTTC;
                            }
                            item.Stock = result.DataReader.GetInt32("stock");
                            item.StockEnAttente = result.DataReader.GetInt32("stock_attente");

                            sizeItem.Stocks.Add(item);

                            // Solde needs both a real price difference and the solde flag, so a
                            // lower price with no active non-promotion sale does not mark the
                            // product as on sale.
                            if (item.PVTTC != item.PVNTTC && result.DataReader.GetBoolean("solde")) product.Solde = true;
                        }
                    });
            }
            return results;
        }

        [PHCAPIAttribute(rights: AccessRights)]
        [PHCAPIMethodDoc("Obtient les marques des produits")]
        public static Manufacturers FetchManufacturers(
            HttpResponse response,
            ContexteReplicateur ctx,
            [PHCAPIParamDoc("Numéro de site internet pour lequel nous tirons les données. "
                        + "Indiquer 0 pour tirer les informations de base, en dehors de toute considération de données de site Internet.")]
            long noSite = 0,
            [PHCAPIParamDoc("Si précisé, ne renvoi que la classification existante les modèles correspondant au filtrage")]
            Filter filter = null
            )
        {
            CheckSite(ctx, noSite);

            var results = new Manufacturers();
            // The query uses a FULL JOIN with si_marque, but the WHERE test on m.quarantaine drops
            // site rows that have no base brand. The name is the site label unless it is null or
            // empty, otherwise nom. The filter on modele.no_marque keeps only brands of matching
            // articles.
            ctx.SQLReader(String.Format(@"SELECT m.no_marque, COALESCE(NULLIF(sm.libelle, ''), m.nom) AS nom, sm.description,
                            (SELECT ARRAY_ACCUM(no_photo) FROM (SELECT no_photo FROM listesequencephoto WHERE no_sequencephoto = sm.no_sequencephoto ORDER BY index) as photo_tri) AS photos
                            FROM marque AS m FULL JOIN si_marque AS sm ON (sm.no_marque = m.no_marque AND sm.no_si_site = {0})
                            WHERE m.quarantaine = 0 AND m.no_marque IN ({1})
                            ORDER BY nom ASC", noSite, GetCritmodQueryFromFilter("modele.no_marque", filter, noSite)),
                delegate(SQLDirectReader src, SQLReaderResult result)
                {
                    while (result.DataReader.Read())
                    {
                        var item = new Catalog.Manufacturer();
                        item.Id = result.DataReader.GetInt64(0);
                        item.Name = NullIfEmpty(result.DataReader.GetString(1));
                        item.Description = NullIfEmpty(result.DataReader.GetString(2));
                        item.Photos = Photo.FromNos(response.Request, result.DataReader.GetValue(3));
                        results.Items.Add(item);
                    }
                });
            return results;
        }

        [PHCAPIAttribute(rights: AccessRights, defaultToken: true)]
        [PHCAPIMethodDoc("Obtient les informations de rayonnage des produits", remarks: "Information sur le rayonnage des produits")]
        public static RFS FetchRFS(
            HttpResponse response,
            ContexteReplicateur ctx,
            [PHCAPIParamDoc("Numéro de site internet pour lequel nous tirons les données. "
                        + "Indiquer 0 pour tirer les informations de base, en dehors de toute considération de données de site Internet.")]
            long noSite = 0,
            [PHCAPIParamDoc("Si précisé, ne renvoi que la classification existante les modèles correspondant au filtrage")]
            Filter filter = null)
        {
            CheckSite(ctx, noSite);

            // Two lookups keep parents by id across the three queries; each level attaches only to
            // a parent loaded by the query before it.
            var rayons = new Dictionary<long, Ray>();
            var familles = new Dictionary<long, Family>();
            var results = new RFS();
            // Rays with an empty code_rayon are excluded, and so are their families and
            // sub-families, because children attach only to loaded parents. The site label in
            // column 3 is preferred over column 2 through FirstNotEmpty.
            ctx.SQLReader(String.Format(@"SELECT r.no_rayon, r.code_rayon, r.libelle, sr.libelle, sr.description,
                            (SELECT ARRAY_ACCUM(no_photo) FROM (SELECT no_photo FROM listesequencephoto WHERE no_sequencephoto = sr.no_sequencephoto ORDER BY index) as photo_tri) AS photos
                            FROM rayon AS r FULL JOIN si_rayon AS sr ON (r.no_rayon = sr.no_rayon AND sr.no_si_site = {0})
                            WHERE r.quarantaine = 0 AND r.code_rayon <> '' AND r.no_rayon IN ({1})
                            ORDER BY r.code_rayon ASC", noSite, GetCritmodQueryFromFilter("rayon.no_rayon", filter, noSite)),
                delegate(SQLDirectReader src, SQLReaderResult result)
                {
                    while (result.DataReader.Read())
                    {
                        var item = new Catalog.Ray();
                        item.Id = result.DataReader.GetInt64(0);
                        item.Code = result.DataReader.GetString(1);
                        item.Name = NullIfEmpty(FirstNotEmpty(result.DataReader.GetString(3), result.DataReader.GetString(2)));
                        item.Description = NullIfEmpty(result.DataReader.GetString(4));
                        item.Photos = Photo.FromNos(response.Request, result.DataReader.GetValue(5));
                        rayons.Add(item.Id, item);
                        results.Items.Add(item);
                    }
                });

            // Reads code_rf as the family Code, while the query requires and sorts on
            // code_famille.
            ctx.SQLReader(String.Format(@"SELECT f.no_rayon, f.no_famille, f.code_rf, f.libelle, sf.libelle, sf.description,
                            (SELECT ARRAY_ACCUM(no_photo) FROM (SELECT no_photo FROM listesequencephoto WHERE no_sequencephoto = sf.no_sequencephoto ORDER BY index) as photo_tri) AS photos
                            FROM famille AS f FULL JOIN si_famille AS sf ON (f.no_famille = sf.no_famille AND sf.no_si_site = {0})
                            WHERE f.quarantaine = 0 AND f.code_famille <> '' AND f.no_famille IN ({1})
                            ORDER BY f.code_famille ASC", noSite, GetCritmodQueryFromFilter("famille.no_famille", filter, noSite)),
                delegate(SQLDirectReader src, SQLReaderResult result)
                {
                    while (result.DataReader.Read())
                    {
                        var noRayon = result.DataReader.GetInt64(0);
                        // A family whose ray was dropped is skipped and not indexed, which in turn
                        // drops its sub-families in the next query.
                        if (rayons.ContainsKey(noRayon))
                        {
                            var rayon = rayons[noRayon];
                            var item = new Catalog.Family();
                            item.Id = result.DataReader.GetInt64(1);
                            item.Code = result.DataReader.GetString(2);
                            item.Name = NullIfEmpty(FirstNotEmpty(result.DataReader.GetString(4), result.DataReader.GetString(3)));
                            item.Description = NullIfEmpty(result.DataReader.GetString(5));
                            item.Photos = Photo.FromNos(response.Request, result.DataReader.GetValue(6));
                            familles.Add(item.Id, item);
                            rayon.Families.Add(item);
                        }
                    }
                });

            // Same pattern one level down: sub-families are keyed to their family by no_famille
            // and sorted by code_rfs.
            ctx.SQLReader(String.Format(@"SELECT sf.no_famille, sf.no_sous_famille, sf.code_rfs, sf.libelle, ssf.libelle, ssf.description,
                            (SELECT ARRAY_ACCUM(no_photo) FROM (SELECT no_photo FROM listesequencephoto WHERE no_sequencephoto = ssf.no_sequencephoto ORDER BY index) as photo_tri) AS photos
                            FROM sous_famille AS sf FULL JOIN si_sous_famille AS ssf ON (sf.no_sous_famille = ssf.no_sous_famille AND ssf.no_si_site = {0})
                            WHERE sf.quarantaine = 0 AND sf.code_sous_famille <> '' AND sf.no_sous_famille IN ({1})
                            ORDER BY sf.code_rfs ASC", noSite, GetCritmodQueryFromFilter("sous_famille.no_sous_famille", filter, noSite)),
                delegate(SQLDirectReader src, SQLReaderResult result)
                {
                    while (result.DataReader.Read())
                    {
                        var noFamille = result.DataReader.GetInt64(0);
                        if (familles.ContainsKey(noFamille))
                        {
                            var famille = familles[noFamille];
                            var item = new Catalog.SubFamilies();
                            item.Id = result.DataReader.GetInt64(1);
                            item.Code = result.DataReader.GetString(2);
                            item.Name = NullIfEmpty(FirstNotEmpty(result.DataReader.GetString(4), result.DataReader.GetString(3)));
                            item.Description = NullIfEmpty(result.DataReader.GetString(5));
                            item.Photos = Photo.FromNos(response.Request, result.DataReader.GetValue(6));
                            famille.SubFamilies.Add(item);
                        }
                    }
                });

            return results;
        }
        #endregion

        #region "Tools"
        /// <summary>
        /// Returns the first argument holding non-whitespace text, untrimmed, or "" when none does.
        /// Example: ("  ", "Shoes") returns "Shoes". Callers pass the site label first, so it
        /// overrides the base label.
        /// </summary>
        private static string FirstNotEmpty(params string[] str)
        {
            foreach (var s in str)
            {
                if (s != null && s.Trim() != "")
                {
                    return s;
                }
            }

            return "";
        }

        /// <summary>
        /// Maps null and whitespace-only text to null; any other text is returned unchanged,
        /// surrounding spaces included.
        /// </summary>
        private static string NullIfEmpty(string str)
        {
            if (str == null) return null;
            if (str.Trim() == "") return null;
            return str;
        }

        /// <summary>
        /// 0 means base data and is accepted without a query. Any other number must match a
        /// non-quarantined si_site row; otherwise the ArgumentException, which names noSite, stops
        /// the entry point.
        /// </summary>
        private static void CheckSite(ContexteReplicateur ctx, long noSite)
        {
            if (noSite != 0)
            {
                bool exists = false;
                ctx.SQLReader(String.Format("SELECT COUNT(*) FROM si_site WHERE quarantaine = 0 AND no_si_site = {0}", noSite),
                                delegate(SQLDirectReader src, SQLReaderResult result)
                                {
                                    while (result.DataReader.Read())
                                    {
                                        if (result.DataReader.GetInt32(0) > 0) exists = true;
                                    }
                                });
                if (!exists)
                {
                    throw new ArgumentException("le site internet spécifié n'existe pas", "noSite");
                }
            }
        }

        /// <summary>
        /// Returns a SELECT of field, not a full condition, meant to sit inside IN (...). Example:
        /// field critmod.no_saison with noMarques [3] returns the seasons of non-quarantined
        /// articles whose model has brand 3. noSite only shapes the site joins used by the
        /// last-modified test.
        /// </summary>
        public static string GetCritmodQueryFromFilter(string field, Filter filter, long noSite)
        {
            var sbSQL = new StringBuilder();
            var listWhere = new List<string>();
            // The query starts from article, so only values carried by at least one article
            // qualify. The joins are LEFT, but the quarantine tests below reject the NULL columns
            // of missing rows, so the joins act like inner joins.
            sbSQL.AppendLine(String.Format(@"SELECT {0} FROM article
                                LEFT JOIN critmod ON (critmod.no_critmod = article.no_critmod)
                                LEFT JOIN libtaille ON (libtaille.no_libtaille = article.no_libtaille)
                                LEFT JOIN modele ON (modele.no_modele = critmod.no_modele)
                                LEFT JOIN si_modele ON (si_modele.no_modele = critmod.no_modele AND si_modele.no_si_site = {1})
                                LEFT JOIN si_critmod ON (si_critmod.no_critmod = critmod.no_critmod AND si_critmod.no_si_site = {1})
                                LEFT JOIN sous_famille ON (sous_famille.no_sous_famille = modele.no_sous_famille)
                                LEFT JOIN famille ON (famille.no_famille = sous_famille.no_famille)
                                LEFT JOIN rayon ON (rayon.no_rayon = famille.no_rayon)
                    ", field, noSite));

            // These seven conditions are present even with a null filter, so the WHERE list is
            // never empty.
            listWhere.Add(String.Format("article.quarantaine = 0"));
            listWhere.Add(String.Format("critmod.quarantaine = 0"));
            listWhere.Add(String.Format("libtaille.quarantaine = 0"));
            listWhere.Add(String.Format("modele.quarantaine = 0"));
            listWhere.Add(String.Format("sous_famille.quarantaine = 0"));
            listWhere.Add(String.Format("famille.quarantaine = 0"));
            listWhere.Add(String.Format("rayon.quarantaine = 0"));

            if (filter != null)
            {
                if (filter.withStock)
                {
                    listWhere.Add(@"(article.stock - article.qrev - article.qcim) > 0");
                }

                if (filter.withPhoto)
                {
                    listWhere.Add(@"critmod.no_sequencephoto IS NOT NULL");
                }

                // The product must be published (published > 0) on at least one of the listed
                // sites.
                if (filter.noSites != null && filter.noSites.Length > 0)
                {
                    listWhere.Add(String.Format(@"critmod.no_critmod IN (SELECT no_critmod FROM si_critmod WHERE published > 0 AND no_si_site IN ({0}))", String.Join(", ", filter.noSites)));
                }

                if (filter.noMarques != null && filter.noMarques.Length > 0)
                {
                    listWhere.Add(String.Format(@"modele.no_marque IN ({0})", String.Join(", ", filter.noMarques)));
                }

                if (filter.noRayons != null && filter.noRayons.Length > 0)
                {
                    listWhere.Add(String.Format(@"famille.no_rayon IN ({0})", String.Join(", ", filter.noRayons)));
                }

                if (filter.noFamilles != null && filter.noFamilles.Length > 0)
                {
                    listWhere.Add(String.Format(@"sous_famille.no_famille IN ({0})", String.Join(", ", filter.noFamilles)));
                }

                if (filter.noRFS != null && filter.noRFS.Length > 0)
                {
                    listWhere.Add(String.Format(@"modele.no_sous_famille IN ({0})", String.Join(", ", filter.noRFS)));
                }

                if (filter.noMagasins != null && filter.noMagasins.Length > 0)
                {
                    listWhere.Add(String.Format(@"article.no_magasin IN ({0})", String.Join(", ", filter.noMagasins)));
                }

                if (filter.noTailles != null && filter.noTailles.Length > 0)
                {
                    listWhere.Add(String.Format(@"article.no_libtaille IN ({0})", String.Join(", ", filter.noTailles)));
                }

                if (filter.noCollections != null && filter.noCollections.Length > 0)
                {
                    listWhere.Add(String.Format(@"critmod.no_collection IN ({0})", String.Join(", ", filter.noCollections)));
                }

                if (filter.noSaisons != null && filter.noSaisons.Length > 0)
                {
                    listWhere.Add(String.Format(@"critmod.no_saison IN ({0})", String.Join(", ", filter.noSaisons)));
                }

                if (filter.noCategories1 != null && filter.noCategories1.Length > 0)
                {
                    listWhere.Add(String.Format(@"modele.no_categorie1 IN ({0})", String.Join(", ", filter.noCategories1)));
                }

                if (filter.noCategories2 != null && filter.noCategories2.Length > 0)
                {
                    listWhere.Add(String.Format(@"modele.no_categorie2 IN ({0})", String.Join(", ", filter.noCategories2)));
                }

                if (filter.noCategories3 != null && filter.noCategories3.Length > 0)
                {
                    listWhere.Add(String.Format(@"modele.no_categorie3 IN ({0})", String.Join(", ", filter.noCategories3)));
                }

                if (filter.noCategories4 != null && filter.noCategories4.Length > 0)
                {
                    listWhere.Add(String.Format(@"modele.no_categorie4 IN ({0})", String.Join(", ", filter.noCategories4)));
                }

                if (filter.noNiveaux1 != null && filter.noNiveaux1.Length > 0)
                {
                    listWhere.Add(String.Format(@"critmod.no_niveau1 IN ({0})", String.Join(", ", filter.noNiveaux1)));
                }

                if (filter.noNiveaux2 != null && filter.noNiveaux2.Length > 0)
                {
                    listWhere.Add(String.Format(@"critmod.no_niveau2 IN ({0})", String.Join(", ", filter.noNiveaux2)));
                }

                if (filter.noNiveaux3 != null && filter.noNiveaux3.Length > 0)
                {
                    listWhere.Add(String.Format(@"critmod.no_niveau3 IN ({0})", String.Join(", ", filter.noNiveaux3)));
                }

                if (filter.noNiveaux4 != null && filter.noNiveaux4.Length > 0)
                {
                    listWhere.Add(String.Format(@"critmod.no_niveau4 IN ({0})", String.Join(", ", filter.noNiveaux4)));
                }

                if (filter.nomsTailles != null && filter.nomsTailles.Length > 0)
                {
                    listWhere.Add(String.Format(@"libtaille.libelle IN ({0})", StringSQL.GenerationINCote(filter.nomsTailles)));
                }

                if (filter.lastModifDate != null)
                {
                    // The u format gives yyyy-MM-dd HH:mm:ssZ text, and only strictly later
                    // timestamps match.
                    listWhere.Add(String.Format(@"GREATEST(critmod.t_lastmaj, modele.t_lastmodif, si_modele.t_lastmodif, si_critmod.t_lastmodif) > '{0}'", filter.lastModifDate.Value.ToString("u")));
                }

                // Each space-separated word adds its own condition, so every word must match. A
                // word is lowercased; a trailing s, then x, then e are stripped; and the stem is
                // added alone and with e, es, s and x. Example: chemises loses s then e, giving
                // stem chemis and the set chemises, chemis, chemise, chemiss, chemisx.
                if (filter.searchTxt != null && filter.searchTxt.Trim() != "")
                {
                    foreach (var s in filter.searchTxt.Split(' '))
                    {
                        var searchMatches = new HashSet<string>();
                        var str = s.Trim().ToLower();
                        // Empty pieces from repeated spaces leave the set empty, so they add no
                        // condition.
                        if (str != "")
                        {
                            searchMatches.Add(str);
                            if (str.EndsWith("s"))
                            {
                                str = str.Substring(0, str.Length - 1);
                            }
                            if (str.EndsWith("x"))
                            {
                                str = str.Substring(0, str.Length - 1);
                            }
                            if (str.EndsWith("e"))
                            {
                                str = str.Substring(0, str.Length - 1);
                            }
                            // A stem emptied by stripping, as for the word s, keeps only the
                            // original word in the set.
                            if (str.Length > 0)
                            {
                                searchMatches.Add(str);
                                searchMatches.Add(str + "e");
                                searchMatches.Add(str + "es");
                                searchMatches.Add(str + "s");
                                searchMatches.Add(str + "x");
                            }
                        }
                        if (searchMatches.Count > 0)
                        {
                            // StringSQL.GenerationINCote produces the quoted list compared against
                            // re_critmod.champ for this one word.
                            listWhere.Add(String.Format(@"critmod.no_critmod IN (SELECT no_critmod FROM re_critmod WHERE champ IN ({0}))", StringSQL.GenerationINCote(searchMatches)));
                        }
                    }
                }
            }

            sbSQL.Append(" WHERE ");
            sbSQL.Append(String.Join(" AND ", listWhere));

            return sbSQL.ToString();
        }
        #endregion
    }
}
