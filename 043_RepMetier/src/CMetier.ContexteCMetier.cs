/*
 * Execution context shared by a business object and its class tables: NewMetier with a parent
 * table takes that table's context reference, so both see the same plugin and magic-number
 * dictionaries.
 */
using System.Collections.Generic;
using RepCommon;
using RepGestionSQL;
using TemplateObjet;

namespace RepMetier
{
    public abstract partial class CMetier : IMetier
    {
        public class ContexteCMetier
        {
            /// <summary>
            /// Keyed first by plugin alias, then by plugin type name.
            /// </summary>
            internal readonly System.Collections.Generic.Dictionary<string, Dictionary<string, PluginMetier>> PluginMetiers =
                new System.Collections.Generic.Dictionary<string, Dictionary<string, PluginMetier>>();

            public System.Collections.Generic.Dictionary<long, TClassTable> DicMagic =
                new System.Collections.Generic.Dictionary<long, TClassTable>();

            /// <summary>
            /// An unknown magic value gives null, not an exception.
            /// </summary>
            public TClassTable GetClassTable(RepGestionBase.Replication.MagicNumber MagicNumber)
            {
                if (DicMagic.ContainsKey(MagicNumber.Magic))
                {
                    return DicMagic[MagicNumber.Magic];
                }

                return null;
            }
        }
    }
}
