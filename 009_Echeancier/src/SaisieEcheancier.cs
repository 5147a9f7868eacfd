/*
 * Edits a supplier payment schedule stored in table entech. The user picks a supplier and either a
 * company or a store, attaches receipt and order documents, and the control totals their amounts
 * and fees and asks ManageEcheancier to split the total into instalments shown on a second tab.
 * SetBrowseContext must run first, because it creates the ManageEcheancier that the handlers read
 * and write, and it either preloads receipts passed in or loads an existing schedule. Database
 * work runs through Traitment objects: TraitmentProc does the query, and TraitmentComplete updates
 * the controls once it has finished. Choosing a supplier, company or store purges attached
 * documents that do not match, then recomputes totals with RecalculMontantEtFrais before
 * recomputing instalments with CallComputeEcheances. SaveData validates with CheckData, copies
 * control values into the manager, saves, sends the resulting instruction to the replicator, then
 * refreshes the caller's browse and closes the form.
 */
using RepCommon;
using RepClient;
using RepGestionBase;
using RepGestionSQL;
using System;
using System.Data;
using System.Windows.Forms;
using DesignProgress;
using TemplateObjet;
using System.ComponentModel;
using System.Collections.Generic;
using Listes;
using MelnoBex.Templates;

namespace Echeancier
{
	/// <summary>
	/// Record-editing control on the TemplateRecord base; the overrides below supply the table
	/// name, window titles, validation and save that the base drives.
	/// </summary>
	public class SaisieEcheancier : TemplateRecord.RecordObjectControl
	{
		#region Variables

		/// <summary>
		/// Created in SetBrowseContext and read by nearly every handler. It holds the attached
		/// receipt and order collections, their deletion lists, the computed instalments and the
		/// header values written back on save, so SetBrowseContext has to run before any of those
		/// handlers.
		/// </summary>
		private ManageEcheancier _ManageEcheancier;
		/// <summary>
		/// Browse passed in by the caller; it is regenerated after a successful save, and the null
		/// test there lets callers pass none.
		/// </summary>
		private Browse.Browse _BrowseToRefresh;
		/// <summary>
		/// Designer container, disposed in Dispose.
		/// </summary>
		private IContainer components;
		private AvTextBox.AvRechFile avRechFileFournisseur;
		private AvTextBox.AvRechFile avRechFileSociete;
		private AvTextBox.AvRechFile avRechFileMagasin;
		private MelnoBex.VLabel vLabelFournisseur;
		private MelnoBex.VRadioButton vRadioButtonSociete;
		private MelnoBex.VRadioButton vRadioButtonMagasin;
		private MelnoBex.VLabel vLabelNumFacture;
		private MelnoBex.VTextBox vTextBoxNumFacture;
		private MelnoBex.VLabel vLabelDateFacture;
		private AvForm.AvDate avDateFacture;
		private MelnoBex.VLabel vLabelMontantHT;
		private MelnoBex.VLabel vLabelFrais;
		private LienSGBDM.UIs.SchemaNumericUpDown vNumericUpDownMontantHT;
		private LienSGBDM.UIs.SchemaNumericUpDown vNumericUpDownFrais;
		private MelnoBex.VGroupBox vGroupBoxInfosEcheance;
		private Browse.BrowseColumnHeader bColCollection;
		private Browse.BrowseColumnHeader bColCodeEntete;
		private Browse.BrowseColumnHeader bColQuantite;
		private Browse.BrowseColumnHeader bColPAHT;
		private Browse.BrowseColumnHeader bColLibelle;
		private Browse.BrowseColumnHeader bColFrais;
		private Browse.BrowseColumnHeader bColCollectionCde;
		private Browse.BrowseColumnHeader bColCodeEnteteCde;
		private Browse.BrowseColumnHeader bColQuantiteCde;
		private Browse.BrowseColumnHeader bColPAHTCde;
		private Browse.BrowseColumnHeader bColLibelleCde;
		private MelnoBex.VGroupBox vGroupBoxBonsReception;
		private VButtonTemplate vButtonSupprimerBonRec;
		private MelnoBex.VTabControl vTabControlEcheancier;
		private MelnoBex.VTabPage vTabPageInfos;
		private MelnoBex.VTabPage vTabPageEcheances;
		private MelnoBex.VGroupBox vGroupBoxPaiements;
		private MelnoBex.VRadioButton vRadioButtonEnQuatreFois;
		private MelnoBex.VRadioButton vRadioButtonEnTroisFois;
		private MelnoBex.VRadioButton vRadioButtonEnDeuxFois;
		private MelnoBex.VRadioButton vRadioButtonEnUneFois;
		/// <summary>
		/// Instalment list; its rows come from BuildBrowseEcheances, which the constructor sets as
		/// its ThreadStart.
		/// </summary>
		private ListeAvecBouton listeEcheances;
		private BColumnHeader bColEcheanceDate;
		private BColumnHeader bColEcheanceMontant;
		private BColumnHeader bColEcheanceModeRegl;
		private BColumnHeader bColEcheanceStatut;
		private MelnoBex.VButton vButtonAjouterBonRec;
		private AvTextBox.AvRechFile avRechFileTypeReglEcheancier;
		private MelnoBex.AvComboBoxEnum avComboBoxEnumTypeMontant;
		private LienSGBDM.UIs.SchemaNumericUpDown vNumericUpDownMontant;
		private MelnoBex.VLabel vLabelMontant;
		private MelnoBex.AvComboBoxEnum avComboBoxEnumStatutRegl;
		private MelnoBex.VLabel vLabelStatutReglement;
		private MelnoBex.VLabel vLabelModeReglement;
		private AvForm.AvDate avDatePaiement;
		private MelnoBex.AvComboBoxEnum avComboBoxEnumDelaiEcheance;
		private MelnoBex.VLabel vLabelPaiement;
		private MelnoBex.AvComboBoxEnum avComboBoxEnumDatePaiement;
		/// <summary>
		/// Schema on table ligech; it backs vNumericUpDownMontant through the field "somme".
		/// </summary>
		private LienSGBDM.UIs.FileSchema fileLigEch;
		private Browse.Browse browseBonsCde;
		private MelnoBex.VGroupBox vGroupBoxBonsCde;
		private MelnoBex.VButton vButtonAddBonCde;
		private VButtonTemplate vButtonDelCde;
		private MelnoBex.VSeparator vSeparator1;
		/// <summary>
		/// Chooses whether TotalAPayer starts from the TTC or the HT amount; RecalculMontantEtFrais
		/// disables and unchecks it when a supplier's country differs from _CurrentPays.
		/// </summary>
		private MelnoBex.VCheckBox vCheckBoxTTC;
		private Browse.Browse browseBonsReception;
		private LienSGBDM.UIs.SchemaNumericUpDown schemaNumericUpDownAvoir;
		private MelnoBex.VLabel vLabelAvoir;
		private LienSGBDM.UIs.SchemaNumericUpDown schemaNumericUpDownMontantTTC;
		private MelnoBex.VLabel vLabel1;
		private MelnoBex.VSplitContainer vSplitContainer1;
		private LienSGBDM.UIs.SchemaNumericUpDown schemaNumericUpDownMontantTotal;
		private MelnoBex.VLabel vLabelMontantTotal;

		/// <summary>
		/// Amount to split into instalments: the TTC or HT base depending on vCheckBoxTTC, plus
		/// fees, minus the credit note. Example: HT 1000, TTC 1200, fees 50, credit 100 gives 950
		/// when unchecked and 1150 when checked.
		/// </summary>
		public decimal TotalAPayer
		{
			get
			{
				if(vCheckBoxTTC.Checked) return schemaNumericUpDownMontantTTC.Value + vNumericUpDownFrais.Value - schemaNumericUpDownAvoir.Value;
				
				return vNumericUpDownMontantHT.Value + vNumericUpDownFrais.Value - schemaNumericUpDownAvoir.Value;
			}
		}

		/// <summary>
		/// Country number of the chosen company or store, filled by the company and store
		/// DataValidated queries and compared with each document's supplier country in
		/// RecalculMontantEtFrais. It stays empty until one of those queries returns a row.
		/// </summary>
		private string _CurrentPays = string.Empty;

		#endregion
		#region Code généré

		/// <summary>
		/// Builds the controls, then hands listeEcheances the row builder it calls whenever it
		/// regenerates.
		/// </summary>
		public SaisieEcheancier()
		{
			InitializeComponent();
			listeEcheances.ThreadStart = BuildBrowseEcheances;
			// Forces integer formatting on the code columns and decimal formatting on the price
			// and fee columns of both document browses.
			Browse.AutoFormat.ForceFormat(bColCodeEntete, Browse.FormatHeaderType.Entier, "e");
			Browse.AutoFormat.ForceFormat(bColPAHT, Browse.FormatHeaderType.Decimal, "mag");
			Browse.AutoFormat.ForceFormat(bColFrais, Browse.FormatHeaderType.Decimal, "mag");
			Browse.AutoFormat.ForceFormat(bColCodeEnteteCde, Browse.FormatHeaderType.Entier, "e");
			Browse.AutoFormat.ForceFormat(bColPAHTCde, Browse.FormatHeaderType.Decimal, "mag");
		}

		/// <summary>
		/// Table the record base edits.
		/// </summary>
		protected override string GetSQLTableName()
		{
			return "entech";
		}

		protected override string GetTitleOnCreate()
		{
			return "Création d'un échéancier";
		}

		protected override string GetTitleOnUpdate()
		{
			return "Modification d'un échéancier";
		}

		#endregion
		#region Gestion du SetBrowseContext

		/// <summary>
		/// Data must be an object array: element 0 is the schedule number (empty for a creation),
		/// element 1 the browse to refresh, and an optional element 2 a list of receipt numbers.
		/// </summary>
		public override void SetBrowseContext(object Data)
		{
			// Data[0] = NoEcheancier
			// Data[1] = Browse
			// Data[2] = List<string> = liste des n° de bon de réception (optionel)
			object[] Datas = (object[])Data;
			_ManageEcheancier = new ManageEcheancier((string)Datas[0], Parametre.CurrentUser.Params);
			_BrowseToRefresh = (Browse.Browse)Datas[1];
			// Subscribed before any load, so every later instalment computation regenerates the
			// instalment list through _ManageEcheancier_FinishedComputeEcheances.
			_ManageEcheancier.FinishedComputeEcheances += _ManageEcheancier_FinishedComputeEcheances;

			// The single-store check and the receipt preload run only when a third element was
			// passed.
			if(Datas.Length > 2)
			{
				// Counts non-quarantined stores. The reader callback sets this flag, and the
				// completion callback reads it, so the radios are locked only after the query has
				// finished.
				bool monomagasin = false;
				
				// Si ya qu'un seul magasin on verrouille les Radio Buttons
				LienSGBDM.SGBDM.Action(
					this.FindForm(),
					c => c.SQLReader(
						"SELECT count(*) FROM magasin WHERE quarantaine = 0",
						data => monomagasin = data.DataReader.GetInt64(0) == 1),
					t =>
					{
						// With exactly one store, company mode is forced and both radios are
						// locked, so the store lookup stays disabled.
						if(monomagasin)
						{
							vRadioButtonSociete.Checked = true;
							vRadioButtonSociete.Enabled = false;
							vRadioButtonMagasin.Enabled = false;
						}
					});
				
				// The list may be null or empty; either way no receipts are loaded.
				List<string> lstNoRec = (List<string>)Datas[2];

				if(lstNoRec != null && lstNoRec.Count > 0)
				{
					LoadBonsReception(lstNoRec);
				}
			}

			// A non-empty number means an existing schedule is being edited: the supplier and the
			// instalment count are frozen, and the instalments tab is removed before the load
			// starts.
			if(_ManageEcheancier.NoEcheancier != string.Empty)
			{
				// Chargement
				avRechFileFournisseur.Enabled = false;

				// Radios are only disabled, not unchecked, so LoadEcheancier can still check the
				// one that matches the stored instalment count.
				vRadioButtonEnUneFois.Enabled = false;
				vRadioButtonEnDeuxFois.Enabled = false;
				vRadioButtonEnTroisFois.Enabled = false;
				vRadioButtonEnQuatreFois.Enabled = false;

				// Suppression de l'onglet échéance en cas de modif
				vTabControlEcheancier.TabPages.Remove(vTabPageEcheances);
				// Runs asynchronously, so the method returns before the fields are filled.
				LoadEcheancier();
			}
		}

		/// <summary>
		/// Loads the schedule in the background, then copies its header into the controls and
		/// redraws both document browses from the loaded collections.
		/// </summary>
		private void LoadEcheancier()
		{
			Traitment trait = new Traitment();
			trait.TraitmentProc += new Traitment.TraitmentEventHandler(
				delegate(Traitment Source, ProgressStats Stats)
				{
					// Reads the schedule numbered NoEcheancier into the manager, including its
					// documents and instalments.
					_ManageEcheancier.LoadFromNoEcheancier(Source, LienSGBDM.SGBDM.ListeConnexions, _ManageEcheancier.NoEcheancier);
				});
			trait.TraitmentComplete += new Traitment.TraitmentCompleteEventHandler(
				delegate(Traitment Source, Exception Error, ref bool ExceptionHandled)
				{
					// On error nothing is copied and the form keeps its initial values.
					if(Error == null)
					{
						// Supplier first, then store and company, each only when the loaded value
						// is non-empty.
						avRechFileFournisseur.Choix = _ManageEcheancier.NoFournisseur;

						if(!string.IsNullOrEmpty(_ManageEcheancier.NoMagasin)) avRechFileMagasin.Choix = _ManageEcheancier.NoMagasin;
						if(!string.IsNullOrEmpty(_ManageEcheancier.NoSociete)) avRechFileSociete.Choix = _ManageEcheancier.NoSociete;

						if(avRechFileMagasin.Choix != string.Empty && vRadioButtonMagasin.Enabled) // vRadioButtonMagasin.Enabled est false quand il n'y a qu'un seul magasin dans la base
							vRadioButtonMagasin.Checked = true;
						else
							vRadioButtonSociete.Checked = true;

						// These assignments only copy stored values; amounts are not recomputed
						// from the documents here.
						vTextBoxNumFacture.Text = _ManageEcheancier.NumFacture;
						avDateFacture.Date = _ManageEcheancier.DateFacture;
						vNumericUpDownMontantHT.Value = _ManageEcheancier.MontantHT;
						schemaNumericUpDownMontantTTC.Value = _ManageEcheancier.MontantTTC;
						vNumericUpDownFrais.Value = _ManageEcheancier.Frais;
						schemaNumericUpDownAvoir.Value = _ManageEcheancier.Avoir;
						// Setting this checkbox raises vCheckBoxTTC_CheckedChanged when the value
						// actually changes, which recomputes amounts from the loaded documents and
						// recomputes the instalments.
						vCheckBoxTTC.Checked = _ManageEcheancier.TTC;

						// Both browses rebuild their WHERE clause from the loaded numbers in their
						// EventAvantGesliste handlers.
						browseBonsReception.GeneListe();
						browseBonsCde.GeneListe();

						// Maps the stored instalment count to a radio: 1, 2 and 3 check their own
						// button, while 0 or 4 and more fall to the four-payment button. Checking
						// a radio calls NbPaiementsChanged, which resets the combos but skips
						// CallComputeEcheances because NoEcheancier is set.
						switch(_ManageEcheancier.Echeances.Count)
						{
							case 1:
								vRadioButtonEnUneFois.Checked = true;
								break;
							case 2:
								vRadioButtonEnDeuxFois.Checked = true;
								break;
							case 3:
								vRadioButtonEnTroisFois.Checked = true;
								break;
							default:
								vRadioButtonEnQuatreFois.Checked = true;
								break;
						}
					}
				});

			// Runs the load with the owning form as parent.
			trait.BeginExecute(this.FindForm());
		}

		#endregion
		#region Gestion des BonsReception

		/// <summary>
		/// Loads the given receipts into the manager, then derives the fees, supplier and company
		/// or store from them.
		/// </summary>
		private void LoadBonsReception(List<string> bonsRec)
		{
			Traitment trait = new Traitment();
			trait.TraitmentProc += new Traitment.TraitmentEventHandler(_LoadBonsReception_TraitmentProc);
			trait.TraitmentComplete += new Traitment.TraitmentCompleteEventHandler(_LoadBonsReception_TraitmentComplete);
			trait.BeginExecute(this.FindForm());

			void _LoadBonsReception_TraitmentProc(Traitment Source, ProgressStats Stats)
			{
				// Condition of the form e.no_entmvt IN (...), built by StringSQL.GenerationIN from
				// the receipt numbers.
				this._ManageEcheancier.LoadBonsReception(Source, LienSGBDM.SGBDM.ListeConnexions, string.Format("e.no_entmvt IN ({0})", StringSQL.GenerationIN(bonsRec)));
			}

			void _LoadBonsReception_TraitmentComplete(Traitment Source, Exception Error, ref bool ExceptionHandled)
			{
				if(Error == null)
				{
					// No receipts found leaves every control untouched.
					if(this._ManageEcheancier.BonsReception.Count == 0) return;

					// Each flag starts true and is cleared by the first receipt whose value
					// differs from the first receipt's.
					bool TousMemeFournisseur = true;
					bool TousMemeSociete = true;
					bool TousMemeMagasin = true;

					string LastNoFournisseur = "";
					string LastNoSociete = "";
					string LastNoMagasin = "";

					bool first = true;
					decimal frais = 0;

					foreach(KeyValuePair<string, ManageBonsReception> TabBons in this._ManageEcheancier.BonsReception)
					{
						frais += TabBons.Value.Frais;

						// Comparisons are skipped while the stored value is empty, so the first
						// receipt never clears a flag. Example: suppliers A, A, B keep the flag
						// through the second receipt and clear it on the third. If the first
						// receipt's value is itself empty, the stored value stays empty and that
						// flag cannot clear.
						if(LastNoFournisseur != "" && LastNoFournisseur != TabBons.Value.NoFournisseur) TousMemeFournisseur = false;
						if(LastNoSociete != "" && LastNoSociete != TabBons.Value.NoSociete) TousMemeSociete = false;
						if(LastNoMagasin != "" && LastNoMagasin != TabBons.Value.NoMagasin) TousMemeMagasin = false;

						// Affectation de ces variables seulement au premier tours de boucle
						if(first)
						{
							LastNoFournisseur = TabBons.Value.NoFournisseur;
							LastNoSociete = TabBons.Value.NoSociete;
							LastNoMagasin = TabBons.Value.NoMagasin;
							first = false;
						}
					}

					// Replaces the fees box with the sum of the receipts' fees rather than adding
					// to it.
					vNumericUpDownFrais.Value = frais;

					// Affectation d'un fournisseur uniquement si on a tous le même
					if(TousMemeFournisseur) avRechFileFournisseur.Choix = LastNoFournisseur;

					// on s'arrête la... les bons viennent forcément du mag ou de la societe
					// (si MonoMagasin on aura notre magasin dans la base mais comme il est mono le Radio Check sera sur societe et pas magasin,
					//  le changement de magasin entrainera un changement de societe,
					//  donc : pas de probleme)
					if(TousMemeMagasin)
					{
						// A common store takes priority over a common company; checking the store
						// radio enables the store lookup before its choice is set.
						vRadioButtonMagasin.Checked = true;
						avRechFileMagasin.Choix = LastNoMagasin;
						// OnDataChanged is invoked after the programmatic Choix assignment.
						avRechFileMagasin.OnDataChanged();
					}
					else if(TousMemeSociete)
					{
						vRadioButtonSociete.Checked = true;
						avRechFileSociete.Choix = LastNoSociete;
						avRechFileSociete.OnDataChanged();
					}

					// Redraws the receipt browse from the manager's numbers.
					browseBonsReception.GeneListe();
				}
			}
		}

