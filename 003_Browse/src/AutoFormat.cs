using System.Text;
using TemplateObjet;
using LoadResources;
using Parametre;
using RepCommon;
using RepGestionSQL;
using System;
using System.Collections.Generic;
using Listes;
using RepCommon.Formats;
using RepDaemon;
using norteRo.Metier.Mouvement;

namespace Browse
{
    /// <summary>
    /// Stateless helper: all members are static and work only on the header passed in and on the
    /// current user's parameters, so the same header can be configured from any browse screen.
    /// </summary>
    public class AutoFormat
    {
        /// <summary>
        /// Applies one format kind to Column. Kinds that read alias[0], alias[1] or further without
        /// first checking alias.Length need that many aliases and throw IndexOutOfRangeException
        /// with fewer; the SQL-field part of those kinds runs only when Column is a
        /// BrowseColumnHeader. Calling this twice on the same header subscribes its Comportement
        /// handler twice, so the handler then runs twice per event.
        /// </summary>
        public static void ForceFormat(BColumnHeader Column, FormatHeaderType HType, params string[] alias)
        {
            // c stays null for any header that is not a BrowseColumnHeader; such headers still get
            // text, casing and procedure, but every ChampSQL assignment below is skipped.
            BrowseColumnHeader c = null;
            if (Column is BrowseColumnHeader)
                c = Column as BrowseColumnHeader;
            // A kind with no case here leaves the header exactly as it was.
            switch (HType)
            {
                case FormatHeaderType.Categorie1:
                    if (c != null)
                    {
                        // Alias rule shared by most kinds below, e.g. no alias gives "categorie1",
                        // "_v" gives "_v.categorie1", and "cat" gives "cat.libelle", reading the
                        // label from a joined category table instead of the raw column. The
                        // emptiness and '_' tests look at the untrimmed alias, only the
                        // concatenation trims it.
                        if (alias.Length == 0 || alias[0].Length == 0)
                            c.ChampSQL = "categorie1";
                        else if (alias[0][0] == '_')
                            c.ChampSQL = alias[0].Trim() + ".categorie1";
                        else
                            c.ChampSQL = alias[0].Trim() + ".libelle";
                    }
                    // Text is set from the user's label here, and PDisplayCategorie1 sets it
                    // again, so the header shows the label current at each Comportement raise.
                    Column.Text = CurrentUser.Params.LocalComportement.Categorie1;
                    // Run once now with EventArgs.Empty so the visibility is right before any
                    // event; the subscription below only covers later changes.
                    PDisplayCategorie1(Column, EventArgs.Empty);
                    Column.Comportement += new EventHandler(PDisplayCategorie1);
                    break;
                // Same pattern as Categorie1 with the categorie2 column, the Categorie2 label and
                // the UCategorie2 visibility setting.
                case FormatHeaderType.Categorie2:
                    if (c != null)
                    {
                        if (alias.Length == 0 || alias[0].Length == 0)
                            c.ChampSQL = "categorie2";
                        else if (alias[0][0] == '_')
                            c.ChampSQL = alias[0].Trim() + ".categorie2";
                        else
                            c.ChampSQL = alias[0].Trim() + ".libelle";
                    }
                    Column.Text = CurrentUser.Params.LocalComportement.Categorie2;
                    PDisplayCategorie2(Column, EventArgs.Empty);
                    Column.Comportement += new EventHandler(PDisplayCategorie2);
                    break;
                // Same pattern as Categorie1 with the categorie3 column, the Categorie3 label and
                // the UCategorie3 visibility setting.
                case FormatHeaderType.Categorie3:
                    if (c != null)
                    {
                        if (alias.Length == 0 || alias[0].Length == 0)
                            c.ChampSQL = "categorie3";
                        else if (alias[0][0] == '_')
                            c.ChampSQL = alias[0].Trim() + ".categorie3";
                        else
                            c.ChampSQL = alias[0].Trim() + ".libelle";
                    }
                    Column.Text = CurrentUser.Params.LocalComportement.Categorie3;
                    PDisplayCategorie3(Column, EventArgs.Empty);
                    Column.Comportement += new EventHandler(PDisplayCategorie3);
                    break;
                // Same pattern as Categorie1 with the categorie4 column, the Categorie4 label and
                // the UCategorie4 visibility setting.
                case FormatHeaderType.Categorie4:
                    if (c != null)
                    {
                        if (alias.Length == 0 || alias[0].Length == 0)
                            c.ChampSQL = "categorie4";
                        else if (alias[0][0] == '_')
                            c.ChampSQL = alias[0].Trim() + ".categorie4";
                        else
                            c.ChampSQL = alias[0].Trim() + ".libelle";
                    }
                    Column.Text = CurrentUser.Params.LocalComportement.Categorie4;
                    PDisplayCategorie4(Column, EventArgs.Empty);
                    Column.Comportement += new EventHandler(PDisplayCategorie4);
                    break;
                // Both alias forms give the same result, e.g. "e" gives "e.code_ent" and "_e"
                // gives "_e.code_ent"; only the bare form differs.
                case FormatHeaderType.Code_Ent:
                    if (c != null)
                    {
                        if (alias.Length == 0 || alias[0].Length == 0)
                            c.ChampSQL = "code_ent";
                        else if (alias[0][0] == '_')
                            c.ChampSQL = alias[0].Trim() + ".code_ent";
                        else
                            c.ChampSQL = alias[0].Trim() + ".code_ent";
                    }
                    // Code kinds share the trimmed code casing and the PCode procedure.
                    Column.FormatChamp = ColumnCasing.VNCodeTrim;
                    Column.procStyle = ProcedureFormatage.PCode;
                    break;
                // Two fields are selected, the first being the sort order, e.g. "t" gives
                // "t.ordre, t.libelle" while "_t" gives "_t.ordre, _t.Taille"; with no alias the
                // result is "ordre, libelle".
                case FormatHeaderType.Taille:
                    if (c != null)
                    {
                        if (alias.Length == 0 || alias[0].Length == 0)
                            c.ChampSQL = "ordre, libelle";
                        else if (alias[0][0] == '_')
                            c.ChampSQL = alias[0].Trim() + ".ordre, " + alias[0].Trim() + ".Taille";
                        else
                            c.ChampSQL = alias[0].Trim() + ".ordre, " + alias[0].Trim() + ".libelle";
                    }
                    // The size casing and PTaille procedure read both selected fields together, so
                    // the two-field form above has to be kept.
                    Column.FormatChamp = ColumnCasing.NTaille;
                    Column.procStyle = ProcedureFormatage.PTaille;
                    break;
                // Same as Code_Ent with the code_ligne column; both alias forms give
                // "alias.code_ligne".
                case FormatHeaderType.Code_Ligne:
                    if (c != null)
                    {
                        if (alias.Length == 0 || alias[0].Length == 0)
                            c.ChampSQL = "code_ligne";
                        else if (alias[0][0] == '_')
                            c.ChampSQL = alias[0].Trim() + ".code_ligne";
                        else
                            c.ChampSQL = alias[0].Trim() + ".code_ligne";
                    }
                    Column.FormatChamp = ColumnCasing.VNCodeTrim;
                    Column.procStyle = ProcedureFormatage.PCode;
                    break;
                // Same as Code_Ent with the no_si_entcdecli column; both alias forms give
                // "alias.no_si_entcdecli".
                case FormatHeaderType.Code_CommandeInternet:
                    if (c != null)
                    {
                        if (alias.Length == 0 || alias[0].Length == 0)
                            c.ChampSQL = "no_si_entcdecli";
                        else if (alias[0][0] == '_')
                            c.ChampSQL = alias[0].Trim() + ".no_si_entcdecli";
                        else
                            c.ChampSQL = alias[0].Trim() + ".no_si_entcdecli";
                    }
                    Column.FormatChamp = ColumnCasing.VNCodeTrim;
                    Column.procStyle = ProcedureFormatage.PCode;
                    break;
                // Needs at least six aliases, passed in order to ChampModele, which builds the
                // whole field list; the alias[5] read throws with fewer, but only when c is not
                // null.
                case FormatHeaderType.ModeleCritmod:
                    if (c != null)
                        c.ChampSQL = ProcedureFormatage.ChampModele(alias[0], alias[1], alias[2], alias[3], alias[4], alias[5]);
                    Column.FormatChamp = ColumnCasing.VNCoderef;
                    Column.procStyle = ProcedureFormatage.PModele;
                    break;
                // Unlike the other kinds, a header that is not a BrowseColumnHeader leaves this
                // case at once, so it gets neither casing nor procedure.
                case FormatHeaderType.CodeFacture:
                    if (c == null)
                        break;
                    // Aliases are not trimmed here, e.g. "f" gives "f.codefsoc, f.annee,
                    // f.codefacture"; the three parts are what the CodeFacture procedure receives.
                    c.ChampSQL = alias[0] + ".codefsoc, " + alias[0] + ".annee, " + alias[0] + ".codefacture";
                    Column.FormatChamp = ColumnCasing.VNCoderef;
                    Column.procStyle = ProcedureFormatage.CodeFacture;
                    break;
                // Criterion label column, e.g. "_c" gives "_c.crit_libelle" and "cr" gives
                // "cr.libelle"; visibility follows the ULibCritere setting.
                case FormatHeaderType.Critere:
                    if (c != null)
                    {
                        if (alias.Length == 0 || alias[0].Length == 0)
                            c.ChampSQL = "crit_libelle";
                        else if (alias[0][0] == '_')
                            c.ChampSQL = alias[0].Trim() + ".crit_libelle";
                        else
                            c.ChampSQL = alias[0].Trim() + ".libelle";
                    }
                    // PDisplayCritere does not touch Text, so the translated title set below stays
                    // after every Comportement raise.
                    PDisplayCritere(Column, EventArgs.Empty);
                    Column.Comportement += new EventHandler(PDisplayCritere);
                    Column.FormatChamp = ColumnCasing.VNCoderefValue;
                    Column.Text = LoadPack.Translate("Libellés critères");
                    break;
                // Needs alias[0] whenever c is set; the field is always "alias.etat", with no bare
                // form.
                case FormatHeaderType.EtatCdeInternet:
                    if (c != null)
                        c.ChampSQL = alias[0].Trim() + ".etat";
                    Column.FormatChamp = ColumnCasing.VNCoderef;
                    // A non-empty tooltip gets a trailing line break; nothing else is added to it
                    // in this case.
                    if (Column.InfoToolTip.Length != 0)
                        Column.InfoToolTip += "\n";
                    break;
                // Family code and label, e.g. "f" or "_f" both give "f.code_rf, f.libelle" style
                // pairs; PFamille shows the pair together.
                case FormatHeaderType.Famille:
                    if (c != null)
                    {
                        if (alias.Length == 0 || alias[0].Length == 0)
                            c.ChampSQL = "code_rf, libelle";
                        else if (alias[0][0] == '_')
                            c.ChampSQL = alias[0].Trim() + ".code_rf, " + alias[0].Trim() + ".libelle";
                        else
                            c.ChampSQL = alias[0].Trim() + ".code_rf, " + alias[0].Trim() + ".libelle";
                    }
                    Column.Text = LoadPack.Translate("Familles");
                    Column.FormatChamp = ColumnCasing.VNCoderef;
                    Column.procStyle = ProcedureFormatage.PFamille;
                    break;
                // Payment label; every alias form reads the libelle column, e.g. "r" gives
                // "r.libelle".
                case FormatHeaderType.LibelleReglement:
                    if (c != null)
                    {
                        if (alias.Length == 0 || alias[0].Length == 0)
                            c.ChampSQL = "libelle";
                        else if (alias[0][0] == '_')
                            c.ChampSQL = alias[0].Trim() + ".libelle";
                        else
                            c.ChampSQL = alias[0].Trim() + ".libelle";
                    }
                    Column.FormatChamp = ColumnCasing.VNCoderef;
                    Column.procStyle = ProcedureFormatage.PLibReglement;
                    break;
                // Short payment label; every alias form reads libellecourt and uses the same
                // PLibReglement procedure as the long label.
                case FormatHeaderType.LibelleCourtReglement:
                    if (c != null)
                    {
                        if (alias.Length == 0 || alias[0].Length == 0)
                            c.ChampSQL = "libellecourt";
                        else if (alias[0][0] == '_')
                            c.ChampSQL = alias[0].Trim() + ".libellecourt";
                        else
                            c.ChampSQL = alias[0].Trim() + ".libellecourt";
                    }
                    Column.FormatChamp = ColumnCasing.VNCoderef;
                    Column.procStyle = ProcedureFormatage.PLibReglement;
                    break;
                // ChampSqlMagasin receives the whole alias array, so how many aliases it needs is
                // decided there.
                case FormatHeaderType.Magasin:
                    if (c != null)
                    {
                        c.ChampSQL = ProcedureFormatage.ChampSqlMagasin(alias);
                        // This casing is always replaced by the switch below, which runs whether
                        // or not c is set.
                        Column.FormatChamp = ColumnCasing.NTaille;
                    }
                    // The user's store display type is read as an integer setting and cast to the
                    // enum; each named type listed next shows a label with a forced code, and any
                    // other value falls back to the size casing.
                    RepCommon.Formats.TypeMagasin urMagasin = (RepCommon.Formats.TypeMagasin)Parametre.CurrentUser.Params.LocalComportement.TypeMagasin;
                    switch (urMagasin)
                    {
                        case RepCommon.Formats.TypeMagasin.Numerique:
                        case RepCommon.Formats.TypeMagasin.Initiale:
                        case RepCommon.Formats.TypeMagasin.Caractere:
                        case RepCommon.Formats.TypeMagasin.Nom:
                        case RepCommon.Formats.TypeMagasin.Description:
                            Column.FormatChamp = ColumnCasing.VNLabelForcageCode;
                            break;
                        default:
                            Column.FormatChamp = ColumnCasing.NTaille;
                            break;
                    }
                    Column.procStyle = ProcedureFormatage.PMagasin;
                    Column.Text = LoadPack.Translate("Magasins");
                    // Outside design mode the column is hidden when the current licence allows
                    // fewer than two stores, e.g. Magasins = 1 sets NonVisible; at 2 or more, or
                    // in design mode, this step leaves visibility alone.
                    if (!Parametre.Params.DesignMode && LienSGBDM.SGBDM.Replicateur.CurrentLicence.Magasins < 2)
                        Column.NonVisible = true;
                    break;
                // ChampSqlMembre receives the whole alias array, so its alias rules are its own.
                case FormatHeaderType.Membre:
                    if (c != null)
                    {
                        c.ChampSQL = ProcedureFormatage.ChampSqlMembre(alias);
                    }
                    TypeMembre utMembre = (TypeMembre)Parametre.CurrentUser.Params.LocalComportement.TypeMembre;
                    // Only the Identifiant and MembreReference display types change the casing;
                    // every other value keeps whatever FormatChamp the header already had.
                    switch (utMembre)
                    {
                        case TypeMembre.Identifiant:
                        case TypeMembre.MembreReference:
                            Column.FormatChamp = ColumnCasing.VNCoderef;
                            break;
                    }
                    Column.procStyle = ProcedureFormatage.PMembre;
                    break;
                // Model label column, e.g. "_m" gives "_m.mod_libelle" and "m" gives "m.libelle";
                // visibility follows ULibModeles.
                case FormatHeaderType.Modele:
                    if (c != null)
                    {
                        if (alias.Length == 0 || alias[0].Length == 0)
                            c.ChampSQL = "mod_libelle";
                        else if (alias[0][0] == '_')
                            c.ChampSQL = alias[0].Trim() + ".mod_libelle";
                        else
                            c.ChampSQL = alias[0].Trim() + ".libelle";
                    }
                    PDisplayModele(Column, EventArgs.Empty);
                    Column.Comportement += new EventHandler(PDisplayModele);
                    Column.FormatChamp = ColumnCasing.VNCoderefValue;
                    Column.Text = LoadPack.Translate("Libellés modèles");
                    break;
                // Needs alias[0] whenever c is set; the field is always "alias.libelle".
                case FormatHeaderType.Grille_tailles:
                    if (c != null)
                        c.ChampSQL = alias[0].Trim() + ".libelle";
                    Column.FormatChamp = ColumnCasing.VNCoderefValue;
                    Column.Text = LoadPack.Translate("Libellés des grilles de tailles");
                    break;
                // The single-alias test comes before the '_' test, so "_a" alone gives
                // "_a.coderef". With two or more aliases the SQL function coderef combines two
                // columns: "_a","_b" gives "coderef(_a.coderef, _b.ccoderef)" and "a","b" gives
                // "coderef(a.coderef, b.coderef)".
                case FormatHeaderType.Code_Rf:
                    if (c != null)
                    {
                        if (alias.Length == 0 || alias[0].Length == 0)
                            c.ChampSQL = "coderef";
                        else if (alias.Length == 1)
                            c.ChampSQL = alias[0].Trim() + ".coderef";
                        else if (alias[0][0] == '_')
                            c.ChampSQL = "coderef(" + alias[0].Trim() + ".coderef, " + alias[1].Trim() + ".ccoderef)";
                        else
                            c.ChampSQL = "coderef(" + alias[0].Trim() + ".coderef, " + alias[1].Trim() + ".coderef)";
                    }
                    Column.FormatChamp = ColumnCasing.Default;
                    Column.Text = LoadPack.Translate("Code de référence");
                    // The width is set before Cacher, so it is the width the column has once shown
                    // again.
                    Column.Width = 90;
                    Column.Cacher();
                    break;
                // Model code; every alias form reads code_modele, shown as a number.
                case FormatHeaderType.Code_Modele:
                    if (c != null)
                    {
                        if (alias.Length == 0 || alias[0].Length == 0)
                            c.ChampSQL = "code_modele";
                        else if (alias[0][0] == '_')
                            c.ChampSQL = alias[0].Trim() + ".code_modele";
                        else
                            c.ChampSQL = alias[0].Trim() + ".code_modele";
                    }
                    Column.FormatChamp = ColumnCasing.Numeric;
                    Column.Text = LoadPack.Translate("Modèles");
                    break;
                // The unprefixed form needs five aliases, model table then the four level tables,
                // e.g. "m","n1","n2","n3","n4" gives "m.code_modele, n1.libelle, n2.libelle,
                // n3.libelle, n4.libelle". The cast passes the array as the format arguments;
                // fewer than five makes string.Format throw FormatException. "_v" alone reads all
                // five columns from _v.
                case FormatHeaderType.ModeleCriteres:
                    if (c != null)
                    {
                        if (alias.Length == 0 || alias[0].Length == 0)
                            c.ChampSQL = "code_modele, niveau1, niveau2, niveau3, niveau4";
                        else if (alias[0][0] == '_')
                            c.ChampSQL = string.Format("{0}.code_modele, {0}.niveau1, {0}.niveau2, {0}.niveau3, {0}.niveau4", alias[0]);
                        else
                            c.ChampSQL = string.Format("{0}.code_modele, {1}.libelle, {2}.libelle, {3}.libelle, {4}.libelle", (object[])alias);
                    }
                    Column.FormatChamp = ColumnCasing.VNCoderef;
                    Column.procStyle = ProcedureFormatage.PCritere;
                    Column.Text = LoadPack.Translate("Modèles et critères");
                    // The level and property columns are only built when the header is already in
                    // a list view and is a BrowseColumnHeader; otherwise the column is formatted
                    // alone.
                    if (Column.ListView != null && c != null)
                    {
                        var headerN1 = new BrowseColumnHeader();
                        var headerN2 = new BrowseColumnHeader();
                        var headerN3 = new BrowseColumnHeader();
                        var headerN4 = new BrowseColumnHeader();
                        // ContextData keeps the four level headers in order, level 1 first, so
                        // other code can reach them from the main column.
                        Column.ContextData = new BrowseColumnHeader[] { headerN1, headerN2, headerN3, headerN4 };
                        // The headers are added to the list before ForceFormat runs on them, so
                        // they already belong to the view when their level handlers are
                        // subscribed.
                        Column.ListView.Columns.Add(headerN1);
                        Column.ListView.Columns.Add(headerN2);
                        Column.ListView.Columns.Add(headerN3);
                        Column.ListView.Columns.Add(headerN4);
                        // Each level gets "" when there is no alias, the same '_' alias when
                        // prefixed (giving e.g. "_v.niveau1"), and otherwise its own table alias
                        // (alias[1] through alias[4], giving e.g. "n1.libelle"). The Niveau kinds
                        // then set the label and subscribe their visibility handlers.
                        AutoFormat.ForceFormat(headerN1, FormatHeaderType.Niveau1, alias.Length == 0 || alias[0].Length == 0 ? "" : alias[0][0] == '_' ? alias[0] : alias[1]);
                        AutoFormat.ForceFormat(headerN2, FormatHeaderType.Niveau2, alias.Length == 0 || alias[0].Length == 0 ? "" : alias[0][0] == '_' ? alias[0] : alias[2]);
                        AutoFormat.ForceFormat(headerN3, FormatHeaderType.Niveau3, alias.Length == 0 || alias[0].Length == 0 ? "" : alias[0][0] == '_' ? alias[0] : alias[3]);
                        AutoFormat.ForceFormat(headerN4, FormatHeaderType.Niveau4, alias.Length == 0 || alias[0].Length == 0 ? "" : alias[0][0] == '_' ? alias[0] : alias[4]);
                        // The levels take the four positions right after the main column, e.g. a
                        // main column at PosIndex 3 puts them at 4, 5, 6 and 7.
                        headerN1.PosIndex = Column.PosIndex + 1;
                        headerN2.PosIndex = Column.PosIndex + 2;
                        headerN3.PosIndex = Column.PosIndex + 3;
                        headerN4.PosIndex = Column.PosIndex + 4;
                        headerN1.Width = 40;
                        headerN2.Width = 40;
                        headerN3.Width = 40;
                        headerN4.Width = 40;
                        // All four start hidden even though the Niveau handlers have just applied
                        // their visibility settings.
                        headerN1.Cacher();
                        headerN2.Cacher();
                        headerN3.Cacher();
                        headerN4.Cacher();
                        // Answers a context request with five entries. The first is the main
                        // column's PosIndex + 1 when it is not hidden; the others are a level's
                        // PosIndex + 1 when that level is hidden. Zero means no entry, and the + 1
                        // keeps a column at PosIndex 0 from reading as zero. With the main column
                        // at 3, shown, and all levels hidden, the array is {4, 5, 6, 7, 8}.
                        Column.EvContextAffichage += delegate (object sender, ContextEventArgs e)
                        {
                            e.ContextAffichage = new int[5]
                            {
                            Column.IsCacher() ? 0 : Column.PosIndex + 1,
                            headerN1.IsCacher() ? headerN1.PosIndex + 1 : 0,
                            headerN2.IsCacher() ? headerN2.PosIndex + 1 : 0,
                            headerN3.IsCacher() ? headerN3.PosIndex + 1 : 0,
                            headerN4.IsCacher() ? headerN4.PosIndex + 1 : 0
                            };
                        };
                        // Model properties use slots 1 to 60 and criterion properties slots 1 to
                        // 40; a slot is considered only when its boolean parameter, e.g.
                        // "ParamsModBrowsePropriete7", is true. Columns are added in slot order,
                        // all model slots first.
                        var UserParams = Parametre.CurrentUser.Params;
                        for (int i = 1; i <= 60; i++)
                        {
                            if (UserParams.GetBool("ParamsModBrowsePropriete" + i))
                                addPropriete(UserParams, Column, alias, true, i);
                        }
                        for (int i = 1; i <= 40; i++)
                        {
                            if (UserParams.GetBool("ParamsCritBrowsePropriete" + i))
                                addPropriete(UserParams, Column, alias, false, i);
                        }
                    }
                    break;
                // Needs four aliases whenever c is set, one per criterion table; the fields are
                // joined with bare commas, e.g. "a.libelle,b.libelle,c.libelle,d.libelle".
                case FormatHeaderType.Criteres:
                    if (c != null)
                        c.ChampSQL = alias[0].Trim() + ".libelle," + alias[1].Trim() + ".libelle," + alias[2].Trim() + ".libelle," + alias[3].Trim() + ".libelle";
                    Column.FormatChamp = ColumnCasing.VNCoderef;
                    Column.procStyle = ProcedureFormatage.PCritere;
                    Column.Text = LoadPack.Translate("Critères");
                    break;
                case FormatHeaderType.SymboleMonnaies:
                    if (c != null)
                    {
                        // Every branch appends to the existing ChampSQL, so the price field must
                        // already be set before this kind is applied.
                        if (alias.Length == 0 || alias[0].Length == 0)
                            c.ChampSQL += ", symbole";
                        else if (alias[0][0] == '_')
                            c.ChampSQL += string.Format(", {0}.symbole", alias[0].Trim());
                        else
                            c.ChampSQL += string.Format(", {0}.symbole", alias[0].Trim());
                    }
                    // The price casing and PPrix read the price and the appended symbol as a pair.
                    Column.FormatChamp = ColumnCasing.NPrix;
                    Column.procStyle = ProcedureFormatage.PPrix;
                    break;
                // Weighted average with alias[0] as the value expression and alias[1] as the
                // weight, nulls counted as 0 and the division done by SDIV, e.g. values 10 and 20
                // with weights 1 and 3 give (10 + 60) / 4 = 17.5. Both strings are used untrimmed
                // and must be complete SQL expressions.
                case FormatHeaderType.MoyPonderee:
                    if (c != null)
                        c.ChampSQL = "SDIV(SUM(COALESCE(" + alias[1] + ",0)*COALESCE(" + alias[0] + ",0)),SUM(COALESCE(" + alias[1] + ",0)))";
                    Column.FormatChamp = ColumnCasing.Percentage;
                    break;
                // Nulls become 0 in SQL; a '_' alias is handled like any other, e.g. "_d" gives
                // "COALESCE(_d.n_debit, 0)".
                case FormatHeaderType.N_Debit:
                    if (c != null)
                    {
                        if (alias.Length == 0 || alias[0].Length == 0)
                            c.ChampSQL = "COALESCE(n_debit,0)";
                        else
                            c.ChampSQL = "COALESCE(" + alias[0].Trim() + ".n_debit, 0)";
                    }
                    Column.FormatChamp = ColumnCasing.VNCodeTrim;
                    Column.procStyle = ProcedureFormatage.PCode;
                    break;
                // Level kinds are also applied to the companion columns built for ModeleCriteres;
                // "_v" gives "_v.niveau1" and "n1" gives "n1.libelle". Label and visibility follow
                // Niveau1 and UNiveau1.
                case FormatHeaderType.Niveau1:
                    if (c != null)
                    {
                        if (alias.Length == 0 || alias[0].Length == 0)
                            c.ChampSQL = "niveau1";
                        else if (alias[0][0] == '_')
                            c.ChampSQL = alias[0].Trim() + ".niveau1";
                        else
                            c.ChampSQL = alias[0].Trim() + ".libelle";
                    }
                    Column.Text = CurrentUser.Params.LocalComportement.Niveau1;
                    PDisplayNiveau1(Column, EventArgs.Empty);
                    Column.Comportement += new EventHandler(PDisplayNiveau1);
                    break;
                // Same pattern as Niveau1 with niveau2, the Niveau2 label and the UNiveau2
                // setting.
                case FormatHeaderType.Niveau2:
                    if (c != null)
                    {
                        if (alias.Length == 0 || alias[0].Length == 0)
                            c.ChampSQL = "niveau2";
                        else if (alias[0][0] == '_')
                            c.ChampSQL = alias[0].Trim() + ".niveau2";
                        else
                            c.ChampSQL = alias[0].Trim() + ".libelle";
                    }
                    Column.Text = CurrentUser.Params.LocalComportement.Niveau2;
                    PDisplayNiveau2(Column, EventArgs.Empty);
                    Column.Comportement += new EventHandler(PDisplayNiveau2);
                    break;
                // Same pattern as Niveau1 with niveau3, the Niveau3 label and the UNiveau3
                // setting.
                case FormatHeaderType.Niveau3:
                    if (c != null)
                    {
                        if (alias.Length == 0 || alias[0].Length == 0)
                            c.ChampSQL = "niveau3";
                        else if (alias[0][0] == '_')
                            c.ChampSQL = alias[0].Trim() + ".niveau3";
                        else
                            c.ChampSQL = alias[0].Trim() + ".libelle";
                    }
                    Column.Text = CurrentUser.Params.LocalComportement.Niveau3;
                    PDisplayNiveau3(Column, EventArgs.Empty);
                    Column.Comportement += new EventHandler(PDisplayNiveau3);
                    break;
                // Same pattern as Niveau1 with niveau4, the Niveau4 label and the UNiveau4
                // setting.
                case FormatHeaderType.Niveau4:
                    if (c != null)
                    {
                        if (alias.Length == 0 || alias[0].Length == 0)
                            c.ChampSQL = "niveau4";
                        else if (alias[0][0] == '_')
                            c.ChampSQL = alias[0].Trim() + ".niveau4";
                        else
                            c.ChampSQL = alias[0].Trim() + ".libelle";
                    }
                    Column.Text = CurrentUser.Params.LocalComportement.Niveau4;
                    PDisplayNiveau4(Column, EventArgs.Empty);
                    Column.Comportement += new EventHandler(PDisplayNiveau4);
                    break;
                // Needs alias[0] whenever c is set; this is the one kind whose procedure comes
                // from MetierMvt instead of ProcedureFormatage.
                case FormatHeaderType.UTypeMvt:
                    if (c != null)
                        c.ChampSQL = alias[0].Trim() + ".soustype";
                    Column.FormatChamp = ColumnCasing.VNCoderef;
                    Column.procStyle = MetierMvt.PSousType;
                    break;
                // Country and province pair; every alias, with or without '_', gives e.g.
                // "p.pays,p.province".
                case FormatHeaderType.Pays:
                    if (c != null)
                    {
                        if (alias.Length == 0 || alias[0].Length == 0)
                            c.ChampSQL = "pays, province";
                        else
                            c.ChampSQL = alias[0].Trim() + ".pays," + alias[0].Trim() + ".province";
                    }
                    Column.FormatChamp = ColumnCasing.VNCoderef;
                    Column.procStyle = ProcedureFormatage.PPays;
                    Column.Text = LoadPack.Translate("Pays");
                    break;
                // ChampSQL is left as set by the caller; only casing and procedure change.
                case FormatHeaderType.Prix:
                    Column.FormatChamp = ColumnCasing.VNCodeTrim;
                    Column.procStyle = ProcedureFormatage.PPrix;
                    break;
                // Department code and label pair, e.g. "r" gives "r.code_rayon, r.libelle"; the
                // '_' prefix is not treated specially.
                case FormatHeaderType.Rayon:
                    if (c != null)
                    {
                        if (alias.Length == 0 || alias[0].Length == 0)
                            c.ChampSQL = "code_rayon, libelle";
                        else
                            c.ChampSQL = alias[0].Trim() + ".code_rayon, " + alias[0].Trim() + ".libelle";
                    }
                    Column.Text = LoadPack.Translate("Rayons");
                    Column.FormatChamp = ColumnCasing.VNCoderef;
                    Column.procStyle = ProcedureFormatage.PRayon;
                    break;
                // Season column, e.g. "_s" gives "_s.saison" and "s" gives "s.libelle"; casing and
                // procedure are left as they were.
                case FormatHeaderType.Saison:
                    if (c != null)
                    {
                        if (alias.Length == 0 || alias[0].Length == 0)
                            c.ChampSQL = "saison";
                        else if (alias[0][0] == '_')
                            c.ChampSQL = alias[0].Trim() + ".saison";
                        else
                            c.ChampSQL = alias[0].Trim() + ".libelle";
                    }
                    Column.Text = LoadPack.Translate("Saisons");
                    break;
                // Collection label column, e.g. "_c" gives "_c.col_libelle" and "c" gives
                // "c.libelle"; casing and procedure are left as they were.
                case FormatHeaderType.Collection:
                    if (c != null)
                    {
                        if (alias.Length == 0 || alias[0].Length == 0)
                            c.ChampSQL = "col_libelle";
                        else if (alias[0][0] == '_')
                            c.ChampSQL = alias[0].Trim() + ".col_libelle";
                        else
                            c.ChampSQL = alias[0].Trim() + ".libelle";
                    }
                    Column.Text = LoadPack.Translate("Collections");
                    break;
                // Brand name column, e.g. "_b" gives "_b.marque_nom" and "b" gives "b.nom".
                case FormatHeaderType.Marque:
                    if (c != null)
                    {
                        if (alias.Length == 0 || alias[0].Length == 0)
                            c.ChampSQL = "marque_nom";
                        else if (alias[0][0] == '_')
                            c.ChampSQL = alias[0].Trim() + ".marque_nom";
                        else
                            c.ChampSQL = alias[0].Trim() + ".nom";
                    }
                    Column.FormatChamp = ColumnCasing.VNCoderef;
                    Column.procStyle = ProcedureFormatage.PMarque;
                    Column.Text = LoadPack.Translate("Marques");
                    break;
                // Supplier name column built like Marque and shown with the same PMarque
                // procedure; "f" gives "f.nom".
                case FormatHeaderType.Fournisseur:
                    if (c != null)
                    {
                        if (alias.Length == 0 || alias[0].Length == 0)
                            c.ChampSQL = "Fournisseur_nom";
                        else if (alias[0][0] == '_')
                            c.ChampSQL = alias[0].Trim() + ".Fournisseur_nom";
                        else
                            c.ChampSQL = alias[0].Trim() + ".nom";
                    }
                    Column.FormatChamp = ColumnCasing.VNCoderef;
                    Column.procStyle = ProcedureFormatage.PMarque;
                    Column.Text = LoadPack.Translate("Fournisseur");
                    break;
                // Needs alias[0] whenever c is set. The tooltip gets one line per description of
                // the Sexe enum, after a line break when it already had text.
                case FormatHeaderType.Sexe:
                    if (c != null)
                        c.ChampSQL = alias[0].Trim() + ".sexe";
                    Column.FormatChamp = ColumnCasing.VNCoderef;
                    Column.procStyle = ProcedureFormatage.PSexe;
                    if (Column.InfoToolTip.Length != 0)
                        Column.InfoToolTip += "\n";
                    foreach (string description in EnumDescription.ReturnDescriptions(typeof(TemplateObjet.Sexe)))
                        Column.InfoToolTip += description + "\n";
                    break;
                // Subfamily code and label pair; "_s" gives "_s.code_rfs,_s.rfs_libelle" and "s"
                // gives "s.code_rfs,s.libelle". Visibility follows USous_Famille.
                case FormatHeaderType.Sous_famille:
                    if (c != null)
                    {
                        if (alias.Length == 0 || alias[0].Length == 0)
                            c.ChampSQL = "code_rfs, rfs_libelle";
                        else if (alias[0][0] == '_')
                            c.ChampSQL = alias[0].Trim() + ".code_rfs," + alias[0].Trim() + ".rfs_libelle";
                        else
                            c.ChampSQL = alias[0].Trim() + ".code_rfs," + alias[0].Trim() + ".libelle";
                    }
                    Column.FormatChamp = ColumnCasing.VNCoderef;
                    Column.procStyle = ProcedureFormatage.PSousFamille;
                    Column.Text = LoadPack.Translate("Sous-familles");
                    PDisplayRFS(Column, EventArgs.Empty);
                    Column.Comportement += new EventHandler(PDisplayRFS);
                    break;
                // Same as Sous_famille, same title, procedure and visibility handler, except that
                // an unprefixed alias reads t_coderef and libelle, e.g. "k" gives
                // "k.t_coderef,k.libelle".
                case FormatHeaderType.Classification:
                    if (c != null)
                    {
                        if (alias.Length == 0 || alias[0].Length == 0)
                            c.ChampSQL = "code_rfs, rfs_libelle";
                        else if (alias[0][0] == '_')
                            c.ChampSQL = alias[0].Trim() + ".code_rfs," + alias[0].Trim() + ".rfs_libelle";
                        else
                            c.ChampSQL = alias[0].Trim() + ".t_coderef," + alias[0].Trim() + ".libelle";
                    }
                    Column.FormatChamp = ColumnCasing.VNCoderef;
                    Column.procStyle = ProcedureFormatage.PSousFamille;
                    Column.Text = LoadPack.Translate("Sous-familles");
                    PDisplayRFS(Column, EventArgs.Empty);
                    Column.Comportement += new EventHandler(PDisplayRFS);
                    break;
                // Price A with its currency symbol; any non-empty alias form needs two aliases,
                // alias[0] for the price table and alias[1] for the symbol table, e.g. "p","m"
                // gives "p.pva, m.t_symbole". With only one, the alias[1] read throws.
                case FormatHeaderType.TarificationA:
                    if (c != null)
                    {
                        if (alias.Length == 0 || alias[0].Length == 0)
                            c.ChampSQL = "pva, t_symbole";
                        else if (alias[0][0] == '_')
                            c.ChampSQL = alias[0].Trim() + ".pva" + string.Format(", {0}.t_symbole", alias[1].Trim());
                        else
                            c.ChampSQL = alias[0].Trim() + ".pva" + string.Format(", {0}.t_symbole", alias[1].Trim());
                    }
                    // Label and visibility come from the TarificationA and UTarificationA
                    // settings; the handler reapplies only the visibility, so a renamed label
                    // shows only when the column is formatted again.
                    Column.Text = CurrentUser.Params.LocalComportement.TarificationA;
                    PDisplayTarificationA(Column, EventArgs.Empty);
                    Column.Comportement += new EventHandler(PDisplayTarificationA);
                    Column.FormatChamp = ColumnCasing.VNCodeTrim;
                    Column.procStyle = ProcedureFormatage.PPrix;
                    break;
                // Same as TarificationA with the pvb column and the B settings.
                case FormatHeaderType.TarificationB:
                    if (c != null)
                    {
                        if (alias.Length == 0 || alias[0].Length == 0)
                            c.ChampSQL = "pvb, t_symbole";
                        else if (alias[0][0] == '_')
                            c.ChampSQL = alias[0].Trim() + ".pvb" + string.Format(", {0}.t_symbole", alias[1].Trim());
                        else
                            c.ChampSQL = alias[0].Trim() + ".pvb" + string.Format(", {0}.t_symbole", alias[1].Trim());
                    }
                    Column.Text = CurrentUser.Params.LocalComportement.TarificationB;
                    PDisplayTarificationB(Column, EventArgs.Empty);
                    Column.Comportement += new EventHandler(PDisplayTarificationB);
                    Column.FormatChamp = ColumnCasing.VNCodeTrim;
                    Column.procStyle = ProcedureFormatage.PPrix;
                    break;
                // Same as TarificationA with the pvc column and the C settings.
                case FormatHeaderType.TarificationC:
                    if (c != null)
                    {
                        if (alias.Length == 0 || alias[0].Length == 0)
                            c.ChampSQL = "pvc, t_symbole";
                        else if (alias[0][0] == '_')
                            c.ChampSQL = alias[0].Trim() + ".pvc" + string.Format(", {0}.t_symbole", alias[1].Trim());
                        else
                            c.ChampSQL = alias[0].Trim() + ".pvc" + string.Format(", {0}.t_symbole", alias[1].Trim());
                    }
                    Column.Text = CurrentUser.Params.LocalComportement.TarificationC;
                    PDisplayTarificationC(Column, EventArgs.Empty);
                    Column.Comportement += new EventHandler(PDisplayTarificationC);
                    Column.FormatChamp = ColumnCasing.VNCodeTrim;
                    Column.procStyle = ProcedureFormatage.PPrix;
                    break;
                // Same as TarificationA with the pvd column and the D settings.
                case FormatHeaderType.TarificationD:
                    if (c != null)
                    {
                        if (alias.Length == 0 || alias[0].Length == 0)
                            c.ChampSQL = "pvd, t_symbole";
                        else if (alias[0][0] == '_')
                            c.ChampSQL = alias[0].Trim() + ".pvd" + string.Format(", {0}.t_symbole", alias[1].Trim());
                        else
                            c.ChampSQL = alias[0].Trim() + ".pvd" + string.Format(", {0}.t_symbole", alias[1].Trim());
                    }
                    Column.Text = CurrentUser.Params.LocalComportement.TarificationD;
                    PDisplayTarificationD(Column, EventArgs.Empty);
                    Column.Comportement += new EventHandler(PDisplayTarificationD);
                    Column.FormatChamp = ColumnCasing.VNCodeTrim;
                    Column.procStyle = ProcedureFormatage.PPrix;
                    break;
                // Same as TarificationA with the pve column and the E settings.
                case FormatHeaderType.TarificationE:
                    if (c != null)
                    {
                        if (alias.Length == 0 || alias[0].Length == 0)
                            c.ChampSQL = "pve, t_symbole";
                        else if (alias[0][0] == '_')
                            c.ChampSQL = alias[0].Trim() + ".pve" + string.Format(", {0}.t_symbole", alias[1].Trim());
                        else
                            c.ChampSQL = alias[0].Trim() + ".pve" + string.Format(", {0}.t_symbole", alias[1].Trim());
                    }
                    Column.Text = CurrentUser.Params.LocalComportement.TarificationE;
                    PDisplayTarificationE(Column, EventArgs.Empty);
                    Column.Comportement += new EventHandler(PDisplayTarificationE);
                    Column.FormatChamp = ColumnCasing.VNCodeTrim;
                    Column.procStyle = ProcedureFormatage.PPrix;
                    break;
                // Same as TarificationA with the pvf column and the F settings.
                case FormatHeaderType.TarificationF:
                    if (c != null)
                    {
                        if (alias.Length == 0 || alias[0].Length == 0)
                            c.ChampSQL = "pvf, t_symbole";
                        else if (alias[0][0] == '_')
                            c.ChampSQL = alias[0].Trim() + ".pvf" + string.Format(", {0}.t_symbole", alias[1].Trim());
                        else
                            c.ChampSQL = alias[0].Trim() + ".pvf" + string.Format(", {0}.t_symbole", alias[1].Trim());
                    }
                    Column.Text = CurrentUser.Params.LocalComportement.TarificationF;
                    PDisplayTarificationF(Column, EventArgs.Empty);
                    Column.Comportement += new EventHandler(PDisplayTarificationF);
                    Column.FormatChamp = ColumnCasing.VNCodeTrim;
                    Column.procStyle = ProcedureFormatage.PPrix;
                    break;
                // The phone and fax kinds each need alias[0] whenever c is set and read one column
                // of that table, all shown through PTelephone.
                case FormatHeaderType.Telephone1:
                    if (c != null)
                        c.ChampSQL = alias[0].Trim() + ".tel1";
                    Column.FormatChamp = ColumnCasing.VNCoderef;
                    Column.procStyle = ProcedureFormatage.PTelephone;
                    break;
                case FormatHeaderType.Telephone2:
                    if (c != null)
                        c.ChampSQL = alias[0].Trim() + ".tel2";
                    Column.FormatChamp = ColumnCasing.VNCoderef;
                    Column.procStyle = ProcedureFormatage.PTelephone;
                    break;
                case FormatHeaderType.Telephone3:
                    if (c != null)
                        c.ChampSQL = alias[0].Trim() + ".tel3";
                    Column.FormatChamp = ColumnCasing.VNCoderef;
                    Column.procStyle = ProcedureFormatage.PTelephone;
                    break;
                case FormatHeaderType.Fax:
                    if (c != null)
                        c.ChampSQL = alias[0].Trim() + ".fax";
                    Column.FormatChamp = ColumnCasing.VNCoderef;
                    Column.procStyle = ProcedureFormatage.PTelephone;
                    break;
                // Theme column, e.g. "_t" gives "_t.theme" and "t" gives "t.libelle"; casing and
                // procedure are left as they were.
                case FormatHeaderType.Theme:
                    if (c != null)
                    {
                        if (alias.Length == 0 || alias[0].Length == 0)
                            c.ChampSQL = "theme";
                        else if (alias[0][0] == '_')
                            c.ChampSQL = alias[0].Trim() + ".theme";
                        else
                            c.ChampSQL = alias[0].Trim() + ".libelle";
                    }
                    Column.Text = LoadPack.Translate("Thèmes");
                    break;
                // Needs alias[0] whenever c is set; the tooltip lists every TypeCde description,
                // one per line, so the codes shown in the column can be read.
                case FormatHeaderType.TypeCde:
                    if (c != null)
                        c.ChampSQL = alias[0].Trim() + ".flag_type";
                    Column.FormatChamp = ColumnCasing.VNCoderef;
                    Column.procStyle = ProcedureFormatage.PTypeCde;
                    if (Column.InfoToolTip.Length != 0)
                        Column.InfoToolTip += "\n";
                    foreach (string description in EnumDescription.ReturnDescriptions(typeof(RepCommon.TypeCde)))
                        Column.InfoToolTip += description + "\n";
                    Column.Text = LoadPack.Translate("Type");
                    break;
                // Same layout as TypeCde, but the tooltip lists the TypeMvt descriptions and the
                // procedure is PTypeRec.
                case FormatHeaderType.TypeRecep:
                    if (c != null)
                        c.ChampSQL = alias[0].Trim() + ".flag_type";
                    Column.FormatChamp = ColumnCasing.VNCoderef;
                    Column.procStyle = ProcedureFormatage.PTypeRec;
                    if (Column.InfoToolTip.Length != 0)
                        Column.InfoToolTip += "\n";
                    foreach (string description in EnumDescription.ReturnDescriptions(typeof(RepCommon.TypeMvt)))
                        Column.InfoToolTip += description + "\n";
                    Column.Text = LoadPack.Translate("Type");
                    break;
                // Payment type, label and flag as three fields, e.g. "r" gives
                // "r.type_reg,r.libelle,r.flag"; PReglement reads all three.
                case FormatHeaderType.TypeReglement:
                    if (c != null)
                    {
                        if (alias.Length == 0 || alias[0].Length == 0)
                            c.ChampSQL = "type_reg, libelle, flag";
                        else
                            c.ChampSQL = alias[0].Trim() + ".type_reg," + alias[0].Trim() + ".libelle," + alias[0].Trim() + ".flag";
                    }
                    Column.FormatChamp = ColumnCasing.VNCoderef;
                    Column.procStyle = ProcedureFormatage.PReglement;
                    break;
                // ChampSqlVendeur gets only alias[0], so at least one alias is needed whenever c
                // is set.
                case FormatHeaderType.Vendeur:
                    if (c != null)
                        c.ChampSQL = ProcedureFormatage.ChampSqlVendeur(alias[0]);
                    var uTypeVendeur = (TypeVendeur)Parametre.CurrentUser.Params.LocalComportement.TypeVendeur;
                    // Labels and staff-name types use the trimmed code casing, code-like types the
                    // reference casing; any other value keeps the header's existing casing.
                    switch (uTypeVendeur)
                    {
                        case RepCommon.Formats.TypeVendeur.SalerStaff:
                        case RepCommon.Formats.TypeVendeur.SalerStuff:
                        case RepCommon.Formats.TypeVendeur.StaffSaler:
                        case RepCommon.Formats.TypeVendeur.StuffSaler:
                        case RepCommon.Formats.TypeVendeur.TakerLabels:
                            Column.FormatChamp = ColumnCasing.VNCodeTrim;
                            break;
                        case RepCommon.Formats.TypeVendeur.Initial:
                        case RepCommon.Formats.TypeVendeur.Ordinal:
                        case RepCommon.Formats.TypeVendeur.Caractere:
                        case RepCommon.Formats.TypeVendeur.Grade:
                            Column.FormatChamp = ColumnCasing.VNCoderef;
                            break;
                    }
                    Column.procStyle = ProcedureFormatage.PVendeur;
                    Column.Text = LoadPack.Translate("Vendeurs");
                    break;
                // Same casing rule and procedure as Vendeur, but the field comes from
                // ChampSqlRevUser and the title is "Utilisateur".
                case FormatHeaderType.Rev_User:
                    if (c != null)
                        c.ChampSQL = ProcedureFormatage.ChampSqlRevUser(alias[0]);
                    var uRevTypeVendeur = (TypeVendeur)Parametre.CurrentUser.Params.LocalComportement.TypeVendeur;
                    switch (uRevTypeVendeur)
                    {
                        case RepCommon.Formats.TypeVendeur.SalerStaff:
                        case RepCommon.Formats.TypeVendeur.SalerStuff:
                        case RepCommon.Formats.TypeVendeur.StaffSaler:
                        case RepCommon.Formats.TypeVendeur.StuffSaler:
                        case RepCommon.Formats.TypeVendeur.TakerLabels:
                            Column.FormatChamp = ColumnCasing.VNCodeTrim;
                            break;
                        case RepCommon.Formats.TypeVendeur.Initial:
                        case RepCommon.Formats.TypeVendeur.Ordinal:
                        case RepCommon.Formats.TypeVendeur.Caractere:
                        case RepCommon.Formats.TypeVendeur.Grade:
                            Column.FormatChamp = ColumnCasing.VNCoderef;
                            break;
                    }
                    Column.procStyle = ProcedureFormatage.PVendeur;
                    Column.Text = LoadPack.Translate("Utilisateur");
                    break;
                case FormatHeaderType.AddSymboleMonnaies:
                    if (c != null)
                    {
                        // As with SymboleMonnaies, every form appends the symbol to the field
                        // already set.
                        if (alias.Length == 0 || alias[0].Length == 0)
                            c.ChampSQL += ", t_symbole";
                        else if (alias[0][0] == '_')
                            c.ChampSQL += string.Format(", {0}.t_symbole", alias[0].Trim());
                        else
                            c.ChampSQL += string.Format(", {0}.t_symbole", alias[0].Trim());
                    }
                    // Like SymboleMonnaies, the price casing reads the price and t_symbole
                    // together.
                    Column.FormatChamp = ColumnCasing.NPrix;
                    Column.procStyle = ProcedureFormatage.PPrix;
                    break;
            }
        }

