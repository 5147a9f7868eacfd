/*
 * Edits a CronArgsBrilatix option set for a cron task, stored as an XML string. LoadFromString
 * parses the XML into the _OptionBrilatix field and copies its values into the send-work control,
 * the folder picker, the checkboxes and the code text box. SaveToString reads those controls back
 * into the same object and serializes it. _OptionBrilatix is only assigned in LoadFromString, so
 * that method must run before SaveToString. PostData does nothing.
 */
using MelnoBex;
using RepGestionBase.Utilitaire.TacheCron;
using TemplateObjet;
using piu_Jaldadex;
using LienSGBDM;
using System.Windows.Forms;

namespace Jaldadex
{
    public partial class ArgsBrilatix : VUserControl, ICronConfControl
    {
        public ArgsBrilatix()
        {
            InitializeComponent();
            // Limits the send control to the three methods that the switch in SaveToString
            // handles.
            sendWorkControl1.ConsiderOnly(SendWorkMethods.Envoi | SendWorkMethods.Ftp | SendWorkMethods.Fichier);
        }

        public void LoadFromString(string XML)
        {
            _OptionBrilatix = SerializableXml<CronArgsBrilatix>.LoadFromXML(XML);
            // A null parse result is replaced by default options, so the reads below never
            // dereference null.
            if (_OptionBrilatix == null)
                _OptionBrilatix = new CronArgsBrilatix();

            sendWorkControl1.SetProtocol(_OptionBrilatix.URL, "", _OptionBrilatix.EmailAddress, _OptionBrilatix.EmailSubject, "");
            sendWorkControl1.Compression = _OptionBrilatix.Compression;
            avRepertoire1.Repertoire = _OptionBrilatix.CheminFichier;
            checkNT.Checked = _OptionBrilatix.NonReTelechargement;
            vSupp.Checked = _OptionBrilatix.DeleteServeur;
            vAchive.Checked = _OptionBrilatix.Archive;
            vTextBoxListCode.Text = _OptionBrilatix.ListCode;
        }

        public void PostData(string NoProfil)
        {

        }

        public string SaveToString()
        {
            if (!(_VCtrlHotSpot1 == null))
                _VCtrlHotSpot1.Close();
            _VCtrlHotSpot1 = null;
            if (!(_VCtrlHotSpot2 == null))
                _VCtrlHotSpot2.Close();
            _VCtrlHotSpot2 = null;

            // Fichier keeps the existing URL object and only rewrites its protocol and path. Ftp
            // and Envoi replace the whole URL, and only Envoi also copies the email address and
            // subject.
            switch (sendWorkControl1.SelectedMethod)
            {
                case SendWorkMethods.Fichier:
                    _OptionBrilatix.URL.Protocol = "file";
                    _OptionBrilatix.URL.Path = sendWorkControl1.FilePath;
                    break;
                case SendWorkMethods.Ftp:
                    _OptionBrilatix.URL = sendWorkControl1.URLAddress;
                    break;
                case SendWorkMethods.Envoi:
                    _OptionBrilatix.URL = sendWorkControl1.URLAddress;
                    _OptionBrilatix.EmailAddress = sendWorkControl1.EMail;
                    _OptionBrilatix.EmailSubject = sendWorkControl1.Subject;
                    break;
            }
            // These fields are copied whichever send method is selected.
            _OptionBrilatix.Compression = sendWorkControl1.Compression;
            _OptionBrilatix.CheminFichier = avRepertoire1.Repertoire;
            _OptionBrilatix.NonReTelechargement = checkNT.Checked;
            _OptionBrilatix.DeleteServeur = vSupp.Checked;
            _OptionBrilatix.Archive = vAchive.Checked;
            _OptionBrilatix.ListCode = vTextBoxListCode.Text;

            return _OptionBrilatix.ToXml();
        }

    }
}
