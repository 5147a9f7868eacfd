/*
 * Clears in-memory cache classes after database tables change. The table-list Invalidate
 * lowercases each changed table name, maps it to one or more cache class names, and hands each to
 * the single-cache Invalidate. The communication-document table goes to invalidateEtatCom instead,
 * and the two source-payment tables go to InvalidateEtatReglSource. All three helpers find the
 * class by reflection in the assembly held by the shared static Assembly property, then clear the
 * Value of its private static TLock cache field. When the class or that field cannot be cleared,
 * they ask the request context to reload the cache; in the single-cache overload this happens only
 * when OnlyLog is false. RepDaemon's trigger batch handler calls the table-list overload with
 * OnlyLog false before it stamps modification dates.
 */
namespace TemplateObjet.Caches
{
    using RepCommon;
    using RepGestionBase;
    using System;
    using System.Collections;
    using System.Collections.Specialized;
    using System.Reflection;

    /// <summary>
    /// All members are static; the only state kept between calls is the Assembly property, which is
    /// set on first use.
    /// </summary>
    public class Caches
    {
        /// <summary>
        /// Invalider les caches suite à une modification dans la base de donnée.
        /// </summary>
        /// <param name="Context">Environnement courant.</param>
        /// <param name="Tables">Les tables dans lesquels les modifications ont été apportées.</param>
        /// <param name="OnlyLog">Si True, juste avertir d'éventuel bug.
        /// Attention, ne retourne pas d'erreur en cas d'échec.
        /// </param>
        public static void Invalidate(ContexteRequete Context, StringCollection Tables, bool OnlyLog)
        {
            // Each table is handled on its own. A name given twice, or two tables that map to the
            // same cache, clears that cache once per occurrence. A null collection, or a null name
            // inside it, throws a NullReferenceException.
            foreach (string Table in Tables)
            {
                // The input is lowercased before matching, so any casing works: "Params_Magasin"
                // reaches the params_magasin case and invalidates ParamSetup.
                switch (Table.ToLower())
                {
                case "snv_demandeur":
                    Invalidate(Context, "snv_Setup", OnlyLog);
                    break;
                // The three store and profile parameter tables all clear the same ParamSetup
                // cache.
                case "params_magasin":
                case "params_profil":
                case "params_magasin_profil":
                    Invalidate(Context, "ParamSetup", OnlyLog);
                    break;
                // The three define tables clear the currency cache directly through reflection on
                // DevisesCache. DevisesCache must declare a private static _loadedCaches field of
                // type TLock<DevisesCache, Hashtable> for this to work. That clear runs even when
                // OnlyLog is true, whereas TextColor is invalidated only when OnlyLog is false.
                case "define":
                case "define_memo":
                case "library":
                    // Réinitialiser le cache de devise s'il existe:
                    ((TLock<DevisesCache, Hashtable>)typeof(DevisesCache).GetField("_loadedCaches", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Value.Clear();
                    if (!(OnlyLog))
                        Invalidate(Context, "TextColor", OnlyLog);
                    break;
                case "documents":
                    Invalidate(Context, "DocumentSetup", OnlyLog);
                    break;
                case "tiers_documents":
                    Invalidate(Context, "TiersDocumentSetup", OnlyLog);
                    break;
                case "modele_document":
                    Invalidate(Context, "EtatSetup", OnlyLog);
                    break;
                // This table goes through invalidateEtatCom, which takes no OnlyLog flag and
                // always requests a USSetup reload.
                case "modele_document_communication":
                    invalidateEtatCom(Context);
                    break;
                case "synchro_client":
                    Invalidate(Context, "ClientServeurSetup", OnlyLog);
                    break;
                // Any of the three tariff tables clears TarifSetup; a batch touching all three
                // clears it three times.
                case "modele_tarif":
                case "tarif":
                case "tarif_ligne":
                    Invalidate(Context, "TarifSetup", OnlyLog);
                    break;
                case "modele_taux_taxe":
                case "taux_taxe":
                case "taxe_modele_taux":
                    Invalidate(Context, "TaxeSetup", OnlyLog);
                    break;
                case "formule_calcul":
                    Invalidate(Context, "FormuleSetup", OnlyLog);
                    break;
                case "raccourcis":
                    Invalidate(Context, "PopupMenuSetup", OnlyLog);
                    break;
                case "modele_piece":
                case "modele_piece_nomenclature":
                    Invalidate(Context, "NomenclatureSetup", OnlyLog);
                    break;
                case "param_pays":
                    Invalidate(Context, "ParamPaysSetup", OnlyLog);
                    break;
                case "modele_ecr_r":
                case "modele_ecr_r_lig":
                    Invalidate(Context, "EcritureRepetitiveSetup", OnlyLog);
                    break;
                case "arret_compta":
                    {
                        Invalidate(Context, "ArretComptaSetup", OnlyLog);
                        break;
                    }
                case "do_reglement_grp_ligne":
                    {
                        Invalidate(Context, "ReglementGroupeSetup", OnlyLog);
                        break;
                    }
                case "do_regl_normal":
                case "do_regl_immediat":
                    {
                        Invalidate(Context, "ReglementSetup", OnlyLog);
                        break;
                    }
                // An accounting period change invalidates eight caches. parametre_compta below
                // clears the same list except HistoCA.
                case "periode_comptable":
                    {
                        Invalidate(Context, "JournalierSetup", OnlyLog);
                        Invalidate(Context, "MensuelSetup", OnlyLog);
                        Invalidate(Context, "JournalierWizardSetup", OnlyLog);
                        Invalidate(Context, "MensuelWizardSetup", OnlyLog);
                        Invalidate(Context, "ReglementSetup", OnlyLog);
                        Invalidate(Context, "ReglementGroupeSetup", OnlyLog);
                        Invalidate(Context, "TVASetup", OnlyLog);
                        Invalidate(Context, "HistoCA", OnlyLog);                        
                        break;
                    }
                case "parametre_compta":
                {
                    Invalidate(Context, "JournalierSetup", OnlyLog);
                    Invalidate(Context, "MensuelSetup", OnlyLog);
                    Invalidate(Context, "JournalierWizardSetup", OnlyLog);
                    Invalidate(Context, "MensuelWizardSetup", OnlyLog);
                    Invalidate(Context, "ReglementSetup", OnlyLog);
                    Invalidate(Context, "ReglementGroupeSetup", OnlyLog);
                    Invalidate(Context, "TVASetup", OnlyLog);
                    break;
                }
                case "article_famille":
                    {
                        Invalidate(Context, "ArticleFamilleSetup", OnlyLog);
                        Invalidate(Context, "TemplateArticle", OnlyLog);
                        break;
                    }
                // A sheet change clears FeuilleSetup together with four feuille control caches.
                case "feuille":
                    {
                        Invalidate(Context, "FeuilleSetup", OnlyLog);
                        Invalidate(Context, "FeuilleContentControl", OnlyLog);
                        Invalidate(Context, "FeuillePreChargeControl", OnlyLog);
                        Invalidate(Context, "FeuilleRecepDetailControl", OnlyLog);
                        Invalidate(Context, "FeuilleGrdRetourControl", OnlyLog);
                        break;
                    }
                case "mens_objectif":
                    {
                        Invalidate(Context, "MensObjectifSetup", OnlyLog);
                        break;
                    }
                case "famille_promotion":
                    {
                        Invalidate(Context, "FamillePromoSetup", OnlyLog);
                        break;
                    }
                case "article_promotion":
                    {
                        Invalidate(Context, "ArtPromoSetup", OnlyLog);
                        break;
                    }
                case "document_promotion":
                    {
                        Invalidate(Context, "DocumentPromoSetup", OnlyLog);
                        break;
                    }
                case "article_edition":
                case "famille_edition":
                    Invalidate(Context, "EditionArticleSetup", OnlyLog);
                    break;
                case "param_rcv_messagerie":
                    Invalidate(Context, "MailSetup", OnlyLog);
                    break;
                // Both source-payment tables use InvalidateEtatReglSource. Like invalidateEtatCom,
                // it does not receive OnlyLog.
                case "reglement_source":
                case "reglement_source_doc":
                    InvalidateEtatReglSource(Context);
                    break;
                case "platel_daemon":
                    Invalidate(Context, "PlateListeSetup", OnlyLog);
                    break;
                case "plateau":
                    Invalidate(Context, "GestPlateauWizardSetup", OnlyLog);
                    break;
                case "plateau_europe":
                    Invalidate(Context, "GestPlateauEuropeWizardSetup", OnlyLog);
                    break;
                case "plateau_europe_transpo":
                    Invalidate(Context, "GestPlateauEuropeTranspoWizardSetup", OnlyLog);
                    break;
                case "actions_logistique":
                    Invalidate(Context, "ActionLogistiqueSetup", OnlyLog);
                    break;
                case "actions_logistique_europe":
                    Invalidate(Context, "ActionLogistiqueEuropeSetup", OnlyLog);
                    break;
                case "actions_logistique_europe tornerex":
                    Invalidate(Context, "ActionLogistiqueEuropeTORNEREXSetup", OnlyLog);
                    break;
                case "ref_client":
                    Invalidate(Context, "RefClientSetup", OnlyLog);
                    break;
                case "article":
                    Invalidate(Context, "ArticlesGestionYCoeffSetup", OnlyLog);
                    break;
                case "tiers":
                case "tiers_statut":
                case "op_comm":
                    Invalidate(Context, "TiersSetup", OnlyLog);
                    break;
                case "docref":
                    Invalidate(Context, "DocRefSetup", OnlyLog);
                    break;
                case "affectation_mouvement_stock":
                    Invalidate(Context, "AffectationMouvementStockSetup", OnlyLog);
                    break;
                case "affectation_mouvement_stock_ligne":
                    Invalidate(Context, "AffectationMouvementStockLigneSetup", OnlyLog);
                    break;
                case "objectif_famille":
                    Invalidate(Context, "LigneObjectifDetailSetup", OnlyLog);
                    break;
                case "objectif_vendeur":
                    Invalidate(Context, "MensObjectifEchelonnementSetup", OnlyLog);
                    break;
                case "rep_group_menu":
                    Invalidate(Context, "RepEcransPopupSetup", OnlyLog);
                    break;
                case "base":
                    Invalidate(Context, "CaissesFondsSetup", OnlyLog);
                    break;
                case "groupe_cai_don":
                    Invalidate(Context, "EquilibreSetup", OnlyLog);
                    break;
                case "liste_tiers":
                    Invalidate(Context, "ListeTiersSetup", OnlyLog);
                    break;
                case "liste_client":
                    Invalidate(Context, "PromotionSetup", OnlyLog);
                    break;
                case "liste_promo":
                    Invalidate(Context, "ListePromoSetup", OnlyLog);
                    break;
                case "liste_promo_filtre_perso":
                    Invalidate(Context, "ListePromoSetup", OnlyLog);
                    Invalidate(Context, "ListePromoInclusionsSetup", OnlyLog);
                    break;
                // Promotion-list tables overlap in what they clear: liste_promo_tiers clears
                // ListePromoTiersSetup, ListePromoRestSetup and ListePromoInclusionsSetup.
                case "liste_promo_tiers":
                    Invalidate(Context, "ListePromoTiersSetup", OnlyLog);
                    Invalidate(Context, "ListePromoRestSetup", OnlyLog);
                    Invalidate(Context, "ListePromoInclusionsSetup", OnlyLog);
                    break;
                case "liste_promo_article":
                    Invalidate(Context, "ListePromoArticleSetup", OnlyLog);
                    Invalidate(Context, "ListePromoRestSetup", OnlyLog);
                    Invalidate(Context, "ListePromoInclusionsSetup", OnlyLog);
                    break;
                case "liste_promo_rayon":
                case "liste_promo_sousrayon":
                case "liste_promo_cate":
                case "liste_promo_famille":
                case "liste_promo_sousfam":
                case "liste_promo_ssfam":
                    Invalidate(Context, "ListePromoRestSetup", OnlyLog);
                    break;
                case "liste_promo_article_inclus":
                    Invalidate(Context, "ListePromoAFSetup", OnlyLog);
                    Invalidate(Context, "ListePromoAIChoixSetup", OnlyLog);
                    break;
                case "fil_caisse":
                    Invalidate(Context, "FilCaisseSetup", OnlyLog);
                    break;
                case "depot_caisse":
                    Invalidate(Context, "DepotCaisseSetup", OnlyLog);
                    break;
                case "social_media_jeton":
                    Invalidate(Context, "SocialMediaPopupSetup", OnlyLog);
                    break;
                // Tables with no case, for example photo or imessage, which the trigger handler
                // reacts to in other ways, leave every cache untouched.
                default:
                    break;
                }
            }
        }

        /// <summary>
        /// Clears one cache class, named by its simple name within TemplateObjet.Caches:
        /// "TarifSetup" is looked up as TemplateObjet.Caches.TarifSetup. An existing cache field is
        /// cleared whatever OnlyLog is; OnlyLog only suppresses the fallback ReloadCache calls. An
        /// unknown class is logged in both modes.
        /// </summary>
        public static void Invalidate(ContexteRequete Context, string CacheClassName, bool OnlyLog)
        {
            // The first call to any of the three lookup methods stores the executing assembly in
            // the static property, and later calls reuse it.
            Assembly = (Assembly != null) ? Assembly : Assembly.GetExecutingAssembly();

            if (Assembly == null)
            {
                Context.ProgressTraitment.Logs.Debug("Assembly non chargée dans la class Caches !");
                return;
            }
            // Passing false makes GetType return null, rather than throw, when no class has that
            // name.
            Type InternalCacheType = Assembly.GetType("TemplateObjet.Caches." + CacheClassName, false);
            if (InternalCacheType != null)
            {
                // These binding flags find only a private static field named exactly
                // _loadedCaches; an instance field or a differently named field yields null.
                FieldInfo FieldsClass = InternalCacheType.GetField("_loadedCaches", BindingFlags.NonPublic | BindingFlags.Static);
                TLock<Hashtable, Hashtable> LC;
                // The assignment inside the condition reads the static value once. The cast
                // requires the field to hold a TLock<Hashtable, Hashtable>; a field of any other
                // type makes the cast throw InvalidCastException.
                if (FieldsClass != null && (LC = (TLock<Hashtable, Hashtable>)FieldsClass.GetValue(null)) != null)
                {
                    // Clearing Value empties the shared dictionary in place, and the TLock
                    // instance itself is kept.
                    LC.Value.Clear();
                }
                else if (!OnlyLog)
                {
                    // When the field exists but holds null, the reload below still runs, without
                    // this log line.
                    if (FieldsClass == null)
                    {
                        Context.ProgressTraitment.Logs.Debug("Pas de cache trouvé");
                    }
                    // The reload is delegated to the context only when no cache field could be
                    // cleared.
                    Context.ReloadCache(CacheClassName);
                }
            }
            else
            {
                // An unknown class name still requests a reload unless OnlyLog is set. The debug
                // line below is written in both modes.
                if (!OnlyLog)
                {
                    Context.ReloadCache(CacheClassName);
                }
                Context.ProgressTraitment.Logs.Debug("Classe pas déclar");
            }
        }
        /// <summary>
        /// Clears USSetup's second store, _loadedCachesCom, then asks the context to reload
        /// USSetup. The reload happens whether or not the class, the field or its value was found.
        /// Because no OnlyLog flag is passed in, a call from the table-list overload reloads even
        /// in log-only mode.
        /// </summary>
        private static void invalidateEtatCom(ContexteRequete ctx)
        {
            Assembly = (Assembly != null) ? Assembly : Assembly.GetExecutingAssembly();
            if (Assembly == null)
            {
                ctx.ProgressTraitment.Logs.Debug("Assembly non chargée dans la class Caches !");
                return;
            }

            // The full type name is fixed here, unlike the single-cache overload, which builds it
            // from its parameter.
            Type internalCacheType = Assembly.GetType("TemplateObjet.Caches.USSetup", false);
            if (internalCacheType != null)
            {
                FieldInfo fieldClassCom = internalCacheType.GetField("_loadedCachesCom", BindingFlags.NonPublic | BindingFlags.Static);
                TLock<Hashtable, Hashtable> lc;
                if (fieldClassCom != null && (lc = (TLock<Hashtable, Hashtable>)fieldClassCom.GetValue(null)) != null)
                {
                    lc.Value.Clear();
                }
                // Here the reload follows the clear. In the single-cache overload, by contrast, a
                // reload happens only when nothing could be cleared.
                ctx.ReloadCache("USSetup", true);
            }
            else 
            {
                ctx.ReloadCache("USSetup", true);
                ctx.ProgressTraitment.Logs.Debug("Classe pas déclarée");
            }
        }

        /// <summary>
        /// Invalider les caches suite à une modification dans la base de donnée, pour les règlements source.
        /// </summary>
        /// <param name="context">Environnement courant.</param>
        private static void InvalidateEtatReglSource(ContexteRequete context)
        {
            Assembly = (Assembly != null) ? Assembly : Assembly.GetExecutingAssembly();
            if (Assembly == null)
            {
                context.ProgressTraitment.Logs.Debug("Assembly non chargée dans la class Caches !");
                return;
            }

            // This is the same sequence as invalidateEtatCom, applied to ReglementSetup's
            // _loadedCachesCom field. The ReglementSetup reload runs in every branch after the
            // assembly check.
            Type internalCacheType = Assembly.GetType("TemplateObjet.Caches.ReglementSetup", false);
            if (internalCacheType != null)
            {
                FieldInfo fieldClassCom = internalCacheType.GetField("_loadedCachesCom", BindingFlags.NonPublic | BindingFlags.Static);
                TLock<Hashtable, Hashtable> lc;
                if (fieldClassCom != null && (lc = (TLock<Hashtable, Hashtable>)fieldClassCom.GetValue(null)) != null)
                {
                    lc.Value.Clear();
                }
                context.ReloadCache("ReglementSetup", true);
            }
            else
            {
                context.ReloadCache("ReglementSetup", true);
                context.ProgressTraitment.Logs.Debug("Classe pas déclarée");
            }
        }

        /// <summary>
        /// Shared by the three reflection methods. Once it is set, the lazy assignments keep the
        /// stored assembly.
        /// </summary>
        private static Assembly Assembly { get; set; }
    }
}
