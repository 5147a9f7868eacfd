using System;
using System.Collections.Generic;
using System.Data.Common;
using LienSGBDM;
using RepGestionSQL;
using TemplateObjet;

namespace Echeancier
{
    /// <summary>
    /// A supplier document (reception or order) that a payment schedule pays: its supplier,
    /// store, company, amounts, and the schedule it is already linked to.
    /// </summary>
    public abstract class ManageBon
    {
        public string NoBon { get; protected set; } = "";
        public string NoFournisseur { get; protected set; } = "";
        public string NoPaysFournisseur { get; protected set; } = "";
        public string NoMagasin { get; protected set; } = "";
        public string NoSociete { get; protected set; } = "";
        public decimal Montant { get; protected set; }
        public decimal MontantTTC { get; protected set; }
        public decimal Frais { get; protected set; }

        /// <summary>
        /// Schedule the document is linked to ("" when none).
        /// </summary>
        public string NoEcheancier { get; protected set; } = "";

        /// <summary>
        /// The document is free, or already linked to the given schedule.
        /// </summary>
        public bool AmIAvailable(string noEcheancier)
        {
            return NoEcheancier == "" || NoEcheancier == (noEcheancier ?? "");
        }

        private static string Text(DbDataReader reader, string column)
        {
            int i = reader.GetOrdinal(column);
            return reader.IsDBNull(i) ? "" : Convert.ToString(reader.GetValue(i));
        }

        private static decimal Number(DbDataReader reader, string column)
        {
            int i = reader.GetOrdinal(column);
            return reader.IsDBNull(i) ? 0 : Convert.ToDecimal(reader.GetValue(i));
        }

        /// <summary>
        /// Reads the documents of the query (columns b_no, b_fournisseur, b_pays, b_magasin,
        /// b_societe, b_montant, b_ttc, b_frais, b_entech), keyed by number.
        /// </summary>
        protected static Dictionary<string, T> Read<T>(ProgressTraitment Source, string query) where T : ManageBon, new()
        {
            var res = new Dictionary<string, T>();
            SQLDirectReader reader = new SQLDirectReader(SGBDM.ListeConnexions, query);
            reader.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult)
            {
                DbDataReader r = SqlDataResult.DataReader;
                while (r.Read())
                {
                    Reader.CancelCheck();
                    T bon = new T();
                    bon.NoBon = Text(r, "b_no");
                    bon.NoFournisseur = Text(r, "b_fournisseur");
                    bon.NoPaysFournisseur = Text(r, "b_pays");
                    bon.NoMagasin = Text(r, "b_magasin");
                    bon.NoSociete = Text(r, "b_societe");
                    bon.Montant = Number(r, "b_montant");
                    bon.MontantTTC = Number(r, "b_ttc");
                    bon.Frais = Number(r, "b_frais");
                    bon.NoEcheancier = Text(r, "b_entech");
                    res[bon.NoBon] = bon;
                }
            };
            reader.Execute(Source);
            return res;
        }
    }
}
