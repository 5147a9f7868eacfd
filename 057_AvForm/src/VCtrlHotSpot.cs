using System.Collections.Generic;
using System.Windows.Forms;
using AvForm.HotSpot;
using LoadResources;

namespace AvForm
{
    /// <summary>
    /// Points the user at a control whose input is refused: the message is shown beside the
    /// control (an error mark with the text as its tip) until the control is next validated.
    /// Messages are given as text or as a message code of the product's catalogue.
    /// </summary>
    public class VCtrlHotSpot
    {
        /// <summary>
        /// Texts of the message codes the screens pass.
        /// </summary>
        static readonly Dictionary<int, string> _Messages = new Dictionary<int, string>
        {
            { 150994945, "Ce champ doit être renseigné" },
            { 150994970, "Format incorrect" },
        };

        static readonly ErrorProvider _Provider = new ErrorProvider { BlinkStyle = ErrorBlinkStyle.NeverBlink };

        public readonly Control Control;
        public readonly string Title;
        public readonly string Text;
        public readonly VCtrlHotSpotMode Mode;

        public VCtrlHotSpot(Control Ctrl, int MessageCode)
            : this(Ctrl, LoadPack.Translate("Saisie incorrecte"), MessageText(MessageCode), VCtrlHotSpotMode.Bulle)
        {
        }

        public VCtrlHotSpot(Control Ctrl, string Title, string Text, VCtrlHotSpotMode Mode)
        {
            Control = Ctrl;
            this.Title = Title;
            this.Text = Text;
            this.Mode = Mode;
            if (Ctrl == null)
                return;
            _Provider.SetError(Ctrl, Text);
            Ctrl.Validated += Clear;
        }

        /// <summary>
        /// Text of a message code ("Message n°…" for a code the catalogue does not hold).
        /// </summary>
        public static string MessageText(int MessageCode)
        {
            string text;
            if (_Messages.TryGetValue(MessageCode, out text))
                return LoadPack.Translate(text);
            return LoadPack.StringFormat("Message n°{0}", MessageCode);
        }

        /// <summary>
        /// Takes the message away.
        /// </summary>
        public void Close()
        {
            if (Control == null)
                return;
            Control.Validated -= Clear;
            _Provider.SetError(Control, "");
        }

        private void Clear(object sender, System.EventArgs e)
        {
            Close();
        }
    }
}
