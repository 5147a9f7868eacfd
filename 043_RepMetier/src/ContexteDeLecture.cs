using System;
using System.Collections.Generic;
using System.Data;

namespace RepMetier
{
    /// <summary>
    /// État d'une lecture d'objet métier : the records read by table and number (a row read twice
    /// shares its data), the records that own lists (InfoLectures, read by one query per list),
    /// and the positions of the columns of the reader being read.
    /// </summary>
    public class ContexteDeLecture
    {
        /// <summary>
        /// Données d'une lecture, given to the records read
        /// </summary>
        public class ContexteDeLectureEventArgs : EventArgs
        {
            public readonly ContexteDeLecture ContexteDeLecture;

            public ContexteDeLectureEventArgs(ContexteDeLecture ContexteDeLecture)
            {
                this.ContexteDeLecture = ContexteDeLecture;
            }
        }

        private IDataReader _OrdinalReader;
        private readonly Dictionary<string, int> _Ordinals = new Dictionary<string, int>();

        /// <summary>
        /// Enregistrements lus, by table and number
        /// </summary>
        public readonly Dictionary<string, Dictionary<long, TClassTable>> DicClassTable = new Dictionary<string, Dictionary<long, TClassTable>>();

        public readonly InfoLectures InfoLectures = new InfoLectures();

        /// <summary>
        /// Signalé par les objets qui suivent leur lecture (OnEvContexteDeLecture)
        /// </summary>
        public event EventHandler EvContexteDeLecture;

        public void OnEvContexteDeLecture()
        {
            EvContexteDeLecture?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Commence une lecture : what an earlier one read is forgotten.
        /// </summary>
        public void InitRead()
        {
            DicClassTable.Clear();
            InfoLectures.Clear();
            _OrdinalReader = null;
            _Ordinals.Clear();
        }

        internal int GetOrdinal(IDataReader DataReader, string Colonne)
        {
            if (!ReferenceEquals(DataReader, _OrdinalReader))
            {
                _OrdinalReader = DataReader;
                _Ordinals.Clear();
            }
            int ordinal;
            if (!_Ordinals.TryGetValue(Colonne, out ordinal))
            {
                ordinal = DataReader.GetOrdinal(Colonne);
                _Ordinals.Add(Colonne, ordinal);
            }
            return ordinal;
        }
    }
}