		#endregion
		#region Gestion des BonsCommande

		/// <summary>
		/// Same pattern as LoadBonsReception for orders, without summing fees and without calling
		/// OnDataChanged on the lookups.
		/// </summary>
		private void LoadBonsCommande(List<string> bonsCde)
		{
			Traitment trait = new Traitment();
			trait.TraitmentProc += new Traitment.TraitmentEventHandler(_LoadBonsCommande_TraitmentProc);
			trait.TraitmentComplete += new Traitment.TraitmentCompleteEventHandler(_LoadBonsCommande_TraitmentComplete);
			trait.BeginExecute(this.FindForm());

			void _LoadBonsCommande_TraitmentProc(Traitment Source, ProgressStats Stats)
			{
				// Condition of the form e.no_entcde IN (...) built from the order numbers.
				this._ManageEcheancier.LoadBonsCommande(Source, LienSGBDM.SGBDM.ListeConnexions, string.Format("e.no_entcde IN ({0})", StringSQL.GenerationIN(bonsCde)));
			}

			void _LoadBonsCommande_TraitmentComplete(Traitment Source, Exception Error, ref bool ExceptionHandled)
			{
				if(Error == null)
				{
					// An empty result leaves the controls as they are.
					if(this._ManageEcheancier.BonsCommande.Count == 0) return;

					bool TousMemeFournisseur = true;
					bool TousMemeSociete = true;
					bool TousMemeMagasin = true;

					string LastNoFournisseur = "";
					string LastNoSociete = "";
					string LastNoMagasin = "";

					bool first = true;

					foreach(KeyValuePair<string, ManageBonsCommande> TabBons in this._ManageEcheancier.BonsCommande)
					{
						// Same first-value comparison as for receipts: a flag clears only when a
						// later order differs from the first non-empty value.
						if(LastNoFournisseur != "" && LastNoFournisseur != TabBons.Value.NoFournisseur) TousMemeFournisseur = false;
						if(LastNoSociete != "" && LastNoSociete != TabBons.Value.NoSociete) TousMemeSociete = false;
						if(LastNoMagasin != "" && LastNoMagasin != TabBons.Value.NoMagasin) TousMemeMagasin = false;

						// Affectation de ces variables seulement au premier tours de boucle
						if(first)
						{
							LastNoFournisseur = TabBons.Value.NoFournisseur;
							LastNoSociete = TabBons.Value.NoSociete;
							LastNoMagasin = TabBons.Value.NoMagasin;
							first = false;
						}
					}

					// Affectation d'un fournisseur uniquement si on a tous le même
					if(TousMemeFournisseur) avRechFileFournisseur.Choix = LastNoFournisseur;

					// on s'arrête la... les bons viennent forcément du mag ou de la societe
					// (si MonoMagasin on aura notre magasin dans la base mais comme il est mono le Radio Check sera sur societe et pas magasin,
					//  le changement de magasin entrainera un changement de societe,
					//  donc : pas de probleme)
					if(TousMemeMagasin)
					{
						vRadioButtonMagasin.Checked = true;
						avRechFileMagasin.Choix = LastNoMagasin;
					}
					else if(TousMemeSociete)
					{
						vRadioButtonSociete.Checked = true;
						avRechFileSociete.Choix = LastNoSociete;
					}

					// Redraws the order browse from the manager's order numbers.
					browseBonsCde.GeneListe();
				}
			}
		}

		#endregion
		#region Gestion des radiobuttons Société et magasin

		/// <summary>Quand un chekbox a été cliqué dans la zone rechercher les bons en fonction du magasin ou de la société</summary>
		private void vRadioButtonSociete_CheckedChanged(object sender, EventArgs e)
		{
			// Radio buttons raise CheckedChanged both when checked and when unchecked, so only the
			// checking event acts.
			if(!vRadioButtonSociete.Checked) return;

			// On affiche la recherche société
			avRechFileSociete.Enabled = true;

			// Reinitilaisation de la recherche magasin
			avRechFileMagasin.ResetObject();
			// ResetObject clears the store choice before the lookup is disabled, so a store choice
			// never survives a switch to company mode.
			avRechFileMagasin.Enabled = false;
		}

		/// <summary>
		/// Enables the store lookup and clears and disables the company lookup; this body has no
		/// Checked test and runs on every CheckedChanged of the store button.
		/// </summary>
		private void vRadioButtonMagasin_CheckedChanged(object sender, EventArgs e)
		{
			// On affiche la recherche magasin
			avRechFileMagasin.Enabled = true;

			// Reinitilaisation de la recherche société
			avRechFileSociete.ResetObject();
			avRechFileSociete.Enabled = false;
		}

		#endregion
		#region Gestion des AvAbstractRecherche

		/// <summary>Quand un fournisseur est choisie dans rechFileFournisseur tous les bons s'y rattachant sont toute suite affichés</summary>
		private void avRechFileFournisseur_DataValidated(object sender, EventArgs e)
		{
			// Drops receipts and orders of another supplier, then recomputes totals, instalments
			// and the add buttons. An empty supplier choice purges nothing.
			string fourn = avRechFileFournisseur.Choix;

			List<string> LesRecASuppr = new List<string>();

			foreach(KeyValuePair<string, ManageBonsReception> bonRec in _ManageEcheancier.BonsReception)
			{
				// Collects the keys first and purges afterwards, so the collection is never
				// modified while it is being enumerated.
				if(fourn != "" && avRechFileFournisseur.Choix != bonRec.Value.NoFournisseur)
				{
					LesRecASuppr.Add(bonRec.Key);
				}
			}

			List<string> LesCdeASuppr = new List<string>();

			foreach(KeyValuePair<string, ManageBonsCommande> bonCde in _ManageEcheancier.BonsCommande)
			{
				if(avRechFileFournisseur.Choix != "" && avRechFileFournisseur.Choix != bonCde.Value.NoFournisseur)
				{
					LesCdeASuppr.Add(bonCde.Key);
				}
			}

			// Each browse is redrawn only when something was removed from it.
			if(LesRecASuppr.Count > 0)
			{
				PurgeRec(LesRecASuppr);
				browseBonsReception.GeneListe();
			}

			if(LesCdeASuppr.Count > 0)
			{
				PurgeCde(LesCdeASuppr);
				browseBonsCde.GeneListe();
			}

			// RecalculMontantEtFrais stores the new total in the manager before CalculEcheances
			// runs; the total is not passed as an argument, so this order matters.
			RecalculMontantEtFrais();
			CallComputeEcheances();
			EnableAjoutBonAndPurge(fourn, avRechFileMagasin.Choix, avRechFileSociete.Choix);
		}

		/// <summary>Supprime de la liste les bons passés en paramètre</summary>
		private void PurgeRec(List<string> NoRec)
		{
			// Si la Reception en cours vient de la table s'archive, on supprime simplement du tableau
			// Sinon (si la reception vient de la table entmvt) on la supprimera lors du CommitUpdate
			if(_ManageEcheancier.NoEcheancier == string.Empty)
			{
				// New schedule: each receipt's fees are subtracted before it is removed, because
				// the entry is needed to read them. Example: fees 80 from receipts of 30 and 50;
				// purging the first leaves 50. The keys come straight from the manager's receipt
				// collection.
				foreach(string oneNoRec in NoRec)
				{
					vNumericUpDownFrais.Value -= _ManageEcheancier.BonsReception[oneNoRec].Frais;
					_ManageEcheancier.BonsReception.Remove(oneNoRec);
				}

				// For a schedule not yet saved there is nothing to delete at commit, so the
				// deletion list is emptied.
				_ManageEcheancier.BonsReceptionDeleted.Clear();
			}
			else
			{
				// Existing schedule: the same removal and fee subtraction, plus recording each
				// number so the commit can detach it.
				foreach(string oneNoRec in NoRec)
				{
					vNumericUpDownFrais.Value -= _ManageEcheancier.BonsReception[oneNoRec].Frais;
					_ManageEcheancier.BonsReception.Remove(oneNoRec);
					_ManageEcheancier.BonsReceptionDeleted.Add(oneNoRec);
				}
			}
		}

		/// <summary>Supprime de la liste les bons passés en paramétre</summary>
		private void PurgeCde(List<string> NoCde)
		{
			// Si la Cde en cours vient de la table s'archive, on supprime simplement du tableau
			// Sinon (si la cde vient de la table entcde) on la supprimera lors du CommitUpdate
			if(_ManageEcheancier.NoEcheancier == string.Empty)
			{
				// Orders carry no fee adjustment; they are only removed.
				foreach(string oneNoCde in NoCde)
				{
					_ManageEcheancier.BonsCommande.Remove(oneNoCde);
				}

				_ManageEcheancier.BonsCommandeDeleted.Clear();
			}
			else
			{
				// Existing schedule: removed orders are recorded for the commit.
				foreach(string oneNoCde in NoCde)
				{
					_ManageEcheancier.BonsCommande.Remove(oneNoCde);
					_ManageEcheancier.BonsCommandeDeleted.Add(oneNoCde);
				}
			}
		}

		/// <summary>
		/// Quand une societe est choisie dans rechFileSociete tous les bons s'y rattachant sont toute suite affichés
		/// Alimente la variable _CurrentPays
		/// </summary>
		private void avRechFileSociete_DataValidated(object sender, EventArgs e)
		{
			// The choice is captured now and used for the country query and for the add-button
			// update, while the purge reads the lookup again when the query completes.
			string noSociete = avRechFileSociete.Choix;

			// recherche du pays de la société
			Traitment trait = new Traitment();
			trait.TraitmentProc += new Traitment.TraitmentEventHandler(
				delegate(Traitment Source, ProgressStats Stats)
				{
					// The number goes into the SQL text with its quotes doubled by EscapeSql.
					SQLDirectReader SQLReader = new SQLDirectReader(LienSGBDM.SGBDM.ListeConnexions, "SELECT no_pays FROM societe WHERE no_societe = '" + EscapeSql(noSociete) + "'");
					SQLReader.DatasTraitment += new SQLDirectReader.DataTraitmentEventHandler(
						delegate(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
						{
							// With no matching row, _CurrentPays keeps its previous value.
							if(SqlDataResult.DataReader.Read())
							{
								this._CurrentPays = SqlDataResult.DataReader.GetString(0);
							}
						});
					SQLReader.Execute(Source);
				});
			// The parameterless delegate form ignores the completion arguments, so the purge and
			// recompute run once the country query has finished, whatever its outcome.
			trait.TraitmentComplete += new Traitment.TraitmentCompleteEventHandler(
				delegate
				{
					// on récupère la liste des entree de reception concernées par la société
					// vu qu'on choisi la société on efface directement les bons pas sur la bonne société

					List<string> LesRecASuppr = new List<string>();

					foreach(KeyValuePair<string, ManageBonsReception> bonRec in _ManageEcheancier.BonsReception)
					{
						// An empty company choice keeps every receipt.
						if(avRechFileSociete.Choix != "" && avRechFileSociete.Choix != bonRec.Value.NoSociete)
						{
							LesRecASuppr.Add(bonRec.Key);
						}
					}

					List<string> LesCdeASuppr = new List<string>();

					foreach(KeyValuePair<string, ManageBonsCommande> bonCde in _ManageEcheancier.BonsCommande)
					{
						if(avRechFileSociete.Choix != "" && avRechFileSociete.Choix != bonCde.Value.NoSociete)
						{
							LesCdeASuppr.Add(bonCde.Key);
						}
					}

					if(LesRecASuppr.Count > 0)
					{
						PurgeRec(LesRecASuppr);
						browseBonsReception.GeneListe();
					}

					if(LesCdeASuppr.Count > 0)
					{
						PurgeCde(LesCdeASuppr);
						browseBonsCde.GeneListe();
					}

					RecalculMontantEtFrais();
					CallComputeEcheances();
					// Passes the captured company number, not the current Choix.
					EnableAjoutBonAndPurge(avRechFileFournisseur.Choix, avRechFileMagasin.Choix, noSociete);
				});// fin trait.TraitmentComplete

			trait.BeginExecute(this.FindForm());
		}// fin avRechFileSociete_DataValidated

		/// <summary>
		/// Quand un magasin est choisie dans rechFileMagasin tous les bons s'y rattachant sont toute suite affichés
		/// Alimente la variable _CurrentPays
		/// </summary>
		private void avRechFileMagasin_DataValidated(object sender, EventArgs e)
		{
			// Same flow as the company handler, reading the store's country and filtering
			// documents on NoMagasin.
			string noMagasin = avRechFileMagasin.Choix;

			// recherche du pays du magasin
			Traitment trait = new Traitment();
			trait.TraitmentProc += new Traitment.TraitmentEventHandler(
				delegate(Traitment Source, ProgressStats Stats)
				{
					// Store number inserted with its quotes doubled by EscapeSql.
					SQLDirectReader SQLReader = new SQLDirectReader(LienSGBDM.SGBDM.ListeConnexions, "SELECT no_pays FROM magasin WHERE no_magasin = '" + EscapeSql(noMagasin) + "'");
					SQLReader.DatasTraitment += new SQLDirectReader.DataTraitmentEventHandler(
						delegate(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
						{
							// A missing store row leaves _CurrentPays unchanged.
							if(SqlDataResult.DataReader.Read())
							{
								this._CurrentPays = SqlDataResult.DataReader.GetString(0);
							}
						});
					SQLReader.Execute(Source);
				});
			// Runs after the country query, so RecalculMontantEtFrais compares suppliers against
			// the store's country.
			trait.TraitmentComplete += new Traitment.TraitmentCompleteEventHandler(
				delegate
				{
					// on récupère la liste des entree de reception concernées par le magasin
					// vu qu'on choisi le magasin on efface directement les bons pas sur le bon magasin

					//DésélectionneReception avec autre magasin
					List<string> LesRecASuppr = new List<string>();
					// An empty store choice keeps every receipt.
					foreach(KeyValuePair<string, ManageBonsReception> TabBons in _ManageEcheancier.BonsReception)
					{
						if(avRechFileMagasin.Choix != "" && avRechFileMagasin.Choix != TabBons.Value.NoMagasin)
						{
							LesRecASuppr.Add(TabBons.Key);
						}
					}

					//Desélectionne cde avec autre magasin
					List<string> LesCdeASuppr = new List<string>();
					foreach(KeyValuePair<string, ManageBonsCommande> TabBons in _ManageEcheancier.BonsCommande)
					{
						if(avRechFileMagasin.Choix != "" && avRechFileMagasin.Choix != TabBons.Value.NoMagasin)
						{
							LesCdeASuppr.Add(TabBons.Key);
						}
					}

					if(LesRecASuppr.Count > 0)
					{
						PurgeRec(LesRecASuppr);
						browseBonsReception.GeneListe();
					}

					if(LesCdeASuppr.Count > 0)
					{
						PurgeCde(LesCdeASuppr);
						browseBonsCde.GeneListe();
					}

					RecalculMontantEtFrais();
					CallComputeEcheances();
					// Passes the captured store number.
					EnableAjoutBonAndPurge(avRechFileFournisseur.Choix, noMagasin, avRechFileSociete.Choix);
				});// fin trait.TraitmentComplete

			trait.BeginExecute(this.FindForm());
		}// fin avRechFileMagasin_DataValidated

		/// <summary>Double les apostrophes d'une valeur insérée dans une requête</summary>
		private static string EscapeSql(string value)
		{
			// Null becomes empty and each single quote is doubled, so "a'b" becomes "a''b" inside
			// a quoted SQL literal.
			return (value ?? string.Empty).Replace("'", "''");
		}

		#endregion
		#region Gestion du bouton Ajouter

		/// <summary>Désactive le bouton si fournisseur non sélectionné ou si le magasin ou la société non plus</summary>
		private void EnableAjoutBonAndPurge(string NoFourn, string NoMag, string NoSoc)
		{
			// Starts enabled; each failed rule below turns it off.
			bool AujoutBonValide = true;

			// Vérifie que le fournisseur est renseigné
			// Vérifie que le magasin ou société est renseigné
			if(NoFourn != "")
			{
				// Only the lookup for the checked mode is required; the other one may be empty.
				if(vRadioButtonMagasin.Checked && NoMag == "")
					AujoutBonValide = false;

				if(vRadioButtonSociete.Checked && NoSoc == "")
					AujoutBonValide = false;
			}
			else
			{
				// Without a supplier, adding is always off.
				AujoutBonValide = false;
			}

			// Vérifier que toutes les échéances sont passées si il y en a
			if(_ManageEcheancier.Echeances.Count > 0 && _ManageEcheancier.AllEcheancesPayees == true)
			{
				// Adding is also off when instalments exist and all of them are marked paid.
				AujoutBonValide = false;
			}

			// Receipt and order add buttons always share the same state.
			vButtonAjouterBonRec.Enabled = AujoutBonValide;
			vButtonAddBonCde.Enabled = AujoutBonValide;
		}

		/// <summary>Permet de recaluler les échéances quand on a une modif du montant HT ou les frais</summary>
		private void vNumericUpDownMontantHT_DataChanged(object sender, EventArgs e)
		{
			// on ne recalcul pas pour l'instant les échéances parce qu'on n'est pas encore sur l'appel au recalcul (besoin de données externe dans certains cas)
			_ManageEcheancier.TotalAPayer = TotalAPayer;
			// Only the displayed and stored total are refreshed here; the instalments wait for a
			// Validated event or another recompute.
			schemaNumericUpDownMontantTotal.Value = TotalAPayer;
		}

		private void vNumericUpDownFrais_DataChanged(object sender, EventArgs e)
		{
			// Same total refresh as for HT; the instalments are recomputed in
			// vNumericUpDownFrais_Validated.
			_ManageEcheancier.TotalAPayer = TotalAPayer;
			schemaNumericUpDownMontantTotal.Value = TotalAPayer;
		}

		/// <summary>
		/// Validated fires when focus leaves the box, so the instalments are recomputed once per
		/// edit, not on every change.
		/// </summary>
		private void vNumericUpDownFrais_Validated(object sender, EventArgs e)
		{
			CallComputeEcheances();
		}

		private void schemaNumericUpDownAvoir_DataChanged(object sender, EventArgs e)
		{
			// Same total refresh as for HT and fees.
			_ManageEcheancier.TotalAPayer = TotalAPayer;
			schemaNumericUpDownMontantTotal.Value = TotalAPayer;
		}

		private void schemaNumericUpDownAvoir_Validated(object sender, EventArgs e)
		{
			// Recomputes the instalments once the credit note edit is finished.
			CallComputeEcheances();
		}

		private void avDateFacture_DataChanged(object sender, EventArgs e)
		{
			// A new invoice date moves the first due date, computed from the day and delay combos.
			ReCalculDateFirstEcheance();
		}

		#endregion
		#region gestion du radiobutton des mode de règlements

		// Quand on change de mode de règlement il faut recalculer l'échéancier
		private void vRadioButtonEnUneFois_CheckedChanged(object sender, EventArgs e)
		{
			// Each radio of the group raises CheckedChanged on both check and uncheck; only the
			// newly checked one calls NbPaiementsChanged.
			if(vRadioButtonEnUneFois.Checked)
				NbPaiementsChanged();
		}

		private void vRadioButtonEnDeuxFois_CheckedChanged(object sender, EventArgs e)
		{
			if(vRadioButtonEnDeuxFois.Checked)
				NbPaiementsChanged();
		}

		private void vRadioButtonEnTroisFois_CheckedChanged(object sender, EventArgs e)
		{
			if(vRadioButtonEnTroisFois.Checked)
				NbPaiementsChanged();
		}

		private void vRadioButtonEnQuatreFois_CheckedChanged(object sender, EventArgs e)
		{
			if(vRadioButtonEnQuatreFois.Checked)
				NbPaiementsChanged();
		}

		#endregion
		#region Gestion du bouton ajouter bon

		private void NbPaiementsChanged()
		{
			// Reads the count from whichever radio is checked; if none is, NbPaiements keeps its
			// previous value.
			if(vRadioButtonEnUneFois.Checked)
			{
				_ManageEcheancier.NbPaiements = 1;
			}
			else if(vRadioButtonEnDeuxFois.Checked)
			{
				_ManageEcheancier.NbPaiements = 2;
			}
			else if(vRadioButtonEnTroisFois.Checked)
			{
				_ManageEcheancier.NbPaiements = 3;
			}
			else if(vRadioButtonEnQuatreFois.Checked)
			{
				_ManageEcheancier.NbPaiements = 4;
			}

			// Delay, amount type and status can be chosen only for a single payment; with several
			// payments they are set below.
			avComboBoxEnumDelaiEcheance.Enabled = (_ManageEcheancier.NbPaiements == 1);
			avComboBoxEnumTypeMontant.Enabled = (_ManageEcheancier.NbPaiements == 1);
			avComboBoxEnumStatutRegl.Enabled = (_ManageEcheancier.NbPaiements == 1);

			// The delay always goes back to Reception on a count change.
			avComboBoxEnumDelaiEcheance.SelectedItem = DelaiPaiement.Reception;

			// 2, 3 and 4 select half, third and quarter; a count of 1 leaves the amount type as it
			// was.
			if(_ManageEcheancier.NbPaiements == 2)
				avComboBoxEnumTypeMontant.SelectedItem = TypeMontant.Moitie;
			else if(_ManageEcheancier.NbPaiements == 3)
				avComboBoxEnumTypeMontant.SelectedItem = TypeMontant.Tiers;
			else if(_ManageEcheancier.NbPaiements >= 4)
				avComboBoxEnumTypeMontant.SelectedItem = TypeMontant.Quart;

			// Si on modifie pas déja l'échéancier
			if(_ManageEcheancier.NoEcheancier == "")
			{
				// Recomputed only for a new schedule; when editing, the count change only updates
				// the manager and the combos.
				CallComputeEcheances();
			}
		}

		/// <summary>Vérifie si il y a des bons de réception de sélectionné pour afficher le bouton suppr</summary>
		private void browseBonsReception_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The delete button follows whether the browse has a valid selection.
			vButtonSupprimerBonRec.Enabled = browseBonsReception.SelectValide();
		}

		/// <summary>Vérifie si il y a des bons de COMMANDE de sélectionné pour afficher le bouton suppr</summary>
		private void browseBonsCde_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Same rule for the order browse.
			vButtonDelCde.Enabled = browseBonsCde.SelectValide();
		}

