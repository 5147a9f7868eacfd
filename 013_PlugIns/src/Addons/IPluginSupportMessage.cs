/*
 * Declares one method that returns an object for a given PluginMessage.
 */
using TemplateObjet;

namespace PlugIns.Addons
{
    public interface IPluginSupportMessage
    {
		object GetPluginParentMessage(ProgressTraitment Traitment, object Source, PluginMessage Message, object Context);
    }
}
