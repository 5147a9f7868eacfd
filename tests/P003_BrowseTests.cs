/*
 * Tests the Browse list family. It covers column formatting by AutoFormat.ForceFormat from user
 * parameters, the photo service URLs, reading rows through the front-end pool, query building and
 * sorting, and reordering a memory list. FormatParams is a dictionary-backed IParamsValues that
 * other test classes reuse. WithParams installs it as CurrentUser.Params for one action and always
 * restores the previous parameters. Tests that change SGBDM.ListeConnexions or SGBDM.Replicateur
 * save and restore them in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Browse;
using Listes;
using Parametre;
using RepCommon;
using TemplateObjet.ParamsControl;
using Xunit;

namespace RepDaemon.Tests
{
    [Collection("WinForms")]
    public class P003_BrowseTests : IClassFixture<P030_033_BusinessCoreTests.Database>
    {
        private readonly P030_033_BusinessCoreTests.Database _Db;

        public P003_BrowseTests(P030_033_BusinessCoreTests.Database db)
        {
            _Db = db;
        }

        /// <summary>
        /// User parameters given by key, numbers included.
        /// </summary>
        internal class FormatParams : IParamsValues
        {
            /// <summary>
            /// Only bools, ints and strings are read back typed, through GetBool, GetInt32 and
            /// GetString; GetValue returns the raw object. The other typed getters return fixed
            /// defaults whatever is stored.
            /// </summary>
            public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
            /// <summary>
            /// LocalComportement is built over this instance, so it reads the same Values
            /// dictionary.
            /// </summary>
            public FormatParams() { LocalComportement = new LocalComportement(this); }
            object Find(string k) { object v; return Values.TryGetValue(k, out v) ? v : null; }
            public bool Drafting { get; set; }
            /// <summary>
            /// A missing key or a value of another type gives false here; GetInt32 gives 0 and
            /// GetString an empty string in the same cases.
            /// </summary>
            public bool GetBool(string k) { return Find(k) is bool b && b; }
            public Color GetColor(string k) { return Color.Empty; }
            public DateTime GetDateTime(string k) { return DateTime.MinValue; }
            public decimal GetDecimal(string k) { return 0; }
            public Font GetFont(string k) { return null; }
            public int GetInt32(string k) { return Find(k) is int i ? i : 0; }
            public long GetInt64(string k) { return 0; }
            public string GetString(string k) { return Find(k) as string ?? ""; }
            public object GetValue(string k) { return Find(k); }
            public T Get<T>(string k) { return default(T); }
            public void SetValue(string k, object v) { Values[k] = v; }
            public void Sauvegarde(IContexteMetier c) { }
            public IOLicence.IOLicence Licence { get { return null; } }
            public string No_Magasin { get; set; }
            public string No_Profil { get; set; }
            public string XmlFilter { get { return ""; } }
            public string Username { get { return "test"; } }
            public DateTime ValidityDate { get { return DateTime.MaxValue; } }
            public DateTime LimitDate { get { return DateTime.MaxValue; } }
            public DateTime LimitDateExercice { get { return DateTime.MaxValue; } }
            public CultureInfo ProfilCulture { get { return CultureInfo.GetCultureInfo("fr-FR"); } }
            public LocalComportement LocalComportement { get; private set; }
            public TemplateObjet.SystemCaches.CacheBase SystemCache { get { return null; } }
            public IOLicence.TokenKind? ProfilToken { get { return null; } }
        }

        /// <summary>
        /// The parameters are installed, not copied. A test can change user.Values inside the
        /// action and call CurrentUser.AppliquerParams, as the first ForceFormat test does.
        /// </summary>
        internal static void WithParams(FormatParams user, Action test)
        {
            var before = CurrentUser.Params;
            CurrentUser.Params = user;
            // finally restores the previous parameters even when an assertion throws, because
            // CurrentUser.Params is shared between tests.
            try { test(); }
            finally { CurrentUser.Params = before; }
        }

        [Fact]
        public void ForceFormatSetsTheKindsItsCallersPassAndFollowsTheUserSettings()
        {
            var user = new FormatParams();
            user.Values["ParamsClassNameCat1"] = "Matière";
            // -1 hides the category column, as asserted below. Setting it to 1 later shows the
            // column again.
            user.Values["ParamsClassUseCat1"] = -1;
            user.Values["ParamsTypeVendeur"] = (int)RepCommon.Formats.TypeVendeur.StaffSaler;
            user.Values["ParamsModBrowsePropriete7"] = true;
            user.Values["ParamsModNamePropriete7"] = "Doublure";
            // These three settings make property 7 a Rate column named Doublure that the list can
            // show.
            user.Values["ParamsModTypePropriete7"] = (int)LocalComportement.TypePropriete.Rate;
            WithParams(user, () =>
            {
                using (var form = new Form { ClientSize = new Size(800, 200) })
                using (var list = new Browse.Browse { Dock = DockStyle.Fill })
                {
                    var cat = new BrowseColumnHeader();
                    var tarif = new BrowseColumnHeader();
                    var vendeur = new BrowseColumnHeader();
                    var modele = new BrowseColumnHeader();
                    list.Columns.AddRange(new BColumnHeader[] { cat, tarif, vendeur, modele });
                    form.Controls.Add(list);
                    form.Show();

                    // 044's and 024's names for the same kinds.
                    AutoFormat.ForceFormat(cat, FormatHeaderType.Cat1, "c1");
                    // The extra arguments are table aliases. Tarification reads pvc from the first
                    // alias and the currency symbol from the second.
                    AutoFormat.ForceFormat(tarif, FormatHeaderType.TarificationC, "a", "m");
                    AutoFormat.ForceFormat(vendeur, FormatHeaderType.Vendeur, "v");
                    // The model kind takes a model alias, four level aliases and one more alias.
                    // Its SQL lists the model code and the four level labels.
                    AutoFormat.ForceFormat(modele, FormatHeaderType.PtriHfe, "m", "n1", "n2", "n3", "n4", "c");

                    Assert.Equal("c1.libelle", cat.ChampSQL);
                    Assert.Equal("Matière", cat.Text);
                    Assert.True(cat.NonVisible);
                    Assert.Equal("a.pvc, m.t_symbole", tarif.ChampSQL);
                    Assert.Equal("v.code_vendeur, v.nom, v.prenom", vendeur.ChampSQL);
                    Assert.Equal("m.code_modele, n1.libelle, n2.libelle, n3.libelle, n4.libelle", modele.ChampSQL);

                    // Four hidden level columns after the model, then property 7 (200 + 7).
                    var levels = (BrowseColumnHeader[])modele.ContextData;
                    Assert.Equal(new[] { "n1.libelle", "n2.libelle", "n3.libelle", "n4.libelle" }, levels.Select(l => l.ChampSQL));
                    Assert.All(levels, l => Assert.True(l.IsCacher()));
                    // Single fails if no column, or more than one, carries Lieur 207.
                    var propriete = list.Columns.OfType<BrowseColumnHeader>().Single(h => h.Lieur == 207);
                    Assert.Equal("Doublure", propriete.Text);
                    Assert.Equal("m.propriete7", propriete.ChampSQL);
                    Assert.Equal(ColumnCasing.Rate, propriete.FormatChamp);
                    // The model column sits at index 3, so the four level columns and the property
                    // column follow it at 4 to 8.
                    Assert.Equal(new[] { 4, 5, 6, 7, 8 }, modele.GetContextAffichage());

                    // A row read for the seller column is written as the profile asks.
                    var row = new BListViewItem(list.Columns.Count);
                    // Seller data arrives as number, name and first name. With StaffSaler the cell
                    // shows the capitalised name and first name, then the number: Martin Léa - 5.
                    row.data[2].Donnees = new object[] { 5, "martin", "léa" };
                    Assert.Equal("Martin Léa - 5", list.TexteCellule(row, vendeur));

                    // Settings applied again reach the columns that follow them.
                    user.Values["ParamsClassUseCat1"] = 1;
                    user.Values["ParamsClassNameCat1"] = "Univers";
                    // AppliquerParams applies the changed dictionary to columns that already
                    // exist. The value 1 makes the category visible again and it takes the new
                    // name.
                    CurrentUser.AppliquerParams();
                    Assert.False(cat.NonVisible);
                    Assert.Equal("Univers", cat.Text);
                    Assert.Contains(cat, list.ColonnesAffichees());
                    form.Close();
                }
            });
        }

        [Fact]
        public void PhotoBrowseUrlCarriesTheSessionAndTheRequest()
        {
            var before = LienSGBDM.SGBDM.Replicateur;
            // A fixed replicator gives a known host, port and session id S1, which the URL checks
            // below expect.
            LienSGBDM.SGBDM.Replicateur = new LienSGBDM.LienReplicateur { Host = "::1", WebAPI = new RepClient.WebAPI("127.0.0.1", 8080, "S1") };
            try
            {
                var demande = new global::RepDaemon.WebService2.ConnecteurWebFrom.ComAPIBrowser { Guid = "g-1", SQLWhere = "m.no_modele = 5", Page = 2 };
                var uri = new Uri(AppelApi.UriBrowse(demande));
                Assert.Equal("http://127.0.0.1:8080/fichephoto", uri.GetLeftPart(UriPartial.Path));
                // champ finds a single name=value pair in a query string or post body. It strips a
                // leading question mark and turns plus signs and percent escapes back into text.
                // Single throws if the name is missing or repeated.
                Func<string, string, string> champ = (texte, nom) => Uri.UnescapeDataString(texte.TrimStart('?').Split('&')
                    .Single(c => c.StartsWith(nom + "=")).Substring(nom.Length + 1).Replace('+', ' '));
                Assert.Equal("S1", champ(uri.Query, "sessionId"));
                // The request travels as JSON in the comapi parameter. Parsing it back checks that
                // the where clause and the page survive the round trip.
                var lue = global::RepDaemon.WebService2.ConnecteurWebFrom.ComAPIBrowser.LoadFromJSON(champ(uri.Query, "comapi"));
                Assert.Equal("m.no_modele = 5", lue.SQLWhere);
                Assert.Equal(2, lue.Page);
                // The browser carries the session for the service's host, an IPv6 one in brackets.
                Assert.Equal("S1", Gecko.CookieManager.Get("[::1]", "/", "SESSION_ID"));

                // The other form posts the request instead.
                string post;
                // UriConnect puts only the session on the URL and returns the JSON request as a
                // post body through its out parameter.
                Assert.Equal("http://127.0.0.1:8080/fichephoto?sessionId=S1", AppelApi.UriConnect(demande, out post));
                Assert.Equal(demande.ToJSON(), champ(post, "comapi"));
            }
            finally { LienSGBDM.SGBDM.Replicateur = before; }
        }

        [Fact]
        public void BrowseReadsItsRowsThroughTheFrontEndLink()
        {
            var before = LienSGBDM.SGBDM.ListeConnexions;
            LienSGBDM.SGBDM.ListeConnexions = _Db.Daemon.SqlPool;
            try
            {
                WithParams(new FormatParams(), () =>
                {
                    using (var form = new Form { ClientSize = new Size(400, 200) })
                    using (var list = new Browse.Browse { Dock = DockStyle.Fill, SqlAddTable = "magasin", SqlChampDeReference = "no_magasin", SqlAddColSelect = "code_magasin", SqlAddWhere = "no_magasin BETWEEN 1001 AND 1003" })
                    {
                        var nom = new BrowseColumnHeader { ChampSQL = "nom, mail1", Width = 200 };
                        list.Columns.Add(nom);
                        form.Controls.Add(list);
                        form.Show();
                        AvForm.WindowsManager.Manager.MainWindow = form;
                        BListViewItemCollection shown = null;
                        // The host picks the row to select while the rows are read.
                        list.AppelTraitement += (DesignProgress.Traitment t, TemplateObjet.ProgressStats s, ref BListViewItem selection, BListViewItemCollection rows) =>
                            selection = rows.Single(r => Equals(r.ChampDeReference, 1002L));
                        list.ApresConstructionListe += (sender, e) => shown = e.Items;
                        // Sorting by the column starts the read. ApresConstructionListe reports
                        // the built rows, which the pump waits for.
                        list.Trier(nom);
                        UiTest.PumpUntil(() => shown != null);

                        Assert.Equal(new[] { "Lyon", "Metz", "Nice" }, list.Items.Select(i => list.TexteCellule(i, nom)));
                        Assert.Equal(1002L, list.ChampDeReference);
                        Assert.Equal(2, list.GetCustomData(list.SelectedItem, 0));
                        // The raw cell holds both fields named in the column's ChampSQL, while the
                        // shown text is only the first.
                        Assert.Equal(new object[] { "Lyon", "lyon@mode.test" }, (object[])list.Items[0].data[0].donnee);
                        form.Close();
                    }
                });
            }
            finally { LienSGBDM.SGBDM.ListeConnexions = before; }
        }

        [Fact]
        public void ForceFormatLeavesOutWhatTheColumnCannotTake()
        {
            WithParams(new FormatParams(), () =>
            {
                // Not in a list: the model columns are formatted alone, without level columns.
                var alone = new BrowseColumnHeader();
                AutoFormat.ForceFormat(alone, FormatHeaderType.ModeleCriteres, "m", "n1", "n2", "n3", "n4", "c");
                Assert.Null(alone.ContextData);
                Assert.Equal(ColumnCasing.VNCoderef, alone.FormatChamp);

                // A plain column has no SQL fields: an invoice code leaves it as it was.
                var plain = new BColumnHeader();
                AutoFormat.ForceFormat(plain, FormatHeaderType.CodeFacture, "f");
                Assert.Equal(ColumnCasing.Default, plain.FormatChamp);
                Assert.Null(plain.procStyle);

                // The currency symbol is added to the field already read, '_' alias included.
                var prix = new BrowseColumnHeader { ChampSQL = "_v.pva" };
                AutoFormat.ForceFormat(prix, FormatHeaderType.AddSymboleMonnaies, "_v");
                // The symbol is read from the same alias as the price, so the underscore alias is
                // kept as given.
                Assert.Equal("_v.pva, _v.t_symbole", prix.ChampSQL);
            });
        }

        [Fact]
        public void BrowseQuerySortsByTheClickedColumnAndSelectsRows()
        {
            WithParams(new FormatParams(), () =>
            {
                using (var form = new Form { ClientSize = new Size(400, 200) })
                using (var list = new BrowseForceTri { Dock = DockStyle.Fill, HeaderCliquable = false, SqlAddTable = "famille AS f", SqlChampDeReference = "f.no_famille", SqlAddWhere = "f.quarantaine = 0" })
                {
                    var famille = new BrowseColumnHeader { Width = 200 };
                    list.Columns.Add(famille);
                    // For Famille the column reads code_rf and libelle through alias f. The query
                    // below appends the reference field after them.
                    AutoFormat.ForceFormat(famille, FormatHeaderType.Famille, "f");
                    form.Controls.Add(list);
                    form.Show();
                    // The query lists the column fields, then the reference field, and wraps
                    // SqlAddWhere in parentheses.
                    Assert.Equal("SELECT f.code_rf, f.libelle, f.no_famille FROM famille AS f WHERE (f.quarantaine = 0)", list.ConstruireRequete());

                    // This list sorts even though its headers are not clickable: the rows shown
                    // when it has no table, else in the query.
                    list.SqlAddTable = "";
                    var a = new BListViewItem(1) { ChampDeReference = 2L };
                    a.data[0].Donnees = new object[] { "rf2", "robes" };
                    var b = new BListViewItem(1) { ChampDeReference = 1L };
                    b.data[0].Donnees = new object[] { "rf1", "jupes" };
                    list.Items.AddRange(new[] { a, b });
                    int changes = 0;
                    list.SelectedIndexChanged += (s, e) => changes++;
                    list.SelectedIndex = 0;
                    // After the sort moves it to second place, the row with reference 2 is still
                    // the one selected.
                    Assert.Equal(2L, list.ChampDeReference);
                    Assert.True(list.DoitOnTrier());
                    list.Trier(famille);
                    // The cell capitalises code and label: rf1 and jupes give RF1 - Jupes.
                    Assert.Equal("RF1 - Jupes", list.TexteCellule(list.Items[0], famille));
                    Assert.Equal(2L, list.ChampDeReference);
                    list.SqlAddTable = "famille AS f";
                    Assert.EndsWith("ORDER BY f.code_rf ASC, f.libelle ASC", list.ConstruireRequete());
                    list.Items.Clear();
                    // Clearing the rows drops the selection, so SelectValide is false and the
                    // reference is null. The two counted changes are the first selection and this
                    // clear; the sort raised none.
                    Assert.False(list.SelectValide());
                    Assert.Null(list.ChampDeReference);
                    Assert.Equal(2, changes);
                    form.Close();
                }
            });
        }
            [Fact]
        public void MemoryListRowsAreReorderedBySwapButtonsAndDragging()
        {
            WithParams(new FormatParams(), () =>
            {
                using (var form = new Form { ClientSize = new Size(300, 200) })
                {
                    var list = new BrowseMem<string> { Dock = DockStyle.Fill, HeaderVisible = false, Tailleligne = 20 };
                    list.Columns.Add(new BColumnHeader { Width = 200 });
                    // Each string in Liste fills its row's cell and becomes its reference, which
                    // order concatenates.
                    list.AppelLigneParLigne += (liste, texte, ligne) => ligne.data[0].donnee = texte;
                    list.Liste = new List<string> { "a", "b", "c" };
                    var swap = new Listes.DragDroppers.BoutonSwap { Liste = list, Dock = DockStyle.Right };
                    var dragger = new Listes.DragDroppers.ListDragDropper { ParentListView = list };
                    form.Controls.Add(list);
                    form.Controls.Add(swap);
                    form.Show();
                    Func<string> order = () => string.Concat(list.Items.Select(i => (string)list.GetChampDeReference(i)));
                    Assert.Equal("abc", order());

                    list.SelectedIndex = 0;
                    // Moving the first row up does nothing, so the order stays abc.
                    swap.Deplacer(-1);
                    Assert.Equal("abc", order());
                    // Moving down swaps the row with the next one, turning abc into bac, and the
                    // moved row stays selected.
                    swap.Deplacer(1);
                    Assert.Equal("bac", order());
                    Assert.Equal("a", list.ChampDeReference);

                    // Dragging row 2 to position 0 turns bac into cba, and the selection follows
                    // the dragged row.
                    dragger.Deplacer(2, 0);
                    Assert.Equal("cba", order());
                    Assert.Equal("c", list.ChampDeReference);
                    form.Close();
                }
            });
        }
    }
}
