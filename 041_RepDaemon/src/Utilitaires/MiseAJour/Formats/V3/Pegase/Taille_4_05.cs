/*
 * Resets the declared lengths of many text columns across contact, supplier, brand, company, shop,
 * seller, bank and invoice tables: mail fields to 255 characters, nom and prenom to 64, the three
 * address lines to 38, and facture vd_nom and ac_nom to 130. Nothing here touches taille itself.
 * Each column is altered by its own statement through SQLExecuteNoError, and the whole run is one
 * progress step.
 */
using RepDaemon;
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class Taille_4_05:ConversionTable
    {

        protected override string Table => "taille";

        protected override decimal Version => (decimal)4.06;

        /// <summary>
        /// Returns false, like most conversions here that override it; only Article_3_03 and
        /// MvtDet_4_09 return true.
        /// </summary>
        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // In PostgreSQL each ALTER COLUMN TYPE holds an exclusive lock on its table while it
            // runs; raising a varchar limit needs no table rewrite, while lowering one rewrites
            // the table and every stored value must fit the new length. The statements set the
            // length outright without reading the current definition.
            SQLExecuteNoError("ALTER TABLE profil ALTER COLUMN email TYPE character varying(255);");
            SQLExecuteNoError("ALTER TABLE profil ALTER COLUMN email TYPE character varying(255);");
            // fournisseur and marque each have three mail columns, mail_sc, mail_sl and mail_su,
            // all set to the same 255.
            SQLExecuteNoError("ALTER TABLE fournisseur ALTER COLUMN mail_sc TYPE character varying(255);");
            SQLExecuteNoError("ALTER TABLE fournisseur ALTER COLUMN mail_sl TYPE character varying(255);");
            SQLExecuteNoError("ALTER TABLE fournisseur ALTER COLUMN mail_su TYPE character varying(255);");
            SQLExecuteNoError("ALTER TABLE contactfournisseur ALTER COLUMN mail1 TYPE character varying(255);");
            SQLExecuteNoError("ALTER TABLE contactfournisseur ALTER COLUMN mail2 TYPE character varying(255);");
            SQLExecuteNoError("ALTER TABLE contactmarque ALTER COLUMN mail1 TYPE character varying(255);");
            SQLExecuteNoError("ALTER TABLE contactmarque ALTER COLUMN mail2 TYPE character varying(255);");
            SQLExecuteNoError("ALTER TABLE marque ALTER COLUMN mail_sc TYPE character varying(255);");
            SQLExecuteNoError("ALTER TABLE marque ALTER COLUMN mail_sl TYPE character varying(255);");
            SQLExecuteNoError("ALTER TABLE marque ALTER COLUMN mail_su TYPE character varying(255);");
            SQLExecuteNoError("ALTER TABLE societe ALTER COLUMN mail1 TYPE character varying(255);");
            SQLExecuteNoError("ALTER TABLE magasin ALTER COLUMN mail1 TYPE character varying(255);");
            SQLExecuteNoError("ALTER TABLE vendeur ALTER COLUMN mail1 TYPE character varying(255);");

            // nom and prenom share the length 64 across the same four tables: contactmarque,
            // vendeur, contactfournisseur and remisebanque.
            SQLExecuteNoError("ALTER TABLE contactmarque ALTER COLUMN nom TYPE character varying(64);");
            SQLExecuteNoError("ALTER TABLE vendeur ALTER COLUMN nom TYPE character varying(64);");
            SQLExecuteNoError("ALTER TABLE contactfournisseur ALTER COLUMN nom TYPE character varying(64);");
            SQLExecuteNoError("ALTER TABLE remisebanque ALTER COLUMN nom TYPE character varying(64);");

            SQLExecuteNoError("ALTER TABLE remisebanque ALTER COLUMN prenom TYPE character varying(64);");
            SQLExecuteNoError("ALTER TABLE contactfournisseur ALTER COLUMN prenom TYPE character varying(64);");
            SQLExecuteNoError("ALTER TABLE contactmarque ALTER COLUMN prenom TYPE character varying(64);");
            SQLExecuteNoError("ALTER TABLE vendeur ALTER COLUMN prenom TYPE character varying(64);");

            // adresse1 to adresse3 each get 38 characters on the same eight tables, so the three
            // groups stay in step when a table is added to one of them.
            SQLExecuteNoError("ALTER TABLE marque ALTER COLUMN adresse1 TYPE character varying(38);");
            SQLExecuteNoError("ALTER TABLE contactmarque ALTER COLUMN adresse1 TYPE character varying(38);");
            SQLExecuteNoError("ALTER TABLE societe ALTER COLUMN adresse1 TYPE character varying(38);");
            SQLExecuteNoError("ALTER TABLE magasin ALTER COLUMN adresse1 TYPE character varying(38);");
            SQLExecuteNoError("ALTER TABLE vendeur ALTER COLUMN adresse1 TYPE character varying(38);");
            SQLExecuteNoError("ALTER TABLE banque ALTER COLUMN adresse1 TYPE character varying(38);");
            SQLExecuteNoError("ALTER TABLE fournisseur ALTER COLUMN adresse1 TYPE character varying(38);");
            SQLExecuteNoError("ALTER TABLE contactfournisseur ALTER COLUMN adresse1 TYPE character varying(38);");

            SQLExecuteNoError("ALTER TABLE marque ALTER COLUMN adresse2 TYPE character varying(38);");
            SQLExecuteNoError("ALTER TABLE contactmarque ALTER COLUMN adresse2 TYPE character varying(38);");
            SQLExecuteNoError("ALTER TABLE societe ALTER COLUMN adresse2 TYPE character varying(38);");
            SQLExecuteNoError("ALTER TABLE magasin ALTER COLUMN adresse2 TYPE character varying(38);");
            SQLExecuteNoError("ALTER TABLE vendeur ALTER COLUMN adresse2 TYPE character varying(38);");
            SQLExecuteNoError("ALTER TABLE banque ALTER COLUMN adresse2 TYPE character varying(38);");
            SQLExecuteNoError("ALTER TABLE fournisseur ALTER COLUMN adresse2 TYPE character varying(38);");
            SQLExecuteNoError("ALTER TABLE contactfournisseur ALTER COLUMN adresse2 TYPE character varying(38);");

            SQLExecuteNoError("ALTER TABLE marque ALTER COLUMN adresse3 TYPE character varying(38);");
            SQLExecuteNoError("ALTER TABLE contactmarque ALTER COLUMN adresse3 TYPE character varying(38);");
            SQLExecuteNoError("ALTER TABLE societe ALTER COLUMN adresse3 TYPE character varying(38);");
            SQLExecuteNoError("ALTER TABLE magasin ALTER COLUMN adresse3 TYPE character varying(38);");
            SQLExecuteNoError("ALTER TABLE vendeur ALTER COLUMN adresse3 TYPE character varying(38);");
            SQLExecuteNoError("ALTER TABLE banque ALTER COLUMN adresse3 TYPE character varying(38);");
            SQLExecuteNoError("ALTER TABLE fournisseur ALTER COLUMN adresse3 TYPE character varying(38);");
            SQLExecuteNoError("ALTER TABLE contactfournisseur ALTER COLUMN adresse3 TYPE character varying(38);");

            // Only facture gets the 130-character limit, on vd_nom and ac_nom.
            SQLExecuteNoError("ALTER TABLE facture ALTER COLUMN vd_nom TYPE character varying(130);");
            SQLExecuteNoError("ALTER TABLE facture ALTER COLUMN ac_nom TYPE character varying(130);");


        }
    }
}
