/*
 * Rewrites saved filters so that their family and shelf selections follow shifted identifiers.
 * Conversion reads every mr_filtre row. For each row whose concerned_tables mention famille or
 * rayon, it loads the XML definition into a user filter and lets Change move Famille ids by 12000
 * and Rayon ids by 11000. It then queues an update instruction for that filter. All instructions
 * go to the replicator in one batch at the end, and nothing is sent when no row matched.
 */
using Filters;
using Filters.Extractor;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using GestionBase;
using Constantes = RepCommon.Constantes;
namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class mrfiltre_8_02 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "mr_filtre";
            }
        }
        protected override decimal Version
        {
            get
            {
                return 8.0302m;
            }
        }
        protected override bool DoTransaction()
        {
            return false;
        }
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ConversionTable.ProgressConversion Progress)
        {
            Progress.Todo = 1;
            ContexteReplicateur _Contexte = GetContexteMetier(ConversionTraitment);
            // Built-in categories are rebuilt from the context's user parameters once, before any
            // filter is created in the reader callback.
            FilterComponent.ReconstructBuildinCategories(((ContexteMetier)_Contexte).UserParams);

            RepGestionBase.Replication.Instructions Ins = new Instructions();
            ((ContexteMetier)_Contexte).SQLReader("SELECT no_mr_filtre, xml_def,concerned_tables, no_profil, nom  FROM mr_filtre", 
                delegate (SQLReaderResult data) 
                {
                    String ConcernedTables = data.DataReader.GetString(2);
                    // Contains is a substring test on the raw column, so any table name that
                    // contains famille or rayon also matches.
                    if (ConcernedTables.Contains("famille") || ConcernedTables.Contains("rayon"))
                    {
                        string xmlDef = data.DataReader.GetString(1);

                        UserFilterComponent filtre = ((ContexteMetier)_Contexte).CreateFilter("");
                        // For concerned_tables 'famille,rayon' the query becomes "select * FROM
                        // modele,  famille, rayon"; with only rayon it becomes "select * FROM
                        // modele,  rayon".
                        String Query = "select * FROM modele, ";

                        if (ConcernedTables.Contains("famille"))
                        {
                            Query += " famille";
                            if (ConcernedTables.Contains("rayon"))
                                Query += ", rayon";
                        }
                        else if (ConcernedTables.Contains("rayon"))
                            Query += " rayon";

                        filtre.FilterQuery(Query);
                        filtre.XMLFilter = xmlDef;
                        string tessto = filtre.XMLFilter;
                        Change(filtre, "Famille", 12000);
                        Change(filtre, "Rayon", 11000);


                        // Columns 0, 3 and 4 (no_mr_filtre, no_profil, nom) identify the filter.
                        // XMLFilter is read after both Change calls.
                        Ins.Add(Update.Filtre(data.DataReader.GetString(0), data.DataReader.GetString(3), data.DataReader.GetString(4), filtre.XMLFilter, ConcernedTables));
                    }
                });

            if (Ins.Count > 0)
                _Contexte.SendToReplicateur(Ins, Constantes.RepPriorities.priority_normal, Constantes.JobTypes.jobtypes_category_createupdate, null, false, false);
        }

        /// <summary>
        /// Decalle les valeurs du filtre.
        /// </summary>
        /// <param name="filtre"></param>
        /// <param name="CategoriID"></param>
        /// <param name="valeurdecalage"></param>
        private bool Change(UserFilterComponent filtre, String CategoriID, long valeurdecalage)
        {
            bool retour = false;

            // Returns false and leaves filtre untouched when it has no raw filter for the
            // category. Otherwise it collects shifted ids and rebuilds the category from them.
            Filter tagetFamilleFilter = filtre.GetRawFilter(CategoriID);
            if (tagetFamilleFilter != null)
            {
                retour = true;
                List<long> en = new List<long>();
                foreach (KeyValuePair<String, Filter.FilterMode> fou in tagetFamilleFilter.Datas)
                {
                    long v = Convert.ToInt64(fou.Key);
                    long i = v & 16383; // récup les 14 bits de droites --> identifiant
                    // Only ids whose low 14 bits are below the offset get shifted. With an offset
                    // of 12000, key 5 keeps 5, divides to 0 and becomes 12005. Key 12005 keeps
                    // 12005, divides to 1 and is skipped.
                    if ((i / valeurdecalage) == 0)
                    {
                        en.Add(Convert.ToInt64(fou.Key) + valeurdecalage);
                    }
                }

                // In include mode, ExcludeAll resets the category and only the shifted ids are
                // included again. In exclude mode, IncludeAll resets it and only the shifted ids
                // are excluded. Either way, keys that were not shifted are not carried over.
                if (tagetFamilleFilter.SaveMode == Filter.FilterMode.Include)
                {
                    filtre.ExcludeAll(CategoriID);
                    foreach (long cur in en) // on ajoute les nouveaux filtres
                        filtre.Include(CategoriID, cur.ToString());
                }
                else
                {
                    filtre.IncludeAll(CategoriID);
                    foreach (long cur in en) // on ajoute les nouveaux filtres
                        filtre.Exclude(CategoriID, cur.ToString());
                }
            }

            return retour;
        }
    }
}
