/*
 * Edits the settings of a scheduled EDI export. LoadFromString deserializes the XML argument
 * object into the fields and grids, and SaveToString validates the fields, writes them back into
 * that same object and returns its XML. The shared field _OptionExportEDI is created only in
 * LoadFromString, so that call must come before SaveToString. Store rows come from the user's
 * system cache and are merged with the saved per-store entries. Brand rows are read from the
 * database on a background task whenever a supplier is loaded or validated, then merged with the
 * saved per-brand entries when the task completes.
 */
using Browse;
using CronDesigner.LocalControls;
using DesignProgress;
using LienSGBDM;
using Listes;
using norteRo.Classes.ExportationEDI;
using piu_Referencier.ExportationEDI;
using piu_Referencier.TacheCron;
using RepClient;
using RepCommon;
using RepGestionBase.Utilitaire.TacheCron;
using RepGestionSQL;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using TemplateObjet;
using TemplateObjet.SystemCaches;

namespace Referencier.Utilitaires
{
    public partial class ArgsExportationEDI : MelnoBex.VUserControl, ICronConfControl
    {
        /// <summary>
        /// SaveToString sets properties on this same loaded object and then serializes it, so any
        /// property it does not set keeps the value it was loaded with.
        /// </summary>
        private CronArgsExportEDI _OptionExportEDI;

