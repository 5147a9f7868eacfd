/*
 * Checks the background job runner Traitment and its progress window. Covered are the delayed
 * display, closing the window as a cancel, the lock on the calling window's inputs, the refusal of
 * a second start or of a forbidden user cancel, and a null guard on VProgressControl. The tests
 * register the work with OnDo and the end handler with OnEnd, then start with BeginExecute. They
 * pump messages through UiTest.PumpUntil until the asserted state appears.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using AvForm;
using DesignProgress;
using MelnoBex;
using TemplateObjet;
using Xunit;

namespace RepDaemon.Tests
{
    [Collection("WinForms")]
    public class P006_DesignProgressTests
    {
        class CallingWindow : VForm
        {
            public readonly VButton Button = new VButton { Text = "Calculer" };

            public CallingWindow()
            {
                Controls.Add(Button);
            }
        }

        [Fact]
        public void TraitmentOpensProgressWindowAfterDelayAndCancelsWhenItCloses()
        {
            using (var window = new CallingWindow())
            {
                window.Show();
                WindowsManager.Manager.MainWindow = window;
                // QuietTime 300 delays the window, so the check just after BeginExecute still sees
                // it hidden.
                var job = new Traitment("Calcul des stocks") { QuietTime = 300 };
                Exception error = null;
                bool ended = false;
                job.OnDo((source, stats) =>
                {
                    // This loop has no exit other than CancelCheck throwing, so the job can only
                    // end through the cancel.
                    while (true)
                    {
                        source.CancelCheck();
                        Thread.Sleep(20);
                    }
                }).OnEnd((Traitment source, Exception e, ref bool handled) =>
                {
                    error = e;
                    ended = true;
                    handled = true;
                });

                job.BeginExecute(window);
                Assert.False(job.ProgressWindowVisible);
                // The calling window's inputs are off while the job runs.
                Assert.False(window.Button.Enabled);
                UiTest.PumpUntil(() => job.ProgressWindowVisible && job.ProgressWindow.Visible);
                Assert.Equal("Calcul des stocks", job.ProgressWindow.Text);

                // Closing the progress window acts as the user's cancel, and the end handler is
                // then expected to receive a CancelException.
                job.ProgressWindow.Close();
                UiTest.PumpUntil(() => ended && !job.Executing);
                Assert.IsType<CancelException>(error);
                Assert.False(job.ProgressWindowVisible);
                Assert.True(window.Button.Enabled);
                window.Close();
            }
        }

        [Fact]
        public void TraitmentRefusesASecondStartAndAnUncancelableUserCancel()
        {
            var job = new Traitment("Calcul");
            var release = new ManualResetEvent(false);
            bool ended = false;
            // The work blocks on the event, which keeps the job running while the second start and
            // the cancel are tried.
            job.OnDo((source, stats) => release.WaitOne()).OnEnd((Traitment s, Exception e, ref bool h) => ended = true);
            job.BeginExecute(null);
            var second = Assert.Throws<Exception>(() => job.BeginExecute(null));
            Assert.Equal("Traitement déjà en cours!", second.Message);
            job.CanUserCancel = false;
            Assert.Throws<LoadResources.LException>(() => job.UserCancel());
            // Releasing the work and waiting for the end means no job is left running when the
            // next test starts.
            release.Set();
            UiTest.PumpUntil(() => ended && !job.Executing);
        }

        [Fact]
        public void ProgressControlRefusesNoStats()
        {
            using (var control = new VProgressControl())
                Assert.Throws<ArgumentNullException>(() => control.ProgressStats = null);
        }
    }
}
