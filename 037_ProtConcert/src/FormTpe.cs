/*
 * A modal-style wait window for a card payment. A 250 ms timer copies CommunicationTpe._Action
 * into the label, so the label shows the current step of the exchange. Annuler aborts the
 * exchange, reports it as an error and closes the window. The form does nothing with the terminal
 * until _CommunicationTpe is set from outside.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LoadResources;

namespace ProtConcert
{
    /// <summary>
    /// Fenêtre d'attente d'un paiement : it shows the step of the exchange, and Annuler abandons
    /// the payment (reported as not completed). CommunicationTpe closes it when the exchange ends.
    /// </summary>
    public class FormTpe : AvForm.VForm
    {
        /// <summary>
        /// Null until the communication code assigns it; both the display and the cancel button
        /// check for that.
        /// </summary>
        internal CommunicationTpe _CommunicationTpe;

        private readonly Label _Etat;
        private readonly Button _Annuler;
        private readonly Timer _Timer;

        public FormTpe()
        {
            Text = LoadPack.Translate("Paiement par carte");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(320, 110);
            // With no control box the window has no close button, so Annuler is the only way to
            // close it from the form.
            ControlBox = false;

            _Etat = new Label { Location = new Point(12, 12), Size = new Size(296, 50), TextAlign = ContentAlignment.MiddleCenter };
            _Annuler = new Button { Location = new Point(116, 72), Size = new Size(88, 26), Text = LoadPack.Translate("Annuler") };
            _Annuler.Click += _Annuler_Click;
            Controls.Add(_Etat);
            Controls.Add(_Annuler);

            _Timer = new Timer { Interval = 250 };
            // The Windows Forms timer raises Tick on the UI thread, so the label can be set
            // directly, up to four times a second.
            _Timer.Tick += delegate { Affiche(); };
            _Timer.Start();
        }

        private void Affiche()
        {
            if (_CommunicationTpe != null)
                _Etat.Text = _CommunicationTpe._Action;
        }

        private void _Annuler_Click(object sender, EventArgs e)
        {
            if (_CommunicationTpe != null)
            {
                // The exchange is aborted first, then recorded as an error with the translated
                // reason.
                _CommunicationTpe.Avorte();
                _CommunicationTpe.Erreur(LoadPack.Translate("Abandon de l'opération"));
            }
            // Closes even when no communication is attached.
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _Timer.Dispose();
            base.Dispose(disposing);
        }
    }
}
