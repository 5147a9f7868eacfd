-- Emergency base: the system tables the service needs to start, then the base the first
-- upgrade steps work on (below). Later columns and constraints come from the upgrade steps.
-- Numbers (no_*) are given by the replication, so no key has a default.

CREATE TABLE tableversion (
	nomtable VARCHAR(50) NOT NULL UNIQUE,
	version NUMERIC(30,6) NOT NULL
);

-- operations is made in the form the service reads, the one its upgrade steps (up to
-- Operations_2_04bis) give an older layout: it is recorded at that version.
INSERT INTO tableversion (nomtable, version) VALUES ('operations', 2.0401);

CREATE TABLE internaldatas (
	data_name VARCHAR(50) NOT NULL PRIMARY KEY,
	data_value TEXT
);

CREATE TABLE maxtable (
	nomtable VARCHAR(50) NOT NULL PRIMARY KEY,
	max_no_interne BIGINT NOT NULL DEFAULT 0
);

-- The last barcode given, by type (a restore saves and puts back the rows, as for maxtable).
CREATE TABLE maxcodebarre (
	type VARCHAR(20) NOT NULL PRIMARY KEY,
	max_code VARCHAR(20) NOT NULL
);

CREATE TABLE mappage (
	nomtable VARCHAR(50) NOT NULL,
	vno_interne BIGINT NOT NULL,
	rno_interne BIGINT NOT NULL,
	PRIMARY KEY (nomtable, vno_interne)
);

CREATE SEQUENCE op_oa_seq;

CREATE TABLE operations (
	op_id BIGINT NOT NULL PRIMARY KEY,
	oa BIGINT DEFAULT nextval('op_oa_seq'),
	priority INTEGER NOT NULL DEFAULT 0,
	typeop INTEGER NOT NULL DEFAULT 0,
	opsize INTEGER NOT NULL DEFAULT 0,
	instruction TEXT,
	erreur TEXT,
	flag INTEGER NOT NULL DEFAULT 0,
	p_nur BIGINT,
	no_magasins BIGINT[],
	date_insert TIMESTAMP NOT NULL DEFAULT now()
);

CREATE TABLE pays (
	no_pays BIGINT NOT NULL PRIMARY KEY,
	pays VARCHAR(50) NOT NULL DEFAULT '',
	province VARCHAR(50) NOT NULL DEFAULT '',
	codeiso VARCHAR(10) NOT NULL DEFAULT '',
	nomtaxe1 VARCHAR(50) NOT NULL DEFAULT 'TVA',
	quarantaine SMALLINT NOT NULL DEFAULT 0
);

CREATE TABLE societe (
	no_societe BIGINT NOT NULL PRIMARY KEY,
	no_pays BIGINT,
	nom VARCHAR(50) NOT NULL DEFAULT '',
	adresse1 VARCHAR(38) NOT NULL DEFAULT '',
	adresse2 VARCHAR(38) NOT NULL DEFAULT '',
	adresse3 VARCHAR(38) NOT NULL DEFAULT '',
	code_postal VARCHAR(10) NOT NULL DEFAULT '',
	ville VARCHAR(64) NOT NULL DEFAULT '',
	tel1 VARCHAR(20) NOT NULL DEFAULT '',
	fax VARCHAR(20) NOT NULL DEFAULT '',
	mail1 VARCHAR(255) NOT NULL DEFAULT '',
	web1 VARCHAR(255) NOT NULL DEFAULT '',
	siret VARCHAR(20) NOT NULL DEFAULT '',
	date_exercice DATE NOT NULL DEFAULT CURRENT_DATE,
	ordrecheque VARCHAR(50) NOT NULL DEFAULT '',
	quarantaine SMALLINT NOT NULL DEFAULT 0
);

CREATE TABLE magasin (
	no_magasin BIGINT NOT NULL PRIMARY KEY,
	code_magasin INTEGER NOT NULL UNIQUE,
	no_societe BIGINT,
	no_pays BIGINT,
	no_monnaies BIGINT,
	no_double_monnaie BIGINT,
	nom VARCHAR(50) NOT NULL DEFAULT '',
	adresse1 VARCHAR(38) NOT NULL DEFAULT '',
	adresse2 VARCHAR(38) NOT NULL DEFAULT '',
	adresse3 VARCHAR(38) NOT NULL DEFAULT '',
	code_postal VARCHAR(10) NOT NULL DEFAULT '',
	ville VARCHAR(64) NOT NULL DEFAULT '',
	tel1 VARCHAR(20) NOT NULL DEFAULT '',
	tel2 VARCHAR(20) NOT NULL DEFAULT '',
	tel3 VARCHAR(20) NOT NULL DEFAULT '',
	fax VARCHAR(20) NOT NULL DEFAULT '',
	mail1 VARCHAR(255) NOT NULL DEFAULT '',
	web1 VARCHAR(255) NOT NULL DEFAULT '',
	code_depot INTEGER,
	flag INTEGER NOT NULL DEFAULT 0,
	quarantaine SMALLINT NOT NULL DEFAULT 0
);

-- A profile connects while work is 1, within its hours (times that the connection checks
-- compare with OVERLAPS and ACL.UsersList reads as dates), days and months; its own SQL, data
-- filters and phone (the address book, the schema import).
CREATE TABLE profil (
	no_profil BIGINT NOT NULL PRIMARY KEY,
	utilisateur VARCHAR(50) NOT NULL UNIQUE,
	password VARCHAR(255) NOT NULL DEFAULT '',
	email VARCHAR(255) NOT NULL DEFAULT '',
	rights TEXT NOT NULL DEFAULT '',
	type_prog INTEGER NOT NULL DEFAULT 0,
	startprog VARCHAR(255) NOT NULL DEFAULT '',
	icon TEXT NOT NULL DEFAULT '',
	no_magasin BIGINT,
	no_sequencephoto BIGINT,
	flag INTEGER NOT NULL DEFAULT 0,
	quarantaine SMALLINT NOT NULL DEFAULT 0,
	work INTEGER NOT NULL DEFAULT 1,
	workhourstart TIME WITH TIME ZONE NOT NULL DEFAULT '00:00:00',
	workhourend TIME WITH TIME ZONE NOT NULL DEFAULT '23:59:59',
	workstrdays VARCHAR(20) NOT NULL DEFAULT ',0,1,2,3,4,5,6,',
	workstrmonths VARCHAR(40) NOT NULL DEFAULT ',1,2,3,4,5,6,7,8,9,10,11,12,',
	sqlpoint TEXT NOT NULL DEFAULT '',
	datafilters TEXT NOT NULL DEFAULT '',
	tel VARCHAR(20) NOT NULL DEFAULT '',
	poste VARCHAR(20) NOT NULL DEFAULT ''
);

