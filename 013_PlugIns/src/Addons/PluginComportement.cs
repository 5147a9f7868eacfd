using System;


using IOLicence;
using LoadResources;

namespace PlugIns.Addons
{
    public class PluginComportement :PluginEntry
    {
        /// <summary>
        /// Contexte de lancement du plugin de comportement
        /// </summary>
        public class PluginComportementEnvironment
        {
            /// <summary>
            /// Caller-supplied arguments, kept as given.
            /// </summary>
            public readonly object[] Context;

            /// <summary> retourne des valeurs d'utilisation optionnelles.
            /// Doit initialisé par l'appelant... mais ne doit pas être modifié par l'appelé</summary>
            public string NoReturns;

            public PluginComportementEnvironment(params object[] Context)
            {
                this.Context = Context;
            }

        }

        public PluginComportement(string ComportementName, Type ComportementObjectType)
            :base(ComportementName, ComportementObjectType, new CSTRights[1])
        { }


        /// <summary>
        /// Behaviour entries cannot be launched directly; they run only through Launch.
        /// </summary>
        public override bool IsDirectLaunchable()
        {
            return false;
        }

        /// <summary>
        /// Each call creates a new plugin object. A type that does not implement IPluggable throws
        /// ArgumentException.
        /// </summary>
        public void Launch(PluginComportementEnvironment Args)
        {
            object plug = this.CreatePluginObject();
            if ((plug as IPluggable) == null)
                throw new ArgumentException(LoadResources.LoadPack.Translate("Le plugin n'est pas au format IPluggable : point d'entrée non trouvé !!"));
            (plug as IPluggable).RunPlug(this, Args);
        }
    }
}
