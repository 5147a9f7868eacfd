using System;
using System.Windows.Forms;
using DesignProgress;
using RepGestionSQL;

namespace LienSGBDM
{
    /// <summary>
    /// Lien du poste avec la base et le service de réplication : the service the front end is
    /// linked to, the pool its contexts take their connections from, and the database work run
    /// in the background for a window.
    /// </summary>
    public static partial class SGBDM
    {
        /// <summary>
        /// Service de réplication du poste (address, web session, licence); null until linked.
        /// </summary>
        public static LienReplicateur Replicateur { get; set; }

        /// <summary>
        /// Pool des connexions à la base du poste; null until linked.
        /// </summary>
        public static SqlConnectionsPool ListeConnexions { get; set; }

        /// <summary>
        /// Runs Faire in the background on a front-end context of its own (disposed after), for
        /// the window Fenetre: the window's input is locked meanwhile, the progress window opens
        /// if the work lasts, and closing the window cancels it. Fin then runs on the main window's
        /// thread, only when Faire ended without error.
        /// </summary>
        public static Traitment Action(Form Fenetre, Action<ContexteFrontEnd> Faire, Action<Traitment> Fin = null)
        {
            return Action(Fenetre, Faire, Fin, null, true);
        }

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