CREATE TABLE rep_replicateur (
	no_rep_replicateur BIGINT NOT NULL PRIMARY KEY,
	url VARCHAR(255) NOT NULL DEFAULT '',
	port INTEGER NOT NULL DEFAULT 0,
	no_replicateur_maitre BIGINT,
	no_magasin BIGINT,
	repconf TEXT DEFAULT '',
	bddnur BIGINT,
	action INTEGER NOT NULL DEFAULT 0,
	pem_certificate TEXT NOT NULL DEFAULT '',
	map_point TEXT,
	quarantaine SMALLINT NOT NULL DEFAULT 0
);

CREATE TABLE rep_sync (
	no_rep_sync BIGINT NOT NULL PRIMARY KEY,
	no_rep_replicateur BIGINT NOT NULL,
	date_request TIMESTAMP NOT NULL DEFAULT now(),
	date_modif TIMESTAMP NOT NULL DEFAULT now(),
	state INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE rep_token (
	no_rep_token BIGINT NOT NULL PRIMARY KEY,
	no_rep_replicateur BIGINT,
	type INTEGER NOT NULL DEFAULT 0,
	uid VARCHAR(64) UNIQUE,
	xml_def TEXT
);

CREATE TABLE rep_wanted_token (
	no_rep_wanted_token BIGINT NOT NULL PRIMARY KEY,
	no_rep_replicateur BIGINT,
	no_rep_replicateur_from BIGINT,
	type INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE params_base (
	no_params_base BIGINT NOT NULL PRIMARY KEY,
	params_key VARCHAR(255) NOT NULL UNIQUE,
	params_value TEXT,
	flag INTEGER NOT NULL DEFAULT 0,
	quarantaine SMALLINT NOT NULL DEFAULT 0
);

CREATE TABLE params_profil (
	no_params_profil BIGINT NOT NULL PRIMARY KEY,
	no_profil BIGINT NOT NULL,
	params_key VARCHAR(255) NOT NULL,
	params_value TEXT,
	flag INTEGER NOT NULL DEFAULT 0,
	quarantaine SMALLINT NOT NULL DEFAULT 0
);

CREATE TABLE params_magasin (
	no_params_magasin BIGINT NOT NULL PRIMARY KEY,
	no_magasin BIGINT NOT NULL,
	params_key VARCHAR(255) NOT NULL,
	params_value TEXT,
	flag INTEGER NOT NULL DEFAULT 0,
	quarantaine SMALLINT NOT NULL DEFAULT 0
);

CREATE TABLE params_magasin_profil (
	no_params_magasin_profil BIGINT NOT NULL PRIMARY KEY,
	no_magasin BIGINT NOT NULL,
	no_profil BIGINT NOT NULL,
	params_key VARCHAR(255) NOT NULL,
	params_value TEXT,
	flag INTEGER NOT NULL DEFAULT 0,
	quarantaine SMALLINT NOT NULL DEFAULT 0
);

-- The base the first upgrade steps work on (version 0.9): the types, functions and tables that
-- the steps up to 2.x alter without making them, in the form those steps show.
CREATE DOMAIN tno_lien AS BIGINT;
CREATE DOMAIN toption AS INTEGER;
CREATE DOMAIN ttotal AS NUMERIC(16,4);
CREATE DOMAIN tqte AS INTEGER;

-- Time of the last change of a row (the service puts it on every table, with t_lastmodif).
CREATE FUNCTION ilastmodif() RETURNS trigger AS $BODY$
BEGIN
	new.t_lastmodif = CURRENT_TIMESTAMP;
	RETURN new;
END
$BODY$ LANGUAGE plpgsql;

-- The later and the earlier of two dates, and the first purchase price, as the stock triggers of
-- BDD_0_9 use them.
CREATE FUNCTION dateplus(date, date) RETURNS date AS $BODY$ SELECT CASE WHEN $1 IS NULL OR $2 > $1 THEN $2 ELSE $1 END $BODY$ LANGUAGE sql IMMUTABLE;
CREATE FUNCTION date1(date, date) RETURNS date AS $BODY$ SELECT CASE WHEN $1 IS NULL OR $2 < $1 THEN $2 ELSE $1 END $BODY$ LANGUAGE sql IMMUTABLE;
CREATE FUNCTION pa1(numeric, numeric) RETURNS numeric AS $BODY$ SELECT CASE WHEN $1 IS NULL OR $1 = 0 THEN $2 ELSE $1 END $BODY$ LANGUAGE sql IMMUTABLE;

CREATE TABLE monnaies (
	no_monnaies BIGINT NOT NULL PRIMARY KEY,
	nom VARCHAR(50) NOT NULL DEFAULT '',
	symbole VARCHAR(5) NOT NULL DEFAULT '',
	code_int VARCHAR(3) NOT NULL DEFAULT '',
	code_int_a VARCHAR(3) NOT NULL DEFAULT '',
	flag INTEGER NOT NULL DEFAULT 0,
	quarantaine INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE fournisseur (
	no_fournisseur BIGINT NOT NULL PRIMARY KEY,
	no_pays BIGINT,
	nom VARCHAR(50) NOT NULL DEFAULT '',
	code_compta VARCHAR(20) NOT NULL DEFAULT '',
	code_client VARCHAR(20) NOT NULL DEFAULT '',
	adresse1 VARCHAR(30) NOT NULL DEFAULT '',
	adresse2 VARCHAR(30) NOT NULL DEFAULT '',
	adresse3 VARCHAR(30) NOT NULL DEFAULT '',
	code_postal VARCHAR(10) NOT NULL DEFAULT '',
	ville VARCHAR(64) NOT NULL DEFAULT '',
	mail_sc VARCHAR(100) NOT NULL DEFAULT '',
	mail_sl VARCHAR(100) NOT NULL DEFAULT '',
	mail_su VARCHAR(100) NOT NULL DEFAULT '',
	tel1 VARCHAR(20) NOT NULL DEFAULT '',
	tel2 VARCHAR(20) NOT NULL DEFAULT '',
	fax VARCHAR(20) NOT NULL DEFAULT '',
	quarantaine INTEGER NOT NULL DEFAULT 0
);

-- Contacts of suppliers and brands.
CREATE TABLE contactfournisseur (no_contactfournisseur BIGINT NOT NULL PRIMARY KEY, no_fournisseur BIGINT, no_pays BIGINT, nom VARCHAR(50) NOT NULL DEFAULT '', prenom VARCHAR(50) NOT NULL DEFAULT '', adresse1 VARCHAR(30) NOT NULL DEFAULT '', adresse2 VARCHAR(30) NOT NULL DEFAULT '', adresse3 VARCHAR(30) NOT NULL DEFAULT '', code_postal VARCHAR(10) NOT NULL DEFAULT '', ville VARCHAR(64) NOT NULL DEFAULT '', mail1 VARCHAR(100) NOT NULL DEFAULT '', mail2 VARCHAR(100) NOT NULL DEFAULT '', tel1 VARCHAR(20) NOT NULL DEFAULT '', tel2 VARCHAR(20) NOT NULL DEFAULT '', fax VARCHAR(20) NOT NULL DEFAULT '', quarantaine INTEGER NOT NULL DEFAULT 0);

-- Taxes: a tax of a tax group in a country (its rates are in tauxtaxe).
CREATE TABLE groupe_taxe (no_groupe_taxe BIGINT NOT NULL PRIMARY KEY, libelle VARCHAR(50) NOT NULL DEFAULT '', quarantaine INTEGER NOT NULL DEFAULT 0);
CREATE TABLE taxe (no_taxe BIGINT NOT NULL PRIMARY KEY, no_groupe_taxe BIGINT, no_pays BIGINT, libelle VARCHAR(50) NOT NULL DEFAULT '', ordre SMALLINT NOT NULL DEFAULT 0, quarantaine INTEGER NOT NULL DEFAULT 0);

CREATE TABLE marque (no_marque BIGINT NOT NULL PRIMARY KEY, nom VARCHAR(50) NOT NULL DEFAULT '', libelle VARCHAR(50) NOT NULL DEFAULT '', adresse1 VARCHAR(30) NOT NULL DEFAULT '', adresse2 VARCHAR(30) NOT NULL DEFAULT '', adresse3 VARCHAR(30) NOT NULL DEFAULT '', code_postal VARCHAR(10) NOT NULL DEFAULT '', ville VARCHAR(64) NOT NULL DEFAULT '', mail_sc VARCHAR(100) NOT NULL DEFAULT '', mail_sl VARCHAR(100) NOT NULL DEFAULT '', mail_su VARCHAR(100) NOT NULL DEFAULT '', quarantaine INTEGER NOT NULL DEFAULT 0);
-- The brands of a supplier (CorrectionDelete_5_10 puts back its key and its two references).
CREATE TABLE lienfourmarque (no_fournisseur BIGINT NOT NULL, no_marque BIGINT NOT NULL, PRIMARY KEY (no_fournisseur, no_marque));
CREATE TABLE contactmarque (no_contactmarque BIGINT NOT NULL PRIMARY KEY, no_marque BIGINT, no_pays BIGINT, nom VARCHAR(50) NOT NULL DEFAULT '', prenom VARCHAR(50) NOT NULL DEFAULT '', adresse1 VARCHAR(30) NOT NULL DEFAULT '', adresse2 VARCHAR(30) NOT NULL DEFAULT '', adresse3 VARCHAR(30) NOT NULL DEFAULT '', code_postal VARCHAR(10) NOT NULL DEFAULT '', ville VARCHAR(64) NOT NULL DEFAULT '', mail1 VARCHAR(100) NOT NULL DEFAULT '', mail2 VARCHAR(100) NOT NULL DEFAULT '', quarantaine INTEGER NOT NULL DEFAULT 0);
CREATE TABLE collection (no_collection BIGINT NOT NULL PRIMARY KEY, no_saison BIGINT, date_debut DATE, libelle VARCHAR(50) NOT NULL DEFAULT '', quarantaine INTEGER NOT NULL DEFAULT 0);
CREATE TABLE saison (no_saison BIGINT NOT NULL PRIMARY KEY, libelle VARCHAR(50) NOT NULL DEFAULT '', quarantaine INTEGER NOT NULL DEFAULT 0);
CREATE TABLE rayon (no_rayon BIGINT NOT NULL PRIMARY KEY, code_rayon VARCHAR(10) NOT NULL DEFAULT '', libelle VARCHAR(50) NOT NULL DEFAULT '', quarantaine INTEGER NOT NULL DEFAULT 0);
CREATE TABLE famille (no_famille BIGINT NOT NULL PRIMARY KEY, no_rayon BIGINT REFERENCES rayon (no_rayon) ON UPDATE CASCADE ON DELETE RESTRICT, code_rf VARCHAR(10) NOT NULL DEFAULT '', code_famille VARCHAR(10) NOT NULL DEFAULT '', libelle VARCHAR(50) NOT NULL DEFAULT '', quarantaine INTEGER NOT NULL DEFAULT 0);
CREATE TABLE sous_famille (no_sous_famille BIGINT NOT NULL PRIMARY KEY, no_famille BIGINT REFERENCES famille (no_famille) ON UPDATE CASCADE ON DELETE RESTRICT, no_grille_taille BIGINT, no_groupe_taxe BIGINT, no_etiquette BIGINT, no_saison BIGINT, code_rfs VARCHAR(10) NOT NULL DEFAULT '', code_sous_famille VARCHAR(10) NOT NULL DEFAULT '', libelle VARCHAR(50) NOT NULL DEFAULT '', quarantaine INTEGER NOT NULL DEFAULT 0);
CREATE TABLE grille_taille (no_grille_taille BIGINT NOT NULL PRIMARY KEY, libelle VARCHAR(50) NOT NULL DEFAULT '', quarantaire INTEGER NOT NULL DEFAULT 0);
CREATE TABLE libtaille (no_libtaille BIGINT NOT NULL PRIMARY KEY, no_grille_taille BIGINT, libelle VARCHAR(20) NOT NULL DEFAULT '', ordre INTEGER NOT NULL DEFAULT 0, quarantaine INTEGER NOT NULL DEFAULT 0);
CREATE TABLE categorie1 (no_categorie1 BIGINT NOT NULL PRIMARY KEY, no_etiquette BIGINT, no_gamme_prix BIGINT, no_grille_taille BIGINT, no_groupe_taxe BIGINT, no_saison BIGINT, libelle VARCHAR(50) NOT NULL DEFAULT '', quarantaine INTEGER NOT NULL DEFAULT 0);
CREATE TABLE categorie2 (no_categorie2 BIGINT NOT NULL PRIMARY KEY, no_etiquette BIGINT, no_gamme_prix BIGINT, no_grille_taille BIGINT, no_groupe_taxe BIGINT, no_saison BIGINT, libelle VARCHAR(50) NOT NULL DEFAULT '', quarantaine INTEGER NOT NULL DEFAULT 0);
CREATE TABLE categorie3 (no_categorie3 BIGINT NOT NULL PRIMARY KEY, no_etiquette BIGINT, no_gamme_prix BIGINT, no_grille_taille BIGINT, no_groupe_taxe BIGINT, no_saison BIGINT, libelle VARCHAR(50) NOT NULL DEFAULT '', quarantaine INTEGER NOT NULL DEFAULT 0);
CREATE TABLE categorie4 (no_categorie4 BIGINT NOT NULL PRIMARY KEY, no_etiquette BIGINT, no_gamme_prix BIGINT, no_grille_taille BIGINT, no_groupe_taxe BIGINT, no_saison BIGINT, libelle VARCHAR(50) NOT NULL DEFAULT '', quarantaine INTEGER NOT NULL DEFAULT 0);
CREATE TABLE niveau1 (no_niveau1 BIGINT NOT NULL PRIMARY KEY, libelle VARCHAR(50) NOT NULL DEFAULT '', quarantaine INTEGER NOT NULL DEFAULT 0);
CREATE TABLE niveau2 (no_niveau2 BIGINT NOT NULL PRIMARY KEY, libelle VARCHAR(50) NOT NULL DEFAULT '', quarantaine INTEGER NOT NULL DEFAULT 0);
CREATE TABLE niveau3 (no_niveau3 BIGINT NOT NULL PRIMARY KEY, libelle VARCHAR(50) NOT NULL DEFAULT '', quarantaine INTEGER NOT NULL DEFAULT 0);
CREATE TABLE niveau4 (no_niveau4 BIGINT NOT NULL PRIMARY KEY, libelle VARCHAR(50) NOT NULL DEFAULT '', quarantaine INTEGER NOT NULL DEFAULT 0);

CREATE TABLE modele (
	no_modele BIGINT NOT NULL PRIMARY KEY,
	code_modele VARCHAR(20) NOT NULL DEFAULT '',
	libelle VARCHAR(50) NOT NULL DEFAULT '',
	no_sous_famille BIGINT,
	no_marque BIGINT,
	no_fournisseur BIGINT,
	no_grille_taille BIGINT,
	no_groupe_taxe BIGINT,
	no_categorie1 BIGINT,
	no_categorie2 BIGINT,
	no_categorie3 BIGINT,
	no_categorie4 BIGINT,
	no_etiquette BIGINT,
	quarantaine INTEGER NOT NULL DEFAULT 0,
	flag INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE critmod (
	no_critmod BIGINT NOT NULL PRIMARY KEY,
	no_modele BIGINT NOT NULL,
	code VARCHAR(20) NOT NULL DEFAULT '',
	libelle VARCHAR(50) NOT NULL DEFAULT '',
	no_niveau1 BIGINT,
	no_niveau2 BIGINT,
	no_niveau3 BIGINT,
	no_niveau4 BIGINT,
	no_collection BIGINT,
	no_saison BIGINT,
	no_sequencephoto BIGINT,
	premiere_date_liv DATE,
	derniere_date_liv DATE,
	quarantaine INTEGER NOT NULL DEFAULT 0
);

-- Model and criteria labels kept together for searches.
CREATE TABLE modcrit (
	no_modcrit BIGINT NOT NULL PRIMARY KEY,
	no_modele BIGINT,
	no_critmod BIGINT,
	code_modele VARCHAR(20) NOT NULL DEFAULT '',
	libmod VARCHAR(50),
	libcrit VARCHAR(50),
	categorie1 VARCHAR(50),
	categorie2 VARCHAR(50),
	categorie3 VARCHAR(50),
	categorie4 VARCHAR(50),
	niveau1 VARCHAR(50),
	niveau2 VARCHAR(50),
	niveau3 VARCHAR(50),
	niveau4 VARCHAR(50)
);

CREATE TABLE article (
	no_article BIGINT NOT NULL PRIMARY KEY,
	no_critmod BIGINT NOT NULL,
	no_magasin BIGINT,
	no_libtaille BIGINT,
	std tqte NOT NULL DEFAULT 0,
	qlv tqte NOT NULL DEFAULT 0,
	qrc tqte NOT NULL DEFAULT 0,
	qrd tqte NOT NULL DEFAULT 0,
	qvt tqte NOT NULL DEFAULT 0,
	stock tqte NOT NULL DEFAULT 0,
	cde tqte NOT NULL DEFAULT 0,
	qsm tqte NOT NULL DEFAULT 0,
	pa NUMERIC(16,4) NOT NULL DEFAULT 0,
	pa_hc NUMERIC(16,4) NOT NULL DEFAULT 0,
	pamp NUMERIC(16,4) NOT NULL DEFAULT 0,
	premier_pa NUMERIC(16,4) NOT NULL DEFAULT 0,
	pva NUMERIC(16,4) NOT NULL DEFAULT 0,
	premiere_date_vte DATE,
	derniere_date_vte DATE
);

CREATE TABLE code (
	no_code BIGINT NOT NULL PRIMARY KEY,
	no_article BIGINT,
	code VARCHAR(20),
	type INTEGER NOT NULL DEFAULT 0,
	quarantaine INTEGER NOT NULL DEFAULT 0
);

-- Codes read by the handheld terminals for transfers, receptions and movements.
CREATE TABLE tracode (no_tracode BIGINT NOT NULL PRIMARY KEY, no_enttra BIGINT, no_magasinc BIGINT, no_magasind BIGINT, code VARCHAR(20), qte tqte NOT NULL DEFAULT 0);
CREATE TABLE reccode (no_reccode BIGINT NOT NULL PRIMARY KEY, no_entrecbar BIGINT, code VARCHAR(20), qte tqte NOT NULL DEFAULT 0);
CREATE TABLE mvtcode (no_mvtcode BIGINT NOT NULL PRIMARY KEY, no_entmvt BIGINT, code VARCHAR(20), qte tqte NOT NULL DEFAULT 0);

CREATE TABLE tauxtaxe (
	no_tauxtaxe BIGINT NOT NULL PRIMARY KEY,
	no_taxe BIGINT,
	date DATE NOT NULL DEFAULT CURRENT_DATE,
	date_debut DATE NOT NULL DEFAULT '0001-01-01',
	date_fin DATE NOT NULL DEFAULT '9999-01-01',
	taux NUMERIC(8,4) NOT NULL DEFAULT 0,
	ptr INTEGER NOT NULL DEFAULT 0,
	quarantaine INTEGER NOT NULL DEFAULT 0
);

-- Payment kinds. The first rows were written by position (Reglement_1_1): number, currency,
-- kind, labels, behaviour flags, then a flag column whose name nothing shows, then quarantine.
CREATE TABLE reglement (
	no_reglement BIGINT NOT NULL PRIMARY KEY,
	no_monnaies BIGINT,
	type_reg VARCHAR(5) NOT NULL DEFAULT '',
	libelle VARCHAR(50) NOT NULL DEFAULT '',
	libellecourt VARCHAR(50) NOT NULL DEFAULT '',
	flag INTEGER NOT NULL DEFAULT 0,
	manuel BOOLEAN NOT NULL DEFAULT false,
	quarantaine INTEGER NOT NULL DEFAULT 0
);

-- code_barre and n_point: the card a new member of the family is given (MetierClient).
CREATE TABLE familleclient (no_familleclient BIGINT NOT NULL PRIMARY KEY, no_adresses BIGINT, no_magasin BIGINT, flag INTEGER NOT NULL DEFAULT 0, date_create DATE, libelle VARCHAR(50) NOT NULL DEFAULT '', quarantaine INTEGER NOT NULL DEFAULT 0, code_barre VARCHAR(50), n_point INTEGER);

CREATE TABLE membre (
	no_membre BIGINT NOT NULL PRIMARY KEY,
	no_familleclient BIGINT,
	no_magasin BIGINT,
	ident VARCHAR(20) NOT NULL DEFAULT '',
	nom VARCHAR(50) NOT NULL DEFAULT '',
	prenom VARCHAR(50) NOT NULL DEFAULT '',
	chef BOOLEAN NOT NULL DEFAULT false,
	mail VARCHAR(255) NOT NULL DEFAULT '',
	tel1 VARCHAR(20) NOT NULL DEFAULT '',
	tel2 VARCHAR(20) NOT NULL DEFAULT '',
	no_typecarte BIGINT,
	no_sequencephoto BIGINT,
	sexe SMALLINT NOT NULL DEFAULT 0,
	memo TEXT NOT NULL DEFAULT '',
	flag INTEGER NOT NULL DEFAULT 0,
	jj1 SMALLINT NOT NULL DEFAULT 0, mm1 SMALLINT NOT NULL DEFAULT 0, aa1 SMALLINT NOT NULL DEFAULT 0,
	jj2 SMALLINT NOT NULL DEFAULT 0, mm2 SMALLINT NOT NULL DEFAULT 0, aa2 SMALLINT NOT NULL DEFAULT 0,
	jj3 SMALLINT NOT NULL DEFAULT 0, mm3 SMALLINT NOT NULL DEFAULT 0, aa3 SMALLINT NOT NULL DEFAULT 0,
	crit1 SMALLINT NOT NULL DEFAULT 0, crit2 SMALLINT NOT NULL DEFAULT 0, crit3 SMALLINT NOT NULL DEFAULT 0,
	quarantaine INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE adresses (
	no_adresses BIGINT NOT NULL PRIMARY KEY,
	no_membre BIGINT,
	no_pays BIGINT,
	libelle VARCHAR(50) NOT NULL DEFAULT '',
	raisonsociale VARCHAR(30) NOT NULL DEFAULT '',
	siret VARCHAR(20) NOT NULL DEFAULT '',
	code_naf VARCHAR(10) NOT NULL DEFAULT '',
	tva_intra VARCHAR(20) NOT NULL DEFAULT '',
	fax VARCHAR(20) NOT NULL DEFAULT '',
	memo TEXT NOT NULL DEFAULT '',
	adresse1 VARCHAR(38) NOT NULL DEFAULT '',
	adresse2 VARCHAR(38) NOT NULL DEFAULT '',
	adresse3 VARCHAR(38) NOT NULL DEFAULT '',
	code_postal VARCHAR(10) NOT NULL DEFAULT '',
	ville VARCHAR(64) NOT NULL DEFAULT '',
	tel1 VARCHAR(20) NOT NULL DEFAULT ''
);

-- Loyalty cards: the kind of card, and per card its visits, articles and points; a card gets
-- its dates when made (028 MetierClient merges two cards by them).
CREATE TABLE typecarte (no_typecarte BIGINT NOT NULL PRIMARY KEY, libelle VARCHAR(50) NOT NULL DEFAULT '', validite INTEGER NOT NULL DEFAULT 0, duree INTEGER NOT NULL DEFAULT 0, date_fixe DATE, quarantaine INTEGER NOT NULL DEFAULT 0);
CREATE TABLE carte (
	no_carte BIGINT NOT NULL PRIMARY KEY,
	no_membre BIGINT,
	no_typecarte BIGINT,
	date_emit DATE DEFAULT CURRENT_DATE,
	date_passage DATE DEFAULT CURRENT_DATE,
	n_article INTEGER NOT NULL DEFAULT 0,
	n_passage INTEGER NOT NULL DEFAULT 0,
	total_article INTEGER NOT NULL DEFAULT 0,
	total_passage INTEGER NOT NULL DEFAULT 0,
	n_point INTEGER NOT NULL DEFAULT 0,
	p_rem NUMERIC(8,4) NOT NULL DEFAULT 0,
	date_validite DATE,
	vente NUMERIC(16,4) NOT NULL DEFAULT 0,
	montant_cadeaux NUMERIC(16,4) NOT NULL DEFAULT 0,
	total_vente NUMERIC(16,4) NOT NULL DEFAULT 0,
	quarantaine INTEGER NOT NULL DEFAULT 0
);
-- Barcodes of a card.
CREATE TABLE codecarte (no_codecarte BIGINT NOT NULL PRIMARY KEY, no_carte BIGINT, no_code BIGINT);

CREATE TABLE vendeur (no_vendeur BIGINT NOT NULL PRIMARY KEY, no_magasin BIGINT, no_pays BIGINT, no_code BIGINT, code_vendeur SMALLINT NOT NULL DEFAULT 0, nom VARCHAR(50) NOT NULL DEFAULT '', prenom VARCHAR(50) NOT NULL DEFAULT '', adresse1 VARCHAR(30) NOT NULL DEFAULT '', adresse2 VARCHAR(30) NOT NULL DEFAULT '', adresse3 VARCHAR(30) NOT NULL DEFAULT '', code_postal VARCHAR(10) NOT NULL DEFAULT '', ville VARCHAR(64) NOT NULL DEFAULT '', tel1 VARCHAR(20) NOT NULL DEFAULT '', tel2 VARCHAR(20) NOT NULL DEFAULT '', mail1 VARCHAR(100) NOT NULL DEFAULT '', info TEXT NOT NULL DEFAULT '', quarantaine INTEGER NOT NULL DEFAULT 0);

CREATE TABLE entvte (
	no_entvte BIGINT NOT NULL PRIMARY KEY,
	no_magasin BIGINT,
	date_vte DATE NOT NULL DEFAULT CURRENT_DATE,
	caisse INTEGER NOT NULL DEFAULT 0,
	ca_reel NUMERIC(16,4) NOT NULL DEFAULT 0,
	countdebit INTEGER NOT NULL DEFAULT 0,
	maxdebit INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE ligvte (
	no_ligvte BIGINT NOT NULL PRIMARY KEY,
	no_entvte BIGINT NOT NULL,
	no_carte BIGINT,
	tag VARCHAR(50) NOT NULL DEFAULT '',
	libelle VARCHAR(50) NOT NULL DEFAULT '',
	n_debit BIGINT NOT NULL DEFAULT 0,
	no_membre BIGINT,
	no_vendeur BIGINT,
	flag INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE detvte (
	no_detvte BIGINT NOT NULL PRIMARY KEY,
	no_ligvte BIGINT NOT NULL,
	no_article BIGINT,
	no_critmod BIGINT,
	no_sous_famille BIGINT,
	code VARCHAR(20),
	qt_vte tqte NOT NULL DEFAULT 0,
	pv NUMERIC(16,4) NOT NULL DEFAULT 0,
	pvt NUMERIC(16,4) NOT NULL DEFAULT 0,
	remise NUMERIC(16,4) NOT NULL DEFAULT 0,
	pamp NUMERIC(16,4) NOT NULL DEFAULT 0,
	maj INTEGER NOT NULL DEFAULT 0,
	statuvte toption NOT NULL DEFAULT 0,
	flag INTEGER NOT NULL DEFAULT 0,
	quarantaine INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE modreg (
	no_modreg BIGINT NOT NULL PRIMARY KEY,
	no_ligvte BIGINT,
	no_reglement BIGINT,
	no_bon BIGINT,
	date_dif DATE,
	rg NUMERIC(16,4) NOT NULL DEFAULT 0,
	devise NUMERIC(16,4)
);

CREATE TABLE compte (
	no_compte BIGINT NOT NULL PRIMARY KEY,
	no_membre BIGINT,
	no_modreg BIGINT,
	no_reglement BIGINT,
	date_vte DATE,
	rg NUMERIC(16,4) NOT NULL DEFAULT 0
);

CREATE TABLE achats (no_achats BIGINT NOT NULL PRIMARY KEY, no_membre BIGINT, no_detvte BIGINT, date_vte DATE);
-- Vouchers: gift vouchers, credit notes and deposits (type_bon), the times one came back, and
-- its barcode.
CREATE TABLE bon (no_bon BIGINT NOT NULL PRIMARY KEY, no_ligvte BIGINT, no_modreg BIGINT, no_membre BIGINT, no_monnaies BIGINT, no_code BIGINT, libelle VARCHAR(50) NOT NULL DEFAULT '', type_bon INTEGER NOT NULL DEFAULT 0, n_retour INTEGER NOT NULL DEFAULT 0, date_emis DATE, date_retour DATE, date_validite DATE, montant NUMERIC(16,4) NOT NULL DEFAULT 0, quarantaine INTEGER NOT NULL DEFAULT 0);

CREATE TABLE entcde (no_entcde BIGINT NOT NULL PRIMARY KEY, no_magasin BIGINT, no_fournisseur BIGINT, no_collection BIGINT, code_ent BIGINT NOT NULL DEFAULT 0, entmulti BIGINT NOT NULL DEFAULT 0, date_ent DATE NOT NULL DEFAULT CURRENT_DATE, flag_type SMALLINT NOT NULL DEFAULT 0, maj INTEGER NOT NULL DEFAULT 0);
CREATE TABLE ligcde (
	no_ligcde BIGINT NOT NULL PRIMARY KEY,
	no_entcde BIGINT NOT NULL,
	no_critmod BIGINT,
	code_ligne BIGINT NOT NULL DEFAULT 0,
	ligmulti BIGINT NOT NULL DEFAULT 0,
	qt_cde tqte NOT NULL DEFAULT 0,
	qt_liv tqte NOT NULL DEFAULT 0,
	qt_ann tqte NOT NULL DEFAULT 0,
	qtreel_liv tqte NOT NULL DEFAULT 0,
	pa NUMERIC(16,4) NOT NULL DEFAULT 0,
	pv NUMERIC(16,4) NOT NULL DEFAULT 0,
	patheo_liv NUMERIC(16,4) NOT NULL DEFAULT 0,
	patheo_ann NUMERIC(16,4) NOT NULL DEFAULT 0
);
CREATE TABLE detcde (
	no_detcde BIGINT NOT NULL PRIMARY KEY,
	no_ligcde BIGINT NOT NULL,
	no_article BIGINT,
	qt_cde tqte NOT NULL DEFAULT 0,
	qt_liv tqte NOT NULL DEFAULT 0,
	qt_ann tqte NOT NULL DEFAULT 0,
	pa NUMERIC(16,4) NOT NULL DEFAULT 0,
	pv NUMERIC(16,4) NOT NULL DEFAULT 0
);

CREATE TABLE entmvt (
	no_entmvt BIGINT NOT NULL PRIMARY KEY,
	no_magasin BIGINT,
	no_fournisseur BIGINT,
	no_entcde BIGINT,
	no_collection BIGINT,
	code_ent BIGINT NOT NULL DEFAULT 0,
	entmulti BIGINT NOT NULL DEFAULT 0,
	date_ent DATE NOT NULL DEFAULT CURRENT_DATE,
	flag_type SMALLINT NOT NULL DEFAULT 0,
	maj INTEGER NOT NULL DEFAULT 0,
	qt_liv tqte NOT NULL DEFAULT 0,
	pa NUMERIC(16,4) NOT NULL DEFAULT 0,
	pv NUMERIC(16,4) NOT NULL DEFAULT 0,
	frais NUMERIC(16,4) NOT NULL DEFAULT 0,
	lastmodif TIMESTAMP
);
CREATE TABLE ligmvt (
	no_ligmvt BIGINT NOT NULL PRIMARY KEY,
	no_entmvt BIGINT NOT NULL,
	no_critmod BIGINT,
	no_ligcde BIGINT,
	code_ligne BIGINT NOT NULL DEFAULT 0,
	ligmulti BIGINT NOT NULL DEFAULT 0,
	qt_liv tqte NOT NULL DEFAULT 0,
	pa NUMERIC(16,4) NOT NULL DEFAULT 0,
	pv NUMERIC(16,4) NOT NULL DEFAULT 0
);
CREATE TABLE detmvt (
	no_detmvt BIGINT NOT NULL PRIMARY KEY,
	no_ligmvt BIGINT NOT NULL,
	no_article BIGINT,
	qt_liv tqte NOT NULL DEFAULT 0,
	pa NUMERIC(16,4) NOT NULL DEFAULT 0,
	pa_hc NUMERIC(16,4) NOT NULL DEFAULT 0,
	pv NUMERIC(16,4) NOT NULL DEFAULT 0
);

CREATE TABLE enttra (no_enttra BIGINT NOT NULL PRIMARY KEY, no_magasin BIGINT, no_magasinc BIGINT, date_ent DATE NOT NULL DEFAULT CURRENT_DATE);
CREATE TABLE ligtra (
	no_ligtra BIGINT NOT NULL PRIMARY KEY,
	no_enttra BIGINT NOT NULL,
	no_critmod BIGINT,
	qt_t tqte NOT NULL DEFAULT 0,
	qt_d tqte NOT NULL DEFAULT 0,
	qt_a tqte NOT NULL DEFAULT 0,
	pad NUMERIC(16,4) NOT NULL DEFAULT 0,
	pvd NUMERIC(16,4) NOT NULL DEFAULT 0,
	pac NUMERIC(16,4) NOT NULL DEFAULT 0,
	pvc NUMERIC(16,4) NOT NULL DEFAULT 0
);
CREATE TABLE dettra (
	no_dettra BIGINT NOT NULL PRIMARY KEY,
	no_ligtra BIGINT NOT NULL,
	no_articlec BIGINT,
	no_articled BIGINT,
	qt_t tqte NOT NULL DEFAULT 0,
	qt_d tqte NOT NULL DEFAULT 0,
	qt_a tqte NOT NULL DEFAULT 0,
	pad NUMERIC(16,4) NOT NULL DEFAULT 0,
	pvd NUMERIC(16,4) NOT NULL DEFAULT 0,
	pac NUMERIC(16,4) NOT NULL DEFAULT 0,
	pvc NUMERIC(16,4) NOT NULL DEFAULT 0,
	taxec1 INTEGER NOT NULL DEFAULT 0,
	taxed1 INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE invent (no_invent BIGINT NOT NULL PRIMARY KEY, no_magasin BIGINT, libelle VARCHAR(50) NOT NULL DEFAULT '', date_inv DATE NOT NULL DEFAULT CURRENT_DATE, no_entmvt BIGINT, quarantaine INTEGER NOT NULL DEFAULT 0);
CREATE TABLE invarticle (no_invarticle BIGINT NOT NULL PRIMARY KEY, no_invent BIGINT NOT NULL, no_article BIGINT, qsr tqte NOT NULL DEFAULT 0, qsi tqte NOT NULL DEFAULT 0, pamp NUMERIC(16,4) NOT NULL DEFAULT 0);
CREATE TABLE entinvbar (no_entinvbar BIGINT NOT NULL PRIMARY KEY, no_invent BIGINT, no_magasin BIGINT, maj INTEGER NOT NULL DEFAULT 0);
CREATE TABLE invcode (no_invcode BIGINT NOT NULL PRIMARY KEY, no_entinvbar BIGINT NOT NULL, code VARCHAR(20), qte_d tqte NOT NULL DEFAULT 0, qte_m tqte NOT NULL DEFAULT 0, maj INTEGER NOT NULL DEFAULT 0);
CREATE TABLE entprixbar (no_entprixbar BIGINT NOT NULL PRIMARY KEY, no_magasin BIGINT NOT NULL, maj INTEGER NOT NULL DEFAULT 0);
CREATE TABLE prixcode (no_reccode BIGINT NOT NULL PRIMARY KEY, no_entprixbar BIGINT NOT NULL, code VARCHAR(20), pv NUMERIC(16,4) NOT NULL DEFAULT 0, maj INTEGER NOT NULL DEFAULT 0);
CREATE TABLE entrecbar (no_entrecbar BIGINT NOT NULL PRIMARY KEY, no_magasin BIGINT NOT NULL, maj INTEGER NOT NULL DEFAULT 0);

CREATE TABLE parites (no_parites BIGINT NOT NULL PRIMARY KEY, no_monnaies BIGINT, parite NUMERIC(16,6) NOT NULL DEFAULT 1, date_validite DATE, date_debut DATE, date_fin DATE);
CREATE TABLE objectif (no_objectif BIGINT NOT NULL PRIMARY KEY, no_magasin BIGINT NOT NULL, date_vte DATE NOT NULL, ca_prev NUMERIC(12,2) NOT NULL DEFAULT 0);
CREATE TABLE entsol (no_entsol BIGINT NOT NULL PRIMARY KEY, libelle VARCHAR(50) NOT NULL DEFAULT '', date_debut DATE, date_fin DATE, quarantaine INTEGER NOT NULL DEFAULT 0);
CREATE TABLE tarification (no_tarification BIGINT NOT NULL PRIMARY KEY, libelle VARCHAR(50) NOT NULL DEFAULT '', date_debut DATE, date_fin DATE, quarantaine INTEGER NOT NULL DEFAULT 0);
CREATE TABLE prix_tarification (no_prix_tarification BIGINT NOT NULL PRIMARY KEY, no_tarification BIGINT, no_article BIGINT, pv NUMERIC(16,4) NOT NULL DEFAULT 0);

CREATE TABLE entmail (no_entmail BIGINT NOT NULL PRIMARY KEY, libelle VARCHAR(50) NOT NULL DEFAULT '', n_cli_ret INTEGER NOT NULL DEFAULT 0, date_old_mail DATE);
CREATE TABLE climailing (no_climailing BIGINT NOT NULL PRIMARY KEY, no_entmail BIGINT, no_membre BIGINT);

CREATE TABLE photo (no_photo BIGINT NOT NULL PRIMARY KEY, md5 VARCHAR(32) NOT NULL DEFAULT '', size INTEGER NOT NULL DEFAULT 0, data TEXT);
CREATE TABLE sequencephoto (no_sequencephoto BIGINT NOT NULL PRIMARY KEY, libelle VARCHAR(50) NOT NULL DEFAULT '');
CREATE TABLE listesequencephoto (no_sequencephoto BIGINT NOT NULL, no_photo BIGINT NOT NULL, index BIGINT NOT NULL DEFAULT 0, PRIMARY KEY (no_sequencephoto, index));
-- The photos of a store, by type (CorrectionDelete_5_10 puts back its key and references).
CREATE TABLE magasinphoto (no_sequencephoto BIGINT NOT NULL, no_magasin BIGINT NOT NULL, type INTEGER NOT NULL DEFAULT 0);

-- Scheduled tasks of a replicator: the plan (minutes to day of week), the task class, its
-- arguments and option flags, and its last and next runs, as 061 CronTache writes them.
CREATE TABLE crontab (
	no_crontab BIGINT NOT NULL PRIMARY KEY,
	no_rep_replicateur BIGINT,
	no_profil BIGINT,
	libelle VARCHAR(255) NOT NULL DEFAULT '',
	minutes VARCHAR(50) NOT NULL DEFAULT '*',
	heures VARCHAR(50) NOT NULL DEFAULT '*',
	jom VARCHAR(50) NOT NULL DEFAULT '*',
	mois VARCHAR(50) NOT NULL DEFAULT '*',
	annee VARCHAR(50) NOT NULL DEFAULT '*',
	jos VARCHAR(50) NOT NULL DEFAULT '*',
	operation VARCHAR(50) NOT NULL DEFAULT '',
	args TEXT NOT NULL DEFAULT '',
	options INTEGER NOT NULL DEFAULT 0,
	lastexecution TIMESTAMP NOT NULL DEFAULT now(),
	nextexecution TIMESTAMP
);

-- Label layouts.
CREATE TABLE etiquette (no_etiquette BIGINT NOT NULL PRIMARY KEY, libelle VARCHAR(50) NOT NULL DEFAULT '', xml_def TEXT, reduction INTEGER NOT NULL DEFAULT 0, debut_edition INTEGER NOT NULL DEFAULT 0, decalage INTEGER NOT NULL DEFAULT 0);

-- External applications, by their old number (app_access_10_01, app_externe_10_01).
CREATE TABLE app_access (no_app_access BIGINT NOT NULL PRIMARY KEY, app_id INTEGER NOT NULL DEFAULT 0);
CREATE TABLE app_externe (no_app_externe BIGINT NOT NULL PRIMARY KEY, libelle VARCHAR(50) NOT NULL DEFAULT '');

-- Payment schedules of supplier invoices (009 Echeancier): the invoice, its amounts and fees,
-- its instalments (date, payment mode, sum, state and share) and the payment modes.
CREATE TABLE entech (no_entech BIGINT NOT NULL PRIMARY KEY, no_fournisseur BIGINT, no_magasin BIGINT NOT NULL, no_societe BIGINT, no_groupe_taxe BIGINT, facture VARCHAR(30) NOT NULL DEFAULT '', date_facture DATE, montant NUMERIC(16,4) NOT NULL DEFAULT 0, frais NUMERIC(16,4) NOT NULL DEFAULT 0, tva NUMERIC(16,4) NOT NULL DEFAULT 0, montantttc NUMERIC(16,4) NOT NULL DEFAULT 0, avoir NUMERIC(16,4) NOT NULL DEFAULT 0);
CREATE TABLE ligech (no_ligech BIGINT NOT NULL PRIMARY KEY, no_entech BIGINT NOT NULL, no_regech BIGINT, type_ech INTEGER NOT NULL DEFAULT 0, date_ech DATE, somme NUMERIC(16,4) NOT NULL DEFAULT 0, flag INTEGER NOT NULL DEFAULT 0, pourcentage NUMERIC(8,4) NOT NULL DEFAULT 0);
CREATE TABLE regech (no_regech BIGINT NOT NULL PRIMARY KEY);

CREATE TABLE cpt_journal (no_cpt_journal BIGINT NOT NULL PRIMARY KEY, no_societe BIGINT NOT NULL, libelle VARCHAR(50) NOT NULL DEFAULT '');
-- Postal codes and towns (Code_Postal_2_02 and 2_03 add the position and the country, then load
-- Villes_2_02.csv and Villes_2_03.csv).
CREATE TABLE code_postal (
	no_code_postal BIGINT NOT NULL PRIMARY KEY,
	code_poste VARCHAR(10) NOT NULL DEFAULT '',
	ville VARCHAR(64) NOT NULL DEFAULT '',
	bureau VARCHAR(64) NOT NULL DEFAULT '',
	lieudit VARCHAR(64) NOT NULL DEFAULT '',
	flag INTEGER NOT NULL DEFAULT 0,
	quarantaine INTEGER NOT NULL DEFAULT 0
);
CREATE TABLE prix_solde (no_prix_solde BIGINT NOT NULL PRIMARY KEY, no_entsol BIGINT, no_article BIGINT, pvs NUMERIC(16,4) NOT NULL DEFAULT 0);
-- Bank accounts and the bank remittance slips (018 InfosCompteBancaire, InfosRemiseEnBanque).
CREATE TABLE comptebanque (no_comptebanque BIGINT NOT NULL PRIMARY KEY, no_banque BIGINT, nom VARCHAR(50) NOT NULL DEFAULT '', domiciliation VARCHAR(50) NOT NULL DEFAULT '', codebanque VARCHAR(5) NOT NULL DEFAULT '', codeguichet VARCHAR(5) NOT NULL DEFAULT '', numerocompte VARCHAR(11) NOT NULL DEFAULT '', clerib VARCHAR(2) NOT NULL DEFAULT '', typebanque INTEGER NOT NULL DEFAULT 0, flag INTEGER NOT NULL DEFAULT 0, quarantaine INTEGER NOT NULL DEFAULT 0);
CREATE TABLE entremisebanque (no_entremisebanque BIGINT NOT NULL PRIMARY KEY, no_comptebanque BIGINT, date DATE NOT NULL DEFAULT CURRENT_DATE, code_remise VARCHAR(20) NOT NULL DEFAULT '', libelle VARCHAR(50) NOT NULL DEFAULT '', quarantaine INTEGER NOT NULL DEFAULT 0);
CREATE TABLE remisebanque (no_remisebanque BIGINT NOT NULL PRIMARY KEY, no_modreg BIGINT, no_comptebanque BIGINT, date_remise DATE, nom VARCHAR(50) NOT NULL DEFAULT '', prenom VARCHAR(50) NOT NULL DEFAULT '', quarantaine INTEGER NOT NULL DEFAULT 0);
CREATE TABLE remiseaveugle (no_remiseaveugle BIGINT NOT NULL PRIMARY KEY, no_entvte BIGINT, no_reglement BIGINT, montant NUMERIC(16,4) NOT NULL DEFAULT 0);
CREATE TABLE critcode (no_critcode BIGINT NOT NULL PRIMARY KEY, no_critmod BIGINT, no_code BIGINT, no_libtaille BIGINT);
CREATE TABLE dettar (no_dettar BIGINT NOT NULL PRIMARY KEY, no_article BIGINT);

-- Saved reports, filters and report elements of the report manager (definitions_4_04 and
-- Conversion_5_02 move them into definitions; MRElement_3_04 deletes one element by its uid).
CREATE TABLE mr_report (no_mr_report BIGINT NOT NULL PRIMARY KEY, no_profil BIGINT, uid_export VARCHAR(255), options INTEGER NOT NULL DEFAULT 0, xml_def TEXT);
CREATE TABLE mr_filtre (no_mr_filtre BIGINT NOT NULL PRIMARY KEY, no_profil BIGINT NOT NULL, nom VARCHAR(255) NOT NULL DEFAULT '', concerned_tables TEXT, xml_def TEXT);
CREATE TABLE mr_element (no_mr_element BIGINT NOT NULL PRIMARY KEY, uid VARCHAR(255), type_element INTEGER NOT NULL DEFAULT 0, xml_def TEXT, quarantaine INTEGER NOT NULL DEFAULT 0);

-- Till sessions, promotion groups and automatic-order settings, as their first steps find them.
CREATE TABLE gestioncaisse (no_gestioncaisse BIGINT NOT NULL PRIMARY KEY, no_magasin BIGINT, caisse INTEGER NOT NULL DEFAULT 0, quarantaine INTEGER NOT NULL DEFAULT 0);
CREATE TABLE promogroup (no_promogroup BIGINT NOT NULL PRIMARY KEY, libelle VARCHAR(50) NOT NULL DEFAULT '', quarantaine INTEGER NOT NULL DEFAULT 0);
CREATE TABLE paramchauto (no_paramchauto BIGINT NOT NULL PRIMARY KEY, libelle VARCHAR(50) NOT NULL DEFAULT '', quarantaine INTEGER NOT NULL DEFAULT 0);
-- The automatic-order settings of a store (CorrectionDelete_5_10 puts back its key and references).
CREATE TABLE paramchautomagasin (no_paramchauto BIGINT NOT NULL, no_magasin BIGINT NOT NULL UNIQUE);
