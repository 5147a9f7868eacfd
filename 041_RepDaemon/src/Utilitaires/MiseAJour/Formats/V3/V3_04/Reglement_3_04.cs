/*
 * Overwrites the flag of reglement rows by type_reg, for version 3.0401: 'he' rows and 'ee' rows
 * each receive one fixed value.
 */
using System;
using RepCommon.Constantes;
using RepGestionBase.Replication;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.V3_04
{
    public class Reglement_3_04 : ConversionTable
    {
        protected override string Table
        {
            get { return "reglement"; }
        }

        protected override decimal Version
        {
            get
            {
                return new decimal(3.0401);
            }
        }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // The whole flag is replaced rather than OR'd, so any bit set before is lost. Rows of
            // other types are untouched.
            SQLExecuteNoError("UPDATE reglement SET flag = 26216209 WHERE type_reg = 'he'");
            SQLExecuteNoError("UPDATE reglement SET flag = 1800 WHERE type_reg = 'ee'");
            
            Progress.Done++;
        }
    }
}
