using System.Collections.Generic;
using RepMetier.Lecteur;

namespace RepMetier
{
    /// <summary>
    /// Données d'un enregistrement, by field name: one ChampDonnee for each column of its table,
    /// plus the fields the object adds. _ExistBase is true once the record is in the base (read or
    /// saved); _NotWrite keeps its fields from being written (SetNotCreation).
    /// </summary>
    public class TableDonnee : Dictionary<string, ChampDonnee>
    {
        internal bool _ExistBase;
        internal bool _NotWrite;

        public TableDonnee(Comportement Comportement)
        {
            foreach (TClassChampStruct champ in Comportement._ChampsStructure.Values)
                Add(champ.Champ, new ChampDonnee(champ));
        }
    }
}
