/*
 * Edits a scheduled task's settings as a Windows Forms user control. LoadFromString turns an XML
 * string into a CronArgsSplioAPI object, kept in _OptionSpliot, and copies its values into the
 * controls. SaveToString reads the controls back into that same object and returns it as XML, so
 * LoadFromString must run first. Before saving, the server address and API key fields are checked;
 * if either is empty, a hotspot marker is shown and an empty string is returned instead of XML.
 * The store list is applied on load and applied again once its browse has been generated.
 */
using System;
using System.Drawing;
using System.IO;
using Filters;

using System.Windows.Forms;
using AvControl;
using AvForm;
using Browse;
using CronDesigner;
using piu_Splio;
using RepGestionBase.Utilitaire.TacheCron;
using RepCommon;
using TemplateObjet;
using AvTextBox;
using MelnoBex;

namespace Splio
{
    /// <summary>
    /// Implements ICronConfControl through LoadFromString, SaveToString and PostData.
    /// </summary>
    public class ArgsSplioAPI : VUserControl, ICronConfControl
    {
        #region Variables

        /// <summary>
        /// Markers that SaveToString shows on empty fields; they are kept so the next save can
        /// close them before it creates new ones.
        /// </summary>
        AvForm.VCtrlHotSpot _VCtrlHotSpot1 = null;
        AvForm.VCtrlHotSpot _VCtrlHotSpot2 = null;

        /// <summary>
        /// Options object shared by load and save. It is null until LoadFromString runs, and
        /// SaveToString changes it in place rather than building a new one.
        /// </summary>
        CronArgsSplioAPI _OptionSpliot;

        #endregion

        #region Constructeurs

        public ArgsSplioAPI()
        {
            InitializeComponent();
            // Limits the send control to three methods, which are exactly the three cases handled
            // by the switch in SaveToString.
            sendWorkControl1.ConsiderOnly(SendWorkMethods.FlatFile | SendWorkMethods.WebServer | SendWorkMethods.eMail);
        }

        #endregion

        #region Methodes
        void avMultiMagModele_BrowseGenerated(object sender, EventArgs e)
        {
            // Includes the store list again once the browse exists. The handler then removes
            // itself, so this runs once for each subscription made in LoadFromString.
            avMultiMagModele.IncludeListMags(_OptionSpliot.ListMagasin);
            avMultiMagModele.BrowseGenerated -= new System.EventHandler(avMultiMagModele_BrowseGenerated);
        }
        public void LoadFromString(string XML)
        {
            this._OptionSpliot = SerializableXml<CronArgsSplioAPI>.LoadFromXML(XML);

            // If deserialization gives null, a default object is used, so the steps below and
            // SaveToString always have an object to read and write.
            if (this._OptionSpliot == null)
                this._OptionSpliot = new CronArgsSplioAPI();

            // Passes the URL, email address and subject to the send control; the other two
            // arguments are left empty.
            sendWorkControl1.SetProtocol(_OptionSpliot.URL, "", _OptionSpliot.EmailAddress, _OptionSpliot.EmailSubject, "");
            ftpConfigurator1.URL = _OptionSpliot.URL2;

            vAdresse.Text = _OptionSpliot.DSN;
            vUnivers.Text = _OptionSpliot.Univers;
            vCleApi.Text = _OptionSpliot.CleAPI;

            avRechFile_ccv.ChoixNo = _OptionSpliot.no_magasin_ccv;
            avRechFile_rkr.ChoixNo = _OptionSpliot.no_magasin_rkr;
            avRechFile_rdh.ChoixNo = _OptionSpliot.no_magasin_rdh;
            avRechFile_max.ChoixNo = _OptionSpliot.no_magasin_max;
            avRechFile_mus.ChoixNo = _OptionSpliot.no_magasin_mus;

            vcarte_cado_web.Text = _OptionSpliot.carte_cado_web;
            vchq_cad.Text = _OptionSpliot.chq_cad;

            vMClient.Checked = _OptionSpliot.MiseANiveauClient;
            vJSONCSV.Checked = _OptionSpliot.JSONvsCSV;
            vTest.Checked = _OptionSpliot.test;
            vCheckNonTelecharger.Checked = _OptionSpliot.NonReTelechargement;
            vdelete.Checked = _OptionSpliot.DeleteServeur;

            // Applied now and again from the BrowseGenerated handler subscribed on the next line.
            this.avMultiMagModele.IncludeListMags(_OptionSpliot.ListMagasin);
            this.avMultiMagModele.BrowseGenerated += new System.EventHandler(avMultiMagModele_BrowseGenerated);
        }

        public void PostData(string NoProfil)
        {

        }

