/*
 * Windows Forms window with three tabbed tools: extracting an audit trail folder for a date range
 * into a gzip file, opening a verification window for such a gzip file, and checking a fiscal zip
 * archive or a signed PDF through external verification methods. The constructor builds a
 * background thread that scans every logical drive for var\polaris, finds nested "audit-nf525"
 * directories and posts their subfolders into comboBoxJET as candidate trails. The _FenetreOuverte
 * flag, cleared on FormClosed, lets that thread stop between drives and directories. The three
 * verification handlers share openFileDialog1, so each one resets its extension, filter and title
 * before showing it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace PolarisJETUtils
{
	public class InterfacePrincipale : Form
	{
		private IContainer components;
		private DateTimePicker dateTimePickerDebut1;
		private DateTimePicker dateTimePickerFin1;
		private ComboBox comboBoxJET;
		private FolderBrowserDialog folderBrowserDialog1;
		private Button buttonParcourir;
		private TabControl tabControlChoixOutils;
		private TabPage tabPageVerificationArchive;
		private Label label1;
		private Button buttonVerifierArchive;
		private TabPage tabPageExtraction;
		private Label label2;
		private OpenFileDialog openFileDialog1;
		private Label label5;
		private Label label4;
		private Label label3;
		private Button buttonExtraction;
		private SaveFileDialog saveFileDialog1;
		private CheckBox checkBoxVisuErreurs;
		private TabPage tabPageCtrlArchiveFiscale;
		private Button buttonVerifierArchiveFiscale;
		private Label label6;
		private Button buttonVerifierPdfSigne;

		/// <summary>
		/// Set to false by the FormClosed handler and polled by the drive-scanning thread so it
		/// stops posting work to a form that has closed.
		/// </summary>
		private bool _FenetreOuverte = true;

		public InterfacePrincipale()
		{
			this.InitializeComponent();
			this.FormClosed += delegate(object s, FormClosedEventArgs e)
			{
				this._FenetreOuverte = false;
			};
			// The thread is only created here and started in Load, once the window handle exists,
			// because BeginInvoke needs that handle. The recursive search runs off the UI thread
			// because walking whole drives can be slow. Any exception, such as an unreadable
			// directory or a call after the form is gone, ends the whole scan silently through the
			// empty catch.
			Thread thread = new Thread(delegate()
			{
				try
				{
					foreach (string lecteur in Directory.GetLogicalDrives())
					{
						if (!this._FenetreOuverte)
						{
							break;
						}
						string dossierPolaris = Path.Combine(lecteur, "var", "polaris");
						if (Directory.Exists(dossierPolaris))
						{
							string[] directories = Directory.GetDirectories(dossierPolaris, "audit-nf525", SearchOption.AllDirectories);
							for (int i = 0; i < directories.Length; i++)
							{
								string dossierAudit = directories[i];
								if (!this._FenetreOuverte)
								{
									break;
								}
								// Combo box items may only be changed on the UI thread, so each
								// audit-nf525 folder is handed over and its subfolders are listed
								// inside the posted delegate.
								base.BeginInvoke(new Action(delegate()
								{
									foreach (string item in Directory.GetDirectories(dossierAudit))
									{
										this.comboBoxJET.Items.Add(item);
									}
									// The first found entry is selected only when the user has not
									// already typed or chosen a path.
									if (this.comboBoxJET.Items.Count > 0 && this.comboBoxJET.Text.Trim() == "")
									{
										this.comboBoxJET.SelectedIndex = 0;
									}
								}));
							}
						}
					}
				}
				catch
				{
				}
			});
			this.Load += delegate(object s, EventArgs e)
			{
				thread.Start();
			};
		}

		private void ShowException(Exception e)
		{
			MessageBox.Show(e.Message, "Une erreur s'est produite", MessageBoxButtons.OK, MessageBoxIcon.Hand);
		}

		/// <summary>
		/// Before the chosen folder replaces the combo text, a typed path not yet among the items
		/// is added, so it stays selectable later.
		/// </summary>
		private void buttonParcourir_Click(object sender, EventArgs e)
		{
			this.folderBrowserDialog1.Description = "Sélectionner le dossier contenant la piste d'audit à extraire";
			if (this.folderBrowserDialog1.ShowDialog() == DialogResult.OK)
			{
				if (this.comboBoxJET.Text.Trim() != "" && !this.comboBoxJET.Items.Contains(this.comboBoxJET.Text))
				{
					this.comboBoxJET.Items.Add(this.comboBoxJET.Text);
				}
				this.comboBoxJET.Text = this.folderBrowserDialog1.SelectedPath;
			}
		}

		/// <summary>
		/// The trail folder comes from the combo text and the range from the two pickers. If fin is
		/// earlier than debut the two are swapped, so the reader always gets an ascending range.
		/// </summary>
		private void buttonExtraction_Click(object sender, EventArgs e)
		{
			try
			{
				string dossierJET = this.comboBoxJET.Text.Trim();
				if (dossierJET == "" || !Directory.Exists(dossierJET))
				{
					throw new Exception("la piste d'audit est introuvable");
				}
				DateTime debut = this.dateTimePickerDebut1.Value;
				DateTime fin = this.dateTimePickerFin1.Value;
				if (fin < debut)
				{
					DateTime temp = debut;
					debut = fin;
					fin = temp;
				}
				this.saveFileDialog1.DefaultExt = "audit.gz";
				this.saveFileDialog1.AddExtension = true;
				this.saveFileDialog1.OverwritePrompt = true;
				this.saveFileDialog1.Title = "Extraire le JET dans l'archive...";
				this.saveFileDialog1.Filter = "Archive JET compressée (.audit.gz)|.audit.gz";
				// The suggested name uses the trail folder's last segment; for a folder ending in
				// "12" it gives "archive-jet-NUR12-du-" followed by the two dates as yyyyMMdd.
				this.saveFileDialog1.FileName = string.Format("archive-jet-NUR{0}-du-{1}-au-{2}", Path.GetFileName(dossierJET), debut.ToString("yyyyMMdd"), fin.ToString("yyyyMMdd"));
				if (this.saveFileDialog1.ShowDialog() == DialogResult.OK)
				{
					string fileName = this.saveFileDialog1.FileName;
					// FileMode.Create truncates an existing file. The usings close in reverse
					// order: the reader first, then the gzip stream writes its trailer, and only
					// then the file is closed.
					using (FileStream fileStream = File.Open(fileName, FileMode.Create, FileAccess.Write, FileShare.None))
					{
						using (GZipStream gzipStream = new GZipStream(fileStream, CompressionMode.Compress))
						{
							using (logger.LecteurPisteAuditNF525 lecteurPisteAuditNF = new logger.LecteurPisteAuditNF525(dossierJET, debut, fin))
							{
								lecteurPisteAuditNF.CopyTo(gzipStream);
							}
						}
					}
					if (MessageBox.Show(string.Format("la piste a bien été extraite vers le fichier {0} !\r\nSouhaitez-vous l'ouvrir ?", fileName), "Succès", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
					{
						// UseShellExecute opens the written archive with whatever program the
						// shell associates with it.
						new Process
						{
							StartInfo = new ProcessStartInfo(fileName)
							{
								UseShellExecute = true
							}
						}.Start();
					}
				}
			}
			catch (Exception ex)
			{
				this.ShowException(ex);
			}
		}

		private void buttonVerifierArchive_Click(object sender, EventArgs e)
		{
			this.openFileDialog1.DefaultExt = "audit.gz";
			this.openFileDialog1.FileName = "*.audit.gz";
			this.openFileDialog1.AddExtension = true;
			this.openFileDialog1.Title = "Sélectionner l'archive JET à vérifier...";
			this.openFileDialog1.Filter = "Archive JET compressée (.audit.gz)|.audit.gz";
			this.openFileDialog1.CheckFileExists = true;
			if (this.openFileDialog1.ShowDialog() == DialogResult.OK)
			{
				// The checkbox value is passed to the verification window, which is shown modeless
				// and owned by this form.
				VerificationArchive verificationArchive = new VerificationArchive(this.openFileDialog1.FileName, this.checkBoxVisuErreurs.Checked);
				verificationArchive.Show(this);
			}
		}

		private void buttonVerifierArchiveFiscale_Click(object sender, EventArgs e)
		{
			this.openFileDialog1.DefaultExt = "zip";
			this.openFileDialog1.FileName = "*.zip";
			this.openFileDialog1.AddExtension = true;
			this.openFileDialog1.Title = "Sélectionner l'archive fiscale à vérifier...";
			this.openFileDialog1.Filter = "Archive fiscale compressée (.zip)|.zip";
			this.openFileDialog1.CheckFileExists = true;
			if (this.openFileDialog1.ShowDialog() == DialogResult.OK)
			{
				try
				{
					// A false result and an exception both report the archive as incorrect; the
					// exception case adds its message.
					if (piu_Ventes.MetierGrandTotalPeriode.VerificationGrandTotalPeriode(this.openFileDialog1.FileName))
					{
						MessageBox.Show("L'archive fiscale est correcte et intègre", "Archive correcte", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
					}
					else
					{
						MessageBox.Show("L'archive fiscale n'est pas correcte, ou pas intègre", "Erreur", MessageBoxButtons.OK, MessageBoxIcon.Hand);
					}
				}
				catch (Exception ex)
				{
					MessageBox.Show("L'archive fiscale n'est pas correcte, ou pas intègre (" + ex.Message + ")", "Erreur", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
			}
		}

		private void buttonVerifierPdfSigne_Click(object sender, EventArgs e)
		{
			this.openFileDialog1.DefaultExt = "pdf";
			this.openFileDialog1.FileName = "*.pdf";
			this.openFileDialog1.AddExtension = true;
			this.openFileDialog1.Title = "Sélectionner le PDF à vérifier...";
			this.openFileDialog1.Filter = "PDF signé (.pdf)|.pdf";
			this.openFileDialog1.CheckFileExists = true;
			if (this.openFileDialog1.ShowDialog() == DialogResult.OK)
			{
				try
				{
					// Same pattern as the fiscal archive check, applied to a signed PDF.
					if (logger.Chiffrement.VegaSigneXML.VerificationSignePDF(this.openFileDialog1.FileName))
					{
						MessageBox.Show("Le PDF est correcte et intègre", "Archive correcte", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
					}
					else
					{
						MessageBox.Show("Le PDF, ou pas intègre ou n'est pas signé", "Erreur", MessageBoxButtons.OK, MessageBoxIcon.Hand);
					}
				}
				catch (Exception ex)
				{
					MessageBox.Show("Le PDF, ou pas intègre ou n'est pas signé (" + ex.Message + ")", "Erreur", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.dateTimePickerDebut1 = new DateTimePicker();
			this.dateTimePickerFin1 = new DateTimePicker();
			this.comboBoxJET = new ComboBox();
			this.folderBrowserDialog1 = new FolderBrowserDialog();
			this.buttonParcourir = new Button();
			this.tabControlChoixOutils = new TabControl();
			this.tabPageVerificationArchive = new TabPage();
			this.checkBoxVisuErreurs = new CheckBox();
			this.label1 = new Label();
			this.buttonVerifierArchive = new Button();
			this.tabPageExtraction = new TabPage();
			this.buttonExtraction = new Button();
			this.label5 = new Label();
			this.label4 = new Label();
			this.label3 = new Label();
			this.label2 = new Label();
			this.tabPageCtrlArchiveFiscale = new TabPage();
			this.buttonVerifierArchiveFiscale = new Button();
			this.label6 = new Label();
			this.openFileDialog1 = new OpenFileDialog();
			this.saveFileDialog1 = new SaveFileDialog();
			this.buttonVerifierPdfSigne = new Button();
			this.tabControlChoixOutils.SuspendLayout();
			this.tabPageVerificationArchive.SuspendLayout();
			this.tabPageExtraction.SuspendLayout();
			this.tabPageCtrlArchiveFiscale.SuspendLayout();
			base.SuspendLayout();
			this.dateTimePickerDebut1.Location = new Point(116, 114);
			this.dateTimePickerDebut1.Name = "dateTimePickerDebut1";
			this.dateTimePickerDebut1.Size = new Size(200, 20);
			this.dateTimePickerDebut1.TabIndex = 5;
			this.dateTimePickerFin1.Location = new Point(116, 156);
			this.dateTimePickerFin1.Name = "dateTimePickerFin1";
			this.dateTimePickerFin1.Size = new Size(200, 20);
			this.dateTimePickerFin1.TabIndex = 7;
			this.comboBoxJET.FormattingEnabled = true;
			this.comboBoxJET.Location = new Point(28, 76);
			this.comboBoxJET.Name = "comboBoxJET";
			this.comboBoxJET.Size = new Size(323, 21);
			this.comboBoxJET.TabIndex = 2;
			this.folderBrowserDialog1.RootFolder = Environment.SpecialFolder.MyComputer;
			this.folderBrowserDialog1.ShowNewFolderButton = false;
			this.buttonParcourir.Location = new Point(357, 76);
			this.buttonParcourir.Name = "buttonParcourir";
			this.buttonParcourir.Size = new Size(75, 23);
			this.buttonParcourir.TabIndex = 3;
			this.buttonParcourir.Text = "Parcourir";
			this.buttonParcourir.UseVisualStyleBackColor = true;
			this.buttonParcourir.Click += this.buttonParcourir_Click;
			this.tabControlChoixOutils.Controls.Add(this.tabPageVerificationArchive);
			this.tabControlChoixOutils.Controls.Add(this.tabPageExtraction);
			this.tabControlChoixOutils.Controls.Add(this.tabPageCtrlArchiveFiscale);
			this.tabControlChoixOutils.Dock = DockStyle.Fill;
			this.tabControlChoixOutils.Location = new Point(0, 0);
			this.tabControlChoixOutils.Name = "tabControlChoixOutils";
			this.tabControlChoixOutils.SelectedIndex = 0;
			this.tabControlChoixOutils.Size = new Size(462, 257);
			this.tabControlChoixOutils.TabIndex = 0;
			this.tabPageVerificationArchive.Controls.Add(this.checkBoxVisuErreurs);
			this.tabPageVerificationArchive.Controls.Add(this.label1);
			this.tabPageVerificationArchive.Controls.Add(this.buttonVerifierArchive);
			this.tabPageVerificationArchive.Location = new Point(4, 22);
			this.tabPageVerificationArchive.Name = "tabPageVerificationArchive";
			this.tabPageVerificationArchive.Padding = new Padding(3);
			this.tabPageVerificationArchive.Size = new Size(454, 231);
			this.tabPageVerificationArchive.TabIndex = 0;
			this.tabPageVerificationArchive.Text = "Vérification archive JET";
			this.tabPageVerificationArchive.UseVisualStyleBackColor = true;
			this.checkBoxVisuErreurs.AutoSize = true;
			this.checkBoxVisuErreurs.Checked = true;
			this.checkBoxVisuErreurs.CheckState = CheckState.Checked;
			this.checkBoxVisuErreurs.Location = new Point(128, 70);
			this.checkBoxVisuErreurs.Name = "checkBoxVisuErreurs";
			this.checkBoxVisuErreurs.Size = new Size(126, 17);
			this.checkBoxVisuErreurs.TabIndex = 2;
			this.checkBoxVisuErreurs.Text = "Visualisation étendue";
			this.checkBoxVisuErreurs.UseVisualStyleBackColor = true;
			this.label1.Location = new Point(8, 13);
			this.label1.Name = "label1";
			this.label1.Size = new Size(438, 43);
			this.label1.TabIndex = 0;
			this.label1.Text = "Cet utilitaire vous permet de vérifier l'intégrité d'une extraction de la piste d'audit au format GZ. L'utilitaire vérifie la cohérence de chaque ligne et affiche le rapport correspondant.";
			this.buttonVerifierArchive.Location = new Point(128, 93);
			this.buttonVerifierArchive.Name = "buttonVerifierArchive";
			this.buttonVerifierArchive.Size = new Size(185, 23);
			this.buttonVerifierArchive.TabIndex = 1;
			this.buttonVerifierArchive.Text = "Vérifier une archive";
			this.buttonVerifierArchive.UseVisualStyleBackColor = true;
			this.buttonVerifierArchive.Click += this.buttonVerifierArchive_Click;
			this.tabPageExtraction.Controls.Add(this.buttonExtraction);
			this.tabPageExtraction.Controls.Add(this.label5);
			this.tabPageExtraction.Controls.Add(this.label4);
			this.tabPageExtraction.Controls.Add(this.label3);
			this.tabPageExtraction.Controls.Add(this.label2);
			this.tabPageExtraction.Controls.Add(this.comboBoxJET);
			this.tabPageExtraction.Controls.Add(this.dateTimePickerFin1);
			this.tabPageExtraction.Controls.Add(this.buttonParcourir);
			this.tabPageExtraction.Controls.Add(this.dateTimePickerDebut1);
			this.tabPageExtraction.Location = new Point(4, 22);
			this.tabPageExtraction.Name = "tabPageExtraction";
			this.tabPageExtraction.Padding = new Padding(3);
			this.tabPageExtraction.Size = new Size(454, 231);
			this.tabPageExtraction.TabIndex = 1;
			this.tabPageExtraction.Text = "Extraction JET";
			this.tabPageExtraction.UseVisualStyleBackColor = true;
			this.buttonExtraction.Anchor = (AnchorStyles.Left | AnchorStyles.Right);
			this.buttonExtraction.Location = new Point(186, 191);
			this.buttonExtraction.Name = "buttonExtraction";
			this.buttonExtraction.Size = new Size(130, 23);
			this.buttonExtraction.TabIndex = 8;
			this.buttonExtraction.Text = "Extraire";
			this.buttonExtraction.UseVisualStyleBackColor = true;
			this.buttonExtraction.Click += this.buttonExtraction_Click;
			this.label5.AutoSize = true;
			this.label5.Location = new Point(25, 162);
			this.label5.Name = "label5";
			this.label5.Size = new Size(65, 13);
			this.label5.TabIndex = 6;
			this.label5.Text = "Date de &fin :";
			this.label4.AutoSize = true;
			this.label4.Location = new Point(25, 120);
			this.label4.Name = "label4";
			this.label4.Size = new Size(81, 13);
			this.label4.TabIndex = 4;
			this.label4.Text = "Date de &début :";
			this.label3.AutoSize = true;
			this.label3.Location = new Point(25, 60);
			this.label3.Name = "label3";
			this.label3.Size = new Size(208, 13);
			this.label3.TabIndex = 1;
			this.label3.Text = "&Emplacement de la piste d'audit à extraire :";
			this.label2.Location = new Point(8, 14);
			this.label2.Name = "label2";
			this.label2.Size = new Size(393, 36);
			this.label2.TabIndex = 0;
			this.label2.Text = "Cet utilitaire vous permet d'extraire la piste d'audit dans un fichier compressé au format GZ. ";
			this.tabPageCtrlArchiveFiscale.Controls.Add(this.buttonVerifierPdfSigne);
			this.tabPageCtrlArchiveFiscale.Controls.Add(this.buttonVerifierArchiveFiscale);
			this.tabPageCtrlArchiveFiscale.Controls.Add(this.label6);
			this.tabPageCtrlArchiveFiscale.Location = new Point(4, 22);
			this.tabPageCtrlArchiveFiscale.Name = "tabPageCtrlArchiveFiscale";
			this.tabPageCtrlArchiveFiscale.Padding = new Padding(3);
			this.tabPageCtrlArchiveFiscale.Size = new Size(454, 231);
			this.tabPageCtrlArchiveFiscale.TabIndex = 2;
			this.tabPageCtrlArchiveFiscale.Text = "Vérification archive fiscale ou PDF Signé";
			this.tabPageCtrlArchiveFiscale.UseVisualStyleBackColor = true;
			this.buttonVerifierArchiveFiscale.Location = new Point(129, 55);
			this.buttonVerifierArchiveFiscale.Name = "buttonVerifierArchiveFiscale";
			this.buttonVerifierArchiveFiscale.Size = new Size(185, 23);
			this.buttonVerifierArchiveFiscale.TabIndex = 2;
			this.buttonVerifierArchiveFiscale.Text = "Vérifier une archive";
			this.buttonVerifierArchiveFiscale.UseVisualStyleBackColor = true;
			this.buttonVerifierArchiveFiscale.Click += this.buttonVerifierArchiveFiscale_Click;
			this.label6.Location = new Point(6, 9);
			this.label6.Name = "label6";
			this.label6.Size = new Size(438, 43);
			this.label6.TabIndex = 1;
			this.label6.Text = "Cet utilitaire vous permet de vérifier l'intégrité d'une archive fiscale ou les PDF Signé produite par le logiciel Polaris ";
			this.openFileDialog1.FileName = "openFileDialog1";
			this.openFileDialog1.RestoreDirectory = true;
			this.saveFileDialog1.RestoreDirectory = true;
			this.buttonVerifierPdfSigne.Location = new Point(129, 103);
			this.buttonVerifierPdfSigne.Name = "buttonVerifierPdfSigne";
			this.buttonVerifierPdfSigne.Size = new Size(185, 23);
			this.buttonVerifierPdfSigne.TabIndex = 3;
			this.buttonVerifierPdfSigne.Text = "Vérifier un PDF Ticket";
			this.buttonVerifierPdfSigne.UseVisualStyleBackColor = true;
			this.buttonVerifierPdfSigne.Click += this.buttonVerifierPdfSigne_Click;
			base.AutoScaleDimensions = new SizeF(6f, 13f);
			base.AutoScaleMode = AutoScaleMode.Font;
			base.ClientSize = new Size(462, 257);
			base.Controls.Add(this.tabControlChoixOutils);
			base.FormBorderStyle = FormBorderStyle.FixedSingle;
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			base.Name = "InterfacePrincipale";
			this.Text = "Utilitaires de Journal d'Evènements Techniques de Polaris";
			this.tabControlChoixOutils.ResumeLayout(false);
			this.tabPageVerificationArchive.ResumeLayout(false);
			this.tabPageVerificationArchive.PerformLayout();
			this.tabPageExtraction.ResumeLayout(false);
			this.tabPageExtraction.PerformLayout();
			this.tabPageCtrlArchiveFiscale.ResumeLayout(false);
			base.ResumeLayout(false);
		}
	}
}
