using piu_Referencier.TacheCron;

namespace norteRo.Classes.ExportationEDI
{
    /// <summary>
    /// Ligne marque de l'export EDI: a brand of the supplier and its code at the supplier
    /// (Marque), which the task's options keep.
    /// </summary>
    public class RefMarques
    {
        public string No_Marque = "";
        public string Nom = "";
        public CronArgsExportEDI.DonneParMarque Marque = new CronArgsExportEDI.DonneParMarque();
    }
}
