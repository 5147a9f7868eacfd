/*
 * At version 4.0810, removes three triggers, on thememodele, critmod and modele, together with the
 * function each one calls.
 */
using System;
using TemplateObjet;
using RepGestionBase;
using RepCommon;
using RepCommon.Constantes;
using RepGestionSQL;
using RepGestionBase.Replication;
using IOLicence;


namespace RepDaemon.Utilitaires.MiseAJour.Formats.V4.V4_06
{
    /// <summary>
    /// Mise à jour de si_site.
    /// </summary>
    public class si_site_4_081 : ConversionTable
    {

        protected override string Table
        {
            get
            {
                return "si_site";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 4.0810M;
            }
        }

        /// <summary>
        /// Conversion des tables.
        /// </summary>
        /// <param name="ConversionTraitment"></param>
        /// <param name="Progress"></param>
        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            
            // Each trigger is dropped before its function, because PostgreSQL refuses to drop a
            // function still used by a trigger unless CASCADE is given; no statement uses IF
            // EXISTS, so a missing trigger or function makes that statement fail.
            SQLExecute("DROP TRIGGER isichgthememodele ON thememodele");
            SQLExecute("DROP FUNCTION isichgthememodele()");
            SQLExecute("DROP TRIGGER isichgcritmod ON critmod");
            SQLExecute("DROP FUNCTION isichgcritmod()");
            SQLExecute("DROP TRIGGER isichgmodele ON modele");
            SQLExecute("DROP FUNCTION isichgmodele()");

            Progress.Done++;
        }


    }
}
