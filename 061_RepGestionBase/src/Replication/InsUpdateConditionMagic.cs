/*
 * Adds no behaviour of its own: every constructor hands the table, the written fields, the
 * condition text and, where given, the condition fields and the stop-on-error flag straight to
 * InstructionUpdateWithCondition, so execution and serialization are those of the base type.
 */
using System;
using System.Collections.Generic;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Mise à jour sous condition dont des champs sont des numéros magiques.
    /// </summary>
    [Serializable]
    public class InsUpdateConditionMagic : InstructionUpdateWithCondition
    {
        /// <summary>
        /// Parameterless constructor needed by XML serialization, which creates the object first
        /// and then fills its members.
        /// </summary>
        public InsUpdateConditionMagic()
        {
        }

        public InsUpdateConditionMagic(string Table, IEnumerable<Field> Fields, string Condition)
            : base(Table, Fields, Condition)
        {
        }

        public InsUpdateConditionMagic(string Table, IEnumerable<Field> Fields, string Condition, params Field[] ConditionFields)
            : base(Table, Fields, Condition, ConditionFields)
        {
        }

        public InsUpdateConditionMagic(string Table, IEnumerable<Field> Fields, string Condition, Field[] ConditionFields, bool ErreurStop)
            : base(Table, Fields, Condition, ConditionFields, ErreurStop)
        {
        }
    }
}