		/// <summary>Ajoute un bon de réception à la grille</summary>
		private void vButtonAjouterBon_Click(object sender, EventArgs e)
		{
			// Ouvrir une fenêtre contenant la liste des bons de réception
			// Rechercher directement ceux qui contienne la société lié au fournisseur sélectionné
			// Ajouter les bons un par un en cliquant sur le bouton d'ajout
			// Possibilité de voir les bons uniquement d'un certain fournisseur
			string requete = ManageBonsReception.GetConditionTypesBon();

			// Clause selectionée bons pas déja s"lectionné, non annulé et en maj terminé
			requete += string.Format(" AND e.no_entmvt NOT IN ({0}) AND e.no_entmvt NOT IN(SELECT DISTINCT no_entech FROM entmvt WHERE no_entech IS NOT null)", StringSQL.GenerationIN(_ManageEcheancier.GetNumerosBonsReception()));
			requete += string.Format(" AND e.annulation = 'f' AND e.maj = {0} ", 2);

			// Filtrages composés si des parametres ont été rentrés
			if(avRechFileFournisseur.Choix != "")
			{
				// The supplier filter is added only when one is chosen, with quotes doubled.
				requete += string.Format(" AND e.no_fournisseur = '{0}'", EscapeSql(avRechFileFournisseur.Choix));
			}

			// Only the checked mode filters: company through the joined store's no_societe, store
			// through e.no_magasin.
			if(vRadioButtonSociete.Checked && avRechFileSociete.Choix != "")
			{
				requete += string.Format(" AND mag.no_societe = '{0}'", EscapeSql(avRechFileSociete.Choix));
			}
			else if(vRadioButtonMagasin.Checked && avRechFileMagasin.Choix != "")
			{
				requete += string.Format(" AND e.no_magasin = '{0}'", EscapeSql(avRechFileMagasin.Choix));
			}

			// Affichage des bons correspondants
			SelectBonReception _SelectReception = new SelectBonReception(requete);
			// Runs when the picker hands control back; anything but OK adds nothing.
			_SelectReception.ApresParentReactive += (sender2, e2) =>
			{
				SelectBonReception selectRec = (SelectBonReception)sender2;
				if(selectRec.DialogResult == DialogResult.OK)
				{
					Traitment trait = new Traitment();
					ManageBonsReception bonRec = null;
					string NoRec = selectRec.NoBonReceptionSelected;
					// The picked number goes unquoted into the condition, and the result is then
					// looked up under that same key.
					trait.TraitmentProc += new Traitment.TraitmentEventHandler(
						delegate(Traitment Source, ProgressStats Stats)
						{
							// on execute la requete pour avoir le ManageBonsReception correspondant
							bonRec = ManageBonsReception.GetReceptionsWithCondition(Source, string.Format("e.no_entmvt = {0}", NoRec))[NoRec];
						});
					trait.TraitmentComplete += new Traitment.TraitmentCompleteEventHandler(
						delegate(Traitment Source, Exception Error, ref bool ExceptionHandled)
						{
							// Adds only when the query succeeded and returned the receipt.
							if(Error == null && bonRec != null)
							{
								// on ajoute ce bon à la liste des bons sélectionnés et on calcul les diférents montants Ht ttc etc...
								// Le calcul est fait à la crousille

								// on ajoute le bon choisi sans regarder s'il correspond bien au fournisseur, à la société
								// etc... (la requete est sensé les récupérer)
								// l'utilité de cette boucle avec contains si on reclique sur le même c'est pour qu'il
								// soit retiré de la liste a supprimer
								_ManageEcheancier.BonsReception.Add(NoRec, bonRec);
								// A receipt removed earlier and picked again is taken off the
								// deletion list so the commit does not detach it.
								if(_ManageEcheancier.BonsReceptionDeleted.Contains(NoRec))
								{
									_ManageEcheancier.BonsReceptionDeleted.Remove(NoRec);
								}

								// Fees are raised by this receipt's fees; RecalculMontantEtFrais
								// recomputes HT and TTC but never fees. Example: fees 50 plus a
								// receipt with 20 gives 70.
								vNumericUpDownFrais.Value += bonRec.Frais;

								browseBonsReception.GeneListe();

								RecalculMontantEtFrais();
								CallComputeEcheances();
							}
						});

					trait.BeginExecute(this.FindForm());
				}
			};
			// Shows the picker owned by this form.
			_SelectReception.ShowOwned(this.FindForm());
		}

		/// <summary>Supprime un bon de réception de la grille</summary>
		private void vButtonSupprimerBon_Click(object sender, EventArgs e)
		{
			// Nothing happens without a valid selection.
			if(!browseBonsReception.SelectValide()) return;

			// The reference field is e.no_entmvt, the key of the receipt collection.
			string key = (string)browseBonsReception.ChampDeReference;

			// Suppression la valeur enregistrement dans la liste a effacé
			if(_ManageEcheancier.BonsReception.ContainsKey(key))
			{
				// Fees are subtracted before removal, while the entry is still there.
				vNumericUpDownFrais.Value -= _ManageEcheancier.BonsReception[key].Frais;

				// on ajoute le n° de bon de la liste a supprimer des bon selectionnées
				_ManageEcheancier.BonsReception.Remove(key);
				// Unlike PurgeRec, the number is recorded for deletion whether or not the schedule
				// already exists.
				_ManageEcheancier.BonsReceptionDeleted.Add(key);
				// On actualise la liste
				browseBonsReception.GeneListe();

				// actualisation des montants
				RecalculMontantEtFrais();
				CallComputeEcheances();
			}
		}

		#endregion
		#region Gestion du bouton ajouter Bon Cde

		/// <summary>Ajoute un bon de COMMANDE à la grille</summary>
		private void vButtonAddCde_Click(object sender, EventArgs e)
		{
			// Ouvrir une fenêtre contenant la liste des bons de COMMANDE
			// Rechercher directement ceux qui contienne la société lié au fournisseur sélectionné
			// Ajouter les bons un par un en cliquant sur le bouton d'ajout
			// Possibilité de voir les bons uniquement d'un certain fournisseur
			string requete = ManageBonsCommande.GetConditionTypesBon();

			// Clause selectionée bons pas déja s"lectionné, non annulé et en maj terminé
			requete += string.Format(" AND e.no_entcde NOT IN ({0}) AND e.no_entcde NOT IN(SELECT DISTINCT no_entech FROM entcde WHERE no_entech IS NOT null)", StringSQL.GenerationIN(_ManageEcheancier.GetNumerosBonsCommande()));
			// Order search: same exclusions and filters as the receipt search, on the entcde
			// table.
			requete += string.Format(" AND e.annulation = 'f' AND e.maj = {0} ", 2);

			// Filtrages composés si des parametres ont été rentrés
			if(avRechFileFournisseur.Choix != "")
			{
				requete += string.Format(" AND e.no_fournisseur = '{0}'", EscapeSql(avRechFileFournisseur.Choix));
			}

			if(vRadioButtonSociete.Checked && avRechFileSociete.Choix != "")
			{
				requete += string.Format(" AND mag.no_societe = '{0}'", EscapeSql(avRechFileSociete.Choix));
			}
			else if(vRadioButtonMagasin.Checked && avRechFileMagasin.Choix != "")
			{
				requete += string.Format(" AND e.no_magasin = '{0}'", EscapeSql(avRechFileMagasin.Choix));
			}

			// Affichage des bons correspondants
			SelectBonCommande _SelectCommande = new SelectBonCommande(requete);
			// Only an OK result adds an order.
			_SelectCommande.ApresParentReactive += (sender2, e2) =>
			{
				SelectBonCommande selectBon = (SelectBonCommande)sender2;
				if(selectBon.DialogResult == DialogResult.OK)
				{
					Traitment trait = new Traitment();
					ManageBonsCommande bonCde = null;
					// The picked number is used unquoted in the condition and as the lookup key.
					string NoCde = selectBon.NoBonCdeSelected;
					trait.TraitmentProc += new Traitment.TraitmentEventHandler(
						delegate(Traitment Source, ProgressStats Stats)
						{
							// on execute la requete pour avoir le ManageBonsCommande correspondant
							bonCde = ManageBonsCommande.GetCommandesForCondition(Source, string.Format("e.no_entcde = {0}", NoCde))[NoCde];
						});
					trait.TraitmentComplete += new Traitment.TraitmentCompleteEventHandler(
						delegate(Traitment Source, Exception Error, ref bool ExceptionHandled)
						{
							// Orders add no fees; only HT and TTC change through
							// RecalculMontantEtFrais.
							if(Error == null && bonCde != null)
							{
								// on ajoute ce bon à la liste des bons sélectionnés et on calcul les diférents montants Ht ttc etc...
								// Le calcul est fait à la crousille

								// on ajoute le bon choisi sans regarder s'il correspond bien au fournisseur, à la société
								// etc... (la requete est sensé les récupérer)
								// l'utilité de cette boucle avec contains si on reclique sur le même c'est pour qu'il
								// soit retiré de la liste a supprimer
								_ManageEcheancier.BonsCommande.Add(selectBon.NoBonCdeSelected, bonCde);
								// Re-picking a removed order takes it off the deletion list.
								if(_ManageEcheancier.BonsCommandeDeleted.Contains(selectBon.NoBonCdeSelected))
								{
									_ManageEcheancier.BonsCommandeDeleted.Remove(selectBon.NoBonCdeSelected);
								}

								browseBonsCde.GeneListe();

								RecalculMontantEtFrais();
								CallComputeEcheances();
							}
						});

					trait.BeginExecute(this.FindForm());
				}
			};
			_SelectCommande.ShowOwned(this.FindForm());
		}

		/// <summary>Supprime un bon de COMMANDE de la grille</summary>
		private void vButtonDelCde_Click(object sender, EventArgs e)
		{
			// Nothing happens without a valid selection.
			if(!browseBonsCde.SelectValide()) return;

			// The reference field is e.no_entcde, the key of the order collection.
			string key = (string)browseBonsCde.ChampDeReference;

			// Suppression la valeur enregistrement dans la liste a effacé
			if(_ManageEcheancier.BonsCommande.ContainsKey(key))
			{
				// on ajoute le n° de bon de la liste a supprimer des bon selectionnées
				_ManageEcheancier.BonsCommande.Remove(key);
				// The number is recorded for deletion regardless of whether the schedule exists.
				_ManageEcheancier.BonsCommandeDeleted.Add(key);
				// On actualise la liste
				browseBonsCde.GeneListe();

				// actualisation des montants
				RecalculMontantEtFrais();
				CallComputeEcheances();
			}
		}

		#endregion
		#region Gestion du montant HT, des Frais et échéances

