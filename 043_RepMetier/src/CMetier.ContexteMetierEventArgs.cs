/*
 * Adds the business context in use to the business object that MetierEventArgs carries.
 */
namespace RepMetier
{
    public abstract partial class CMetier : IMetier
    {
        public class ContexteMetierEventArgs : MetierEventArgs
        {
            public readonly RepGestionBase.ContexteMetier ContexteMetier;

            public ContexteMetierEventArgs(RepGestionBase.ContexteMetier ContexteMetier, CMetier Metier) : base(Metier)
            {
                this.ContexteMetier = ContexteMetier;
            }
        }
    }
}
