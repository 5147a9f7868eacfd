using System;
using System.Collections.Generic;
using System.Linq;
using RepGestionBase.Replication;

namespace RepGestionBase
{
    /// <summary>
    /// Une ligne modifiée, telle que le déclencheur de sa table l'a notifiée : la table, le genre
    /// de modification, les valeurs de la ligne (après modification ; avant, pour une
    /// suppression) et, pour une modification, les champs qui ont changé.
    /// </summary>
    public class TriggerModification
    {
        readonly List<KeyValuePair<string, string>> _Row;
        readonly string[] _Changed;
        Instruction _BaseInstruction;

        public string Table { get; private set; }

        public Modification TypeModification { get; private set; }

        /// <summary>
        /// Numéro de la ligne (son champ no_&lt;table&gt;), ou null.
        /// </summary>
        public string NoInterne
        {
            get { return GetField("no_" + Table); }
        }

        /// <param name="row">Les champs de la ligne, dans l'ordre de la table, avec leur valeur en
        /// texte (null : NULL) ; une valeur trop longue pour la notification est absente.</param>
        /// <param name="changed">Les champs changés par une modification.</param>
        internal TriggerModification(string table, Modification typeModification, IEnumerable<KeyValuePair<string, string>> row, IEnumerable<string> changed)
        {
            Table = table;
            TypeModification = typeModification;
            _Row = row?.ToList() ?? new List<KeyValuePair<string, string>>();
            _Changed = changed?.ToArray() ?? new string[0];
        }

        /// <summary>
        /// Valeur (texte) d'un champ de la ligne ; null s'il est NULL ou n'a pas été notifié.
        /// </summary>
        public string GetField(string name)
        {
            foreach (var field in _Row)
                if (string.Equals(field.Key, name, StringComparison.OrdinalIgnoreCase))
                    return field.Value;
            return null;
        }

        /// <summary>
        /// L'instruction de réplication qui ferait cette modification : une insertion de la ligne,
        /// une mise à jour des champs changés (UField) ou une suppression, sur son numéro.
        /// </summary>
        public Instruction BaseInstruction
        {
            get
            {
                if (_BaseInstruction == null)
                {
                    switch (TypeModification)
                    {
                        case Modification.INSERT:
                            _BaseInstruction = new InstructionInsert(Table, _Row.Select(f => new Field(f.Key, f.Value)));
                            break;
                        case Modification.UPDATE:
                            _BaseInstruction = new InstructionUpdate(Table,
                                _Changed.Select(c => (Field)new UField(c, GetField(c), "")), NoInterne);
                            break;
                        case Modification.DELETE:
                            _BaseInstruction = new InstructionDelete(Table, NoInterne);
                            break;
                    }
                }
                return _BaseInstruction;
            }
        }

        public override string ToString()
        {
            return TypeModification + " " + Table + (NoInterne != null ? " " + NoInterne : "");
        }
    }
}