		/// <summary>
		/// Recalcul le montant HT et les frais en fonction des bons sélectionnés
		/// Cette fonction doit être appelée après avoir géré les bons de réception !
		/// </summary>
		private void RecalculMontantEtFrais()
		{
			// HT and TTC are rebuilt from zero over every attached receipt and order; fees are not
			// touched and stay maintained by the add, delete and purge steps.
			vNumericUpDownMontantHT.Value = 0;
			schemaNumericUpDownMontantTTC.Value = 0;
			bool exception_taxes = false;

			foreach(ManageBonsReception bRec in _ManageEcheancier.BonsReception.Values)
			{
				vNumericUpDownMontantHT.Value += bRec.Montant;
				schemaNumericUpDownMontantTTC.Value += bRec.MontantTTC;

				// Any document whose supplier country differs from _CurrentPays sets the flag.
				if(bRec.NoPaysFournisseur != _CurrentPays) exception_taxes = true;
			}

			foreach(ManageBonsCommande bCde in _ManageEcheancier.BonsCommande.Values)
			{
				vNumericUpDownMontantHT.Value += bCde.Montant;
				schemaNumericUpDownMontantTTC.Value += bCde.MontantTTC;

				if(bCde.NoPaysFournisseur != _CurrentPays) exception_taxes = true;
			}

			// Mixed countries force a payment without taxes and lock the checkbox.
			if(exception_taxes)
			{
				// dans ce cas il faut vérrouiller le paiment avec TTC sur non pour obliger l'utilisateur à faire une
				// ventilation avec création de plusieurs échéanciers
				vCheckBoxTTC.Enabled = false;
				// Unchecking raises vCheckBoxTTC_CheckedChanged, which runs this method once more;
				// on that pass the box is already unchecked, so the chain stops.
				vCheckBoxTTC.Checked = false;
			}
			else
				vCheckBoxTTC.Enabled = true;

			// Stored in the manager for CalculEcheances and shown in the total box.
			_ManageEcheancier.TotalAPayer = TotalAPayer;
			schemaNumericUpDownMontantTotal.Value = TotalAPayer;
		}

		#endregion
		#region Gestion du BrowseAvantGeListe

		/// <summary>Avant le chargement de la grille on définit la requête suplémentaire qui permet de récupérer les bons d'echéancier</summary>
		private void browseBonsReception_EventAvantGesliste(object sender, EventArgs e)
		{
			// Set before every regeneration so the browse shows exactly the receipts attached in
			// the manager.
			browseBonsReception.SqlAddWhere = string.Format("e.no_entmvt IN ({0})", StringSQL.GenerationIN(_ManageEcheancier.GetNumerosBonsReception()));
		}

		/// <summary>Avant le chargement de la grille on définit la requête suplémentaire qui permet de récupérer les bons d'echéancier</summary>
		private void browseBonsCde_EventAvantGesliste(object sender, EventArgs e)
		{
			// Same for orders, filtered on e.no_entcde.
			browseBonsCde.SqlAddWhere = string.Format("e.no_entcde IN ({0})", StringSQL.GenerationIN(_ManageEcheancier.GetNumerosBonsCommande()));
		}

		#endregion
		#region Gestion du save

		/// <summary>Vérifie que les infos soient bonnes avant de sauvegarder l'échéancier</summary>
		private bool CheckBons()
		{
			// vérification que l'échéancier correspond au fournisseur,
			// sinon on le retire du tableau et on desactive le fournisseur
			bool isOK = true;

			// Every rule is checked for every receipt; each failure flags the browse with a
			// hotspot and clears isOK, so all problems show at once.
			foreach(KeyValuePair<string, ManageBonsReception> BonRec in _ManageEcheancier.BonsReception)
			{
				if(avRechFileFournisseur.Choix != "" && avRechFileFournisseur.Choix != BonRec.Value.NoFournisseur)
				{
					new AvForm.VCtrlHotSpot(browseBonsReception, 150995014);
					isOK = false;
				}

				// Vérifier que le bon n'est pas utilisé dans une autre échéance
				if(!BonRec.Value.AmIAvailable(_ManageEcheancier.NoEcheancier))
				{
					// Receipt already linked to a schedule other than this one.
					new AvForm.VCtrlHotSpot(browseBonsReception, 150995017);
					isOK = false;
				}

				// Si on utilise le no société on vérifier aussi que les bons de reception correspond bien à la société associée
				if(_ManageEcheancier.UseNoSociete)
				{
					// Vérifie que les bons affichés correspondent bien à la société choisies
					if(avRechFileSociete.Choix != "" && avRechFileSociete.Choix != BonRec.Value.NoSociete)
					{
						new AvForm.VCtrlHotSpot(browseBonsReception, 150995016);
						isOK = false;
					}
				}
				else
				{
					// Vérifie que les bons affichés correspondent bien au magasin choisie si on a pas choisi de sociétés
					if(avRechFileMagasin.Choix != "" && avRechFileMagasin.Choix != BonRec.Value.NoMagasin)
					{
						new AvForm.VCtrlHotSpot(browseBonsReception, 150995015);
						isOK = false;
					}
				}
			}

			// Same checks for orders, with translated texts instead of message codes.
			foreach(KeyValuePair<string, ManageBonsCommande> BonCde in _ManageEcheancier.BonsCommande)
			{
				if(avRechFileFournisseur.Choix != "" && avRechFileFournisseur.Choix != BonCde.Value.NoFournisseur)
				{
					new AvForm.VCtrlHotSpot(browseBonsCde,
						LoadResources.LoadPack.Translate("Des bons de commande n'appartiennent pas au même fournisseur"),
						LoadResources.LoadPack.Translate("Parmi les bons de commande, certains ne correspondent pas au fournisseur choisi pour cet échéancier."),
							AvForm.HotSpot.VCtrlHotSpotMode.Cadre);
					isOK = false;
				}

				// Vérifier que le bon n'est pas utilisé dans une autre échéance
				if(!BonCde.Value.AmIAvailable(_ManageEcheancier.NoEcheancier))
				{
					new AvForm.VCtrlHotSpot(browseBonsCde,
						LoadResources.LoadPack.Translate("Des bons de commande appartiennent déjà à un échéancier"),
						LoadResources.LoadPack.Translate("Parmi les bons de commande sélectionnés, certains sont renseignés comme appartenant à un autre échéancier."),
							AvForm.HotSpot.VCtrlHotSpotMode.Cadre);
					isOK = false;
				}

				if(_ManageEcheancier.UseNoSociete)
				{
					// Vérifie que les bons affichés correspondent bien à la société choisies
					if(avRechFileSociete.Choix != "" && avRechFileSociete.Choix != BonCde.Value.NoSociete)
					{
						new AvForm.VCtrlHotSpot(browseBonsCde,
							LoadResources.LoadPack.Translate("Des bons de commande n'appartiennent pas à la même société"),
							LoadResources.LoadPack.Translate("Parmi les bons de commande sélectionnés, certains ne correspondent pas à la société choisie pour cet échéancier."),
								AvForm.HotSpot.VCtrlHotSpotMode.Cadre);
						isOK = false;
					}
				}
				else
				{
					// Vérifie que les bons affichés correspondent bien au magasin choisie si on a pas choisi de sociétés
					if(avRechFileMagasin.Choix != "" && avRechFileMagasin.Choix != BonCde.Value.NoMagasin)
					{
						new AvForm.VCtrlHotSpot(browseBonsCde, LoadResources.LoadPack.Translate("Des bons de commande n'appartiennent pas au même magasin"),
							LoadResources.LoadPack.Translate("Parmi les bons de commande sélectionnés, certains ne correspondent pas au magasin choisi pour cet échéancier."),
								AvForm.HotSpot.VCtrlHotSpotMode.Cadre);
						isOK = false;
					}
				}
			}

			return isOK;
		}

		#endregion
		#region Gestion des échéances

		/// <summary>Calcule la date ved es facture avec le mode de paiement choisis</summary>
		private void avComboBoxEnumDatePaiement_SelectedIndexChanged(object sender, EventArgs e)
		{
			// A new day rule moves the first due date.
			ReCalculDateFirstEcheance();
		}

		/// <summary>Calcule la date ved es facture avec le mode de paiement choisis</summary>
		private void avComboBoxEnumDelaiEcheance_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The payment date can be edited only in the DatePrecise mode, where it also receives
			// focus and has its text selected.
			avDatePaiement.Enabled = false;

			if((DelaiPaiement)avComboBoxEnumDelaiEcheance.SelectedItem == DelaiPaiement.DatePrecise)
			{
				avDatePaiement.Enabled = true;
				avDatePaiement.Focus();
				avDatePaiement.SelectAll();
			}

			// The first due date is recomputed for every delay, DatePrecise included.
			ReCalculDateFirstEcheance();
		}

		private void ReCalculDateFirstEcheance()
		{
			// The manager derives the first due date from the invoice date, the day rule and the
			// delay.
			avDatePaiement.Date = _ManageEcheancier.CalculeDateFirstEcheance(avDateFacture.Date, (JourPaiement)avComboBoxEnumDatePaiement.SelectedItem, (DelaiPaiement)avComboBoxEnumDelaiEcheance.SelectedItem);
		}

		/// <summary>Si on change la date de paiement on recalcul les échéances</summary>
		private void avDatePaiement_DataChanged(object sender, EventArgs e)
		{
			// Any change of the first due date recomputes the instalments.
			CallComputeEcheances();
		}

		/// <summary>Quand on modifie le modes de réglement, on recalcul les échéances</summary>
		private void avRechFileTypeReglEcheancier_DataValidated(object sender, EventArgs e)
		{
			// The payment mode's number and text both go into the computation.
			CallComputeEcheances();
		}

		private void avComboBoxEnumTypeMontant_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Sum and percentage modes need a user value, so the box is enabled and focused, and
			// the recompute waits for its Validated event.
			TypeMontant type = (TypeMontant)avComboBoxEnumTypeMontant.SelectedItem;

