/*
 * Drives the internal mailbox window as profile 3001 through one message's life: read, moved to
 * the trash, then moved back to the inbox. The test inserts one message with a per-profile copy
 * for 3001 and 3002. It opens the window over a shown main form and reaches its private controls
 * by reflection. It then polls the database copy row with UiTest.PumpUntil until each asynchronous
 * action lands. The constructor installs the global pool and the replicator's current user, and
 * Dispose clears both before closing the pool.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using IMailer;
using LienSGBDM;
using Listes;
using norroZo.IMail;
using RepGestionSQL;
using TemplateObjet;
using Xunit;

namespace RepDaemon.Tests
{
    /// <summary>
    /// The internal mailbox window of profile 3001 ("marie") on the business-core database (its
    /// imessage tables) with the shipped profile-group tables.
    /// </summary>
    [Collection("WinForms")]
    public class P016_MailboxTests : IClassFixture<P030_033_BusinessCoreTests.Database>, IDisposable
    {
        private readonly P030_033_BusinessCoreTests.Database _Db;
        private readonly SqlConnectionsPool _Pool;

        public P016_MailboxTests(P030_033_BusinessCoreTests.Database db)
        {
            _Db = db;
            // Built on the same URL as the business-core daemon's own pool, so the window and the
            // fixture's Scalar calls see the same rows.
            _Pool = new SqlConnectionsPool { DbURL = db.Daemon.SqlPool.DbURL, MaxConcurrentConnect = 10 };
            SGBDM.ListeConnexions = _Pool;
            // The current user's No_Profil is what ties the window to the imessageprofil rows of
            // profile 3001.
            SGBDM.Replicateur = new LienReplicateur { CurrentUser = new LienReplicateur.Utilisateur { No_Profil = "3001", Name = "marie" } };
        }

        public void Dispose()
        {
            SGBDM.ListeConnexions = null;
            SGBDM.Replicateur = null;
            _Pool.CloseConnections(new ProgressTraitment());
        }

        /// <summary>
        /// Reads a private instance field by name; if the name is wrong, GetField returns null and
        /// the call throws NullReferenceException instead of returning a default.
        /// </summary>
        private static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        private object Copy(string column)
        {
            // Reads one column of profile 3001's copy row 9101, so the test can poll what the
            // window has written to the database.
            return _Db.Scalar($"SELECT {column} FROM imessageprofil WHERE no_imessageprofil = 9101");
        }

        private static void OpenFolder(BListView folders, string directory)
        {
            // Selects the folder row whose second cell holds the directory name; if no row
            // matches, the selection is left unchanged, and if several match, the last one wins.
            for (int i = 0; i < folders.Items.Count; i++)
                if ((string)folders.Items[i].data[1].donnee == directory)
                    folders.Selected = i;
        }

        [Fact]
        public void AMessageIsReadTrashedAndMovedBackInTheMailbox()
        {
            // One message with two INBOX copies, both with shown 0; copy 9102 belongs to profile
            // 3002 and lets the test check that actions on 3001's copy leave the other profile's
            // copy untouched.
            _Db.Scalar("INSERT INTO imessage (no_imessage, subject, fromname, toname, dateposted, message) VALUES (9100, 'Inventaire', 'paul', '3001', now(), 'Comptage <b>samedi</b>');" +
                       "INSERT INTO imessageprofil (no_imessageprofil, no_imessage, no_profil, directory, shown) VALUES (9101, 9100, 3001, 'INBOX', 0), (9102, 9100, 3002, 'INBOX', 0)");
            // Saved here and restored in the finally block, because the current user's params are
            // global to the process.
            var before = Parametre.CurrentUser.Params;
            var user = new UiTest.UserParams { No_Profil = "3001" };
            // The substituted params carry only profile 3001 and a ParamsFontLigne font.
            user.Values["ParamsFontLigne"] = new System.Drawing.Font("DejaVu Sans", 8.25F);
            Parametre.CurrentUser.Params = user;
            // As in the program, a main window is open behind the mailbox: the reads the mailbox
            // starts before it shows end on it.
            var main = AvForm.WindowsManager.Manager.MainWindow;
            var behind = new Form();
            behind.Show();
            AvForm.WindowsManager.Manager.MainWindow = behind;
            try
            {
                using (var box = new MsgReceiptBox())
                {
                    box.Show();
                    var folders = Field<BListView>(box, "listeBox");
                    var messages = Field<Browse.Browse>(box, "browseListMsg");
                    // Waits until at least three folders are listed, so INBOX and TRASH exist
                    // before OpenFolder searches for them.
                    UiTest.PumpUntil(() => folders.Items.Count >= 3);

                    OpenFolder(folders, MetierMsg.DirectoryINBOX);
                    UiTest.PumpUntil(() => messages.Items.Count == 1);
                    messages.Selected = 0;
                    // Selecting the message is enough to flip copy 9101's shown flag to 1 in the
                    // database; the reader's email is loaded asynchronously, hence the second
                    // wait.
                    UiTest.PumpUntil(() => Convert.ToInt32(Copy("shown")) == 1);
                    var reader = Field<CtrlIMailReader>(box, "ctrlIMailReader");
                    UiTest.PumpUntil(() => reader.Email != null);
                    Assert.Equal("Inventaire", reader.Email.Subject);

                    // Deleting from INBOX does not remove the copy: its directory becomes TRASH
                    // and the message leaves the INBOX list.
                    Field<ToolStripItem>(box, "toolStripButtonDelete").PerformClick();
                    UiTest.PumpUntil(() => (string)Copy("directory") == MetierMsg.DirectoryTRASH);
                    UiTest.PumpUntil(() => messages.Items.Count == 0);

                    OpenFolder(folders, MetierMsg.DirectoryTRASH);
                    UiTest.PumpUntil(() => messages.Items.Count == 1);
                    messages.Selected = 0;
                    // Deleting a message that is already in TRASH sends its copy back to INBOX.
                    Field<ToolStripItem>(box, "toolStripButtonDelete").PerformClick();
                    UiTest.PumpUntil(() => (string)Copy("directory") == MetierMsg.DirectoryINBOX);
                    // Profile 3002's copy is still unread after every step taken on 3001's copy.
                    Assert.Equal(0, _Db.Scalar("SELECT shown FROM imessageprofil WHERE no_imessageprofil = 9102"));
                }
            }
            finally
            {
                // Restored in reverse order of setup: params first, then the extra form is
                // disposed and the previous main window put back.
                Parametre.CurrentUser.Params = before;
                behind.Dispose();
                AvForm.WindowsManager.Manager.MainWindow = main;
            }
        }
    }
}
