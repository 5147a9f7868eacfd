using System;
using System.Globalization;
using RepGestionBase.Replication;

namespace RepMetier.Lecteur
{
    /// <summary>
    /// Donnée d'un champ d'un enregistrement : its value, the value read from the base (Lecture),
    /// and, while the number it waits for is not given, the magic field that stands for it. Two
    /// records that share a field (a child's key and its parent's) hold the same ChampDonnee.
    /// </summary>
    public class ChampDonnee
    {
        private object _Valeur;
        private bool _Modification;

        /// <summary>
        /// Valeur lue, without changing the value (see Lecture)
        /// </summary>
        internal object _Lecture;

        /// <summary>
        /// Champ magique du numéro que le champ attend
        /// </summary>
        internal MagicField _MagicField;

        /// <summary>
        /// Structure du champ ; null for a field added by the object that is not a column
        /// </summary>
        internal readonly TClassChampStruct _Struct;

        public ChampDonnee()
        {
        }

        internal ChampDonnee(TClassChampStruct Struct)
        {
            _Struct = Struct;
        }

        public object Valeur
        {
            get { return _Valeur; }
            set { _Valeur = value is DBNull ? null : value; }
        }

        /// <summary>
        /// Valeur lue : setting it sets the value too, so the field counts as not changed.
        /// </summary>
        public object Lecture
        {
            get { return _Lecture; }
            set
            {
                Valeur = value;
                _Lecture = Valeur;
                _Modification = false;
            }
        }

        /// <summary>
        /// True when the value is not the one read, or the change was forced (SetModification).
        /// </summary>
        public bool IsModification()
        {
            return _Modification || !Equals(_Valeur, _Lecture);
        }

        /// <summary>
        /// For a new record (New), any value is to write, and so is a number that another new
        /// record will give (a magic field).
        /// </summary>
        public bool IsModification(bool New)
        {
            if (New)
                return _Valeur != null || _MagicField != null || _Modification;
            return IsModification();
        }

        /// <summary>
        /// Force l'écriture du champ
        /// </summary>
        public void SetModification()
        {
            _Modification = true;
        }

        /// <summary>
        /// La valeur devient la valeur lue
        /// </summary>
        public void SetLecture()
        {
            _Lecture = _Valeur;
            _Modification = false;
        }

        /// <summary>
        /// Valeur du champ d'après son texte (a number the replication gave): a number for a
        /// numeric column, the text otherwise.
        /// </summary>
        internal void SetTexte(string Texte)
        {
            switch (_Struct?.Type)
            {
                case TClassChampStruct.TypeDeChamps.Reference:
                case null when _Valeur == null || _Valeur is long:
                    long number;
                    Valeur = long.TryParse(Texte, NumberStyles.Integer, CultureInfo.InvariantCulture, out number) ? (object)number : Texte;
                    break;
                case TClassChampStruct.TypeDeChamps.Int32:
                    Valeur = int.Parse(Texte, CultureInfo.InvariantCulture);
                    break;
                case TClassChampStruct.TypeDeChamps.Int16:
                    Valeur = short.Parse(Texte, CultureInfo.InvariantCulture);
                    break;
                case TClassChampStruct.TypeDeChamps.Decimal:
                    Valeur = decimal.Parse(Texte, CultureInfo.InvariantCulture);
                    break;
                default:
                    Valeur = Texte;
                    break;
            }
        }

        public override string ToString()
        {
            return Convert.ToString(_Valeur, CultureInfo.InvariantCulture);
        }
    }
}
