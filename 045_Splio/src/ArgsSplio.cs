/*
 * Edits the settings of a scheduled Splio task, held in a CronArgsSplio object, as a user control.
 * LoadFromString turns the stored XML into that object, fills the server address, universe and API
 * key boxes, and passes its store list to the store picker. SaveToString checks that the three
 * boxes are filled. If any is blank it returns an empty string. Otherwise it writes the trimmed
 * values and the picker's stores back into the same object and returns it as XML, so
 * LoadFromString must run first.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using AvControl;
using AvForm;
using Browse;
using Filters;
using piu_Splio;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Utilitaire.TacheCron;
using TemplateObjet;
using MelnoBex;

namespace Splio
{
	public class ArgsSplio : VUserControl, ICronConfControl
	{

		#region Dans un custom control


		/// <summary>
		/// Hotspot markers that are closed and cleared at the start of each save.
		/// </summary>
		private VCtrlHotSpot _VCtrlHotSpot1;
		private VCtrlHotSpot _VCtrlHotSpot2;


		#endregion

		/// <summary>
		/// Null until LoadFromString runs; SaveToString writes into this instance rather than
		/// creating one.
		/// </summary>
		CronArgsSplio _OptionSpliot;
		
				#region Components
		/// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;



        private VPanel vPanel1;
        private VTooltip vTooltip1;
        private BrowseColumnHeader browseColumnHeader1;
        private BrowseColumnHeader browseColumnHeader2;
        private BrowseColumnHeader browseColumnHeader3;
        private BrowseColumnHeader browseColumnHeader4;
		#endregion
		
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing && ( components != null ) )
                components.Dispose();
            base.Dispose( disposing );
		}
        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
		private void InitializeComponent()
		{
			this.browseColumnHeader2 = new Browse.BrowseColumnHeader();
			this.browseColumnHeader1 = new Browse.BrowseColumnHeader();
			this.vPanel1 = new MelnoBex.VPanel();
			this.vLabel2 = new MelnoBex.VLabel();
			this.avMultiMagModele = new AvControl.AvMultiMag();
			this.vCleApi = new MelnoBex.VTextBox();
			this.vLabel3 = new MelnoBex.VLabel();
			this.vUnivers = new MelnoBex.VTextBox();
			this.vLabel1 = new MelnoBex.VLabel();
			this.vAdresse = new MelnoBex.VTextBox();
			this.vLabel7 = new MelnoBex.VLabel();
			this.browseColumnHeader3 = new Browse.BrowseColumnHeader();
			this.browseColumnHeader4 = new Browse.BrowseColumnHeader();
			this.vTooltip1 = new MelnoBex.VTooltip();
			this.vPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// browseColumnHeader2
			// 
			this.browseColumnHeader2.AutoGt = true;
			this.browseColumnHeader2.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.browseColumnHeader2.ColForeColor = System.Drawing.Color.Black;
			this.browseColumnHeader2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.browseColumnHeader2.ForeColor = System.Drawing.SystemColors.ControlText;
			this.browseColumnHeader2.IconPackImg = null;
			this.browseColumnHeader2.ImageIndex = 0;
			this.browseColumnHeader2.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
			this.browseColumnHeader2.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.browseColumnHeader2.Width = 90;
			// 
			// browseColumnHeader1
			// 
			this.browseColumnHeader1.AutoGt = true;
			this.browseColumnHeader1.AutoTrie = false;
			this.browseColumnHeader1.ChampSQL = "\'\'";
			this.browseColumnHeader1.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.browseColumnHeader1.ColForeColor = System.Drawing.Color.Black;
			this.browseColumnHeader1.ColonneEdit = true;
			this.browseColumnHeader1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.browseColumnHeader1.ForeColor = System.Drawing.SystemColors.ControlText;
			this.browseColumnHeader1.FormatChamp = RepCommon.ColumnCasing.Majuscule;
			this.browseColumnHeader1.IconPackImg = null;
			this.browseColumnHeader1.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
			this.browseColumnHeader1.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.browseColumnHeader1.Width = 120;
			// 
			// vPanel1
			// 
			this.vPanel1.BackColor = System.Drawing.SystemColors.Control;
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
			this.vPanel1.Size = new System.Drawing.Size(723, 700);
			this.vPanel1.TabIndex = 2;
			this.vTooltip1.SetToolTip(this.vPanel1, "");
			// 
			// vLabel2
			// 
			this.vLabel2.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.vLabel2.Location = new System.Drawing.Point(5, 372);
			this.vLabel2.Name = "vLabel2";
			this.vLabel2.Size = new System.Drawing.Size(713, 26);
			this.vLabel2.TabIndex = 28;
			this.vLabel2.Text = "Magasins à traiter";
			this.vLabel2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.vTooltip1.SetToolTip(this.vLabel2, "");
			// 
			// avMultiMagModele
			// 
			this.avMultiMagModele.BackColor = System.Drawing.SystemColors.Control;
			this.avMultiMagModele.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.avMultiMagModele.Enabled = false;
			this.avMultiMagModele.LiaisonFiltre = null;
			this.avMultiMagModele.Location = new System.Drawing.Point(5, 398);
			this.avMultiMagModele.Name = "avMultiMagModele";
			this.avMultiMagModele.Size = new System.Drawing.Size(713, 297);
			this.avMultiMagModele.TabIndex = 45;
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
			this.vCleApi.TabIndex = 35;
			this.vCleApi.TextInterieur = "";
			this.vTooltip1.SetToolTip(this.vCleApi, "");
			// 
			// vLabel3
			// 
			this.vLabel3.AutoSize = true;
			this.vLabel3.BackColor = System.Drawing.SystemColors.Control;
			this.vLabel3.ForeColor = System.Drawing.SystemColors.WindowText;
			this.vLabel3.Location = new System.Drawing.Point(8, 91);
			this.vLabel3.Name = "vLabel3";
			this.vLabel3.Size = new System.Drawing.Size(42, 13);
			this.vLabel3.TabIndex = 34;
			this.vLabel3.Text = "Clé API";
			this.vLabel3.TextAlign = System.Drawing.ContentAlignment.TopRight;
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
			this.vUnivers.TabIndex = 33;
			this.vUnivers.TextInterieur = "";
			this.vTooltip1.SetToolTip(this.vUnivers, "");
			// 
			// vLabel1
			// 
			this.vLabel1.AutoSize = true;
			this.vLabel1.BackColor = System.Drawing.SystemColors.Control;
			this.vLabel1.ForeColor = System.Drawing.SystemColors.WindowText;
			this.vLabel1.Location = new System.Drawing.Point(8, 65);
			this.vLabel1.Name = "vLabel1";
			this.vLabel1.Size = new System.Drawing.Size(43, 13);
			this.vLabel1.TabIndex = 32;
			this.vLabel1.Text = "Univers";
			this.vLabel1.TextAlign = System.Drawing.ContentAlignment.TopRight;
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
			this.vAdresse.TabIndex = 31;
			this.vAdresse.TextInterieur = "";
			this.vTooltip1.SetToolTip(this.vAdresse, "");
			// 
			// vLabel7
			// 
			this.vLabel7.AutoSize = true;
			this.vLabel7.BackColor = System.Drawing.SystemColors.Control;
			this.vLabel7.ForeColor = System.Drawing.SystemColors.WindowText;
			this.vLabel7.Location = new System.Drawing.Point(8, 39);
			this.vLabel7.Name = "vLabel7";
			this.vLabel7.Size = new System.Drawing.Size(98, 13);
			this.vLabel7.TabIndex = 30;
			this.vLabel7.Text = "Adresse du serveur";
			this.vLabel7.TextAlign = System.Drawing.ContentAlignment.TopRight;
			this.vTooltip1.SetToolTip(this.vLabel7, "");
			// 
			// browseColumnHeader3
			// 
			this.browseColumnHeader3.AutoGt = true;
			this.browseColumnHeader3.ChampSQL = "t.Nom";
			this.browseColumnHeader3.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.browseColumnHeader3.ColForeColor = System.Drawing.Color.Black;
			this.browseColumnHeader3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.browseColumnHeader3.ForeColor = System.Drawing.SystemColors.ControlText;
			this.browseColumnHeader3.IconPackImg = null;
			this.browseColumnHeader3.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
			this.browseColumnHeader3.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.browseColumnHeader3.Width = 134;
			// 
			// browseColumnHeader4
			// 
			this.browseColumnHeader4.AutoGt = true;
			this.browseColumnHeader4.ChampSQL = "\'\'";
			this.browseColumnHeader4.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.browseColumnHeader4.ColForeColor = System.Drawing.Color.Black;
			this.browseColumnHeader4.ColonneEdit = true;
			this.browseColumnHeader4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.browseColumnHeader4.ForeColor = System.Drawing.SystemColors.ControlText;
			this.browseColumnHeader4.FormatChamp = RepCommon.ColumnCasing.Majuscule;
			this.browseColumnHeader4.IconPackImg = null;
			this.browseColumnHeader4.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
			this.browseColumnHeader4.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.browseColumnHeader4.Width = 146;
			// 
			// vTooltip1
			// 
			this.vTooltip1.AutoPopDelay = 5000;
			this.vTooltip1.ToolTipTitle = "";
			this.vTooltip1.UseAnimation = true;
			// 
			// ArgsSplio
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Controls.Add(this.vPanel1);
			this.Name = "ArgsSplio";
			this.Size = new System.Drawing.Size(723, 700);
			this.vTooltip1.SetToolTip(this, "");
			this.vPanel1.ResumeLayout(false);
			this.vPanel1.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

		public ArgsSplio() 
		{
			InitializeComponent();
		}

		public void LoadFromString(string XML)
		{
			// An XML string that yields null falls back to a default settings object, so the
			// assignments below always have an object to read.
			this._OptionSpliot = SerializableXml<CronArgsSplio>.LoadFromXML(XML);
			if(_OptionSpliot == null)
				_OptionSpliot = new CronArgsSplio();

			this.vAdresse.Text = _OptionSpliot.DSN;
			this.vUnivers.Text = _OptionSpliot.Univers;
			this.vCleApi.Text = _OptionSpliot.CleAPI;

			
			this.avMultiMagModele.IncludeListMags(_OptionSpliot.ListMagasin);

			// The handler applies the same store list again once the picker's browse has been
			// generated, then unsubscribes itself.
			this.avMultiMagModele.BrowseGenerated += avMultiMagModele_BrowseGenerated;
		}

		/// <summary>
		/// Left empty: this control posts nothing per profile.
		/// </summary>
		public void PostData(string NoProfil)
		{
			
		}

		public string SaveToString()
		{
			if (_VCtrlHotSpot1 != null)
			{
				_VCtrlHotSpot1.Close();
			}
			_VCtrlHotSpot1 = null;

			if (_VCtrlHotSpot2 != null)
			{
				_VCtrlHotSpot2.Close();
			}
			_VCtrlHotSpot2 = null;


			bool hasError = false;
			// All three fields are checked before returning, so each blank one gets its own
			// hotspot in a single save attempt.
			if (vAdresse.Text == "")
			{
				hasError = true;

				var Hotspot = new VCtrlHotSpot(vAdresse, 150994945);
			}

            if (vUnivers.Text == "")
            {
                hasError = true;

                VCtrlHotSpot Hotspot = new VCtrlHotSpot(vUnivers, 150994945);
            }

            if (vCleApi.Text == "")
            {
                hasError = true;

                VCtrlHotSpot Hotspot = new VCtrlHotSpot(vCleApi, 150994945);
            }

            if (hasError)
			{
				// An empty string, not XML, tells the caller that validation failed; the settings
				// object is left unchanged.
				return "";
			}


			this._OptionSpliot.DSN = vAdresse.Text.Trim().Replace("https://", "").Replace("http://", "");
            this._OptionSpliot.Univers = vUnivers.Text.Trim();
            this._OptionSpliot.CleAPI = vCleApi.Text.Trim();
           
			this._OptionSpliot.ListMagasin = this.avMultiMagModele.GetListMags();
			
			return _OptionSpliot.ToXml();
		}

		void avMultiMagModele_BrowseGenerated(object sender, EventArgs e)
		{
			this.avMultiMagModele.IncludeListMags(_OptionSpliot.ListMagasin);
			avMultiMagModele.BrowseGenerated -= avMultiMagModele_BrowseGenerated;
		}

		private AvControl.AvMultiMag avMultiMagModele;
        private VLabel vLabel2;
        private VTextBox vCleApi;
        private VLabel vLabel3;
        private VTextBox vUnivers;
        private VLabel vLabel1;
        private VTextBox vAdresse;
        private VLabel vLabel7;

	}
}
