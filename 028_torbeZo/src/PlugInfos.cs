using LoadResources;
using PlugIns;
using TemplateObjet;
using TemplateObjet.ParamsControl;

namespace torbeZo
{
    /// <summary>
    /// Déclare les paramètres des clients que MetierClient lit typés (the values a new customer
    /// takes): without the declaration they read as no value. It has no entries.
    /// </summary>
    public class PlugInfos : Plugin
    {
        protected override string GetName()
        {
            return "torbeZo-Clients";
        }

        protected override PluginEntry[] GetEntries()
        {
            return new PluginEntry[0];
        }

        public override void SetParamsList(ParamsSet Params)
        {
            base.SetParamsList(Params);
            Params.AddParam(new Param("Clients", "IdentDefaut", LoadPack.Translate("Civilité par défaut"), ParamType.String, "", ParamLocation.RepMagasin, ""));
            Params.AddParam(new Param("Clients", "SexeDefaut", LoadPack.Translate("Sexe par défaut"), ParamType.Enum, Sexe.Homme, ParamLocation.RepMagasin, ""));
            Params.AddParam(new Param("Clients", "TypeCompteDefaut", LoadPack.Translate("Type de compte par défaut"), ParamType.Enum, TypeCompte.Unique, ParamLocation.RepMagasin, ""));
        }
    }
}
