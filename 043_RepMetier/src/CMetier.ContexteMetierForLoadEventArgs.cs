/*
 * Event data for the before-load and after-load events: the where list and the read context belong
 * to one Load call, so handlers can read or change them before and after the tables are read.
 */
using RepCommon;
using RepGestionSQL;
using TemplateObjet;

namespace RepMetier
{
    public abstract partial class CMetier : IMetier
    {
        public class ContexteMetierForLoadEventArgs : ContexteMetierEventArgs
        {
            public readonly System.Collections.Generic.List<ChampWhere> ChampWheres;
            public readonly ContexteDeLecture ContexteDeLecture;

            private System.Collections.Generic.Dictionary<string, ChampWhere> _DicWhere;

            public ContexteMetierForLoadEventArgs(RepGestionBase.ContexteMetier ContexteMetier, CMetier Metier,
                System.Collections.Generic.List<ChampWhere> ChampWheres,
                ContexteDeLecture ContexteDeLecture) : base(ContexteMetier, Metier)
            {
                this.ChampWheres = ChampWheres;
                this.ContexteDeLecture = ContexteDeLecture;
            }

            /// <summary>
            /// The alias dictionary is built from ChampWheres on the first call only and reused
            /// afterwards. An alias with no where entry gives an empty string, so callers can
            /// append the result without a null check.
            /// </summary>
            public string ReturnCondition(string Alias)
            {
                if (_DicWhere == null)
                {
                    _DicWhere = ChampWhere.DicChampWhere(ChampWheres);
                }

                if (_DicWhere.ContainsKey(Alias))
                {
                    return _DicWhere[Alias].Condition;
                }

                return "";
            }
        }
    }
}
