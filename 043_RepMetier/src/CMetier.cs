/*
 * CheckDataEventArgs carries one error number from CheckData; when each handler call sets
 * ForceValidation, CheckData succeeds despite errors. MetierEventArgs carries the business object
 * that raised the event.
 */
using System;

namespace RepMetier
{
    public abstract partial class CMetier : IMetier
    {
        public class CheckDataEventArgs : EventArgs
        {
            public int Erreur;

            public bool ForceValidation;
            
            public CheckDataEventArgs()
            {}

            public CheckDataEventArgs(int Erreur)
            {
                this.Erreur = Erreur;
            }
        }
        
        public class MetierEventArgs : EventArgs
        {
            public readonly CMetier Metier;

            public MetierEventArgs(CMetier Metier)
            {
                this.Metier = Metier;
            }

        }
    }
}
