using Listes;

namespace Referencier2020.Objects
{
    /// <summary>
    /// Editeur des options dont la valeur se choisit dans une liste (SBB_Enum, Pays, Langue,
    /// Departement, AlenaGroupe, RegleArrondis): it holds the value as it is and knows the
    /// supplier setting being edited (No_Param_Referencier), whose lists it belongs to.
    /// </summary>
    public class SBouton : ControlSaisie
    {
        private object _Donnee;

        public SBouton() : base(typeof(object))
        {
            ReadOnly = true;
        }

        /// <summary>
        /// Number of the supplier setting being edited; null for a new one.
        /// </summary>
        public string No_Param_Referencier { get; set; }

        public override object Donnee
        {
            get { return _Donnee; }
            set { _Donnee = value; }
        }
    }
}