			switch(type)
			{
				case TypeMontant.Somme:
				case TypeMontant.Pourcentage:
					vNumericUpDownMontant.Enabled = true;
					vNumericUpDownMontant.Focus();
					break;
				default:
					// For other types the box is disabled, and only a new schedule is recomputed.
					vNumericUpDownMontant.Enabled = false;

					// Recalcul des échéances en fonction du mode choisi
					if(_ManageEcheancier.NoEcheancier == "")
					{
						CallComputeEcheances();
					}
					break;
			}
		}

		/// <summary>
		/// Mise a jour de l'échéancier en fonction de la modification du montant à recalculer
		/// en fonction d'une colonne pourcentage ou colonne montant
		/// </summary>
		private void vNumericUpDownMontant_Validated(object sender, EventArgs e)
		{
			// Recomputes once the user leaves the sum or percentage box.
			CallComputeEcheances();
		}

		private void avComboBoxEnumStatutRegl_SelectedIndexChanged(object sender, EventArgs e)
		{
			// A status change recomputes the instalments with the new status.
			CallComputeEcheances();
		}

		/// <summary>Méthode Block dans le cadre du modification</summary>
		public void CallComputeEcheances()
		{
			// Recalcul des échéances en fonction du mode choisi
			_ManageEcheancier.CalculEcheances(
				avDatePaiement.Date,
				avRechFileTypeReglEcheancier.Choix,
				avRechFileTypeReglEcheancier.Text,
				(StatutEcheance)avComboBoxEnumStatutRegl.SelectedItem,
				(TypeMontant)avComboBoxEnumTypeMontant.SelectedItem,
				vNumericUpDownMontant.Value,
				(JourPaiement)avComboBoxEnumDatePaiement.SelectedItem);

			// Outside percentage mode, the amount box then shows the first instalment's amount as
			// computed; with no instalments it keeps its value.
			if((TypeMontant)avComboBoxEnumTypeMontant.SelectedItem != TypeMontant.Pourcentage)
			{
				if(_ManageEcheancier.Echeances.Count > 0)
				{
					vNumericUpDownMontant.Value = _ManageEcheancier.Echeances[0].Montant;
				}
			}
		}

		#endregion
		#region Gestion du Browse des échéances

		/// <summary>
		/// Raised by the manager after each computation; regenerates the list without a thread.
		/// </summary>
		private void _ManageEcheancier_FinishedComputeEcheances(object sender, EventArgs e)
		{
			listeEcheances.GeneListeNonThread();
		}

		/// <summary>Construction de la liste des échéances</summary>
		private void BuildBrowseEcheances(ref BListViewItem Selected, BListViewItemCollection Items)
		{
			// Exceptions are logged as critical and swallowed, so the list may show only the rows
			// added before the failure.
			try
			{
				// Locks on the list control itself while reading the instalments.
				lock(listeEcheances)
				{
					BListViewItem Lv;

					foreach(ManageEcheance oneEcheance in _ManageEcheancier.Echeances)
					{
						// One row per instalment; column order is date, amount, payment mode text
						// and the status description.
						Lv = new BListViewItem(listeEcheances.Columns.Count);
						Lv.data[0].donnee = oneEcheance.DatePaiement;
						Lv.data[1].donnee = oneEcheance.Montant;
						Lv.data[2].donnee = oneEcheance.LibTypeReglement;
						Lv.data[3].donnee = TemplateObjet.EnumDescription.ReturnDescription(oneEcheance.StatutPaiement);

						Items.Add(Lv);
					}
				}
			}
			catch(Exception ex)
			{
				logger.ULog.AppLog.Critical(ex);
			}
		}

		#endregion
		#region Gestion du bouton save

		/// <summary>
		/// Every check runs even after a failure, so all invalid fields are flagged together.
		/// </summary>
		protected override bool CheckData()
		{
			bool toReturn = true;

			// Supplier must exist; company or store must exist according to the checked radio.
			if(avRechFileFournisseur.CheckMustExist(true) == false) toReturn = false;

			if(vRadioButtonSociete.Checked)
			{
				if(avRechFileSociete.CheckMustExist(true) == false) toReturn = false;
			}

			if(vRadioButtonMagasin.Checked)
			{
				if(avRechFileMagasin.CheckMustExist(true) == false) toReturn = false;
			}

			// At least one receipt or one order is required.
			if(_ManageEcheancier.BonsReception.Count < 1 && _ManageEcheancier.BonsCommande.Count < 1)
			{
				new AvForm.VCtrlHotSpot(browseBonsReception, 150994945);
				toReturn = false;
			}

			if(!CheckBons()) toReturn = false;

			// Only a new schedule needs instalments and a valid payment mode; when editing, the
			// instalments tab has been removed.
			if(_ManageEcheancier.NoEcheancier == string.Empty)
			{
				// Vérifier qu'il y ait des échéances sinon afficher un message
				if(_ManageEcheancier.Echeances.Count == 0)
				{
					new AvForm.VCtrlHotSpot(listeEcheances, 150995018);
					toReturn = false;
				}

				if(avRechFileTypeReglEcheancier.CheckMustExist(true) == false) toReturn = false;
			}

			return toReturn;
		}

		public override void SaveData()
		{
			// Nothing is copied or saved unless validation passes.
			if(!CheckData()) return;

			_ManageEcheancier.NoFournisseur = avRechFileFournisseur.Choix;

			// Only the number matching the chosen mode is assigned; the other keeps its loaded
			// value.
			_ManageEcheancier.UseNoSociete = vRadioButtonSociete.Checked;
			if(_ManageEcheancier.UseNoSociete)
				_ManageEcheancier.NoSociete = avRechFileSociete.Choix;
			else
				_ManageEcheancier.NoMagasin = avRechFileMagasin.Choix;

			// The invoice number is trimmed before it is stored.
			_ManageEcheancier.NumFacture = vTextBoxNumFacture.Text.Trim();
			_ManageEcheancier.DateFacture = avDateFacture.Date;
			_ManageEcheancier.MontantHT = vNumericUpDownMontantHT.Value;
			_ManageEcheancier.MontantTTC = schemaNumericUpDownMontantTTC.Value;
			_ManageEcheancier.Frais = vNumericUpDownFrais.Value;
			_ManageEcheancier.Avoir = schemaNumericUpDownAvoir.Value;
			_ManageEcheancier.TTC = vCheckBoxTTC.Checked;

			// The save runs in the background; the form stays open until it completes.
			Traitment trait = new Traitment();
			trait.TraitmentProc += new Traitment.TraitmentEventHandler(TraitmentEcheancier_TraitmentProc);
			trait.TraitmentComplete += new Traitment.TraitmentCompleteEventHandler(TraitmentEcheancier_TraitmentComplete);
			trait.BeginExecute(this.FindForm());

			void TraitmentEcheancier_TraitmentProc(Traitment Source, ProgressStats Stats)
			{
				// SaveEcheancier builds the replication instruction for the changes.
				RepGestionBase.Replication.Instruction instr = this._ManageEcheancier.SaveEcheancier();

				// Si pas de modifs particulières, instr == null
				if(instr == null) return;

				// A refused operation is thrown, so TraitmentComplete receives an Error
				// and the form stays open for another try.
				using(var contexte = new LienSGBDM.ContexteFrontEnd(Source)) contexte.SendToReplicateur(instr);
			}

			void TraitmentEcheancier_TraitmentComplete(Traitment Source, Exception Error, ref bool ExceptionHandled)
			{
				if(Error == null)
				{
					// After a successful save, the caller's browse is regenerated before the form
					// closes.
					if(this._BrowseToRefresh != null)
					{
						this._BrowseToRefresh.GeneListe();
					}

					this.FindForm().Close();
				}
			}
		}

		/// <summary>Quand on change le paiement avec taxes, on recalcule les montants et les échéances</summary>
		private void vCheckBoxTTC_CheckedChanged(object sender, EventArgs e)
		{
			// Amounts first, so the manager's total matches the new mode before the instalments
			// are recomputed.
			RecalculMontantEtFrais();
			CallComputeEcheances();
		}

		#endregion

		#region Designer

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Disposes the designer container only on explicit disposal.
			if(disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout. Initial state: company mode checked, store lookup disabled, single
		/// payment checked, add and delete buttons disabled, HT, TTC and total boxes read-only, and
		/// the payment date disabled.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.avRechFileFournisseur = new AvTextBox.AvRechFile();
			this.avRechFileSociete = new AvTextBox.AvRechFile();
			this.avRechFileMagasin = new AvTextBox.AvRechFile();
			this.vLabelFournisseur = new MelnoBex.VLabel();
			this.vRadioButtonSociete = new MelnoBex.VRadioButton();
			this.vRadioButtonMagasin = new MelnoBex.VRadioButton();
			this.vLabelNumFacture = new MelnoBex.VLabel();
			this.vTextBoxNumFacture = new MelnoBex.VTextBox();
			this.vLabelDateFacture = new MelnoBex.VLabel();
			this.avDateFacture = new AvForm.AvDate();
			this.vLabelMontantHT = new MelnoBex.VLabel();
			this.vLabelFrais = new MelnoBex.VLabel();
			this.vNumericUpDownMontantHT = new LienSGBDM.UIs.SchemaNumericUpDown();
			this.vNumericUpDownFrais = new LienSGBDM.UIs.SchemaNumericUpDown();
			this.vGroupBoxInfosEcheance = new MelnoBex.VGroupBox();
			this.browseBonsReception = new Browse.Browse();
			this.bColCollection = new Browse.BrowseColumnHeader();
			this.bColCodeEntete = new Browse.BrowseColumnHeader();
			this.bColQuantite = new Browse.BrowseColumnHeader();
			this.bColPAHT = new Browse.BrowseColumnHeader();
			this.bColFrais = new Browse.BrowseColumnHeader();
			this.bColLibelle = new Browse.BrowseColumnHeader();
			this.bColCollectionCde = new Browse.BrowseColumnHeader();
			this.browseBonsCde = new Browse.Browse();
			this.bColCodeEnteteCde = new Browse.BrowseColumnHeader();
			this.bColQuantiteCde = new Browse.BrowseColumnHeader();
			this.bColPAHTCde = new Browse.BrowseColumnHeader();
			this.bColLibelleCde = new Browse.BrowseColumnHeader();
			this.vGroupBoxBonsReception = new MelnoBex.VGroupBox();
			this.vButtonAjouterBonRec = new MelnoBex.VButton();
			this.vButtonSupprimerBonRec = new VButtonTemplate();
			this.vTabControlEcheancier = new MelnoBex.VTabControl();
			this.vTabPageInfos = new MelnoBex.VTabPage();
			this.vSplitContainer1 = new MelnoBex.VSplitContainer();
			this.vGroupBoxBonsCde = new MelnoBex.VGroupBox();
			this.vButtonAddBonCde = new MelnoBex.VButton();
			this.vButtonDelCde = new VButtonTemplate();
			this.vGroupBoxPaiements = new MelnoBex.VGroupBox();
			this.schemaNumericUpDownMontantTotal = new LienSGBDM.UIs.SchemaNumericUpDown();
			this.vLabelMontantTotal = new MelnoBex.VLabel();
			this.schemaNumericUpDownMontantTTC = new LienSGBDM.UIs.SchemaNumericUpDown();
			this.vLabel1 = new MelnoBex.VLabel();
			this.schemaNumericUpDownAvoir = new LienSGBDM.UIs.SchemaNumericUpDown();
			this.vLabelAvoir = new MelnoBex.VLabel();
			this.vCheckBoxTTC = new MelnoBex.VCheckBox();
			this.vSeparator1 = new MelnoBex.VSeparator();
			this.vRadioButtonEnQuatreFois = new MelnoBex.VRadioButton();
			this.vRadioButtonEnTroisFois = new MelnoBex.VRadioButton();
			this.vRadioButtonEnDeuxFois = new MelnoBex.VRadioButton();
			this.vRadioButtonEnUneFois = new MelnoBex.VRadioButton();
			this.vTabPageEcheances = new MelnoBex.VTabPage();
			this.avRechFileTypeReglEcheancier = new AvTextBox.AvRechFile();
			this.avComboBoxEnumTypeMontant = new MelnoBex.AvComboBoxEnum();
			this.vNumericUpDownMontant = new LienSGBDM.UIs.SchemaNumericUpDown();
			this.fileLigEch = new LienSGBDM.UIs.FileSchema(this.components);
			this.vLabelMontant = new MelnoBex.VLabel();
			this.avComboBoxEnumStatutRegl = new MelnoBex.AvComboBoxEnum();
			this.vLabelStatutReglement = new MelnoBex.VLabel();
			this.vLabelModeReglement = new MelnoBex.VLabel();
			this.avDatePaiement = new AvForm.AvDate();
			this.avComboBoxEnumDelaiEcheance = new MelnoBex.AvComboBoxEnum();
			this.vLabelPaiement = new MelnoBex.VLabel();
			this.avComboBoxEnumDatePaiement = new MelnoBex.AvComboBoxEnum();
			this.listeEcheances = new Listes.ListeAvecBouton();
			this.bColEcheanceDate = new Listes.BColumnHeader();
			this.bColEcheanceMontant = new Listes.BColumnHeader();
			this.bColEcheanceModeRegl = new Listes.BColumnHeader();
			this.bColEcheanceStatut = new Listes.BColumnHeader();
			this.vGroupBoxInfosEcheance.SuspendLayout();
			this.vGroupBoxBonsReception.SuspendLayout();
			this.vTabControlEcheancier.SuspendLayout();
			this.vTabPageInfos.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.vSplitContainer1)).BeginInit();
			this.vSplitContainer1.Panel1.SuspendLayout();
			this.vSplitContainer1.Panel2.SuspendLayout();
			this.vSplitContainer1.SuspendLayout();
			this.vGroupBoxBonsCde.SuspendLayout();
			this.vGroupBoxPaiements.SuspendLayout();
			this.vTabPageEcheances.SuspendLayout();
			this.SuspendLayout();
			// 
			// avRechFileFournisseur
			// 
			this.avRechFileFournisseur.BackColor = System.Drawing.SystemColors.Control;
			this.avRechFileFournisseur.FormSize = new System.Drawing.Size(0, 0);
			this.avRechFileFournisseur.IgnoreRef = "";
			this.avRechFileFournisseur.Location = new System.Drawing.Point(77, 23);
			this.avRechFileFournisseur.MaxLength = 32767;
			this.avRechFileFournisseur.Name = "avRechFileFournisseur";
			this.avRechFileFournisseur.Size = new System.Drawing.Size(183, 23);
			this.avRechFileFournisseur.TabIndex = 1;
			this.avRechFileFournisseur.TableToUse = AvTextBox.AvRechFile.table.fournisseur;
			this.avRechFileFournisseur.DataValidated += new System.EventHandler(this.avRechFileFournisseur_DataValidated);
			// 
			// avRechFileSociete
			// 
			this.avRechFileSociete.BackColor = System.Drawing.SystemColors.Control;
			this.avRechFileSociete.FormSize = new System.Drawing.Size(0, 0);
			this.avRechFileSociete.IgnoreRef = "";
			this.avRechFileSociete.Location = new System.Drawing.Point(77, 50);
			this.avRechFileSociete.MaxLength = 32767;
			this.avRechFileSociete.Name = "avRechFileSociete";
			this.avRechFileSociete.Size = new System.Drawing.Size(183, 23);
			this.avRechFileSociete.TabIndex = 3;
			this.avRechFileSociete.TableToUse = AvTextBox.AvRechFile.table.societe;
			this.avRechFileSociete.DataValidated += new System.EventHandler(this.avRechFileSociete_DataValidated);
			// 
			// avRechFileMagasin
			// 
			this.avRechFileMagasin.BackColor = System.Drawing.SystemColors.Control;
			this.avRechFileMagasin.Enabled = false;
			this.avRechFileMagasin.FormSize = new System.Drawing.Size(0, 0);
			this.avRechFileMagasin.IgnoreRef = "";
			this.avRechFileMagasin.Location = new System.Drawing.Point(77, 77);
			this.avRechFileMagasin.MaxLength = 32767;
			this.avRechFileMagasin.Name = "avRechFileMagasin";
			this.avRechFileMagasin.Size = new System.Drawing.Size(183, 23);
			this.avRechFileMagasin.TabIndex = 5;
			this.avRechFileMagasin.TableToUse = AvTextBox.AvRechFile.table.magasin;
			this.avRechFileMagasin.DataValidated += new System.EventHandler(this.avRechFileMagasin_DataValidated);
			// 
			// vLabelFournisseur
			// 
			this.vLabelFournisseur.AutoSize = true;
			this.vLabelFournisseur.BackColor = System.Drawing.SystemColors.Control;
			this.vLabelFournisseur.ForeColor = System.Drawing.SystemColors.WindowText;
			this.vLabelFournisseur.Location = new System.Drawing.Point(6, 27);
			this.vLabelFournisseur.Name = "vLabelFournisseur";
			this.vLabelFournisseur.Size = new System.Drawing.Size(68, 13);
			this.vLabelFournisseur.TabIndex = 0;
			this.vLabelFournisseur.Text = "&Fournisseur";
			// 
			// vRadioButtonSociete
			// 
			this.vRadioButtonSociete.AutoSize = true;
			this.vRadioButtonSociete.BackColor = System.Drawing.SystemColors.Control;
			this.vRadioButtonSociete.Checked = true;
			this.vRadioButtonSociete.Location = new System.Drawing.Point(6, 52);
			this.vRadioButtonSociete.Name = "vRadioButtonSociete";
			this.vRadioButtonSociete.Size = new System.Drawing.Size(62, 17);
			this.vRadioButtonSociete.TabIndex = 2;
			this.vRadioButtonSociete.TabStop = true;
			this.vRadioButtonSociete.Text = "&Société";
			this.vRadioButtonSociete.UseVisualStyleBackColor = true;
			this.vRadioButtonSociete.CheckedChanged += new System.EventHandler(this.vRadioButtonSociete_CheckedChanged);
			// 
			// vRadioButtonMagasin
			// 
			this.vRadioButtonMagasin.AutoSize = true;
			this.vRadioButtonMagasin.BackColor = System.Drawing.SystemColors.Control;
			this.vRadioButtonMagasin.Location = new System.Drawing.Point(6, 79);
			this.vRadioButtonMagasin.Name = "vRadioButtonMagasin";
			this.vRadioButtonMagasin.Size = new System.Drawing.Size(69, 17);
			this.vRadioButtonMagasin.TabIndex = 4;
			this.vRadioButtonMagasin.Text = "&Magasin";
			this.vRadioButtonMagasin.UseVisualStyleBackColor = true;
			this.vRadioButtonMagasin.CheckedChanged += new System.EventHandler(this.vRadioButtonMagasin_CheckedChanged);
			// 
			// vLabelNumFacture
			// 
			this.vLabelNumFacture.AutoSize = true;
			this.vLabelNumFacture.BackColor = System.Drawing.SystemColors.Control;
			this.vLabelNumFacture.ForeColor = System.Drawing.SystemColors.WindowText;
			this.vLabelNumFacture.Location = new System.Drawing.Point(3, 119);
			this.vLabelNumFacture.Name = "vLabelNumFacture";
			this.vLabelNumFacture.Size = new System.Drawing.Size(103, 13);
			this.vLabelNumFacture.TabIndex = 6;
			this.vLabelNumFacture.Text = "Numéro de facture";
			// 
			// vTextBoxNumFacture
			// 
			this.vTextBoxNumFacture.ForceColor = false;
			this.vTextBoxNumFacture.Location = new System.Drawing.Point(6, 136);
			this.vTextBoxNumFacture.Name = "vTextBoxNumFacture";
			this.vTextBoxNumFacture.Size = new System.Drawing.Size(133, 22);
			this.vTextBoxNumFacture.SupportTransparency = false;
			this.vTextBoxNumFacture.TabIndex = 7;
			this.vTextBoxNumFacture.TextInterieur = "";
			// 
			// vLabelDateFacture
			// 
			this.vLabelDateFacture.AutoSize = true;
			this.vLabelDateFacture.BackColor = System.Drawing.SystemColors.Control;
			this.vLabelDateFacture.ForeColor = System.Drawing.SystemColors.WindowText;
			this.vLabelDateFacture.Location = new System.Drawing.Point(149, 119);
			this.vLabelDateFacture.Name = "vLabelDateFacture";
			this.vLabelDateFacture.Size = new System.Drawing.Size(86, 13);
			this.vLabelDateFacture.TabIndex = 8;
			this.vLabelDateFacture.Text = "Date de facture";
			// 
			// avDateFacture
			// 
			this.avDateFacture.BackColor = System.Drawing.SystemColors.Control;
			this.avDateFacture.DateMin = null;
			this.avDateFacture.Location = new System.Drawing.Point(152, 136);
			this.avDateFacture.MinimumSize = new System.Drawing.Size(0, 22);
			this.avDateFacture.Name = "avDateFacture";
			this.avDateFacture.Size = new System.Drawing.Size(108, 22);
			this.avDateFacture.TabIndex = 9;
			this.avDateFacture.DataChanged += new System.EventHandler(this.avDateFacture_DataChanged);
			// 
			// vLabelMontantHT
			// 
			this.vLabelMontantHT.AutoSize = true;
			this.vLabelMontantHT.BackColor = System.Drawing.SystemColors.Control;
			this.vLabelMontantHT.ForeColor = System.Drawing.SystemColors.WindowText;
			this.vLabelMontantHT.Location = new System.Drawing.Point(278, 21);
			this.vLabelMontantHT.Name = "vLabelMontantHT";
			this.vLabelMontantHT.Size = new System.Drawing.Size(102, 13);
			this.vLabelMontantHT.TabIndex = 10;
			this.vLabelMontantHT.Text = "Montant hors taxe";
			// 
			// vLabelFrais
			// 
			this.vLabelFrais.AutoSize = true;
			this.vLabelFrais.BackColor = System.Drawing.SystemColors.Control;
			this.vLabelFrais.ForeColor = System.Drawing.SystemColors.WindowText;
			this.vLabelFrais.Location = new System.Drawing.Point(383, 95);
			this.vLabelFrais.Name = "vLabelFrais";
			this.vLabelFrais.Size = new System.Drawing.Size(31, 13);
			this.vLabelFrais.TabIndex = 12;
			this.vLabelFrais.Text = "Frais";
			// 
			// vNumericUpDownMontantHT
			// 
			this.vNumericUpDownMontantHT.BackColor = System.Drawing.SystemColors.Window;
			this.vNumericUpDownMontantHT.Champs = "montant";
			this.vNumericUpDownMontantHT.Enabled = false;
			this.vNumericUpDownMontantHT.FileSchema = TableSchema;
			this.vNumericUpDownMontantHT.ForeColor = System.Drawing.SystemColors.WindowText;
			this.vNumericUpDownMontantHT.Location = new System.Drawing.Point(386, 19);
			this.vNumericUpDownMontantHT.Name = "vNumericUpDownMontantHT";
			this.vNumericUpDownMontantHT.Size = new System.Drawing.Size(95, 21);
			this.vNumericUpDownMontantHT.TabIndex = 11;
			this.vNumericUpDownMontantHT.DataChanged += new System.EventHandler(this.vNumericUpDownMontantHT_DataChanged);
			// 
			// vNumericUpDownFrais
			// 
			this.vNumericUpDownFrais.BackColor = System.Drawing.SystemColors.Window;
			this.vNumericUpDownFrais.Champs = "frais";
			this.vNumericUpDownFrais.FileSchema = TableSchema;
			this.vNumericUpDownFrais.ForeColor = System.Drawing.SystemColors.WindowText;
			this.vNumericUpDownFrais.Location = new System.Drawing.Point(385, 111);
			this.vNumericUpDownFrais.Name = "vNumericUpDownFrais";
			this.vNumericUpDownFrais.Size = new System.Drawing.Size(96, 21);
			this.vNumericUpDownFrais.TabIndex = 13;
			this.vNumericUpDownFrais.DataChanged += new System.EventHandler(this.vNumericUpDownFrais_DataChanged);
			this.vNumericUpDownFrais.Validated += new System.EventHandler(this.vNumericUpDownFrais_Validated);
			// 
			// vGroupBoxInfosEcheance
			// 
			this.vGroupBoxInfosEcheance.BackColor = System.Drawing.SystemColors.Control;
			this.vGroupBoxInfosEcheance.Controls.Add(this.vLabelFournisseur);
			this.vGroupBoxInfosEcheance.Controls.Add(this.avRechFileFournisseur);
			this.vGroupBoxInfosEcheance.Controls.Add(this.avRechFileSociete);
			this.vGroupBoxInfosEcheance.Controls.Add(this.avRechFileMagasin);
			this.vGroupBoxInfosEcheance.Controls.Add(this.vRadioButtonSociete);
			this.vGroupBoxInfosEcheance.Controls.Add(this.avDateFacture);
			this.vGroupBoxInfosEcheance.Controls.Add(this.vRadioButtonMagasin);
			this.vGroupBoxInfosEcheance.Controls.Add(this.vLabelDateFacture);
			this.vGroupBoxInfosEcheance.Controls.Add(this.vLabelNumFacture);
			this.vGroupBoxInfosEcheance.Controls.Add(this.vTextBoxNumFacture);
			this.vGroupBoxInfosEcheance.Location = new System.Drawing.Point(3, 3);
			this.vGroupBoxInfosEcheance.Name = "vGroupBoxInfosEcheance";
			this.vGroupBoxInfosEcheance.Size = new System.Drawing.Size(266, 169);
			this.vGroupBoxInfosEcheance.TabIndex = 0;
			this.vGroupBoxInfosEcheance.TabStop = false;
			this.vGroupBoxInfosEcheance.Text = "Informations";
			// 
			// browseBonsReception
			// 
			this.browseBonsReception.ActiveLecture = false;
			this.browseBonsReception.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
			this.browseBonsReception.BackColor_ligne1 = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(232)))), ((int)(((byte)(255)))));
			this.browseBonsReception.BackColor_ligne2 = System.Drawing.SystemColors.Window;
			this.browseBonsReception.BClone = null;
			this.browseBonsReception.BCreer = null;
			this.browseBonsReception.BLien = null;
			this.browseBonsReception.BModifier = null;
			this.browseBonsReception.BSelect = null;
			this.browseBonsReception.BSupprimer = null;
			this.browseBonsReception.ColorDisable = System.Drawing.SystemColors.GrayText;
			this.browseBonsReception.ColorFondTotal = System.Drawing.SystemColors.Window;
			this.browseBonsReception.ColorGrille = System.Drawing.Color.LightGray;
			this.browseBonsReception.ColorPreSelectFond = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(238)))), ((int)(((byte)(249)))));
			this.browseBonsReception.ColorSelectContour = System.Drawing.SystemColors.Highlight;
			this.browseBonsReception.ColorSelectFond = System.Drawing.Color.FromArgb(((int)(((byte)(160)))), ((int)(((byte)(208)))), ((int)(((byte)(246)))));
			this.browseBonsReception.ColorTotal = System.Drawing.SystemColors.WindowText;
			this.browseBonsReception.Columns.AddRange(new Browse.BrowseColumnHeader[] {
            this.bColCollection,
            this.bColCodeEntete,
            this.bColQuantite,
            this.bColPAHT,
            this.bColFrais,
            this.bColLibelle});
			this.browseBonsReception.ForeColor_ligne1 = System.Drawing.SystemColors.WindowText;
			this.browseBonsReception.ForeColor_ligne2 = System.Drawing.SystemColors.WindowText;
			this.browseBonsReception.GuidBrowse = "{3A999FF4-1CFD-4BD1-8A57-88EE9625DEA7}";
			this.browseBonsReception.LinkedTabForms = null;
			this.browseBonsReception.Location = new System.Drawing.Point(6, 19);
			this.browseBonsReception.Metro = false;
			this.browseBonsReception.Name = "browseBonsReception";
			this.browseBonsReception.SelectNiveauTree = 0;
			this.browseBonsReception.Size = new System.Drawing.Size(750, 82);
			this.browseBonsReception.SqlAddColSelect = "e.no_magasin, mag.no_societe";
			this.browseBonsReception.SqlAddTable = "entmvt AS e LEFT JOIN collection AS c ON (c.no_collection = e.no_collection) LEFT J" +
    "OIN magasin AS mag ON (e.no_magasin = mag.no_magasin)";
			this.browseBonsReception.SqlChampDeReference = "e.no_entmvt";
			this.browseBonsReception.SQLLien = "";
			this.browseBonsReception.SupportLocalization = false;
			this.browseBonsReception.TabIndex = 0;
			this.browseBonsReception.TailleHeader = 20;
			this.browseBonsReception.Tailleligne = 18;
			this.browseBonsReception.TailleSupHeader = 20;
			this.browseBonsReception.Text = "browse1";
			this.browseBonsReception.TreeColumn = null;
			this.browseBonsReception.TypeFormSaisie = "";
			this.browseBonsReception.EventAvantGesliste += new System.EventHandler(this.browseBonsReception_EventAvantGesliste);
			this.browseBonsReception.SelectedIndexChanged += new Listes.BListView.PSelectedIndexChanged(this.browseBonsReception_SelectedIndexChanged);
			// 
			// bColCollection
			// 
			this.bColCollection.AutoGt = true;
			this.bColCollection.ChampSQL = "c.libelle";
			this.bColCollection.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.bColCollection.ColForeColor = System.Drawing.Color.Black;
			this.bColCollection.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.bColCollection.ForeColor = System.Drawing.SystemColors.ControlText;
			this.bColCollection.IconPackImg = null;
			this.bColCollection.ImageIndex = 0;
			this.bColCollection.ListView = this.browseBonsReception;
			this.bColCollection.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
			this.bColCollection.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.bColCollection.Text = "Collection";
			this.bColCollection.Width = 75;
			// 
			// bColCodeEntete
			// 
			this.bColCodeEntete.AutoGt = true;
			this.bColCodeEntete.ChampSQL = "e.code_entete";
			this.bColCodeEntete.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.bColCodeEntete.ColForeColor = System.Drawing.Color.Black;
			this.bColCodeEntete.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.bColCodeEntete.ForeColor = System.Drawing.SystemColors.ControlText;
			this.bColCodeEntete.IconPackImg = null;
			this.bColCodeEntete.ImageIndex = 0;
			this.bColCodeEntete.ListView = this.browseBonsReception;
			this.bColCodeEntete.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
			this.bColCodeEntete.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.bColCodeEntete.Text = "N° de livraison";
			this.bColCodeEntete.Width = 75;
			// 
			// bColQuantite
			// 
			this.bColQuantite.AutoGt = true;
			this.bColQuantite.ChampSQL = "e.qt_liv";
			this.bColQuantite.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.bColQuantite.ColForeColor = System.Drawing.Color.Black;
			this.bColQuantite.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.bColQuantite.ForeColor = System.Drawing.SystemColors.ControlText;
			this.bColQuantite.FormatChamp = RepCommon.ColumnCasing.QTE_DEC;
			this.bColQuantite.IconPackImg = null;
			this.bColQuantite.ListView = this.browseBonsReception;
			this.bColQuantite.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
			this.bColQuantite.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.bColQuantite.Text = "Quantité";
			this.bColQuantite.Width = 60;
			// 
			// bColPAHT
			// 
			this.bColPAHT.AutoGt = true;
			this.bColPAHT.ChampSQL = "e.pa";
			this.bColPAHT.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.bColPAHT.ColForeColor = System.Drawing.Color.Black;
			this.bColPAHT.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.bColPAHT.ForeColor = System.Drawing.SystemColors.ControlText;
			this.bColPAHT.FormatChamp = RepCommon.ColumnCasing.PRIX_HT;
			this.bColPAHT.IconPackImg = null;
			this.bColPAHT.ListView = this.browseBonsReception;
			this.bColPAHT.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
			this.bColPAHT.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.bColPAHT.Text = "Prix d\'achat HT";
			this.bColPAHT.Width = 75;
			// 
			// bColFrais
			// 
			this.bColFrais.AutoGt = true;
			this.bColFrais.ChampSQL = "e.frais";
			this.bColFrais.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.bColFrais.ColForeColor = System.Drawing.Color.Black;
			this.bColFrais.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.bColFrais.ForeColor = System.Drawing.SystemColors.ControlText;
			this.bColFrais.FormatChamp = RepCommon.ColumnCasing.PRIX_HT;
			this.bColFrais.IconPackImg = null;
			this.bColFrais.ListView = this.browseBonsReception;
			this.bColFrais.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
			this.bColFrais.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.bColFrais.Text = "Frais";
			this.bColFrais.Width = 55;
			// 
			// bColLibelle
			// 
			this.bColLibelle.AutoGt = true;
			this.bColLibelle.ChampSQL = "e.libelle";
			this.bColLibelle.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.bColLibelle.ColForeColor = System.Drawing.Color.Black;
			this.bColLibelle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.bColLibelle.ForeColor = System.Drawing.SystemColors.ControlText;
			this.bColLibelle.IconPackImg = null;
			this.bColLibelle.ListView = this.browseBonsReception;
			this.bColLibelle.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
			this.bColLibelle.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.bColLibelle.Text = "Libellé";
			this.bColLibelle.Width = 120;
			// 
			// bColCollectionCde
			// 
			this.bColCollectionCde.AutoGt = true;
			this.bColCollectionCde.ChampSQL = "c.libelle";
			this.bColCollectionCde.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.bColCollectionCde.ColForeColor = System.Drawing.Color.Black;
			this.bColCollectionCde.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.bColCollectionCde.ForeColor = System.Drawing.SystemColors.ControlText;
			this.bColCollectionCde.IconPackImg = null;
			this.bColCollectionCde.ImageIndex = 0;
			this.bColCollectionCde.ListView = this.browseBonsCde;
			this.bColCollectionCde.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
			this.bColCollectionCde.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.bColCollectionCde.Text = "Collection";
			this.bColCollectionCde.Width = 75;
			// 
			// browseBonsCde
			// 
			this.browseBonsCde.ActiveLecture = false;
			this.browseBonsCde.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
			this.browseBonsCde.BackColor_ligne1 = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(232)))), ((int)(((byte)(255)))));
			this.browseBonsCde.BackColor_ligne2 = System.Drawing.SystemColors.Window;
			this.browseBonsCde.BClone = null;
			this.browseBonsCde.BCreer = null;
			this.browseBonsCde.BLien = null;
			this.browseBonsCde.BModifier = null;
			this.browseBonsCde.BSelect = null;
			this.browseBonsCde.BSupprimer = null;
			this.browseBonsCde.ColorDisable = System.Drawing.SystemColors.GrayText;
			this.browseBonsCde.ColorFondTotal = System.Drawing.SystemColors.Window;
			this.browseBonsCde.ColorGrille = System.Drawing.Color.LightGray;
			this.browseBonsCde.ColorPreSelectFond = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(238)))), ((int)(((byte)(249)))));
			this.browseBonsCde.ColorSelectContour = System.Drawing.SystemColors.Highlight;
			this.browseBonsCde.ColorSelectFond = System.Drawing.Color.FromArgb(((int)(((byte)(160)))), ((int)(((byte)(208)))), ((int)(((byte)(246)))));
			this.browseBonsCde.ColorTotal = System.Drawing.SystemColors.WindowText;
			this.browseBonsCde.Columns.AddRange(new Browse.BrowseColumnHeader[] {
            this.bColCollectionCde,
            this.bColCodeEnteteCde,
            this.bColQuantiteCde,
            this.bColPAHTCde,
            this.bColLibelleCde});
			this.browseBonsCde.ForeColor_ligne1 = System.Drawing.SystemColors.WindowText;
			this.browseBonsCde.ForeColor_ligne2 = System.Drawing.SystemColors.WindowText;
			this.browseBonsCde.GuidBrowse = "{CC128EB1-EC71-4D3B-9256-7516D7B464AB}";
			this.browseBonsCde.LinkedTabForms = null;
			this.browseBonsCde.Location = new System.Drawing.Point(6, 19);
			this.browseBonsCde.Metro = false;
			this.browseBonsCde.Name = "browseBonsCde";
			this.browseBonsCde.SelectNiveauTree = 0;
			this.browseBonsCde.Size = new System.Drawing.Size(750, 78);
			this.browseBonsCde.SqlAddColSelect = "e.no_magasin, mag.no_societe";
			this.browseBonsCde.SqlAddTable = "entcde AS e LEFT JOIN collection AS c ON (c.no_collection = e.no_collection) LEFT " +
    "JOIN magasin AS mag ON (e.no_magasin = mag.no_magasin)";
			this.browseBonsCde.SqlChampDeReference = "e.no_entcde";
			this.browseBonsCde.SQLLien = "";
			this.browseBonsCde.SupportLocalization = false;
			this.browseBonsCde.TabIndex = 0;
			this.browseBonsCde.TailleHeader = 20;
			this.browseBonsCde.Tailleligne = 18;
			this.browseBonsCde.TailleSupHeader = 20;
			this.browseBonsCde.Text = "browse1";
			this.browseBonsCde.TreeColumn = null;
			this.browseBonsCde.TypeFormSaisie = "";
			this.browseBonsCde.EventAvantGesliste += new System.EventHandler(this.browseBonsCde_EventAvantGesliste);
			this.browseBonsCde.SelectedIndexChanged += new Listes.BListView.PSelectedIndexChanged(this.browseBonsCde_SelectedIndexChanged);
			// 
			// bColCodeEnteteCde
			// 
			this.bColCodeEnteteCde.AutoGt = true;
			this.bColCodeEnteteCde.ChampSQL = "e.code_ent";
			this.bColCodeEnteteCde.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.bColCodeEnteteCde.ColForeColor = System.Drawing.Color.Black;
			this.bColCodeEnteteCde.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.bColCodeEnteteCde.ForeColor = System.Drawing.SystemColors.ControlText;
			this.bColCodeEnteteCde.IconPackImg = null;
			this.bColCodeEnteteCde.ImageIndex = 0;
			this.bColCodeEnteteCde.ListView = this.browseBonsCde;
			this.bColCodeEnteteCde.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
			this.bColCodeEnteteCde.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.bColCodeEnteteCde.Text = "N° de commande";
			this.bColCodeEnteteCde.Width = 75;
			// 
			// bColQuantiteCde
			// 
			this.bColQuantiteCde.AutoGt = true;
			this.bColQuantiteCde.ChampSQL = "e.qt_liv";
			this.bColQuantiteCde.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.bColQuantiteCde.ColForeColor = System.Drawing.Color.Black;
			this.bColQuantiteCde.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.bColQuantiteCde.ForeColor = System.Drawing.SystemColors.ControlText;
			this.bColQuantiteCde.FormatChamp = RepCommon.ColumnCasing.QTE_DEC;
			this.bColQuantiteCde.IconPackImg = null;
			this.bColQuantiteCde.ListView = this.browseBonsCde;
			this.bColQuantiteCde.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
			this.bColQuantiteCde.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.bColQuantiteCde.Text = "Quantité";
			this.bColQuantiteCde.Width = 60;
			// 
			// bColPAHTCde
			// 
			this.bColPAHTCde.AutoGt = true;
			this.bColPAHTCde.ChampSQL = "e.pa - e.patheo_ann";
			this.bColPAHTCde.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.bColPAHTCde.ColForeColor = System.Drawing.Color.Black;
			this.bColPAHTCde.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.bColPAHTCde.ForeColor = System.Drawing.SystemColors.ControlText;
			this.bColPAHTCde.FormatChamp = RepCommon.ColumnCasing.PRIX_HT;
			this.bColPAHTCde.IconPackImg = null;
			this.bColPAHTCde.ListView = this.browseBonsCde;
			this.bColPAHTCde.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
			this.bColPAHTCde.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.bColPAHTCde.Text = "Prix d\'achat HT";
			this.bColPAHTCde.Width = 75;
			// 
			// bColLibelleCde
			// 
			this.bColLibelleCde.AutoGt = true;
			this.bColLibelleCde.ChampSQL = "e.libelle";
			this.bColLibelleCde.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.bColLibelleCde.ColForeColor = System.Drawing.Color.Black;
			this.bColLibelleCde.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.bColLibelleCde.ForeColor = System.Drawing.SystemColors.ControlText;
			this.bColLibelleCde.IconPackImg = null;
			this.bColLibelleCde.ListView = this.browseBonsCde;
			this.bColLibelleCde.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
			this.bColLibelleCde.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.bColLibelleCde.Text = "Libellé";
			this.bColLibelleCde.Width = 120;
			// 
			// vGroupBoxBonsReception
			// 
			this.vGroupBoxBonsReception.BackColor = System.Drawing.SystemColors.Control;
			this.vGroupBoxBonsReception.Controls.Add(this.vButtonAjouterBonRec);
			this.vGroupBoxBonsReception.Controls.Add(this.vButtonSupprimerBonRec);
			this.vGroupBoxBonsReception.Controls.Add(this.browseBonsReception);
			this.vGroupBoxBonsReception.Dock = System.Windows.Forms.DockStyle.Fill;
			this.vGroupBoxBonsReception.Location = new System.Drawing.Point(0, 0);
			this.vGroupBoxBonsReception.Name = "vGroupBoxBonsReception";
			this.vGroupBoxBonsReception.Size = new System.Drawing.Size(762, 136);
			this.vGroupBoxBonsReception.TabIndex = 2;
			this.vGroupBoxBonsReception.TabStop = false;
			this.vGroupBoxBonsReception.Text = "Bons de réception";
			// 
			// vButtonAjouterBonRec
			// 
			this.vButtonAjouterBonRec.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.vButtonAjouterBonRec.Enabled = false;
			this.vButtonAjouterBonRec.IconSize = 32;
			this.vButtonAjouterBonRec.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.vButtonAjouterBonRec.ImageFromIconPack = "Modifier";
			this.vButtonAjouterBonRec.Location = new System.Drawing.Point(6, 107);
			this.vButtonAjouterBonRec.MultiLineLabel = true;
			this.vButtonAjouterBonRec.Name = "vButtonAjouterBonRec";
			this.vButtonAjouterBonRec.Size = new System.Drawing.Size(75, 23);
			this.vButtonAjouterBonRec.TabIndex = 3;
			this.vButtonAjouterBonRec.Text = "A&jouter";
			this.vToolTip.SetToolTip(this.vButtonAjouterBonRec, "Ajoute un enregistrement à la liste");
			this.vButtonAjouterBonRec.UseVisualStyleBackColor = true;
			this.vButtonAjouterBonRec.Click += new System.EventHandler(this.vButtonAjouterBon_Click);
			// 
			// vButtonSupprimerBonRec
			// 
			this.vButtonSupprimerBonRec.ButtonTemplate = MelnoBex.Templates.VButtonTemplateType.BTN_MOINS;
			this.vButtonSupprimerBonRec.Enabled = false;
			this.vButtonSupprimerBonRec.Location = new System.Drawing.Point(87, 107);
			this.vButtonSupprimerBonRec.Name = "vButtonSupprimerBonRec";
			this.vButtonSupprimerBonRec.TabIndex = 2;
			this.vToolTip.SetToolTip(this.vButtonSupprimerBonRec, "Supprime l\'enregistrement actuellement sélectionné");
			this.vButtonSupprimerBonRec.UseVisualStyleBackColor = true;
			this.vButtonSupprimerBonRec.Click += new System.EventHandler(this.vButtonSupprimerBon_Click);
			// 
			// vTabControlEcheancier
			// 
			this.vTabControlEcheancier.Controls.Add(this.vTabPageInfos);
			this.vTabControlEcheancier.Controls.Add(this.vTabPageEcheances);
			this.vTabControlEcheancier.Dock = System.Windows.Forms.DockStyle.Fill;
			this.vTabControlEcheancier.Location = new System.Drawing.Point(0, 0);
			this.vTabControlEcheancier.Name = "vTabControlEcheancier";
			this.vTabControlEcheancier.SelectedIndex = 0;
			this.vTabControlEcheancier.Size = new System.Drawing.Size(776, 476);
			this.vTabControlEcheancier.TabIndex = 3;
			// 
			// vTabPageInfos
			// 
			this.vTabPageInfos.Controls.Add(this.vSplitContainer1);
			this.vTabPageInfos.Controls.Add(this.vGroupBoxPaiements);
			this.vTabPageInfos.Controls.Add(this.vGroupBoxInfosEcheance);
			this.vTabPageInfos.Location = new System.Drawing.Point(4, 22);
			this.vTabPageInfos.Name = "vTabPageInfos";
			this.vTabPageInfos.Padding = new System.Windows.Forms.Padding(3);
			this.vTabPageInfos.Size = new System.Drawing.Size(768, 450);
			this.vTabPageInfos.TabIndex = 0;
			this.vTabPageInfos.Text = "Informations générales";
			this.vTabPageInfos.UseVisualStyleBackColor = true;
			// 
			// vSplitContainer1
			// 
			this.vSplitContainer1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.vSplitContainer1.BackColor = System.Drawing.SystemColors.Control;
			this.vSplitContainer1.IsSplitterFixed = true;
			this.vSplitContainer1.Location = new System.Drawing.Point(3, 178);
			this.vSplitContainer1.Name = "vSplitContainer1";
			this.vSplitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
			// 
			// vSplitContainer1.Panel1
			// 
			this.vSplitContainer1.Panel1.BackColor = System.Drawing.SystemColors.Control;
			this.vSplitContainer1.Panel1.Controls.Add(this.vGroupBoxBonsReception);
			this.vSplitContainer1.Panel1MinSize = 50;
			// 
			// vSplitContainer1.Panel2
			// 
			this.vSplitContainer1.Panel2.BackColor = System.Drawing.SystemColors.Control;
			this.vSplitContainer1.Panel2.Controls.Add(this.vGroupBoxBonsCde);
			this.vSplitContainer1.Panel2MinSize = 50;
			this.vSplitContainer1.Size = new System.Drawing.Size(762, 272);
			this.vSplitContainer1.SplitterDistance = 136;
			this.vSplitContainer1.TabIndex = 5;
			this.vSplitContainer1.TabStop = false;
			// 
			// vGroupBoxBonsCde
			// 
			this.vGroupBoxBonsCde.BackColor = System.Drawing.SystemColors.Control;
			this.vGroupBoxBonsCde.Controls.Add(this.vButtonAddBonCde);
			this.vGroupBoxBonsCde.Controls.Add(this.vButtonDelCde);
			this.vGroupBoxBonsCde.Controls.Add(this.browseBonsCde);
			this.vGroupBoxBonsCde.Dock = System.Windows.Forms.DockStyle.Fill;
			this.vGroupBoxBonsCde.Location = new System.Drawing.Point(0, 0);
			this.vGroupBoxBonsCde.Name = "vGroupBoxBonsCde";
			this.vGroupBoxBonsCde.Size = new System.Drawing.Size(762, 132);
			this.vGroupBoxBonsCde.TabIndex = 4;
			this.vGroupBoxBonsCde.TabStop = false;
			this.vGroupBoxBonsCde.Text = "Bons de commande";
			// 
			// vButtonAddBonCde
			// 
			this.vButtonAddBonCde.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.vButtonAddBonCde.Enabled = false;
			this.vButtonAddBonCde.IconSize = 32;
			this.vButtonAddBonCde.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.vButtonAddBonCde.ImageFromIconPack = "Modifier";
			this.vButtonAddBonCde.Location = new System.Drawing.Point(6, 103);
			this.vButtonAddBonCde.MultiLineLabel = true;
			this.vButtonAddBonCde.Name = "vButtonAddBonCde";
			this.vButtonAddBonCde.Size = new System.Drawing.Size(75, 23);
			this.vButtonAddBonCde.TabIndex = 3;
			this.vButtonAddBonCde.Text = "A&jouter";
			this.vToolTip.SetToolTip(this.vButtonAddBonCde, "Ajoute un enregistrement à la liste");
			this.vButtonAddBonCde.UseVisualStyleBackColor = true;
			this.vButtonAddBonCde.Click += new System.EventHandler(this.vButtonAddCde_Click);
			// 
			// vButtonDelCde
			// 
			this.vButtonDelCde.ButtonTemplate = MelnoBex.Templates.VButtonTemplateType.BTN_MOINS;
			this.vButtonDelCde.Enabled = false;
			this.vButtonDelCde.Location = new System.Drawing.Point(87, 103);
			this.vButtonDelCde.Name = "vButtonDelCde";
			this.vButtonDelCde.TabIndex = 2;
			this.vToolTip.SetToolTip(this.vButtonDelCde, "Supprime l\'enregistrement actuellement sélectionné");
			this.vButtonDelCde.UseVisualStyleBackColor = true;
			this.vButtonDelCde.Click += new System.EventHandler(this.vButtonDelCde_Click);
			// 
			// vGroupBoxPaiements
			// 
			this.vGroupBoxPaiements.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.vGroupBoxPaiements.BackColor = System.Drawing.SystemColors.Control;
			this.vGroupBoxPaiements.Controls.Add(this.schemaNumericUpDownMontantTotal);
			this.vGroupBoxPaiements.Controls.Add(this.vLabelMontantTotal);
			this.vGroupBoxPaiements.Controls.Add(this.schemaNumericUpDownMontantTTC);
			this.vGroupBoxPaiements.Controls.Add(this.vLabel1);
			this.vGroupBoxPaiements.Controls.Add(this.schemaNumericUpDownAvoir);
			this.vGroupBoxPaiements.Controls.Add(this.vLabelAvoir);
			this.vGroupBoxPaiements.Controls.Add(this.vCheckBoxTTC);
			this.vGroupBoxPaiements.Controls.Add(this.vSeparator1);
			this.vGroupBoxPaiements.Controls.Add(this.vRadioButtonEnQuatreFois);
			this.vGroupBoxPaiements.Controls.Add(this.vNumericUpDownFrais);
			this.vGroupBoxPaiements.Controls.Add(this.vRadioButtonEnTroisFois);
			this.vGroupBoxPaiements.Controls.Add(this.vRadioButtonEnDeuxFois);
			this.vGroupBoxPaiements.Controls.Add(this.vNumericUpDownMontantHT);
			this.vGroupBoxPaiements.Controls.Add(this.vRadioButtonEnUneFois);
			this.vGroupBoxPaiements.Controls.Add(this.vLabelFrais);
			this.vGroupBoxPaiements.Controls.Add(this.vLabelMontantHT);
			this.vGroupBoxPaiements.Location = new System.Drawing.Point(275, 3);
			this.vGroupBoxPaiements.Name = "vGroupBoxPaiements";
			this.vGroupBoxPaiements.Size = new System.Drawing.Size(487, 169);
			this.vGroupBoxPaiements.TabIndex = 3;
			this.vGroupBoxPaiements.TabStop = false;
			this.vGroupBoxPaiements.Text = "Paiement";
			// 
			// schemaNumericUpDownMontantTotal
			// 
			this.schemaNumericUpDownMontantTotal.BackColor = System.Drawing.SystemColors.Window;
			this.schemaNumericUpDownMontantTotal.Champs = "montant";
			this.schemaNumericUpDownMontantTotal.Enabled = false;
			this.schemaNumericUpDownMontantTotal.FileSchema = TableSchema;
			this.schemaNumericUpDownMontantTotal.ForeColor = System.Drawing.SystemColors.WindowText;
			this.schemaNumericUpDownMontantTotal.Location = new System.Drawing.Point(386, 138);
			this.schemaNumericUpDownMontantTotal.Name = "schemaNumericUpDownMontantTotal";
			this.schemaNumericUpDownMontantTotal.Size = new System.Drawing.Size(95, 21);
			this.schemaNumericUpDownMontantTotal.TabIndex = 21;
			// 
			// vLabelMontantTotal
			// 
			this.vLabelMontantTotal.AutoSize = true;
			this.vLabelMontantTotal.BackColor = System.Drawing.SystemColors.Control;
			this.vLabelMontantTotal.ForeColor = System.Drawing.SystemColors.WindowText;
			this.vLabelMontantTotal.Location = new System.Drawing.Point(278, 143);
			this.vLabelMontantTotal.Name = "vLabelMontantTotal";
			this.vLabelMontantTotal.Size = new System.Drawing.Size(92, 13);
			this.vLabelMontantTotal.TabIndex = 20;
			this.vLabelMontantTotal.Text = "Montant à payer";
			// 
			// schemaNumericUpDownMontantTTC
			// 
			this.schemaNumericUpDownMontantTTC.BackColor = System.Drawing.SystemColors.Window;
			this.schemaNumericUpDownMontantTTC.Champs = "montant";
			this.schemaNumericUpDownMontantTTC.Enabled = false;
			this.schemaNumericUpDownMontantTTC.FileSchema = TableSchema;
			this.schemaNumericUpDownMontantTTC.ForeColor = System.Drawing.SystemColors.WindowText;
			this.schemaNumericUpDownMontantTTC.Location = new System.Drawing.Point(386, 46);
			this.schemaNumericUpDownMontantTTC.Name = "schemaNumericUpDownMontantTTC";
			this.schemaNumericUpDownMontantTTC.Size = new System.Drawing.Size(95, 21);
			this.schemaNumericUpDownMontantTTC.TabIndex = 19;
			// 
			// vLabel1
			// 
			this.vLabel1.AutoSize = true;
			this.vLabel1.BackColor = System.Drawing.SystemColors.Control;
			this.vLabel1.ForeColor = System.Drawing.SystemColors.WindowText;
			this.vLabel1.Location = new System.Drawing.Point(278, 48);
			this.vLabel1.Name = "vLabel1";
			this.vLabel1.Size = new System.Drawing.Size(72, 13);
			this.vLabel1.TabIndex = 18;
			this.vLabel1.Text = "Montant TTC";
			// 
			// schemaNumericUpDownAvoir
			// 
			this.schemaNumericUpDownAvoir.BackColor = System.Drawing.SystemColors.Window;
			this.schemaNumericUpDownAvoir.Champs = "avoir";
			this.schemaNumericUpDownAvoir.FileSchema = TableSchema;
			this.schemaNumericUpDownAvoir.ForeColor = System.Drawing.SystemColors.WindowText;
			this.schemaNumericUpDownAvoir.Location = new System.Drawing.Point(278, 113);
			this.schemaNumericUpDownAvoir.Name = "schemaNumericUpDownAvoir";
			this.schemaNumericUpDownAvoir.Size = new System.Drawing.Size(96, 21);
			this.schemaNumericUpDownAvoir.TabIndex = 17;
			this.schemaNumericUpDownAvoir.DataChanged += new System.EventHandler(this.schemaNumericUpDownAvoir_DataChanged);
			this.schemaNumericUpDownAvoir.Validated += new System.EventHandler(this.schemaNumericUpDownAvoir_Validated);
			// 
			// vLabelAvoir
			// 
			this.vLabelAvoir.AutoSize = true;
			this.vLabelAvoir.BackColor = System.Drawing.SystemColors.Control;
			this.vLabelAvoir.ForeColor = System.Drawing.SystemColors.WindowText;
			this.vLabelAvoir.Location = new System.Drawing.Point(275, 97);
			this.vLabelAvoir.Name = "vLabelAvoir";
			this.vLabelAvoir.Size = new System.Drawing.Size(33, 13);
			this.vLabelAvoir.TabIndex = 16;
			this.vLabelAvoir.Text = "Avoir";
			// 
			// vCheckBoxTTC
			// 
			this.vCheckBoxTTC.AutoSize = true;
			this.vCheckBoxTTC.BackColor = System.Drawing.SystemColors.Control;
			this.vCheckBoxTTC.ImageFromIconPack = null;
			this.vCheckBoxTTC.Location = new System.Drawing.Point(281, 73);
			this.vCheckBoxTTC.Name = "vCheckBoxTTC";
			this.vCheckBoxTTC.Size = new System.Drawing.Size(127, 17);
			this.vCheckBoxTTC.TabIndex = 15;
			this.vCheckBoxTTC.Text = "Paiement avec taxes";
			this.vCheckBoxTTC.UseVisualStyleBackColor = true;
			this.vCheckBoxTTC.CheckedChanged += new System.EventHandler(this.vCheckBoxTTC_CheckedChanged);
			// 
			// vSeparator1
			// 
			this.vSeparator1.BackColor = System.Drawing.SystemColors.Control;
			this.vSeparator1.ColorEnd = System.Drawing.SystemColors.Control;
			this.vSeparator1.ColorStart = System.Drawing.SystemColors.Control;
			this.vSeparator1.InverseColor = true;
			this.vSeparator1.Location = new System.Drawing.Point(230, 13);
			this.vSeparator1.Name = "vSeparator1";
			this.vSeparator1.Size = new System.Drawing.Size(10, 150);
			this.vSeparator1.TabIndex = 14;
			this.vSeparator1.TabStop = false;
			this.vSeparator1.VerticalSeparator = true;
			// 
			// vRadioButtonEnQuatreFois
			// 
			this.vRadioButtonEnQuatreFois.AutoSize = true;
			this.vRadioButtonEnQuatreFois.BackColor = System.Drawing.SystemColors.Control;
			this.vRadioButtonEnQuatreFois.Location = new System.Drawing.Point(6, 88);
			this.vRadioButtonEnQuatreFois.Name = "vRadioButtonEnQuatreFois";
			this.vRadioButtonEnQuatreFois.Size = new System.Drawing.Size(218, 17);
			this.vRadioButtonEnQuatreFois.TabIndex = 3;
			this.vRadioButtonEnQuatreFois.Text = "En quatre fois (réception, 30j, 60j, 90j)";
			this.vRadioButtonEnQuatreFois.UseVisualStyleBackColor = true;
			this.vRadioButtonEnQuatreFois.CheckedChanged += new System.EventHandler(this.vRadioButtonEnQuatreFois_CheckedChanged);
			// 
			// vRadioButtonEnTroisFois
			// 
			this.vRadioButtonEnTroisFois.AutoSize = true;
			this.vRadioButtonEnTroisFois.BackColor = System.Drawing.SystemColors.Control;
			this.vRadioButtonEnTroisFois.Location = new System.Drawing.Point(6, 65);
			this.vRadioButtonEnTroisFois.Name = "vRadioButtonEnTroisFois";
			this.vRadioButtonEnTroisFois.Size = new System.Drawing.Size(186, 17);
			this.vRadioButtonEnTroisFois.TabIndex = 2;
			this.vRadioButtonEnTroisFois.Text = "En trois fois (réception, 30j, 60j)";
			this.vRadioButtonEnTroisFois.UseVisualStyleBackColor = true;
			this.vRadioButtonEnTroisFois.CheckedChanged += new System.EventHandler(this.vRadioButtonEnTroisFois_CheckedChanged);
			// 
			// vRadioButtonEnDeuxFois
			// 
			this.vRadioButtonEnDeuxFois.AutoSize = true;
			this.vRadioButtonEnDeuxFois.BackColor = System.Drawing.SystemColors.Control;
			this.vRadioButtonEnDeuxFois.Location = new System.Drawing.Point(6, 42);
			this.vRadioButtonEnDeuxFois.Name = "vRadioButtonEnDeuxFois";
			this.vRadioButtonEnDeuxFois.Size = new System.Drawing.Size(167, 17);
			this.vRadioButtonEnDeuxFois.TabIndex = 1;
			this.vRadioButtonEnDeuxFois.Text = "En deux fois (réception, 30j)";
			this.vRadioButtonEnDeuxFois.UseVisualStyleBackColor = true;
			this.vRadioButtonEnDeuxFois.CheckedChanged += new System.EventHandler(this.vRadioButtonEnDeuxFois_CheckedChanged);
			// 
			// vRadioButtonEnUneFois
			// 
			this.vRadioButtonEnUneFois.AutoSize = true;
			this.vRadioButtonEnUneFois.BackColor = System.Drawing.SystemColors.Control;
			this.vRadioButtonEnUneFois.Checked = true;
			this.vRadioButtonEnUneFois.Location = new System.Drawing.Point(6, 19);
			this.vRadioButtonEnUneFois.Name = "vRadioButtonEnUneFois";
			this.vRadioButtonEnUneFois.Size = new System.Drawing.Size(130, 17);
			this.vRadioButtonEnUneFois.TabIndex = 0;
			this.vRadioButtonEnUneFois.TabStop = true;
			this.vRadioButtonEnUneFois.Text = "En une fois ou autre";
			this.vRadioButtonEnUneFois.UseVisualStyleBackColor = true;
			this.vRadioButtonEnUneFois.CheckedChanged += new System.EventHandler(this.vRadioButtonEnUneFois_CheckedChanged);
			// 
			// vTabPageEcheances
			// 
			this.vTabPageEcheances.Controls.Add(this.avRechFileTypeReglEcheancier);
			this.vTabPageEcheances.Controls.Add(this.avComboBoxEnumTypeMontant);
			this.vTabPageEcheances.Controls.Add(this.vNumericUpDownMontant);
			this.vTabPageEcheances.Controls.Add(this.vLabelMontant);
			this.vTabPageEcheances.Controls.Add(this.avComboBoxEnumStatutRegl);
			this.vTabPageEcheances.Controls.Add(this.vLabelStatutReglement);
			this.vTabPageEcheances.Controls.Add(this.vLabelModeReglement);
			this.vTabPageEcheances.Controls.Add(this.avDatePaiement);
			this.vTabPageEcheances.Controls.Add(this.avComboBoxEnumDelaiEcheance);
			this.vTabPageEcheances.Controls.Add(this.vLabelPaiement);
			this.vTabPageEcheances.Controls.Add(this.avComboBoxEnumDatePaiement);
			this.vTabPageEcheances.Controls.Add(this.listeEcheances);
			this.vTabPageEcheances.Location = new System.Drawing.Point(4, 22);
			this.vTabPageEcheances.Name = "vTabPageEcheances";
			this.vTabPageEcheances.Padding = new System.Windows.Forms.Padding(3);
			this.vTabPageEcheances.Size = new System.Drawing.Size(768, 450);
			this.vTabPageEcheances.TabIndex = 1;
			this.vTabPageEcheances.Text = "Echéances";
			this.vTabPageEcheances.UseVisualStyleBackColor = true;
			// 
			// avRechFileTypeReglEcheancier
			// 
			this.avRechFileTypeReglEcheancier.BackColor = System.Drawing.SystemColors.Control;
			this.avRechFileTypeReglEcheancier.FormSize = new System.Drawing.Size(0, 0);
			this.avRechFileTypeReglEcheancier.IgnoreRef = "";
			this.avRechFileTypeReglEcheancier.Location = new System.Drawing.Point(138, 60);
			this.avRechFileTypeReglEcheancier.MaxLength = 32767;
			this.avRechFileTypeReglEcheancier.Name = "avRechFileTypeReglEcheancier";
			this.avRechFileTypeReglEcheancier.Size = new System.Drawing.Size(235, 23);
			this.avRechFileTypeReglEcheancier.TabIndex = 16;
			this.avRechFileTypeReglEcheancier.TableToUse = AvTextBox.AvRechFile.table.modereglem;
			this.avRechFileTypeReglEcheancier.DataValidated += new System.EventHandler(this.avRechFileTypeReglEcheancier_DataValidated);
			// 
			// avComboBoxEnumTypeMontant
			// 
			this.avComboBoxEnumTypeMontant.BackColor_ligne1 = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(232)))), ((int)(((byte)(255)))));
			this.avComboBoxEnumTypeMontant.BackColor_ligne2 = System.Drawing.SystemColors.Window;
			this.avComboBoxEnumTypeMontant.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.avComboBoxEnumTypeMontant.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.avComboBoxEnumTypeMontant.DropDownWidth = 133;
			this.avComboBoxEnumTypeMontant.Enumeration = "Echeancier.TypeMontant";
			this.avComboBoxEnumTypeMontant.ForeColor_ligne1 = System.Drawing.SystemColors.WindowText;
			this.avComboBoxEnumTypeMontant.ForeColor_ligne2 = System.Drawing.SystemColors.WindowText;
			this.avComboBoxEnumTypeMontant.FormattingEnabled = true;
			this.avComboBoxEnumTypeMontant.Location = new System.Drawing.Point(138, 87);
			this.avComboBoxEnumTypeMontant.Name = "avComboBoxEnumTypeMontant";
			this.avComboBoxEnumTypeMontant.Size = new System.Drawing.Size(133, 23);
			this.avComboBoxEnumTypeMontant.TabIndex = 18;
			this.avComboBoxEnumTypeMontant.SelectedIndexChanged += new System.EventHandler(this.avComboBoxEnumTypeMontant_SelectedIndexChanged);
			// 
			// vNumericUpDownMontant
			// 
			this.vNumericUpDownMontant.BackColor = System.Drawing.SystemColors.Window;
			this.vNumericUpDownMontant.Champs = "somme";
			this.vNumericUpDownMontant.Enabled = false;
			this.vNumericUpDownMontant.FileSchema = this.fileLigEch;
			this.vNumericUpDownMontant.ForeColor = System.Drawing.SystemColors.WindowText;
			this.vNumericUpDownMontant.Location = new System.Drawing.Point(277, 87);
			this.vNumericUpDownMontant.Name = "vNumericUpDownMontant";
			this.vNumericUpDownMontant.Size = new System.Drawing.Size(96, 21);
			this.vNumericUpDownMontant.TabIndex = 19;
			this.vNumericUpDownMontant.Validated += new System.EventHandler(this.vNumericUpDownMontant_Validated);
			// 
			// fileLigEch
			// 
			this.fileLigEch.Table = "ligech";
			// 
			// vLabelMontant
			// 
			this.vLabelMontant.AutoSize = true;
			this.vLabelMontant.BackColor = System.Drawing.SystemColors.Control;
			this.vLabelMontant.ForeColor = System.Drawing.SystemColors.WindowText;
			this.vLabelMontant.Location = new System.Drawing.Point(8, 90);
			this.vLabelMontant.Name = "vLabelMontant";
			this.vLabelMontant.Size = new System.Drawing.Size(52, 13);
			this.vLabelMontant.TabIndex = 17;
			this.vLabelMontant.Text = "&Montant";
			// 
			// avComboBoxEnumStatutRegl
			// 
			this.avComboBoxEnumStatutRegl.BackColor_ligne1 = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(232)))), ((int)(((byte)(255)))));
			this.avComboBoxEnumStatutRegl.BackColor_ligne2 = System.Drawing.SystemColors.Window;
			this.avComboBoxEnumStatutRegl.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.avComboBoxEnumStatutRegl.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.avComboBoxEnumStatutRegl.DropDownWidth = 163;
			this.avComboBoxEnumStatutRegl.Enumeration = "RepCommon.StatutEcheance";
			this.avComboBoxEnumStatutRegl.ForeColor_ligne1 = System.Drawing.SystemColors.WindowText;
			this.avComboBoxEnumStatutRegl.ForeColor_ligne2 = System.Drawing.SystemColors.WindowText;
			this.avComboBoxEnumStatutRegl.FormattingEnabled = true;
			this.avComboBoxEnumStatutRegl.Location = new System.Drawing.Point(138, 115);
			this.avComboBoxEnumStatutRegl.Name = "avComboBoxEnumStatutRegl";
			this.avComboBoxEnumStatutRegl.Size = new System.Drawing.Size(235, 23);
			this.avComboBoxEnumStatutRegl.TabIndex = 21;
			this.avComboBoxEnumStatutRegl.SelectedIndexChanged += new System.EventHandler(this.avComboBoxEnumStatutRegl_SelectedIndexChanged);
			// 
			// vLabelStatutReglement
			// 
			this.vLabelStatutReglement.AutoSize = true;
			this.vLabelStatutReglement.BackColor = System.Drawing.SystemColors.Control;
			this.vLabelStatutReglement.ForeColor = System.Drawing.SystemColors.WindowText;
			this.vLabelStatutReglement.Location = new System.Drawing.Point(6, 118);
			this.vLabelStatutReglement.Name = "vLabelStatutReglement";
			this.vLabelStatutReglement.Size = new System.Drawing.Size(110, 13);
			this.vLabelStatutReglement.TabIndex = 20;
			this.vLabelStatutReglement.Text = "&Statut du réglement";
			// 
			// vLabelModeReglement
			// 
			this.vLabelModeReglement.AutoSize = true;
			this.vLabelModeReglement.BackColor = System.Drawing.SystemColors.Control;
			this.vLabelModeReglement.ForeColor = System.Drawing.SystemColors.WindowText;
			this.vLabelModeReglement.Location = new System.Drawing.Point(8, 63);
			this.vLabelModeReglement.Name = "vLabelModeReglement";
			this.vLabelModeReglement.Size = new System.Drawing.Size(108, 13);
			this.vLabelModeReglement.TabIndex = 15;
			this.vLabelModeReglement.Text = "Mode de &réglement";
			// 
			// avDatePaiement
			// 
			this.avDatePaiement.BackColor = System.Drawing.SystemColors.Control;
			this.avDatePaiement.DateMin = null;
			this.avDatePaiement.Enabled = false;
			this.avDatePaiement.Location = new System.Drawing.Point(275, 33);
			this.avDatePaiement.MinimumSize = new System.Drawing.Size(0, 22);
			this.avDatePaiement.Name = "avDatePaiement";
			this.avDatePaiement.Size = new System.Drawing.Size(98, 22);
			this.avDatePaiement.TabIndex = 14;
			this.avDatePaiement.DataChanged += new System.EventHandler(this.avDatePaiement_DataChanged);
			// 
			// avComboBoxEnumDelaiEcheance
			// 
			this.avComboBoxEnumDelaiEcheance.BackColor_ligne1 = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(232)))), ((int)(((byte)(255)))));
			this.avComboBoxEnumDelaiEcheance.BackColor_ligne2 = System.Drawing.SystemColors.Window;
			this.avComboBoxEnumDelaiEcheance.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.avComboBoxEnumDelaiEcheance.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.avComboBoxEnumDelaiEcheance.DropDownWidth = 107;
			this.avComboBoxEnumDelaiEcheance.Enumeration = "Echeancier.DelaiPaiement";
			this.avComboBoxEnumDelaiEcheance.ForeColor_ligne1 = System.Drawing.SystemColors.WindowText;
			this.avComboBoxEnumDelaiEcheance.ForeColor_ligne2 = System.Drawing.SystemColors.WindowText;
			this.avComboBoxEnumDelaiEcheance.FormattingEnabled = true;
			this.avComboBoxEnumDelaiEcheance.Location = new System.Drawing.Point(138, 33);
			this.avComboBoxEnumDelaiEcheance.Name = "avComboBoxEnumDelaiEcheance";
			this.avComboBoxEnumDelaiEcheance.Size = new System.Drawing.Size(131, 23);
			this.avComboBoxEnumDelaiEcheance.TabIndex = 13;
			this.avComboBoxEnumDelaiEcheance.SelectedIndexChanged += new System.EventHandler(this.avComboBoxEnumDelaiEcheance_SelectedIndexChanged);
			// 
			// vLabelPaiement
			// 
			this.vLabelPaiement.AutoSize = true;
			this.vLabelPaiement.BackColor = System.Drawing.SystemColors.Control;
			this.vLabelPaiement.ForeColor = System.Drawing.SystemColors.WindowText;
			this.vLabelPaiement.Location = new System.Drawing.Point(8, 9);
			this.vLabelPaiement.Name = "vLabelPaiement";
			this.vLabelPaiement.Size = new System.Drawing.Size(54, 13);
			this.vLabelPaiement.TabIndex = 11;
			this.vLabelPaiement.Text = "&Paiement";
			// 
			// avComboBoxEnumDatePaiement
			// 
			this.avComboBoxEnumDatePaiement.BackColor_ligne1 = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(232)))), ((int)(((byte)(255)))));
			this.avComboBoxEnumDatePaiement.BackColor_ligne2 = System.Drawing.SystemColors.Window;
			this.avComboBoxEnumDatePaiement.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.avComboBoxEnumDatePaiement.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.avComboBoxEnumDatePaiement.DropDownWidth = 136;
			this.avComboBoxEnumDatePaiement.Enumeration = "Echeancier.JourPaiement";
			this.avComboBoxEnumDatePaiement.ForeColor_ligne1 = System.Drawing.SystemColors.WindowText;
			this.avComboBoxEnumDatePaiement.ForeColor_ligne2 = System.Drawing.SystemColors.WindowText;
			this.avComboBoxEnumDatePaiement.FormattingEnabled = true;
			this.avComboBoxEnumDatePaiement.Location = new System.Drawing.Point(136, 6);
			this.avComboBoxEnumDatePaiement.Name = "avComboBoxEnumDatePaiement";
			this.avComboBoxEnumDatePaiement.Size = new System.Drawing.Size(133, 23);
			this.avComboBoxEnumDatePaiement.TabIndex = 12;
			this.avComboBoxEnumDatePaiement.SelectedIndexChanged += new System.EventHandler(this.avComboBoxEnumDatePaiement_SelectedIndexChanged);
			// 
			// listeEcheances
			// 
			this.listeEcheances.ActiveLecture = false;
			this.listeEcheances.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
			this.listeEcheances.BackColor_ligne1 = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(232)))), ((int)(((byte)(255)))));
			this.listeEcheances.BackColor_ligne2 = System.Drawing.SystemColors.Window;
			this.listeEcheances.BClone = null;
			this.listeEcheances.BCreer = null;
			this.listeEcheances.BModifier = null;
			this.listeEcheances.BSelect = null;
			this.listeEcheances.BSupprimer = null;
			this.listeEcheances.ColorDisable = System.Drawing.SystemColors.GrayText;
			this.listeEcheances.ColorFondTotal = System.Drawing.SystemColors.Window;
			this.listeEcheances.ColorGrille = System.Drawing.Color.LightGray;
			this.listeEcheances.ColorPreSelectFond = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(238)))), ((int)(((byte)(249)))));
			this.listeEcheances.ColorSelectContour = System.Drawing.SystemColors.Highlight;
			this.listeEcheances.ColorSelectFond = System.Drawing.Color.FromArgb(((int)(((byte)(160)))), ((int)(((byte)(208)))), ((int)(((byte)(246)))));
			this.listeEcheances.ColorTotal = System.Drawing.SystemColors.WindowText;
			this.listeEcheances.Columns.AddRange(new Listes.BColumnHeader[] {
            this.bColEcheanceDate,
            this.bColEcheanceMontant,
            this.bColEcheanceModeRegl,
            this.bColEcheanceStatut});
			this.listeEcheances.ForeColor_ligne1 = System.Drawing.SystemColors.WindowText;
			this.listeEcheances.ForeColor_ligne2 = System.Drawing.SystemColors.WindowText;
			this.listeEcheances.Location = new System.Drawing.Point(6, 142);
			this.listeEcheances.Metro = false;
			this.listeEcheances.Name = "listeEcheances";
			this.listeEcheances.SelectNiveauTree = 0;
			this.listeEcheances.Size = new System.Drawing.Size(756, 302);
			this.listeEcheances.TabIndex = 5;
			this.listeEcheances.TailleHeader = 20;
			this.listeEcheances.Tailleligne = 18;
			this.listeEcheances.TailleSupHeader = 20;
			this.listeEcheances.Text = "listeEcheances";
			this.listeEcheances.TreeColumn = null;
			this.listeEcheances.TypeFormSaisie = "";
			// 
			// bColEcheanceDate
			// 
			this.bColEcheanceDate.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.bColEcheanceDate.ColForeColor = System.Drawing.Color.Black;
			this.bColEcheanceDate.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.bColEcheanceDate.ForeColor = System.Drawing.SystemColors.ControlText;
			this.bColEcheanceDate.FormatChamp = RepCommon.ColumnCasing.CAP_FIRST_LETTER;
			this.bColEcheanceDate.IconPackImg = null;
			this.bColEcheanceDate.ImageIndex = 0;
			this.bColEcheanceDate.ListView = this.listeEcheances;
			this.bColEcheanceDate.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
			this.bColEcheanceDate.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.bColEcheanceDate.Text = "Date";
			this.bColEcheanceDate.Width = 80;
			// 
			// bColEcheanceMontant
			// 
			this.bColEcheanceMontant.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.bColEcheanceMontant.ColForeColor = System.Drawing.Color.Black;
			this.bColEcheanceMontant.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.bColEcheanceMontant.ForeColor = System.Drawing.SystemColors.ControlText;
			this.bColEcheanceMontant.FormatChamp = RepCommon.ColumnCasing.PRIX_HT;
			this.bColEcheanceMontant.IconPackImg = null;
			this.bColEcheanceMontant.ListView = this.listeEcheances;
			this.bColEcheanceMontant.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
			this.bColEcheanceMontant.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.bColEcheanceMontant.Text = "Montant";
			this.bColEcheanceMontant.Width = 75;
			// 
			// bColEcheanceModeRegl
			// 
			this.bColEcheanceModeRegl.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.bColEcheanceModeRegl.ColForeColor = System.Drawing.Color.Black;
			this.bColEcheanceModeRegl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.bColEcheanceModeRegl.ForeColor = System.Drawing.SystemColors.ControlText;
			this.bColEcheanceModeRegl.IconPackImg = null;
			this.bColEcheanceModeRegl.ListView = this.listeEcheances;
			this.bColEcheanceModeRegl.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
			this.bColEcheanceModeRegl.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.bColEcheanceModeRegl.Text = "Mode de réglement";
			this.bColEcheanceModeRegl.Width = 80;
			// 
			// bColEcheanceStatut
			// 
			this.bColEcheanceStatut.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.bColEcheanceStatut.ColForeColor = System.Drawing.Color.Black;
			this.bColEcheanceStatut.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.bColEcheanceStatut.ForeColor = System.Drawing.SystemColors.ControlText;
			this.bColEcheanceStatut.IconPackImg = null;
			this.bColEcheanceStatut.ListView = this.listeEcheances;
			this.bColEcheanceStatut.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
			this.bColEcheanceStatut.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.bColEcheanceStatut.Text = "Statut";
			this.bColEcheanceStatut.Width = 75;
			// 
			// SaisieEcheancier
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.Controls.Add(this.vTabControlEcheancier);
			this.Font = new System.Drawing.Font("Segoe UI Historic", 8.25F);
			this.MinimumSize = new System.Drawing.Size(719, 476);
			this.Name = "SaisieEcheancier";
			this.ParentResizable = true;
			this.Size = new System.Drawing.Size(776, 476);
			this.Load += new System.EventHandler(this.SaisieEcheancier_Load);
			this.vGroupBoxInfosEcheance.ResumeLayout(false);
			this.vGroupBoxInfosEcheance.PerformLayout();
			this.vGroupBoxBonsReception.ResumeLayout(false);
			this.vTabControlEcheancier.ResumeLayout(false);
			this.vTabPageInfos.ResumeLayout(false);
			this.vSplitContainer1.Panel1.ResumeLayout(false);
			this.vSplitContainer1.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.vSplitContainer1)).EndInit();
			this.vSplitContainer1.ResumeLayout(false);
			this.vGroupBoxBonsCde.ResumeLayout(false);
			this.vGroupBoxPaiements.ResumeLayout(false);
			this.vGroupBoxPaiements.PerformLayout();
			this.vTabPageEcheances.ResumeLayout(false);
			this.vTabPageEcheances.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Runs the same single-store check as SetBrowseContext, but on every load, so the lock
		/// also applies when no receipt list was passed.
		/// </summary>
		private void SaisieEcheancier_Load(object sender, EventArgs e)
		{
			// Si ya qu'un seul magasin on verrouille les Radio Buttons
			bool monomagasin = false;
			// The count query and the radio lock run through SGBDM.Action: the reader sets the
			// flag, and the completion callback applies it.
			LienSGBDM.SGBDM.Action(
				this.FindForm(),
				c => c.SQLReader(
					"SELECT count(*) FROM magasin WHERE quarantaine = 0",
					data => monomagasin = data.DataReader.GetInt64(0) == 1),
				t =>
				{
					// With exactly one non-quarantined store, company mode is forced and both
					// radios are locked.
					if(monomagasin)
					{
						vRadioButtonSociete.Checked = true;
						vRadioButtonSociete.Enabled = false;
						vRadioButtonMagasin.Enabled = false;
					}
				});
		}
	}
}
