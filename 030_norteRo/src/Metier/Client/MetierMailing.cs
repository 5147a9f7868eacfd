using System;
using System.Collections.Generic;
using Filters;
using RepGestionBase;
using RepGestionBase.Replication;
using RepMetier;
using TemplateObjet;
using TemplateObjet.ParamsControl;

namespace norteRo.Metier.Client
{
    /// <summary>
    /// Mailing (table mailing): a campaign sent to customers on a date (date_exp), how it is sent
    /// and which customers it aims at (params, as XML), and once closed (date_clo) its figures:
    /// customers read, selected and come back, families selected, articles and turnover. Its
    /// customers are the rows of mailingmembre. Saved through the replication.
    /// </summary>
    public class MetierMailing : CMetier
    {
        /// <summary>
        /// Moyen d'envoi ; the first, the default, is the letter.
        /// </summary>
        public enum TypeEnvoi
        {
            Courrier = 0,
            Mail = 1,
            SMS = 2,
        }

        /// <summary>
        /// Filtre de clients du mailing : the customers it takes (Inclus) or leaves, as the XML
        /// of the filter's choices (FilterComponent.XMLFilter).
        /// </summary>
        public class Filtre
        {
            public bool Inclus;
            public string XmlFilter = "";
        }

        /// <summary>
        /// Paramètres du mailing (mailing.params)
        /// </summary>
        public class MailingParams : SerializableXml<MailingParams>
        {
            public TypeEnvoi[] Methods = new TypeEnvoi[0];
            public List<Filtre> Filtres = new List<Filtre>();
        }

        private TClassTable _Mailing;
        private MailingParams _Params;

        protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
        {
            _Params = null;
            _Mailing = new TClassTable(Parent, new TRefTable("mailing") { TypeRW = TypeRW.Read }, ContexteCMetier);
            EvMiseAjourVariable -= EcrireParams;
            EvMiseAjourVariable += EcrireParams;
            return new[] { _Mailing };
        }

        public override List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            return new List<int>();
        }

        /// <summary>
        /// Les paramètres lus, written back to the mailing when it is saved.
        /// </summary>
        public MailingParams GetMailingParams()
        {
            if (_Params == null)
            {
                string xml = (string)_Mailing["params"];
                _Params = string.IsNullOrEmpty(xml) ? new MailingParams() : SerializableXml<MailingParams>.LoadFromXML(xml) ?? new MailingParams();
            }
            return _Params;
        }

        private void EcrireParams(object sender, EventArgs e)
        {
            if (_Params != null)
            {
                _Mailing["params"] = _Params.ToXml();
            }
        }

        public void SetMailingLibelle(string Libelle)
        {
            _Mailing["libelle"] = Libelle.Trim().ToLower();
        }

        public void SetMailingDateExp(DateTime DateExp)
        {
            _Mailing["date_exp"] = DateExp;
        }

        /// <summary>
        /// Reprend un mailing clos avec ses chiffres : closing date, customers read, selected and
        /// come back, families selected, articles sold and turnover.
        /// </summary>
        public void Conversion(DateTime? DateClo, int NbLus, int NbSel, int NbRet, int NbFamSel, int NbArticle, decimal CA)
        {
            _Mailing["date_clo"] = DateClo;
            _Mailing["n_cl_lus"] = NbLus;
            _Mailing["n_cl_sel"] = NbSel;
            _Mailing["n_cl_ret"] = NbRet;
            _Mailing["n_fam_sel"] = NbFamSel;
            _Mailing["n_article"] = NbArticle;
            _Mailing["ca"] = CA;
        }

        /// <summary>
        /// Vise (Inclus) ou écarte les clients que ce filtre laisse passer.
        /// </summary>
        public void AddFilters(bool Inclus, FilterComponent Filter, IParamsValues UserParams)
        {
            GetMailingParams().Filtres.Add(new Filtre { Inclus = Inclus, XmlFilter = Filter.XMLFilter });
        }

        /// <summary>
        /// Compte les clients revenus de chaque mailing encore ouvert (date_clo empty; all of
        /// them with Tous): those of its customers whose return date (dateretourmailing, their
        /// first purchase) is on or after the day it was sent. The counts that change are saved
        /// through the replication.
        /// </summary>
        public static void AutoRetour(ContexteMetier Contexte, bool Tous)
        {
            var instructions = new Instructions();
            Contexte.SqlForEach("SELECT no_mailing, n FROM (SELECT m.no_mailing, m.n_cl_ret," +
                " (SELECT count(*) FROM mailingmembre AS mm WHERE mm.no_mailing = m.no_mailing AND dateretourmailing(mm.no_membre, m.no_mailing) >= m.date_exp) AS n" +
                " FROM mailing AS m WHERE m.quarantaine = 0 AND ({0} OR m.date_clo IS NULL)) AS t WHERE n IS DISTINCT FROM n_cl_ret", r =>
            {
                instructions.Add(new InsUpdateMagic("mailing", new NumField("n_cl_ret", Convert.ToInt64(r.GetValue(1)).ToString()), r.GetInt64(0)));
            }, Tous);
            if (instructions.Count > 0)
            {
                Contexte.SendToReplicateur(instructions, RepCommon.Constantes.RepPriorities.daemon, RepCommon.Constantes.JobTypes.RDM);
            }
        }
    }
}