        /// <summary>
        /// Adds one property column for slot i when its usage parameter is not -1. isMod picks the
        /// "Mod" or "Crit" parameter family, e.g. slot 7 reads "ParamsModUsePropriete7" or
        /// "ParamsCritUsePropriete7". The new column is appended to the end of Column's list view,
        /// after any columns already there.
        /// </summary>
        private static void addPropriete(TemplateObjet.ParamsControl.IParamsValues UserParams, BColumnHeader Column, string[] alias, bool isMod, int i)
        {
            if (UserParams.GetInt32("Params" + (isMod ? "Mod" : "Crit") + "UsePropriete" + i) != -1)
            {
                var headerP = new BrowseColumnHeader();
                Column.ListView.Columns.Add((BColumnHeader)headerP);
                headerP.ListView = Column.ListView;
                // Model slots map to 201..260 and criterion slots to 301..340, so the two ranges
                // never overlap, e.g. slot 7 gives 207 or 307.
                headerP.Lieur = isMod ? 200 + i : 300 + i;
                // The header text is the name the user gave the property slot, read from
                // "ParamsModNamePropriete" or "ParamsCritNamePropriete" plus the slot number.
                headerP.Text = UserParams.GetString("Params" + (isMod ? "Mod" : "Crit") + "NamePropriete" + i);
                headerP.Width = 90;
                // No alias gives an empty field. A '_' alias reads a prefixed column, e.g. "_v"
                // slot 7 gives "_v.modpropriete7" or "_v.critpropriete7". Otherwise model slots
                // use alias[0] and criterion slots alias[5], e.g. "m" gives "m.propriete7", so
                // criterion properties need six aliases.
                headerP.ChampSQL = alias.Length == 0 || alias[0].Length == 0 ? "" : (alias[0][0] == '_' ? alias[0] + (isMod ? ".mod" : ".crit") : alias[isMod ? 0 : 5] + ".") + "propriete" + i;
                // The property type chooses the casing; any value other than the four listed uses
                // the default casing.
                switch ((TemplateObjet.ParamsControl.LocalComportement.TypePropriete)UserParams.GetInt32("Params" + (isMod ? "Mod" : "Crit") + "TypePropriete" + i))
                {
                    case TemplateObjet.ParamsControl.LocalComportement.TypePropriete.Quality:
                        headerP.FormatChamp = ColumnCasing.VNQuality;
                        break;
                    case TemplateObjet.ParamsControl.LocalComportement.TypePropriete.Number:
                        headerP.FormatChamp = ColumnCasing.Percentage;
                        break;
                    case TemplateObjet.ParamsControl.LocalComportement.TypePropriete.Rate:
                        headerP.FormatChamp = ColumnCasing.Rate;
                        break;
                    case TemplateObjet.ParamsControl.LocalComportement.TypePropriete.List:
                        headerP.FormatChamp = ColumnCasing.VNLabelCode;
                        break;
                    default:
                        headerP.FormatChamp = ColumnCasing.Default;
                        break;
                }
                // The usage setting is applied once now and again on each Comportement raise. The
                // delegate captures UserParams, isMod and i and reads the parameter again each
                // time, so later changes to the setting are picked up.
                PDisplay(headerP, (TemplateObjet.ParamsControl.LocalComportement.TypeUtilisation)UserParams.GetInt32("Params" + (isMod ? "Mod" : "Crit") + "UsePropriete" + i));
                headerP.Comportement += delegate (object sender, EventArgs e)
                {
                    PDisplay(headerP, (TemplateObjet.ParamsControl.LocalComportement.TypeUtilisation)UserParams.GetInt32("Params" + (isMod ? "Mod" : "Crit") + "UsePropriete" + i));
                };
            }
        }

