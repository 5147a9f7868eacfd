using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class CritMod_4_00 : ConversionTable
    {
        /// <summary>
        /// Name of the table this conversion is registered under; the statements below also change
        /// modele, si_gamme_prix and many other tables.
        /// </summary>
        protected override string Table { get { return "critmod"; } }

        /// <summary>
        /// IPSREV ACTUEL = 34.9.3
        /// Que l'on considere comme la version 3.4.90
        /// </summary>
        protected override decimal Version { get { return new decimal(3490, 0, 0, false, 3); } }

        /// <summary>
        /// Left empty: this conversion has no clean-up statements of its own.
        /// </summary>
        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
        }

        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            // The whole pass counts as a single unit of progress.
            Progress.Todo = 1;

            //ne pas supprimer les _ car ils sont tous précédés de [t]
            SQLExecute("ALTER TABLE critmod RENAME n_artenstock  TO t_n_artenstock;");
            // The renames use SQLExecute, not SQLExecuteNoError, so the existing-name rule in the
            // comment above must hold for every column listed.
            SQLExecute("ALTER TABLE critmod RENAME n_artencde  TO t_n_artencde;");
            SQLExecute("ALTER TABLE critmod RENAME n_artenalerte  TO t_n_artenalerte;");
            SQLExecute("ALTER TABLE critmod RENAME n_artavecstockmin  TO t_n_artavecstockmin;");
            SQLExecute("ALTER TABLE critmod RENAME updaterecherche  TO t_updaterecherche;");
            // critmod gets the prefixed names t_unite, t_tailleenvente and t_tailleenachat, while
            // modele below gets the same three columns without the prefix. Defaults are passed as
            // SQL literal strings, here 0, 1 and 1.
            SQLCreateColumn("critmod", "t_unite", "integer", "0", true, false);
            SQLCreateColumn("critmod", "t_tailleenvente", "integer", "1", true, false);
            SQLCreateColumn("critmod", "t_tailleenachat", "integer", "1", true, false);

            SQLCreateColumn("modele", "poids", "integer", "0", true, false);
            // volume is an integer array and is the only column here that is created with a null
            // default and with the first flag set to false.
            SQLCreateColumn("modele", "volume", "integer[]", null, false, false);
            SQLCreateColumn("modele", "codedouane", "character varying(20)", "", true, false);
            SQLCreateColumn("modele", "unite", "integer", "0", true, false);
            SQLCreateColumn("modele", "tailleenvente", "integer", "1", true, false);
            SQLCreateColumn("modele", "tailleenachat", "integer", "1", true, false);

            // The same rename, ipsrev to t_ipsrev, runs once per table in this list, critmod
            // included. It is 38 tables in all.
            SQLExecute("ALTER TABLE pays RENAME ipsrev  TO t_ipsrev;");
            SQLExecute("ALTER TABLE categorie1 RENAME ipsrev  TO t_ipsrev;");
            SQLExecute("ALTER TABLE categorie2 RENAME ipsrev  TO t_ipsrev;");
            SQLExecute("ALTER TABLE categorie3 RENAME ipsrev  TO t_ipsrev;");
            SQLExecute("ALTER TABLE categorie4 RENAME ipsrev  TO t_ipsrev;");
            SQLExecute("ALTER TABLE niveau1 RENAME ipsrev  TO t_ipsrev;");
            SQLExecute("ALTER TABLE niveau2 RENAME ipsrev  TO t_ipsrev;");
            SQLExecute("ALTER TABLE niveau3 RENAME ipsrev  TO t_ipsrev;");
            SQLExecute("ALTER TABLE niveau4 RENAME ipsrev  TO t_ipsrev;");
            SQLExecute("ALTER TABLE rayon RENAME ipsrev  TO t_ipsrev;");
            SQLExecute("ALTER TABLE famille RENAME ipsrev  TO t_ipsrev;");
            SQLExecute("ALTER TABLE sous_famille RENAME ipsrev  TO t_ipsrev;");
            SQLExecute("ALTER TABLE marque RENAME ipsrev  TO t_ipsrev;");
            SQLExecute("ALTER TABLE libtaille RENAME ipsrev  TO t_ipsrev;");
            SQLExecute("ALTER TABLE grille_taille RENAME ipsrev  TO t_ipsrev;");
            SQLExecute("ALTER TABLE collection RENAME ipsrev  TO t_ipsrev;");
            SQLExecute("ALTER TABLE modele RENAME ipsrev  TO t_ipsrev;");
            SQLExecute("ALTER TABLE critmod RENAME ipsrev  TO t_ipsrev;");
            SQLExecute("ALTER TABLE article RENAME ipsrev  TO t_ipsrev;");
            SQLExecute("ALTER TABLE magasin RENAME ipsrev  TO t_ipsrev;");
            SQLExecute("ALTER TABLE si_site RENAME ipsrev  TO t_ipsrev;");
            SQLExecute("ALTER TABLE groupetheme RENAME ipsrev  TO t_ipsrev;");
            SQLExecute("ALTER TABLE theme RENAME ipsrev  TO t_ipsrev;");
            SQLExecute("ALTER TABLE membre RENAME ipsrev  TO t_ipsrev;");
            SQLExecute("ALTER TABLE adresses RENAME ipsrev  TO t_ipsrev;");
            SQLExecute("ALTER TABLE si_entcdecli RENAME ipsrev  TO t_ipsrev;");
            SQLExecute("ALTER TABLE si_detcdecli RENAME ipsrev  TO t_ipsrev;");
            SQLExecute("ALTER TABLE si_gamme_prix RENAME ipsrev  TO t_ipsrev;");
            SQLExecute("ALTER TABLE photo RENAME ipsrev  TO t_ipsrev;");
            SQLExecute("ALTER TABLE sequencephoto RENAME ipsrev  TO t_ipsrev;");
            SQLExecute("ALTER TABLE si_transporteur RENAME ipsrev  TO t_ipsrev;");
            SQLExecute("ALTER TABLE si_det_fports RENAME ipsrev  TO t_ipsrev;");
            SQLExecute("ALTER TABLE si_grille_fports RENAME ipsrev  TO t_ipsrev;");
            SQLExecute("ALTER TABLE si_colis RENAME ipsrev  TO t_ipsrev;");
            SQLExecute("ALTER TABLE si_colisdet RENAME ipsrev  TO t_ipsrev;");
            SQLExecute("ALTER TABLE bon RENAME ipsrev  TO t_ipsrev;");
            SQLExecute("ALTER TABLE si_modreg RENAME ipsrev  TO t_ipsrev;");
            SQLExecute("ALTER TABLE si_alias_redirection RENAME ipsrev  TO t_ipsrev;");

            //changement de %10 à %1
            SQLExecute("ALTER TABLE si_gamme_prix  ALTER COLUMN prixmini TYPE numeric(14,4);");
            SQLExecute("ALTER TABLE si_gamme_prix  ALTER COLUMN prixmaxi TYPE numeric(14,4);");

            // The script is run last, so it works on the renamed and retyped columns rather than
            // the old ones.
            ExecuteSQLScript(ConversionTraitment, "V3.Pegase.Critmod_4_0.sql");
        }
    }
}