        public string SaveToString()
        {
            // Closes and clears earlier markers first, so repeated saves leave no old marker open.
            if (_VCtrlHotSpot1 != null)
                _VCtrlHotSpot1.Close();

            _VCtrlHotSpot1 = null;

            if (_VCtrlHotSpot2 != null)
                _VCtrlHotSpot2.Close();
            _VCtrlHotSpot2 = null;

            bool isOK = false;
            // Both fields are tested before returning, so when both are empty both markers are
            // created.
            if (vAdresse.Text == "")
            {
                isOK = true;
                _VCtrlHotSpot1 = new AvForm.VCtrlHotSpot(vAdresse, 150994945);
            }
            if (vCleApi.Text == "")
            {
                isOK = true;
                _VCtrlHotSpot2 = new AvForm.VCtrlHotSpot(vAdresse, 150994945);
            }

            // When a required field is empty, an empty string stands in for XML, and _OptionSpliot
            // is left as it was.
            if (isOK)
                return "";

            switch (sendWorkControl1.SelectedMethod)
            {
                case SendWorkMethods.FlatFile:
                    // For a flat file, the existing URL object is changed in place and keeps its
                    // other members; the other two cases replace it with the control's URLAddress.
                    this._OptionSpliot.URL.Protocol = "file";
                    this._OptionSpliot.URL.Path = sendWorkControl1.FilePath;
                    break;

                case SendWorkMethods.WebServer:
                    this._OptionSpliot.URL = sendWorkControl1.URLAddress;
                    break;

                case SendWorkMethods.eMail:
                    this._OptionSpliot.URL = sendWorkControl1.URLAddress;
                    this._OptionSpliot.EmailAddress = sendWorkControl1.EMail;
                    this._OptionSpliot.EmailSubject = sendWorkControl1.Subject;
                    break;
            }
            // URL2 is taken from the FTP configurator whatever send method is chosen.
            this._OptionSpliot.URL2 = ftpConfigurator1.URL;
            _OptionSpliot.DSN = vAdresse.Text.Trim().Replace("https://", "").Replace("http://", "");
            _OptionSpliot.Univers = vUnivers.Text.Trim();
            _OptionSpliot.CleAPI = vCleApi.Text.Trim();

            // The store list is read back from the multi-store control, replacing the loaded list.
            _OptionSpliot.ListMagasin = avMultiMagModele.GetListMags();

            _OptionSpliot.no_magasin_ccv = avRechFile_ccv.ChoixNo;
            _OptionSpliot.no_magasin_rkr = avRechFile_rkr.ChoixNo;
            _OptionSpliot.no_magasin_rdh = avRechFile_rdh.ChoixNo;
            _OptionSpliot.no_magasin_mus = avRechFile_mus.ChoixNo;
            _OptionSpliot.no_magasin_max = avRechFile_max.ChoixNo;
            _OptionSpliot.carte_cado_web = vcarte_cado_web.Text;
            _OptionSpliot.chq_cad = vchq_cad.Text;

            _OptionSpliot.test = vTest.Checked;

            _OptionSpliot.DeleteServeur = vdelete.Checked;
            _OptionSpliot.NonReTelechargement = vCheckNonTelecharger.Checked;
            _OptionSpliot.MiseANiveauClient = vMClient.Checked;
            _OptionSpliot.JSONvsCSV = vJSONCSV.Checked;
            // ToXml serializes the whole object, including any members this control never shows.
            return _OptionSpliot.ToXml();
        }

        #endregion

        #region Code généré par le Concepteur de composants

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;



        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container only on an explicit dispose; the base class then
            // releases the rest.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Code généré par le Concepteur de composants

        // Required method for Designer support - do not modify 
        // the contents of this method with the code editor.

