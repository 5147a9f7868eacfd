using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using logger;

namespace PolarisJETUtils
{
	/// <summary>
	/// Rapport de vérification d'une archive JET (.audit.gz, une extraction de la piste d'audit
	/// NF525) : chaque ligne doit être lisible, porter une signature que vérifie la clé des
	/// journaux et reprendre la signature de la ligne qui la précède dans l'archive. La première
	/// ligne de l'archive n'a pas de précédente : seule sa signature est vérifiée.
	/// </summary>
	public class VerificationArchive : Form
	{
		/// <summary>
		/// Une ligne de l'archive et le résultat de sa vérification
		/// </summary>
		public class LigneVerifiee
		{
			/// <summary>
			/// Numéro de la ligne dans l'archive, à partir de 1
			/// </summary>
			public int Numero;

			/// <summary>
			/// La ligne lue, null si elle est illisible
			/// </summary>
			public LigneAuditNF525 Ligne;

			/// <summary>
			/// Le texte de la ligne dans l'archive
			/// </summary>
			public string Texte;

			/// <summary>
			/// Le défaut trouvé, null pour une ligne correcte
			/// </summary>
			public string Erreur;
		}

		private Label labelResultat;
		private ListView listViewLignes;
		private Button buttonFermer;

		private readonly string _Fichier;
		private readonly bool _VisualisationEtendue;

		/// <param name="fichier">Archive .audit.gz à vérifier</param>
		/// <param name="visualisationEtendue">Vrai pour lister toutes les lignes, faux pour ne lister que les lignes en erreur</param>
		public VerificationArchive(string fichier, bool visualisationEtendue)
		{
			this._Fichier = fichier;
			this._VisualisationEtendue = visualisationEtendue;
			this.InitializeComponent();
			this.Text = "Vérification de " + Path.GetFileName(fichier);
		}

