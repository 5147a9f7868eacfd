/*
 * Runs one embedded script, V10.V10_00.RFS_10_00.sql, for the rfs table as a single unit of
 * progress; its cleanup returns without doing anything.
 */
using System;
using RepGestionSQL;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
   class rfs_10_00 : ConversionTable
    {
       protected override string Table
       {
           get { return "rfs"; }
       }

       protected override decimal Version
       {
           get { return 10.003M; }
       }

       protected override bool DoTransaction()
       {
           // On modifie la récurrence d'un enregistrement déjà créé, pour ce faire on release la transaction
           return false;
       }

       protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
       {
           return;
       }

       protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
       {
           Progress.Todo = 1;

           // The verbatim string keeps the dotted resource path exactly as written, and the
           // conversion's progress object is passed so the script's work is reported there.
           ExecuteSQLScript(ConversionTraitment, @"V10.V10_00.RFS_10_00.sql");
       }

    }
}
