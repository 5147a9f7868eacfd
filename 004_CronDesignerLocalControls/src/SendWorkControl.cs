/*
 * Lets the user choose and configure where a scheduled task's result goes: local path, FTP, SMTP
 * email or internal messaging, picked from a SendWorkMethods combo box. UpdateWay shows only the
 * group for the selected method and resizes the control to fit it. The properties read and write
 * the inner controls directly. URLAddress maps to the SMTP fields or to the FTP configurator
 * depending on SelectedMethod, so the method must be chosen before the URL is assigned, which is
 * the order SetProtocol follows. LoadProfil fills an empty recipient address from the profile
 * table asynchronously, CheckData flags every missing or malformed field for the chosen method,
 * and the check button sends a real test message through SmtpClient.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using RepGestionBase.Utilitaire;
using TacheCron = RepGestionBase.Utilitaire.TacheCron;
using TemplateObjet.API;
using MelnoBex;
using AvForm;
using LoadResources;
using static LienSGBDM.SGBDM;
using DesignProgress;
using LienSGBDM;
using RepGestionSQL;
using NetworkLayer.Utilitaires;
using AvControl;
using Templates;
using System.Net;
using System.Net.Mail;

namespace CronDesigner.LocalControls
{
    public partial class SendWorkControl : VUserControl
    {
        /// <summary>
        /// Write-only; it only replaces the caption of the top settings group box.
        /// </summary>
        public string NomDuChamp { set { vGroupBox1.Text = value; } }
        [System.ComponentModel.Description("Active ou non la saisie du nom de fichier")]
        [System.ComponentModel.Category("Comportement")]
        public bool SaisieFilename
        {
            // Reflects only the text box's Enabled state, even though the setter also toggles its
            // label and explanation.
            get
            {
                return vTextBoxFileName.Enabled;
            }
            set
            {
                vTextBoxFileName.Enabled = value;
                vLabel1.Enabled = value;
                vExplainations1.Enabled = value;
            }
        }
        /// <summary>
        /// Both slash kinds are stripped on read and on write, so "a/b\c.csv" becomes "abc.csv" and
        /// the value stays free of path separators.
        /// </summary>
        public string Filename
        {
            get
            {
                return vTextBoxFileName.Text.Replace("/", "").Replace(@"\", "");
            }
            // Replace is called on the incoming value, so the setter needs a non-null string.
            set
            {
                vTextBoxFileName.Text = value.Replace("/", "").Replace(@"\", "");
            }
        }

        public string FilePath
        {
            get
            {
                return vTextBoxPath.Text;
            }
            set
            {
                vTextBoxPath.Text = value;
            }
        }

        public string EMail
        {
            get { return vTextBoxEM.Text; }
            set { vTextBoxEM.Text = value; }
        }

        public string Subject
        {
            get { return vTextBoxMailSubject.Text; }
            set { vTextBoxMailSubject.Text = value; }
        }

        /// <summary>
        /// The recipient list goes through the picker's Get/SetDestinatairesList string form.
        /// </summary>
        public string Destinataires
        {
            get { return iMailDestinataires1.GetDestinatairesList(); }
            set { iMailDestinataires1.SetDestinatairesList(value); }
        }

        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public VNWURL URLAddress
        {
            // Email builds a new VNWURL on each read, with the protocol "emails" when SSL is
            // checked and "email" otherwise, and the sender address stored in Path. Every other
            // method, including Local and IntermMessage, returns the FTP configurator's URL.
            get
            {
                if (SelectedMethod == TacheCron.SendWorkMethods.Email)//email
                {
                    VNWURL Url = new VNWURL();
                    Url.Host = vTextBoxHost.Text;
                    Url.User = vTextBoxUser.Text;
                    Url.Password = vTextBoxPass.Text;
                    Url.Protocol = vCheckBoxSSL.Checked ? "emails" : "email";
                    Url.Path = vTextAdressEmetteur.Text;
                    return Url;
                }
                else
                    return ftpConfigurator1.URL;
            }
            // Where the value lands depends on the current SelectedMethod, so set the method
            // first. Any protocol other than "emails" leaves SSL unchecked.
            set
            {
                if (SelectedMethod == TacheCron.SendWorkMethods.Email)//email
                {
                    vTextBoxHost.Text = value.Host;
                    vTextBoxUser.Text = value.User;
                    vTextBoxPass.Text = value.Password;
                    if (value.Protocol == "emails")
                        vCheckBoxSSL.Checked = true;
                    else
                        vCheckBoxSSL.Checked = false;
                    vTextAdressEmetteur.Text = value.Path;
                }
                else
                {
                    ftpConfigurator1.URL = value;
                }
            }
        }

        /// <summary>
        /// The cast needs the combo box to hold a selected SendWorkMethods value.
        /// </summary>
        public TacheCron.SendWorkMethods SelectedMethod
        {
            get
            {
                return (TacheCron.SendWorkMethods)avComboBoxEnum1.SelectedItem;
            }
            set
            {
                avComboBoxEnum1.SelectedItem = value;
            }
        }

        [System.ComponentModel.Description("Détermine si le nom des fichiers est automatique")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DefaultValue(false)]
        [System.ComponentModel.Category("SendWorkControl")]
        public bool AutoName
        {
            get { return _AutoName; }
            // When true, the file name box is locked and shows the translated word "Automatique".
            // When false, it is only re-enabled and that text stays until replaced, which is
            // enough to satisfy CheckData's non-empty test.
            set
            {
                _AutoName = value;
                if (value == true)
                {
                    vTextBoxFileName.Enabled = false;
                    vTextBoxFileName.Text = LoadPack.Translate("Automatique");
                }
                else
                {
                    vTextBoxFileName.Enabled = true;
                }
            }
        }

        private bool _AutoName;
        /// <summary>
        /// Defaults to true to match the designer, which creates vCompresser disabled.
        /// </summary>
        private bool _ForceEtatCompression = true;

        [System.ComponentModel.Description("Force l'état de la compression a son état actuel")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DefaultValue(true)]
        [System.ComponentModel.Category("SendWorkControl")]
        public bool ForceEtatCompression
        {
            get { return _ForceEtatCompression; }
            // When true, the compression checkbox is locked at whatever checked state it has now.
            set
            {
                _ForceEtatCompression = value;
                if (_ForceEtatCompression)
                {
                    vCompresser.Enabled = false;
                }
                else
                {
                    vCompresser.Enabled = true;
                }
            }
        }
        [System.ComponentModel.Description("état de la compression ")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DefaultValue(false)]
        [System.ComponentModel.Category("SendWorkControl")]
        public bool Compression
        {
            get { return vCompresser.Checked; }
            set { vCompresser.Checked = value; }
        }

        /// <summary>
        /// UpdateWay runs right after InitializeComponent so that only the group of the initial
        /// selection is visible. Recipient picker setup waits for Load because it needs the parent
        /// form.
        /// </summary>
        public SendWorkControl()
        {
            InitializeComponent();
            UpdateWay();

            this.Load += SendWorkControl_Load;
        }

        /// <summary>
        /// Replaces the internal recipient list, then appends the recipient identified by the
        /// profile number.
        /// </summary>
        public void SetDestinataireNoList(System.Windows.Forms.Form Parent, string Destinataires,string NoProfil)
        {
            this.iMailDestinataires1.SetDestinatairesList(Destinataires);
            this.iMailDestinataires1.AddDestinataireWithNo(NoProfil);
        }

        /// <summary>
        /// Does nothing in design mode. The SQL lookup runs only when no recipient address is typed
        /// yet; apostrophes are doubled inside the literal and a null profile becomes an empty
        /// string. The result arrives later through EmailFromProfil_DatasReady.
        /// </summary>
        public void LoadProfil(string NoProfil)
        {
            if (Parametre.Params.DesignMode)
                return;
            if (EMail == "")
            {
                SQLReader Reader = new SQLReader(TypeQuery.EasyScalar, "SELECT email FROM profil WHERE no_profil = '" + (NoProfil ?? "").Replace("'", "''") + "'");
                Reader.DatasReady += EmailFromProfil_DatasReady;
                Reader.BeginExecute(this.FindForm());
            }
            // Independently of the email lookup, an empty internal recipient list defaults to the
            // current user's name when a user is known.
            if (this.iMailDestinataires1.GetDestinatairesList() == "" && Replicateur.CurrentUser != null)
            {
                this.iMailDestinataires1.SetDestinatairesList(Replicateur.CurrentUser.Name);
            }
        }
        /// <summary>
        /// EMail is checked again because the user may have typed an address while the query was
        /// running. Convert.ToString turns a null scalar into an empty string.
        /// </summary>
        private void EmailFromProfil_DatasReady(SQLReader Reader, SQLReaderResult SqlDataResult)
        {
            if (this.EMail == "")
                this.EMail = System.Convert.ToString(SqlDataResult.ScalarResult);
        }

        /// <summary>
        /// Methods is a flag combination; each set flag keeps that value, in the order Email,
        /// Local, FTP, IntermMessage. For example, Email|FTP leaves two entries, and Cloud is never
        /// kept.
        /// </summary>
        public void ConsiderOnly(TacheCron.SendWorkMethods Methods)
        {
            List<object> Methodslist = new List<object>();
            if ((Methods & TacheCron.SendWorkMethods.Email) > 0)
                Methodslist.Add(TacheCron.SendWorkMethods.Email);
            if ((Methods & TacheCron.SendWorkMethods.Local) > 0)
                Methodslist.Add(TacheCron.SendWorkMethods.Local);
            if ((Methods & TacheCron.SendWorkMethods.FTP) > 0)
                Methodslist.Add(TacheCron.SendWorkMethods.FTP);
            if ((Methods & TacheCron.SendWorkMethods.IntermMessage) > 0)
                Methodslist.Add(TacheCron.SendWorkMethods.IntermMessage);


            this.avComboBoxEnum1.Filter(Methodslist.ToArray());
            // Filtering may change the selection, so the visible group is recomputed.
            UpdateWay();
        }
        /// <summary>
        /// Change events without a selection are ignored, because the SelectedMethod cast requires
        /// one.
        /// </summary>
        private void avComboBoxEnum1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (avComboBoxEnum1.SelectedItem != null)
            {
                UpdateWay();
            }
        }
        /// <summary>
        /// All four optional groups and their spacers are hidden first, then one pair is shown. The
        /// height becomes the top box plus that group plus its 12-pixel spacer plus 2; for Local
        /// with the designer sizes, that is 218 + 90 + 12 + 2 = 322. Cloud shows no group and
        /// leaves the height unchanged.
        /// </summary>
        private void UpdateWay()
        {
            try
            {
                this.SuspendLayout();
                ftpConfigurator1.Visible = false;
                vGroupBoxFile.Visible = false;
                vGroupBoxEmail.Visible = false;
                vGroupBoxIMsg.Visible = false;

                vPanel1.Visible = false;
                vPanel2.Visible = false;
                vPanel3.Visible = false;
                vPanel4.Visible = false;

                switch (SelectedMethod)
                {
                    case TacheCron.SendWorkMethods.Local://local
                        vPanel1.Visible = true;
                        vGroupBoxFile.Visible = true;
                        this.Height = vGroupBox1.Height + vGroupBoxFile.Height + vPanel1.Height + 2;
                        break;
                    case TacheCron.SendWorkMethods.FTP://ftp
                        vPanel3.Visible = true;
                        ftpConfigurator1.Visible = true;
                        this.Height = vGroupBox1.Height + ftpConfigurator1.Height + vPanel3.Height + 2;
                        break;
                    case TacheCron.SendWorkMethods.Email://email
                        vPanel2.Visible = true;
                        vGroupBoxEmail.Visible = true;
                        this.Height = vGroupBox1.Height + vGroupBoxEmail.Height + vPanel2.Height + 2;
                        break;
                    case TacheCron.SendWorkMethods.IntermMessage://msg
                        vPanel4.Visible = true;
                        vGroupBoxIMsg.Visible = true;
                        this.Height = vGroupBox1.Height + vGroupBoxIMsg.Height + vPanel4.Height + 2;
                        break;
                    case TacheCron.SendWorkMethods.Cloud:
                        break;
                }
            }
            finally
            {
                // Kept in finally so that layout resumes even if the switch throws.
                this.ResumeLayout();
            }
        }

        private bool IsEmailCorrect()
        {
            string[] LesMails = vTextBoxEM.Text.ToLower().Split(';');
            foreach (string UnMail in LesMails)
            {
                string RealMail = UnMail.Trim();
                if (RealMail != "" && !FormatString.IsMail(RealMail))
                {
                    new VCtrlHotSpot(vTextBoxEM, 150994970);//Format incorrect 
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// The result is discarded; the only feedback is the hot-spot shown by IsEmailCorrect.
        /// </summary>
        private void vTextBox1_Validated(object sender, EventArgs e)
        {
            IsEmailCorrect();
        }
        /// <summary>
        /// Failures are accumulated rather than returned early, so every faulty field gets its
        /// hot-spot in one pass. The file name is required for every method.
        /// </summary>
        public bool CheckData()
        {
            bool isok = true;
            if (vTextBoxFileName.Text == string.Empty)
            {
                new VCtrlHotSpot(vTextBoxFileName, 150994945);//Ce champ doit être renseigné
                isok = false;
            }
            switch (SelectedMethod)
            {
                case TacheCron.SendWorkMethods.Email:
                    // An empty recipient gets the "required" message; a filled one is checked for
                    // format instead, so only one hot-spot appears on that box.
                    if (vTextBoxEM.Text == string.Empty)
                    {
                        new VCtrlHotSpot(vTextBoxEM, 150994945);//Ce champ doit être renseigné
                        isok = false;
                    }
                    else if (!IsEmailCorrect())
                        isok = false;

                    // The sender address is optional but must be a valid address when present.
                    if ((vTextAdressEmetteur.Text != string.Empty) && !FormatString.IsMail(vTextAdressEmetteur.Text))
                    {
                        new VCtrlHotSpot(vTextAdressEmetteur, 150994945);
                        isok = false;
                    }
                    break;
                case TacheCron.SendWorkMethods.Local:
                    if (vTextBoxPath.Text == string.Empty)
                    {
                        new VCtrlHotSpot(vTextBoxPath, 150994945);//Ce champ doit être renseigné
                        isok = false;
                    }
                    break;
                case TacheCron.SendWorkMethods.FTP:
                    // FTP only requires the configurator's host to be filled in.
                    if (ftpConfigurator1.URL.Host == string.Empty)
                    {
                        new VCtrlHotSpot(ftpConfigurator1, 150994945);//Ce champ doit être renseigné
                        isok = false;
                    }
                    break;
                case TacheCron.SendWorkMethods.IntermMessage:
                    if (this.iMailDestinataires1.GetDestinatairesList() == string.Empty)
                    {
                        new VCtrlHotSpot(iMailDestinataires1, 150994945);//Ce champ doit être renseigné
                        isok = false;
                    }
                    break;
                case TacheCron.SendWorkMethods.Cloud:
                    break;
            }
            return isok;
        }
        /// <summary>
        /// Overwrites the explanatory text loaded from the resources in InitializeComponent.
        /// </summary>
        public void SetText(string Text)
        {
            vExplainations1.Text = Text;
        }

        /// <summary>
        /// FindForm returns null until the control sits on a form, which is why the picker is
        /// initialised here instead of in the constructor.
        /// </summary>
        private void SendWorkControl_Load(object sender, EventArgs e)
        {
            if (Parametre.Params.DesignMode)
                return;
            this.iMailDestinataires1.Init(this.FindForm(),null, false);
        }

        /// <summary>
        /// Maps the URL protocol to a method and fills the fields for that method. imap and imaps
        /// also select FTP, and any unknown protocol falls back to Email.
        /// </summary>
        public void SetProtocol(VNWURL URL, string FileName, string Email, string Sujet, string Destinataires)
        {
            switch (URL.Protocol)
            {
                case "sftp":
                case "pftp":
                case "ftps":
                case "imap":
                case "ftp":
                case "pftps":
                case "imaps":
                    this.SelectedMethod = TacheCron.SendWorkMethods.FTP;//ftp
                    break;
                case "file":
                    this.SelectedMethod = TacheCron.SendWorkMethods.Local;//local
                    FilePath = URL.Path;
                    break;
                case "imsg":
                    this.SelectedMethod = TacheCron.SendWorkMethods.IntermMessage;//msg
                    this.Destinataires = Destinataires;
                    break;
                case "email":
                case "emails":
                default:
                    this.SelectedMethod = TacheCron.SendWorkMethods.Email;//email
                    this.EMail = Email;
                    this.Subject = Sujet;
                    break;
            }
            // Assigned after SelectedMethod so that the setter routes it to the right fields. For
            // Local and IntermMessage it goes to the FTP configurator.
            URLAddress = URL;
            // An empty file name keeps whatever the box already shows, such as the AutoName text.
            if (FileName != string.Empty)
                Filename = FileName;
        }
        private void vButtonCheck_Click(object sender, EventArgs e)
        {
            // The trimmed host is written back to the box, so both the split and the success
            // message use it.
            vTextBoxHost.Text = vTextBoxHost.Text.Trim();
            // The host may carry a port as "host:port", for example "smtp.example.org:587" gives
            // host "smtp.example.org" and port 587. A non-numeric port is reported as a connection
            // error.
            string[] LesAdresses = vTextBoxHost.Text.Split(':');
            SmtpClient Client = null;
            // the only special part that you need to handle is where you
            // specify your port number in the smtp address:
            if (LesAdresses.Length == 1)
            {
                Client = new System.Net.Mail.SmtpClient(LesAdresses[0]);
            }
            else
            {
                try
                {
                    Client = new System.Net.Mail.SmtpClient(LesAdresses[0], System.Convert.ToInt32(LesAdresses[1]));
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this.FindForm(), ex.Message, LoadPack.StringFormat("Erreur de connexion"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }

            // The connection always goes over the network; the SSL checkbox drives EnableSsl.
            Client.DeliveryMethod = SmtpDeliveryMethod.Network;
            Client.EnableSsl = vCheckBoxSSL.Checked;
            // Credentials are always attached, even when the user and password boxes are empty.
            Client.Credentials = new NetworkCredential(vTextBoxUser.Text, vTextBoxPass.Text);

            bool IsFail = false;
            try
            {
                System.Net.Mail.MailMessage MailMessage = new System.Net.Mail.MailMessage();
                // The test message is sent from the sender address when filled in, otherwise from
                // vTextBoxEM; an empty or invalid value throws and is reported through the catch.
                MailMessage.From = new System.Net.Mail.MailAddress(vTextAdressEmetteur.Text.Trim() != "" ? vTextAdressEmetteur.Text.Trim() : vTextBoxEM.Text);

                // Every non-blank entry of the recipient box becomes a To address; an invalid one
                // throws and is reported by the catch below.
                string[] LesDestinataires = vTextBoxEM.Text.Split(';');
                foreach (string UnDestinataires in LesDestinataires)
                {
                    if (UnDestinataires.Trim() != string.Empty)
                        MailMessage.To.Add(new System.Net.Mail.MailAddress(UnDestinataires.Trim()));
                }
                // The sender box is trimmed in place, and a filled sender also receives the test
                // message.
                vTextAdressEmetteur.Text = (vTextAdressEmetteur.Text).Trim();
                if (vTextAdressEmetteur.Text != "")
                    MailMessage.To.Add(new System.Net.Mail.MailAddress(vTextAdressEmetteur.Text));
                MailMessage.Subject = "Test de connexion";
                MailMessage.Body = "Test de connexion";
                // Send is synchronous, so the form waits until the server accepts the message or
                // fails.
                Client.Send(MailMessage);
            }
            catch (Exception ex)
            {
                IsFail = true;
                MessageBox.Show(this.FindForm(), ex.Message, LoadPack.StringFormat("Erreur de connexion"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // The success message, naming the host, appears only when no exception was caught.
            if (!IsFail)
                MessageBox.Show(this.FindForm(), LoadPack.StringFormat("Connexion réalisée sur : {0}", vTextBoxHost.Text), LoadPack.StringFormat("Connexion"), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
