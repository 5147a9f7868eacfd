/*
 * Runs a card payment through CommunicationTpe against TerminalConcert and checks the status and
 * message it reports in three cases. An accepted payment also records the frame the terminal
 * received, a frame refused three times ends the payment, and a terminal out of service times out.
 * Paiement shows the calling form, subscribes to EvReponceTPE, starts Run and pumps messages until
 * the event fires. The WinForms collection keeps these window-driven tests from running in
 * parallel.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using LoadResources;
using Port;
using ProtConcert;
using Xunit;

namespace RepDaemon.Tests
{
    /// <summary>
    /// A card payment run by CommunicationTpe from a calling window, with the stand-in
    /// Concert terminal on the line (stubs/Concert).
    /// </summary>
    [Collection("WinForms")]
    public class P037_ConcertTests
    {
        private static EventArgsTPE Paiement(TerminalConcert Terminal, decimal Montant)
        {
            EventArgsTPE result = null;
            using (var caisse = new Form())
            using (var tpe = new CommunicationTpe(Terminal, caisse))
            {
                caisse.Show();
                // The handler is attached before Run so a result raised during the run is not
                // missed.
                tpe.EvReponceTPE += (sender, e) => result = e;
                // Till 7 and 978 are the values that reappear in the frame checked by the first
                // test.
                tpe.Run(Montant, 7, 978);
                // The result and the closing of the payment window come through the window's messages.
                var watch = Stopwatch.StartNew();
                // The 30-second bound makes a payment that never reports fail at Assert.NotNull
                // instead of hanging the run.
                while (result == null && watch.Elapsed < TimeSpan.FromSeconds(30))
                {
                    Application.DoEvents();
                    Thread.Sleep(10);
                }
                Assert.NotNull(result);
                caisse.Close();
            }
            return result;
        }

        [Fact]
        public void PaymentRunsTheConcertExchangeAndReportsTheTerminalsStatus()
        {
            var terminal = new TerminalConcert();
            EventArgsTPE result = Paiement(terminal, 12.50m);

            // Till 7, 12.50 in hundredths, "100", the currency and 10 spaces.
            Assert.Equal(new[] { "0700001250100978          " }, terminal.Trames);
            Assert.Equal(StatTpe.Transaction_acceptee, result.CodeTpe);
            Assert.Equal(LoadPack.StringFormat("Transaction acceptée : {0:n}", 12.50m), result.MessageTpe);
        }

        [Fact]
        public void AFrameRefusedThreeTimesEndsThePaymentAsNotCompleted()
        {
            // With Parasites at 3, every try is refused and no frame is recorded, so Trames stays
            // empty.
            var terminal = new TerminalConcert { Parasites = 3 };
            EventArgsTPE result = Paiement(terminal, 12.50m);

            Assert.Empty(terminal.Trames);
            Assert.Equal(StatTpe.Transaction_non_aboutie, result.CodeTpe);
            Assert.Equal(LoadPack.Translate("Trop d'erreur sur la ligne"), result.MessageTpe);
        }

        [Fact]
        public void ATerminalThatNeverAnswersTimesOut()
        {
            // A terminal not in service never answers, so the exchange ends on a timeout.
            var terminal = new TerminalConcert { EnService = false };
            EventArgsTPE result = Paiement(terminal, 12.50m);

            Assert.Equal(StatTpe.Transaction_non_aboutie, result.CodeTpe);
            // The expected text uses a fresh TimeoutException's message, so the assertion holds
            // whatever language the runtime uses for it.
            Assert.Equal(LoadPack.StringFormat("Erreur sur le TPE\n{0}", new TimeoutException().Message), result.MessageTpe);
        }
    }
}
