using System.Collections.Generic;
using NetworkLayer.Utilitaires;
using piu_Referencier.ExportationEDI;
using TemplateObjet;

namespace piu_Referencier.TacheCron
{
    /// <summary>
    /// Options of the task that exports EDI messages to a supplier: where the file goes (URL, or
    /// an e-mail), the sender and receiver identifications, the supplier, the kind of export,
    /// the date and the number of days back, the layout switches, and the codes the supplier
    /// gives each store and each brand.
    /// </summary>
    public class CronArgsExportEDI : SerializableXml<CronArgsExportEDI>
    {
        /// <summary>
        /// Codes d'un magasin chez le fournisseur; Actif: the store is exported.
        /// </summary>
        public class DonneParMagasin
        {
            public string No_Magasin = "";
            public bool Actif;
            public string Code = "";
            public string API = "";
            public string ZZZ = "";
            public string PQ = "";
            public string X47 = "";
        }

        /// <summary>
        /// Code d'une marque chez le fournisseur.
        /// </summary>
        public class DonneParMarque
        {
            public string No_Marque = "";
            public string Code = "";
        }

        public VNWURL URL = new VNWURL();
        public string EmailAddress = "";
        public string EmailSubject = "";
        public bool MessageEdi;
        public string IdentificationDeLEmetteur = "";
        public string IdentificationDuDestinataire = "";
        public string No_Fournisseur = "";
        public TypeExportEdit TypeExportEdit = TypeExportEdit.ReassortModeNouveau;
        public string Date = "";
        public int XJouDebut;
        public bool RetourAlaLigne;
        public bool OneInsert;
        public bool SansBuffer;
        public List<DonneParMagasin> Magasins = new List<DonneParMagasin>();
        public List<DonneParMarque> Marques = new List<DonneParMarque>();
    }
}
