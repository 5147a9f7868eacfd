using piu_Referencier.TacheCron;

namespace norteRo.Classes.ExportationEDI
{
    /// <summary>
    /// Ligne magasin de l'export EDI: the store as the cache shows it, and its codes at the
    /// supplier (Magasin), which the task's options keep.
    /// </summary>
    public class RefMagasins
    {
        public string No_Magasin = "";
        public int Code_Magasin;
        public string Nom = "";
        public string Ville = "";
        public string Societe = "";
        public CronArgsExportEDI.DonneParMagasin Magasin = new CronArgsExportEDI.DonneParMagasin();
    }
}