		/// <summary>
		/// Vérifie toutes les lignes d'une archive JET ; une archive qui n'est pas au format GZ
		/// lève son exception.
		/// </summary>
		public static List<LigneVerifiee> Verification(string fichier)
		{
			List<LigneVerifiee> lignes = new List<LigneVerifiee>();
			using (FileStream flux = File.Open(fichier, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				using (GZipStream gzip = new GZipStream(flux, CompressionMode.Decompress))
				{
					using (StreamReader lecteur = new StreamReader(gzip, new UTF8Encoding(false)))
					{
						// Signature de la dernière ligne lisible, null avant la première.
						string precedente = null;
						string texte;
						while ((texte = lecteur.ReadLine()) != null)
						{
							LigneVerifiee ligne = new LigneVerifiee() { Numero = lignes.Count + 1, Texte = texte };
							lignes.Add(ligne);
							try
							{
								ligne.Ligne = new LigneAuditNF525(texte);
							}
							catch (Exception e)
							{
								ligne.Erreur = "Ligne illisible : " + e.Message;
								continue;
							}
							// As the Logs API does, a bad signature is reported over a broken
							// chain, and the chain goes on from the last readable line.
							if (!ligne.Ligne.VerifierSignature())
								ligne.Erreur = "Signature invalide : la ligne a été modifiée";
							else if (lignes.Count > 1 && !(ligne.Ligne.ReportSignature && precedente == ligne.Ligne.DerniereSignature))
								ligne.Erreur = "Chaînage rompu : la ligne précédente a été modifiée, supprimée ou déplacée";
							precedente = ligne.Ligne.Signature;
						}
					}
				}
			}
			return lignes;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			Cursor ancien = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;
			try
			{
				this.Remplit(Verification(this._Fichier));
			}
			catch (Exception ex)
			{
				this.labelResultat.ForeColor = Color.Red;
				this.labelResultat.Text = "L'archive n'a pas pu être lue (" + ex.Message + ")";
			}
			finally
			{
				Cursor.Current = ancien;
			}
		}

		/// <summary>
		/// Affiche le bilan et les lignes : toutes en visualisation étendue, sinon celles en
		/// erreur.
		/// </summary>
		private void Remplit(List<LigneVerifiee> lignes)
		{
			int erreurs = lignes.Count(l => l.Erreur != null);
			if (lignes.Count == 0)
			{
				this.labelResultat.ForeColor = Color.Red;
				this.labelResultat.Text = "L'archive ne contient aucune ligne de la piste d'audit";
			}
			else if (erreurs == 0)
			{
				this.labelResultat.ForeColor = Color.DarkGreen;
				this.labelResultat.Text = string.Format("L'archive est intègre : ses {0} lignes sont correctes", lignes.Count);
			}
			else
			{
				this.labelResultat.ForeColor = Color.Red;
				this.labelResultat.Text = string.Format("L'archive n'est pas intègre : {0} ligne(s) en erreur sur {1}", erreurs, lignes.Count);
			}

			this.listViewLignes.BeginUpdate();
			foreach (LigneVerifiee ligne in lignes.Where(l => this._VisualisationEtendue || l.Erreur != null))
			{
				ListViewItem item = new ListViewItem(ligne.Numero.ToString(CultureInfo.CurrentCulture));
				if (ligne.Ligne != null)
				{
					item.SubItems.Add(ligne.Ligne.ID.ToString(CultureInfo.CurrentCulture));
					item.SubItems.Add(ligne.Ligne.Horodatage.ToString("G", CultureInfo.CurrentCulture));
					item.SubItems.Add(string.Format("{0} {1}", (int)ligne.Ligne.Operation, ligne.Ligne.Operation));
					item.SubItems.Add(ligne.Ligne.Utilisateur);
					item.SubItems.Add(ligne.Ligne.Terminal);
					item.SubItems.Add(ligne.Ligne.Descriptif);
				}
				else
				{
					item.SubItems.AddRange(new string[] { "", "", "", "", "", ligne.Texte });
				}
				item.SubItems.Add(ligne.Erreur ?? "Correcte");
				if (ligne.Erreur != null)
					item.ForeColor = Color.Red;
				this.listViewLignes.Items.Add(item);
			}
			this.listViewLignes.EndUpdate();
		}

		private void buttonFermer_Click(object sender, EventArgs e)
		{
			base.Close();
		}

		private void InitializeComponent()
		{
			this.labelResultat = new Label();
			this.listViewLignes = new ListView();
			this.buttonFermer = new Button();
			base.SuspendLayout();
			this.labelResultat.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
			this.labelResultat.Font = new Font(this.Font, FontStyle.Bold);
			this.labelResultat.Location = new Point(12, 9);
			this.labelResultat.Name = "labelResultat";
			this.labelResultat.Size = new Size(760, 23);
			this.labelResultat.TabIndex = 0;
			this.labelResultat.Text = "Vérification en cours...";
			this.listViewLignes.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
			this.listViewLignes.Columns.Add("Ligne", 40);
			this.listViewLignes.Columns.Add("ID", 40);
			this.listViewLignes.Columns.Add("Horodatage", 110);
			this.listViewLignes.Columns.Add("Opération", 100);
			this.listViewLignes.Columns.Add("Utilisateur", 70);
			this.listViewLignes.Columns.Add("Terminal", 70);
			this.listViewLignes.Columns.Add("Descriptif", 130);
			this.listViewLignes.Columns.Add("Résultat", 270);
			this.listViewLignes.FullRowSelect = true;
			this.listViewLignes.GridLines = true;
			this.listViewLignes.Location = new Point(12, 35);
			this.listViewLignes.Name = "listViewLignes";
			this.listViewLignes.Size = new Size(760, 380);
			this.listViewLignes.TabIndex = 1;
			this.listViewLignes.UseCompatibleStateImageBehavior = false;
			this.listViewLignes.View = View.Details;
			this.buttonFermer.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			this.buttonFermer.Location = new Point(697, 426);
			this.buttonFermer.Name = "buttonFermer";
			this.buttonFermer.Size = new Size(75, 23);
			this.buttonFermer.TabIndex = 2;
			this.buttonFermer.Text = "Fermer";
			this.buttonFermer.UseVisualStyleBackColor = true;
			this.buttonFermer.Click += this.buttonFermer_Click;
			base.AcceptButton = this.buttonFermer;
			base.CancelButton = this.buttonFermer;
			base.AutoScaleDimensions = new SizeF(6f, 13f);
			base.AutoScaleMode = AutoScaleMode.Font;
			base.ClientSize = new Size(784, 461);
			base.Controls.Add(this.labelResultat);
			base.Controls.Add(this.listViewLignes);
			base.Controls.Add(this.buttonFermer);
			base.MinimizeBox = false;
			base.Name = "VerificationArchive";
			base.ShowInTaskbar = false;
			base.StartPosition = FormStartPosition.CenterScreen;
			base.ResumeLayout(false);
		}
	}
}
