using System;

namespace Parametre
{
    /// <summary>
    /// Gestion des paramètres pour chaque session.
    /// </summary>
    public class Params
    {
        public const string UserLocal = "localuser-none";

        // true si la class fonctionne dans l'éditeur de visual studio
        static bool _DesignMode = true;
        static bool _Calcul = false;
        public static bool DesignMode
        {
            get
            {
                // Evaluated once and cached; later calls return the first result even if a
                // debugger attaches afterwards.
                if (!_Calcul)
                {
                    // Design mode is true only inside the Visual Studio process (devenv) without
                    // an attached debugger, which distinguishes the designer from debugging.
                    if (System.Diagnostics.Process.GetCurrentProcess().ProcessName == "devenv" && !System.Diagnostics.Debugger.IsAttached)
                        _DesignMode = true;
                    else
                        _DesignMode = false;
                    _Calcul = true;
                }
                return _DesignMode;
            }
        }

        /// <summary>
        /// The object referencing all <see cref="TemplateObjet.ParamsControl.ParamsSet"/> for the app
        /// </summary>
        public static readonly TemplateObjet.ParamsControl.ParamsSet Set = new global::TemplateObjet.ParamsControl.ParamsSet(null);

        public static event EventHandler ModificationTheme = null;

        public static void AppliquerTheme()
        {
            // Raised with a new object as sender; nothing happens when there are no subscribers.
            if (ModificationTheme != null)     // événement géré (théoriquement)
                ModificationTheme(new object(), EventArgs.Empty);    // on génère l'événement sinon
        }

        public static int NombreRecent = 5;

        public static int Distance = 4;
    }
}
