using System.Collections.Generic;
using NetworkLayer.Utilitaires;
using TemplateObjet;

namespace piu_Splio
{
    /// <summary>
    /// Options of the synchronisation task through the mailing service's API: the service
    /// (DSN, universe, key), where the files go (URL, mail address and subject) and come from
    /// (URL2), the stores, the store of each brand, the payment codes of gift cards and cheques,
    /// and how the files are read.
    /// </summary>
    public class CronArgsSplioAPI : SerializableXml<CronArgsSplioAPI>
    {
        public string DSN = "";
        public string Univers = "";
        public string CleAPI = "";
        public VNWURL URL = new VNWURL();
        public VNWURL URL2 = new VNWURL();
        public string EmailAddress = "";
        public string EmailSubject = "";
        public List<string> ListMagasin = new List<string>();
        public string no_magasin_ccv = "";
        public string no_magasin_rkr = "";
        public string no_magasin_rdh = "";
        public string no_magasin_max = "";
        public string no_magasin_mus = "";
        public string carte_cado_web = "";
        public string chq_cad = "";
        public bool MiseANiveauClient;
        public bool JSONvsCSV;
        public bool test;
        public bool NonReTelechargement;
        public bool DeleteServeur;
    }
}
