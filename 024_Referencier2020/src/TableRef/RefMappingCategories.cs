/*
 * Holds the context passed to the mapping edit form and defines one screen per mapping type, each
 * a subclass of RefMappage. Each subclass overrides only SetHandledCategorySpecifics, which the
 * base UpdateIU calls before building its query. That override picks the mapping type, which fixes
 * both the joined table and the typemapping filter. It also sets the window title and
 * introduction, prepares the bRef column and names the table used for searching. In each screen
 * the type and the search table carry the same name, so a new screen needs both set together.
 */
using System.Drawing;
using System.Windows.Forms;
using TemplateObjet;
using LoadResources;
using Browse;
using Listes;
using norteRo.Metier.Import;
using IOLicence;
using Filters;
using Parametre;
using AvTextBox;

namespace Referencier2020.TableRef
{
    /// <summary>
    /// One instance per window: the subclass fills TableRecherche, and the base window fills
    /// TypeMapping and No_Referencier before each browse event.
    /// </summary>
    public class DataRef
    {
        public MetierRefMapping.TypeRefMapping TypeMapping;
        /// <summary>
        /// Starts empty and only receives a value through Filtre, so rows handled before any filter
        /// carry an empty configuration number.
        /// </summary>
        public string No_Referencier = "";
        /// <summary>
        /// Holds -1 cast to the enum until SetHandledCategorySpecifics assigns the screen's own
        /// table.
        /// </summary>
        public AvRechFile.table TableRecherche = (AvRechFile.table)(-1);
    }
    #region Catégorie 1
    public class RefCategorie1 : RefMappage
    {
        /// <summary>
        /// Runs on each UpdateIU, before the query strings are built. The Intro uses the name
        /// configured for the first category in the current user's local settings, so the label
        /// follows that setting.
        /// </summary>
        protected override void SetHandledCategorySpecifics()
        {
            this.TypeMapping = MetierRefMapping.TypeRefMapping.CATEGORIE1;
            this.Text = LoadPack.Translate("Mappage des catégories");
            this.Intro = LoadPack.StringFormat("Gérer ici les mappages des catégories '{0}'.", Parametre.CurrentUser.Params.LocalComportement.Categorie1);
            // bRef gets no ChampSQL from the designer or from UpdateIU, unlike the other three
            // columns, so the shown code leaves that column to this call on each screen.
            Browse.AutoFormat.ForceFormat(this.bRef, Browse.FormatHeaderType.NOMANUFACTURE, "c");
            this._DataRef.TableRecherche = AvRechFile.table.CATEGORIE1;
        }
    }
    #endregion
    #region Catégorie 2
    public class RefCategorie2 : RefMappage
    {
        protected override void SetHandledCategorySpecifics()
        {
            // Shares its title with the other category screens; only the Intro, built from the
            // second category name, tells them apart.
            this.TypeMapping = MetierRefMapping.TypeRefMapping.CATEGORIE2;
            this.Text = LoadPack.Translate("Mappage des catégories");
            this.Intro = LoadPack.StringFormat("Gérer ici les mappages des catégories '{0}'.", Parametre.CurrentUser.Params.LocalComportement.Categorie2);
            Browse.AutoFormat.ForceFormat(this.bRef, Browse.FormatHeaderType.CATEGORIE2, "c");
            this._DataRef.TableRecherche = AvRechFile.table.CATEGORIE2;
        }
    }
    #endregion
    #region Catégorie 3
    public class RefCategorie3 : RefMappage
    {
        protected override void SetHandledCategorySpecifics()
        {
            // Unlike the other category screens, this one sets no Intro, so it keeps the empty
            // text from the designer.
            this.TypeMapping = MetierRefMapping.TypeRefMapping.CATEGORIE3;
            this.Text = LoadPack.Translate("Mappage des catégories");
            Browse.AutoFormat.ForceFormat(this.bRef, Browse.FormatHeaderType.NOMUNIVERS, "c");
            this._DataRef.TableRecherche = AvRechFile.table.CATEGORIE3;
        }
    }
    #endregion
    #region Catégorie 4
    public class RefCategorie4 : RefMappage
    {
        protected override void SetHandledCategorySpecifics()
        {
            this.TypeMapping = MetierRefMapping.TypeRefMapping.CATEGORIE4;
            this.Text = LoadPack.Translate("Mappage des catégories");
            this.Intro = LoadPack.StringFormat("Gérer ici les mappages des catégories '{0}'.", Parametre.CurrentUser.Params.LocalComportement.Categorie4);
            Browse.AutoFormat.ForceFormat(this.bRef, Browse.FormatHeaderType.NOMTYPECOMMEDITION, "c");
            this._DataRef.TableRecherche = AvRechFile.table.CATEGORIE4;
        }
    }
    #endregion
    #region Collection
    public class RefCollection : RefMappage
    {
        protected override void SetHandledCategorySpecifics()
        {
            // With COLLECTION the base query joins the COLLECTION table as c on no_COLLECTION and
            // keeps the rows whose r.typemapping equals this value.
            this.TypeMapping = MetierRefMapping.TypeRefMapping.COLLECTION;
            this.Text = LoadPack.Translate("Mappage des collections");
            this.Intro = LoadPack.Translate("Gérer ici les mappages des collections.");
            Browse.AutoFormat.ForceFormat(this.bRef, Browse.FormatHeaderType.COLLECTION, "c");
            this._DataRef.TableRecherche = AvRechFile.table.COLLECTION;
        }
    }
    #endregion
    #region Magasin
    /// <summary>
    /// The base query always aliases the joined table as "c", so the second argument here is
    /// "c", as on every other screen.
    /// </summary>
    public class RefMagasin : RefMappage
    {
        protected override void SetHandledCategorySpecifics()
        {
            this.TypeMapping = MetierRefMapping.TypeRefMapping.MAGASIN;
            this.Text = LoadPack.Translate("Mappage des magasins");
            this.Intro = LoadPack.Translate("Gérer ici les mappages des magasins.");
            Browse.AutoFormat.ForceFormat(this.bRef, Browse.FormatHeaderType.MAG, "c");
            // Passed to the edit form through _DataRef on each create, modify or delete event of
            // the list.
            this._DataRef.TableRecherche = AvRechFile.table.MAGASIN;
        }
    }
    #endregion
    #region Marque
    public class RefMarque : RefMappage
    {
        protected override void SetHandledCategorySpecifics()
        {
            // Translate is used here rather than StringFormat, as the text has no placeholder to
            // fill.
            this.TypeMapping = MetierRefMapping.TypeRefMapping.MARQUE;
            this.Text = LoadPack.Translate("Mappage des marques");
            this.Intro = LoadPack.Translate("Gérer ici les mappages des marques.");
            Browse.AutoFormat.ForceFormat(this.bRef, Browse.FormatHeaderType.MARQUE, "c");
            this._DataRef.TableRecherche = AvRechFile.table.MARQUE;
        }
    }
    #endregion
    #region Pays
    public class RefPays : RefMappage
    {
        protected override void SetHandledCategorySpecifics()
        {
            // Each screen sets TypeMapping first; the other lines here do not depend on it, but
            // UpdateIU reads it right after this method returns.
            this.TypeMapping = MetierRefMapping.TypeRefMapping.PAYS;
            this.Text = LoadPack.Translate("Mappage des pays");
            this.Intro = LoadPack.Translate("Gérer ici les mappages des pays.");
            Browse.AutoFormat.ForceFormat(this.bRef, Browse.FormatHeaderType.PAYS, "c");
            this._DataRef.TableRecherche = AvRechFile.table.PAYS;
        }
    }
    #endregion
    #region Fournisseur
    public class RefFournisseur : RefMappage
    {
        protected override void SetHandledCategorySpecifics()
        {
            // Here the joined table is FOURNISSEUR under alias c, next to the supplier f already
            // reached through param_referencier, so the two aliases stay distinct.
            this.TypeMapping = MetierRefMapping.TypeRefMapping.FOURNISSEUR;
            this.Text = LoadPack.Translate("Mappage des fournisseurs");
            this.Intro = LoadPack.Translate("Gérer ici les mappages des fournisseurs.");
            Browse.AutoFormat.ForceFormat(this.bRef, Browse.FormatHeaderType.FOURNISSEUR, "c");
            this._DataRef.TableRecherche = AvRechFile.table.FOURNISSEUR;
        }
    }
    #endregion
    #region GrilleTaille
    public class RefGrilleTaille : RefMappage
    {
        protected override void SetHandledCategorySpecifics()
        {
            // GRILLETAILLE names both the joined table and its key column no_GRILLETAILLE in the
            // base query.
            this.TypeMapping = MetierRefMapping.TypeRefMapping.GRILLETAILLE;
            this.Text = LoadPack.Translate("Mappage des  grilles de tailles");
            this.Intro = LoadPack.Translate("Gérer ici les mappages des  grilles de tailles.");
            Browse.AutoFormat.ForceFormat(this.bRef, Browse.FormatHeaderType.GRILLETAILLE, "c");
            this._DataRef.TableRecherche = AvRechFile.table.GRILLETAILLE;
        }
    }
    #endregion
    #region RFS
    public class RefRFS : RefMappage
    {
        protected override void SetHandledCategorySpecifics()
        {
            // RFS is used as a table name as it stands, with no_RFS as its key column.
            this.TypeMapping = MetierRefMapping.TypeRefMapping.RFS;
            this.Text = LoadPack.Translate("Mappage des sous-familles");
            this.Intro = LoadPack.Translate("Gérer ici les mappages des sous-familles.");
            Browse.AutoFormat.ForceFormat(this.bRef, Browse.FormatHeaderType.RFS, "c");
            this._DataRef.TableRecherche = AvRechFile.table.RFS;
        }
    }
    #endregion
    #region Saison
    public class RefSaison : RefMappage
    {
        protected override void SetHandledCategorySpecifics()
        {
            // SAISON joins the SAISON table on no_SAISON, and the search table is set to the same
            // name.
            this.TypeMapping = MetierRefMapping.TypeRefMapping.SAISON;
            this.Text = LoadPack.Translate("Mappage des saisons");
            this.Intro = LoadPack.Translate("Gérer ici les mappages des saisons.");
            Browse.AutoFormat.ForceFormat(this.bRef, Browse.FormatHeaderType.SAISON, "c");
            this._DataRef.TableRecherche = AvRechFile.table.SAISON;
        }
    }
    #endregion
    #region Niveau1
    public class RefNiveau1 : RefMappage
    {
        protected override void SetHandledCategorySpecifics()
        {
            // The four level screens share one title and differ by the level name taken from the
            // user's local settings for the intro.
            this.TypeMapping = MetierRefMapping.TypeRefMapping.NIVEAU1;
            this.Text = LoadPack.Translate("Mappage des niveaux");
            this.Intro = LoadPack.StringFormat("Gérer ici les mappages des niveaux '{0}'.", Parametre.CurrentUser.Params.LocalComportement.Niveau1);
            Browse.AutoFormat.ForceFormat(this.bRef, Browse.FormatHeaderType.NIVEAU1, "c");
            this._DataRef.TableRecherche = AvRechFile.table.NIVEAU1;
        }
    }
    #endregion
    #region Niveau2
    public class RefNiveau2 : RefMappage
    {
        protected override void SetHandledCategorySpecifics()
        {
            this.TypeMapping = MetierRefMapping.TypeRefMapping.NIVEAU2;
            this.Text = LoadPack.Translate("Mappage des niveaux");
            this.Intro = LoadPack.StringFormat("Gérer ici les mappages des niveaux '{0}'.", Parametre.CurrentUser.Params.LocalComportement.Niveau2);
            Browse.AutoFormat.ForceFormat(this.bRef, Browse.FormatHeaderType.NIVEAU2, "c");
            this._DataRef.TableRecherche = AvRechFile.table.NIVEAU2;
        }
    }
    #endregion
    #region Niveau3
    public class RefNiveau3 : RefMappage
    {
        protected override void SetHandledCategorySpecifics()
        {
            // Same pattern as the other level screens; only the type, the level name, the header
            // type and the search table change.
            this.TypeMapping = MetierRefMapping.TypeRefMapping.NIVEAU3;
            this.Text = LoadPack.Translate("Mappage des niveaux");
            this.Intro = LoadPack.StringFormat("Gérer ici les mappages des niveaux '{0}'.", Parametre.CurrentUser.Params.LocalComportement.Niveau3);
            Browse.AutoFormat.ForceFormat(this.bRef, Browse.FormatHeaderType.NIVEAU3, "c");
            this._DataRef.TableRecherche = AvRechFile.table.NIVEAU3;
        }
    }
    #endregion
    #region Niveau4
    public class RefNiveau4 : RefMappage
    {
        protected override void SetHandledCategorySpecifics()
        {
            this.TypeMapping = MetierRefMapping.TypeRefMapping.NIVEAU4;
            this.Text = LoadPack.Translate("Mappage des niveaux");
            this.Intro = LoadPack.StringFormat("Gérer ici les mappages des niveaux '{0}'.", Parametre.CurrentUser.Params.LocalComportement.Niveau4);
            Browse.AutoFormat.ForceFormat(this.bRef, Browse.FormatHeaderType.NIVEAU4, "c");
            this._DataRef.TableRecherche = AvRechFile.table.NIVEAU4;
        }
    }
    #endregion
}
