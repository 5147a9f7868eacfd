using System;
using System.Windows.Forms;
using DesignProgress;

namespace LienSGBDM
{
    public static partial class SGBDM
    {
        /// <summary>
        /// As Action(Fenetre, Faire, Fin); Erreur, when given, runs on the main window's thread
        /// instead of Fin when Faire failed, and DeactiveLesSaisie false leaves the window's input
        /// free meanwhile (the label print queue keeps its list usable).
        /// </summary>
        public static Traitment Action(Form Fenetre, Action<ContexteFrontEnd> Faire, Action<Traitment> Fin, Action<Traitment, Exception> Erreur, bool DeactiveLesSaisie)
        {
            var traitment = new Traitment { DeactiveLesSaisie = DeactiveLesSaisie };
            traitment.OnDo((source, stats) =>
            {
                using (var contexte = new ContexteFrontEnd(source))
                    Faire(contexte);
            });
            if (Fin != null)
                traitment.OnNoError(source => Fin(source));
            if (Erreur != null)
                traitment.OnEnd((Traitment source, Exception error, ref bool handled) =>
                {
                    if (error != null)
                    {
                        Erreur(source, error);
                        handled = true;
                    }
                });
            traitment.BeginExecute(Fenetre);
            return traitment;
        }
    }
}