        private VPanel vPanel1;
        private MelnoBex.VTooltip vTooltip1;
        private BrowseColumnHeader browseColumnHeader1;
        private BrowseColumnHeader browseColumnHeader2;
        private BrowseColumnHeader browseColumnHeader3;
        private BrowseColumnHeader browseColumnHeader4;
        private MelnoBex.VLabel vLabel2;
        private MelnoBex.VTextBox vCleApi;
        private MelnoBex.VLabel vLabel3;
        private MelnoBex.VTextBox vUnivers;
        private MelnoBex.VLabel vLabel1;
        private MelnoBex.VTextBox vAdresse;
        private MelnoBex.VLabel vLabel7;
        private AvControl.AvMultiMag avMultiMagModele;
        private MelnoBex.VLabel vLabel9;
        private MelnoBex.VLabel vLabel8;
        private MelnoBex.VLabel vLabel6;
        private MelnoBex.VLabel vLabel5;
        private MelnoBex.VLabel vLabel4;
        /// <summary>
        /// All five search fields look up T_GESTION_SPLIO; their ChoixNo values are saved as the
        /// matching no_magasin_* options.
        /// </summary>
        private AvTextBox.AvRechFile avRechFile_max;
        private AvTextBox.AvRechFile avRechFile_rdh;
        private AvTextBox.AvRechFile avRechFile_rkr;
        private AvTextBox.AvRechFile avRechFile_mus;
        private AvTextBox.AvRechFile avRechFile_ccv;
        private MelnoBex.VCheckBox vMClient;
        private MelnoBex.VCheckBox vJSONCSV;
        private CronDesigner.LocalControls.SendWorkControl sendWorkControl1;
        private MelnoBex.VTextBox vchq_cad;
        private MelnoBex.VLabel vLabel11;
        private MelnoBex.VTextBox vcarte_cado_web;
        private MelnoBex.VLabel vLabel10;
        private MelnoBex.VCheckBox vTest;
        private MelnoBex.VLabel vLabel13;
        private MelnoBex.VLabel vLabel12;
        private AvControl.FTPConfigurator ftpConfigurator1;
        private MelnoBex.VCheckBox vCheckNonTelecharger;
        private MelnoBex.VCheckBox vdelete;

