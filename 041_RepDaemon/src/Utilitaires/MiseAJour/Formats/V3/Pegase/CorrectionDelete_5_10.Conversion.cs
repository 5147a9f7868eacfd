/*
 * Rebuilds the primary, unique and foreign keys of the base with fixed statements sent one after
 * another, with no reads and no branches. The work runs in passes: unique keys on number columns
 * are dropped with CASCADE and the iligech trigger is recreated; primary and unique keys are
 * added; foreign keys follow with their ON UPDATE and ON DELETE rules; and a last group recreates
 * invent_no_entmvt_fkey and entmvt_no_entcde_fkey and adds params_key unique keys. Each pass
 * relies on the one before it, so statements must not move from one pass to another.
 */
using RepGestionSQL;
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    /// <summary>
    /// Corrige les erreurs "la base de données actuelle est en version trop faible"
    /// 
    /// Uniquement dans les versions 5.10 pour ne pas relancer systématiquement cette correction (performance)
    /// </summary>
    partial class CorrectionDelete_5_10 : ConversionTable
    {
        /// <summary>
        /// Runs every statement through SQLExecuteNoError, so a statement that fails (constraint
        /// already present, table or column absent) does not stop the ones after it. The whole
        /// method can therefore be run again on a base that is already partly or fully corrected.
        /// </summary>
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ConversionTable.ProgressConversion Progress)
        {
            // The method reports a single unit of work, however many statements it runs.
            Progress.Todo = 1;

            #region Reset DELETE pour réinsérer "ON DELETE CASCADE"

            // The unique keys dropped here use CASCADE, so PostgreSQL also drops every foreign key
            // that depends on them. The ADD statements further down rebuild those foreign keys
            // with their delete rules.
            SQLExecuteNoError("ALTER TABLE entech DROP CONSTRAINT entech_no_entech_key cascade;");

            // The trigger is dropped and created again on the same function, so that it is defined
            // AFTER INSERT OR UPDATE for each row. If the DROP fails, the CREATE fails too because
            // the name is taken, and the old trigger stays as it was.
            SQLExecuteNoError("DROP TRIGGER iligech ON ligech");
            // AFTER INSERT OR UPDATE with FOR EACH ROW calls iligech() once for every written
            // ligech row, after the row is stored; a DELETE on ligech does not call it. The CREATE
            // needs the function iligech() to exist already, and this method does not define it.
            SQLExecuteNoError("CREATE TRIGGER iligech AFTER INSERT OR UPDATE ON ligech FOR EACH ROW EXECUTE PROCEDURE iligech();");

            // Each of these drops a unique key on a table's number column, and those columns
            // receive a primary key below. A key that is already gone only raises an error, and
            // that error is ignored.
            SQLExecuteNoError("ALTER TABLE regech DROP CONSTRAINT regech_no_regech_key cascade;");
            // Any foreign key to invent(no_invent) that depended on this key goes with it. Five
            // are added again below once invent_pkey exists: entinvbar_no_invent_fkey,
            // invarticle_no_invent_fkey, invcritmod_no_invent_fkey, invmagasin_no_invent_fkey and
            // invnewcritmod_no_invent_fkey. All five use ON DELETE CASCADE, so deleting one invent
            // row later removes its rows in those five tables.
            SQLExecuteNoError("ALTER TABLE invent DROP CONSTRAINT invent_no_invent_key cascade;");
            // Among the keys added below, only detmvt_no_ligmvt_fkey points at ligmvt(no_ligmvt).
            // It cascades, so a deleted ligmvt row takes its detmvt rows with it, and ligmvt rows
            // themselves go with their entmvt through ligmvt_no_entmvt_fkey.
            SQLExecuteNoError("ALTER TABLE ligmvt DROP CONSTRAINT ligmvt_no_ligmvt_key cascade;");
            // ligvte(no_ligvte) is the target of seven foreign keys added below, on bon,
            // cartepointflottant, detvte, ligvtecdecli, ligvtefacture, modreg and si_colis. Any of
            // them that depended on this key is dropped here. It exists again only if both
            // ligvte_pkey and its own ADD succeed.
            SQLExecuteNoError("ALTER TABLE ligvte DROP CONSTRAINT ligvte_no_ligvte_key cascade;");
            // Two foreign keys below point at ligcde(no_ligcde), with different delete rules.
            // detcde_no_ligcde_fkey deletes the detcde rows of a deleted ligcde.
            // ligmvt_no_ligcde_fkey keeps the ligmvt rows and sets their no_ligcde to null.
            SQLExecuteNoError("ALTER TABLE ligcde DROP CONSTRAINT ligcde_no_ligcde_key cascade;");
            // This key is on achats.no_detvte, a column that refers to detvte, not on the achats
            // number. No statement below makes that column unique again, so after this method
            // several achats rows may name the same detvte. The column keeps only
            // achats_no_detvte_fkey, with SET NULL.
            SQLExecuteNoError("ALTER TABLE achats DROP CONSTRAINT achats_no_detvte_key cascade;");
            // categorie1 to categorie4 are handled alike. Each loses its number key here, then
            // gets a primary key and a libelle unique key in the next region. Each is then
            // referenced by detplan, ref_categorieN and si_categorieN with CASCADE, by historique
            // with SET NULL and by modele with RESTRICT.
            SQLExecuteNoError("ALTER TABLE categorie1 DROP CONSTRAINT categorie1_no_categorie1_key cascade;");
            SQLExecuteNoError("ALTER TABLE categorie2 DROP CONSTRAINT categorie2_no_categorie2_key cascade;");
            SQLExecuteNoError("ALTER TABLE categorie3 DROP CONSTRAINT categorie3_no_categorie3_key cascade;");
            SQLExecuteNoError("ALTER TABLE categorie4 DROP CONSTRAINT categorie4_no_categorie4_key cascade;");
            // code(no_code) is referenced below from bon, codecarte, codelocation, cp_carte,
            // critcode and vendeur. All but cp_carte_no_code_fkey are ON DELETE CASCADE. Deleting
            // a code row therefore removes those rows, unless a cp_carte row still names it; in
            // that case the whole delete is refused.
            SQLExecuteNoError("ALTER TABLE code DROP CONSTRAINT code_no_code_key cascade;");
            // Every foreign key added below to collection(no_collection) is ON DELETE RESTRICT,
            // except ref_collection_no_collection_fkey, which cascades. A collection named by
            // critmod, by entcde, entmvt, entmvtbar, entplan, entprixbar, entrecbar or enttrabar,
            // or by mvtent or mvtmagasin cannot be deleted.
            SQLExecuteNoError("ALTER TABLE collection DROP CONSTRAINT collection_no_collection_key cascade;");
            // As with achats, the dropped key is on a referencing column, compte.no_modreg. Only
            // compte_no_modreg_fkey comes back for it, with SET NULL, so two compte rows may now
            // name the same modreg. remisebanque, by contrast, gets a unique key on its no_modreg
            // below.
            SQLExecuteNoError("ALTER TABLE compte DROP CONSTRAINT compte_no_modreg_key cascade;");
            // The same pattern on cp_param.no_critmod: the unique key goes and only
            // cp_param_no_critmod_fkey, ON DELETE RESTRICT, comes back. One critmod may now be
            // named by several cp_param rows, and it cannot be deleted while any of them exists.
            SQLExecuteNoError("ALTER TABLE cp_param DROP CONSTRAINT cp_param_no_critmod_key cascade;");
            // critmod(no_critmod) is referenced by many tables below. Deleting a critmod row
            // cascades to article, critcode, dispotaille, invcritmod, invnewcritmod, location,
            // lot, prioreappro, re_critmod and si_critmod, and clears modcrit.no_critmod. The
            // delete is refused while cp_param, detvte, ligcde, ligmvt, lotcomposant, mvtlig,
            // si_ligcdecli or ticketservice rows name it.
            SQLExecuteNoError("ALTER TABLE critmod DROP CONSTRAINT critmod_no_critmod_key cascade;");
            // detvte(no_detvte) is referenced below only by achats_no_detvte_fkey, with SET NULL,
            // so deleting a detvte row keeps the achats rows and blanks their no_detvte.
            SQLExecuteNoError("ALTER TABLE detvte DROP CONSTRAINT detvte_no_detvte_key cascade;");
            // Only dettar_no_entar_fkey points at entar below, and it cascades: deleting an entar
            // removes its dettar rows.
            SQLExecuteNoError("ALTER TABLE entar DROP CONSTRAINT entar_no_entar_key cascade;");
            // entcde(no_entcde) is referenced by ligcde, lienrecbar and mvtcde, all ON DELETE
            // CASCADE. entmvt refers to it through entmvt_no_entcde_fkey, which the end of this
            // method drops and recreates with SET NULL. Deleting one entcde therefore removes its
            // lines and links and only detaches the entmvt rows.
            SQLExecuteNoError("ALTER TABLE entcde DROP CONSTRAINT entcde_no_entcde_key cascade;");
            // invcode_no_entinvbar_fkey is the only key below that points at entinvbar, and it
            // cascades, so invcode rows go with their entinvbar.
            SQLExecuteNoError("ALTER TABLE entinvbar DROP CONSTRAINT entinvbar_no_entinvbar_key cascade;");
            // climailing_no_entmail_fkey alone references entmail below; deleting an entmail
            // deletes its climailing rows.
            SQLExecuteNoError("ALTER TABLE entmail DROP CONSTRAINT entmail_no_entmail_key cascade;");
            // entmvt(no_entmvt) is referenced by ligmvt and mvtrec with CASCADE, and by invent
            // through invent_no_entmvt_fkey, which is rebuilt at the end with SET NULL. A deleted
            // entmvt removes its ligmvt rows, and through them their detmvt rows, but keeps its
            // invent rows.
            SQLExecuteNoError("ALTER TABLE entmvt DROP CONSTRAINT entmvt_no_entmvt_key cascade;");
            // entmvtbar is referenced only by mvtcode_no_entmvtbar_fkey, which cascades.
            SQLExecuteNoError("ALTER TABLE entmvtbar DROP CONSTRAINT entmvtbar_no_entmvtbar_key cascade;");
            // entprixbar is referenced only by prixcode_no_entprixbar_fkey, which cascades.
            SQLExecuteNoError("ALTER TABLE entprixbar DROP CONSTRAINT entprixbar_no_entprixbar_key cascade;");
            // entrecbar(no_entrecbar) is referenced below by lienrecbar and reccode, and both
            // cascade.
            SQLExecuteNoError("ALTER TABLE entrecbar DROP CONSTRAINT entrecbar_no_entrecbar_key cascade;");
            // Three tables point at enttrabar below: lientrabar, tracode and tralienbar, all with
            // ON DELETE CASCADE.
            SQLExecuteNoError("ALTER TABLE enttrabar DROP CONSTRAINT enttrabar_no_enttrabar_key cascade;");
            // Deleting one entvte later removes its gestioncaisse, remiseaveugle and ligvte rows.
            // Each removed ligvte in turn removes its detvte, modreg, ligvtecdecli and si_colis
            // rows, while bon and cartepointflottant rows only get no_ligvte cleared.
            // ligvtefacture_no_ligvte_fkey is RESTRICT, so the whole delete is refused if any line
            // of that entvte appears in ligvtefacture.
            SQLExecuteNoError("ALTER TABLE entvte DROP CONSTRAINT entvte_no_entvte_key cascade;");
            // etiquette is held with ON DELETE RESTRICT by categorie1 to categorie4, modele and
            // sous_famille. It cascades to param_et, and from there to param_ch through
            // param_ch_no_param_et_fkey, and it only clears prepaimpression.no_etiquette.
            SQLExecuteNoError("ALTER TABLE etiquette DROP CONSTRAINT etiquette_no_etiquette_key cascade;");
            // Deleting a famille row cascades to its sous_famille, ref_famille, si_famille and
            // detplan rows. sous_famille is held with RESTRICT by detvte, modele and
            // si_transporteur, so the delete fails while any of those names a sous_famille of that
            // famille.
            SQLExecuteNoError("ALTER TABLE famille DROP CONSTRAINT famille_no_famille_key cascade;");
            // familleclient is referenced by membre and familleclientcomptebanque with CASCADE, by
            // cpt_compte with SET NULL and by facture with RESTRICT. Deleting a familleclient
            // deletes its membre rows, unless a facture names that familleclient or one of those
            // membre rows; then the delete is refused.
            SQLExecuteNoError("ALTER TABLE familleclient DROP CONSTRAINT familleclient_no_familleclient_key cascade;");
            // fournisseur(no_fournisseur) is held with RESTRICT by contactfournisseur, entcde,
            // entech, entmvt and mvtent. It is cleared with SET NULL in cpt_compte and marque, and
            // it cascades to fournisseurbanque, lienfourmarque, param_referencier and
            // priofournisseur. A fournisseur with any order or movement header cannot be deleted.
            SQLExecuteNoError("ALTER TABLE fournisseur DROP CONSTRAINT fournisseur_no_fournisseur_key cascade;");
            // gamme_prix is held with RESTRICT by categorie1 to categorie4 and by sous_famille,
            // and it cascades only to liste_gamme_prix.
            SQLExecuteNoError("ALTER TABLE gamme_prix DROP CONSTRAINT gamme_prix_no_gamme_prix_key cascade;");
            // grille_taille cascades to colisgrille, gt_rfs_marque, libtaille and marque_gt, but
            // categorie1 to categorie4, modele and sous_famille hold it with RESTRICT.
            SQLExecuteNoError("ALTER TABLE grille_taille DROP CONSTRAINT grille_taille_no_grille_taille_key cascade;");
            // grille_tarifaire is referenced only by grille_prix_no_grille_tarifaire_fkey, which
            // cascades.
            SQLExecuteNoError("ALTER TABLE grille_tarifaire DROP CONSTRAINT grille_tarifaire_no_grille_tarifaire_key cascade;");
            // groupe_taxe cascades to taxe, and through tauxtaxe_no_taxe_fkey to tauxtaxe. It only
            // clears cpt_compte.no_groupe_taxe, and it cannot be deleted while categorie1 to
            // categorie4, modele or sous_famille name it.
            SQLExecuteNoError("ALTER TABLE groupe_taxe DROP CONSTRAINT groupe_taxe_no_groupe_taxe_key cascade;");
            // groupetheme is referenced only by theme_no_groupetheme_fkey, with RESTRICT.
            SQLExecuteNoError("ALTER TABLE groupetheme DROP CONSTRAINT groupetheme_no_groupetheme_key cascade;");
            // libtaille rows are deleted with their grille_taille through
            // libtaille_no_grille_taille_fkey. achats, article, codelocation and critcode hold
            // libtaille with RESTRICT, so a grille_taille whose libtaille rows are named there
            // cannot be deleted. detplan, dispotaille and lotcomposant rows are removed with the
            // libtaille.
            SQLExecuteNoError("ALTER TABLE libtaille DROP CONSTRAINT libtaille_no_libtaille_key cascade;");
            // Only codelocation_no_location_fkey points at location, and it cascades; location
            // rows themselves go with their critmod.
            SQLExecuteNoError("ALTER TABLE location DROP CONSTRAINT location_no_location_key cascade;");
            // magasin(no_magasin) is the target of many foreign keys below, mostly RESTRICT or
            // CASCADE. historique's is the one SET NULL. A magasin named by achats, article,
            // entvte, facture or any other RESTRICT table cannot be deleted, and the CASCADE
            // tables only matter once none of those remain.
            SQLExecuteNoError("ALTER TABLE magasin DROP CONSTRAINT magasin_no_magasin_key cascade;");
            // marque is held with RESTRICT only by modele. It is cleared with SET NULL in achats,
            // fournisseur and historique, and it cascades to contactmarque, detplan,
            // gt_rfs_marque, lienfourmarque, marque_gt, ref_marque and si_marque.
            SQLExecuteNoError("ALTER TABLE marque DROP CONSTRAINT marque_no_marque_key cascade;");
            // The key on maxcodebarre is on type, and the one on maxtable is on nomtable. These
            // same columns become the primary keys of those tables below.
            SQLExecuteNoError("ALTER TABLE maxcodebarre DROP CONSTRAINT maxcodebarre_type_key cascade;");
            SQLExecuteNoError("ALTER TABLE maxtable DROP CONSTRAINT maxtable_nomtable_key cascade;");
            // Deleting a membre is refused while bon, facture, mvtent or si_entcdecli rows name
            // it. Otherwise it removes its achats, adresses, cachemembre, carte, climailing,
            // compte, cp_carte, mailingmembre, membrenotdouble, re_client and si_userrating rows,
            // and clears cpt_compte.no_membre.
            SQLExecuteNoError("ALTER TABLE membre DROP CONSTRAINT membre_no_membre_key cascade;");
            // modcrit is referenced below only by achats_no_modcrit_fkey, with RESTRICT.
            SQLExecuteNoError("ALTER TABLE modcrit DROP CONSTRAINT modcrit_no_modcrit_key cascade;");
            // Deleting a modele cascades to critmod, ref_rfs_modele, si_modele, si_userrating and
            // thememodele, and clears historique.no_modele and modcrit.no_modele. The critmod rows
            // then carry the delete on to their own children.
            SQLExecuteNoError("ALTER TABLE modele DROP CONSTRAINT modele_no_modele_key cascade;");
            // modreg is cleared with SET NULL in bon and compte and cascades to remisebanque. bon
            // and modreg each point at the other with SET NULL, so either can be deleted first.
            SQLExecuteNoError("ALTER TABLE modreg DROP CONSTRAINT modreg_no_modreg_key cascade;");
            // monnaies is held with RESTRICT by entcde and entmvt (through no_double_monnaie),
            // gestioncaisse, invent, magasin, mvtent, pamonnaies and reglement. It cascades only
            // to parites and only clears bon.no_monnaies.
            SQLExecuteNoError("ALTER TABLE monnaies DROP CONSTRAINT monnaies_no_monnaies_key cascade;");
            // niveau1 to niveau4 follow one pattern: critmod holds each with RESTRICT, while
            // detplan, liengrilleniveauN, ref_niveauN and si_niveauN rows are deleted along with
            // it.
            SQLExecuteNoError("ALTER TABLE niveau1 DROP CONSTRAINT niveau1_no_niveau1_key cascade;");
            SQLExecuteNoError("ALTER TABLE niveau2 DROP CONSTRAINT niveau2_no_niveau2_key cascade;");
            SQLExecuteNoError("ALTER TABLE niveau3 DROP CONSTRAINT niveau3_no_niveau3_key cascade;");
            SQLExecuteNoError("ALTER TABLE niveau4 DROP CONSTRAINT niveau4_no_niveau4_key cascade;");
            // nommodule is referenced only by module_no_nommodule_fkey, which cascades.
            SQLExecuteNoError("ALTER TABLE nommodule DROP CONSTRAINT nommodule_no_nommodule_key cascade;");
            // param_et is referenced only by param_ch_no_param_et_fkey, which cascades.
            SQLExecuteNoError("ALTER TABLE param_et DROP CONSTRAINT param_et_no_param_et_key cascade;");
            // This key made no_magasin alone unique in paramchautomagasin, allowing one row per
            // magasin. The primary key added below is on (no_paramchauto, no_magasin), so magasin
            // 5 may now appear once under paramchauto 1 and again under paramchauto 2.
            SQLExecuteNoError("ALTER TABLE paramchautomagasin DROP CONSTRAINT paramchautomagasin_no_magasin_key cascade;");
            // Every foreign key below to pays(no_pays) is ON DELETE RESTRICT and ON UPDATE
            // CASCADE. A pays row cannot be deleted while adresses, code_postal,
            // contactfournisseur, contactmarque, fournisseur, magasin, marque, societe, taxe or
            // vendeur name it, but a new number is carried into all of them.
            SQLExecuteNoError("ALTER TABLE pays DROP CONSTRAINT pays_no_pays_key cascade;");
            // photo is referenced only by listesequencephoto_no_photo_fkey, which cascades.
            SQLExecuteNoError("ALTER TABLE photo DROP CONSTRAINT photo_no_photo_key cascade;");
            // No statement below touches prixcode.no_reccode again, so after this drop that column
            // has neither a unique key nor a foreign key set by this method.
            SQLExecuteNoError("ALTER TABLE prixcode DROP CONSTRAINT prixcode_no_reccode_key cascade;");
            // profil cascades to app_externe, auths_log, crontab, definitions,
            // groupe_profils_composition, imessageprofil, listediffusion, module, mr_filtre,
            // params_magasin_profil, params_profil, priofournisseur, priomagasin and rechmodele.
            // It clears si_site.no_profil, and it is held with RESTRICT by si_colis, si_colisdet
            // and si_entcdecli.
            SQLExecuteNoError("ALTER TABLE profil DROP CONSTRAINT profil_no_profil_key cascade;");
            // reglement cascades to compte, but modreg, remiseaveugle and si_modreg hold it with
            // RESTRICT, so a reglement already used in a payment row cannot be deleted.
            SQLExecuteNoError("ALTER TABLE reglement DROP CONSTRAINT reglement_no_reglement_key cascade;");
            // rep_replicateur is referenced by itself and by crontab, rep_sync and
            // rep_wanted_token, all cascading. rep_token_no_rep_replicateur_fkey is RESTRICT, so a
            // replicator that still owns a token cannot be deleted, and neither can a master whose
            // cascade would reach such a replicator.
            SQLExecuteNoError("ALTER TABLE rep_replicateur DROP CONSTRAINT rep_replicateur_no_rep_replicateur_key cascade;");
            // saison cascades only to ref_saison. categorie1 to categorie4, critmod and
            // sous_famille hold it with RESTRICT.
            SQLExecuteNoError("ALTER TABLE saison DROP CONSTRAINT saison_no_saison_key cascade;");
            // secteurcom is referenced only by familleclient_no_secteurcom_fkey, with RESTRICT.
            SQLExecuteNoError("ALTER TABLE secteurcom DROP CONSTRAINT secteurcom_no_secteurcom_key cascade;");
            // societe cascades to cpt_compte, cpt_journal and cpt_liencomptarfs, but entech, both
            // facture columns and magasin hold it with RESTRICT.
            SQLExecuteNoError("ALTER TABLE societe DROP CONSTRAINT societe_no_societe_key cascade;");
            // sous_famille is also the target of achats and historique (SET NULL) and of
            // cpt_liencomptarfs, detplan, gt_rfs_marque, ref_sous_famille and si_sous_famille
            // (CASCADE), besides the RESTRICT keys from detvte, modele and si_transporteur.
            SQLExecuteNoError("ALTER TABLE sous_famille DROP CONSTRAINT sous_famille_no_sous_famille_key cascade;");
            // taxe is referenced only by tauxtaxe_no_taxe_fkey, which cascades.
            SQLExecuteNoError("ALTER TABLE taxe DROP CONSTRAINT taxe_no_taxe_key cascade;");
            // theme cascades to si_theme and thememodele.
            SQLExecuteNoError("ALTER TABLE theme DROP CONSTRAINT theme_no_theme_key cascade;");
            // typecarte cascades to cartemagasin, critmodtypecarte and selecteur, while carte and
            // si_site hold it with RESTRICT.
            SQLExecuteNoError("ALTER TABLE typecarte DROP CONSTRAINT typecarte_no_typecarte_key cascade;");
            // vendeur is held with RESTRICT by detvte, ligvte, secteurcom and si_site, and
            // cascades only to objectifs_vendeur. Because vendeur_no_magasin_fkey cascades,
            // deleting a magasin tries to delete its vendeur rows and fails if any of them has
            // sales lines.
            SQLExecuteNoError("ALTER TABLE vendeur DROP CONSTRAINT vendeur_no_vendeur_key cascade;");
            // carte cascades to cartepointflottant and codecarte and only clears ligvte.no_carte.
            SQLExecuteNoError("ALTER TABLE carte DROP CONSTRAINT carte_no_carte_key cascade;");
            // Deleting an article cascades to alerte_article, critmodchauto, critmodtypecarte,
            // dettar, invarticle, invnewarticle, pamonnaies and soldeprix. It is refused while
            // detcde, detmvt, detvte, lotprix, mvtdet or si_detcdecli rows name the article.
            SQLExecuteNoError("ALTER TABLE article DROP CONSTRAINT article_no_article_key cascade;");
            // bon is referenced by climailing, mailingmembre, modreg and si_modreg, all with SET
            // NULL, so deleting a bon never removes or blocks other rows.
            SQLExecuteNoError("ALTER TABLE bon DROP CONSTRAINT bon_no_bon_key cascade;");
            // sequencephoto cascades to listesequencephoto and magasinphoto and is cleared with
            // SET NULL in critmod, membre and the si_ tables. profil and societe refer to it with
            // no ON DELETE rule, so their rows refuse the delete.
            SQLExecuteNoError("ALTER TABLE sequencephoto DROP CONSTRAINT sequencephoto_no_sequencephoto_key cascade;");

            #endregion

            #region Recup du script

            // Primary and unique keys are added before any foreign key, because a foreign key
            // needs a unique index on the column it references. ONLY keeps each constraint off
            // child tables. A constraint that already exists only makes its statement fail, and
            // the failure is ignored.
            SQLExecuteNoError("ALTER TABLE ONLY achats\r\n    ADD CONSTRAINT achats_pkey PRIMARY KEY (no_achats);");

            // adresses_pkey must exist before the four foreign keys below that point at
            // adresses(no_adresses): familleclient's, which cascades, and those of si_colis,
            // si_entcde_adr_liv and si_entcdecli, which restrict. A primary key also makes
            // no_adresses NOT NULL, so the ADD fails if any row holds a null or a repeated number.
            SQLExecuteNoError("ALTER TABLE ONLY adresses\r\n    ADD CONSTRAINT adresses_pkey PRIMARY KEY (no_adresses);");

            // The key spans three columns, so the same no_article may appear under one no_alerte
            // several times as long as no_alerte_article differs. All three columns become NOT
            // NULL.
            SQLExecuteNoError("ALTER TABLE ONLY alerte_article\r\n    ADD CONSTRAINT alerte_article_pkey PRIMARY KEY (no_alerte_article, no_article, no_alerte);");

            // alerte_article_fk_alerte cascades from this key, so deleting an alerte later removes
            // its alerte_article rows.
            SQLExecuteNoError("ALTER TABLE ONLY alerte\r\n    ADD CONSTRAINT alerte_pkey PRIMARY KEY (no_alerte);");

            // A UNIQUE constraint still accepts several rows with a null guid, because nulls never
            // compare equal; the primary key added next also forbids nulls in no_app_externe.
            SQLExecuteNoError("ALTER TABLE ONLY app_externe\r\n    ADD CONSTRAINT app_externe_guid_key UNIQUE (guid);");

            SQLExecuteNoError("ALTER TABLE ONLY app_externe\r\n    ADD CONSTRAINT app_externe_pkey PRIMARY KEY (no_app_externe);");

            // If article holds a duplicate or null no_article, this ADD fails. Every foreign key
            // below that references article(no_article), such as detcde's, detmvt's and detvte's,
            // then fails too, because PostgreSQL needs a unique key on the referenced column.
            SQLExecuteNoError("ALTER TABLE ONLY article\r\n    ADD CONSTRAINT article_pkey PRIMARY KEY (no_article);");

            SQLExecuteNoError("ALTER TABLE ONLY auths_log\r\n    ADD CONSTRAINT auths_log_pkey PRIMARY KEY (no_auths_log);");

            // banque is referenced by comptebanque with CASCADE and by remisebanque with RESTRICT,
            // so a banque named by a remisebanque row cannot be deleted, even though its
            // comptebanque rows would go.
            SQLExecuteNoError("ALTER TABLE ONLY banque\r\n    ADD CONSTRAINT banque_pkey PRIMARY KEY (no_banque);");

            // bon_pkey is the key that climailing, mailingmembre, modreg and si_modreg reference
            // below; without it all four ADD statements fail.
            SQLExecuteNoError("ALTER TABLE ONLY bon\r\n    ADD CONSTRAINT bon_pkey PRIMARY KEY (no_bon);");

            SQLExecuteNoError("ALTER TABLE ONLY cachemembre\r\n    ADD CONSTRAINT cachemembre_pkey PRIMARY KEY (no_cachemembre);");

            SQLExecuteNoError("ALTER TABLE ONLY caisses_log\r\n    ADD CONSTRAINT caisses_log_pkey PRIMARY KEY (no_caisses_log);");

            // carte_pkey must precede cartepointflottant_no_carte_fkey, codecarte_no_carte_fkey
            // and ligvte_no_carte_fkey, the three foreign keys below that reference it.
            SQLExecuteNoError("ALTER TABLE ONLY carte\r\n    ADD CONSTRAINT carte_pkey PRIMARY KEY (no_carte);");

            // One row per pair of typecarte and magasin: a second row with no_typecarte 2 and
            // no_magasin 5 is refused, while (2, 6) is accepted.
            SQLExecuteNoError("ALTER TABLE ONLY cartemagasin\r\n    ADD CONSTRAINT cartemagasin_pkey PRIMARY KEY (no_typecarte, no_magasin);");

            SQLExecuteNoError("ALTER TABLE ONLY cartepointflottant\r\n    ADD CONSTRAINT cartepointflottant_pkey PRIMARY KEY (no_cartepointflottant);");

            // The libelle unique keys on categorie1 to categorie4 were added by hand, so they are
            // not part of the script reproduced in this region.
            SQLExecuteNoError("ALTER TABLE ONLY categorie1\r\n    ADD CONSTRAINT categorie1_libelle_key UNIQUE (libelle);"); // Ajouté à la main

            // The libelle key just before and this primary key are separate rules: the libelle key
            // accepts several null libelle values, while no_categorie1 may be neither null nor
            // repeated. categorie2 to categorie4 repeat the same pair.
            SQLExecuteNoError("ALTER TABLE ONLY categorie1\r\n    ADD CONSTRAINT categorie1_pkey PRIMARY KEY (no_categorie1);");

            SQLExecuteNoError("ALTER TABLE ONLY categorie2\r\n    ADD CONSTRAINT categorie2_libelle_key UNIQUE (libelle);"); // Ajouté à la main

            SQLExecuteNoError("ALTER TABLE ONLY categorie2\r\n    ADD CONSTRAINT categorie2_pkey PRIMARY KEY (no_categorie2);");

            SQLExecuteNoError("ALTER TABLE ONLY categorie3\r\n    ADD CONSTRAINT categorie3_libelle_key UNIQUE (libelle);"); // Ajouté à la main

            SQLExecuteNoError("ALTER TABLE ONLY categorie3\r\n    ADD CONSTRAINT categorie3_pkey PRIMARY KEY (no_categorie3);");

            SQLExecuteNoError("ALTER TABLE ONLY categorie4\r\n    ADD CONSTRAINT categorie4_libelle_key UNIQUE (libelle);"); // Ajouté à la main

            SQLExecuteNoError("ALTER TABLE ONLY categorie4\r\n    ADD CONSTRAINT categorie4_pkey PRIMARY KEY (no_categorie4);");

            SQLExecuteNoError("ALTER TABLE ONLY clavierstactile\r\n    ADD CONSTRAINT clavierstactile_pkey PRIMARY KEY (no_clavierstactile);");

            SQLExecuteNoError("ALTER TABLE ONLY climailing\r\n    ADD CONSTRAINT climailing_pkey PRIMARY KEY (no_climailing);");

            SQLExecuteNoError("ALTER TABLE ONLY code\r\n    ADD CONSTRAINT code_pkey PRIMARY KEY (no_code);");

            SQLExecuteNoError("ALTER TABLE ONLY code_postal\r\n    ADD CONSTRAINT code_postal_pkey PRIMARY KEY (no_code_postal);");

            // (no_code, no_carte) makes each pair of code and carte unique. One code may sit on
            // several cartes and one carte may carry several codes, but the same pair cannot be
            // stored twice.
            SQLExecuteNoError("ALTER TABLE ONLY codecarte\r\n    ADD CONSTRAINT codecarte_pkey PRIMARY KEY (no_code, no_carte);");

            // Three columns form the key, so one code may appear several times at one location
            // when id_piece differs.
            SQLExecuteNoError("ALTER TABLE ONLY codelocation\r\n    ADD CONSTRAINT codelocation_pkey PRIMARY KEY (no_location, no_code, id_piece);");

            SQLExecuteNoError("ALTER TABLE ONLY colisgrille\r\n    ADD CONSTRAINT colisgrille_pkey PRIMARY KEY (no_colisgrille);");

            SQLExecuteNoError("ALTER TABLE ONLY colistaille\r\n    ADD CONSTRAINT colistaille_pkey PRIMARY KEY (no_colistaille);");

            SQLExecuteNoError("ALTER TABLE ONLY collection\r\n    ADD CONSTRAINT collection_pkey PRIMARY KEY (no_collection);");

            SQLExecuteNoError("ALTER TABLE ONLY compte\r\n    ADD CONSTRAINT compte_pkey PRIMARY KEY (no_compte);");

            SQLExecuteNoError("ALTER TABLE ONLY comptebanque\r\n    ADD CONSTRAINT comptebanque_pkey PRIMARY KEY (no_comptebanque);");

            SQLExecuteNoError("ALTER TABLE ONLY compterpassage\r\n    ADD CONSTRAINT compterpassage_pkey PRIMARY KEY (no_compterpassage);");

            SQLExecuteNoError("ALTER TABLE ONLY contactfournisseur\r\n    ADD CONSTRAINT contactfournisseur_pkey PRIMARY KEY (no_contactfournisseur);");

            SQLExecuteNoError("ALTER TABLE ONLY contactmarque\r\n    ADD CONSTRAINT contactmarque_pkey PRIMARY KEY (no_contactmarque);");

            SQLExecuteNoError("ALTER TABLE ONLY cp_carte\r\n    ADD CONSTRAINT cp_carte_pkey PRIMARY KEY (no_cp_carte);");

            // One cp_magasin row per pair of cp_param and magasin; both halves cascade on delete
            // below.
            SQLExecuteNoError("ALTER TABLE ONLY cp_magasin\r\n    ADD CONSTRAINT cp_magasin_pkey PRIMARY KEY (no_cp_param, no_magasin);");

            SQLExecuteNoError("ALTER TABLE ONLY cp_param\r\n    ADD CONSTRAINT cp_param_pkey PRIMARY KEY (no_cp_param);");

            SQLExecuteNoError("ALTER TABLE ONLY cpt_compte\r\n    ADD CONSTRAINT cpt_compte_pkey PRIMARY KEY (no_cpt_compte);");

            SQLExecuteNoError("ALTER TABLE ONLY cpt_journal\r\n    ADD CONSTRAINT cpt_journal_pkey PRIMARY KEY (no_cpt_journal);");

            SQLExecuteNoError("ALTER TABLE ONLY cpt_liencomptarfs\r\n    ADD CONSTRAINT cpt_liencomptarfs_pkey PRIMARY KEY (no_cpt_liencomptarfs);");

            // Because no_code alone is unique, each code appears in at most one critcode row,
            // whatever its no_critmod and no_libtaille. The three-column primary key added next is
            // then unique automatically and adds its NOT NULL rule on all three columns.
            SQLExecuteNoError("ALTER TABLE ONLY critcode\r\n    ADD CONSTRAINT critcode_no_code_key UNIQUE (no_code);");

            SQLExecuteNoError("ALTER TABLE ONLY critcode\r\n    ADD CONSTRAINT critcode_pkey PRIMARY KEY (no_critmod, no_libtaille, no_code);");

            SQLExecuteNoError("ALTER TABLE ONLY critmod\r\n    ADD CONSTRAINT critmod_pkey PRIMARY KEY (no_critmod);");

            SQLExecuteNoError("ALTER TABLE ONLY critmodchauto\r\n    ADD CONSTRAINT critmodchauto_pkey PRIMARY KEY (no_critmodchauto);");

            SQLExecuteNoError("ALTER TABLE ONLY critmodtypecarte\r\n    ADD CONSTRAINT critmodtypecarte_pkey PRIMARY KEY (no_critmodtypecarte);");

            SQLExecuteNoError("ALTER TABLE ONLY crontab\r\n    ADD CONSTRAINT crontab_pkey PRIMARY KEY (no_crontab);");

            SQLExecuteNoError("ALTER TABLE ONLY definitions\r\n    ADD CONSTRAINT definitions_pkey PRIMARY KEY (no_definitions);");

            // uid gets its own unique key beside the primary key on no_definitions, so two
            // definitions rows cannot share a non-null uid.
            // mini_report_profil_no_definitions_fkey, added below, cascades from no_definitions,
            // not from uid.
            SQLExecuteNoError("ALTER TABLE ONLY definitions\r\n    ADD CONSTRAINT definitions_uid_key UNIQUE (uid);");

            SQLExecuteNoError("ALTER TABLE ONLY detcde\r\n    ADD CONSTRAINT detcde_pkey PRIMARY KEY (no_detcde);");

            SQLExecuteNoError("ALTER TABLE ONLY detlog\r\n    ADD CONSTRAINT detlog_pkey PRIMARY KEY (no_detlog);");

            SQLExecuteNoError("ALTER TABLE ONLY detmvt\r\n    ADD CONSTRAINT detmvt_pkey PRIMARY KEY (no_detmvt);");

            SQLExecuteNoError("ALTER TABLE ONLY detplan\r\n    ADD CONSTRAINT detplan_pkey PRIMARY KEY (no_detplan);");

            SQLExecuteNoError("ALTER TABLE ONLY dettar\r\n    ADD CONSTRAINT dettar_pkey PRIMARY KEY (no_dettar);");

            // achats_no_detvte_fkey, the only foreign key below to detvte, needs this primary key
            // to exist.
            SQLExecuteNoError("ALTER TABLE ONLY detvte\r\n    ADD CONSTRAINT detvte_pkey PRIMARY KEY (no_detvte);");

            SQLExecuteNoError("ALTER TABLE ONLY dispotaille\r\n    ADD CONSTRAINT dispotaille_pkey PRIMARY KEY (no_dispotaille);");

            SQLExecuteNoError("ALTER TABLE ONLY entar\r\n    ADD CONSTRAINT entar_pkey PRIMARY KEY (no_entar);");

            SQLExecuteNoError("ALTER TABLE ONLY entcde\r\n    ADD CONSTRAINT entcde_pkey PRIMARY KEY (no_entcde);");

            // Since entech_no_entech_key was dropped at the start, this primary key is the one
            // that entcde_entech_fkey, entmvt_no_entech_fkey and ligech_no_entech_fkey rely on
            // below. If it fails, all three fail.
            SQLExecuteNoError("ALTER TABLE ONLY entech\r\n    ADD CONSTRAINT entech_pkey PRIMARY KEY (no_entech);");

            SQLExecuteNoError("ALTER TABLE ONLY entinvbar\r\n    ADD CONSTRAINT entinvbar_pkey PRIMARY KEY (no_entinvbar);");

            SQLExecuteNoError("ALTER TABLE ONLY entmail\r\n    ADD CONSTRAINT entmail_pkey PRIMARY KEY (no_entmail);");

            SQLExecuteNoError("ALTER TABLE ONLY entmvt\r\n    ADD CONSTRAINT entmvt_pkey PRIMARY KEY (no_entmvt);");

            SQLExecuteNoError("ALTER TABLE ONLY entmvtbar\r\n    ADD CONSTRAINT entmvtbar_pkey PRIMARY KEY (no_entmvtbar);");

            SQLExecuteNoError("ALTER TABLE ONLY entplan\r\n    ADD CONSTRAINT entplan_pkey PRIMARY KEY (no_entplan);");

            SQLExecuteNoError("ALTER TABLE ONLY entprixbar\r\n    ADD CONSTRAINT entprixbar_pkey PRIMARY KEY (no_entprixbar);");

            SQLExecuteNoError("ALTER TABLE ONLY entrecbar\r\n    ADD CONSTRAINT entrecbar_pkey PRIMARY KEY (no_entrecbar);");

            SQLExecuteNoError("ALTER TABLE ONLY entremisebanque\r\n    ADD CONSTRAINT entremisebanque_pkey PRIMARY KEY (no_entremisebanque);");

            SQLExecuteNoError("ALTER TABLE ONLY enttrabar\r\n    ADD CONSTRAINT enttrabar_pkey PRIMARY KEY (no_enttrabar);");

            SQLExecuteNoError("ALTER TABLE ONLY entvte\r\n    ADD CONSTRAINT entvte_pkey PRIMARY KEY (no_entvte);");

            SQLExecuteNoError("ALTER TABLE ONLY etiquette\r\n    ADD CONSTRAINT etiquette_pkey PRIMARY KEY (no_etiquette);");

            SQLExecuteNoError("ALTER TABLE ONLY facture\r\n    ADD CONSTRAINT facture_pkey PRIMARY KEY (no_facture);");

            // famille keeps two unique columns after this: code_rf through this key and no_famille
            // through the primary key added next.
            SQLExecuteNoError("ALTER TABLE ONLY famille\r\n    ADD CONSTRAINT famille_code_rf_key UNIQUE (code_rf);");

            SQLExecuteNoError("ALTER TABLE ONLY famille\r\n    ADD CONSTRAINT famille_pkey PRIMARY KEY (no_famille);");

            SQLExecuteNoError("ALTER TABLE ONLY familleclient\r\n    ADD CONSTRAINT familleclient_pkey PRIMARY KEY (no_familleclient);");

            // One row per pair of familleclient and comptebanque; both foreign keys on this table
            // cascade.
            SQLExecuteNoError("ALTER TABLE ONLY familleclientcomptebanque\r\n    ADD CONSTRAINT familleclientcomptebanque_pkey PRIMARY KEY (no_familleclient, no_comptebanque);");

            SQLExecuteNoError("ALTER TABLE ONLY filecontrol\r\n    ADD CONSTRAINT filecontrol_pkey PRIMARY KEY (no_filecontrol);");

            SQLExecuteNoError("ALTER TABLE ONLY fournisseur\r\n    ADD CONSTRAINT fournisseur_pkey PRIMARY KEY (no_fournisseur);");

            // The pair is ordered (no_comptebanque, no_fournisseur), the reverse of the table
            // name. The order affects only the index, not which pairs are allowed.
            SQLExecuteNoError("ALTER TABLE ONLY fournisseurbanque\r\n    ADD CONSTRAINT fournisseurbanque_pkey PRIMARY KEY (no_comptebanque, no_fournisseur);");

            SQLExecuteNoError("ALTER TABLE ONLY gamme_prix\r\n    ADD CONSTRAINT gamme_prix_pkey PRIMARY KEY (no_gamme_prix);");

            SQLExecuteNoError("ALTER TABLE ONLY gestioncaisse\r\n    ADD CONSTRAINT gestioncaisse_pkey PRIMARY KEY (no_gestioncaisse);");

            // ordre numbers the rows inside one grille_tarifaire: ordre 1 may appear in every
            // grid, but only once in each.
            SQLExecuteNoError("ALTER TABLE ONLY grille_prix\r\n    ADD CONSTRAINT grille_prix_pkey PRIMARY KEY (no_grille_tarifaire, ordre);");

            SQLExecuteNoError("ALTER TABLE ONLY grille_qte\r\n    ADD CONSTRAINT grille_qte_pkey PRIMARY KEY (no_grille_qte);");

            // Two grille_taille rows cannot share a libelle. If the table already holds a repeated
            // libelle, this ADD fails and the rest go on.
            SQLExecuteNoError("ALTER TABLE ONLY grille_taille\r\n    ADD CONSTRAINT grille_taille_libelle_key UNIQUE (libelle);");

            SQLExecuteNoError("ALTER TABLE ONLY grille_taille\r\n    ADD CONSTRAINT grille_taille_pkey PRIMARY KEY (no_grille_taille);");

            SQLExecuteNoError("ALTER TABLE ONLY grille_tarifaire\r\n    ADD CONSTRAINT grille_tarifaire_pkey PRIMARY KEY (no_grille_tarifaire);");

            // grilleniveau1 to grilleniveau4 each get a libelle unique key and a primary key.
            // liengrilleniveauN below links them to niveauN, with CASCADE on both sides.
            SQLExecuteNoError("ALTER TABLE ONLY grilleniveau1\r\n    ADD CONSTRAINT grilleniveau1_libelle_key UNIQUE (libelle);");

            SQLExecuteNoError("ALTER TABLE ONLY grilleniveau1\r\n    ADD CONSTRAINT grilleniveau1_pkey PRIMARY KEY (no_grilleniveau1);");

            SQLExecuteNoError("ALTER TABLE ONLY grilleniveau2\r\n    ADD CONSTRAINT grilleniveau2_libelle_key UNIQUE (libelle);");

            SQLExecuteNoError("ALTER TABLE ONLY grilleniveau2\r\n    ADD CONSTRAINT grilleniveau2_pkey PRIMARY KEY (no_grilleniveau2);");

            SQLExecuteNoError("ALTER TABLE ONLY grilleniveau3\r\n    ADD CONSTRAINT grilleniveau3_libelle_key UNIQUE (libelle);");

            SQLExecuteNoError("ALTER TABLE ONLY grilleniveau3\r\n    ADD CONSTRAINT grilleniveau3_pkey PRIMARY KEY (no_grilleniveau3);");

            SQLExecuteNoError("ALTER TABLE ONLY grilleniveau4\r\n    ADD CONSTRAINT grilleniveau4_libelle_key UNIQUE (libelle);");

            SQLExecuteNoError("ALTER TABLE ONLY grilleniveau4\r\n    ADD CONSTRAINT grilleniveau4_pkey PRIMARY KEY (no_grilleniveau4);");

            SQLExecuteNoError("ALTER TABLE ONLY groupe_magasins\r\n    ADD CONSTRAINT groupe_magasins_libelle_key UNIQUE (libelle);");

            // Named groupe_magasins_pk rather than _pkey. magasin_groupe_groupemags_fk and
            // rep_replicateur_groupe_magasins_fkey both reference this key.
            SQLExecuteNoError("ALTER TABLE ONLY groupe_magasins\r\n    ADD CONSTRAINT groupe_magasins_pk PRIMARY KEY (no_groupe_magasins);");

            // A profil may belong to several groupe_profils, but only once to each.
            SQLExecuteNoError("ALTER TABLE ONLY groupe_profils_composition\r\n    ADD CONSTRAINT groupe_profils_composition_pkey PRIMARY KEY (no_profil, no_groupe_profils);");

            // groupname is unique, so two groupe_profils rows cannot share a non-null name.
            SQLExecuteNoError("ALTER TABLE ONLY groupe_profils\r\n    ADD CONSTRAINT groupe_profils_groupname_key UNIQUE (groupname);");

            SQLExecuteNoError("ALTER TABLE ONLY groupe_profils\r\n    ADD CONSTRAINT groupe_profils_pkey PRIMARY KEY (no_groupe_profils);");

            SQLExecuteNoError("ALTER TABLE ONLY groupe_taxe\r\n    ADD CONSTRAINT groupe_taxe_pkey PRIMARY KEY (no_groupe_taxe);");

            SQLExecuteNoError("ALTER TABLE ONLY groupetheme\r\n    ADD CONSTRAINT groupetheme_pkey PRIMARY KEY (no_groupetheme);");

            // The key covers only no_marque and no_sous_famille, yet no_grille_taille also carries
            // a foreign key below. One marque and sous_famille pair can therefore hold only one
            // grille_taille.
            SQLExecuteNoError("ALTER TABLE ONLY gt_rfs_marque\r\n    ADD CONSTRAINT gt_rfs_marque_pkey PRIMARY KEY (no_marque, no_sous_famille);");

            SQLExecuteNoError("ALTER TABLE ONLY historique\r\n    ADD CONSTRAINT historique_pkey PRIMARY KEY (no_historique);");

            SQLExecuteNoError("ALTER TABLE ONLY imessage\r\n    ADD CONSTRAINT imessage_pkey PRIMARY KEY (no_imessage);");

            SQLExecuteNoError("ALTER TABLE ONLY imessageprofil\r\n    ADD CONSTRAINT imessageprofil_pkey PRIMARY KEY (no_imessageprofil);");

            // internaldatas, maxcodebarre, maxtable and mappage are keyed on name or type columns,
            // not on a no_ number.
            SQLExecuteNoError("ALTER TABLE ONLY internaldatas\r\n    ADD CONSTRAINT internaldatas_pkey PRIMARY KEY (data_name);");

            SQLExecuteNoError("ALTER TABLE ONLY internalqueuedworks\r\n    ADD CONSTRAINT internalqueuedworks_pkey PRIMARY KEY (no_internalqueuedworks);");

            SQLExecuteNoError("ALTER TABLE ONLY invarticle\r\n    ADD CONSTRAINT invarticle_pkey PRIMARY KEY (no_invarticle);");

            SQLExecuteNoError("ALTER TABLE ONLY invcode\r\n    ADD CONSTRAINT invcode_pkey PRIMARY KEY (no_invcode);");

            SQLExecuteNoError("ALTER TABLE ONLY invcritmod\r\n    ADD CONSTRAINT invcritmod_pkey PRIMARY KEY (no_invcritmod);");

            SQLExecuteNoError("ALTER TABLE ONLY invent\r\n    ADD CONSTRAINT invent_pkey PRIMARY KEY (no_invent);");

            SQLExecuteNoError("ALTER TABLE ONLY invmagasin\r\n    ADD CONSTRAINT invmagasin_pkey PRIMARY KEY (no_invmagasin);");

            // (no_invmagasin, no_article) lets each article appear once per invmagasin row.
            SQLExecuteNoError("ALTER TABLE ONLY invnewarticle\r\n    ADD CONSTRAINT invnewarticle_pkey PRIMARY KEY (no_invmagasin, no_article);");

            // The same article-level rule for critmod: one invnewcritmod row per critmod and
            // invent.
            SQLExecuteNoError("ALTER TABLE ONLY invnewcritmod\r\n    ADD CONSTRAINT invnewcritmod_pkey PRIMARY KEY (no_critmod, no_invent);");

            // The constraint name does not begin with its table name: it belongs to remiseaveugle.
            SQLExecuteNoError("ALTER TABLE ONLY remiseaveugle\r\n    ADD CONSTRAINT k_entvte_reglement UNIQUE (no_entvte, no_reglement);");

            SQLExecuteNoError("ALTER TABLE ONLY libtaille\r\n    ADD CONSTRAINT libtaille_pkey PRIMARY KEY (no_libtaille);");

            // One lienfourmarque row per pair of fournisseur and marque; deleting either side
            // removes the link.
            SQLExecuteNoError("ALTER TABLE ONLY lienfourmarque\r\n    ADD CONSTRAINT lienfourmarque_pkey PRIMARY KEY (no_fournisseur, no_marque);");

            SQLExecuteNoError("ALTER TABLE ONLY liengrilleniveau1\r\n    ADD CONSTRAINT liengrilleniveau1_pkey PRIMARY KEY (no_liengrilleniveau1);");

            SQLExecuteNoError("ALTER TABLE ONLY liengrilleniveau2\r\n    ADD CONSTRAINT liengrilleniveau2_pkey PRIMARY KEY (no_liengrilleniveau2);");

            SQLExecuteNoError("ALTER TABLE ONLY liengrilleniveau3\r\n    ADD CONSTRAINT liengrilleniveau3_pkey PRIMARY KEY (no_liengrilleniveau3);");

            SQLExecuteNoError("ALTER TABLE ONLY liengrilleniveau4\r\n    ADD CONSTRAINT liengrilleniveau4_pkey PRIMARY KEY (no_liengrilleniveau4);");

            // One lienrecbar row per pair of entcde and entrecbar.
            SQLExecuteNoError("ALTER TABLE ONLY lienrecbar\r\n    ADD CONSTRAINT lienrecbar_pkey PRIMARY KEY (no_entcde, no_entrecbar);");

            // no_enttra is part of this key, but no foreign key below checks it; only no_enttrabar
            // is tied to a table, enttrabar.
            SQLExecuteNoError("ALTER TABLE ONLY lientrabar\r\n    ADD CONSTRAINT lientrabar_pkey PRIMARY KEY (no_enttra, no_enttrabar);");

            SQLExecuteNoError("ALTER TABLE ONLY ligcde\r\n    ADD CONSTRAINT ligcde_pkey PRIMARY KEY (no_ligcde);");

            SQLExecuteNoError("ALTER TABLE ONLY ligech\r\n    ADD CONSTRAINT ligech_pkey PRIMARY KEY (no_ligech);");

            SQLExecuteNoError("ALTER TABLE ONLY ligmvt\r\n    ADD CONSTRAINT ligmvt_pkey PRIMARY KEY (no_ligmvt);");

            SQLExecuteNoError("ALTER TABLE ONLY ligvte\r\n    ADD CONSTRAINT ligvte_pkey PRIMARY KEY (no_ligvte);");

            // One ligvtecdecli row per pair of ligvte and si_entcdecli.
            SQLExecuteNoError("ALTER TABLE ONLY ligvtecdecli\r\n    ADD CONSTRAINT ligvtecdecli_pkey PRIMARY KEY (no_ligvte, no_si_entcdecli);");

            SQLExecuteNoError("ALTER TABLE ONLY ligvtefacture\r\n    ADD CONSTRAINT ligvtefacture_pkey PRIMARY KEY (no_ligvtefacture);");

            // As with grille_prix, ordre is unique only within one gamme_prix.
            SQLExecuteNoError("ALTER TABLE ONLY liste_gamme_prix\r\n    ADD CONSTRAINT liste_gamme_prix_pkey PRIMARY KEY (no_gamme_prix, ordre);");

            SQLExecuteNoError("ALTER TABLE ONLY liste_grille_qte\r\n    ADD CONSTRAINT liste_grille_qte_pkey PRIMARY KEY (no_liste_grille_qte);");

            SQLExecuteNoError("ALTER TABLE ONLY listediffusion\r\n    ADD CONSTRAINT listediffusion_pkey PRIMARY KEY (no_listediffusion);");

            // Three columns form the key, so one photo may appear several times in one
            // sequencephoto as long as index differs.
            SQLExecuteNoError("ALTER TABLE ONLY listesequencephoto\r\n    ADD CONSTRAINT listesequencephoto_pkey PRIMARY KEY (no_photo, no_sequencephoto, index);");

            SQLExecuteNoError("ALTER TABLE ONLY location\r\n    ADD CONSTRAINT location_pkey PRIMARY KEY (no_location);");

            SQLExecuteNoError("ALTER TABLE ONLY logapplicatif\r\n    ADD CONSTRAINT logapplicatif_pkey PRIMARY KEY (no_logapplicatif);");

            SQLExecuteNoError("ALTER TABLE ONLY lot\r\n    ADD CONSTRAINT lot_pkey PRIMARY KEY (no_lot);");

            SQLExecuteNoError("ALTER TABLE ONLY lotcomposant\r\n    ADD CONSTRAINT lotcomposant_pkey PRIMARY KEY (no_lotcomposant);");

            SQLExecuteNoError("ALTER TABLE ONLY lotplan\r\n    ADD CONSTRAINT lotplan_pkey PRIMARY KEY (no_lotplan);");

            SQLExecuteNoError("ALTER TABLE ONLY lotprix\r\n    ADD CONSTRAINT lotprix_pkey PRIMARY KEY (no_lotprix);");

            // Two magasin rows cannot share a code_magasin; rows whose code_magasin is null are
            // not compared with each other.
            SQLExecuteNoError("ALTER TABLE ONLY magasin\r\n    ADD CONSTRAINT magasin_code_magasin_key UNIQUE (code_magasin);");

            SQLExecuteNoError("ALTER TABLE ONLY magasin_groupe\r\n    ADD CONSTRAINT magasin_groupe_pk PRIMARY KEY (no_magasin_groupe);");

            // magasin_pkey has to exist before the many foreign keys below that reference
            // magasin(no_magasin). If it fails, every one of them fails with it.
            SQLExecuteNoError("ALTER TABLE ONLY magasin\r\n    ADD CONSTRAINT magasin_pkey PRIMARY KEY (no_magasin);");

            // One magasinphoto row per sequencephoto, magasin and type, so the same sequencephoto
            // may be linked to one magasin under several type values.
            SQLExecuteNoError("ALTER TABLE ONLY magasinphoto\r\n    ADD CONSTRAINT magasinphoto_pkey PRIMARY KEY (no_sequencephoto, no_magasin, type);");

            SQLExecuteNoError("ALTER TABLE ONLY mailing\r\n    ADD CONSTRAINT mailing_pkey PRIMARY KEY (no_mailing);");

            // One mailingmembre row per pair of mailing and membre.
            SQLExecuteNoError("ALTER TABLE ONLY mailingmembre\r\n    ADD CONSTRAINT mailingmembre_pkey PRIMARY KEY (no_mailing, no_membre);");

            // mappage is keyed on the pair (nomtable, vno_interne), so a vno_interne may repeat
            // across tables but not within one nomtable.
            SQLExecuteNoError("ALTER TABLE ONLY mappage\r\n    ADD CONSTRAINT mappage_pkey PRIMARY KEY (nomtable, vno_interne);");

            // One marque_gt row per pair of marque and grille_taille.
            SQLExecuteNoError("ALTER TABLE ONLY marque_gt\r\n    ADD CONSTRAINT marque_gt_pkey PRIMARY KEY (no_marque, no_grille_taille);");

            SQLExecuteNoError("ALTER TABLE ONLY marque\r\n    ADD CONSTRAINT marque_pkey PRIMARY KEY (no_marque);");

            SQLExecuteNoError("ALTER TABLE ONLY maxcodebarre\r\n    ADD CONSTRAINT maxcodebarre_pkey PRIMARY KEY (type);");

            SQLExecuteNoError("ALTER TABLE ONLY maxtable\r\n    ADD CONSTRAINT maxtable_pkey PRIMARY KEY (nomtable);");

            SQLExecuteNoError("ALTER TABLE ONLY mega_mappage_category\r\n    ADD CONSTRAINT mega_mappage_category_pkey PRIMARY KEY (no_mega_mappage_category);");

            // Within one mega_mappage_category, a no_interne may appear only once; the same
            // no_interne is allowed under different categories.
            SQLExecuteNoError("ALTER TABLE ONLY mega_mappage_item\r\n    ADD CONSTRAINT mega_mappage_item_no_interne_unique UNIQUE (no_mega_mappage_category, no_interne);");

            SQLExecuteNoError("ALTER TABLE ONLY mega_mappage_item\r\n    ADD CONSTRAINT mega_mappage_item_pkey PRIMARY KEY (no_mega_mappage_item);");

            SQLExecuteNoError("ALTER TABLE ONLY mega_mappage_map\r\n    ADD CONSTRAINT mega_mappage_map_pkey PRIMARY KEY (no_mega_mappage_map);");

            SQLExecuteNoError("ALTER TABLE ONLY membre\r\n    ADD CONSTRAINT membre_pkey PRIMARY KEY (no_membre);");

            // Both columns point at membre below. The key stores each ordered pair once, so (1, 2)
            // and (2, 1) are still two different rows.
            SQLExecuteNoError("ALTER TABLE ONLY membrenotdouble\r\n    ADD CONSTRAINT membrenotdouble_pkey PRIMARY KEY (no_membrenotdouble, no_membredouble);");

            SQLExecuteNoError("ALTER TABLE ONLY mini_report_profil\r\n    ADD CONSTRAINT mini_report_profil_pkey PRIMARY KEY (no_mini_report_profil);");

            // This unique key spans three columns and has no NOT NULL rule, so rows with a null in
            // any of location, no_profil or no_definitions are never in conflict.
            SQLExecuteNoError("ALTER TABLE ONLY mini_report_profil\r\n    ADD CONSTRAINT mini_report_profil_unique UNIQUE (location, no_profil, no_definitions);");

            SQLExecuteNoError("ALTER TABLE ONLY modcrit\r\n    ADD CONSTRAINT modcrit_pkey PRIMARY KEY (no_modcrit);");

            SQLExecuteNoError("ALTER TABLE ONLY modele\r\n    ADD CONSTRAINT modele_pkey PRIMARY KEY (no_modele);");

            SQLExecuteNoError("ALTER TABLE ONLY modreg\r\n    ADD CONSTRAINT modreg_pkey PRIMARY KEY (no_modreg);");

            // One module row per pair of profil and nommodule.
            SQLExecuteNoError("ALTER TABLE ONLY module\r\n    ADD CONSTRAINT module_pkey PRIMARY KEY (no_profil, no_nommodule);");

            SQLExecuteNoError("ALTER TABLE ONLY monnaies\r\n    ADD CONSTRAINT monnaies_pkey PRIMARY KEY (no_monnaies);");

            SQLExecuteNoError("ALTER TABLE ONLY mr_filtre\r\n    ADD CONSTRAINT mr_filtre_pkey PRIMARY KEY (no_mr_filtre);");

            SQLExecuteNoError("ALTER TABLE ONLY mvtcde\r\n    ADD CONSTRAINT mvtcde_pkey PRIMARY KEY (no_mvtcde);");

            SQLExecuteNoError("ALTER TABLE ONLY mvtcode\r\n    ADD CONSTRAINT mvtcode_pkey PRIMARY KEY (no_mvtcode);");

            SQLExecuteNoError("ALTER TABLE ONLY mvtdet\r\n    ADD CONSTRAINT mvtdet_pkey PRIMARY KEY (no_mvtdet);");

            SQLExecuteNoError("ALTER TABLE ONLY mvtdetdate\r\n    ADD CONSTRAINT mvtdetdate_pkey PRIMARY KEY (no_mvtdetdate);");

            SQLExecuteNoError("ALTER TABLE ONLY mvtent\r\n    ADD CONSTRAINT mvtent_pkey PRIMARY KEY (no_mvtent);");

            SQLExecuteNoError("ALTER TABLE ONLY mvtlig\r\n    ADD CONSTRAINT mvtlig_pkey PRIMARY KEY (no_mvtlig);");

            SQLExecuteNoError("ALTER TABLE ONLY mvtmagasin\r\n    ADD CONSTRAINT mvtmagasin_pkey PRIMARY KEY (no_mvtmagasin);");

            SQLExecuteNoError("ALTER TABLE ONLY mvtmagasinfacture\r\n    ADD CONSTRAINT mvtmagasinfacture_pkey PRIMARY KEY (no_mvtmagasinfacture);");

            // One mvtmagasinlien row per ordered pair of mvtmagasin rows; the two columns point at
            // the same table.
            SQLExecuteNoError("ALTER TABLE ONLY mvtmagasinlien\r\n    ADD CONSTRAINT mvtmagasinlien_pkey PRIMARY KEY (no_mvtmagasinref, no_mvtmagasinvers);");

            SQLExecuteNoError("ALTER TABLE ONLY mvtrec\r\n    ADD CONSTRAINT mvtrec_pkey PRIMARY KEY (no_mvtrec);");

            SQLExecuteNoError("ALTER TABLE ONLY niveau1\r\n    ADD CONSTRAINT niveau1_libelle_key UNIQUE (libelle);");

            SQLExecuteNoError("ALTER TABLE ONLY niveau1\r\n    ADD CONSTRAINT niveau1_pkey PRIMARY KEY (no_niveau1);");

            SQLExecuteNoError("ALTER TABLE ONLY niveau2\r\n    ADD CONSTRAINT niveau2_libelle_key UNIQUE (libelle);");

            SQLExecuteNoError("ALTER TABLE ONLY niveau2\r\n    ADD CONSTRAINT niveau2_pkey PRIMARY KEY (no_niveau2);");

            SQLExecuteNoError("ALTER TABLE ONLY niveau3\r\n    ADD CONSTRAINT niveau3_libelle_key UNIQUE (libelle);");

            SQLExecuteNoError("ALTER TABLE ONLY niveau3\r\n    ADD CONSTRAINT niveau3_pkey PRIMARY KEY (no_niveau3);");

            SQLExecuteNoError("ALTER TABLE ONLY niveau4\r\n    ADD CONSTRAINT niveau4_libelle_key UNIQUE (libelle);");

            SQLExecuteNoError("ALTER TABLE ONLY niveau4\r\n    ADD CONSTRAINT niveau4_pkey PRIMARY KEY (no_niveau4);");

            SQLExecuteNoError("ALTER TABLE ONLY nommodule\r\n    ADD CONSTRAINT nommodule_pkey PRIMARY KEY (no_nommodule);");

            // The primary key of nomproduit is no_libelleproduit, and
            // detvte_no_libelleproduit_fkey references it under that name.
            SQLExecuteNoError("ALTER TABLE ONLY nomproduit\r\n    ADD CONSTRAINT nomproduit_pkey PRIMARY KEY (no_libelleproduit);");

            SQLExecuteNoError("ALTER TABLE ONLY nomrfs\r\n    ADD CONSTRAINT nomrfs_pkey PRIMARY KEY (no_nomrfs);");

            SQLExecuteNoError("ALTER TABLE ONLY objectif\r\n    ADD CONSTRAINT objectif_pkey PRIMARY KEY (no_objectif);");

            // objectifs_vendeur gets both a unique key and a primary key on the same column, so
            // two indexes cover no_objectifs_vendeur.
            SQLExecuteNoError("ALTER TABLE ONLY objectifs_vendeur\r\n    ADD CONSTRAINT objectifs_vendeur_no_objectifs_vendeur_key UNIQUE (no_objectifs_vendeur);");

            SQLExecuteNoError("ALTER TABLE ONLY objectifs_vendeur\r\n    ADD CONSTRAINT objectifs_vendeur_pkey PRIMARY KEY (no_objectifs_vendeur);");

            // operations gets three separate uniqueness rules: op_id here, pk_id as the primary
            // key, and the pair (priority, oa) below.
            SQLExecuteNoError("ALTER TABLE ONLY operations\r\n    ADD CONSTRAINT operations_k_op_id UNIQUE (op_id);");

            SQLExecuteNoError("ALTER TABLE ONLY operations\r\n    ADD CONSTRAINT operations_pkey PRIMARY KEY (pk_id);");

            // Two operations rows cannot share the same priority and oa pair, though a null in
            // either column escapes the check.
            SQLExecuteNoError("ALTER TABLE ONLY operations\r\n    ADD CONSTRAINT operations_priority_oa UNIQUE (priority, oa);");

            SQLExecuteNoError("ALTER TABLE ONLY palierguelte\r\n    ADD CONSTRAINT palierguelte_pkey PRIMARY KEY (no_palierguelte);");

            SQLExecuteNoError("ALTER TABLE ONLY pamonnaies\r\n    ADD CONSTRAINT pamonnaies_pkey PRIMARY KEY (no_pamonnaies);");

            SQLExecuteNoError("ALTER TABLE ONLY param_ch\r\n    ADD CONSTRAINT param_ch_pkey PRIMARY KEY (no_param_ch);");

            SQLExecuteNoError("ALTER TABLE ONLY param_et\r\n    ADD CONSTRAINT param_et_pkey PRIMARY KEY (no_param_et);");

            SQLExecuteNoError("ALTER TABLE ONLY param_referencier\r\n    ADD CONSTRAINT param_referencier_pkey PRIMARY KEY (no_param_referencier);");

            SQLExecuteNoError("ALTER TABLE ONLY paramchauto\r\n    ADD CONSTRAINT paramchauto_pkey PRIMARY KEY (no_paramchauto);");

            // This replaces the no_magasin key dropped at the start; uniqueness now applies to the
            // pair only.
            SQLExecuteNoError("ALTER TABLE ONLY paramchautomagasin\r\n    ADD CONSTRAINT paramchautomagasin_pkey PRIMARY KEY (no_paramchauto, no_magasin);");

            // params_key is unique in params_base here. The same rule is added for params_magasin,
            // params_magasin_profil and params_profil after this region.
            SQLExecuteNoError("ALTER TABLE ONLY params_base\r\n    ADD CONSTRAINT params_base_params_key_key UNIQUE (params_key);");

            SQLExecuteNoError("ALTER TABLE ONLY params_base\r\n    ADD CONSTRAINT params_base_pkey PRIMARY KEY (no_params_base);");

            SQLExecuteNoError("ALTER TABLE ONLY params_magasin\r\n    ADD CONSTRAINT params_magasin_pkey PRIMARY KEY (no_params_magasin);");

            SQLExecuteNoError("ALTER TABLE ONLY params_magasin_profil\r\n    ADD CONSTRAINT params_magasin_profil_pkey PRIMARY KEY (no_params_magasin_profil);");

            SQLExecuteNoError("ALTER TABLE ONLY params_profil\r\n    ADD CONSTRAINT params_profil_pkey PRIMARY KEY (no_params_profil);");

            SQLExecuteNoError("ALTER TABLE ONLY parites\r\n    ADD CONSTRAINT parites_pkey PRIMARY KEY (no_parites);");

            SQLExecuteNoError("ALTER TABLE ONLY pays\r\n    ADD CONSTRAINT pays_pkey PRIMARY KEY (no_pays);");

            SQLExecuteNoError("ALTER TABLE ONLY photo\r\n    ADD CONSTRAINT photo_pkey PRIMARY KEY (no_photo);");

            // ordre is unique within one piece_jointe, and no_piece_jointe_data stays the row's
            // own key.
            SQLExecuteNoError("ALTER TABLE ONLY piece_jointe_data\r\n    ADD CONSTRAINT piece_jointe_data_key UNIQUE (no_piece_jointe, ordre);");

            SQLExecuteNoError("ALTER TABLE ONLY piece_jointe_data\r\n    ADD CONSTRAINT piece_jointe_data_pkey PRIMARY KEY (no_piece_jointe_data);");

            SQLExecuteNoError("ALTER TABLE ONLY piece_jointe_imessage\r\n    ADD CONSTRAINT piece_jointe_imessage_pkey PRIMARY KEY (no_piece_jointe_imessage);");

            // A second piece_jointe row with the same size and md5 pair is refused.
            SQLExecuteNoError("ALTER TABLE ONLY piece_jointe\r\n    ADD CONSTRAINT piece_jointe_key UNIQUE (size, md5);");

            SQLExecuteNoError("ALTER TABLE ONLY piece_jointe\r\n    ADD CONSTRAINT piece_jointe_pkey PRIMARY KEY (no_piece_jointe);");

            SQLExecuteNoError("ALTER TABLE ONLY planguelte\r\n    ADD CONSTRAINT planguelte_libelle_key UNIQUE (libelle);");

            SQLExecuteNoError("ALTER TABLE ONLY planguelte\r\n    ADD CONSTRAINT planguelte_pkey PRIMARY KEY (no_planguelte);");

            SQLExecuteNoError("ALTER TABLE ONLY prepaimpression\r\n    ADD CONSTRAINT prepaimpression_pkey PRIMARY KEY (no_prepaimpression);");

            SQLExecuteNoError("ALTER TABLE ONLY priofournisseur\r\n    ADD CONSTRAINT priofournisseur_pkey PRIMARY KEY (no_priofournisseur);");

            SQLExecuteNoError("ALTER TABLE ONLY priomagasin\r\n    ADD CONSTRAINT priomagasin_pkey PRIMARY KEY (no_priomagasin);");

            // Each critmod has at most one prioreappro row.
            SQLExecuteNoError("ALTER TABLE ONLY prioreappro\r\n    ADD CONSTRAINT prioreappro_no_critmod_key UNIQUE (no_critmod);");

            SQLExecuteNoError("ALTER TABLE ONLY prioreappro\r\n    ADD CONSTRAINT prioreappro_pkey PRIMARY KEY (no_prioreappro);");

            SQLExecuteNoError("ALTER TABLE ONLY prixcode\r\n    ADD CONSTRAINT prixcode_pkey PRIMARY KEY (no_prixcode);");

            SQLExecuteNoError("ALTER TABLE ONLY profil\r\n    ADD CONSTRAINT profil_pkey PRIMARY KEY (no_profil);");

            // Two profil rows cannot share a non-null utilisateur.
            SQLExecuteNoError("ALTER TABLE ONLY profil\r\n    ADD CONSTRAINT profil_utilisateur_key UNIQUE (utilisateur);");

            SQLExecuteNoError("ALTER TABLE ONLY promogroup\r\n    ADD CONSTRAINT promogroup_pkey PRIMARY KEY (no_promogroup);");

            SQLExecuteNoError("ALTER TABLE ONLY promounite\r\n    ADD CONSTRAINT promounite_pkey PRIMARY KEY (no_promounite);");

            // code_rayon is unique alongside the no_rayon primary key.
            SQLExecuteNoError("ALTER TABLE ONLY rayon\r\n    ADD CONSTRAINT rayon_code_rayon_key UNIQUE (code_rayon);");

            SQLExecuteNoError("ALTER TABLE ONLY rayon\r\n    ADD CONSTRAINT rayon_pkey PRIMARY KEY (no_rayon);");

            SQLExecuteNoError("ALTER TABLE ONLY reccode\r\n    ADD CONSTRAINT reccode_pkey PRIMARY KEY (no_reccode);");

            SQLExecuteNoError("ALTER TABLE ONLY rechmodele\r\n    ADD CONSTRAINT rechmodele_pkey PRIMARY KEY (no_rechmodele);");

            SQLExecuteNoError("ALTER TABLE ONLY ref_categorie1\r\n    ADD CONSTRAINT ref_categorie1_pkey PRIMARY KEY (no_ref_categorie1);");

            SQLExecuteNoError("ALTER TABLE ONLY ref_categorie2\r\n    ADD CONSTRAINT ref_categorie2_pkey PRIMARY KEY (no_ref_categorie2);");

            SQLExecuteNoError("ALTER TABLE ONLY ref_categorie3\r\n    ADD CONSTRAINT ref_categorie3_pkey PRIMARY KEY (no_ref_categorie3);");

            SQLExecuteNoError("ALTER TABLE ONLY ref_categorie4\r\n    ADD CONSTRAINT ref_categorie4_pkey PRIMARY KEY (no_ref_categorie4);");

            SQLExecuteNoError("ALTER TABLE ONLY ref_collection\r\n    ADD CONSTRAINT ref_collection_pkey PRIMARY KEY (no_ref_collection);");

            SQLExecuteNoError("ALTER TABLE ONLY ref_famille\r\n    ADD CONSTRAINT ref_famille_pkey PRIMARY KEY (no_ref_famille);");

            SQLExecuteNoError("ALTER TABLE ONLY ref_magasin\r\n    ADD CONSTRAINT ref_magasin_pkey PRIMARY KEY (no_ref_magasin);");

            SQLExecuteNoError("ALTER TABLE ONLY ref_marque\r\n    ADD CONSTRAINT ref_marque_pkey PRIMARY KEY (no_ref_marque);");

            SQLExecuteNoError("ALTER TABLE ONLY ref_niveau1\r\n    ADD CONSTRAINT ref_niveau1_pkey PRIMARY KEY (no_ref_niveau1);");

            SQLExecuteNoError("ALTER TABLE ONLY ref_niveau2\r\n    ADD CONSTRAINT ref_niveau2_pkey PRIMARY KEY (no_ref_niveau2);");

            SQLExecuteNoError("ALTER TABLE ONLY ref_niveau3\r\n    ADD CONSTRAINT ref_niveau3_pkey PRIMARY KEY (no_ref_niveau3);");

            SQLExecuteNoError("ALTER TABLE ONLY ref_niveau4\r\n    ADD CONSTRAINT ref_niveau4_pkey PRIMARY KEY (no_ref_niveau4);");

            SQLExecuteNoError("ALTER TABLE ONLY ref_saison\r\n    ADD CONSTRAINT ref_saison_pkey PRIMARY KEY (no_ref_saison);");

            SQLExecuteNoError("ALTER TABLE ONLY ref_sous_famille\r\n    ADD CONSTRAINT ref_sous_famille_pkey PRIMARY KEY (no_ref_sous_famille);");

            SQLExecuteNoError("ALTER TABLE ONLY ref_taille\r\n    ADD CONSTRAINT ref_taille_pkey PRIMARY KEY (no_ref_taille);");

            SQLExecuteNoError("ALTER TABLE ONLY refedi\r\n    ADD CONSTRAINT refedi_pkey PRIMARY KEY (no_refedi);");

            SQLExecuteNoError("ALTER TABLE ONLY regech\r\n    ADD CONSTRAINT regech_pkey PRIMARY KEY (no_regech);");

            SQLExecuteNoError("ALTER TABLE ONLY reglement\r\n    ADD CONSTRAINT reglement_pkey PRIMARY KEY (no_reglement);");

            // Each type_reg value appears in at most one reglement row.
            SQLExecuteNoError("ALTER TABLE ONLY reglement\r\n    ADD CONSTRAINT reglement_type_reg_key UNIQUE (type_reg);");

            SQLExecuteNoError("ALTER TABLE ONLY remiseaveugle\r\n    ADD CONSTRAINT remiseaveugle_pkey PRIMARY KEY (no_remiseaveugle);");

            // Each modreg has at most one remisebanque row, unlike compte, whose no_modreg key was
            // dropped at the start.
            SQLExecuteNoError("ALTER TABLE ONLY remisebanque\r\n    ADD CONSTRAINT remisebanque_no_modreg_key UNIQUE (no_modreg);");

            SQLExecuteNoError("ALTER TABLE ONLY remisebanque\r\n    ADD CONSTRAINT remisebanque_pkey PRIMARY KEY (no_remisebanque);");

            SQLExecuteNoError("ALTER TABLE ONLY rep_replicateur\r\n    ADD CONSTRAINT rep_replicateur_pkey PRIMARY KEY (no_rep_replicateur);");

            SQLExecuteNoError("ALTER TABLE ONLY rep_sync\r\n    ADD CONSTRAINT rep_sync_pkey PRIMARY KEY (no_rep_sync);");

            SQLExecuteNoError("ALTER TABLE ONLY rep_token\r\n    ADD CONSTRAINT rep_token_pkey PRIMARY KEY (no_rep_token);");

            // rep_token carries both a primary key and a unique uid.
            SQLExecuteNoError("ALTER TABLE ONLY rep_token\r\n    ADD CONSTRAINT rep_token_uid_key UNIQUE (uid);");

            SQLExecuteNoError("ALTER TABLE ONLY rep_wanted_token\r\n    ADD CONSTRAINT rep_wanted_token_pkey PRIMARY KEY (no_rep_wanted_token);");

            // position is double-quoted in the statement.
            SQLExecuteNoError("ALTER TABLE ONLY ressource_data\r\n    ADD CONSTRAINT ressource_data_pkey PRIMARY KEY (no_ressource, \"position\");");

            // ressource_data_fkey_r, added below, needs this key to reference
            // ressource(no_ressource).
            SQLExecuteNoError("ALTER TABLE ONLY ressource\r\n    ADD CONSTRAINT ressource_pkey PRIMARY KEY (no_ressource);");

            SQLExecuteNoError("ALTER TABLE ONLY saison\r\n    ADD CONSTRAINT saison_libelle_key UNIQUE (libelle);");

            SQLExecuteNoError("ALTER TABLE ONLY saison\r\n    ADD CONSTRAINT saison_pkey PRIMARY KEY (no_saison);");

            SQLExecuteNoError("ALTER TABLE ONLY secteurcom\r\n    ADD CONSTRAINT secteurcom_libelle_key UNIQUE (libelle);");

            SQLExecuteNoError("ALTER TABLE ONLY secteurcom\r\n    ADD CONSTRAINT secteurcom_pkey PRIMARY KEY (no_secteurcom);");

            SQLExecuteNoError("ALTER TABLE ONLY selecteur\r\n    ADD CONSTRAINT selecteur_pkey PRIMARY KEY (no_selecteur);");

            SQLExecuteNoError("ALTER TABLE ONLY selecteurchauto\r\n    ADD CONSTRAINT selecteurchauto_pkey PRIMARY KEY (no_selecteurchauto);");

            SQLExecuteNoError("ALTER TABLE ONLY sequencephoto\r\n    ADD CONSTRAINT sequencephoto_pkey PRIMARY KEY (no_sequencephoto);");

            SQLExecuteNoError("ALTER TABLE ONLY si_alias_redirection\r\n    ADD CONSTRAINT si_alias_redirection_pkey PRIMARY KEY (no_si_alias_redirection);");

            SQLExecuteNoError("ALTER TABLE ONLY si_categorie1\r\n    ADD CONSTRAINT si_categorie1_pkey PRIMARY KEY (no_si_categorie1);");

            SQLExecuteNoError("ALTER TABLE ONLY si_categorie2\r\n    ADD CONSTRAINT si_categorie2_pkey PRIMARY KEY (no_si_categorie2);");

            SQLExecuteNoError("ALTER TABLE ONLY si_categorie3\r\n    ADD CONSTRAINT si_categorie3_pkey PRIMARY KEY (no_si_categorie3);");

            SQLExecuteNoError("ALTER TABLE ONLY si_categorie4\r\n    ADD CONSTRAINT si_categorie4_pkey PRIMARY KEY (no_si_categorie4);");

            SQLExecuteNoError("ALTER TABLE ONLY si_colis\r\n    ADD CONSTRAINT si_colis_pkey PRIMARY KEY (no_si_colis);");

            SQLExecuteNoError("ALTER TABLE ONLY si_colisdet\r\n    ADD CONSTRAINT si_colisdet_pkey PRIMARY KEY (no_si_colisdet);");

            SQLExecuteNoError("ALTER TABLE ONLY si_critmod\r\n    ADD CONSTRAINT si_critmod_pkey PRIMARY KEY (no_si_critmod);");

            SQLExecuteNoError("ALTER TABLE ONLY si_det_fports\r\n    ADD CONSTRAINT si_det_fports_pkey PRIMARY KEY (no_si_det_fports);");

            SQLExecuteNoError("ALTER TABLE ONLY si_detcdecli\r\n    ADD CONSTRAINT si_detcdecli_pkey PRIMARY KEY (no_si_detcdecli);");

            SQLExecuteNoError("ALTER TABLE ONLY si_entcde_adr_liv\r\n    ADD CONSTRAINT si_entcde_adr_liv_pkey PRIMARY KEY (no_si_entcde_adr_liv);");

            SQLExecuteNoError("ALTER TABLE ONLY si_entcdecli\r\n    ADD CONSTRAINT si_entcdecli_pkey PRIMARY KEY (no_si_entcdecli);");

            SQLExecuteNoError("ALTER TABLE ONLY si_famille\r\n    ADD CONSTRAINT si_famille_pkey PRIMARY KEY (no_si_famille);");

            SQLExecuteNoError("ALTER TABLE ONLY si_gamme_prix\r\n    ADD CONSTRAINT si_gamme_prix_pkey PRIMARY KEY (no_si_gamme_prix);");

            SQLExecuteNoError("ALTER TABLE ONLY si_grille_fports\r\n    ADD CONSTRAINT si_grille_fports_pkey PRIMARY KEY (no_si_grille_fports);");

            SQLExecuteNoError("ALTER TABLE ONLY si_ligcdecli\r\n    ADD CONSTRAINT si_ligcdecli_pkey PRIMARY KEY (no_si_ligcdecli);");

            SQLExecuteNoError("ALTER TABLE ONLY si_magasin\r\n    ADD CONSTRAINT si_magasin_pkey PRIMARY KEY (no_si_magasin);");

            SQLExecuteNoError("ALTER TABLE ONLY si_marque\r\n    ADD CONSTRAINT si_marque_pkey PRIMARY KEY (no_si_marque);");

            SQLExecuteNoError("ALTER TABLE ONLY si_modele\r\n    ADD CONSTRAINT si_modele_pkey PRIMARY KEY (no_si_modele);");

            SQLExecuteNoError("ALTER TABLE ONLY si_modreg\r\n    ADD CONSTRAINT si_modreg_pkey PRIMARY KEY (no_si_modreg);");

            SQLExecuteNoError("ALTER TABLE ONLY si_news\r\n    ADD CONSTRAINT si_news_pkey PRIMARY KEY (no_si_news);");

            SQLExecuteNoError("ALTER TABLE ONLY si_niveau1\r\n    ADD CONSTRAINT si_niveau1_pkey PRIMARY KEY (no_si_niveau1);");

            SQLExecuteNoError("ALTER TABLE ONLY si_niveau2\r\n    ADD CONSTRAINT si_niveau2_pkey PRIMARY KEY (no_si_niveau2);");

            SQLExecuteNoError("ALTER TABLE ONLY si_niveau3\r\n    ADD CONSTRAINT si_niveau3_pkey PRIMARY KEY (no_si_niveau3);");

            SQLExecuteNoError("ALTER TABLE ONLY si_niveau4\r\n    ADD CONSTRAINT si_niveau4_pkey PRIMARY KEY (no_si_niveau4);");

            SQLExecuteNoError("ALTER TABLE ONLY si_rayon\r\n    ADD CONSTRAINT si_rayon_pkey PRIMARY KEY (no_si_rayon);");

            SQLExecuteNoError("ALTER TABLE ONLY si_site\r\n    ADD CONSTRAINT si_site_pkey PRIMARY KEY (no_si_site);");

            SQLExecuteNoError("ALTER TABLE ONLY si_sous_famille\r\n    ADD CONSTRAINT si_sous_famille_pkey PRIMARY KEY (no_si_sous_famille);");

            SQLExecuteNoError("ALTER TABLE ONLY si_template\r\n    ADD CONSTRAINT si_template_pkey PRIMARY KEY (no_si_template);");

            SQLExecuteNoError("ALTER TABLE ONLY si_theme\r\n    ADD CONSTRAINT si_theme_pkey PRIMARY KEY (no_si_theme);");

            SQLExecuteNoError("ALTER TABLE ONLY si_transporteur\r\n    ADD CONSTRAINT si_transporteur_pkey PRIMARY KEY (no_si_transporteur);");

            SQLExecuteNoError("ALTER TABLE ONLY si_userrating\r\n    ADD CONSTRAINT si_userrating_pkey PRIMARY KEY (no_si_userrating);");

            SQLExecuteNoError("ALTER TABLE ONLY societe\r\n    ADD CONSTRAINT societe_pkey PRIMARY KEY (no_societe);");

            SQLExecuteNoError("ALTER TABLE ONLY soldeentete\r\n    ADD CONSTRAINT soldeentete_pkey PRIMARY KEY (no_soldeentete);");

            SQLExecuteNoError("ALTER TABLE ONLY soldemagasin\r\n    ADD CONSTRAINT soldemagasin_pkey PRIMARY KEY (no_soldemagasin);");

            SQLExecuteNoError("ALTER TABLE ONLY soldeprix\r\n    ADD CONSTRAINT soldeprix_pkey PRIMARY KEY (no_soldeprix);");

            SQLExecuteNoError("ALTER TABLE ONLY sous_famille\r\n    ADD CONSTRAINT sous_famille_code_rfs_key UNIQUE (code_rfs);");

            SQLExecuteNoError("ALTER TABLE ONLY sous_famille\r\n    ADD CONSTRAINT sous_famille_pkey PRIMARY KEY (no_sous_famille);");

            // tableversion gets only a unique key on nomtable here, no primary key, so several
            // rows with a null nomtable are still accepted.
            SQLExecuteNoError("ALTER TABLE ONLY tableversion\r\n    ADD CONSTRAINT tableversion_nomtable_key UNIQUE (nomtable);");

            SQLExecuteNoError("ALTER TABLE ONLY tauxtaxe\r\n    ADD CONSTRAINT tauxtaxe_pkey PRIMARY KEY (no_tauxtaxe);");

            SQLExecuteNoError("ALTER TABLE ONLY taxe\r\n    ADD CONSTRAINT taxe_pkey PRIMARY KEY (no_taxe);");

            SQLExecuteNoError("ALTER TABLE ONLY theme\r\n    ADD CONSTRAINT theme_pkey PRIMARY KEY (no_theme);");

            // One thememodele row per pair of modele and theme; both sides cascade below.
            SQLExecuteNoError("ALTER TABLE ONLY thememodele\r\n    ADD CONSTRAINT thememodele_pkey PRIMARY KEY (no_modele, no_theme);");

            // Named ticket_lib_unique; it keeps libelle unique across ticket rows.
            SQLExecuteNoError("ALTER TABLE ONLY ticket\r\n    ADD CONSTRAINT ticket_lib_unique UNIQUE (libelle);");

            SQLExecuteNoError("ALTER TABLE ONLY ticket\r\n    ADD CONSTRAINT ticket_pkey PRIMARY KEY (no_ticket);");

            // Each critmod has at most one ticketservice row.
            SQLExecuteNoError("ALTER TABLE ONLY ticketservice\r\n    ADD CONSTRAINT ticketservice_no_critmod_key UNIQUE (no_critmod);");

            SQLExecuteNoError("ALTER TABLE ONLY ticketservice\r\n    ADD CONSTRAINT ticketservice_pkey PRIMARY KEY (no_ticketservice);");

            SQLExecuteNoError("ALTER TABLE ONLY topvente\r\n    ADD CONSTRAINT topvente_pkey PRIMARY KEY (no_topvente);");

            SQLExecuteNoError("ALTER TABLE ONLY topventeent\r\n    ADD CONSTRAINT topventeent_pkey PRIMARY KEY (no_topventeent);");

            SQLExecuteNoError("ALTER TABLE ONLY tracode\r\n    ADD CONSTRAINT tracode_pkey PRIMARY KEY (no_tracode);");

            // One tralienbar row per pair of mvtmagasin and enttrabar.
            SQLExecuteNoError("ALTER TABLE ONLY tralienbar\r\n    ADD CONSTRAINT tralienbar_pkey PRIMARY KEY (no_mvtmagasin, no_enttrabar);");

            SQLExecuteNoError("ALTER TABLE ONLY typecarte\r\n    ADD CONSTRAINT typecarte_libelle_key UNIQUE (libelle);");

            SQLExecuteNoError("ALTER TABLE ONLY typecarte\r\n    ADD CONSTRAINT typecarte_pkey PRIMARY KEY (no_typecarte);");

            SQLExecuteNoError("ALTER TABLE ONLY vendeur\r\n    ADD CONSTRAINT vendeur_code_vendeur_key UNIQUE (code_vendeur);");

            SQLExecuteNoError("ALTER TABLE ONLY vendeur\r\n    ADD CONSTRAINT vendeur_pkey PRIMARY KEY (no_vendeur);");

            SQLExecuteNoError("ALTER TABLE ONLY video_category\r\n    ADD CONSTRAINT video_category_libelle_key UNIQUE (libelle);");

            SQLExecuteNoError("ALTER TABLE ONLY video_category\r\n    ADD CONSTRAINT video_category_pkey PRIMARY KEY (no_video_category);");

            // video has three uniqueness rules: filename here, libelle next, and no_video as its
            // primary key.
            SQLExecuteNoError("ALTER TABLE ONLY video\r\n    ADD CONSTRAINT video_filename_key UNIQUE (filename);");

            SQLExecuteNoError("ALTER TABLE ONLY video\r\n    ADD CONSTRAINT video_libelle_key UNIQUE (libelle);");

            SQLExecuteNoError("ALTER TABLE ONLY video\r\n    ADD CONSTRAINT video_pkey PRIMARY KEY (no_video);");

            // From here on come the foreign keys. ON UPDATE CASCADE carries a changed key value
            // into the referencing rows. On delete, CASCADE removes the referencing rows, SET NULL
            // clears the column (which must then accept null), and RESTRICT refuses the delete
            // while rows still refer to the key.
            SQLExecuteNoError("ALTER TABLE ONLY achats\r\n    ADD CONSTRAINT achats_no_detvte_fkey FOREIGN KEY (no_detvte) REFERENCES detvte(no_detvte) ON UPDATE CASCADE ON DELETE SET NULL;");

            // Of achats' seven foreign keys, three block deletes (libtaille, magasin, modcrit),
            // three only clear the column (detvte, marque, sous_famille), and the one on membre
            // deletes the achats row itself.
            SQLExecuteNoError("ALTER TABLE ONLY achats\r\n    ADD CONSTRAINT achats_no_libtaille_fkey FOREIGN KEY (no_libtaille) REFERENCES libtaille(no_libtaille) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY achats\r\n    ADD CONSTRAINT achats_no_magasin_fkey FOREIGN KEY (no_magasin) REFERENCES magasin(no_magasin) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY achats\r\n    ADD CONSTRAINT achats_no_marque_fkey FOREIGN KEY (no_marque) REFERENCES marque(no_marque) ON UPDATE CASCADE ON DELETE SET NULL;");

            SQLExecuteNoError("ALTER TABLE ONLY achats\r\n    ADD CONSTRAINT achats_no_membre_fkey FOREIGN KEY (no_membre) REFERENCES membre(no_membre) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY achats\r\n    ADD CONSTRAINT achats_no_modcrit_fkey FOREIGN KEY (no_modcrit) REFERENCES modcrit(no_modcrit) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY achats\r\n    ADD CONSTRAINT achats_no_sous_famille_fkey FOREIGN KEY (no_sous_famille) REFERENCES sous_famille(no_sous_famille) ON UPDATE CASCADE ON DELETE SET NULL;");

            // Deleting a membre deletes its adresses rows. familleclient_no_adresses_fkey then
            // deletes any familleclient that used one of those addresses, and
            // membre_no_familleclient_fkey deletes the membre rows of that familleclient, so one
            // delete can reach other membre rows.
            SQLExecuteNoError("ALTER TABLE ONLY adresses\r\n    ADD CONSTRAINT adresses_no_membre_fkey FOREIGN KEY (no_membre) REFERENCES membre(no_membre) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY adresses\r\n    ADD CONSTRAINT adresses_no_pays_fkey FOREIGN KEY (no_pays) REFERENCES pays(no_pays) ON UPDATE CASCADE ON DELETE RESTRICT;");

            // Both foreign keys on alerte_article cascade, so a link row goes when either its
            // alerte or its article is deleted.
            SQLExecuteNoError("ALTER TABLE ONLY alerte_article\r\n    ADD CONSTRAINT alerte_article_fk_alerte FOREIGN KEY (no_alerte) REFERENCES alerte(no_alerte) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY alerte_article\r\n    ADD CONSTRAINT alerte_article_fk_article FOREIGN KEY (no_article) REFERENCES article(no_article) ON UPDATE CASCADE ON DELETE CASCADE;");

            // ON UPDATE RESTRICT, the only such rule here: profil.no_profil cannot be renumbered
            // while an app_externe row names it. Deleting the profil still deletes those
            // app_externe rows.
            SQLExecuteNoError("ALTER TABLE ONLY app_externe\r\n    ADD CONSTRAINT app_externe_no_profil_fkey FOREIGN KEY (no_profil) REFERENCES profil(no_profil) ON UPDATE RESTRICT ON DELETE CASCADE;");

            // article rows are deleted with their critmod, and deleting an article cascades
            // further; see the article drop above for the tables that then refuse.
            SQLExecuteNoError("ALTER TABLE ONLY article\r\n    ADD CONSTRAINT article_no_critmod_fkey FOREIGN KEY (no_critmod) REFERENCES critmod(no_critmod) ON UPDATE CASCADE ON DELETE CASCADE;");

            // An article holds its libtaille with RESTRICT, so a libtaille used by any article
            // cannot be deleted.
            SQLExecuteNoError("ALTER TABLE ONLY article\r\n    ADD CONSTRAINT article_no_libtaille_fkey FOREIGN KEY (no_libtaille) REFERENCES libtaille(no_libtaille) ON UPDATE CASCADE ON DELETE RESTRICT;");

            // The same RESTRICT rule ties article to magasin.
            SQLExecuteNoError("ALTER TABLE ONLY article\r\n    ADD CONSTRAINT article_no_magasin_fkey FOREIGN KEY (no_magasin) REFERENCES magasin(no_magasin) ON UPDATE CASCADE ON DELETE RESTRICT;");

            // auths_log rows go with either their magasin or their profil.
            SQLExecuteNoError("ALTER TABLE ONLY auths_log\r\n    ADD CONSTRAINT auths_log_no_magasin_fkey FOREIGN KEY (no_magasin) REFERENCES magasin(no_magasin) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY auths_log\r\n    ADD CONSTRAINT auths_log_no_profil_fkey FOREIGN KEY (no_profil) REFERENCES profil(no_profil) ON UPDATE CASCADE ON DELETE CASCADE;");

            // A bon goes with its code; the bon's own delete then only clears no_bon elsewhere.
            SQLExecuteNoError("ALTER TABLE ONLY bon\r\n    ADD CONSTRAINT bon_no_code_fkey FOREIGN KEY (no_code) REFERENCES code(no_code) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY bon\r\n    ADD CONSTRAINT bon_no_ligvte_fkey FOREIGN KEY (no_ligvte) REFERENCES ligvte(no_ligvte) ON UPDATE CASCADE ON DELETE SET NULL;");

            // A membre who holds a bon cannot be deleted; the bon must go first.
            SQLExecuteNoError("ALTER TABLE ONLY bon\r\n    ADD CONSTRAINT bon_no_membre_fkey FOREIGN KEY (no_membre) REFERENCES membre(no_membre) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY bon\r\n    ADD CONSTRAINT bon_no_modreg_fkey FOREIGN KEY (no_modreg) REFERENCES modreg(no_modreg) ON UPDATE CASCADE ON DELETE SET NULL;");

            // The only SET NULL foreign key to monnaies; every other one below restricts or, for
            // parites, cascades.
            SQLExecuteNoError("ALTER TABLE ONLY bon\r\n    ADD CONSTRAINT bon_no_monnaies_fkey FOREIGN KEY (no_monnaies) REFERENCES monnaies(no_monnaies) ON UPDATE CASCADE ON DELETE SET NULL;");

            // Deleting a si_entcdecli keeps its bon rows and clears no_si_entcdecli.
            SQLExecuteNoError("ALTER TABLE ONLY bon\r\n    ADD CONSTRAINT bon_no_si_entcdecli_fkey FOREIGN KEY (no_si_entcdecli) REFERENCES si_entcdecli(no_si_entcdecli) ON UPDATE CASCADE ON DELETE SET NULL;");

            SQLExecuteNoError("ALTER TABLE ONLY cachemembre\r\n    ADD CONSTRAINT cachemembre_no_membre_fkey FOREIGN KEY (no_membre) REFERENCES membre(no_membre) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY caisses_log\r\n    ADD CONSTRAINT caisses_log_no_magasin_fkey FOREIGN KEY (no_magasin) REFERENCES magasin(no_magasin) ON UPDATE CASCADE ON DELETE CASCADE;");

            // When a membre is deleted, its carte rows go too, and with them their
            // cartepointflottant and codecarte rows; ligvte rows only lose no_carte.
            SQLExecuteNoError("ALTER TABLE ONLY carte\r\n    ADD CONSTRAINT carte_no_membre_fkey FOREIGN KEY (no_membre) REFERENCES membre(no_membre) ON UPDATE CASCADE ON DELETE CASCADE;");

            // A typecarte used by any carte cannot be deleted.
            SQLExecuteNoError("ALTER TABLE ONLY carte\r\n    ADD CONSTRAINT carte_no_typecarte_fkey FOREIGN KEY (no_typecarte) REFERENCES typecarte(no_typecarte) ON UPDATE CASCADE ON DELETE RESTRICT;");

            // cartemagasin rows go with either their typecarte or their magasin.
            SQLExecuteNoError("ALTER TABLE ONLY cartemagasin\r\n    ADD CONSTRAINT cartemagasin_no_magasin_fkey FOREIGN KEY (no_magasin) REFERENCES magasin(no_magasin) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY cartemagasin\r\n    ADD CONSTRAINT cartemagasin_no_typecarte_fkey FOREIGN KEY (no_typecarte) REFERENCES typecarte(no_typecarte) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY cartepointflottant\r\n    ADD CONSTRAINT cartepointflottant_no_carte_fkey FOREIGN KEY (no_carte) REFERENCES carte(no_carte) ON UPDATE CASCADE ON DELETE CASCADE;");

            // Deleting a ligvte keeps its cartepointflottant rows and clears their no_ligvte.
            SQLExecuteNoError("ALTER TABLE ONLY cartepointflottant\r\n    ADD CONSTRAINT cartepointflottant_no_ligvte_fkey FOREIGN KEY (no_ligvte) REFERENCES ligvte(no_ligvte) ON UPDATE CASCADE ON DELETE SET NULL;");

            // Each categorieN table gets five RESTRICT foreign keys, to etiquette, gamme_prix,
            // grille_taille, groupe_taxe and saison, so none of those rows can be deleted while a
            // category names them.
            SQLExecuteNoError("ALTER TABLE ONLY categorie1\r\n    ADD CONSTRAINT categorie1_no_etiquette_fkey FOREIGN KEY (no_etiquette) REFERENCES etiquette(no_etiquette) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY categorie1\r\n    ADD CONSTRAINT categorie1_no_gamme_prix_fkey FOREIGN KEY (no_gamme_prix) REFERENCES gamme_prix(no_gamme_prix) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY categorie1\r\n    ADD CONSTRAINT categorie1_no_grille_taille_fkey FOREIGN KEY (no_grille_taille) REFERENCES grille_taille(no_grille_taille) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY categorie1\r\n    ADD CONSTRAINT categorie1_no_groupe_taxe_fkey FOREIGN KEY (no_groupe_taxe) REFERENCES groupe_taxe(no_groupe_taxe) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY categorie1\r\n    ADD CONSTRAINT categorie1_no_saison_fkey FOREIGN KEY (no_saison) REFERENCES saison(no_saison) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY categorie2\r\n    ADD CONSTRAINT categorie2_no_etiquette_fkey FOREIGN KEY (no_etiquette) REFERENCES etiquette(no_etiquette) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY categorie2\r\n    ADD CONSTRAINT categorie2_no_gamme_prix_fkey FOREIGN KEY (no_gamme_prix) REFERENCES gamme_prix(no_gamme_prix) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY categorie2\r\n    ADD CONSTRAINT categorie2_no_grille_taille_fkey FOREIGN KEY (no_grille_taille) REFERENCES grille_taille(no_grille_taille) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY categorie2\r\n    ADD CONSTRAINT categorie2_no_groupe_taxe_fkey FOREIGN KEY (no_groupe_taxe) REFERENCES groupe_taxe(no_groupe_taxe) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY categorie2\r\n    ADD CONSTRAINT categorie2_no_saison_fkey FOREIGN KEY (no_saison) REFERENCES saison(no_saison) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY categorie3\r\n    ADD CONSTRAINT categorie3_no_etiquette_fkey FOREIGN KEY (no_etiquette) REFERENCES etiquette(no_etiquette) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY categorie3\r\n    ADD CONSTRAINT categorie3_no_gamme_prix_fkey FOREIGN KEY (no_gamme_prix) REFERENCES gamme_prix(no_gamme_prix) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY categorie3\r\n    ADD CONSTRAINT categorie3_no_grille_taille_fkey FOREIGN KEY (no_grille_taille) REFERENCES grille_taille(no_grille_taille) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY categorie3\r\n    ADD CONSTRAINT categorie3_no_groupe_taxe_fkey FOREIGN KEY (no_groupe_taxe) REFERENCES groupe_taxe(no_groupe_taxe) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY categorie3\r\n    ADD CONSTRAINT categorie3_no_saison_fkey FOREIGN KEY (no_saison) REFERENCES saison(no_saison) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY categorie4\r\n    ADD CONSTRAINT categorie4_no_etiquette_fkey FOREIGN KEY (no_etiquette) REFERENCES etiquette(no_etiquette) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY categorie4\r\n    ADD CONSTRAINT categorie4_no_gamme_prix_fkey FOREIGN KEY (no_gamme_prix) REFERENCES gamme_prix(no_gamme_prix) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY categorie4\r\n    ADD CONSTRAINT categorie4_no_grille_taille_fkey FOREIGN KEY (no_grille_taille) REFERENCES grille_taille(no_grille_taille) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY categorie4\r\n    ADD CONSTRAINT categorie4_no_groupe_taxe_fkey FOREIGN KEY (no_groupe_taxe) REFERENCES groupe_taxe(no_groupe_taxe) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY categorie4\r\n    ADD CONSTRAINT categorie4_no_saison_fkey FOREIGN KEY (no_saison) REFERENCES saison(no_saison) ON UPDATE CASCADE ON DELETE RESTRICT;");

            // climailing rows go with their entmail or their membre, while deleting a bon only
            // clears no_bon.
            SQLExecuteNoError("ALTER TABLE ONLY climailing\r\n    ADD CONSTRAINT climailing_no_bon_fkey FOREIGN KEY (no_bon) REFERENCES bon(no_bon) ON UPDATE CASCADE ON DELETE SET NULL;");

            SQLExecuteNoError("ALTER TABLE ONLY climailing\r\n    ADD CONSTRAINT climailing_no_entmail_fkey FOREIGN KEY (no_entmail) REFERENCES entmail(no_entmail) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY climailing\r\n    ADD CONSTRAINT climailing_no_membre_fkey FOREIGN KEY (no_membre) REFERENCES membre(no_membre) ON UPDATE CASCADE ON DELETE CASCADE;");

            // code_postal holds its pays with RESTRICT.
            SQLExecuteNoError("ALTER TABLE ONLY code_postal\r\n    ADD CONSTRAINT code_postal_no_pays_fkey FOREIGN KEY (no_pays) REFERENCES pays(no_pays) ON UPDATE CASCADE ON DELETE RESTRICT;");

            // A codecarte row goes when either its carte or its code is deleted.
            SQLExecuteNoError("ALTER TABLE ONLY codecarte\r\n    ADD CONSTRAINT codecarte_no_carte_fkey FOREIGN KEY (no_carte) REFERENCES carte(no_carte) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY codecarte\r\n    ADD CONSTRAINT codecarte_no_code_fkey FOREIGN KEY (no_code) REFERENCES code(no_code) ON UPDATE CASCADE ON DELETE CASCADE;");

            // codelocation rows go with their code or their location, but libtaille is held with
            // RESTRICT.
            SQLExecuteNoError("ALTER TABLE ONLY codelocation\r\n    ADD CONSTRAINT codelocation_no_code_fkey FOREIGN KEY (no_code) REFERENCES code(no_code) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY codelocation\r\n    ADD CONSTRAINT codelocation_no_libtaille_fkey FOREIGN KEY (no_libtaille) REFERENCES libtaille(no_libtaille) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY codelocation\r\n    ADD CONSTRAINT codelocation_no_location_fkey FOREIGN KEY (no_location) REFERENCES location(no_location) ON UPDATE CASCADE ON DELETE CASCADE;");

            // Deleting a grille_taille cascades to colisgrille and then to colistaille, but
            // critmod_no_colisgrille_fkey is RESTRICT, so a colisgrille used by a critmod blocks
            // the whole delete.
            SQLExecuteNoError("ALTER TABLE ONLY colisgrille\r\n    ADD CONSTRAINT colisgrille_no_grille_taille_fkey FOREIGN KEY (no_grille_taille) REFERENCES grille_taille(no_grille_taille) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY colistaille\r\n    ADD CONSTRAINT colistaille_no_colisgrille_fkey FOREIGN KEY (no_colisgrille) REFERENCES colisgrille(no_colisgrille) ON UPDATE CASCADE ON DELETE CASCADE;");

            // compte holds magasin with RESTRICT, goes with its membre and its reglement, and only
            // loses no_modreg when the modreg is deleted.
            SQLExecuteNoError("ALTER TABLE ONLY compte\r\n    ADD CONSTRAINT compte_no_magasin_fkey FOREIGN KEY (no_magasin) REFERENCES magasin(no_magasin) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY compte\r\n    ADD CONSTRAINT compte_no_membre_fkey FOREIGN KEY (no_membre) REFERENCES membre(no_membre) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY compte\r\n    ADD CONSTRAINT compte_no_modreg_fkey FOREIGN KEY (no_modreg) REFERENCES modreg(no_modreg) ON UPDATE CASCADE ON DELETE SET NULL;");

            // Deleting a reglement removes its compte rows, but modreg, remiseaveugle and
            // si_modreg hold it with RESTRICT, so that delete usually stops first.
            SQLExecuteNoError("ALTER TABLE ONLY compte\r\n    ADD CONSTRAINT compte_no_reglement_fkey FOREIGN KEY (no_reglement) REFERENCES reglement(no_reglement) ON UPDATE CASCADE ON DELETE CASCADE;");

            // comptebanque rows go with their banque, and take familleclientcomptebanque and
            // fournisseurbanque rows with them. entremisebanque_no_comptebanque_fkey is RESTRICT,
            // so a comptebanque named by an entremisebanque row stops the delete.
            SQLExecuteNoError("ALTER TABLE ONLY comptebanque\r\n    ADD CONSTRAINT comptebanque_no_banque_fkey FOREIGN KEY (no_banque) REFERENCES banque(no_banque) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY compterpassage\r\n    ADD CONSTRAINT compterpassage_no_magasin_fkey FOREIGN KEY (no_magasin) REFERENCES magasin(no_magasin) ON UPDATE CASCADE ON DELETE CASCADE;");

            // contactfournisseur holds fournisseur with RESTRICT, so a fournisseur with contacts
            // cannot be deleted; contactmarque, below, cascades instead.
            SQLExecuteNoError("ALTER TABLE ONLY contactfournisseur\r\n    ADD CONSTRAINT contactfournisseur_no_fournisseur_fkey FOREIGN KEY (no_fournisseur) REFERENCES fournisseur(no_fournisseur) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY contactfournisseur\r\n    ADD CONSTRAINT contactfournisseur_no_pays_fkey FOREIGN KEY (no_pays) REFERENCES pays(no_pays) ON UPDATE CASCADE ON DELETE RESTRICT;");

            // contactmarque rows go with their marque.
            SQLExecuteNoError("ALTER TABLE ONLY contactmarque\r\n    ADD CONSTRAINT contactmarque_no_marque_fkey FOREIGN KEY (no_marque) REFERENCES marque(no_marque) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY contactmarque\r\n    ADD CONSTRAINT contactmarque_no_pays_fkey FOREIGN KEY (no_pays) REFERENCES pays(no_pays) ON UPDATE CASCADE ON DELETE RESTRICT;");

            // cp_carte holds code and cp_param with RESTRICT and goes with its membre.
            SQLExecuteNoError("ALTER TABLE ONLY cp_carte\r\n    ADD CONSTRAINT cp_carte_no_code_fkey FOREIGN KEY (no_code) REFERENCES code(no_code) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY cp_carte\r\n    ADD CONSTRAINT cp_carte_no_cp_param_fkey FOREIGN KEY (no_cp_param) REFERENCES cp_param(no_cp_param) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY cp_carte\r\n    ADD CONSTRAINT cp_carte_no_membre_fkey FOREIGN KEY (no_membre) REFERENCES membre(no_membre) ON UPDATE CASCADE ON DELETE CASCADE;");

            // cp_magasin rows go with either their cp_param or their magasin.
            SQLExecuteNoError("ALTER TABLE ONLY cp_magasin\r\n    ADD CONSTRAINT cp_magasin_no_cp_param_fkey FOREIGN KEY (no_cp_param) REFERENCES cp_param(no_cp_param) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY cp_magasin\r\n    ADD CONSTRAINT cp_magasin_no_magasin_fkey FOREIGN KEY (no_magasin) REFERENCES magasin(no_magasin) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY cp_param\r\n    ADD CONSTRAINT cp_param_no_critmod_fkey FOREIGN KEY (no_critmod) REFERENCES critmod(no_critmod) ON UPDATE CASCADE ON DELETE RESTRICT;");

            // cpt_compte loses no_familleclient, no_fournisseur, no_groupe_taxe and no_membre with
            // SET NULL, but is deleted outright with its magasin or its societe.
            SQLExecuteNoError("ALTER TABLE ONLY cpt_compte\r\n    ADD CONSTRAINT cpt_compte_no_familleclient_fkey FOREIGN KEY (no_familleclient) REFERENCES familleclient(no_familleclient) ON UPDATE CASCADE ON DELETE SET NULL;");

            SQLExecuteNoError("ALTER TABLE ONLY cpt_compte\r\n    ADD CONSTRAINT cpt_compte_no_fournisseur_fkey FOREIGN KEY (no_fournisseur) REFERENCES fournisseur(no_fournisseur) ON UPDATE CASCADE ON DELETE SET NULL;");

            SQLExecuteNoError("ALTER TABLE ONLY cpt_compte\r\n    ADD CONSTRAINT cpt_compte_no_groupe_taxe_fkey FOREIGN KEY (no_groupe_taxe) REFERENCES groupe_taxe(no_groupe_taxe) ON UPDATE CASCADE ON DELETE SET NULL;");

            SQLExecuteNoError("ALTER TABLE ONLY cpt_compte\r\n    ADD CONSTRAINT cpt_compte_no_magasin_fkey FOREIGN KEY (no_magasin) REFERENCES magasin(no_magasin) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY cpt_compte\r\n    ADD CONSTRAINT cpt_compte_no_membre_fkey FOREIGN KEY (no_membre) REFERENCES membre(no_membre) ON UPDATE CASCADE ON DELETE SET NULL;");

            SQLExecuteNoError("ALTER TABLE ONLY cpt_compte\r\n    ADD CONSTRAINT cpt_compte_no_societe_fkey FOREIGN KEY (no_societe) REFERENCES societe(no_societe) ON UPDATE CASCADE ON DELETE CASCADE;");

            // cpt_journal rows go with their magasin or their societe.
            SQLExecuteNoError("ALTER TABLE ONLY cpt_journal\r\n    ADD CONSTRAINT cpt_journal_no_magasin_fkey FOREIGN KEY (no_magasin) REFERENCES magasin(no_magasin) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY cpt_journal\r\n    ADD CONSTRAINT cpt_journal_no_societe_fkey FOREIGN KEY (no_societe) REFERENCES societe(no_societe) ON UPDATE CASCADE ON DELETE CASCADE;");

            // All four foreign keys on cpt_liencomptarfs cascade, so a row goes when its
            // cpt_compte, magasin, societe or sous_famille is deleted.
            SQLExecuteNoError("ALTER TABLE ONLY cpt_liencomptarfs\r\n    ADD CONSTRAINT cpt_liencomptarfs_no_cpt_compte_fkey FOREIGN KEY (no_cpt_compte) REFERENCES cpt_compte(no_cpt_compte) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY cpt_liencomptarfs\r\n    ADD CONSTRAINT cpt_liencomptarfs_no_magasin_fkey FOREIGN KEY (no_magasin) REFERENCES magasin(no_magasin) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY cpt_liencomptarfs\r\n    ADD CONSTRAINT cpt_liencomptarfs_no_societe_fkey FOREIGN KEY (no_societe) REFERENCES societe(no_societe) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY cpt_liencomptarfs\r\n    ADD CONSTRAINT cpt_liencomptarfs_no_sous_famille_fkey FOREIGN KEY (no_sous_famille) REFERENCES sous_famille(no_sous_famille) ON UPDATE CASCADE ON DELETE CASCADE;");

            // critcode rows go with their code or their critmod; libtaille is held with RESTRICT.
            SQLExecuteNoError("ALTER TABLE ONLY critcode\r\n    ADD CONSTRAINT critcode_no_code_fkey FOREIGN KEY (no_code) REFERENCES code(no_code) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY critcode\r\n    ADD CONSTRAINT critcode_no_critmod_fkey FOREIGN KEY (no_critmod) REFERENCES critmod(no_critmod) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY critcode\r\n    ADD CONSTRAINT critcode_no_libtaille_fkey FOREIGN KEY (no_libtaille) REFERENCES libtaille(no_libtaille) ON UPDATE CASCADE ON DELETE RESTRICT;");

            // critmod holds colisgrille, collection, niveau1 to niveau4 and saison with RESTRICT,
            // cascades from modele, and only clears no_sequencephoto.
            SQLExecuteNoError("ALTER TABLE ONLY critmod\r\n    ADD CONSTRAINT critmod_no_colisgrille_fkey FOREIGN KEY (no_colisgrille) REFERENCES colisgrille(no_colisgrille) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY critmod\r\n    ADD CONSTRAINT critmod_no_collection_fkey FOREIGN KEY (no_collection) REFERENCES collection(no_collection) ON UPDATE CASCADE ON DELETE RESTRICT;");

            // Deleting a modele deletes its critmod rows, and those delete their article rows. Any
            // detvte, ligcde, ligmvt or other RESTRICT row naming one of them stops the whole
            // delete.
            SQLExecuteNoError("ALTER TABLE ONLY critmod\r\n    ADD CONSTRAINT critmod_no_modele_fkey FOREIGN KEY (no_modele) REFERENCES modele(no_modele) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY critmod\r\n    ADD CONSTRAINT critmod_no_niveau1_fkey FOREIGN KEY (no_niveau1) REFERENCES niveau1(no_niveau1) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY critmod\r\n    ADD CONSTRAINT critmod_no_niveau2_fkey FOREIGN KEY (no_niveau2) REFERENCES niveau2(no_niveau2) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY critmod\r\n    ADD CONSTRAINT critmod_no_niveau3_fkey FOREIGN KEY (no_niveau3) REFERENCES niveau3(no_niveau3) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY critmod\r\n    ADD CONSTRAINT critmod_no_niveau4_fkey FOREIGN KEY (no_niveau4) REFERENCES niveau4(no_niveau4) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY critmod\r\n    ADD CONSTRAINT critmod_no_saison_fkey FOREIGN KEY (no_saison) REFERENCES saison(no_saison) ON UPDATE CASCADE ON DELETE RESTRICT;");

            // Deleting a sequencephoto keeps the critmod rows and clears their no_sequencephoto.
            SQLExecuteNoError("ALTER TABLE ONLY critmod\r\n    ADD CONSTRAINT critmod_no_sequencephoto_fkey FOREIGN KEY (no_sequencephoto) REFERENCES sequencephoto(no_sequencephoto) ON UPDATE CASCADE ON DELETE SET NULL;");

            // critmodchauto rows go with their article or their paramchauto.
            SQLExecuteNoError("ALTER TABLE ONLY critmodchauto\r\n    ADD CONSTRAINT critmodchauto_no_article_fkey FOREIGN KEY (no_article) REFERENCES article(no_article) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY critmodchauto\r\n    ADD CONSTRAINT critmodchauto_no_paramchauto_fkey FOREIGN KEY (no_paramchauto) REFERENCES paramchauto(no_paramchauto) ON UPDATE CASCADE ON DELETE CASCADE;");

            // critmodtypecarte rows go with their article or their typecarte.
            SQLExecuteNoError("ALTER TABLE ONLY critmodtypecarte\r\n    ADD CONSTRAINT critmodtypecarte_no_article_fkey FOREIGN KEY (no_article) REFERENCES article(no_article) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY critmodtypecarte\r\n    ADD CONSTRAINT critmodtypecarte_no_typecarte_fkey FOREIGN KEY (no_typecarte) REFERENCES typecarte(no_typecarte) ON UPDATE CASCADE ON DELETE CASCADE;");

            // crontab rows go with their profil or their rep_replicateur.
            SQLExecuteNoError("ALTER TABLE ONLY crontab\r\n    ADD CONSTRAINT crontab_no_profil_fkey FOREIGN KEY (no_profil) REFERENCES profil(no_profil) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY crontab\r\n    ADD CONSTRAINT crontab_no_rep_replicateur_fkey FOREIGN KEY (no_rep_replicateur) REFERENCES rep_replicateur(no_rep_replicateur) ON UPDATE CASCADE ON DELETE CASCADE;");

            // Deleting a profil deletes its definitions rows, and through
            // mini_report_profil_no_definitions_fkey their mini_report_profil rows.
            SQLExecuteNoError("ALTER TABLE ONLY definitions\r\n    ADD CONSTRAINT definitions_no_profil_fkey FOREIGN KEY (no_profil) REFERENCES profil(no_profil) ON UPDATE CASCADE ON DELETE CASCADE;");

            // detcde holds article with RESTRICT and goes with its ligcde.
            SQLExecuteNoError("ALTER TABLE ONLY detcde\r\n    ADD CONSTRAINT detcde_no_article_fkey FOREIGN KEY (no_article) REFERENCES article(no_article) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY detcde\r\n    ADD CONSTRAINT detcde_no_ligcde_fkey FOREIGN KEY (no_ligcde) REFERENCES ligcde(no_ligcde) ON UPDATE CASCADE ON DELETE CASCADE;");

            // detlog rows go with their logapplicatif.
            SQLExecuteNoError("ALTER TABLE ONLY detlog\r\n    ADD CONSTRAINT detlog_no_logapplicatif_fkey FOREIGN KEY (no_logapplicatif) REFERENCES logapplicatif(no_logapplicatif) ON UPDATE CASCADE ON DELETE CASCADE;");

            // detmvt holds article with RESTRICT and goes with its ligmvt.
            SQLExecuteNoError("ALTER TABLE ONLY detmvt\r\n    ADD CONSTRAINT detmvt_no_article_fkey FOREIGN KEY (no_article) REFERENCES article(no_article) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY detmvt\r\n    ADD CONSTRAINT detmvt_no_ligmvt_fkey FOREIGN KEY (no_ligmvt) REFERENCES ligmvt(no_ligmvt) ON UPDATE CASCADE ON DELETE CASCADE;");

            // detplan gets fifteen foreign keys and every one cascades, so deleting any referenced
            // row, such as one niveau2 or one rayon, removes every detplan row that names it.
            SQLExecuteNoError("ALTER TABLE ONLY detplan\r\n    ADD CONSTRAINT detplan_no_categorie1_fkey FOREIGN KEY (no_categorie1) REFERENCES categorie1(no_categorie1) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY detplan\r\n    ADD CONSTRAINT detplan_no_categorie2_fkey FOREIGN KEY (no_categorie2) REFERENCES categorie2(no_categorie2) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY detplan\r\n    ADD CONSTRAINT detplan_no_categorie3_fkey FOREIGN KEY (no_categorie3) REFERENCES categorie3(no_categorie3) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY detplan\r\n    ADD CONSTRAINT detplan_no_categorie4_fkey FOREIGN KEY (no_categorie4) REFERENCES categorie4(no_categorie4) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY detplan\r\n    ADD CONSTRAINT detplan_no_entplan_fkey FOREIGN KEY (no_entplan) REFERENCES entplan(no_entplan) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY detplan\r\n    ADD CONSTRAINT detplan_no_famille_fkey FOREIGN KEY (no_famille) REFERENCES famille(no_famille) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY detplan\r\n    ADD CONSTRAINT detplan_no_libtaille_fkey FOREIGN KEY (no_libtaille) REFERENCES libtaille(no_libtaille) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY detplan\r\n    ADD CONSTRAINT detplan_no_magasin_fkey FOREIGN KEY (no_magasin) REFERENCES magasin(no_magasin) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY detplan\r\n    ADD CONSTRAINT detplan_no_marque_fkey FOREIGN KEY (no_marque) REFERENCES marque(no_marque) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY detplan\r\n    ADD CONSTRAINT detplan_no_niveau1_fkey FOREIGN KEY (no_niveau1) REFERENCES niveau1(no_niveau1) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY detplan\r\n    ADD CONSTRAINT detplan_no_niveau2_fkey FOREIGN KEY (no_niveau2) REFERENCES niveau2(no_niveau2) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY detplan\r\n    ADD CONSTRAINT detplan_no_niveau3_fkey FOREIGN KEY (no_niveau3) REFERENCES niveau3(no_niveau3) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY detplan\r\n    ADD CONSTRAINT detplan_no_niveau4_fkey FOREIGN KEY (no_niveau4) REFERENCES niveau4(no_niveau4) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY detplan\r\n    ADD CONSTRAINT detplan_no_rayon_fkey FOREIGN KEY (no_rayon) REFERENCES rayon(no_rayon) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY detplan\r\n    ADD CONSTRAINT detplan_no_sous_famille_fkey FOREIGN KEY (no_sous_famille) REFERENCES sous_famille(no_sous_famille) ON UPDATE CASCADE ON DELETE CASCADE;");

            // dettar rows go with their article or their entar.
            SQLExecuteNoError("ALTER TABLE ONLY dettar\r\n    ADD CONSTRAINT dettar_no_article_fkey FOREIGN KEY (no_article) REFERENCES article(no_article) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY dettar\r\n    ADD CONSTRAINT dettar_no_entar_fkey FOREIGN KEY (no_entar) REFERENCES entar(no_entar) ON UPDATE CASCADE ON DELETE CASCADE;");

            // detvte gets seven foreign keys. Only the one to ligvte cascades; the other six, to
            // article, critmod, nomproduit, nomrfs, sous_famille and vendeur, refuse the delete of
            // a referenced row.
            SQLExecuteNoError("ALTER TABLE ONLY detvte\r\n    ADD CONSTRAINT detvte_no_article_fkey FOREIGN KEY (no_article) REFERENCES article(no_article) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY detvte\r\n    ADD CONSTRAINT detvte_no_critmod_fkey FOREIGN KEY (no_critmod) REFERENCES critmod(no_critmod) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY detvte\r\n    ADD CONSTRAINT detvte_no_libelleproduit_fkey FOREIGN KEY (no_libelleproduit) REFERENCES nomproduit(no_libelleproduit) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY detvte\r\n    ADD CONSTRAINT detvte_no_ligvte_fkey FOREIGN KEY (no_ligvte) REFERENCES ligvte(no_ligvte) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY detvte\r\n    ADD CONSTRAINT detvte_no_nomrfs_fkey FOREIGN KEY (no_nomrfs) REFERENCES nomrfs(no_nomrfs) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY detvte\r\n    ADD CONSTRAINT detvte_no_sous_famille_fkey FOREIGN KEY (no_sous_famille) REFERENCES sous_famille(no_sous_famille) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY detvte\r\n    ADD CONSTRAINT detvte_no_vendeur_fkey FOREIGN KEY (no_vendeur) REFERENCES vendeur(no_vendeur) ON UPDATE CASCADE ON DELETE RESTRICT;");

            // dispotaille rows go with their critmod or their libtaille.
            SQLExecuteNoError("ALTER TABLE ONLY dispotaille\r\n    ADD CONSTRAINT dispotaille_no_critmod_fkey FOREIGN KEY (no_critmod) REFERENCES critmod(no_critmod) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY dispotaille\r\n    ADD CONSTRAINT dispotaille_no_libtaille_fkey FOREIGN KEY (no_libtaille) REFERENCES libtaille(no_libtaille) ON UPDATE CASCADE ON DELETE CASCADE;");

            // This foreign key gives no ON UPDATE or ON DELETE rule, so PostgreSQL applies its
            // default NO ACTION to both.
            SQLExecuteNoError("ALTER TABLE ONLY entcde\r\n    ADD CONSTRAINT entcde_entech_fkey FOREIGN KEY (no_entech) REFERENCES entech(no_entech);");

            // entcde holds collection, the second monnaies column, fournisseur and magasin with
            // RESTRICT, while its entech key has no rule at all.
            SQLExecuteNoError("ALTER TABLE ONLY entcde\r\n    ADD CONSTRAINT entcde_no_collection_fkey FOREIGN KEY (no_collection) REFERENCES collection(no_collection) ON UPDATE CASCADE ON DELETE RESTRICT;");

            // no_double_monnaie references monnaies(no_monnaies) under another column name, so a
            // monnaies row can block a delete through either column.
            SQLExecuteNoError("ALTER TABLE ONLY entcde\r\n    ADD CONSTRAINT entcde_no_double_monnaie_fkey FOREIGN KEY (no_double_monnaie) REFERENCES monnaies(no_monnaies) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY entcde\r\n    ADD CONSTRAINT entcde_no_fournisseur_fkey FOREIGN KEY (no_fournisseur) REFERENCES fournisseur(no_fournisseur) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY entcde\r\n    ADD CONSTRAINT entcde_no_magasin_fkey FOREIGN KEY (no_magasin) REFERENCES magasin(no_magasin) ON UPDATE CASCADE ON DELETE RESTRICT;");

            // entech holds fournisseur, magasin and societe with RESTRICT.
            SQLExecuteNoError("ALTER TABLE ONLY entech\r\n    ADD CONSTRAINT entech_no_fournisseur_fkey FOREIGN KEY (no_fournisseur) REFERENCES fournisseur(no_fournisseur) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY entech\r\n    ADD CONSTRAINT entech_no_magasin_fkey FOREIGN KEY (no_magasin) REFERENCES magasin(no_magasin) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY entech\r\n    ADD CONSTRAINT entech_no_societe_fkey FOREIGN KEY (no_societe) REFERENCES societe(no_societe) ON UPDATE CASCADE ON DELETE RESTRICT;");

            // entinvbar rows go with their invent or their magasin, and take their invcode rows
            // along.
            SQLExecuteNoError("ALTER TABLE ONLY entinvbar\r\n    ADD CONSTRAINT entinvbar_no_invent_fkey FOREIGN KEY (no_invent) REFERENCES invent(no_invent) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY entinvbar\r\n    ADD CONSTRAINT entinvbar_no_magasin_fkey FOREIGN KEY (no_magasin) REFERENCES magasin(no_magasin) ON UPDATE CASCADE ON DELETE CASCADE;");

            // entmvt holds collection, no_double_monnaie, fournisseur and magasin with RESTRICT.
            SQLExecuteNoError("ALTER TABLE ONLY entmvt\r\n    ADD CONSTRAINT entmvt_no_collection_fkey FOREIGN KEY (no_collection) REFERENCES collection(no_collection) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY entmvt\r\n    ADD CONSTRAINT entmvt_no_double_monnaie_fkey FOREIGN KEY (no_double_monnaie) REFERENCES monnaies(no_monnaies) ON UPDATE CASCADE ON DELETE RESTRICT;");

            // Deleting an entech deletes its entmvt and ligech rows. entcde_entech_fkey has no
            // delete rule, so an entech named by any entcde cannot be deleted.
            // ligech_no_regech_fkey does not block it, because it restricts deletes of regech, not
            // of ligech.
            SQLExecuteNoError("ALTER TABLE ONLY entmvt\r\n    ADD CONSTRAINT entmvt_no_entech_fkey FOREIGN KEY (no_entech) REFERENCES entech(no_entech) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY entmvt\r\n    ADD CONSTRAINT entmvt_no_fournisseur_fkey FOREIGN KEY (no_fournisseur) REFERENCES fournisseur(no_fournisseur) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY entmvt\r\n    ADD CONSTRAINT entmvt_no_magasin_fkey FOREIGN KEY (no_magasin) REFERENCES magasin(no_magasin) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY entmvtbar\r\n    ADD CONSTRAINT entmvtbar_no_collection_fkey FOREIGN KEY (no_collection) REFERENCES collection(no_collection) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY entmvtbar\r\n    ADD CONSTRAINT entmvtbar_no_magasin_fkey FOREIGN KEY (no_magasin) REFERENCES magasin(no_magasin) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY entplan\r\n    ADD CONSTRAINT entplan_no_collection_fkey FOREIGN KEY (no_collection) REFERENCES collection(no_collection) ON UPDATE CASCADE ON DELETE RESTRICT;");

            // entplan points at collection twice, through no_collection and no_collectionref, both
            // with RESTRICT.
            SQLExecuteNoError("ALTER TABLE ONLY entplan\r\n    ADD CONSTRAINT entplan_no_collectionref_fkey FOREIGN KEY (no_collectionref) REFERENCES collection(no_collection) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY entprixbar\r\n    ADD CONSTRAINT entprixbar_no_collection_fkey FOREIGN KEY (no_collection) REFERENCES collection(no_collection) ON UPDATE CASCADE ON DELETE RESTRICT;");

            // entprixbar holds magasin with RESTRICT.
            SQLExecuteNoError("ALTER TABLE ONLY entprixbar\r\n    ADD CONSTRAINT entprixbar_no_magasin_fkey FOREIGN KEY (no_magasin) REFERENCES magasin(no_magasin) ON UPDATE CASCADE ON DELETE RESTRICT;");

            // entprixbar rows go with their soldeentete, and take their prixcode rows along.
            SQLExecuteNoError("ALTER TABLE ONLY entprixbar\r\n    ADD CONSTRAINT entprixbar_no_soldeentete_fkey FOREIGN KEY (no_soldeentete) REFERENCES soldeentete(no_soldeentete) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY entrecbar\r\n    ADD CONSTRAINT entrecbar_no_collection_fkey FOREIGN KEY (no_collection) REFERENCES collection(no_collection) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY entrecbar\r\n    ADD CONSTRAINT entrecbar_no_magasin_fkey FOREIGN KEY (no_magasin) REFERENCES magasin(no_magasin) ON UPDATE CASCADE ON DELETE RESTRICT;");

            // entremisebanque holds comptebanque with RESTRICT.
            SQLExecuteNoError("ALTER TABLE ONLY entremisebanque\r\n    ADD CONSTRAINT entremisebanque_no_comptebanque_fkey FOREIGN KEY (no_comptebanque) REFERENCES comptebanque(no_comptebanque) ON UPDATE CASCADE ON DELETE RESTRICT;");

            // enttrabar gets only a collection foreign key here.
            SQLExecuteNoError("ALTER TABLE ONLY enttrabar\r\n    ADD CONSTRAINT enttrabar_no_collection_fkey FOREIGN KEY (no_collection) REFERENCES collection(no_collection) ON UPDATE CASCADE ON DELETE RESTRICT;");

            // An entvte holds its magasin with RESTRICT, so a magasin with any entvte cannot be
            // deleted.
            SQLExecuteNoError("ALTER TABLE ONLY entvte\r\n    ADD CONSTRAINT entvte_no_magasin_fkey FOREIGN KEY (no_magasin) REFERENCES magasin(no_magasin) ON UPDATE CASCADE ON DELETE RESTRICT;");

            // facture refers to itself in two columns, and deleting one invoice also deletes the
            // invoices that point to it through those columns.
            SQLExecuteNoError("ALTER TABLE ONLY facture\r\n    ADD CONSTRAINT facture_last_fkey FOREIGN KEY (no_last_facture) REFERENCES facture(no_facture) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY facture\r\n    ADD CONSTRAINT facture_new_fkey FOREIGN KEY (t_no_new_facture) REFERENCES facture(no_facture) ON UPDATE CASCADE ON DELETE CASCADE;");

            // facture holds familleclient, two magasin columns, membre and two societe columns
            // with RESTRICT, and cascades only through its two links to itself.
            SQLExecuteNoError("ALTER TABLE ONLY facture\r\n    ADD CONSTRAINT facture_no_familleclient_fkey FOREIGN KEY (no_familleclient) REFERENCES familleclient(no_familleclient) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY facture\r\n    ADD CONSTRAINT facture_no_magasin_fkey FOREIGN KEY (no_magasin) REFERENCES magasin(no_magasin) ON UPDATE CASCADE ON DELETE RESTRICT;");

            // no_magasine is a second column pointing at magasin(no_magasin) with the same rules.
            SQLExecuteNoError("ALTER TABLE ONLY facture\r\n    ADD CONSTRAINT facture_no_magasine_fkey FOREIGN KEY (no_magasine) REFERENCES magasin(no_magasin) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY facture\r\n    ADD CONSTRAINT facture_no_membre_fkey FOREIGN KEY (no_membre) REFERENCES membre(no_membre) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY facture\r\n    ADD CONSTRAINT facture_no_societe_fkey FOREIGN KEY (no_societe) REFERENCES societe(no_societe) ON UPDATE CASCADE ON DELETE RESTRICT;");

            // no_societee is a second column pointing at societe(no_societe).
            SQLExecuteNoError("ALTER TABLE ONLY facture\r\n    ADD CONSTRAINT facture_no_societee_fkey FOREIGN KEY (no_societee) REFERENCES societe(no_societe) ON UPDATE CASCADE ON DELETE RESTRICT;");

            // Deleting a rayon deletes its famille rows, which then delete their sous_famille
            // rows; the RESTRICT keys on sous_famille can stop the whole chain.
            SQLExecuteNoError("ALTER TABLE ONLY famille\r\n    ADD CONSTRAINT famille_no_rayon_fkey FOREIGN KEY (no_rayon) REFERENCES rayon(no_rayon) ON UPDATE CASCADE ON DELETE CASCADE;");

            // adresses and familleclient cascade in a loop through membre: familleclient goes with
            // its adresses, membre goes with its familleclient, and adresses go with their membre.
            SQLExecuteNoError("ALTER TABLE ONLY familleclient\r\n    ADD CONSTRAINT familleclient_no_adresses_fkey FOREIGN KEY (no_adresses) REFERENCES adresses(no_adresses) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY familleclient\r\n    ADD CONSTRAINT familleclient_no_magasin_fkey FOREIGN KEY (no_magasin) REFERENCES magasin(no_magasin) ON UPDATE CASCADE ON DELETE RESTRICT;");

            // familleclient holds magasin and secteurcom with RESTRICT.
            SQLExecuteNoError("ALTER TABLE ONLY familleclient\r\n    ADD CONSTRAINT familleclient_no_secteurcom_fkey FOREIGN KEY (no_secteurcom) REFERENCES secteurcom(no_secteurcom) ON UPDATE CASCADE ON DELETE RESTRICT;");

            // familleclientcomptebanque rows go with either side.
            SQLExecuteNoError("ALTER TABLE ONLY familleclientcomptebanque\r\n    ADD CONSTRAINT familleclientcomptebanque_no_comptebanque_fkey FOREIGN KEY (no_comptebanque) REFERENCES comptebanque(no_comptebanque) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY familleclientcomptebanque\r\n    ADD CONSTRAINT familleclientcomptebanque_no_familleclient_fkey FOREIGN KEY (no_familleclient) REFERENCES familleclient(no_familleclient) ON UPDATE CASCADE ON DELETE CASCADE;");

            // fournisseur and marque point at each other with SET NULL, so deleting either one
            // only clears the other's column.
            SQLExecuteNoError("ALTER TABLE ONLY fournisseur\r\n    ADD CONSTRAINT fournisseur_no_marque_fkey FOREIGN KEY (no_marque) REFERENCES marque(no_marque) ON UPDATE CASCADE ON DELETE SET NULL;");

            SQLExecuteNoError("ALTER TABLE ONLY fournisseur\r\n    ADD CONSTRAINT fournisseur_no_pays_fkey FOREIGN KEY (no_pays) REFERENCES pays(no_pays) ON UPDATE CASCADE ON DELETE RESTRICT;");

            // fournisseurbanque rows go with either side.
            SQLExecuteNoError("ALTER TABLE ONLY fournisseurbanque\r\n    ADD CONSTRAINT fournisseurbanque_no_comptebanque_fkey FOREIGN KEY (no_comptebanque) REFERENCES comptebanque(no_comptebanque) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY fournisseurbanque\r\n    ADD CONSTRAINT fournisseurbanque_no_fournisseur_fkey FOREIGN KEY (no_fournisseur) REFERENCES fournisseur(no_fournisseur) ON UPDATE CASCADE ON DELETE CASCADE;");

            // gestioncaisse rows go with their entvte; monnaies is held with RESTRICT.
            SQLExecuteNoError("ALTER TABLE ONLY gestioncaisse\r\n    ADD CONSTRAINT gestioncaisse_no_entvte_fkey FOREIGN KEY (no_entvte) REFERENCES entvte(no_entvte) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY gestioncaisse\r\n    ADD CONSTRAINT gestioncaisse_no_monnaies_fkey FOREIGN KEY (no_monnaies) REFERENCES monnaies(no_monnaies) ON UPDATE CASCADE ON DELETE RESTRICT;");

            // grille_prix rows go with their grille_tarifaire.
            SQLExecuteNoError("ALTER TABLE ONLY grille_prix\r\n    ADD CONSTRAINT grille_prix_no_grille_tarifaire_fkey FOREIGN KEY (no_grille_tarifaire) REFERENCES grille_tarifaire(no_grille_tarifaire) ON UPDATE CASCADE ON DELETE CASCADE;");

            // groupe_profils is held with RESTRICT, while the profil side cascades, so a group
            // with members cannot be deleted but a member profil can.
            SQLExecuteNoError("ALTER TABLE ONLY groupe_profils_composition\r\n    ADD CONSTRAINT groupe_profils_composition_no_groupe_profils_fkey FOREIGN KEY (no_groupe_profils) REFERENCES groupe_profils(no_groupe_profils) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY groupe_profils_composition\r\n    ADD CONSTRAINT groupe_profils_composition_no_profil_fkey FOREIGN KEY (no_profil) REFERENCES profil(no_profil) ON UPDATE CASCADE ON DELETE CASCADE;");

            // gt_rfs_marque rows go with any of their three targets.
            SQLExecuteNoError("ALTER TABLE ONLY gt_rfs_marque\r\n    ADD CONSTRAINT gt_rfs_marque_no_grille_taille_fkey FOREIGN KEY (no_grille_taille) REFERENCES grille_taille(no_grille_taille) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY gt_rfs_marque\r\n    ADD CONSTRAINT gt_rfs_marque_no_marque_fkey FOREIGN KEY (no_marque) REFERENCES marque(no_marque) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY gt_rfs_marque\r\n    ADD CONSTRAINT gt_rfs_marque_no_sous_famille_fkey FOREIGN KEY (no_sous_famille) REFERENCES sous_famille(no_sous_famille) ON UPDATE CASCADE ON DELETE CASCADE;");

            // All eight foreign keys on historique use SET NULL, so historique rows never block a
            // delete and are never deleted by one.
            SQLExecuteNoError("ALTER TABLE ONLY historique\r\n    ADD CONSTRAINT historique_no_categorie1_fkey FOREIGN KEY (no_categorie1) REFERENCES categorie1(no_categorie1) ON UPDATE CASCADE ON DELETE SET NULL;");

            SQLExecuteNoError("ALTER TABLE ONLY historique\r\n    ADD CONSTRAINT historique_no_categorie2_fkey FOREIGN KEY (no_categorie2) REFERENCES categorie2(no_categorie2) ON UPDATE CASCADE ON DELETE SET NULL;");

            SQLExecuteNoError("ALTER TABLE ONLY historique\r\n    ADD CONSTRAINT historique_no_categorie3_fkey FOREIGN KEY (no_categorie3) REFERENCES categorie3(no_categorie3) ON UPDATE CASCADE ON DELETE SET NULL;");

            SQLExecuteNoError("ALTER TABLE ONLY historique\r\n    ADD CONSTRAINT historique_no_categorie4_fkey FOREIGN KEY (no_categorie4) REFERENCES categorie4(no_categorie4) ON UPDATE CASCADE ON DELETE SET NULL;");

            SQLExecuteNoError("ALTER TABLE ONLY historique\r\n    ADD CONSTRAINT historique_no_magasin_fkey FOREIGN KEY (no_magasin) REFERENCES magasin(no_magasin) ON UPDATE CASCADE ON DELETE SET NULL;");

            SQLExecuteNoError("ALTER TABLE ONLY historique\r\n    ADD CONSTRAINT historique_no_marque_fkey FOREIGN KEY (no_marque) REFERENCES marque(no_marque) ON UPDATE CASCADE ON DELETE SET NULL;");

            SQLExecuteNoError("ALTER TABLE ONLY historique\r\n    ADD CONSTRAINT historique_no_modele_fkey FOREIGN KEY (no_modele) REFERENCES modele(no_modele) ON UPDATE CASCADE ON DELETE SET NULL;");

            SQLExecuteNoError("ALTER TABLE ONLY historique\r\n    ADD CONSTRAINT historique_no_sous_famille_fkey FOREIGN KEY (no_sous_famille) REFERENCES sous_famille(no_sous_famille) ON UPDATE CASCADE ON DELETE SET NULL;");

            // imessageprofil rows go with either their imessage or their profil.
            SQLExecuteNoError("ALTER TABLE ONLY imessageprofil\r\n    ADD CONSTRAINT imessageprofil_no_imessage_fkey FOREIGN KEY (no_imessage) REFERENCES imessage(no_imessage) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY imessageprofil\r\n    ADD CONSTRAINT imessageprofil_no_profil_fkey FOREIGN KEY (no_profil) REFERENCES profil(no_profil) ON UPDATE CASCADE ON DELETE CASCADE;");

            // invarticle rows go with their article or their invent.
            SQLExecuteNoError("ALTER TABLE ONLY invarticle\r\n    ADD CONSTRAINT invarticle_no_article_fkey FOREIGN KEY (no_article) REFERENCES article(no_article) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY invarticle\r\n    ADD CONSTRAINT invarticle_no_invent_fkey FOREIGN KEY (no_invent) REFERENCES invent(no_invent) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY invcode\r\n    ADD CONSTRAINT invcode_no_entinvbar_fkey FOREIGN KEY (no_entinvbar) REFERENCES entinvbar(no_entinvbar) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY invcritmod\r\n    ADD CONSTRAINT invcritmod_no_critmod_fkey FOREIGN KEY (no_critmod) REFERENCES critmod(no_critmod) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY invcritmod\r\n    ADD CONSTRAINT invcritmod_no_invent_fkey FOREIGN KEY (no_invent) REFERENCES invent(no_invent) ON UPDATE CASCADE ON DELETE CASCADE;");

            // invent holds monnaies with RESTRICT.
            SQLExecuteNoError("ALTER TABLE ONLY invent\r\n    ADD CONSTRAINT invent_no_monnaies_fkey FOREIGN KEY (no_monnaies) REFERENCES monnaies(no_monnaies) ON UPDATE CASCADE ON DELETE RESTRICT;");

            // invmagasin rows go with their invent, but magasin is held with RESTRICT.
            SQLExecuteNoError("ALTER TABLE ONLY invmagasin\r\n    ADD CONSTRAINT invmagasin_no_invent_fkey FOREIGN KEY (no_invent) REFERENCES invent(no_invent) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY invmagasin\r\n    ADD CONSTRAINT invmagasin_no_magasin_fkey FOREIGN KEY (no_magasin) REFERENCES magasin(no_magasin) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY invnewarticle\r\n    ADD CONSTRAINT invnewarticle_no_article_fkey FOREIGN KEY (no_article) REFERENCES article(no_article) ON UPDATE CASCADE ON DELETE CASCADE;");

            // invnewarticle rows go with their article or their invmagasin, so deleting an invent
            // reaches them through invmagasin.
            SQLExecuteNoError("ALTER TABLE ONLY invnewarticle\r\n    ADD CONSTRAINT invnewarticle_no_invmagasin_fkey FOREIGN KEY (no_invmagasin) REFERENCES invmagasin(no_invmagasin) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY invnewcritmod\r\n    ADD CONSTRAINT invnewcritmod_no_critmod_fkey FOREIGN KEY (no_critmod) REFERENCES critmod(no_critmod) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY invnewcritmod\r\n    ADD CONSTRAINT invnewcritmod_no_invent_fkey FOREIGN KEY (no_invent) REFERENCES invent(no_invent) ON UPDATE CASCADE ON DELETE CASCADE;");

            // libtaille rows go with their grille_taille.
            SQLExecuteNoError("ALTER TABLE ONLY libtaille\r\n    ADD CONSTRAINT libtaille_no_grille_taille_fkey FOREIGN KEY (no_grille_taille) REFERENCES grille_taille(no_grille_taille) ON UPDATE CASCADE ON DELETE CASCADE;");

            // lienfourmarque rows go with either side.
            SQLExecuteNoError("ALTER TABLE ONLY lienfourmarque\r\n    ADD CONSTRAINT lienfourmarque_no_fournisseur_fkey FOREIGN KEY (no_fournisseur) REFERENCES fournisseur(no_fournisseur) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY lienfourmarque\r\n    ADD CONSTRAINT lienfourmarque_no_marque_fkey FOREIGN KEY (no_marque) REFERENCES marque(no_marque) ON UPDATE CASCADE ON DELETE CASCADE;");

            // Each liengrilleniveauN row goes with either its grilleniveauN or its niveauN.
            SQLExecuteNoError("ALTER TABLE ONLY liengrilleniveau1\r\n    ADD CONSTRAINT liengrilleniveau1_no_grilleniveau1_fkey FOREIGN KEY (no_grilleniveau1) REFERENCES grilleniveau1(no_grilleniveau1) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY liengrilleniveau1\r\n    ADD CONSTRAINT liengrilleniveau1_no_niveau1_fkey FOREIGN KEY (no_niveau1) REFERENCES niveau1(no_niveau1) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY liengrilleniveau2\r\n    ADD CONSTRAINT liengrilleniveau2_no_grilleniveau2_fkey FOREIGN KEY (no_grilleniveau2) REFERENCES grilleniveau2(no_grilleniveau2) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY liengrilleniveau2\r\n    ADD CONSTRAINT liengrilleniveau2_no_niveau2_fkey FOREIGN KEY (no_niveau2) REFERENCES niveau2(no_niveau2) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY liengrilleniveau3\r\n    ADD CONSTRAINT liengrilleniveau3_no_grilleniveau3_fkey FOREIGN KEY (no_grilleniveau3) REFERENCES grilleniveau3(no_grilleniveau3) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY liengrilleniveau3\r\n    ADD CONSTRAINT liengrilleniveau3_no_niveau3_fkey FOREIGN KEY (no_niveau3) REFERENCES niveau3(no_niveau3) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY liengrilleniveau4\r\n    ADD CONSTRAINT liengrilleniveau4_no_grilleniveau4_fkey FOREIGN KEY (no_grilleniveau4) REFERENCES grilleniveau4(no_grilleniveau4) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY liengrilleniveau4\r\n    ADD CONSTRAINT liengrilleniveau4_no_niveau4_fkey FOREIGN KEY (no_niveau4) REFERENCES niveau4(no_niveau4) ON UPDATE CASCADE ON DELETE CASCADE;");

            // lienrecbar rows go with either side.
            SQLExecuteNoError("ALTER TABLE ONLY lienrecbar\r\n    ADD CONSTRAINT lienrecbar_no_entcde_fkey FOREIGN KEY (no_entcde) REFERENCES entcde(no_entcde) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY lienrecbar\r\n    ADD CONSTRAINT lienrecbar_no_entrecbar_fkey FOREIGN KEY (no_entrecbar) REFERENCES entrecbar(no_entrecbar) ON UPDATE CASCADE ON DELETE CASCADE;");

            // lientrabar rows go with their enttrabar.
            SQLExecuteNoError("ALTER TABLE ONLY lientrabar\r\n    ADD CONSTRAINT lientrabar_no_enttrabar_fkey FOREIGN KEY (no_enttrabar) REFERENCES enttrabar(no_enttrabar) ON UPDATE CASCADE ON DELETE CASCADE;");

            // ligcde holds critmod with RESTRICT and goes with its entcde.
            SQLExecuteNoError("ALTER TABLE ONLY ligcde\r\n    ADD CONSTRAINT ligcde_no_critmod_fkey FOREIGN KEY (no_critmod) REFERENCES critmod(no_critmod) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY ligcde\r\n    ADD CONSTRAINT ligcde_no_entcde_fkey FOREIGN KEY (no_entcde) REFERENCES entcde(no_entcde) ON UPDATE CASCADE ON DELETE CASCADE;");

            // ligech rows go with their entech.
            SQLExecuteNoError("ALTER TABLE ONLY ligech\r\n    ADD CONSTRAINT ligech_no_entech_fkey FOREIGN KEY (no_entech) REFERENCES entech(no_entech) ON UPDATE CASCADE ON DELETE CASCADE;");

            // A regech named by a ligech row cannot be deleted.
            SQLExecuteNoError("ALTER TABLE ONLY ligech\r\n    ADD CONSTRAINT ligech_no_regech_fkey FOREIGN KEY (no_regech) REFERENCES regech(no_regech) ON UPDATE CASCADE ON DELETE RESTRICT;");

            // ligmvt holds critmod with RESTRICT.
            SQLExecuteNoError("ALTER TABLE ONLY ligmvt\r\n    ADD CONSTRAINT ligmvt_no_critmod_fkey FOREIGN KEY (no_critmod) REFERENCES critmod(no_critmod) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY ligmvt\r\n    ADD CONSTRAINT ligmvt_no_entmvt_fkey FOREIGN KEY (no_entmvt) REFERENCES entmvt(no_entmvt) ON UPDATE CASCADE ON DELETE CASCADE;");

            // Deleting a ligcde keeps the ligmvt rows and clears their no_ligcde.
            SQLExecuteNoError("ALTER TABLE ONLY ligmvt\r\n    ADD CONSTRAINT ligmvt_no_ligcde_fkey FOREIGN KEY (no_ligcde) REFERENCES ligcde(no_ligcde) ON UPDATE CASCADE ON DELETE SET NULL;");

            // Deleting a carte keeps the ligvte rows and clears their no_carte.
            SQLExecuteNoError("ALTER TABLE ONLY ligvte\r\n    ADD CONSTRAINT ligvte_no_carte_fkey FOREIGN KEY (no_carte) REFERENCES carte(no_carte) ON UPDATE CASCADE ON DELETE SET NULL;");

            // ligvte rows go with their entvte.
            SQLExecuteNoError("ALTER TABLE ONLY ligvte\r\n    ADD CONSTRAINT ligvte_no_entvte_fkey FOREIGN KEY (no_entvte) REFERENCES entvte(no_entvte) ON UPDATE CASCADE ON DELETE CASCADE;");

            // A vendeur with any ligvte row cannot be deleted.
            SQLExecuteNoError("ALTER TABLE ONLY ligvte\r\n    ADD CONSTRAINT ligvte_no_vendeur_fkey FOREIGN KEY (no_vendeur) REFERENCES vendeur(no_vendeur) ON UPDATE CASCADE ON DELETE RESTRICT;");

            // ligvtecdecli rows go with their ligvte or their si_entcdecli.
            SQLExecuteNoError("ALTER TABLE ONLY ligvtecdecli\r\n    ADD CONSTRAINT ligvtecdecli_no_ligvte_fkey FOREIGN KEY (no_ligvte) REFERENCES ligvte(no_ligvte) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY ligvtecdecli\r\n    ADD CONSTRAINT ligvtecdecli_no_si_entcdecli_fkey FOREIGN KEY (no_si_entcdecli) REFERENCES si_entcdecli(no_si_entcdecli) ON UPDATE CASCADE ON DELETE CASCADE;");

            // Same column and target as ligvtefacture_no_facture_fkey below, under another name.
            // Both are created, so both are checked.
            SQLExecuteNoError("ALTER TABLE ONLY ligvtefacture\r\n    ADD CONSTRAINT ligvtefacture_fkey_facture FOREIGN KEY (no_facture) REFERENCES facture(no_facture) ON DELETE CASCADE;"); // ON DELETE CASCADE ajouté à la main

            SQLExecuteNoError("ALTER TABLE ONLY ligvtefacture\r\n    ADD CONSTRAINT ligvtefacture_no_facture_fkey FOREIGN KEY (no_facture) REFERENCES facture(no_facture) ON UPDATE CASCADE ON DELETE CASCADE;");

            // ligvtefacture holds ligvte with RESTRICT, so an invoiced sale line cannot be
            // deleted, while deleting the facture removes the ligvtefacture rows.
            SQLExecuteNoError("ALTER TABLE ONLY ligvtefacture\r\n    ADD CONSTRAINT ligvtefacture_no_ligvte_fkey FOREIGN KEY (no_ligvte) REFERENCES ligvte(no_ligvte) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY ligvtefacture\r\n    ADD CONSTRAINT ligvtefacture_no_magasin_fkey FOREIGN KEY (no_magasin) REFERENCES magasin(no_magasin) ON UPDATE CASCADE ON DELETE RESTRICT;");

            // liste_gamme_prix rows go with their gamme_prix.
            SQLExecuteNoError("ALTER TABLE ONLY liste_gamme_prix\r\n    ADD CONSTRAINT liste_gamme_prix_no_gamme_prix_fkey FOREIGN KEY (no_gamme_prix) REFERENCES gamme_prix(no_gamme_prix) ON UPDATE CASCADE ON DELETE CASCADE;");

            // listediffusion rows go with their profil.
            SQLExecuteNoError("ALTER TABLE ONLY listediffusion\r\n    ADD CONSTRAINT listediffusion_no_profil_fkey FOREIGN KEY (no_profil) REFERENCES profil(no_profil) ON UPDATE CASCADE ON DELETE CASCADE;");

            // listesequencephoto rows go with their photo or their sequencephoto.
            SQLExecuteNoError("ALTER TABLE ONLY listesequencephoto\r\n    ADD CONSTRAINT listesequencephoto_no_photo_fkey FOREIGN KEY (no_photo) REFERENCES photo(no_photo) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY listesequencephoto\r\n    ADD CONSTRAINT listesequencephoto_no_sequencephoto_fkey FOREIGN KEY (no_sequencephoto) REFERENCES sequencephoto(no_sequencephoto) ON UPDATE CASCADE ON DELETE CASCADE;");

            // location rows go with their critmod, and take their codelocation rows along.
            SQLExecuteNoError("ALTER TABLE ONLY location\r\n    ADD CONSTRAINT location_no_critmod_fkey FOREIGN KEY (no_critmod) REFERENCES critmod(no_critmod) ON UPDATE CASCADE ON DELETE CASCADE;");

            // logapplicatif holds magasin with RESTRICT; detlog rows go with their logapplicatif.
            SQLExecuteNoError("ALTER TABLE ONLY logapplicatif\r\n    ADD CONSTRAINT logapplicatif_no_magasin_fkey FOREIGN KEY (no_magasin) REFERENCES magasin(no_magasin) ON UPDATE CASCADE ON DELETE RESTRICT;");

            // lot rows go with their critmod or their lotplan, and lotprix rows go with their lot.
            SQLExecuteNoError("ALTER TABLE ONLY lot\r\n    ADD CONSTRAINT lot_no_critmod_fkey FOREIGN KEY (no_critmod) REFERENCES critmod(no_critmod) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY lot\r\n    ADD CONSTRAINT lot_no_lotplan_fkey FOREIGN KEY (no_lotplan) REFERENCES lotplan(no_lotplan) ON UPDATE CASCADE ON DELETE CASCADE;");

            // lotcomposant holds critmod with RESTRICT and goes with its libtaille.
            SQLExecuteNoError("ALTER TABLE ONLY lotcomposant\r\n    ADD CONSTRAINT lotcomposant_no_critmod_fkey FOREIGN KEY (no_critmod) REFERENCES critmod(no_critmod) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY lotcomposant\r\n    ADD CONSTRAINT lotcomposant_no_libtaille_fkey FOREIGN KEY (no_libtaille) REFERENCES libtaille(no_libtaille) ON UPDATE CASCADE ON DELETE CASCADE;");

            // This method adds no primary key for lotplanmagasin, only its two foreign keys:
            // lotplan cascades and magasin restricts.
            SQLExecuteNoError("ALTER TABLE ONLY lotplanmagasin\r\n    ADD CONSTRAINT lotplanmagasin_no_lotplan_fkey FOREIGN KEY (no_lotplan) REFERENCES lotplan(no_lotplan) ON UPDATE CASCADE ON DELETE CASCADE;");

            // The constraint is named lotplanmagasin_ but is added on lotcomposant.
            SQLExecuteNoError("ALTER TABLE ONLY lotcomposant\r\n    ADD CONSTRAINT lotplanmagasin_no_lotprix_fkey FOREIGN KEY (no_lotprix) REFERENCES lotprix(no_lotprix) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY lotplanmagasin\r\n    ADD CONSTRAINT lotplanmagasin_no_magasin_fkey FOREIGN KEY (no_magasin) REFERENCES magasin(no_magasin) ON UPDATE CASCADE ON DELETE RESTRICT;");

            // lotprix holds article with RESTRICT and goes with its lot, taking its lotcomposant
            // rows along.
            SQLExecuteNoError("ALTER TABLE ONLY lotprix\r\n    ADD CONSTRAINT lotprix_no_article_fkey FOREIGN KEY (no_article) REFERENCES article(no_article) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY lotprix\r\n    ADD CONSTRAINT lotprix_no_lot_fkey FOREIGN KEY (no_lot) REFERENCES lot(no_lot) ON UPDATE CASCADE ON DELETE CASCADE;");

            // magasin_groupe rows go with either side.
            SQLExecuteNoError("ALTER TABLE ONLY magasin_groupe\r\n    ADD CONSTRAINT magasin_groupe_groupemags_fk FOREIGN KEY (no_groupe_magasins) REFERENCES groupe_magasins(no_groupe_magasins) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY magasin_groupe\r\n    ADD CONSTRAINT magasin_groupe_magasin_fk FOREIGN KEY (no_magasin) REFERENCES magasin(no_magasin) ON UPDATE CASCADE ON DELETE CASCADE;");

            // magasin holds monnaies, pays and societe with RESTRICT.
            SQLExecuteNoError("ALTER TABLE ONLY magasin\r\n    ADD CONSTRAINT magasin_no_monnaies_fkey FOREIGN KEY (no_monnaies) REFERENCES monnaies(no_monnaies) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY magasin\r\n    ADD CONSTRAINT magasin_no_pays_fkey FOREIGN KEY (no_pays) REFERENCES pays(no_pays) ON UPDATE CASCADE ON DELETE RESTRICT;");

            // A societe with a magasin cannot be deleted.
            SQLExecuteNoError("ALTER TABLE ONLY magasin\r\n    ADD CONSTRAINT magasin_no_societe_fkey FOREIGN KEY (no_societe) REFERENCES societe(no_societe) ON UPDATE CASCADE ON DELETE RESTRICT;");

            // magasinphoto rows go with their magasin or their sequencephoto.
            SQLExecuteNoError("ALTER TABLE ONLY magasinphoto\r\n    ADD CONSTRAINT magasinphoto_no_magasin_fkey FOREIGN KEY (no_magasin) REFERENCES magasin(no_magasin) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY magasinphoto\r\n    ADD CONSTRAINT magasinphoto_no_sequencephoto_fkey FOREIGN KEY (no_sequencephoto) REFERENCES sequencephoto(no_sequencephoto) ON UPDATE CASCADE ON DELETE CASCADE;");

            // Deleting a bon keeps mailingmembre rows and clears their no_bon.
            SQLExecuteNoError("ALTER TABLE ONLY mailingmembre\r\n    ADD CONSTRAINT mailingmembre_no_bon_fkey FOREIGN KEY (no_bon) REFERENCES bon(no_bon) ON UPDATE CASCADE ON DELETE SET NULL;");

            SQLExecuteNoError("ALTER TABLE ONLY mailingmembre\r\n    ADD CONSTRAINT mailingmembre_no_mailing_fkey FOREIGN KEY (no_mailing) REFERENCES mailing(no_mailing) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY mailingmembre\r\n    ADD CONSTRAINT mailingmembre_no_membre_fkey FOREIGN KEY (no_membre) REFERENCES membre(no_membre) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY marque_gt\r\n    ADD CONSTRAINT marque_gt_no_grille_taille_fkey FOREIGN KEY (no_grille_taille) REFERENCES grille_taille(no_grille_taille) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY marque_gt\r\n    ADD CONSTRAINT marque_gt_no_marque_fkey FOREIGN KEY (no_marque) REFERENCES marque(no_marque) ON UPDATE CASCADE ON DELETE CASCADE;");

            // The mirror of fournisseur_no_marque_fkey: deleting a fournisseur clears
            // marque.no_fournisseur.
            SQLExecuteNoError("ALTER TABLE ONLY marque\r\n    ADD CONSTRAINT marque_no_fournisseur_fkey FOREIGN KEY (no_fournisseur) REFERENCES fournisseur(no_fournisseur) ON UPDATE CASCADE ON DELETE SET NULL;");

            SQLExecuteNoError("ALTER TABLE ONLY marque\r\n    ADD CONSTRAINT marque_no_pays_fkey FOREIGN KEY (no_pays) REFERENCES pays(no_pays) ON UPDATE CASCADE ON DELETE RESTRICT;");

            // mega_mappage_map, mega_mappage_category and mega_mappage_item form a chain of
            // CASCADE keys, so deleting a map removes its categories and their items.
            SQLExecuteNoError("ALTER TABLE ONLY mega_mappage_category\r\n    ADD CONSTRAINT mega_mappage_category_no_mega_mappage_map_fkey FOREIGN KEY (no_mega_mappage_map) REFERENCES mega_mappage_map(no_mega_mappage_map) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY mega_mappage_item\r\n    ADD CONSTRAINT mega_mappage_item_no_mega_mappage_category_fkey FOREIGN KEY (no_mega_mappage_category) REFERENCES mega_mappage_category(no_mega_mappage_category) ON UPDATE CASCADE ON DELETE CASCADE;");

            // membre rows go with their familleclient.
            SQLExecuteNoError("ALTER TABLE ONLY membre\r\n    ADD CONSTRAINT membre_no_familleclient_fkey FOREIGN KEY (no_familleclient) REFERENCES familleclient(no_familleclient) ON UPDATE CASCADE ON DELETE CASCADE;");

            // Deleting a sequencephoto keeps membre rows and clears their no_sequencephoto.
            SQLExecuteNoError("ALTER TABLE ONLY membre\r\n    ADD CONSTRAINT membre_no_sequencephoto_fkey FOREIGN KEY (no_sequencephoto) REFERENCES sequencephoto(no_sequencephoto) ON UPDATE CASCADE ON DELETE SET NULL;");

            // Both columns of membrenotdouble reference membre, so a row goes when either membre
            // is deleted.
            SQLExecuteNoError("ALTER TABLE ONLY membrenotdouble\r\n    ADD CONSTRAINT membrenotdouble_no_membre_fkey FOREIGN KEY (no_membre) REFERENCES membre(no_membre) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY membrenotdouble\r\n    ADD CONSTRAINT membrenotdouble_no_membredouble_fkey FOREIGN KEY (no_membredouble) REFERENCES membre(no_membre) ON UPDATE CASCADE ON DELETE CASCADE;");

            // mini_report_profil gets only this foreign key; no_profil is not tied to profil here.
            SQLExecuteNoError("ALTER TABLE ONLY mini_report_profil\r\n    ADD CONSTRAINT mini_report_profil_no_definitions_fkey FOREIGN KEY (no_definitions) REFERENCES definitions(no_definitions) ON UPDATE CASCADE ON DELETE CASCADE;");

            // modcrit loses no_critmod and no_modele with SET NULL rather than being deleted.
            SQLExecuteNoError("ALTER TABLE ONLY modcrit\r\n    ADD CONSTRAINT modcrit_no_critmod_fkey FOREIGN KEY (no_critmod) REFERENCES critmod(no_critmod) ON UPDATE CASCADE ON DELETE SET NULL;");

            SQLExecuteNoError("ALTER TABLE ONLY modcrit\r\n    ADD CONSTRAINT modcrit_no_modele_fkey FOREIGN KEY (no_modele) REFERENCES modele(no_modele) ON UPDATE CASCADE ON DELETE SET NULL;");

            // modele gets nine RESTRICT foreign keys: categorie1 to categorie4, etiquette,
            // grille_taille, groupe_taxe, marque and sous_famille.
            SQLExecuteNoError("ALTER TABLE ONLY modele\r\n    ADD CONSTRAINT modele_no_categorie1_fkey FOREIGN KEY (no_categorie1) REFERENCES categorie1(no_categorie1) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY modele\r\n    ADD CONSTRAINT modele_no_categorie2_fkey FOREIGN KEY (no_categorie2) REFERENCES categorie2(no_categorie2) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY modele\r\n    ADD CONSTRAINT modele_no_categorie3_fkey FOREIGN KEY (no_categorie3) REFERENCES categorie3(no_categorie3) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY modele\r\n    ADD CONSTRAINT modele_no_categorie4_fkey FOREIGN KEY (no_categorie4) REFERENCES categorie4(no_categorie4) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY modele\r\n    ADD CONSTRAINT modele_no_etiquette_fkey FOREIGN KEY (no_etiquette) REFERENCES etiquette(no_etiquette) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY modele\r\n    ADD CONSTRAINT modele_no_grille_taille_fkey FOREIGN KEY (no_grille_taille) REFERENCES grille_taille(no_grille_taille) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY modele\r\n    ADD CONSTRAINT modele_no_groupe_taxe_fkey FOREIGN KEY (no_groupe_taxe) REFERENCES groupe_taxe(no_groupe_taxe) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY modele\r\n    ADD CONSTRAINT modele_no_marque_fkey FOREIGN KEY (no_marque) REFERENCES marque(no_marque) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY modele\r\n    ADD CONSTRAINT modele_no_sous_famille_fkey FOREIGN KEY (no_sous_famille) REFERENCES sous_famille(no_sous_famille) ON UPDATE CASCADE ON DELETE RESTRICT;");

            // modreg loses no_bon and no_cp_carte with SET NULL, goes with its ligvte, and holds
            // reglement with RESTRICT.
            SQLExecuteNoError("ALTER TABLE ONLY modreg\r\n    ADD CONSTRAINT modreg_no_bon_fkey FOREIGN KEY (no_bon) REFERENCES bon(no_bon) ON UPDATE CASCADE ON DELETE SET NULL;");

            SQLExecuteNoError("ALTER TABLE ONLY modreg\r\n    ADD CONSTRAINT modreg_no_cp_carte_fkey FOREIGN KEY (no_cp_carte) REFERENCES cp_carte(no_cp_carte) ON UPDATE CASCADE ON DELETE SET NULL;");

            SQLExecuteNoError("ALTER TABLE ONLY modreg\r\n    ADD CONSTRAINT modreg_no_ligvte_fkey FOREIGN KEY (no_ligvte) REFERENCES ligvte(no_ligvte) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY modreg\r\n    ADD CONSTRAINT modreg_no_reglement_fkey FOREIGN KEY (no_reglement) REFERENCES reglement(no_reglement) ON UPDATE CASCADE ON DELETE RESTRICT;");

            // module rows go with their nommodule or their profil.
            SQLExecuteNoError("ALTER TABLE ONLY module\r\n    ADD CONSTRAINT module_no_nommodule_fkey FOREIGN KEY (no_nommodule) REFERENCES nommodule(no_nommodule) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY module\r\n    ADD CONSTRAINT module_no_profil_fkey FOREIGN KEY (no_profil) REFERENCES profil(no_profil) ON UPDATE CASCADE ON DELETE CASCADE;");

            // mr_filtre rows go with their profil.
            SQLExecuteNoError("ALTER TABLE ONLY mr_filtre\r\n    ADD CONSTRAINT mr_filtre_no_profil_fkey FOREIGN KEY (no_profil) REFERENCES profil(no_profil) ON UPDATE CASCADE ON DELETE CASCADE;");

            // mvtcde rows go with their entcde.
            SQLExecuteNoError("ALTER TABLE ONLY mvtcde\r\n    ADD CONSTRAINT mvtcde_no_entcde_fkey FOREIGN KEY (no_entcde) REFERENCES entcde(no_entcde) ON UPDATE CASCADE ON DELETE CASCADE;");

            // no_magasinrec is another column pointing at magasin(no_magasin), with RESTRICT.
            SQLExecuteNoError("ALTER TABLE ONLY mvtcde\r\n    ADD CONSTRAINT mvtcde_no_magasinrec_fkey FOREIGN KEY (no_magasinrec) REFERENCES magasin(no_magasin) ON UPDATE CASCADE ON DELETE RESTRICT;");

            // An mvtent named by an mvtcde row cannot be deleted.
            SQLExecuteNoError("ALTER TABLE ONLY mvtcde\r\n    ADD CONSTRAINT mvtcde_no_mvtent_fkey FOREIGN KEY (no_mvtent) REFERENCES mvtent(no_mvtent) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY mvtcode\r\n    ADD CONSTRAINT mvtcode_no_entmvtbar_fkey FOREIGN KEY (no_entmvtbar) REFERENCES entmvtbar(no_entmvtbar) ON UPDATE CASCADE ON DELETE CASCADE;");

            // mvtdet holds article with RESTRICT and goes with its mvtlig.
            SQLExecuteNoError("ALTER TABLE ONLY mvtdet\r\n    ADD CONSTRAINT mvtdet_no_article_fkey FOREIGN KEY (no_article) REFERENCES article(no_article) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY mvtdet\r\n    ADD CONSTRAINT mvtdet_no_mvtlig_fkey FOREIGN KEY (no_mvtlig) REFERENCES mvtlig(no_mvtlig) ON UPDATE CASCADE ON DELETE CASCADE;");

            // mvtent, mvtmagasin, mvtlig, mvtdet and mvtdetdate form a chain of CASCADE keys, so
            // deleting one mvtent reaches all of them. mvtcde and mvtmagasinfacture hold their
            // parent with RESTRICT, so either one can block that delete.
            SQLExecuteNoError("ALTER TABLE ONLY mvtdetdate\r\n    ADD CONSTRAINT mvtdetdate_no_mvtdet_fkey FOREIGN KEY (no_mvtdet) REFERENCES mvtdet(no_mvtdet) ON UPDATE CASCADE ON DELETE CASCADE;");

            // mvtent holds collection, fournisseur, membre and monnaies with RESTRICT.
            SQLExecuteNoError("ALTER TABLE ONLY mvtent\r\n    ADD CONSTRAINT mvtent_no_collection_fkey FOREIGN KEY (no_collection) REFERENCES collection(no_collection) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY mvtent\r\n    ADD CONSTRAINT mvtent_no_fournisseur_fkey FOREIGN KEY (no_fournisseur) REFERENCES fournisseur(no_fournisseur) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY mvtent\r\n    ADD CONSTRAINT mvtent_no_membre_fkey FOREIGN KEY (no_membre) REFERENCES membre(no_membre) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY mvtent\r\n    ADD CONSTRAINT mvtent_no_monnaies_fkey FOREIGN KEY (no_monnaies) REFERENCES monnaies(no_monnaies) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY mvtlig\r\n    ADD CONSTRAINT mvtlig_no_critmod_fkey FOREIGN KEY (no_critmod) REFERENCES critmod(no_critmod) ON UPDATE CASCADE ON DELETE RESTRICT;");

            // mvtlig rows go with their mvtmagasin.
            SQLExecuteNoError("ALTER TABLE ONLY mvtlig\r\n    ADD CONSTRAINT mvtlig_no_mvtmagasin_fkey FOREIGN KEY (no_mvtmagasin) REFERENCES mvtmagasin(no_mvtmagasin) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY mvtmagasin\r\n    ADD CONSTRAINT mvtmagasin_no_collection_fkey FOREIGN KEY (no_collection) REFERENCES collection(no_collection) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY mvtmagasin\r\n    ADD CONSTRAINT mvtmagasin_no_magasin_fkey FOREIGN KEY (no_magasin) REFERENCES magasin(no_magasin) ON UPDATE CASCADE ON DELETE RESTRICT;");

            // mvtmagasin rows go with their mvtent.
            SQLExecuteNoError("ALTER TABLE ONLY mvtmagasin\r\n    ADD CONSTRAINT mvtmagasin_no_mvtent_fkey FOREIGN KEY (no_mvtent) REFERENCES mvtent(no_mvtent) ON UPDATE CASCADE ON DELETE CASCADE;");

            // This duplicates mvtmagasinfacture_no_facture_fkey on the same column.
            SQLExecuteNoError("ALTER TABLE ONLY mvtmagasinfacture\r\n    ADD CONSTRAINT mvtmagasinfacture_fkey_facture FOREIGN KEY (no_facture) REFERENCES facture(no_facture) ON UPDATE CASCADE ON DELETE CASCADE;"); // ON DELETE CASCADE ajouté à la main

            SQLExecuteNoError("ALTER TABLE ONLY mvtmagasinfacture\r\n    ADD CONSTRAINT mvtmagasinfacture_no_facture_fkey FOREIGN KEY (no_facture) REFERENCES facture(no_facture) ON UPDATE CASCADE ON DELETE CASCADE;");

            // mvtmagasinfacture holds magasin with RESTRICT.
            SQLExecuteNoError("ALTER TABLE ONLY mvtmagasinfacture\r\n    ADD CONSTRAINT mvtmagasinfacture_no_magasin_fkey FOREIGN KEY (no_magasin) REFERENCES magasin(no_magasin) ON UPDATE CASCADE ON DELETE RESTRICT;");

            // An mvtmagasin named by an mvtmagasinfacture row cannot be deleted.
            SQLExecuteNoError("ALTER TABLE ONLY mvtmagasinfacture\r\n    ADD CONSTRAINT mvtmagasinfacture_no_mvtmagasin_fkey FOREIGN KEY (no_mvtmagasin) REFERENCES mvtmagasin(no_mvtmagasin) ON UPDATE CASCADE ON DELETE RESTRICT;");

            // Both columns of mvtmagasinlien reference mvtmagasin, so a link goes when either end
            // is deleted.
            SQLExecuteNoError("ALTER TABLE ONLY mvtmagasinlien\r\n    ADD CONSTRAINT mvtmagasinlien_no_mvtmagasinref_fkey FOREIGN KEY (no_mvtmagasinref) REFERENCES mvtmagasin(no_mvtmagasin) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY mvtmagasinlien\r\n    ADD CONSTRAINT mvtmagasinlien_no_mvtmagasinvers_fkey FOREIGN KEY (no_mvtmagasinvers) REFERENCES mvtmagasin(no_mvtmagasin) ON UPDATE CASCADE ON DELETE CASCADE;");

            // mvtrec rows go with their entmvt or their mvtent, but magasin is held with RESTRICT.
            SQLExecuteNoError("ALTER TABLE ONLY mvtrec\r\n    ADD CONSTRAINT mvtrec_no_entmvt_fkey FOREIGN KEY (no_entmvt) REFERENCES entmvt(no_entmvt) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY mvtrec\r\n    ADD CONSTRAINT mvtrec_no_magasin_fkey FOREIGN KEY (no_magasin) REFERENCES magasin(no_magasin) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY mvtrec\r\n    ADD CONSTRAINT mvtrec_no_mvtent_fkey FOREIGN KEY (no_mvtent) REFERENCES mvtent(no_mvtent) ON UPDATE CASCADE ON DELETE CASCADE;");

            // objectif rows go with their magasin.
            SQLExecuteNoError("ALTER TABLE ONLY objectif\r\n    ADD CONSTRAINT objectif_no_magasin_fkey FOREIGN KEY (no_magasin) REFERENCES magasin(no_magasin) ON UPDATE CASCADE ON DELETE CASCADE;");

            // objectifs_vendeur rows go with their vendeur.
            SQLExecuteNoError("ALTER TABLE ONLY objectifs_vendeur\r\n    ADD CONSTRAINT objectifs_vendeur_no_vendeur_fkey FOREIGN KEY (no_vendeur) REFERENCES vendeur(no_vendeur) ON UPDATE CASCADE ON DELETE CASCADE;");

            // palierguelte rows go with their planguelte.
            SQLExecuteNoError("ALTER TABLE ONLY palierguelte\r\n    ADD CONSTRAINT palierguelte_no_planguelte_fkey FOREIGN KEY (no_planguelte) REFERENCES planguelte(no_planguelte) ON UPDATE CASCADE ON DELETE CASCADE;");

            // pamonnaies rows go with their article, while monnaies is held with RESTRICT.
            SQLExecuteNoError("ALTER TABLE ONLY pamonnaies\r\n    ADD CONSTRAINT pamonnaies_no_article_fkey FOREIGN KEY (no_article) REFERENCES article(no_article) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY pamonnaies\r\n    ADD CONSTRAINT pamonnaies_no_monnaies_fkey FOREIGN KEY (no_monnaies) REFERENCES monnaies(no_monnaies) ON UPDATE CASCADE ON DELETE RESTRICT;");

            // param_ch rows go with their param_et.
            SQLExecuteNoError("ALTER TABLE ONLY param_ch\r\n    ADD CONSTRAINT param_ch_no_param_et_fkey FOREIGN KEY (no_param_et) REFERENCES param_et(no_param_et) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY param_et\r\n    ADD CONSTRAINT param_et_no_etiquette_fkey FOREIGN KEY (no_etiquette) REFERENCES etiquette(no_etiquette) ON UPDATE CASCADE ON DELETE CASCADE;");

            // Deleting a fournisseur deletes its param_referencier rows, and those delete every
            // ref_ row that names them.
            SQLExecuteNoError("ALTER TABLE ONLY param_referencier\r\n    ADD CONSTRAINT param_referencier_no_fournisseur_fkey FOREIGN KEY (no_fournisseur) REFERENCES fournisseur(no_fournisseur) ON UPDATE CASCADE ON DELETE CASCADE;");

            // paramchautomagasin rows go with either side.
            SQLExecuteNoError("ALTER TABLE ONLY paramchautomagasin\r\n    ADD CONSTRAINT paramchautomagasin_no_magasin_fkey FOREIGN KEY (no_magasin) REFERENCES magasin(no_magasin) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY paramchautomagasin\r\n    ADD CONSTRAINT paramchautomagasin_no_paramchauto_fkey FOREIGN KEY (no_paramchauto) REFERENCES paramchauto(no_paramchauto) ON UPDATE CASCADE ON DELETE CASCADE;");

            // params_magasin rows go with their magasin.
            SQLExecuteNoError("ALTER TABLE ONLY params_magasin\r\n    ADD CONSTRAINT params_magasin_no_magasin_fkey FOREIGN KEY (no_magasin) REFERENCES magasin(no_magasin) ON UPDATE CASCADE ON DELETE CASCADE;");

            // params_magasin_profil rows go with their magasin or their profil.
            SQLExecuteNoError("ALTER TABLE ONLY params_magasin_profil\r\n    ADD CONSTRAINT params_magasin_profil_no_magasin_fkey FOREIGN KEY (no_magasin) REFERENCES magasin(no_magasin) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY params_magasin_profil\r\n    ADD CONSTRAINT params_magasin_profil_no_profil_fkey FOREIGN KEY (no_profil) REFERENCES profil(no_profil) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY params_profil\r\n    ADD CONSTRAINT params_profil_no_profil_fkey FOREIGN KEY (no_profil) REFERENCES profil(no_profil) ON UPDATE CASCADE ON DELETE CASCADE;");

            // parites rows go with their monnaies.
            SQLExecuteNoError("ALTER TABLE ONLY parites\r\n    ADD CONSTRAINT parites_no_monnaies_fkey FOREIGN KEY (no_monnaies) REFERENCES monnaies(no_monnaies) ON UPDATE CASCADE ON DELETE CASCADE;");

            // piece_jointe_data rows go with their piece_jointe.
            SQLExecuteNoError("ALTER TABLE ONLY piece_jointe_data\r\n    ADD CONSTRAINT piece_jointe_data_fkey_pj FOREIGN KEY (no_piece_jointe) REFERENCES piece_jointe(no_piece_jointe) ON UPDATE CASCADE ON DELETE CASCADE;");

            // piece_jointe_imessage rows go with their imessage or their piece_jointe.
            SQLExecuteNoError("ALTER TABLE ONLY piece_jointe_imessage\r\n    ADD CONSTRAINT piece_jointe_imessage_fkey_imessage FOREIGN KEY (no_imessage) REFERENCES imessage(no_imessage) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY piece_jointe_imessage\r\n    ADD CONSTRAINT piece_jointe_imessage_fkey_piece_jointe FOREIGN KEY (no_piece_jointe) REFERENCES piece_jointe(no_piece_jointe) ON UPDATE CASCADE ON DELETE CASCADE;");

            // Deleting an etiquette keeps prepaimpression rows and clears their no_etiquette.
            SQLExecuteNoError("ALTER TABLE ONLY prepaimpression\r\n    ADD CONSTRAINT prepaimpression_fk_etiquette FOREIGN KEY (no_etiquette) REFERENCES etiquette(no_etiquette) ON UPDATE CASCADE ON DELETE SET NULL;");

            SQLExecuteNoError("ALTER TABLE ONLY prepaimpression\r\n    ADD CONSTRAINT prepaimpression_no_magasin_fkey FOREIGN KEY (no_magasin) REFERENCES magasin(no_magasin) ON UPDATE CASCADE ON DELETE CASCADE;");

            // priofournisseur and priomagasin rows go with either side.
            SQLExecuteNoError("ALTER TABLE ONLY priofournisseur\r\n    ADD CONSTRAINT priofournisseur_no_fournisseur_fkey FOREIGN KEY (no_fournisseur) REFERENCES fournisseur(no_fournisseur) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY priofournisseur\r\n    ADD CONSTRAINT priofournisseur_no_profil_fkey FOREIGN KEY (no_profil) REFERENCES profil(no_profil) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY priomagasin\r\n    ADD CONSTRAINT priomagasin_no_magasin_fkey FOREIGN KEY (no_magasin) REFERENCES magasin(no_magasin) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY priomagasin\r\n    ADD CONSTRAINT priomagasin_no_profil_fkey FOREIGN KEY (no_profil) REFERENCES profil(no_profil) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY prioreappro\r\n    ADD CONSTRAINT prioreappro_no_critmod_fkey FOREIGN KEY (no_critmod) REFERENCES critmod(no_critmod) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY prixcode\r\n    ADD CONSTRAINT prixcode_no_entprixbar_fkey FOREIGN KEY (no_entprixbar) REFERENCES entprixbar(no_entprixbar) ON UPDATE CASCADE ON DELETE CASCADE;");

            // profil rows go with their magasin, so deleting a magasin tries to remove its profils
            // and fails if a si_colis, si_colisdet or si_entcdecli row names one of them.
            SQLExecuteNoError("ALTER TABLE ONLY profil\r\n    ADD CONSTRAINT profil_no_magasin_fkey FOREIGN KEY (no_magasin) REFERENCES magasin(no_magasin) ON UPDATE CASCADE ON DELETE CASCADE;");

            // No ON DELETE rule is given, so deleting a sequencephoto that a profil row still uses
            // is refused. societe below works the same way.
            SQLExecuteNoError("ALTER TABLE ONLY profil\r\n    ADD CONSTRAINT profil_no_sequencephoto_fkey FOREIGN KEY (no_sequencephoto) REFERENCES sequencephoto(no_sequencephoto) ON UPDATE CASCADE;");

            // promogroup rows go with their lotplan, and promounite rows go with their promogroup.
            SQLExecuteNoError("ALTER TABLE ONLY promogroup\r\n    ADD CONSTRAINT promogroup_no_lotplan_fkey FOREIGN KEY (no_lotplan) REFERENCES lotplan(no_lotplan) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY promounite\r\n    ADD CONSTRAINT promounite_no_promogroup_fkey FOREIGN KEY (no_promogroup) REFERENCES promogroup(no_promogroup) ON UPDATE CASCADE ON DELETE CASCADE;");

            // re_client and re_critmod get only their foreign keys here, no primary key.
            SQLExecuteNoError("ALTER TABLE ONLY re_client\r\n    ADD CONSTRAINT re_client_no_membre_fkey FOREIGN KEY (no_membre) REFERENCES membre(no_membre) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY re_critmod\r\n    ADD CONSTRAINT re_critmod_no_critmod_fkey FOREIGN KEY (no_critmod) REFERENCES critmod(no_critmod) ON UPDATE CASCADE ON DELETE CASCADE;");

            // reccode rows go with their entrecbar.
            SQLExecuteNoError("ALTER TABLE ONLY reccode\r\n    ADD CONSTRAINT reccode_no_entrecbar_fkey FOREIGN KEY (no_entrecbar) REFERENCES entrecbar(no_entrecbar) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY rechmodele\r\n    ADD CONSTRAINT rechmodele_no_profil_fkey FOREIGN KEY (no_profil) REFERENCES profil(no_profil) ON UPDATE CASCADE ON DELETE CASCADE;");

            // Each ref_ table cascades from both its own target and param_referencier.
            SQLExecuteNoError("ALTER TABLE ONLY ref_categorie1\r\n    ADD CONSTRAINT ref_categorie1_no_categorie1_fkey FOREIGN KEY (no_categorie1) REFERENCES categorie1(no_categorie1) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY ref_categorie1\r\n    ADD CONSTRAINT ref_categorie1_no_param_referencier_fkey FOREIGN KEY (no_param_referencier) REFERENCES param_referencier(no_param_referencier) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY ref_categorie2\r\n    ADD CONSTRAINT ref_categorie2_no_categorie2_fkey FOREIGN KEY (no_categorie2) REFERENCES categorie2(no_categorie2) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY ref_categorie2\r\n    ADD CONSTRAINT ref_categorie2_no_param_referencier_fkey FOREIGN KEY (no_param_referencier) REFERENCES param_referencier(no_param_referencier) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY ref_categorie3\r\n    ADD CONSTRAINT ref_categorie3_no_categorie3_fkey FOREIGN KEY (no_categorie3) REFERENCES categorie3(no_categorie3) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY ref_categorie3\r\n    ADD CONSTRAINT ref_categorie3_no_param_referencier_fkey FOREIGN KEY (no_param_referencier) REFERENCES param_referencier(no_param_referencier) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY ref_categorie4\r\n    ADD CONSTRAINT ref_categorie4_no_categorie4_fkey FOREIGN KEY (no_categorie4) REFERENCES categorie4(no_categorie4) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY ref_categorie4\r\n    ADD CONSTRAINT ref_categorie4_no_param_referencier_fkey FOREIGN KEY (no_param_referencier) REFERENCES param_referencier(no_param_referencier) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY ref_collection\r\n    ADD CONSTRAINT ref_collection_no_collection_fkey FOREIGN KEY (no_collection) REFERENCES collection(no_collection) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY ref_collection\r\n    ADD CONSTRAINT ref_collection_no_param_referencier_fkey FOREIGN KEY (no_param_referencier) REFERENCES param_referencier(no_param_referencier) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY ref_famille\r\n    ADD CONSTRAINT ref_famille_no_famille_fkey FOREIGN KEY (no_famille) REFERENCES famille(no_famille) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY ref_famille\r\n    ADD CONSTRAINT ref_famille_no_param_referencier_fkey FOREIGN KEY (no_param_referencier) REFERENCES param_referencier(no_param_referencier) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY ref_magasin\r\n    ADD CONSTRAINT ref_magasin_no_magasin_fkey FOREIGN KEY (no_magasin) REFERENCES magasin(no_magasin) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY ref_magasin\r\n    ADD CONSTRAINT ref_magasin_no_param_referencier_fkey FOREIGN KEY (no_param_referencier) REFERENCES param_referencier(no_param_referencier) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY ref_marque\r\n    ADD CONSTRAINT ref_marque_no_marque_fkey FOREIGN KEY (no_marque) REFERENCES marque(no_marque) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY ref_marque\r\n    ADD CONSTRAINT ref_marque_no_param_referencier_fkey FOREIGN KEY (no_param_referencier) REFERENCES param_referencier(no_param_referencier) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY ref_niveau1\r\n    ADD CONSTRAINT ref_niveau1_no_niveau1_fkey FOREIGN KEY (no_niveau1) REFERENCES niveau1(no_niveau1) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY ref_niveau1\r\n    ADD CONSTRAINT ref_niveau1_no_param_referencier_fkey FOREIGN KEY (no_param_referencier) REFERENCES param_referencier(no_param_referencier) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY ref_niveau2\r\n    ADD CONSTRAINT ref_niveau2_no_niveau2_fkey FOREIGN KEY (no_niveau2) REFERENCES niveau2(no_niveau2) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY ref_niveau2\r\n    ADD CONSTRAINT ref_niveau2_no_param_referencier_fkey FOREIGN KEY (no_param_referencier) REFERENCES param_referencier(no_param_referencier) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY ref_niveau3\r\n    ADD CONSTRAINT ref_niveau3_no_niveau3_fkey FOREIGN KEY (no_niveau3) REFERENCES niveau3(no_niveau3) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY ref_niveau3\r\n    ADD CONSTRAINT ref_niveau3_no_param_referencier_fkey FOREIGN KEY (no_param_referencier) REFERENCES param_referencier(no_param_referencier) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY ref_niveau4\r\n    ADD CONSTRAINT ref_niveau4_no_niveau4_fkey FOREIGN KEY (no_niveau4) REFERENCES niveau4(no_niveau4) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY ref_niveau4\r\n    ADD CONSTRAINT ref_niveau4_no_param_referencier_fkey FOREIGN KEY (no_param_referencier) REFERENCES param_referencier(no_param_referencier) ON UPDATE CASCADE ON DELETE CASCADE;");

            // ref_rfs_modele rows go with their modele or their ref_sous_famille.
            SQLExecuteNoError("ALTER TABLE ONLY ref_rfs_modele\r\n    ADD CONSTRAINT ref_rfs_modele_no_modele_fkey FOREIGN KEY (no_modele) REFERENCES modele(no_modele) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY ref_rfs_modele\r\n    ADD CONSTRAINT ref_rfs_modele_no_ref_sous_famille_fkey FOREIGN KEY (no_ref_sous_famille) REFERENCES ref_sous_famille(no_ref_sous_famille) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY ref_saison\r\n    ADD CONSTRAINT ref_saison_no_param_referencier_fkey FOREIGN KEY (no_param_referencier) REFERENCES param_referencier(no_param_referencier) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY ref_saison\r\n    ADD CONSTRAINT ref_saison_no_saison_fkey FOREIGN KEY (no_saison) REFERENCES saison(no_saison) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY ref_sous_famille\r\n    ADD CONSTRAINT ref_sous_famille_no_param_referencier_fkey FOREIGN KEY (no_param_referencier) REFERENCES param_referencier(no_param_referencier) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY ref_sous_famille\r\n    ADD CONSTRAINT ref_sous_famille_no_sous_famille_fkey FOREIGN KEY (no_sous_famille) REFERENCES sous_famille(no_sous_famille) ON UPDATE CASCADE ON DELETE CASCADE;");

            // ref_taille is tied only to param_referencier.
            SQLExecuteNoError("ALTER TABLE ONLY ref_taille\r\n    ADD CONSTRAINT ref_taille_no_param_referencier_fkey FOREIGN KEY (no_param_referencier) REFERENCES param_referencier(no_param_referencier) ON UPDATE CASCADE ON DELETE CASCADE;");

            // reglement holds monnaies with RESTRICT.
            SQLExecuteNoError("ALTER TABLE ONLY reglement\r\n    ADD CONSTRAINT reglement_no_monnaies_fkey FOREIGN KEY (no_monnaies) REFERENCES monnaies(no_monnaies) ON UPDATE CASCADE ON DELETE RESTRICT;");

            // remiseaveugle rows go with their entvte, but reglement is held with RESTRICT.
            SQLExecuteNoError("ALTER TABLE ONLY remiseaveugle\r\n    ADD CONSTRAINT remiseaveugle_no_entvte_fkey FOREIGN KEY (no_entvte) REFERENCES entvte(no_entvte) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY remiseaveugle\r\n    ADD CONSTRAINT remiseaveugle_no_reglement_fkey FOREIGN KEY (no_reglement) REFERENCES reglement(no_reglement) ON UPDATE CASCADE ON DELETE RESTRICT;");

            // remisebanque holds banque with RESTRICT.
            SQLExecuteNoError("ALTER TABLE ONLY remisebanque\r\n    ADD CONSTRAINT remisebanque_no_banque_fkey FOREIGN KEY (no_banque) REFERENCES banque(no_banque) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY remisebanque\r\n    ADD CONSTRAINT remisebanque_no_entremisebanque_fkey FOREIGN KEY (no_entremisebanque) REFERENCES entremisebanque(no_entremisebanque) ON UPDATE CASCADE ON DELETE CASCADE;");

            // remisebanque rows go with their entremisebanque or their modreg.
            SQLExecuteNoError("ALTER TABLE ONLY remisebanque\r\n    ADD CONSTRAINT remisebanque_no_modreg_fkey FOREIGN KEY (no_modreg) REFERENCES modreg(no_modreg) ON UPDATE CASCADE ON DELETE CASCADE;");

            // Deleting a groupe_magasins keeps rep_replicateur rows and clears their
            // no_groupe_magasins.
            SQLExecuteNoError("ALTER TABLE ONLY rep_replicateur\r\n    ADD CONSTRAINT rep_replicateur_groupe_magasins_fkey FOREIGN KEY (no_groupe_magasins) REFERENCES groupe_magasins(no_groupe_magasins) ON UPDATE CASCADE ON DELETE SET NULL;");

            // A magasin named by a rep_replicateur cannot be deleted.
            SQLExecuteNoError("ALTER TABLE ONLY rep_replicateur\r\n    ADD CONSTRAINT rep_replicateur_no_magasin_fkey FOREIGN KEY (no_magasin) REFERENCES magasin(no_magasin) ON UPDATE CASCADE ON DELETE RESTRICT;");

            // rep_replicateur refers to itself, so deleting a master replicator cascades to the
            // replicators that point to it.
            SQLExecuteNoError("ALTER TABLE ONLY rep_replicateur\r\n    ADD CONSTRAINT rep_replicateur_no_replicateur_maitre_fkey FOREIGN KEY (no_replicateur_maitre) REFERENCES rep_replicateur(no_rep_replicateur) ON UPDATE CASCADE ON DELETE CASCADE;");

            // rep_sync rows go with their rep_replicateur.
            SQLExecuteNoError("ALTER TABLE ONLY rep_sync\r\n    ADD CONSTRAINT rep_sync_no_rep_replicateur_fkey FOREIGN KEY (no_rep_replicateur) REFERENCES rep_replicateur(no_rep_replicateur) ON UPDATE CASCADE ON DELETE CASCADE;");

            // rep_token holds rep_replicateur with RESTRICT.
            SQLExecuteNoError("ALTER TABLE ONLY rep_token\r\n    ADD CONSTRAINT rep_token_no_rep_replicateur_fkey FOREIGN KEY (no_rep_replicateur) REFERENCES rep_replicateur(no_rep_replicateur) ON UPDATE CASCADE ON DELETE RESTRICT;");

            // rep_wanted_token references rep_replicateur twice; a row goes when either one is
            // deleted.
            SQLExecuteNoError("ALTER TABLE ONLY rep_wanted_token\r\n    ADD CONSTRAINT rep_wanted_token_no_rep_replicateur_fkey FOREIGN KEY (no_rep_replicateur) REFERENCES rep_replicateur(no_rep_replicateur) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY rep_wanted_token\r\n    ADD CONSTRAINT rep_wanted_token_no_rep_replicateur_from_fkey FOREIGN KEY (no_rep_replicateur_from) REFERENCES rep_replicateur(no_rep_replicateur) ON UPDATE CASCADE ON DELETE CASCADE;");

            // ressource_data rows go with their ressource.
            SQLExecuteNoError("ALTER TABLE ONLY ressource_data\r\n    ADD CONSTRAINT ressource_data_fkey_r FOREIGN KEY (no_ressource) REFERENCES ressource(no_ressource) ON UPDATE CASCADE ON DELETE CASCADE;");

            // A vendeur named by a secteurcom cannot be deleted.
            SQLExecuteNoError("ALTER TABLE ONLY secteurcom\r\n    ADD CONSTRAINT secteurcom_no_vendeur_fkey FOREIGN KEY (no_vendeur) REFERENCES vendeur(no_vendeur) ON UPDATE CASCADE ON DELETE RESTRICT;");

            // selecteur rows go with their typecarte.
            SQLExecuteNoError("ALTER TABLE ONLY selecteur\r\n    ADD CONSTRAINT selecteur_no_typecarte_fkey FOREIGN KEY (no_typecarte) REFERENCES typecarte(no_typecarte) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY selecteurchauto\r\n    ADD CONSTRAINT selecteurchauto_no_paramchauto_fkey FOREIGN KEY (no_paramchauto) REFERENCES paramchauto(no_paramchauto) ON UPDATE CASCADE ON DELETE CASCADE;");

            // Each si_ catalogue table cascades from its own target and from si_site, and only
            // loses no_sequencephoto with SET NULL.
            SQLExecuteNoError("ALTER TABLE ONLY si_categorie1\r\n    ADD CONSTRAINT si_categorie1_no_categorie1_fkey FOREIGN KEY (no_categorie1) REFERENCES categorie1(no_categorie1) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY si_categorie1\r\n    ADD CONSTRAINT si_categorie1_no_sequencephoto_fkey FOREIGN KEY (no_sequencephoto) REFERENCES sequencephoto(no_sequencephoto) ON UPDATE CASCADE ON DELETE SET NULL;");

            SQLExecuteNoError("ALTER TABLE ONLY si_categorie1\r\n    ADD CONSTRAINT si_categorie1_no_si_site_fkey FOREIGN KEY (no_si_site) REFERENCES si_site(no_si_site) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY si_categorie2\r\n    ADD CONSTRAINT si_categorie2_no_categorie2_fkey FOREIGN KEY (no_categorie2) REFERENCES categorie2(no_categorie2) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY si_categorie2\r\n    ADD CONSTRAINT si_categorie2_no_sequencephoto_fkey FOREIGN KEY (no_sequencephoto) REFERENCES sequencephoto(no_sequencephoto) ON UPDATE CASCADE ON DELETE SET NULL;");

            SQLExecuteNoError("ALTER TABLE ONLY si_categorie2\r\n    ADD CONSTRAINT si_categorie2_no_si_site_fkey FOREIGN KEY (no_si_site) REFERENCES si_site(no_si_site) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY si_categorie3\r\n    ADD CONSTRAINT si_categorie3_no_categorie3_fkey FOREIGN KEY (no_categorie3) REFERENCES categorie3(no_categorie3) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY si_categorie3\r\n    ADD CONSTRAINT si_categorie3_no_sequencephoto_fkey FOREIGN KEY (no_sequencephoto) REFERENCES sequencephoto(no_sequencephoto) ON UPDATE CASCADE ON DELETE SET NULL;");

            SQLExecuteNoError("ALTER TABLE ONLY si_categorie3\r\n    ADD CONSTRAINT si_categorie3_no_si_site_fkey FOREIGN KEY (no_si_site) REFERENCES si_site(no_si_site) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY si_categorie4\r\n    ADD CONSTRAINT si_categorie4_no_categorie4_fkey FOREIGN KEY (no_categorie4) REFERENCES categorie4(no_categorie4) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY si_categorie4\r\n    ADD CONSTRAINT si_categorie4_no_sequencephoto_fkey FOREIGN KEY (no_sequencephoto) REFERENCES sequencephoto(no_sequencephoto) ON UPDATE CASCADE ON DELETE SET NULL;");

            SQLExecuteNoError("ALTER TABLE ONLY si_categorie4\r\n    ADD CONSTRAINT si_categorie4_no_si_site_fkey FOREIGN KEY (no_si_site) REFERENCES si_site(no_si_site) ON UPDATE CASCADE ON DELETE CASCADE;");

            // si_colis holds adresses, profil and si_transporteur with RESTRICT, and goes with its
            // ligvte or its si_entcdecli.
            SQLExecuteNoError("ALTER TABLE ONLY si_colis\r\n    ADD CONSTRAINT si_colis_no_adresses_fkey FOREIGN KEY (no_adresses) REFERENCES adresses(no_adresses) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY si_colis\r\n    ADD CONSTRAINT si_colis_no_ligvte_fkey FOREIGN KEY (no_ligvte) REFERENCES ligvte(no_ligvte) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY si_colis\r\n    ADD CONSTRAINT si_colis_no_profil_fkey FOREIGN KEY (no_profil) REFERENCES profil(no_profil) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY si_colis\r\n    ADD CONSTRAINT si_colis_no_si_entcdecli_fkey FOREIGN KEY (no_si_entcdecli) REFERENCES si_entcdecli(no_si_entcdecli) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY si_colis\r\n    ADD CONSTRAINT si_colis_no_si_transporteur_fkey FOREIGN KEY (no_si_transporteur) REFERENCES si_transporteur(no_si_transporteur) ON UPDATE CASCADE ON DELETE RESTRICT;");

            // si_colisdet holds profil with RESTRICT and goes with its si_colis or its
            // si_detcdecli.
            SQLExecuteNoError("ALTER TABLE ONLY si_colisdet\r\n    ADD CONSTRAINT si_colisdet_no_profil_fkey FOREIGN KEY (no_profil) REFERENCES profil(no_profil) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY si_colisdet\r\n    ADD CONSTRAINT si_colisdet_no_si_colis_fkey FOREIGN KEY (no_si_colis) REFERENCES si_colis(no_si_colis) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY si_colisdet\r\n    ADD CONSTRAINT si_colisdet_no_si_detcdecli_fkey FOREIGN KEY (no_si_detcdecli) REFERENCES si_detcdecli(no_si_detcdecli) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY si_critmod\r\n    ADD CONSTRAINT si_critmod_no_critmod_fkey FOREIGN KEY (no_critmod) REFERENCES critmod(no_critmod) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY si_critmod\r\n    ADD CONSTRAINT si_critmod_no_si_site_fkey FOREIGN KEY (no_si_site) REFERENCES si_site(no_si_site) ON UPDATE CASCADE ON DELETE CASCADE;");

            // si_det_fports rows go with their si_grille_fports.
            SQLExecuteNoError("ALTER TABLE ONLY si_det_fports\r\n    ADD CONSTRAINT si_det_fports_no_si_grille_fports_fkey FOREIGN KEY (no_si_grille_fports) REFERENCES si_grille_fports(no_si_grille_fports) ON UPDATE CASCADE ON DELETE CASCADE;");

            // si_detcdecli holds article with RESTRICT and goes with its si_ligcdecli.
            SQLExecuteNoError("ALTER TABLE ONLY si_detcdecli\r\n    ADD CONSTRAINT si_detcdecli_no_article_fkey FOREIGN KEY (no_article) REFERENCES article(no_article) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY si_detcdecli\r\n    ADD CONSTRAINT si_detcdecli_no_si_ligcdecli_fkey FOREIGN KEY (no_si_ligcdecli) REFERENCES si_ligcdecli(no_si_ligcdecli) ON UPDATE CASCADE ON DELETE CASCADE;");

            // si_entcde_adr_liv holds adresses with RESTRICT.
            SQLExecuteNoError("ALTER TABLE ONLY si_entcde_adr_liv\r\n    ADD CONSTRAINT si_entcde_adr_liv_no_adresses_fkey FOREIGN KEY (no_adresses) REFERENCES adresses(no_adresses) ON UPDATE CASCADE ON DELETE RESTRICT;");

            // si_entcdecli holds adresses, magasin, membre, profil and si_site with RESTRICT.
            SQLExecuteNoError("ALTER TABLE ONLY si_entcdecli\r\n    ADD CONSTRAINT si_entcdecli_no_adresses_fkey FOREIGN KEY (no_adresses) REFERENCES adresses(no_adresses) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY si_entcdecli\r\n    ADD CONSTRAINT si_entcdecli_no_magasin_fkey FOREIGN KEY (no_magasin) REFERENCES magasin(no_magasin) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY si_entcdecli\r\n    ADD CONSTRAINT si_entcdecli_no_membre_fkey FOREIGN KEY (no_membre) REFERENCES membre(no_membre) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY si_entcdecli\r\n    ADD CONSTRAINT si_entcdecli_no_profil_fkey FOREIGN KEY (no_profil) REFERENCES profil(no_profil) ON UPDATE CASCADE ON DELETE RESTRICT;");

            // Deleting a si_entcde_adr_liv row deletes the si_entcdecli rows that name it, and
            // those then delete their si_ligcdecli, si_colis and si_modreg rows.
            SQLExecuteNoError("ALTER TABLE ONLY si_entcdecli\r\n    ADD CONSTRAINT si_entcdecli_no_si_entcde_adr_liv_fkey FOREIGN KEY (no_si_entcde_adr_liv) REFERENCES si_entcde_adr_liv(no_si_entcde_adr_liv) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY si_entcdecli\r\n    ADD CONSTRAINT si_entcdecli_no_si_site_fkey FOREIGN KEY (no_si_site) REFERENCES si_site(no_si_site) ON UPDATE CASCADE ON DELETE RESTRICT;");

            // si_entcdecli rows also go with their si_transporteur.
            SQLExecuteNoError("ALTER TABLE ONLY si_entcdecli\r\n    ADD CONSTRAINT si_entcdecli_no_si_transporteur_fkey FOREIGN KEY (no_si_transporteur) REFERENCES si_transporteur(no_si_transporteur) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY si_famille\r\n    ADD CONSTRAINT si_famille_no_famille_fkey FOREIGN KEY (no_famille) REFERENCES famille(no_famille) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY si_famille\r\n    ADD CONSTRAINT si_famille_no_sequencephoto_fkey FOREIGN KEY (no_sequencephoto) REFERENCES sequencephoto(no_sequencephoto) ON UPDATE CASCADE ON DELETE SET NULL;");

            SQLExecuteNoError("ALTER TABLE ONLY si_famille\r\n    ADD CONSTRAINT si_famille_no_si_site_fkey FOREIGN KEY (no_si_site) REFERENCES si_site(no_si_site) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY si_gamme_prix\r\n    ADD CONSTRAINT si_gamme_prix_no_si_site_fkey FOREIGN KEY (no_si_site) REFERENCES si_site(no_si_site) ON UPDATE CASCADE ON DELETE CASCADE;");

            // si_grille_fports rows go with their si_transporteur.
            SQLExecuteNoError("ALTER TABLE ONLY si_grille_fports\r\n    ADD CONSTRAINT si_grille_fports_no_si_transporteur_fkey FOREIGN KEY (no_si_transporteur) REFERENCES si_transporteur(no_si_transporteur) ON UPDATE CASCADE ON DELETE CASCADE;");

            // si_ligcdecli holds critmod with RESTRICT and goes with its si_entcdecli.
            SQLExecuteNoError("ALTER TABLE ONLY si_ligcdecli\r\n    ADD CONSTRAINT si_ligcdecli_no_critmod_fkey FOREIGN KEY (no_critmod) REFERENCES critmod(no_critmod) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY si_ligcdecli\r\n    ADD CONSTRAINT si_ligcdecli_no_si_entcdecli_fkey FOREIGN KEY (no_si_entcdecli) REFERENCES si_entcdecli(no_si_entcdecli) ON UPDATE CASCADE ON DELETE CASCADE;");

            // si_magasin rows go with their magasin or their si_site.
            SQLExecuteNoError("ALTER TABLE ONLY si_magasin\r\n    ADD CONSTRAINT si_magasin_no_magasin_fkey FOREIGN KEY (no_magasin) REFERENCES magasin(no_magasin) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY si_magasin\r\n    ADD CONSTRAINT si_magasin_no_sequencephoto_fkey FOREIGN KEY (no_sequencephoto) REFERENCES sequencephoto(no_sequencephoto) ON UPDATE CASCADE ON DELETE SET NULL;");

            SQLExecuteNoError("ALTER TABLE ONLY si_magasin\r\n    ADD CONSTRAINT si_magasin_no_si_site_fkey FOREIGN KEY (no_si_site) REFERENCES si_site(no_si_site) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY si_marque\r\n    ADD CONSTRAINT si_marque_no_marque_fkey FOREIGN KEY (no_marque) REFERENCES marque(no_marque) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY si_marque\r\n    ADD CONSTRAINT si_marque_no_sequencephoto_fkey FOREIGN KEY (no_sequencephoto) REFERENCES sequencephoto(no_sequencephoto) ON UPDATE CASCADE ON DELETE SET NULL;");

            SQLExecuteNoError("ALTER TABLE ONLY si_marque\r\n    ADD CONSTRAINT si_marque_no_si_site_fkey FOREIGN KEY (no_si_site) REFERENCES si_site(no_si_site) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY si_modele\r\n    ADD CONSTRAINT si_modele_no_modele_fkey FOREIGN KEY (no_modele) REFERENCES modele(no_modele) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY si_modele\r\n    ADD CONSTRAINT si_modele_no_si_site_fkey FOREIGN KEY (no_si_site) REFERENCES si_site(no_si_site) ON UPDATE CASCADE ON DELETE CASCADE;");

            // si_modreg loses no_bon with SET NULL, holds reglement with RESTRICT, and goes with
            // its si_entcdecli.
            SQLExecuteNoError("ALTER TABLE ONLY si_modreg\r\n    ADD CONSTRAINT si_modreg_no_bon_fkey FOREIGN KEY (no_bon) REFERENCES bon(no_bon) ON UPDATE CASCADE ON DELETE SET NULL;");

            SQLExecuteNoError("ALTER TABLE ONLY si_modreg\r\n    ADD CONSTRAINT si_modreg_no_reglement_fkey FOREIGN KEY (no_reglement) REFERENCES reglement(no_reglement) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY si_modreg\r\n    ADD CONSTRAINT si_modreg_no_si_entcdecli_fkey FOREIGN KEY (no_si_entcdecli) REFERENCES si_entcdecli(no_si_entcdecli) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY si_niveau1\r\n    ADD CONSTRAINT si_niveau1_no_niveau1_fkey FOREIGN KEY (no_niveau1) REFERENCES niveau1(no_niveau1) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY si_niveau1\r\n    ADD CONSTRAINT si_niveau1_no_si_site_fkey FOREIGN KEY (no_si_site) REFERENCES si_site(no_si_site) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY si_niveau2\r\n    ADD CONSTRAINT si_niveau2_no_niveau2_fkey FOREIGN KEY (no_niveau2) REFERENCES niveau2(no_niveau2) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY si_niveau2\r\n    ADD CONSTRAINT si_niveau2_no_si_site_fkey FOREIGN KEY (no_si_site) REFERENCES si_site(no_si_site) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY si_niveau3\r\n    ADD CONSTRAINT si_niveau3_no_niveau3_fkey FOREIGN KEY (no_niveau3) REFERENCES niveau3(no_niveau3) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY si_niveau3\r\n    ADD CONSTRAINT si_niveau3_no_si_site_fkey FOREIGN KEY (no_si_site) REFERENCES si_site(no_si_site) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY si_niveau4\r\n    ADD CONSTRAINT si_niveau4_no_niveau4_fkey FOREIGN KEY (no_niveau4) REFERENCES niveau4(no_niveau4) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY si_niveau4\r\n    ADD CONSTRAINT si_niveau4_no_si_site_fkey FOREIGN KEY (no_si_site) REFERENCES si_site(no_si_site) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY si_rayon\r\n    ADD CONSTRAINT si_rayon_no_rayon_fkey FOREIGN KEY (no_rayon) REFERENCES rayon(no_rayon) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY si_rayon\r\n    ADD CONSTRAINT si_rayon_no_sequencephoto_fkey FOREIGN KEY (no_sequencephoto) REFERENCES sequencephoto(no_sequencephoto) ON UPDATE CASCADE ON DELETE SET NULL;");

            SQLExecuteNoError("ALTER TABLE ONLY si_rayon\r\n    ADD CONSTRAINT si_rayon_no_si_site_fkey FOREIGN KEY (no_si_site) REFERENCES si_site(no_si_site) ON UPDATE CASCADE ON DELETE CASCADE;");

            // si_site holds magasin, si_template, typecarte and vendeur with RESTRICT. Deleting a
            // si_site cascades to every si_ table keyed on it, but si_entcdecli restricts.
            SQLExecuteNoError("ALTER TABLE ONLY si_site\r\n    ADD CONSTRAINT si_site_no_magasin_fkey FOREIGN KEY (no_magasin) REFERENCES magasin(no_magasin) ON UPDATE CASCADE ON DELETE RESTRICT;");

            // Deleting a profil keeps si_site rows and clears their no_profil.
            SQLExecuteNoError("ALTER TABLE ONLY si_site\r\n    ADD CONSTRAINT si_site_no_profil_fkey FOREIGN KEY (no_profil) REFERENCES profil(no_profil) ON UPDATE CASCADE ON DELETE SET NULL;");

            SQLExecuteNoError("ALTER TABLE ONLY si_site\r\n    ADD CONSTRAINT si_site_no_sequencephoto_fkey FOREIGN KEY (no_sequencephoto) REFERENCES sequencephoto(no_sequencephoto) ON UPDATE CASCADE ON DELETE SET NULL;");

            SQLExecuteNoError("ALTER TABLE ONLY si_site\r\n    ADD CONSTRAINT si_site_no_si_template_fkey FOREIGN KEY (no_si_template) REFERENCES si_template(no_si_template) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY si_site\r\n    ADD CONSTRAINT si_site_no_typecarte_fkey FOREIGN KEY (no_typecarte) REFERENCES typecarte(no_typecarte) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY si_site\r\n    ADD CONSTRAINT si_site_no_vendeur_fkey FOREIGN KEY (no_vendeur) REFERENCES vendeur(no_vendeur) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY si_sous_famille\r\n    ADD CONSTRAINT si_sous_famille_no_sequencephoto_fkey FOREIGN KEY (no_sequencephoto) REFERENCES sequencephoto(no_sequencephoto) ON UPDATE CASCADE ON DELETE SET NULL;");

            SQLExecuteNoError("ALTER TABLE ONLY si_sous_famille\r\n    ADD CONSTRAINT si_sous_famille_no_si_site_fkey FOREIGN KEY (no_si_site) REFERENCES si_site(no_si_site) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY si_sous_famille\r\n    ADD CONSTRAINT si_sous_famille_no_sous_famille_fkey FOREIGN KEY (no_sous_famille) REFERENCES sous_famille(no_sous_famille) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY si_theme\r\n    ADD CONSTRAINT si_theme_no_sequencephoto_fkey FOREIGN KEY (no_sequencephoto) REFERENCES sequencephoto(no_sequencephoto) ON UPDATE CASCADE ON DELETE SET NULL;");

            SQLExecuteNoError("ALTER TABLE ONLY si_theme\r\n    ADD CONSTRAINT si_theme_no_si_site_fkey FOREIGN KEY (no_si_site) REFERENCES si_site(no_si_site) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY si_theme\r\n    ADD CONSTRAINT si_theme_no_theme_fkey FOREIGN KEY (no_theme) REFERENCES theme(no_theme) ON UPDATE CASCADE ON DELETE CASCADE;");

            // A sous_famille named by a si_transporteur cannot be deleted.
            SQLExecuteNoError("ALTER TABLE ONLY si_transporteur\r\n    ADD CONSTRAINT si_transporteur_no_sous_famille_fkey FOREIGN KEY (no_sous_famille) REFERENCES sous_famille(no_sous_famille) ON UPDATE CASCADE ON DELETE RESTRICT;");

            // si_userrating rows go with their membre, modele or si_site.
            SQLExecuteNoError("ALTER TABLE ONLY si_userrating\r\n    ADD CONSTRAINT si_userrating_no_membre_fkey FOREIGN KEY (no_membre) REFERENCES membre(no_membre) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY si_userrating\r\n    ADD CONSTRAINT si_userrating_no_modele_fkey FOREIGN KEY (no_modele) REFERENCES modele(no_modele) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY si_userrating\r\n    ADD CONSTRAINT si_userrating_no_si_site_fkey FOREIGN KEY (no_si_site) REFERENCES si_site(no_si_site) ON UPDATE CASCADE ON DELETE CASCADE;");

            // societe holds pays with RESTRICT.
            SQLExecuteNoError("ALTER TABLE ONLY societe\r\n    ADD CONSTRAINT societe_no_pays_fkey FOREIGN KEY (no_pays) REFERENCES pays(no_pays) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY societe\r\n    ADD CONSTRAINT societe_no_sequencephoto_fkey FOREIGN KEY (no_sequencephoto) REFERENCES sequencephoto(no_sequencephoto) ON UPDATE CASCADE;");

            // soldemagasin rows go with their magasin or their soldeentete.
            SQLExecuteNoError("ALTER TABLE ONLY soldemagasin\r\n    ADD CONSTRAINT soldemagasin_no_magasin_fkey FOREIGN KEY (no_magasin) REFERENCES magasin(no_magasin) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY soldemagasin\r\n    ADD CONSTRAINT soldemagasin_no_soldeentete_fkey FOREIGN KEY (no_soldeentete) REFERENCES soldeentete(no_soldeentete) ON UPDATE CASCADE ON DELETE CASCADE;");

            // soldeprix rows go with their article or their soldemagasin.
            SQLExecuteNoError("ALTER TABLE ONLY soldeprix\r\n    ADD CONSTRAINT soldeprix_no_article_fkey FOREIGN KEY (no_article) REFERENCES article(no_article) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY soldeprix\r\n    ADD CONSTRAINT soldeprix_no_soldemagasin_fkey FOREIGN KEY (no_soldemagasin) REFERENCES soldemagasin(no_soldemagasin) ON UPDATE CASCADE ON DELETE CASCADE;");

            // sous_famille holds etiquette, gamme_prix, grille_taille, groupe_taxe and saison with
            // RESTRICT, and goes with its famille.
            SQLExecuteNoError("ALTER TABLE ONLY sous_famille\r\n    ADD CONSTRAINT sous_famille_no_etiquette_fkey FOREIGN KEY (no_etiquette) REFERENCES etiquette(no_etiquette) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY sous_famille\r\n    ADD CONSTRAINT sous_famille_no_famille_fkey FOREIGN KEY (no_famille) REFERENCES famille(no_famille) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY sous_famille\r\n    ADD CONSTRAINT sous_famille_no_gamme_prix_fkey FOREIGN KEY (no_gamme_prix) REFERENCES gamme_prix(no_gamme_prix) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY sous_famille\r\n    ADD CONSTRAINT sous_famille_no_grille_taille_fkey FOREIGN KEY (no_grille_taille) REFERENCES grille_taille(no_grille_taille) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY sous_famille\r\n    ADD CONSTRAINT sous_famille_no_groupe_taxe_fkey FOREIGN KEY (no_groupe_taxe) REFERENCES groupe_taxe(no_groupe_taxe) ON UPDATE CASCADE ON DELETE RESTRICT;");

            SQLExecuteNoError("ALTER TABLE ONLY sous_famille\r\n    ADD CONSTRAINT sous_famille_no_saison_fkey FOREIGN KEY (no_saison) REFERENCES saison(no_saison) ON UPDATE CASCADE ON DELETE RESTRICT;");

            // tauxtaxe rows go with their taxe.
            SQLExecuteNoError("ALTER TABLE ONLY tauxtaxe\r\n    ADD CONSTRAINT tauxtaxe_no_taxe_fkey FOREIGN KEY (no_taxe) REFERENCES taxe(no_taxe) ON UPDATE CASCADE ON DELETE CASCADE;");

            // taxe rows go with their groupe_taxe, and pays is held with RESTRICT.
            SQLExecuteNoError("ALTER TABLE ONLY taxe\r\n    ADD CONSTRAINT taxe_no_groupe_taxe_fkey FOREIGN KEY (no_groupe_taxe) REFERENCES groupe_taxe(no_groupe_taxe) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY taxe\r\n    ADD CONSTRAINT taxe_no_pays_fkey FOREIGN KEY (no_pays) REFERENCES pays(no_pays) ON UPDATE CASCADE ON DELETE RESTRICT;");

            // theme holds groupetheme with RESTRICT.
            SQLExecuteNoError("ALTER TABLE ONLY theme\r\n    ADD CONSTRAINT theme_no_groupetheme_fkey FOREIGN KEY (no_groupetheme) REFERENCES groupetheme(no_groupetheme) ON UPDATE CASCADE ON DELETE RESTRICT;");

            // thememodele rows go with either side.
            SQLExecuteNoError("ALTER TABLE ONLY thememodele\r\n    ADD CONSTRAINT thememodele_no_modele_fkey FOREIGN KEY (no_modele) REFERENCES modele(no_modele) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY thememodele\r\n    ADD CONSTRAINT thememodele_no_theme_fkey FOREIGN KEY (no_theme) REFERENCES theme(no_theme) ON UPDATE CASCADE ON DELETE CASCADE;");

            // No ON UPDATE rule is given, so changing a magasin number that a ticket uses is
            // refused.
            SQLExecuteNoError("ALTER TABLE ONLY ticket\r\n    ADD CONSTRAINT ticket_fkey_magasin FOREIGN KEY (no_magasin) REFERENCES magasin(no_magasin) ON DELETE CASCADE;"); // ON DELETE CASCADE ajouté à la main

            // A critmod named by a ticketservice cannot be deleted.
            SQLExecuteNoError("ALTER TABLE ONLY ticketservice\r\n    ADD CONSTRAINT ticketservice_no_critmod_fkey FOREIGN KEY (no_critmod) REFERENCES critmod(no_critmod) ON UPDATE CASCADE ON DELETE RESTRICT;");

            // topvente rows go with their topventeent.
            SQLExecuteNoError("ALTER TABLE ONLY topvente\r\n    ADD CONSTRAINT topvente_no_topventeent_fkey FOREIGN KEY (no_topventeent) REFERENCES topventeent(no_topventeent) ON UPDATE CASCADE ON DELETE CASCADE;");

            // tracode rows go with their enttrabar.
            SQLExecuteNoError("ALTER TABLE ONLY tracode\r\n    ADD CONSTRAINT tracode_no_enttrabar_fkey FOREIGN KEY (no_enttrabar) REFERENCES enttrabar(no_enttrabar) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY tracode\r\n    ADD CONSTRAINT tracode_no_magasin_fkey FOREIGN KEY (no_magasin) REFERENCES magasin(no_magasin) ON UPDATE CASCADE ON DELETE CASCADE;");

            // no_magasinlien is a second column pointing at magasin; both magasin keys on tracode
            // cascade.
            SQLExecuteNoError("ALTER TABLE ONLY tracode\r\n    ADD CONSTRAINT tracode_no_magasinlien_fkey FOREIGN KEY (no_magasinlien) REFERENCES magasin(no_magasin) ON UPDATE CASCADE ON DELETE CASCADE;");

            // tralienbar rows go with their enttrabar or their mvtmagasin.
            SQLExecuteNoError("ALTER TABLE ONLY tralienbar\r\n    ADD CONSTRAINT tralienbar_no_enttrabar_fkey FOREIGN KEY (no_enttrabar) REFERENCES enttrabar(no_enttrabar) ON UPDATE CASCADE ON DELETE CASCADE;");

            SQLExecuteNoError("ALTER TABLE ONLY tralienbar\r\n    ADD CONSTRAINT tralienbar_no_mvtmagasin_fkey FOREIGN KEY (no_mvtmagasin) REFERENCES mvtmagasin(no_mvtmagasin) ON UPDATE CASCADE ON DELETE CASCADE;");

            // vendeur rows go with their code.
            SQLExecuteNoError("ALTER TABLE ONLY vendeur\r\n    ADD CONSTRAINT vendeur_no_code_fkey FOREIGN KEY (no_code) REFERENCES code(no_code) ON UPDATE CASCADE ON DELETE CASCADE;");

            // vendeur rows go with their magasin, so deleting a magasin removes its vendeur rows
            // unless sales lines name them.
            SQLExecuteNoError("ALTER TABLE ONLY vendeur\r\n    ADD CONSTRAINT vendeur_no_magasin_fkey FOREIGN KEY (no_magasin) REFERENCES magasin(no_magasin) ON UPDATE CASCADE ON DELETE CASCADE;");

            // vendeur holds pays with RESTRICT.
            SQLExecuteNoError("ALTER TABLE ONLY vendeur\r\n    ADD CONSTRAINT vendeur_no_pays_fkey FOREIGN KEY (no_pays) REFERENCES pays(no_pays) ON UPDATE CASCADE ON DELETE RESTRICT;");

            // The name ends in _key but it is a foreign key to video_category.
            SQLExecuteNoError("ALTER TABLE ONLY video\r\n    ADD CONSTRAINT video_category_no_video_category_key FOREIGN KEY (no_video_category) REFERENCES video_category(no_video_category) ON UPDATE CASCADE ON DELETE CASCADE;");

            // invent_no_entmvt_fkey is dropped and added again, unlike the others, because ADD
            // fails on an existing name and the old rule would then stay. Recreating it applies
            // SET NULL. entmvt_no_entcde_fkey below is handled the same way.
            SQLExecuteNoError("ALTER TABLE invent DROP CONSTRAINT invent_no_entmvt_fkey;");
            // MATCH SIMPLE, PostgreSQL's default, lets a row with a null no_entmvt pass unchecked.
            // Deleting an entmvt keeps its invent rows and clears their no_entmvt, while its
            // ligmvt and mvtrec rows are deleted.
            SQLExecuteNoError("ALTER TABLE invent ADD CONSTRAINT invent_no_entmvt_fkey FOREIGN KEY (no_entmvt) REFERENCES entmvt (no_entmvt) MATCH SIMPLE ON UPDATE CASCADE ON DELETE SET NULL;");

            // The params_key unique keys on these three tables come after the script region,
            // alongside the one on params_base.
            SQLExecuteNoError("ALTER TABLE params_magasin\r\n                    ADD CONSTRAINT params_magasin_params_key_key UNIQUE(params_key);");
            // The spaces after \r\n come from the source text; they are only whitespace to the
            // database and change nothing.
            SQLExecuteNoError("ALTER TABLE params_magasin_profil\r\n                    ADD CONSTRAINT params_magasin_profil_params_key_key UNIQUE(params_key);");
            // Same rule for params_profil: two rows cannot share a non-null params_key.
            SQLExecuteNoError("ALTER TABLE params_profil\r\n                    ADD CONSTRAINT params_profil_params_key_key UNIQUE(params_key);");

            // Dropping this key first lets the ADD below use the same name; without the drop, the
            // ADD would fail and the old rule would stay.
            SQLExecuteNoError("ALTER TABLE entmvt DROP CONSTRAINT entmvt_no_entcde_fkey;");
            // With SET NULL, deleting an entcde keeps its entmvt rows and clears no_entcde, while
            // its ligcde, lienrecbar and mvtcde rows are deleted. MATCH SIMPLE lets entmvt rows
            // with a null no_entcde pass unchecked.
            SQLExecuteNoError("ALTER TABLE entmvt\r\n                    ADD CONSTRAINT entmvt_no_entcde_fkey FOREIGN KEY (no_entcde)\r\n                    REFERENCES entcde(no_entcde) MATCH SIMPLE\r\n                    ON UPDATE CASCADE ON DELETE SET NULL;");
            #endregion
        }
    }
}
