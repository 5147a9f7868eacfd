using System.Windows.Forms;
using AvForm;

namespace IMailer
{
    /// <summary>
    /// Fenêtre d'un message : the message read in a window of its own.
    /// </summary>
    public class IMailReader : VForm
    {
        private readonly CtrlIMailReader _Reader = new CtrlIMailReader { Dock = DockStyle.Fill };

        public IMailReader(string NoIMessage, string Directory)
        {
            Size = new System.Drawing.Size(700, 500);
            Controls.Add(_Reader);
            _Reader.LoadIMail(NoIMessage, Directory);
        }
    }
}
