/*
 * Extends the schema at version 8.0310 without a transaction. It adds varchar(50) tag and tagmeta
 * columns, and a non-null protected flag defaulting to false, across size grids, reference tables
 * and order, movement and sale tables. It then reworks two triggers. Every statement goes through
 * SQLExecuteNoError, and the conversion reports one unit of work.
 */
using RepGestionBase;
using RepGestionSQL;
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class Taille_8_02 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "taille";
            }
        }
        protected override decimal Version
        {
            get
            {
                return 8.0310m;
            }
        }
        protected override bool DoTransaction()
        {
            return false;
        }
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ConversionTable.ProgressConversion Progress)
        {

            Progress.Todo = 1;

            #region Colonne groupeclassification
            // grille_taille gets a groupeclassification text column next to tag, while libtaille
            // and classification gain only tag. All of these columns are varchar(50) and nullable,
            // so existing rows keep null.
            SQLExecuteNoError("ALTER TABLE grille_taille  ADD COLUMN groupeclassification character varying(50);");
            SQLExecuteNoError("ALTER TABLE grille_taille  ADD COLUMN tag character varying(50);"); // pour les grilles calculées

            SQLExecuteNoError("ALTER TABLE libtaille  ADD COLUMN tag character varying(50);"); // pour les grilles calculées
            SQLExecuteNoError("ALTER TABLE classification  ADD COLUMN tag character varying(50);"); // pour les grilles calculées

            // Because the flag is NOT NULL with DEFAULT false, PostgreSQL fills every existing row
            // with false, which lets the column be added to tables that already hold data.
            SQLExecuteNoError("ALTER TABLE grille_taille  ADD COLUMN protected boolean NOT NULL DEFAULT false;"); // pour les grilles calculées
            #endregion

            #region Colonne tag
            // The supplier, brand and collection tables each receive the same pair as the grids: a
            // nullable tag and a protected flag that starts as false.
            SQLExecuteNoError("ALTER TABLE fournisseur  ADD COLUMN tag character varying(50);");

            SQLExecuteNoError("ALTER TABLE fournisseur  ADD COLUMN protected boolean NOT NULL DEFAULT false;");

            SQLExecuteNoError("ALTER TABLE marque  ADD COLUMN tag character varying(50);");
            SQLExecuteNoError("ALTER TABLE marque  ADD COLUMN protected boolean NOT NULL DEFAULT false;");

            SQLExecuteNoError("ALTER TABLE collection  ADD COLUMN tag character varying(50);");
            SQLExecuteNoError("ALTER TABLE collection  ADD COLUMN protected boolean NOT NULL DEFAULT false;");
            #endregion

            #region Colonne meta et protégé

            // This region goes over the grid and reference tables again with tagmeta instead of
            // tag. It then carries tagmeta and protected onto entcde, entmvt, mvtmagasin, ligvte,
            // ligmvt, ligcde and mvtlig, so these order, movement and sale tables get tagmeta but
            // no tag column here.
            SQLExecuteNoError("ALTER TABLE grille_taille  ADD COLUMN groupeclassification character varying(50);"); // pour les grilles calculées
            SQLExecuteNoError("ALTER TABLE grille_taille  ADD COLUMN tagmeta character varying(50);"); // pour les grilles calculées

            SQLExecuteNoError("ALTER TABLE libtaille  ADD COLUMN tagmeta character varying(50);"); // pour les grilles calculées
            SQLExecuteNoError("ALTER TABLE classification  ADD COLUMN tagmeta character varying(50);"); // pour les grilles calculées

            SQLExecuteNoError("ALTER TABLE grille_taille  ADD COLUMN protected boolean NOT NULL DEFAULT false;"); // pour les grilles calculées

            SQLExecuteNoError("ALTER TABLE fournisseur  ADD COLUMN tagmeta character varying(50);");

            SQLExecuteNoError("ALTER TABLE fournisseur  ADD COLUMN protected boolean NOT NULL DEFAULT false;");

            SQLExecuteNoError("ALTER TABLE marque  ADD COLUMN tagmeta character varying(50);");
            SQLExecuteNoError("ALTER TABLE marque  ADD COLUMN protected boolean NOT NULL DEFAULT false;");

            SQLExecuteNoError("ALTER TABLE collection  ADD COLUMN tagmeta character varying(50);");
            SQLExecuteNoError("ALTER TABLE collection  ADD COLUMN protected boolean NOT NULL DEFAULT false;");

            SQLExecuteNoError("ALTER TABLE entcde  ADD COLUMN tagmeta character varying(50);");
            SQLExecuteNoError("ALTER TABLE entcde  ADD COLUMN protected boolean NOT NULL DEFAULT false;");

            SQLExecuteNoError("ALTER TABLE entmvt  ADD COLUMN tagmeta character varying(50);");
            SQLExecuteNoError("ALTER TABLE entmvt  ADD COLUMN protected boolean NOT NULL DEFAULT false;");

            SQLExecuteNoError("ALTER TABLE mvtmagasin ADD COLUMN tagmeta character varying(50);");
            SQLExecuteNoError("ALTER TABLE mvtmagasin ADD COLUMN protected boolean NOT NULL DEFAULT false;");

            SQLExecuteNoError("ALTER TABLE ligvte ADD COLUMN tagmeta character varying(50);");
            SQLExecuteNoError("ALTER TABLE ligvte ADD COLUMN protected boolean NOT NULL DEFAULT false;");

            SQLExecuteNoError("ALTER TABLE ligmvt ADD COLUMN tagmeta character varying(50);");
            SQLExecuteNoError("ALTER TABLE ligmvt ADD COLUMN protected boolean NOT NULL DEFAULT false;");

            SQLExecuteNoError("ALTER TABLE ligcde ADD COLUMN tagmeta character varying(50);");
            SQLExecuteNoError("ALTER TABLE ligcde ADD COLUMN protected boolean NOT NULL DEFAULT false;");

            SQLExecuteNoError("ALTER TABLE mvtlig ADD COLUMN tagmeta character varying(50);");
            SQLExecuteNoError("ALTER TABLE mvtlig ADD COLUMN protected boolean NOT NULL DEFAULT false;");
            #endregion


            // The imodele trigger on modele is removed outright. icritmod is dropped before being
            // created again, because PostgreSQL refuses CREATE TRIGGER when a trigger of that name
            // already exists on the table.
            SQLExecuteNoError("DROP TRIGGER imodele ON modele");
            SQLExecuteNoError("DROP TRIGGER icritmod ON critmod;");
            // The new icritmod fires BEFORE UPDATE for each row of public.critmod and calls the
            // icritmod() function, which PostgreSQL requires to exist when the trigger is created.
            SQLExecuteNoError("CREATE TRIGGER icritmod  BEFORE UPDATE  ON public.critmod  FOR EACH ROW  EXECUTE PROCEDURE icritmod()");
        }
    }
}
