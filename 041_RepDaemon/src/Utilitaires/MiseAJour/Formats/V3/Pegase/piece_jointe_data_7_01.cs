/*
 * Version 7.1 delayed conversion that walks every distinct no_piece_jointe in piece_jointe_data.
 * For each id it builds an AttachmentHelper and calls RappatriementDepuisBase with the business
 * context, reporting progress as it goes.
 */
using System;
using System.Collections.Generic;
using static RepDaemon.WebService2.CoreAPI.Medias;
using RepGestionBase;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
  internal class piece_jointe_data_7_01 : ConversionTable
  {
    protected override string Table
    {
      get { return "piece_jointe_data"; }
    }

    protected override decimal Version
    {
      get { return (decimal)710 / 100; }
    }

    public override bool DoDelayed()
    {
      // Returns true, unlike the other conversions here that override DoDelayed.
      return true;
    }

    protected override bool DoTransaction()
    {
      return false;
    }

    protected override void CleanUp(ProgressTraitment CleanUpTraitment)
    {
    }

    protected override void Conversion(ProgressTraitment ct, ProgressConversion Progress)
    {
      Progress.Todo = 1;

      var contexteReplicateur = GetContexteMetier(ct);
      // The HashSet drops duplicate ids, so each attachment is processed once and Count gives the
      // progress total.
      var listIds = new HashSet<string>(contexteReplicateur.SqlList<string>("SELECT no_piece_jointe FROM piece_jointe_data"));
      using (var doing = contexteReplicateur.Doing("Conversion pièces-jointes"))
      {
        int i = 0;
        foreach (var id in listIds)
        {
          // i is shown before it is incremented, so the first item reads 0/N and the last N-1/N.
          doing.SetProgress("{0}/{1}", i++, listIds.Count);
          // Convert.ToUInt64 throws on an id that is not a non-negative integer string, which ends
          // Conversion before the remaining ids are handled.
          var attachmentHelper = new AttachmentHelper(_RepDaemon, Convert.ToUInt64(id));
          attachmentHelper.RappatriementDepuisBase(contexteReplicateur);
        }
      }
    }
  }
}
