/*
 * Targets table dif.sms at version 5.002, with both the transaction and delayed flags returning
 * true. It does work only on a TLR daemon: it wraps the progress tracker, a newly created
 * environment and the shared SQL connection in a replication context and passes it to the mailing
 * auto-return routine.
 */
#region Reference

using System;
using System.IO.Compression;

using RepDaemon.Utilitaires;

using RepGestionBase;

using RepGestionSQL;

using norteRo;

using RepMetier;



using TemplateObjet;
#endregion

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class sms_5_00 : ConversionTable
    {
        protected override string Table
        {
            get { return @"dif.sms"; }
        }

        protected override decimal Version
        {
            get { return 5.002M; }
        }

        protected override bool DoTransaction()
        {
            return true;
        }

        public override bool DoDelayed()
        {
            return true;
        }


        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            // Progress counts one unit even when the TLR branch is skipped.
            Progress.Todo = 1;

            if (_RepDaemon.IsTLR)
            {
                RepGestionBase.ContexteReplicateur ParamRedirect = new RepGestionBase.ContexteReplicateur(ConversionTraitment, _RepDaemon.CreateEnvironment(), _SqlConnection);

                try
                {
                    // Exceptions from this call are discarded, so the conversion still finishes.
                    norteRo.Metier.Client.MetierMailing.AutoRetour(ParamRedirect, true);
                }
                catch { }
            }
        } 
    }
}
