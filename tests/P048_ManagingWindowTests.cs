/*
 * Tests the templated managing window on a business base, with the list set to three store rows
 * and an entry form type the list creates from its name. The test shows the window, waits until
 * its rows are loaded and then clicks its buttons. It checks what the entry form receives on a
 * creation and on a modification, and what the selection event gives before the window closes. The
 * static connection list is pointed at the base and restored in finally.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Browse;
using Listes;
using Xunit;

namespace RepDaemon.Tests
{
    [Collection("WinForms")]
    public class P048_ManagingWindowTests : IClassFixture<P030_033_BusinessCoreTests.Database>
    {
        /// <summary>
        /// Shared fixture; this test only reads its store rows.
        /// </summary>
        private readonly P030_033_BusinessCoreTests.Database _Db;

        public P048_ManagingWindowTests(P030_033_BusinessCoreTests.Database db)
        {
            _Db = db;
        }

        /// <summary>
        /// An entry form as the list windows open them.
        /// </summary>
        public class Fiche : Form, IFormLier
        {
            /// <summary>
            /// The list creates the form from its type name, so the last instance built is kept
            /// here for the test to reach.
            /// </summary>
            public static Fiche Derniere;
            /// <summary>
            /// Reference starts as a placeholder so the test can see Ouvrir set it to null on a
            /// creation.
            /// </summary>
            public object Contexte, Reference = "?";
            public Fiche() { Derniere = this; }
            public void SetBrowseContext(object Data) { Contexte = Data; }
            /// <summary>
            /// Stores the row's reference before showing the form, so the test reads it at once.
            /// </summary>
            public void Ouvrir(Form Owner, object ChampDeReference) { Reference = ChampDeReference; Show(Owner); }
        }

        class Magasins : Templates.ManagingWindow
        {
            public Magasins()
            {
                browse.SqlAddTable = "magasin";
                browse.SqlChampDeReference = "no_magasin";
                // Limits the list to three stores, the item count the test waits for.
                browse.SqlAddWhere = "no_magasin BETWEEN 1001 AND 1003";
                // The list creates the entry form from this assembly-qualified type name.
                browse.TypeFormSaisie = typeof(Fiche).AssemblyQualifiedName;
                browse.Columns.Add(new BrowseColumnHeader { ChampSQL = "nom", Width = 200 });
                // What this handler sets is passed to the new entry form through SetBrowseContext.
                browse.EventCreation += (s, e) => e.BrowseContext = "société 8";
                Intro = "Gérer ici les magasins.";
            }
            /// <summary>
            /// Gives the test the list and the buttons of the template, which are not public.
            /// </summary>
            public Browse.Browse Liste { get { return browse; } }
            public Button Bouton(string nom) { return (Button)Controls.Find(nom, true).Single(); }
        }

        [Fact]
        public void ManagingWindowListsTheRowsOpensTheirFormAndSelectsOne()
        {
            var before = LienSGBDM.SGBDM.ListeConnexions;
            LienSGBDM.SGBDM.ListeConnexions = _Db.Daemon.SqlPool;
            try
            {
                P003_BrowseTests.WithParams(new P003_BrowseTests.FormatParams(), () =>
                {
                    using (var window = new Magasins())
                    {
                        // Made the main window so the windows it opens have an owner.
                        AvForm.WindowsManager.Manager.MainWindow = window;
                        object choisi = null;
                        // Records the reference of the selected row when Select is used.
                        window.OnSelect += (s, e) => choisi = e.ChampDeReference;
                        window.Show();
                        // Rows load after the window is shown, so the test pumps messages until
                        // all three are there.
                        UiTest.PumpUntil(() => window.Liste.Items.Count == 3);
                        // Each button of the list shows the label of its template; Select closes with OK.
                        Assert.Equal(new[] { "&Créer", "&Modifier", "&Supprimer", "&Sélectionner" },
                            new[] { "vButtonCreate", "vButtonModify", "vButtonDelete", "vButtonSelect" }.Select(n => window.Bouton(n).Text));
                        // Select closes the window with OK.
                        Assert.Equal(DialogResult.OK, window.Bouton("vButtonSelect").DialogResult);
                        // Modify stays disabled while no row is selected.
                        Assert.False(window.Bouton("vButtonModify").Enabled);

                        // A creation opens the entry form with what the list's handler gave.
                        window.Bouton("vButtonCreate").PerformClick();
                        Assert.Equal("société 8", Fiche.Derniere.Contexte);
                        // A creation opens the form with a null reference.
                        Assert.Null(Fiche.Derniere.Reference);
                        Fiche.Derniere.Close();

                        window.Liste.SelectedIndex = 1;
                        window.Bouton("vButtonModify").PerformClick();
                        // A modification passes the selected row's reference.
                        Assert.Equal(window.Liste.ChampDeReference, Fiche.Derniere.Reference);
                        Fiche.Derniere.Close();

                        window.Bouton("vButtonSelect").PerformClick();
                        Assert.Equal(window.Liste.GetChampDeReference(1), choisi);
                        // After Select the window is closed or hidden, and the event gave the
                        // second row's reference.
                        Assert.True(window.IsDisposed || !window.Visible);
                    }
                });
            }
            finally { LienSGBDM.SGBDM.ListeConnexions = before; }
        }
    }
}
