/*
 * Creates the two store-group tables for version 2.02. groupe_magasins holds the groups, and
 * magasin_groupe links a store to a group, one row per link.
 */
using System;
using RepCommon;
using RepDaemon.Utilitaires.MiseAJour.Formats;
using RepClient;
using RepGestionBase;

using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
	class GroupeMagasins_2_02 : ConversionTable
	{
		protected override string Table { get { return "groupe_magasins"; } }
		protected override decimal Version { get { return (decimal)2.020000; } }

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;

            // Because libelle is UNIQUE, two groups cannot share a label; quarantaine defaults to
            // 0.
            SQLExecute("CREATE TABLE groupe_magasins (" +
                "	no_groupe_magasins bigint NOT NULL," +
                "	libelle character varying(50) NOT NULL UNIQUE," +
                "	quarantaine integer NOT NULL DEFAULT 0," +
                "	CONSTRAINT groupe_magasins_pk PRIMARY KEY (no_groupe_magasins)" +
                ")");

            // This table is created second because its foreign key references groupe_magasins.
            // Both keys cascade, so deleting a group or a store removes its link rows, and
            // changing either key updates them.
            SQLExecute("CREATE TABLE magasin_groupe ( "+
                "	no_magasin_groupe bigint NOT NULL, " +
                "	no_magasin bigint NOT NULL,"+
                "	no_groupe_magasins bigint NOT NULL,"+
                "   CONSTRAINT magasin_groupe_pk PRIMARY KEY (no_magasin_groupe),"+
                "   CONSTRAINT magasin_groupe_groupemags_fk FOREIGN KEY (no_groupe_magasins)"+
                "       REFERENCES groupe_magasins (no_groupe_magasins) MATCH SIMPLE"+
                "       ON UPDATE CASCADE ON DELETE CASCADE,"+
                "   CONSTRAINT magasin_groupe_magasin_fk FOREIGN KEY (no_magasin)"+
                "      REFERENCES magasin (no_magasin) MATCH SIMPLE"+
                "      ON UPDATE CASCADE ON DELETE CASCADE"+
                ")");


			Progress.Done++;
		}
	}
}
