/*
 * Runs one step for dif.sms at version 14.000 that does nothing unless _RepDaemon.IsBELLEVIO is
 * set. In that case it calls norteRo.Metier.Client.MetierMailing.GestionErreursSmsAsync with a
 * ContexteReplicateur built over _SqlConnection and the value 90, and blocks until that call ends.
 */
using System;
using System.Threading.Tasks;
using RepGestionBase;
using TemplateObjet;
using Parametre;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V14.V14_00
{
    class sms_14_00 : ConversionTable
    {
        protected override string Table => "dif.sms";
        protected override decimal Version => 14.000M;
        protected override bool DoTransaction() => true;
        public override bool DoDelayed() => true;

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            if (_RepDaemon.IsBELLEVIO)
            {
                try
                {
                    // The async work runs on the thread pool and the caller blocks in GetResult
                    // until it finishes. Any exception is caught by the empty catch below, so
                    // Conversion returns normally whether or not the call succeeds.
                    Task.Run(async () =>
                    {
                        // The context combines the progress handle, a fresh environment and the
                        // shared _SqlConnection. The using block disposes it once the awaited call
                        // completes.
                        using (ContexteReplicateur ctx = new ContexteReplicateur(ConversionTraitment,_RepDaemon.CreateEnvironment(), _SqlConnection))
                        {
                            await norteRo.Metier.Client.MetierMailing.GestionErreursSmsAsync(ctx, 90);
                        }
                    }).ConfigureAwait(false).GetAwaiter().GetResult();
                }
                catch { }
            }
        }
    }
}
