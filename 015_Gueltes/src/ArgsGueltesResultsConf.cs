/*
 * Edits the options of a scheduled gueltes-results job and turns them into, or reads them back
 * from, an XML string. SaveToString builds a new CronArgsGueltes from the embedded report
 * configuration and the three check boxes, then serializes it. LoadFromString deserializes one and
 * writes the same fields back into the same controls. The last object built or loaded is kept in
 * _data.
 */
namespace Gueltes {
    using System.Windows.Forms;
    using MelnoBex;
    using CronDesigner.LocalControls;
    using RepGestionBase.Utilitaire.TacheCron;
    using TemplateObjet;
    using piu_Gueltes;
    

    
    public partial class ArgsGueltesResultsConf : VUserControl, ICronConfControl {
        private CronArgsGueltes _data;

        public ArgsGueltesResultsConf()
            : base() {
            InitializeComponent();
            // Must run after InitializeComponent, which creates cronReportConfig1. It limits the
            // report filter to the planguelte table.
            cronReportConfig1.ChangeFilterQuery("FROM planguelte");
        }

        public void PostData(string NoProfil) {
            cronReportConfig1.PostData(NoProfil);
        }
        #region ICronConfControl Membres

        public string SaveToString() {
            this._data = new CronArgsGueltes();
            this._data.ReportOptions = cronReportConfig1.Value;
            // An unset report configuration saves as an empty string, and LoadFromString turns
            // that back into default options.
            if (this._data.ReportOptions==null) return "";


            this._data.GueltesOptions = new ResultsGueltesOptions();
            this._data.GueltesOptions.Detailed = this.vCheckBoxDetail.Checked;
            this._data.GueltesOptions.UnePageParEntite = this.vCheckBoxSeparate.Checked;
            // Checked gives results per store; unchecked falls back to per seller.
            if (this.vCheckBoxMag.Checked) {
                this._data.GueltesOptions.Beneficiaire = BeneficiaireGueltes.Magasin;
            }
            else {
                this._data.GueltesOptions.Beneficiaire = BeneficiaireGueltes.Vendeur;
            }

            return this._data.ToXml();
        }

        public void LoadFromString(string XML) {
            if (XML != "") {
                // A null deserialization result is also replaced by default options.
                this._data = SerializableXml<CronArgsGueltes>.LoadFromXML(XML);
                if (this._data == null) this._data = new CronArgsGueltes();
            }
            else this._data = new CronArgsGueltes();


            this.vCheckBoxMag.Checked = (this._data.GueltesOptions.Beneficiaire == BeneficiaireGueltes.Magasin);
            this.vCheckBoxDetail.Checked = this._data.GueltesOptions.Detailed;
            this.vCheckBoxSeparate.Checked = this._data.GueltesOptions.UnePageParEntite;

            this.cronReportConfig1.Value = this._data.ReportOptions;
        }

        #endregion
    }
}