        public ArgsExportationEDI()
        {
            InitializeComponent();
            // In design mode the constructor stops after InitializeComponent and skips all the
            // runtime setup below.
            if(Parametre.Params.DesignMode)
            {
                return;
            }
            // Limits the delivery choices to file, URL and email, which are the three methods
            // SaveToString handles.
            sendWorkControl1.ConsiderOnly(SendWorkMethods.SendFile | SendWorkMethods.SendURL | SendWorkMethods.SendEmail);
            AutoFormat.ForceFormat(bMagasin, FormatHeaderType.Recherche);
            // PQ and X47 start hidden and read-only, which is the column layout the combo-box
            // handler applies for ReassortModeNouveau.
            bPq.NonVisible = true;
            bX47.NonVisible = true;
            bPq.ColonneEdit = false;
            bX47.ColonneEdit = false;
        }
        public void LoadFromString(string XML)
        {
            if (Parametre.Params.DesignMode)
            {
                return;
            }
            _OptionExportEDI  = SerializableXml<CronArgsExportEDI>.LoadFromXML(XML);
            // A null result from deserialization gives a default argument object, so the form can
            // still be filled and saved.
            if (_OptionExportEDI == null)
            {
                _OptionExportEDI = new CronArgsExportEDI();
            }
            sendWorkControl1.SetProtocol(_OptionExportEDI.URL, "", _OptionExportEDI.EmailAddress, _OptionExportEDI.EmailSubject, "");
            vCheckMessageEdi.Checked = _OptionExportEDI.MessageEdi;
            vEmetteur.Text = _OptionExportEDI.IdentificationDeLEmetteur;
            vRecepteur.Text = _OptionExportEDI.IdentificationDuDestinataire;
            avFounisseur.Choix = _OptionExportEDI.No_Fournisseur;
            avComboBoxEnum1.SelectedItem = _OptionExportEDI.TypeExportEdit;
            vDate.Text = _OptionExportEDI.Date;
            vNumericUpDown1.Value = _OptionExportEDI.XJouDebut;
            vCheckRetour.Checked = _OptionExportEDI.RetourAlaLigne;
            vOneInsert.Checked = _OptionExportEDI.OneInsert;
            vSansBuffer.Checked = _OptionExportEDI.SansBuffer;

            // Builds one row per store in the cache and indexes it by store number, so the next
            // loop can attach saved settings; a duplicate store number in the cache would make Add
            // throw.
            List<RefMagasins> magasin = new List<RefMagasins>();
            Dictionary<long?, RefMagasins> mdic = new Dictionary<long?, RefMagasins>();
            foreach (Magasin s in Parametre.CurrentUser.Params.SystemCache.Magasins)
            {
                RefMagasins bm = new RefMagasins();
                bm.Code_Magasin = s.Code;
                bm.Nom = s.Nom;
                bm.Ville = s.Ville;
                bm.Societe = s.NomSociete;
                bm.No_Magasin = s.NoMagasin.ToString();
                bm.Magasin.No_Magasin = s.NoMagasin.ToString();
                magasin.Add(bm);
                mdic.Add(s.NoMagasin, bm);
            }
            // A saved entry replaces the default Magasin object of the row with the same number.
            // Saved entries for stores missing from the cache are ignored, and the next save drops
            // them because it rebuilds the list from the grid rows.
            foreach (CronArgsExportEDI.DonneParMagasin s in _OptionExportEDI.Magasins)
            {
                if (mdic.ContainsKey(Convert.ToInt64(s.No_Magasin)))
                {
                    mdic[Convert.ToInt64(s.No_Magasin)].Magasin = s;
                }
            }

            bMagasin1.Liste = magasin;
            bMagasin1.GeneListeNonThread();
            _LectureFournisseur(_OptionExportEDI.No_Fournisseur);
        }
        private void _LectureFournisseur(string No_Fournisseur)
        {
            // An empty supplier number clears the brand grid at once and runs no query.
            if (No_Fournisseur == "")
            {
                List<RefMarques> lmarque = new List<RefMarques>();
                bMarque1.Liste = lmarque;
                bMarque1.GeneListeNonThread();
                return;
            }
            // Otherwise the read runs through a Traitment. TraitmentProc queries with the supplier
            // number passed as context data, and TraitmentComplete fills the grid.
            Traitment d = new Traitment();
            d.TraitmentProc += new Traitment.TraitmentEventHandler(tmarque_TraitmentProc);
            d.TraitmentComplete += new Traitment.TraitmentCompleteEventHandler(tmarque_TraitmentComplete);
            d.BeginExecute(FindForm(), new object[] { No_Fournisseur });
        }
        private void tmarque_TraitmentComplete(DesignProgress.Traitment Source, Exception Error, ref bool ExceptionHandled)
        {
            // On error the brand grid keeps its previous rows. On success the return data is the
            // pair built in readmarque_DatasTraitment: [0] is the row list and [1] is the same
            // rows keyed by brand number.
            if (Error == null)
            {
                bMarque1.Liste = (List<RefMarques>)((object[])Source.ContextReturnDatas)[0];
                Dictionary<string, RefMarques> mdic = (Dictionary<string, RefMarques>)((object[])Source.ContextReturnDatas)[1];
                // Saved brand entries replace the default Marque object of the matching rows, and
                // entries for brands no longer linked to the supplier are ignored.
                foreach (CronArgsExportEDI.DonneParMarque s in _OptionExportEDI.Marques)
                {
                    if (mdic.ContainsKey(s.No_Marque))
                    {
                        mdic[s.No_Marque].Marque = s;
                    }
                }
                bMarque1.GeneListeNonThread();
            }
        }
        private void tmarque_TraitmentProc(Traitment Source, ProgressStats Stats)
        {
            // Single quotes are doubled before the number is placed inside the SQL string literal;
            // for example A'B becomes A''B.
            string noFournisseur = Convert.ToString(((object[])Source.ContextDatas)[0]).Replace("'", "''");
            // The WHERE on fm.no_fournisseur keeps only the brands linked to this supplier. A
            // brand linked twice would repeat its no_marque, and mdic.Add would then throw.
            SQLDirectReader reader = new SQLDirectReader(SGBDM.ListeConnexions, string.Format("SELECT m.no_marque, m.nom FROM marque AS m LEFT JOIN lienfourmarque AS fm ON(fm.no_marque = m.no_marque) WHERE fm.no_fournisseur = '{0}'", noFournisseur));
            reader.DatasTraitment += new SQLDirectReader.DataTraitmentEventHandler(readmarque_DatasTraitment);
            reader.Execute(Source);
            // Hands the list and dictionary pair to the Traitment, where the completion handler
            // reads it as ContextReturnDatas.
            Source.ContextReturnData = reader.ContextReturnData;
        }
        private void readmarque_DatasTraitment(SQLDirectReader Reader, RepGestionSQL.SQLReaderResult SqlDataResult)
        {
            List<RefMarques> lmarque = new List<RefMarques>();
            Dictionary<string, RefMarques> mdic = new Dictionary<string, RefMarques>();
            while (SqlDataResult.DataReader.Read())
            {
                Reader.CancelCheck();
                RefMarques m = new RefMarques();
                m.No_Marque = SqlDataResult.DataReader.GetString(0);
                m.Nom = SqlDataResult.DataReader.GetString(1);
                // Each row's default Marque entry carries the brand number, so SaveToString writes
                // an identifiable entry even when no saved entry replaced it.
                m.Marque.No_Marque = m.No_Marque;
                lmarque.Add(m);
                mdic.Add(m.No_Marque, m);
            }
            Reader.ContextReturnData = new object[] { lmarque, mdic };
        }
        public void PostData(string NoProfil)
        {
        }
        public string SaveToString()
        {
            if (Parametre.Params.DesignMode)
            {
                return "";
            }
            // All three checks run before the return, so every missing field gets marked in one
            // pass. Any failure returns an empty string and leaves the argument object unchanged.
            bool error = false;
            if (vEmetteur.Text == "")
            {
                new AvForm.VCtrlHotSpot(vEmetteur, 150994945);
                error = true;
            }
            if (vRecepteur.Text == "")
            {
                new AvForm.VCtrlHotSpot(vRecepteur, 150994945);
                error = true;
            }
            if (!avFounisseur.CheckMustExist(true))
            {
                error = true;
            }
            if (error)
            {
                return "";
            }
            // For SendFile only the protocol and path of the existing URL object change. URL and
            // email replace the whole URL object, and only email also stores the address and
            // subject.
            switch (sendWorkControl1.SelectedMethod)
            {
                case SendWorkMethods.SendFile:
                    _OptionExportEDI.URL.Protocol = "file";
                    _OptionExportEDI.URL.Path = sendWorkControl1.FilePath;
                    break;
                case SendWorkMethods.SendURL:
                    _OptionExportEDI.URL = sendWorkControl1.URLAddress;  
                    break;
                case SendWorkMethods.SendEmail:
                    _OptionExportEDI.URL = sendWorkControl1.URLAddress;
                    _OptionExportEDI.EmailAddress = sendWorkControl1.EMail;
                    _OptionExportEDI.EmailSubject = sendWorkControl1.Subject;
                    break;
            }
            _OptionExportEDI.MessageEdi = vCheckMessageEdi.Checked;
            _OptionExportEDI.IdentificationDeLEmetteur = vEmetteur.Text;
            _OptionExportEDI.IdentificationDuDestinataire = vRecepteur.Text;
            _OptionExportEDI.No_Fournisseur = avFounisseur.Choix;
            _OptionExportEDI.TypeExportEdit = (TypeExportEdit)avComboBoxEnum1.SelectedItem;
            _OptionExportEDI.Date = vDate.Text;
            _OptionExportEDI.XJouDebut = vNumericUpDown1.ValueInt;
            _OptionExportEDI.RetourAlaLigne = vCheckRetour.Checked;
            _OptionExportEDI.OneInsert = vOneInsert.Checked;
            _OptionExportEDI.SansBuffer = vSansBuffer.Checked;
            // Both lists are rebuilt from the current grid rows, one entry per row.
            _OptionExportEDI.Magasins.Clear();
            _OptionExportEDI.Marques.Clear();

            foreach (RefMarques m in bMarque1.Liste)
            {
                _OptionExportEDI.Marques.Add(m.Marque);
            }
            foreach (RefMagasins m in bMagasin1.Liste)
            {
                _OptionExportEDI.Magasins.Add(m.Magasin);

                // With a licence for at most one store, each store entry is marked active.
                if (SGBDM.Replicateur.CurrentLicence.Magasins <= 1)
                {
                    m.Magasin.Actif = true;
                }
            }
            return _OptionExportEDI.ToXml();
        }
        private void avComboBoxEnum1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Only ReassortModeNouveau (API and ZZZ shown and editable) and ModeCondition (PQ and
            // X47 shown and editable) change the columns. Any other value leaves the current
            // layout as it is.
            switch ((TypeExportEdit)avComboBoxEnum1.SelectedItem)
            {
                case TypeExportEdit.ReassortModeNouveau:
                    bPq.NonVisible = true;
                    bX47.NonVisible = true;
                    bAPI.NonVisible = false;
                    bZZZ.NonVisible = false;
                    bAPI.ColonneEdit = true;
                    bZZZ.ColonneEdit = true;
                    bPq.ColonneEdit = false;
                    bX47.ColonneEdit = false;
                    bAPI.Montrer();
                    bZZZ.Montrer();
                    break;
                case TypeExportEdit.ModeCondition:
                    bPq.NonVisible = false;
                    bX47.NonVisible = false;
                    bAPI.NonVisible = true;
                    bZZZ.NonVisible = true;
                    bAPI.ColonneEdit = false;
                    bZZZ.ColonneEdit = false;
                    bPq.ColonneEdit = true;
                    bX47.ColonneEdit = true;
                    bPq.Montrer();
                    bX47.Montrer();
                    break;
            }
        }

        private void avFounisseur_DataValidated(object sender, EventArgs e)
        {
            // Each validation of the supplier field reloads the brand grid. The saved brand
            // settings are then reapplied from _OptionExportEDI when the read completes.
            _LectureFournisseur(avFounisseur.Choix);
        }
    }
}
