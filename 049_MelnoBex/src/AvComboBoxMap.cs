using System;
using System.Drawing;
using System.ComponentModel;
using System.Collections;
using System.Windows.Forms;
using Microsoft.Win32;

namespace MelnoBex {
	/// <summary>
	/// ComboBox à valeurs arbitraires.
	/// </summary>
	public class AvComboBoxMap : VComboBox {

		#region Affichage
		public enum TypeTriEnum {
			Aucun,
			LibelleAsc,
			LibelleDesc,
			ValeurAsc,
			ValeurDesc,
			ValeurTextDesc,
			ValeurTextAsc
		};

		private TypeTriEnum _TypeTri = TypeTriEnum.Aucun;

		[
				Description("Trier la liste lors de l'affichage"),
				Category("AvComboBoxMap.Données"),
				Browsable(true),
				DefaultValue(TypeTriEnum.Aucun)
		]
		public TypeTriEnum SortMode {
			get {
				return _TypeTri;
			}
			set {
				_TypeTri = value;
				RefreshValues();
			}
		}
		#endregion

		#region Accès aux valeurs
		private IDictionary _Values; //Collection des valeurs
		private MelnoBex.VTooltip vTooltip1;

		[
				Description("Obtient ou définit le dictionnaire dans lequel l'utilisateur devra choisir sa valeur"),
				Category("AvComboBoxMap.Données"),
				Browsable(true)
		]
		public IDictionary Values {
			get {
				return _Values;
			}
			set {
				_Values = value;
				RefreshValues();
			}
		}
		#endregion

		#region Implémentation ComboBox
		[
				Browsable(false),
				DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
		]
		public new ObjectCollection Items {
			get {
				return base.Items; //Redirection
			}
		}

		/// <summary>
		/// Rebuilds the list from Values in the chosen order, then reselects the previous value.
		/// When Values is null the list is only emptied and DropDownWidth is kept.
		/// </summary>
		public void RefreshValues() {
			object OldValue = SelectedItem; //Ancienne valeur sélectionnée
			if(OldValue == null)
				OldValue = _CurrentValue; //Ancienne valeur courante, .NET l'efface bien souvent
			base.Items.Clear();
			IDictionary Valeurs = _Values;
			if(Valeurs != null) {
				System.Collections.Generic.List<AvComboBoxEnum.ComboBoxFormatter> TriA = new System.Collections.Generic.List<AvComboBoxEnum.ComboBoxFormatter>();
				IDictionaryEnumerator Walker = Valeurs.GetEnumerator();
				Walker.Reset();
				// Each key becomes the item value and the dictionary value, turned to text,
				// becomes its label; a null dictionary value gives an empty label.
				while(Walker.MoveNext())
					TriA.Add(new AvComboBoxEnum.ComboBoxFormatter(Convert.ToString(Walker.Value), Walker.Key));
				//Création de la liste des valeurs
				switch(_TypeTri) {
					case TypeTriEnum.Aucun:
						break;
					case TypeTriEnum.LibelleAsc:
						TriA.Sort(new AvComboBoxEnum.LibSorter(false));
						break;
					case TypeTriEnum.LibelleDesc:
						TriA.Sort(new AvComboBoxEnum.LibSorter(true));
						break;
					// Value sorting unboxes keys as int, so it needs int keys; any other key type
					// throws InvalidCastException.
					case TypeTriEnum.ValeurAsc:
						TriA.Sort(new AvComboBoxEnum.ValueSorter(false));
						break;
					case TypeTriEnum.ValeurDesc:
						TriA.Sort(new AvComboBoxEnum.ValueSorter(true));
						break;
					case TypeTriEnum.ValeurTextDesc:
						TriA.Sort(new AvComboBoxEnum.ValueTextSorter(true));
						break;
					case TypeTriEnum.ValeurTextAsc:
						TriA.Sort(new AvComboBoxEnum.ValueTextSorter(false));
						break;
					default:
						throw new NotImplementedException("Type de tri inconnnu !"); //Jamais !
				}
				float MaxWidth = 0; //Longueur virtuelle maximum de la liste pour l'affichage
				using(Graphics MonCadre = CreateGraphics()) {
					base.BeginUpdate(); //Opérations différées.
					try {
						foreach(AvComboBoxEnum.ComboBoxFormatter Valeur in TriA) {
							string EnClair = TemplateObjet.EnumDescription.ReturnDescription(Valeur.Value); //Description->ClearName
							base.Items.Add(Valeur);
							float Longueur = MonCadre.MeasureString(EnClair, Font).Width; //Cadre pour mesurer la longueur du texte
							if(Longueur > MaxWidth)
								MaxWidth = Longueur; //99.9% => Premier élément
						}
					}
					finally {
						base.EndUpdate(); //Ou Invalidate
						MonCadre.Dispose();
					}
				}
				// Widest text rounded up plus two scroll bar widths: 87.3 px with a 17 px bar
				// gives 88 + 34 = 122.
				DropDownWidth = ((int) Math.Ceiling(MaxWidth) + SystemInformation.VerticalScrollBarWidth * 2);
				//On fixe la largeur de la fenêtre, on tient compte de la scrollbar : *2 pour l'esthétique.
				SelectedItem = OldValue; //Restauration de l'ancienne valeur
				// A value no longer among the keys leaves nothing selected, so the first entry is
				// taken instead.
				if(base.SelectedIndex < 0) { //A ressélectionner
					if(base.Items.Count > 0)
						base.SelectedIndex = 0; //Premier par défaut
					else
						base.SelectedIndex = -1; //Aucun élément, donc pas de sélection donc -1 !
				}
			}
		}

		/// <summary>
		/// Hides ComboBox.SelectedItem: through a ComboBox reference the caller gets the wrapper
		/// item, not the key.
		/// </summary>
		public object SelectedItem {
			get {
				if(base.SelectedItem != null) //Il y a quelquechose
					return (base.SelectedItem as AvComboBoxEnum.ComboBoxFormatter).Value; //Valeur désirée
				else //Pas encore choisi
					return _CurrentValue; //Valeur assignée
			}
			set {
				// Kept even when no item matches, so a value set before Values is restored by the
				// next RefreshValues.
				_CurrentValue = value;
				foreach(AvComboBoxEnum.ComboBoxFormatter Element in base.Items) {
					//on recherche notre item enum dans la collection d'items de la combo
					if(Element.Value.Equals(value)) { //Cette valeur correspond à notre paire
						base.SelectedItem = Element; //On le sélectionne
						break; //Plus besoin de continuer
					}
				}
			}
		}

		private object _CurrentValue = null; //Sauvegarde de la valeur courante
		#endregion

		#region Initialisation
		public AvComboBoxMap() {
			InitializeComponent();
		}

		private void InitializeComponent() {
			this.vTooltip1 = new MelnoBex.VTooltip();
			this.SuspendLayout();
			// 
			// Combo
			// 
			this.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.vTooltip1.SetToolTip(this, "");
			this.ResumeLayout(false);

		}
		#endregion

	}//Class
}//Namespace
