using piu_Splio;
using RepGestionBase.Utilitaire.TacheCron;
using System;
using System.Windows.Forms;
using TemplateObjet;

namespace Splio
{
    /// <summary>
    /// Haut niveau des paramètres de la tâche Splio
    /// </summary>
    public partial class ArgsSplio2023 : MelnoBex.VUserControl, ICronConfControlPlus
    {
        AvForm.VCtrlHotSpot _VCtrlHotSpot1;
        AvForm.VCtrlHotSpot _VCtrlHotSpot2;
        CronArgsSplio2023 _Options;
        DateTime lastexecution = DateTime.MinValue;


        /// <summary>
        /// Constructeur de notre paramètrage
        /// </summary>
        public ArgsSplio2023()
        {
            InitializeComponent();
            // Limits the chooser to file, FTP and e-mail.
            this.sendWorkControl1.ConsiderOnly(SendWorkMethods.File | SendWorkMethods.FTP | SendWorkMethods.Email);

        }

        /// <summary>
        /// Méthode permettant de recevoir du XML sérialiser.
        /// </summary>
        /// <param name="XML"></param>
        public void LoadFromString(string XML)
        {
            // Missing or unreadable XML falls back to defaults with every store selected.
            this._Options = SerializableXml<CronArgsSplio2023>.LoadFromXML(XML);
            if (this._Options == null)
            {
                this._Options = new CronArgsSplio2023();
                this.avMultiMag1.SelectTousMagasin();
            }
            else
            {
                this.avMultiMag1.IncludeListMags(this._Options.Magasins);

            }

            // Ticked only when a full resync was requested after the last run. SaveToString stamps
            // the request time, so the box stays ticked until a later execution passes that stamp.
            // lastexecution is read only here, so SetLastExecution must be called before this
            // method to take effect; otherwise MinValue is used and any saved request shows as
            // pending.
            this.vSynchronisationstock.Checked = this._Options.SynchroTotal > this.lastexecution;

            this.sendWorkControl1.SetProtocol(this._Options.URL, "", this._Options.EmailAddress, this._Options.EmailSubject, "");
            this.vCouleur.Value = this._Options.Couleur;

        }

        /// <summary>
        /// Permet de recevoir des données ou non
        /// </summary>
        /// <param name="NoProfil"></param>
        public void PostData(string NoProfil)
        {

        }

        /// <summary>
        /// Méthode permettant de sérialiser notre objet de configuration
        /// </summary>
        /// <returns></returns>
        public string SaveToString()
        {
            if (this._VCtrlHotSpot1 != null)
            {
                this._VCtrlHotSpot1.Close();
            }
            this._VCtrlHotSpot1 = null;
            if (this._VCtrlHotSpot2 != null)
            {
                this._VCtrlHotSpot2.Close();
            }
            this._VCtrlHotSpot2 = null;



            // With None, the URL and e-mail fields keep whatever was loaded.
            switch (this.sendWorkControl1.SelectedMethod)
            {
                case SendWorkMethods.None:
                    // Mode none, on ne fait rien
                    break;
                // File keeps the loaded URL object and changes only its protocol and path.
                case SendWorkMethods.File:
                    // Mode file, on traite le fichier.
                    this._Options.URL.Protocol = "file";
                    this._Options.URL.Path = sendWorkControl1.FilePath;
                    break;
                case SendWorkMethods.FTP:
                    // Mode ftp.
                    this._Options.URL = this.sendWorkControl1.URLAddress;
                    break;
                case SendWorkMethods.Email:
                    // Mode email.
                    this._Options.URL = this.sendWorkControl1.URLAddress;
                    this._Options.EmailAddress = this.sendWorkControl1.EMail;
                    this._Options.EmailSubject = this.sendWorkControl1.Subject;
                    break;
            }
            // Unticked stores MinValue, which is never later than lastexecution, so the box
            // reloads unticked.
            this._Options.SynchroTotal = this.vSynchronisationstock.Checked ? DateTime.UtcNow : DateTime.MinValue;
            this._Options.Magasins = this.avMultiMag1.GetListMags();
            this._Options.Couleur = this.vCouleur.ValueInt;
            // On rend nos paramètres au format XML.
            return this._Options.ToXml();
        }

        /// <summary>
        /// Si non négatif, dernier temps d'exécution du processus commun avec le processus serveur.
        /// </summary>
        /// <param name="LastExecution"></param>
        public void SetLastExecution(DateTime LastExecution)
        {
            // Read only when LoadFromString runs.
            this.lastexecution = LastExecution;
        }
    }
}
