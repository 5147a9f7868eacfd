using System;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Champ dont la valeur est déjà sous la forme texte que la base lit (nombre, date, tableau).
    /// </summary>
    [Serializable]
    public class NumField : Field
    {
        public NumField()
        {
        }

        public NumField(string Champ, string Value)
            : base(Champ, Value)
        {
        }
    }
}
