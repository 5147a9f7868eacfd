using System;
using System.Drawing;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using LoadResources;

namespace MelnoBex {
	/// <summary>
	/// Contrôle de sélection de valeur d'une énumération.
	/// </summary>
	public class AvComboBoxEnum : VComboBox { //Note on n'implémente pas un OwnerDrawnFixed, car VB ne permet pas les WithEvents sur un contrôle OwnerDrawnFixed ! (crash).

	#region Ordre d'affichage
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
				Category("AvComboBoxEnum.Données"),
				Browsable(true),
				DefaultValue(AvComboBoxEnum.TypeTriEnum.Aucun)
		]
		public TypeTriEnum SortMode {
			get {
				return _TypeTri;
			}
			set {
				// Rebuilding passes no filter, so changing the sort mode drops any Filter or
				// IFilter restriction and reselects the first item.
				_TypeTri = value;
				_ConstructEnum(null);
			}
		}
		#endregion

		#region Accès aux propriétés
		/// <summary>
		/// Pairs a value with its shown label; ToString returns the label because the ComboBox
		/// displays items through ToString.
		/// </summary>
		public class ComboBoxFormatter : Object {
			public readonly object Value;
			public readonly string Label;

			public ComboBoxFormatter(string Label, object Value) {
				this.Value = Value;
				this.Label = Label;
			}

			public override string ToString() {
				return Label;
			}
		}

		#region Tris
		/// <summary>
		/// List.Sort is not stable, so entries with equal labels may come out in any order.
		/// </summary>
		public class LibSorter : Comparer<ComboBoxFormatter> {
			private bool _Desc = false;

			public LibSorter(bool desc) {
				_Desc = desc;
			}

			public override int Compare(ComboBoxFormatter x, ComboBoxFormatter y) {
				if(_Desc)
					return y.Label.CompareTo(x.Label);
				return x.Label.CompareTo(y.Label);
			}
		}

		/// <summary>
		/// Unboxes values as int, so only int-based enumerations or int keys can use it; other
		/// types throw InvalidCastException.
		/// </summary>
		public class ValueSorter : Comparer<ComboBoxFormatter> {
			private bool _Desc = false;

			public ValueSorter(bool desc) {
				_Desc = desc;
			}

			public override int Compare(ComboBoxFormatter x, ComboBoxFormatter y) {
				if(_Desc)
					return ((int)y.Value).CompareTo(((int)x.Value));
				return ((int)x.Value).CompareTo(((int) y.Value));
			}
		}

		/// <summary>
		/// Compares the values' ToString text, so for enumerations it orders by member name, not by
		/// label or number.
		/// </summary>
		public class ValueTextSorter : Comparer<ComboBoxFormatter> {
			private bool _Desc = false;

			public ValueTextSorter(bool desc) {
				_Desc = desc;
			}

			public override int Compare(ComboBoxFormatter x, ComboBoxFormatter y) {
				if(_Desc)
					return y.Value.ToString().CompareTo(x.Value.ToString());
				return -y.Value.ToString().CompareTo(x.Value.ToString());
			}
		}
		#endregion
	#endregion

	#region Sélection d'un type sous forme de chaîne avec résolution dynamique

		private string WantedType;  // permet de retrouver le type recherché lors d'un déclenchement du changement d'assembly

		private MelnoBex.VTooltip vTooltip1;

		private Type _TypeEnum; //Référence directe au type sélectionné

