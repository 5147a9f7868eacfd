/*
 * Modal dialog where the user picks how gueltes results are printed. Options builds a new
 * ResultsGueltesOptions from the three check boxes on each read, so it reflects their current
 * state. The OK and Cancel buttons set DialogResult and close the form, which lets the caller test
 * the result before reading Options.
 */
namespace Gueltes {
    using System;


    using System.Windows.Forms;
    using AvForm;
    using MelnoBex;
    using MelnoBex.Templates;
    using piu_Gueltes;
    

    
    public partial class ChoixResultat : VForm {

        #region constructeur
        public ChoixResultat()
            : base() {
            InitializeComponent();
        }
        #endregion

        #region propriétés
        public ResultsGueltesOptions Options {
            get {
                ResultsGueltesOptions o = new ResultsGueltesOptions();
                o.Detailed = this.vCheckBoxDetail.Checked;
                o.UnePageParEntite = this.vCheckBoxSeparate.Checked;
                // Checked means results per store; otherwise per seller, the same mapping as the
                // scheduled-job control.
                if (this.vCheckBoxMag.Checked) {
                    o.Beneficiaire = BeneficiaireGueltes.Magasin;
                }
                else {
                    o.Beneficiaire = BeneficiaireGueltes.Vendeur;
                }
                return o;
            }
        }
        #endregion



        #region Evènements

        private void vButtonTemplateOK_Click(object sender, EventArgs e) {
            DialogResult = DialogResult.OK;
            this.Close();
        }

        private void vButtonTemplateCancel_Click(object sender, EventArgs e) {
            DialogResult = DialogResult.Cancel;
            this.Close();
        }


        #endregion
    }
}