        /// <summary>
        /// Creates the controls, adds all of them to vPanel1, which fills this control, and keeps
        /// layout suspended until every property is set. avMultiMagModele starts disabled, and the
        /// browse column headers are configured here but not added to any control in this method.
        /// </summary>
        private void InitializeComponent()
        {
            this.browseColumnHeader2 = new BrowseColumnHeader();
            this.browseColumnHeader1 = new BrowseColumnHeader();
            this.vPanel1 = new MelnoBex.VPanel();
            this.vdelete = new MelnoBex.VCheckBox();
            this.vCheckNonTelecharger = new MelnoBex.VCheckBox();
            this.ftpConfigurator1 = new AvControl.FTPConfigurator();
            this.vLabel13 = new MelnoBex.VLabel();
            this.vLabel12 = new MelnoBex.VLabel();
            this.vTest = new MelnoBex.VCheckBox();
            this.vchq_cad = new MelnoBex.VTextBox();
            this.vLabel11 = new MelnoBex.VLabel();
            this.vcarte_cado_web = new MelnoBex.VTextBox();
            this.vLabel10 = new MelnoBex.VLabel();
            this.sendWorkControl1 = new CronDesigner.LocalControls.SendWorkControl();
            this.vJSONCSV = new MelnoBex.VCheckBox();
            this.vMClient = new MelnoBex.VCheckBox();
            this.avRechFile_max = new AvTextBox.AvRechFile();
            this.avRechFile_rdh = new AvTextBox.AvRechFile();
            this.avRechFile_rkr = new AvTextBox.AvRechFile();
            this.avRechFile_mus = new AvTextBox.AvRechFile();
            this.avRechFile_ccv = new AvTextBox.AvRechFile();
            this.vLabel9 = new MelnoBex.VLabel();
            this.vLabel8 = new MelnoBex.VLabel();
            this.vLabel6 = new MelnoBex.VLabel();
            this.vLabel5 = new MelnoBex.VLabel();
            this.vLabel4 = new MelnoBex.VLabel();
            this.vLabel2 = new MelnoBex.VLabel();
            this.avMultiMagModele = new AvControl.AvMultiMag();
            this.vCleApi = new MelnoBex.VTextBox();
            this.vLabel3 = new MelnoBex.VLabel();
            this.vUnivers = new MelnoBex.VTextBox();
            this.vLabel1 = new MelnoBex.VLabel();
            this.vAdresse = new MelnoBex.VTextBox();
            this.vLabel7 = new MelnoBex.VLabel();
            this.browseColumnHeader3 = new BrowseColumnHeader();
            this.browseColumnHeader4 = new BrowseColumnHeader();
            this.vTooltip1 = new MelnoBex.VTooltip();
            this.vPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // browseColumnHeader2
            // 
            this.browseColumnHeader2.AutoGt = true;
            this.browseColumnHeader2.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeader2.ColForeColor = System.Drawing.Color.Black;
            this.browseColumnHeader2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeader2.ForeColor = System.Drawing.SystemColors.ControlText;
            this.browseColumnHeader2.IconPackImg = null;
            this.browseColumnHeader2.ImageIndex = 0;
            this.browseColumnHeader2.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.browseColumnHeader2.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeader2.Width = 90;
            // 
            // browseColumnHeader1
            // 
            this.browseColumnHeader1.AutoGt = true;
            this.browseColumnHeader1.AutoTrie = false;
            this.browseColumnHeader1.ChampSQL = "''";
            this.browseColumnHeader1.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeader1.ColForeColor = System.Drawing.Color.Black;
            this.browseColumnHeader1.ColonneEdit = true;
            this.browseColumnHeader1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeader1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.browseColumnHeader1.FormatChamp = RepCommon.ColumnCasing.ForceMaj;
            this.browseColumnHeader1.IconPackImg = null;
            this.browseColumnHeader1.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.browseColumnHeader1.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeader1.Width = 120;
            // 
            // vPanel1
            // 
            this.vPanel1.BackColor = System.Drawing.SystemColors.Control;
            this.vPanel1.Controls.Add(this.vdelete);
            this.vPanel1.Controls.Add(this.vCheckNonTelecharger);
            this.vPanel1.Controls.Add(this.ftpConfigurator1);
            this.vPanel1.Controls.Add(this.vLabel13);
            this.vPanel1.Controls.Add(this.vLabel12);
            this.vPanel1.Controls.Add(this.vTest);
            this.vPanel1.Controls.Add(this.vchq_cad);
            this.vPanel1.Controls.Add(this.vLabel11);
            this.vPanel1.Controls.Add(this.vcarte_cado_web);
            this.vPanel1.Controls.Add(this.vLabel10);
            this.vPanel1.Controls.Add(this.sendWorkControl1);
            this.vPanel1.Controls.Add(this.vJSONCSV);
            this.vPanel1.Controls.Add(this.vMClient);
            this.vPanel1.Controls.Add(this.avRechFile_max);
            this.vPanel1.Controls.Add(this.avRechFile_rdh);
            this.vPanel1.Controls.Add(this.avRechFile_rkr);
            this.vPanel1.Controls.Add(this.avRechFile_mus);
            this.vPanel1.Controls.Add(this.avRechFile_ccv);
            this.vPanel1.Controls.Add(this.vLabel9);
            this.vPanel1.Controls.Add(this.vLabel8);
            this.vPanel1.Controls.Add(this.vLabel6);
            this.vPanel1.Controls.Add(this.vLabel5);
            this.vPanel1.Controls.Add(this.vLabel4);
            this.vPanel1.Controls.Add(this.vLabel2);
            this.vPanel1.Controls.Add(this.avMultiMagModele);
            this.vPanel1.Controls.Add(this.vCleApi);
            this.vPanel1.Controls.Add(this.vLabel3);
            this.vPanel1.Controls.Add(this.vUnivers);
            this.vPanel1.Controls.Add(this.vLabel1);
            this.vPanel1.Controls.Add(this.vAdresse);
            this.vPanel1.Controls.Add(this.vLabel7);
            this.vPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.vPanel1.Location = new System.Drawing.Point(0, 0);
            this.vPanel1.Name = "vPanel1";
            this.vPanel1.Padding = new System.Windows.Forms.Padding(5);
            this.vPanel1.Size = new System.Drawing.Size(1400, 700);
            this.vPanel1.TabIndex = 0;
            this.vTooltip1.SetToolTip(this.vPanel1, "");
            // 
            // vdelete
            // 
            this.vdelete.AutoSize = true;
            this.vdelete.BackColor = System.Drawing.SystemColors.Control;
            this.vdelete.ImageFromIconPack = null;
            this.vdelete.Location = new System.Drawing.Point(337, 201);
            this.vdelete.Name = "vdelete";
            this.vdelete.Size = new System.Drawing.Size(191, 17);
            this.vdelete.TabIndex = 39;
            this.vdelete.Text = "Supprimer les fichiers sur le serveur";
            this.vTooltip1.SetToolTip(this.vdelete, "");
            this.vdelete.UseVisualStyleBackColor = true;
            // 
            // vCheckNonTelecharger
            // 
            this.vCheckNonTelecharger.AutoSize = true;
            this.vCheckNonTelecharger.BackColor = System.Drawing.SystemColors.Control;
            this.vCheckNonTelecharger.ImageFromIconPack = null;
            this.vCheckNonTelecharger.Location = new System.Drawing.Point(337, 178);
            this.vCheckNonTelecharger.Name = "vCheckNonTelecharger";
            this.vCheckNonTelecharger.Size = new System.Drawing.Size(204, 17);
            this.vCheckNonTelecharger.TabIndex = 38;
            this.vCheckNonTelecharger.Text = "Contrôler les dates de téléchargement";
            this.vTooltip1.SetToolTip(this.vCheckNonTelecharger, "");
            this.vCheckNonTelecharger.UseVisualStyleBackColor = true;
            // 
            // ftpConfigurator1
            // 
            this.ftpConfigurator1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.ftpConfigurator1.BackColor = System.Drawing.SystemColors.Control;
            this.ftpConfigurator1.Location = new System.Drawing.Point(999, 27);
            this.ftpConfigurator1.Name = "ftpConfigurator1";
            this.ftpConfigurator1.Size = new System.Drawing.Size(392, 144);
            this.ftpConfigurator1.TabIndex = 37;
            this.vTooltip1.SetToolTip(this.ftpConfigurator1, "");
            // 
            // vLabel13
            // 
            this.vLabel13.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.vLabel13.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel13.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel13.Location = new System.Drawing.Point(996, 5);
            this.vLabel13.Name = "vLabel13";
            this.vLabel13.Size = new System.Drawing.Size(381, 19);
            this.vLabel13.TabIndex = 36;
            this.vLabel13.Text = "Importation des blacklistes";
            this.vLabel13.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vTooltip1.SetToolTip(this.vLabel13, "");
            // 
            // vLabel12
            // 
            this.vLabel12.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.vLabel12.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel12.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel12.Location = new System.Drawing.Point(579, 5);
            this.vLabel12.Name = "vLabel12";
            this.vLabel12.Size = new System.Drawing.Size(139, 16);
            this.vLabel12.TabIndex = 35;
            this.vLabel12.Text = "FTP d\'export pour les CSV d\'initialisation";
            this.vLabel12.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vTooltip1.SetToolTip(this.vLabel12, "");
            // 
            // vTest
            // 
            this.vTest.AutoSize = true;
            this.vTest.BackColor = System.Drawing.SystemColors.Control;
            this.vTest.ImageFromIconPack = null;
            this.vTest.Location = new System.Drawing.Point(337, 224);
            this.vTest.Name = "vTest";
            this.vTest.Size = new System.Drawing.Size(80, 17);
            this.vTest.TabIndex = 33;
            this.vTest.Text = "Test 10000";
            this.vTooltip1.SetToolTip(this.vTest, "");
            this.vTest.UseVisualStyleBackColor = true;
            // 
            // vchq_cad
            // 
            this.vchq_cad.ForceColor = false;
            this.vchq_cad.Location = new System.Drawing.Point(153, 268);
            this.vchq_cad.MaxLength = 3600;
            this.vchq_cad.Name = "vchq_cad";
            this.vchq_cad.Size = new System.Drawing.Size(162, 20);
            this.vchq_cad.SupportTransparency = false;
            this.vchq_cad.TabIndex = 32;
            this.vchq_cad.TextInterieur = "";
            this.vTooltip1.SetToolTip(this.vchq_cad, "");
            // 
            // vLabel11
            // 
            this.vLabel11.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel11.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel11.Location = new System.Drawing.Point(8, 268);
            this.vLabel11.Name = "vLabel11";
            this.vLabel11.Size = new System.Drawing.Size(127, 20);
            this.vLabel11.TabIndex = 31;
            this.vLabel11.Text = "chq_cad";
            this.vLabel11.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vTooltip1.SetToolTip(this.vLabel11, "");
            // 
            // vcarte_cado_web
            // 
            this.vcarte_cado_web.ForceColor = false;
            this.vcarte_cado_web.Location = new System.Drawing.Point(153, 244);
            this.vcarte_cado_web.MaxLength = 3600;
            this.vcarte_cado_web.Name = "vcarte_cado_web";
            this.vcarte_cado_web.Size = new System.Drawing.Size(162, 20);
            this.vcarte_cado_web.SupportTransparency = false;
            this.vcarte_cado_web.TabIndex = 30;
            this.vcarte_cado_web.TextInterieur = "";
            this.vTooltip1.SetToolTip(this.vcarte_cado_web, "");
            // 
            // vLabel10
            // 
            this.vLabel10.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel10.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel10.Location = new System.Drawing.Point(8, 244);
            this.vLabel10.Name = "vLabel10";
            this.vLabel10.Size = new System.Drawing.Size(127, 20);
            this.vLabel10.TabIndex = 29;
            this.vLabel10.Text = "carte_cado_web";
            this.vLabel10.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vTooltip1.SetToolTip(this.vLabel10, "");
            // 
            // sendWorkControl1
            // 
            this.sendWorkControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.sendWorkControl1.AutoName = true;
            this.sendWorkControl1.BackColor = System.Drawing.SystemColors.Control;
            this.sendWorkControl1.Destinataires = "";
            this.sendWorkControl1.EMail = "";
            this.sendWorkControl1.Filename = "Automatique";
            this.sendWorkControl1.FilePath = "";
            this.sendWorkControl1.ForceEtatCompression = false;
            this.sendWorkControl1.Location = new System.Drawing.Point(582, 27);
            this.sendWorkControl1.MinimumSize = new System.Drawing.Size(398, 649);
            this.sendWorkControl1.Name = "sendWorkControl1";
            this.sendWorkControl1.SaisieFilename = false;
            this.sendWorkControl1.SelectedMethod = RepGestionBase.Utilitaire.TacheCron.SendWorkMethods.WebServer;
            this.sendWorkControl1.Size = new System.Drawing.Size(398, 665);
            this.sendWorkControl1.Subject = "";
            this.sendWorkControl1.TabIndex = 28;
            this.vTooltip1.SetToolTip(this.sendWorkControl1, "");
            // 
            // vJSONCSV
            // 
            this.vJSONCSV.AutoSize = true;
            this.vJSONCSV.BackColor = System.Drawing.SystemColors.Control;
            this.vJSONCSV.ImageFromIconPack = null;
            this.vJSONCSV.Location = new System.Drawing.Point(337, 268);
            this.vJSONCSV.Name = "vJSONCSV";
            this.vJSONCSV.Size = new System.Drawing.Size(101, 17);
            this.vJSONCSV.TabIndex = 19;
            this.vJSONCSV.Text = "JSON vers CSV";
            this.vTooltip1.SetToolTip(this.vJSONCSV, "");
            this.vJSONCSV.UseVisualStyleBackColor = true;
            // 
            // vMClient
            // 
            this.vMClient.AutoSize = true;
            this.vMClient.BackColor = System.Drawing.SystemColors.Control;
            this.vMClient.ImageFromIconPack = null;
            this.vMClient.Location = new System.Drawing.Point(337, 247);
            this.vMClient.Name = "vMClient";
            this.vMClient.Size = new System.Drawing.Size(120, 17);
            this.vMClient.TabIndex = 18;
            this.vMClient.Text = "Mise à niveau client";
            this.vTooltip1.SetToolTip(this.vMClient, "");
            this.vMClient.UseVisualStyleBackColor = true;
            // 
            // avRechFile_max
            // 
            this.avRechFile_max.BackColor = System.Drawing.SystemColors.Control;
            this.avRechFile_max.FormSize = new System.Drawing.Size(0, 0);
            this.avRechFile_max.IgnoreRef = "";
            this.avRechFile_max.Location = new System.Drawing.Point(153, 210);
            this.avRechFile_max.MaxLength = 0;
            this.avRechFile_max.Name = "avRechFile_max";
            this.avRechFile_max.Size = new System.Drawing.Size(161, 23);
            this.avRechFile_max.TabIndex = 15;
            this.avRechFile_max.TableToUse = AvTextBox.AvRechFile.table.T_GESTION_SPLIO;
            this.vTooltip1.SetToolTip(this.avRechFile_max, "");
            // 
            // avRechFile_rdh
            // 
            this.avRechFile_rdh.BackColor = System.Drawing.SystemColors.Control;
            this.avRechFile_rdh.FormSize = new System.Drawing.Size(0, 0);
            this.avRechFile_rdh.IgnoreRef = "";
            this.avRechFile_rdh.Location = new System.Drawing.Point(153, 185);
            this.avRechFile_rdh.MaxLength = 0;
            this.avRechFile_rdh.Name = "avRechFile_rdh";
            this.avRechFile_rdh.Size = new System.Drawing.Size(161, 23);
            this.avRechFile_rdh.TabIndex = 13;
            this.avRechFile_rdh.TableToUse = AvTextBox.AvRechFile.table.T_GESTION_SPLIO;
            this.vTooltip1.SetToolTip(this.avRechFile_rdh, "");
            // 
            // avRechFile_rkr
            // 
            this.avRechFile_rkr.BackColor = System.Drawing.SystemColors.Control;
            this.avRechFile_rkr.FormSize = new System.Drawing.Size(0, 0);
            this.avRechFile_rkr.IgnoreRef = "";
            this.avRechFile_rkr.Location = new System.Drawing.Point(153, 160);
            this.avRechFile_rkr.MaxLength = 0;
            this.avRechFile_rkr.Name = "avRechFile_rkr";
            this.avRechFile_rkr.Size = new System.Drawing.Size(161, 23);
            this.avRechFile_rkr.TabIndex = 11;
            this.avRechFile_rkr.TableToUse = AvTextBox.AvRechFile.table.T_GESTION_SPLIO;
            this.vTooltip1.SetToolTip(this.avRechFile_rkr, "");
            // 
            // avRechFile_mus
            // 
            this.avRechFile_mus.BackColor = System.Drawing.SystemColors.Control;
            this.avRechFile_mus.FormSize = new System.Drawing.Size(0, 0);
            this.avRechFile_mus.IgnoreRef = "";
            this.avRechFile_mus.Location = new System.Drawing.Point(153, 137);
            this.avRechFile_mus.MaxLength = 0;
            this.avRechFile_mus.Name = "avRechFile_mus";
            this.avRechFile_mus.Size = new System.Drawing.Size(161, 23);
            this.avRechFile_mus.TabIndex = 9;
            this.avRechFile_mus.TableToUse = AvTextBox.AvRechFile.table.T_GESTION_SPLIO;
            this.vTooltip1.SetToolTip(this.avRechFile_mus, "");
            // 
            // avRechFile_ccv
            // 
            this.avRechFile_ccv.BackColor = System.Drawing.SystemColors.Control;
            this.avRechFile_ccv.FormSize = new System.Drawing.Size(0, 0);
            this.avRechFile_ccv.IgnoreRef = "";
            this.avRechFile_ccv.Location = new System.Drawing.Point(153, 112);
            this.avRechFile_ccv.MaxLength = 0;
            this.avRechFile_ccv.Name = "avRechFile_ccv";
            this.avRechFile_ccv.Size = new System.Drawing.Size(161, 23);
            this.avRechFile_ccv.TabIndex = 7;
            this.avRechFile_ccv.TableToUse = AvTextBox.AvRechFile.table.T_GESTION_SPLIO;
            this.vTooltip1.SetToolTip(this.avRechFile_ccv, "");
            // 
            // vLabel9
            // 
            this.vLabel9.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel9.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel9.Location = new System.Drawing.Point(8, 210);
            this.vLabel9.Name = "vLabel9";
            this.vLabel9.Size = new System.Drawing.Size(139, 19);
            this.vLabel9.TabIndex = 14;
            this.vLabel9.Text = "max";
            this.vLabel9.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vTooltip1.SetToolTip(this.vLabel9, "");
            // 
            // vLabel8
            // 
            this.vLabel8.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel8.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel8.Location = new System.Drawing.Point(8, 185);
            this.vLabel8.Name = "vLabel8";
            this.vLabel8.Size = new System.Drawing.Size(139, 19);
            this.vLabel8.TabIndex = 12;
            this.vLabel8.Text = "rdh";
            this.vLabel8.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vTooltip1.SetToolTip(this.vLabel8, "");
            // 
            // vLabel6
            // 
            this.vLabel6.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel6.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel6.Location = new System.Drawing.Point(8, 160);
            this.vLabel6.Name = "vLabel6";
            this.vLabel6.Size = new System.Drawing.Size(139, 19);
            this.vLabel6.TabIndex = 10;
            this.vLabel6.Text = "rkr";
            this.vLabel6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vTooltip1.SetToolTip(this.vLabel6, "");
            // 
            // vLabel5
            // 
            this.vLabel5.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel5.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel5.Location = new System.Drawing.Point(8, 137);
            this.vLabel5.Name = "vLabel5";
            this.vLabel5.Size = new System.Drawing.Size(139, 19);
            this.vLabel5.TabIndex = 8;
            this.vLabel5.Text = "mus";
            this.vLabel5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vTooltip1.SetToolTip(this.vLabel5, "");
            // 
            // vLabel4
            // 
            this.vLabel4.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel4.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel4.Location = new System.Drawing.Point(8, 112);
            this.vLabel4.Name = "vLabel4";
            this.vLabel4.Size = new System.Drawing.Size(139, 19);
            this.vLabel4.TabIndex = 6;
            this.vLabel4.Text = "ccv";
            this.vLabel4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vTooltip1.SetToolTip(this.vLabel4, "");
            // 
            // vLabel2
            // 
            this.vLabel2.Location = new System.Drawing.Point(8, 288);
            this.vLabel2.Name = "vLabel2";
            this.vLabel2.Size = new System.Drawing.Size(468, 26);
            this.vLabel2.TabIndex = 16;
            this.vLabel2.Text = "Magasins à traiter";
            this.vLabel2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vTooltip1.SetToolTip(this.vLabel2, "");
            // 
            // avMultiMagModele
            // 
            this.avMultiMagModele.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
            this.avMultiMagModele.BackColor = System.Drawing.SystemColors.Control;
            this.avMultiMagModele.Enabled = false;
            this.avMultiMagModele.LiaisonFiltre = null;
            this.avMultiMagModele.Location = new System.Drawing.Point(5, 318);
            this.avMultiMagModele.Margin = new System.Windows.Forms.Padding(4);
            this.avMultiMagModele.Name = "avMultiMagModele";
            this.avMultiMagModele.Size = new System.Drawing.Size(570, 377);
            this.avMultiMagModele.TabIndex = 17;
            this.vTooltip1.SetToolTip(this.avMultiMagModele, "");
            // 
            // vCleApi
            // 
            this.vCleApi.ForceColor = false;
            this.vCleApi.Location = new System.Drawing.Point(153, 88);
            this.vCleApi.MaxLength = 3600;
            this.vCleApi.Name = "vCleApi";
            this.vCleApi.Size = new System.Drawing.Size(162, 20);
            this.vCleApi.SupportTransparency = false;
            this.vCleApi.TabIndex = 5;
            this.vCleApi.TextInterieur = "";
            this.vTooltip1.SetToolTip(this.vCleApi, "");
            // 
            // vLabel3
            // 
            this.vLabel3.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel3.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel3.Location = new System.Drawing.Point(8, 88);
            this.vLabel3.Name = "vLabel3";
            this.vLabel3.Size = new System.Drawing.Size(139, 15);
            this.vLabel3.TabIndex = 4;
            this.vLabel3.Text = "Clé API";
            this.vLabel3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vTooltip1.SetToolTip(this.vLabel3, "");
            // 
            // vUnivers
            // 
            this.vUnivers.ForceColor = false;
            this.vUnivers.Location = new System.Drawing.Point(153, 62);
            this.vUnivers.MaxLength = 3600;
            this.vUnivers.Name = "vUnivers";
            this.vUnivers.Size = new System.Drawing.Size(162, 20);
            this.vUnivers.SupportTransparency = false;
            this.vUnivers.TabIndex = 3;
            this.vUnivers.TextInterieur = "";
            this.vTooltip1.SetToolTip(this.vUnivers, "");
            // 
            // vLabel1
            // 
            this.vLabel1.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel1.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel1.Location = new System.Drawing.Point(8, 62);
            this.vLabel1.Name = "vLabel1";
            this.vLabel1.Size = new System.Drawing.Size(139, 16);
            this.vLabel1.TabIndex = 2;
            this.vLabel1.Text = "Univers";
            this.vLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vTooltip1.SetToolTip(this.vLabel1, "");
            // 
            // vAdresse
            // 
            this.vAdresse.ForceColor = false;
            this.vAdresse.Location = new System.Drawing.Point(153, 36);
            this.vAdresse.MaxLength = 3600;
            this.vAdresse.Name = "vAdresse";
            this.vAdresse.Size = new System.Drawing.Size(162, 20);
            this.vAdresse.SupportTransparency = false;
            this.vAdresse.TabIndex = 1;
            this.vAdresse.TextInterieur = "";
            this.vTooltip1.SetToolTip(this.vAdresse, "");
            // 
            // vLabel7
            // 
            this.vLabel7.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel7.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel7.Location = new System.Drawing.Point(8, 36);
            this.vLabel7.Name = "vLabel7";
            this.vLabel7.Size = new System.Drawing.Size(139, 16);
            this.vLabel7.TabIndex = 0;
            this.vLabel7.Text = "Adresse du serveur";
            this.vLabel7.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vTooltip1.SetToolTip(this.vLabel7, "");
            // 
            // browseColumnHeader3
            // 
            this.browseColumnHeader3.AutoGt = true;
            this.browseColumnHeader3.ChampSQL = "t.Nom";
            this.browseColumnHeader3.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeader3.ColForeColor = System.Drawing.Color.Black;
            this.browseColumnHeader3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeader3.ForeColor = System.Drawing.SystemColors.ControlText;
            this.browseColumnHeader3.IconPackImg = null;
            this.browseColumnHeader3.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.browseColumnHeader3.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeader3.Width = 134;
            // 
            // browseColumnHeader4
            // 
            this.browseColumnHeader4.AutoGt = true;
            this.browseColumnHeader4.ChampSQL = "\'\'";
            this.browseColumnHeader4.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeader4.ColForeColor = System.Drawing.Color.Black;
            this.browseColumnHeader4.ColonneEdit = true;
            this.browseColumnHeader4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeader4.ForeColor = System.Drawing.SystemColors.ControlText;
            this.browseColumnHeader4.FormatChamp = RepCommon.ColumnCasing.ForceMaj;
            this.browseColumnHeader4.IconPackImg = null;
            this.browseColumnHeader4.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.browseColumnHeader4.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeader4.Width = 146;
            // 
            // vTooltip1
            // 
            this.vTooltip1.AutoPopDelay = 5000;
            this.vTooltip1.ToolTipTitle = "";
            this.vTooltip1.UseAnimation = true;
            // 
            // ArgsSplioAPI
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.vPanel1);
            this.Name = "ArgsSplioAPI";
            this.Size = new System.Drawing.Size(1400, 700);
            this.vTooltip1.SetToolTip(this, "");
            this.vPanel1.ResumeLayout(false);
            this.vPanel1.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        #endregion
    }
}
