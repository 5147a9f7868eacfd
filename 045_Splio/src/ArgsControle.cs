/*
 * Edits a scheduled task's options. LoadFromString fills the checkboxes and store picker from XML,
 * or from defaults with every store selected. SaveToString copies the controls back into the same
 * _Options and serializes it. Call SetLastExecution before LoadFromString, since it decides the
 * full-sync box.
 */
using Browse;
using RepCommon;
using RepGestionBase.Utilitaire.TacheCron;
using System;
using System.Windows.Forms;
using TemplateObjet;
using MelnoBex;

namespace Splio
{
    public partial class ArgsControle : VUserControl, ICronConfControlPlus
    {
        private piu_Splio.CronArgsControle _Options;
        private DateTime lastexecution = DateTime.MinValue;
        public ArgsControle()
        {
            InitializeComponent();
        }

        public void LoadFromString(String XML)
        {

            _Options = SerializableXml<piu_Splio.CronArgsControle>.LoadFromXML(XML); ;
            if (_Options == null)
            {
                _Options = new piu_Splio.CronArgsControle();
                avMultiMag1.SelectTousMagasin();
            }
            else
            {
                avMultiMag1.IncludeListMags(_Options.Magasins);
            }

            vemail.Checked = _Options.Email;
            vTelNom.Checked = _Options.TelNom;
            vinvalideTel.Checked = _Options.TelInvalide;
            // The box stays checked only while the saved request is newer than the last run: saved
            // 10:00 and last run 09:00 gives checked; after an 11:00 run, unchecked.
            vSynchronisationstock.Checked = _Options.SynchroTotal > lastexecution;
        }

        public void PostData(string NoProfil)
        {

        }

        /// <summary>
        /// Requires LoadFromString to have run first so that _Options exists.
        /// </summary>
        public String SaveToString()
        {
            // Checking stamps the current UTC time, so the request stays pending until a later
            // run; MinValue never exceeds any last-run time.
            _Options.SynchroTotal = vSynchronisationstock.Checked ? DateTime.UtcNow : DateTime.MinValue;
            _Options.Magasins     = avMultiMag1.GetListMags();

            _Options.Email        = vemail.Checked;
            _Options.TelNom       = vTelNom.Checked;
            _Options.TelInvalide  = vinvalideTel.Checked;

            return _Options.ToXml();
        }

        public void SetLastExecution(DateTime LastExecution)
        {
            lastexecution = LastExecution;
        }
    }
}