        /// <summary>
        /// Like all the single-setting handlers below, it reads the current user setting each time
        /// it runs, so a changed setting takes effect on the next Comportement raise.
        /// </summary>
        static void PDisplayModele(object sender, EventArgs e)
        {
            PDisplay((BColumnHeader)sender, (TemplateObjet.ParamsControl.LocalComportement.TypeUtilisation)Parametre.CurrentUser.Params.LocalComportement.ULibModeles);
        }

        /// <summary>
        /// Shared by the Sous_famille and Classification kinds, both driven by the USous_Famille
        /// setting.
        /// </summary>
        static void PDisplayRFS(object sender, EventArgs e)
        {
            PDisplay((BColumnHeader)sender, (TemplateObjet.ParamsControl.LocalComportement.TypeUtilisation)Parametre.CurrentUser.Params.LocalComportement.USous_Famille);
        }

        /// <summary>
        /// Drives the Critere kind from the ULibCritere setting.
        /// </summary>
        static void PDisplayCritere(object sender, EventArgs e)
        {
            PDisplay((BColumnHeader)sender, (TemplateObjet.ParamsControl.LocalComportement.TypeUtilisation)Parametre.CurrentUser.Params.LocalComportement.ULibCritere);
        }

        /// <summary>
        /// Each price handler is tied to its own setting, UTarificationA here and B through F in
        /// the next five.
        /// </summary>
        static void PDisplayTarificationA(object sender, EventArgs e)
        {
            PDisplay((BColumnHeader)sender, (TemplateObjet.ParamsControl.LocalComportement.TypeUtilisation)Parametre.CurrentUser.Params.LocalComportement.UTarificationA);
        }