		[
				Description("Obtient ou définit le type d'énumération dans laquelle l'utilisateur devra choisir sa valeur"),
				Category("AvComboBoxEnum.Données"), Browsable(true)
		]
		public string Enumeration {
			get {
				if(_TypeEnum == null)
					return "";
				return WantedType;
			}
			set {
				WantedType = value; // permet de retrouver le type recherché lors d'un déclenchement du changement d'assembly
				_TypeEnum = null;
				if(value != "") {
					//On retrouve le type dans l'application courante
					_TypeEnum = Type.GetType(value, false, true);
					if(_TypeEnum == null) { //Pas dans System, donc appartient à l'assembly
						// GetCallingAssembly names the assembly of the code running this setter,
						// so the search depends on who assigns the property.
						_TypeEnum = Assembly.GetCallingAssembly().GetType(value, false, true);
						if(_TypeEnum == null) { //Pas dans l'assembly du projet
							foreach(AssemblyName Element in Assembly.GetCallingAssembly().GetReferencedAssemblies()) { //Parcourt les assemblys référencées
								Assembly Current = Assembly.Load(Element);
								if(Current != null) { //Assembly existante
									_TypeEnum = Current.GetType(value, false, false); //Recherche du type dedans
									if(_TypeEnum != null) //Trouvé
										break; //Sortie
								}
							}
							if(_TypeEnum == null) //Le type n'a pas été trouvé, on lance une exception
								throw new Exception(LoadPack.Translate("Impossible de localiser le type !"));
						}
					}
				}
				_ConstructEnum(null);
			}
		}
		#endregion

	#region Implementation du contrôle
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
		/// Rebuilds the list from the enumeration's values; a non-null Filters keeps only values
		/// present as keys. Selection always resets to the first kept item, so any previous choice
		/// is lost.
		/// </summary>
		private void _ConstructEnum(Dictionary<object, bool> Filters) {
			base.Items.Clear();
			if(_TypeEnum != null) {
				float MaxWidth = 0; //Longueur virtuelle maximum de la liste pour l'affichage
				using(Graphics Canvas = CreateGraphics()) { //Graphics pour les mesures du texte
					//Doit être soumis à une valeur d'un des item afin d'exécution réussie. Changement d'items implique du temps.
					base.BeginUpdate(); //Opérations différées.
					try {
						List<ComboBoxFormatter> NoSort = new List<ComboBoxFormatter>();
						Array EnumValues = Enum.GetValues(_TypeEnum); //Récupère les valeurs de l'énumération
						foreach(object EnumValue in EnumValues) {
							string EnClair = TemplateObjet.EnumDescription.ReturnDescription(EnumValue); //Description->ClearName
							ComboBoxFormatter CBF = new ComboBoxFormatter(EnClair, EnumValue);
							NoSort.Add(CBF);
						}
						switch(_TypeTri) {
							case TypeTriEnum.Aucun:
								break;
							case TypeTriEnum.LibelleAsc:
								NoSort.Sort(new LibSorter(false));
								break;
							case TypeTriEnum.LibelleDesc:
								NoSort.Sort(new LibSorter(true));
								break;
							case TypeTriEnum.ValeurAsc:
								NoSort.Sort(new ValueSorter(false));
								break;
							case TypeTriEnum.ValeurDesc:
								NoSort.Sort(new ValueSorter(true));
								break;
							case TypeTriEnum.ValeurTextDesc:
								NoSort.Sort(new ValueTextSorter(true));
								break;
							case TypeTriEnum.ValeurTextAsc:
								NoSort.Sort(new ValueTextSorter(false));
								break;
							default:
								throw new NotImplementedException("Type de tri inconnnu !"); //Jamais !
						}
						foreach(ComboBoxFormatter CBF in NoSort) {
							// Keys are compared with boxed enum values, so a plain integer with
							// the same number does not match.
							if(Filters != null && !Filters.ContainsKey(CBF.Value))
								continue; //Skip it
							string EnClair = TemplateObjet.EnumDescription.ReturnDescription(CBF.Value); //Description->ClearName
							base.Items.Add(CBF);
							float Longueur = Canvas.MeasureString(EnClair, Font).Width; //Cadre pour mesurer la longueur du texte
							if(Longueur > MaxWidth)
								MaxWidth = Longueur; //99.9% => Premier élément
						}
					}
					finally {
						EndUpdate(); //Ou Invalidate
						Canvas.Dispose();
					}
				}
				// Same width rule as the map list: rounded widest text plus twice the scroll bar
				// width.
				DropDownWidth = ((int) Math.Ceiling(MaxWidth) + SystemInformation.VerticalScrollBarWidth * 2);
				//On fixe la largeur de la fenêtre, on tient compte de la scrollbar : *2 pour l'esthétique.
				if(base.Items.Count > 0)
					base.SelectedIndex = 0; //Premier par défaut
				else
					base.SelectedIndex = -1; //Aucun élément, donc pas de sélection donc -1 !
			}
		}

