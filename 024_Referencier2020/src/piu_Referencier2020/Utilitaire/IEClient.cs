using logger;
using TemplateObjet.API;

namespace piu_Referencier2020.Utilitaire
{
    /// <summary>
    /// Client d'une importation: the supplier setting's name, and the journal the extractors
    /// write in and the screen shows at the end.
    /// </summary>
    public class IEClient
    {
        public readonly string Nom;
        public readonly ULog Log;

        public IEClient(string Nom)
        {
            this.Nom = Nom ?? "";
            Log = ULog.AppLog.CreateLogOperation("Importation " + this.Nom);
        }

        public ULogInfo GetULogInfo()
        {
            return new ULogInfo(Log);
        }
    }
}