        static void PDisplayTarificationB(object sender, EventArgs e)
        {
            PDisplay((BColumnHeader)sender, (TemplateObjet.ParamsControl.LocalComportement.TypeUtilisation)Parametre.CurrentUser.Params.LocalComportement.UTarificationB);
        }

        static void PDisplayTarificationC(object sender, EventArgs e)
        {
            PDisplay((BColumnHeader)sender, (TemplateObjet.ParamsControl.LocalComportement.TypeUtilisation)Parametre.CurrentUser.Params.LocalComportement.UTarificationC);
        }

        static void PDisplayTarificationD(object sender, EventArgs e)
        {
            PDisplay((BColumnHeader)sender, (TemplateObjet.ParamsControl.LocalComportement.TypeUtilisation)Parametre.CurrentUser.Params.LocalComportement.UTarificationD);
        }

        static void PDisplayTarificationE(object sender, EventArgs e)
        {
            PDisplay((BColumnHeader)sender, (TemplateObjet.ParamsControl.LocalComportement.TypeUtilisation)Parametre.CurrentUser.Params.LocalComportement.UTarificationE);
        }

        static void PDisplayTarificationF(object sender, EventArgs e)
        {
            PDisplay((BColumnHeader)sender, (TemplateObjet.ParamsControl.LocalComportement.TypeUtilisation)Parametre.CurrentUser.Params.LocalComportement.UTarificationF);
        }

