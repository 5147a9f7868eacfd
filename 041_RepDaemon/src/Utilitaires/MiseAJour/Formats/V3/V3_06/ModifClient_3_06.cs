/*
 * Upgrades modifclient to version 3.0601. It adds a t_lastmaj timestamp with default now() to
 * familleclient, adresses, membre, carte and photo. It then drops the pmaj triggers on those
 * tables and on codecarte and code, and finally runs script V3.V3_06.ModifiClient_3_06.sql.
 */
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.V3_06
{
    class ModifClient_3_06 : ConversionTable
    {
        protected override string Table
        {
            get { return "modifclient"; }
        }

        protected override decimal Version
        {
            get
            {
                return new decimal(3.0601);
            }
        }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            // Calcul la progression
            Progress.Todo = 1;
            SQLCreateColumn("familleclient", "t_lastmaj", "timestamp without time zone", "now()", true, true);
            SQLCreateColumn("adresses", "t_lastmaj", "timestamp without time zone", "now()", true, true);
            SQLCreateColumn("membre", "t_lastmaj", "timestamp without time zone", "now()", true, true);
            SQLCreateColumn("carte", "t_lastmaj", "timestamp without time zone", "now()", true, true);
            SQLCreateColumn("photo", "t_lastmaj", "timestamp without time zone", "now()", true, true);

            // A plain DROP TRIGGER without IF EXISTS raises a PostgreSQL error when the trigger is
            // absent, as on a second run; these drops go through SQLExecuteNoError. They come
            // before the script, so it runs with the old triggers gone.
            SQLExecuteNoError("DROP TRIGGER pmajfamilleclient ON familleclient;");
            SQLExecuteNoError("DROP TRIGGER pmajadresses ON adresses;");
            SQLExecuteNoError("DROP TRIGGER pmajmembre ON membre;");
            SQLExecuteNoError("DROP TRIGGER pmajcarte ON carte;");
            SQLExecuteNoError("DROP TRIGGER pmajcodecarte ON codecarte;");
            SQLExecuteNoError("DROP TRIGGER pmajcode ON code;");
            SQLExecuteNoError("DROP TRIGGER pmajphoto ON photo;");
            
            ExecuteSQLScript(ConversionTraitment, "V3.V3_06.ModifiClient_3_06.sql");

            Progress.Done++;
        }
    }
}
