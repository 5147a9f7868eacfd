/*
 * Edits the options of a photo-by-folder cron task. LoadFromString turns the stored XML into a
 * CronArgsPhotoParDossier and fills the controls from it. SaveToString checks the two required
 * text boxes, copies the controls back into that same object and returns it as XML. LoadFromString
 * must run before SaveToString, which writes into _OptionImport without creating it.
 */
using RepCommon;
using RepGestionBase.Utilitaire.TacheCron;
using System.Windows.Forms;
using AvForm;
using norroZo.Utilitaire;
using TemplateObjet;
using MelnoBex;
using piu_Referencier.TacheCron;

namespace Referencier.Utilitaires
{
    public partial class ArgsPhotoParDossier : VUserControl, ICronConfControl
    {
        /// <summary>
        /// Options object shared by load and save; set only by LoadFromString.
        /// </summary>
        CronArgsPhotoParDossier _OptionImport;
        /// <summary>
        /// Validation marker now shown, if any; closed and cleared at the start of each save.
        /// </summary>
        VCtrlHotSpot _VCtrlHotSpot1 = null;
        public ArgsPhotoParDossier()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region SaveAsString    
        public void LoadFromString(string XML)
        {
            // An empty string skips deserialization and keeps any earlier options object.
            if (XML != "")
            {

                _OptionImport = TemplateObjet.SerializableXml<CronArgsPhotoParDossier>.LoadFromXML(XML);

            }

            // Falls back to default options when nothing was loaded.
            if (_OptionImport == null) _OptionImport = new CronArgsPhotoParDossier();

            vNameFiles.Text = _OptionImport.NameFiles;
            ftpConfigurator1.URL = _OptionImport.URL;
            vCheckModif.Checked = _OptionImport.Modifier;
            vCheckSupp.Checked = _OptionImport.DeleteServeur;
            vTextBox1.Text = _OptionImport.FormeNom;
            vTextCode.Text = _OptionImport.FormeCode;
            vCheckNT.Checked = _OptionImport.NonReTelechargement;
            avTypeMedia.SelectedItem = _OptionImport.TypeMedia;
        }

        public void PostData(string NoProfil)
        {

        }

        public string SaveToString()
        {
            if (_VCtrlHotSpot1 != null) _VCtrlHotSpot1.Close();
            _VCtrlHotSpot1 = null;

            bool erreur = false;

            // Both checks run before returning, so every empty required field gets flagged.
            if (vNameFiles.Text == "")
            {
                _VCtrlHotSpot1 = new VCtrlHotSpot(vNameFiles, 150994945);
                erreur = true;
            }

            if (vTextBox1.Text == "")
            {
                _VCtrlHotSpot1 = new VCtrlHotSpot(vTextBox1, 150994945);
                erreur = true;
            }

            // An empty result tells the caller validation failed; _OptionImport is left unchanged.
            if (erreur) return "";

            _OptionImport.NameFiles = vNameFiles.Text;
            _OptionImport.URL = ftpConfigurator1.URL;
            _OptionImport.Modifier = vCheckModif.Checked;
            _OptionImport.DeleteServeur = vCheckSupp.Checked;
            _OptionImport.FormeNom = vTextBox1.Text;
            _OptionImport.FormeCode = vTextCode.Text;
            _OptionImport.NonReTelechargement = vCheckNT.Checked;
            _OptionImport.TypeMedia = (TypeMedia)avTypeMedia.SelectedItem;
            return _OptionImport.ToXml();
        }
        #endregion
    }
}
