// Stand-in for the label-sheet engine (ImpressionDirect.PlancheGenerator) that the label print
// queue (004 ListEdition) calls, whose code is not in the tree: it reads the labels of the
// documents through the label printing's own query (017 EltronBon.LoadData) and lays them out,
// one copy per label, on sheets of Colonnes x Lignes labels, a sheet holding one label type.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ImpressionDirect.Eltron;
using norteRo.Metier.Mouvement;
using RepGestionBase;

using static ImpressionDirect.PlanchesEtiquettes;

namespace ImpressionDirect
{
    public static class PlancheGenerator
    {
        /// <summary>
        /// Labels across and down a sheet (an A4 sheet of 24 labels by default).
        /// </summary>
        public static int Colonnes = 3;
        public static int Lignes = 8;

        /// <summary>
        /// Sheets of the labels of documents of Type: of their lines NoLignes, else of every line
        /// of the documents NoBons, else of the lines XMLFilter selects. Args gives the label
        /// options (quantity, label type...); ModePrepa only tells the sheets are not printed.
        /// </summary>
        public static PlancheResult[] CreatePlanchesForMvt(ContexteMetier Contexte, MetierMvt.TypeRealMvt Type, string[] NoBons, List<string> NoLignes, string XMLFilter, OptionBons Args, bool ModePrepa)
        {
            OptionBons options = Copie(Args ?? new OptionBons());
            options.Mode = OptionBons.Modes.Lignes;
            options.TypeMvt = Type;
            options.XmlFilter = XMLFilter;
            options.EtiquetteDataLoaded = null;
            if (NoLignes != null)
                options.Ligne = NoLignes;
            else if (NoBons != null && NoBons.Length > 0)
                options.Ligne = LignesDesBons(Contexte, Type, NoBons);
            else
                options.Ligne = null;
            if (options.Ligne != null && options.Ligne.Count == 0)
                return new PlancheResult[0];

            var copies = new List<InfoEtiquetteEltron>();
            foreach (InfoEtiquetteEltron info in EltronBon.LoadData(Contexte.ProgressTraitment, options))
                for (int i = 0; i < info.Qte; i++)
                    copies.Add(info);

            var planches = new List<PlancheResult>();
            int parPlanche = Math.Max(1, Colonnes * Lignes);
            foreach (var type in copies.GroupBy(e => e.etiquette))
            {
                List<InfoEtiquetteEltron> etiquettes = type.ToList();
                for (int debut = 0; debut < etiquettes.Count; debut += parPlanche)
                    planches.Add(new PlancheResult(type.Key, etiquettes.Skip(debut).Take(parPlanche).ToList(), Colonnes, Lignes));
            }
            return planches.ToArray();
        }

        /// <summary>
        /// Numbers of the lines of the documents: purchase order lines, invoice/reception/credit
        /// lines, or store movement lines.
        /// </summary>
        private static List<string> LignesDesBons(ContexteMetier Contexte, MetierMvt.TypeRealMvt Type, string[] NoBons)
        {
            string query;
            switch (Type)
            {
                case MetierMvt.TypeRealMvt.commande_achat:
                    query = "SELECT no_ligcde FROM ligcde WHERE no_entcde = ANY(@bons) ORDER BY no_ligcde";
                    break;
                case MetierMvt.TypeRealMvt.facture:
                case MetierMvt.TypeRealMvt.reception:
                case MetierMvt.TypeRealMvt.avoir:
                case MetierMvt.TypeRealMvt.receptionf:
                    query = "SELECT no_ligmvt FROM ligmvt WHERE no_entmvt = ANY(@bons) ORDER BY no_ligmvt";
                    break;
                default:
                    query = "SELECT no_mvtlig FROM mvtlig WHERE no_mvtmagasin = ANY(@bons) ORDER BY no_mvtlig";
                    break;
            }
            var lignes = new List<string>();
            using (DbCommand command = Contexte.SqlConnection.CreateCommand())
            {
                command.CommandText = query;
                DbParameter bons = command.CreateParameter();
                bons.ParameterName = "bons";
                bons.Value = NoBons.Select(n => Convert.ToInt64(n)).ToArray();
                command.Parameters.Add(bons);
                using (DbDataReader reader = command.ExecuteReader())
                    while (reader.Read())
                        lignes.Add(Convert.ToString(reader.GetValue(0)));
            }
            return lignes;
        }

        internal static OptionBons Copie(OptionBons Args)
        {
            return new OptionBons
            {
                Mode = Args.Mode,
                TypeMvt = Args.TypeMvt,
                Ligne = Args.Ligne,
                XmlFilter = Args.XmlFilter,
                Qte = Args.Qte,
                No_Etiquette = Args.No_Etiquette,
                NoFiltreMarque = Args.NoFiltreMarque,
                PrintToEtqNo = Args.PrintToEtqNo,
                Intercalaire = Args.Intercalaire,
                SortingEtiquettesStock = Args.SortingEtiquettesStock,
                IntercalaireEtiquettesStock = Args.IntercalaireEtiquettesStock,
                EtiquetteDataLoaded = Args.EtiquetteDataLoaded,
            };
        }
    }
}