        /// <summary>
        /// Shifting by one maps the setting onto the cases: -1 hides the column, 0 and 1 show it,
        /// e.g. a value of 1 reaches case 2 and clears NonVisible. Any other value leaves
        /// NonVisible as it is, so the column keeps its current state.
        /// </summary>
        public static void PDisplay(BColumnHeader b, TemplateObjet.ParamsControl.LocalComportement.TypeUtilisation TypeUtilisation)
        {
            switch ((int)TypeUtilisation + 1)
            {
                case 0:
                    b.NonVisible = true;
                    break;
                case 1:
                    // Clears NonVisible only when it is set; the end state is the same as in case
                    // 2.
                    if (b.NonVisible)
                        b.NonVisible = false;
                    break;
                case 2:
                    b.NonVisible = false;
                    break;
            }
        }

        /// <summary>
        /// Reapplies visibility from UCategorie1 and then refreshes the title, so a renamed
        /// category shows on the next Comportement raise; sender must be a BColumnHeader or the
        /// cast throws.
        /// </summary>
        static void PDisplayCategorie1(object sender, EventArgs e)
        {
            BColumnHeader Column = (BColumnHeader)sender;
            PDisplay(Column, (TemplateObjet.ParamsControl.LocalComportement.TypeUtilisation)Parametre.CurrentUser.Params.LocalComportement.UCategorie1);
            Column.Text = CurrentUser.Params.LocalComportement.Categorie1;
        }

