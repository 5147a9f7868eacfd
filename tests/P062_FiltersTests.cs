/*
 * Tests user filters against the database of the P018 fixture. Profile is a stub for IParamsValues
 * in which only the forced XML filter varies; every other member returns a fixed neutral value.
 * OnlyLyon builds a filter XML that allows just one store. The tests round-trip a selection
 * through its XML, turn a filter into a WHERE condition run on a real query, and check which
 * stores and salespeople a profile filter leaves visible.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using Filters;
using InfosReaders;
using RepGestionSQL;
using TemplateObjet;
using TemplateObjet.ParamsControl;
using Xunit;

namespace RepDaemon.Tests
{
    /// <summary>
    /// On the stores and salespeople of P018's database: Lyon (16387) and Entrepot (16388) of
    /// company 16386; Lea works at Lyon, Paul at no store.
    /// </summary>
    public class P062_FiltersTests : IClassFixture<P018_InfosReadersTests.Database>, IDisposable
    {
        /// <summary>
        /// A profile whose forced filter is the given XML.
        /// </summary>
        private class Profile : IParamsValues
        {
            public Profile(string xmlFilter) { XmlFilter = xmlFilter; }
            public string XmlFilter { get; }
            public bool Drafting { get; set; }
            /// <summary>
            /// Every member below returns a constant or does nothing, so only XmlFilter can change
            /// what the filters compute.
            /// </summary>
            public bool GetBool(string k) => false;
            public Color GetColor(string k) => Color.Empty;
            public DateTime GetDateTime(string k) => DateTime.MinValue;
            public decimal GetDecimal(string k) => 0;
            public Font GetFont(string k) => null;
            public int GetInt32(string k) => 0;
            public long GetInt64(string k) => 0;
            public string GetString(string k) => "";
            public object GetValue(string k) => null;
            public T Get<T>(string k) => default(T);
            public void SetValue(string k, object v) { }
            public void Sauvegarde(IContexteMetier c) { }
            public IOLicence.IOLicence Licence => null;
            public string No_Magasin { get; set; }
            public string No_Profil { get; set; }
            public string Username => "test";
            public DateTime ValidityDate => DateTime.MaxValue;
            public DateTime LimitDate => DateTime.MaxValue;
            public DateTime LimitDateExercice => DateTime.MaxValue;
            public CultureInfo ProfilCulture => CultureInfo.InvariantCulture;
            public LocalComportement LocalComportement => null;
            public TemplateObjet.SystemCaches.CacheBase SystemCache => null;
            public IOLicence.TokenKind? ProfilToken => null;
        }

        private readonly SqlConnectionsPool _Pool;
        private readonly ProgressTraitment _Tt = new ProgressTraitment();

        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own pool on the
        /// shared database. Dispose closes that pool.
        /// </summary>
        public P062_FiltersTests(P018_InfosReadersTests.Database db)
        {
            _Pool = db.CreatePool();
        }

        public void Dispose()
        {
            _Pool.CloseConnections(_Tt);
        }

        private static string OnlyLyon()
        {
            // Building the XML needs no database, so no pool is given.
            var filter = new UserFilterComponent(null, new Profile(""));
            // Excluding every store and then including one turns Magasin into an allow-list
            // holding only 16387.
            filter.ExcludeAll("Magasin");
            filter.Include("Magasin", "16387");
            return filter.XMLFilter;
        }

        [Fact]
        public void FilterKeepsItsSelectionThroughItsXml()
        {
            var filter = new UserFilterComponent(null, new Profile(""), OnlyLyon());
            // This adds a country exclusion on top of the store selection, so the XML carries two
            // kinds of rules.
            filter.Exclude("Pays", "99");
            var copy = new UserFilterComponent(null, new Profile(""), filter.XMLFilter);

            // Equal XML after rebuilding means parsing and writing lose nothing. The checks below
            // confirm the rebuilt copy filters the same values.
            Assert.Equal(filter.XMLFilter, copy.XMLFilter);
            Assert.False(copy.RAWFilter.IsFiltered("Magasin", "16387"));
            Assert.True(copy.RAWFilter.IsFiltered("Magasin", "16388"));
            Assert.True(copy.RAWFilter.IsFiltered("Pays", "99"));
            // Only Pays 99 was excluded, so another country stays unfiltered.
            Assert.False(copy.RAWFilter.IsFiltered("Pays", "16384"));
        }

        [Fact]
        public void UserFilterBecomesAConditionOnTheQueryAliases()
        {
            const string query = "SELECT m.nom FROM magasin AS m LEFT JOIN societe AS soc ON (soc.no_societe = m.no_societe)";
            var filter = new UserFilterComponent(_Pool, new Profile(""));
            filter.Include("Societe", "16386");
            filter.Exclude("Magasin", "16388");
            // FilterQuery is given the query before SQLFilter is read. The condition is then
            // appended after WHERE, so it must use the aliases m and soc that the query defines.
            filter.FilterQuery(query);

            var names = new List<string>();
            new SQLDirectReader(_Pool, query + " WHERE " + filter.SQLFilter)
                .OnData((r, result) => { while (result.DataReader.Read()) names.Add(result.DataReader.GetString(0)); })
                .Execute(_Tt);
            // Including company 16386 keeps both of its stores, and excluding Entrepot leaves only
            // Lyon.
            Assert.Equal(new[] { "Lyon" }, names);
        }

        [Fact]
        public void ProfileFilterHidesStoresAndSalespeople()
        {
            var filter = new UserFilterComponent(_Pool, new Profile(OnlyLyon()));

            InfosMagasins magasins = InfosMagasin.CreateFromBase(_Tt, _Pool, filter);
            // The hidden store is still loaded and found by its number, but it is marked
            // invisible.
            Assert.False(magasins.GetByNo("16388").IsVisibleByLoadingUser);
            Assert.Equal(new[] { "16387" }, magasins.GetMagasinsVisibleForLoadingProfil().Select(m => m.NoMagasin));

            InfosVendeurs vendeurs = InfosVendeur.CreateFromBaseForProfil(_Tt, _Pool, magasins, filter);
            // A single salesperson remains, so the filter also drops the one with no store, not
            // just those of hidden stores.
            Assert.Equal(new[] { "16393" }, vendeurs.Select(v => v.NoVendeur));
        }
    }
}
