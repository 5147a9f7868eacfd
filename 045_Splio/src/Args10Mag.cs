/*
 * Edits the options of a scheduled task: a requested full synchronisation and the stores to
 * process. LoadFromString fills the controls from XML and must run before SaveToString, which
 * writes them back. SetLastExecution should come before LoadFromString, because the checkbox state
 * is computed only at load time.
 */
using RepGestionBase.Utilitaire.TacheCron;
using System;
using System.Windows.Forms;
using TemplateObjet;

namespace Splio
{
    public partial class Args10Mag : MelnoBex.VUserControl, ICronConfControlPlus
    {
        private piu_Splio.CronArgs10Mag _Options;

        /// <summary>
        /// Left at MinValue, any stored SynchroTotal after MinValue ticks the checkbox on load.
        /// </summary>
        private DateTime lastexecution = DateTime.MinValue;

        public Args10Mag()
        {
            InitializeComponent();
        }

        public void LoadFromString(string XML)
        {
            //  Désérialisation de l'objet à partir de la chaine XML
            _Options = SerializableXml<piu_Splio.CronArgs10Mag>.LoadFromXML(XML);
            //  Si la chaine a un problème
            if (_Options == null)
            {
                //  On créé un objet par défaut
                _Options = new piu_Splio.CronArgs10Mag();
                // With missing or unreadable XML, the default covers every store.
                avMultiMag1.SelectTousMagasin();
            }
            else
            {
                avMultiMag1.IncludeListMags(_Options.Magasins);
            }
            //  Affichage des options
            vSynchronisationstock.Checked = _Options.SynchroTotal > lastexecution;
        }

        public void PostData(string NoProfil)
        {

        }

        public string SaveToString()
        {
            // Stores the request time, so a later load keeps the box ticked until a last execution
            // after this time is set; unticked stores MinValue, which never exceeds lastexecution.
            _Options.SynchroTotal = vSynchronisationstock.Checked ? DateTime.UtcNow : DateTime.MinValue;
            _Options.Magasins = avMultiMag1.GetListMags();
            //  Transformation en XML
            return _Options.ToXml();
        }

        public void SetLastExecution(DateTime LastExecution)
        {
            this.lastexecution = LastExecution;
        }
    }
}
