/*
 * Declares a SOAP plugin entry that reports itself as directly launchable. Launch creates an
 * instance of the entry's type and gives it this entry plus an environment object. The environment
 * bundles the progress object, database connection, incoming message, rights, licence and calling
 * context, and the instance must implement IPluggable.
 */
using System.Data;
using IOLicence;
using LoadResources;
using TemplateObjet;

namespace PlugIns
{
    public class PluginSOAP : PluginEntry
    {
        public override bool IsDirectLaunchable()
        {
            return true;
        }

        /// <summary>
        /// Passes a one-element rights array holding the CSTRights default value, so NeededRights
        /// is never null for this entry.
        /// </summary>
        public PluginSOAP(string SOAPModuleName, System.Type SOAPObjectType) :
            base(SOAPModuleName, SOAPObjectType, new CSTRights[1])
        {
        }

        public class PluginSOAPEnvironment
        {
            public readonly ProgressTraitment Traitment;
            public readonly IDbConnection SqlConnection;
            public readonly string SOAPMessage;
            public readonly Rights Rights;
            public readonly IOLicence.IOLicence Licence;

            /// <summary>
            /// Manager du plugin qui a appelé la méthode SOAP.
            /// </summary>
            public readonly object Context;

            /// <summary>
            /// Valeurs à renseigner dans les balises à retour, encodage XML.
            /// </summary>
            public string NoReturns;

            public PluginSOAPEnvironment(ProgressTraitment Traitment, IDbConnection SqlConnection, string SOAPMessage, Rights Rights, IOLicence.IOLicence Licence, object Context)
            {
                this.Traitment = Traitment;
                this.SqlConnection = SqlConnection;
                this.SOAPMessage = SOAPMessage;
                this.Rights = Rights;
                this.Licence = Licence;
                this.Context = Context;
            }
        };

        /// <summary>
        /// Unlike the base Launch, this makes no licence or rights check and catches nothing; a
        /// non-IPluggable instance throws ArgumentException with a translated message.
        /// </summary>
        public void Launch(PluginSOAPEnvironment Args)
        {
            object o = CreatePluginObject();

            if (o is IPluggable)
                ((IPluggable)o).RunPlug(this, Args);
            else
                throw new System.ArgumentException(LoadPack.Translate("Le plugin n'est pas au format IPluggable : point d'entrée non trouvé !!"));
        }
    }
}