        /// <summary>
        /// Same as PDisplayCategorie1 for UCategorie2 and the Categorie2 label.
        /// </summary>
        static void PDisplayCategorie2(object sender, EventArgs e)
        {
            BColumnHeader Column = (BColumnHeader)sender;
            PDisplay(Column, (TemplateObjet.ParamsControl.LocalComportement.TypeUtilisation)Parametre.CurrentUser.Params.LocalComportement.UCategorie2);
            Column.Text = CurrentUser.Params.LocalComportement.Categorie2;
        }

        /// <summary>
        /// Same as PDisplayCategorie1 for UCategorie3 and the Categorie3 label.
        /// </summary>
        static void PDisplayCategorie3(object sender, EventArgs e)
        {
            BColumnHeader Column = (BColumnHeader)sender;
            PDisplay(Column, (TemplateObjet.ParamsControl.LocalComportement.TypeUtilisation)Parametre.CurrentUser.Params.LocalComportement.UCategorie3);
            Column.Text = CurrentUser.Params.LocalComportement.Categorie3;
        }

        /// <summary>
        /// Same as PDisplayCategorie1 for UCategorie4 and the Categorie4 label.
        /// </summary>
        static void PDisplayCategorie4(object sender, EventArgs e)
        {
            BColumnHeader Column = (BColumnHeader)sender;
            PDisplay(Column, (TemplateObjet.ParamsControl.LocalComportement.TypeUtilisation)Parametre.CurrentUser.Params.LocalComportement.UCategorie4);
            Column.Text = CurrentUser.Params.LocalComportement.Categorie4;
        }