		/// <summary>
		/// Permet de filtrer les éléments de la liste d'après un tableau de valeur à inclure.
		/// </summary>
		public void Filter(params object[] Restrictions) {
			// Duplicate restriction values make Add throw ArgumentException, and a null one
			// ArgumentNullException; an empty list leaves the control empty.
			Dictionary<object, bool> NicePair = new Dictionary<object, bool>();
			foreach(object O in Restrictions)
				NicePair.Add(O, true);
			_ConstructEnum(NicePair);
		}

		/// <summary>
		/// Permet de filtrer les éléments de la liste d'après une collection de valeur à inclure.
		/// </summary>
		public void Filter(IEnumerable Restrictions) {
			Dictionary<object, bool> NicePair = new Dictionary<object, bool>();
			foreach(object O in Restrictions)
				NicePair.Add(O, true);
			_ConstructEnum(NicePair);
		}

		/// <summary>
		/// Permet de filtrer les éléments de la liste d'après un tableau de valeur à exclure.
		/// </summary>
		public void IFilter(params object[] Restrictions) {
			Dictionary<object, bool> NicePair = new Dictionary<object, bool>();
			// Needs Enumeration set first: with no type resolved Enum.GetValues throws
			// ArgumentNullException. Values not in the enumeration are ignored.
			Array EnumValues = Enum.GetValues(_TypeEnum); //Récupère les valeurs de l'énumération
			foreach(object EnumValue in EnumValues)
				NicePair.Add(EnumValue, true);
			foreach(object O in Restrictions)
				if(NicePair.ContainsKey(O))
					NicePair.Remove(O);
			_ConstructEnum(NicePair);
		}

		/// <summary>
		/// Permet de filtrer les éléments de la liste d'après une collection de valeur à exclure.
		/// </summary>
		public void IFilter(IEnumerable Restrictions) {
			Dictionary<object, bool> NicePair = new Dictionary<object, bool>();
			// Same precondition as the array overload; excluding every value leaves the list
			// empty.
			Array EnumValues = Enum.GetValues(_TypeEnum); //Récupère les valeurs de l'énumération
			foreach(object EnumValue in EnumValues)
				NicePair.Add(EnumValue, true);
			foreach(object O in Restrictions)
				if(NicePair.ContainsKey(O))
					NicePair.Remove(O);
			_ConstructEnum(NicePair);
		}

		/// <summary>
		/// Permet d'accéder à la valeur de l'élément actuellement sélectionné.
		/// </summary>
		public object SelectedItem {
			get {
				if(base.SelectedItem != null) //Il y a quelquechose
					return (base.SelectedItem as ComboBoxFormatter).Value; //Valeur désirée
				// Unlike the map list, there is no remembered value: with nothing selected this
				// returns null.
				return null;
			}
			set {
				// A value that matches no item, including null, leaves the current selection
				// unchanged.
				foreach(ComboBoxFormatter Element in base.Items) {//on recherche notre item enum dans la collection d'items de la combo
					if(Element.Value.Equals(value)) { //Cette valeur correspond à notre paire
						base.SelectedItem = Element; //On le sélectionne
						break; //Plus besoin de continuer
					}
				}
			}
		}

		private void AvComboBoxEnum_SelectedIndexChanged(object sender, EventArgs e) {
			object Val = this.SelectedItem;
			if(Val != null)
				vTooltip1.SetToolTip(this, TemplateObjet.EnumDescription.ReturnDescription(Val));
			else
				vTooltip1.SetToolTip(this, "");
		}
		#endregion

		#region Initialisation
		public AvComboBoxEnum() {
			InitializeComponent();
			this.SelectedIndexChanged += new EventHandler(AvComboBoxEnum_SelectedIndexChanged);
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
