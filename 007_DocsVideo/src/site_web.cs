/*
 * Adds a plugin named by GetName with three menu entries under one translated parent menu. Each
 * entry is bound by type to a small IPluggable class. When RunPlug is called, that class opens a
 * fixed web address with Process.Start and then raises EvPlugIn.
 */
using System;
using System.Diagnostics;

using PlugIns;
using TemplateObjet.ParamsControl;
using LoadResources;
using IOLicence;

namespace DocsVideo
{
    class WebZalvaren : IPluggable
    {
        public event EventHandler EvPlugIn;
        public void RunPlug(PluginEntry Options, object Param)
        {
            // EvPlugIn is raised only after Process.Start returns, so an exception here skips the
            // event.
            Process.Start("http://www.vendor.example");
            // The null check avoids a NullReferenceException when no handler has subscribed.
            if (EvPlugIn != null) EvPlugIn(this, EventArgs.Empty);
        }
    }

    class WebWiki : IPluggable
    {
        public event EventHandler EvPlugIn;
        public void RunPlug(PluginEntry Options, object Param)
        {
            Process.Start("http://docs.vendor.example/doc");
            if (EvPlugIn != null) EvPlugIn(this, EventArgs.Empty);
        }
    }

    class WebVideo : IPluggable
    {
        public event EventHandler EvPlugIn;
        public void RunPlug(PluginEntry Options, object Param)
        {
            Process.Start("https://www.youtube.com/playlist?list=FLpAbFVSoGFD4J9vzyYdLMbg");
            if (EvPlugIn != null) EvPlugIn(this, EventArgs.Empty);
        }
    }

    public class PlugInfos : Plugin
    {
        protected override string GetName()
        {
            return "Aide";
        }

        public override void SetParamsList(ParamsSet Params)
        {
            base.SetParamsList(Params);
        }

        protected override PluginEntry[] GetEntries()
        {

            // Every entry's path starts with this translated label and a "|", so all three titles
            // share the same parent.
            string MenuPath = LoadPack.Translate("&?") + "|";


            // Each entry passes empty first and third strings, its handler type, and a one-element
            // CSTRights array holding that type's default value.
            return new PluginEntry[] {    
                 new PluginMenuEntry("",MenuPath+LoadPack.Translate("&Zalvaren-info.fr"),"",typeof(WebZalvaren),new CSTRights[1]),
                 new PluginMenuEntry("",MenuPath+LoadPack.Translate("&Espace d'informations sur Polaris"),"",typeof(WebWiki),new CSTRights[1]),
                 new PluginMenuEntry("",MenuPath+LoadPack.Translate("&Aide vidéo"),"",typeof(WebVideo),new CSTRights[1])
             };
        }
        protected override int GetPriority()
        {
            return 10001;
        }
    }
}