        /// <summary>
        /// Same visibility-and-title refresh for the first level, from UNiveau1 and Niveau1; the
        /// ModeleCriteres companion columns rely on it through the Niveau1 kind.
        /// </summary>
        static void PDisplayNiveau1(object sender, EventArgs e)
        {
            BColumnHeader Column = (BColumnHeader)sender;
            PDisplay(Column, (TemplateObjet.ParamsControl.LocalComportement.TypeUtilisation)Parametre.CurrentUser.Params.LocalComportement.UNiveau1);
            Column.Text = CurrentUser.Params.LocalComportement.Niveau1;
        }

        /// <summary>
        /// Same as PDisplayNiveau1 for UNiveau2 and the Niveau2 label.
        /// </summary>
        static void PDisplayNiveau2(object sender, EventArgs e)
        {
            BColumnHeader Column = (BColumnHeader)sender;
            PDisplay(Column, (TemplateObjet.ParamsControl.LocalComportement.TypeUtilisation)Parametre.CurrentUser.Params.LocalComportement.UNiveau2);
            Column.Text = CurrentUser.Params.LocalComportement.Niveau2;
        }

        /// <summary>
        /// Same as PDisplayNiveau1 for UNiveau3 and the Niveau3 label.
        /// </summary>
        static void PDisplayNiveau3(object sender, EventArgs e)
        {
            BColumnHeader Column = (BColumnHeader)sender;
            PDisplay(Column, (TemplateObjet.ParamsControl.LocalComportement.TypeUtilisation)Parametre.CurrentUser.Params.LocalComportement.UNiveau3);
            Column.Text = CurrentUser.Params.LocalComportement.Niveau3;
        }

        /// <summary>
        /// Same as PDisplayNiveau1 for UNiveau4 and the Niveau4 label.
        /// </summary>
        static void PDisplayNiveau4(object sender, EventArgs e)
        {
            BColumnHeader Column = (BColumnHeader)sender;
            PDisplay(Column, (TemplateObjet.ParamsControl.LocalComportement.TypeUtilisation)Parametre.CurrentUser.Params.LocalComportement.UNiveau4);
            Column.Text = CurrentUser.Params.LocalComportement.Niveau4;
        }
    }
}
