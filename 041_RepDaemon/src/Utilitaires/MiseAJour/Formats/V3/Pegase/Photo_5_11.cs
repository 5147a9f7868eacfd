/*
 * Delayed step at version 5.10100 that removes the photo and sequencephoto rows reached through
 * membre.no_sequencephoto, then drops that column. It first reads each member's sequence number
 * and the photo numbers joined to it. It then sends mass deletes for photos to the replicator in
 * batches, drops the membre foreign key, and sends the sequencephoto deletes the same way. Finally
 * it drops the column with cascade. No transaction is requested.
 */
using RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase;
using RepGestionBase.Replication;
using RepGestionSQL;
using System;
using System.Collections.Generic;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	/// <summary>
	/// Description résumée de Table.
	/// </summary>
	internal class Photo_5_11 : ConversionTable
	{
		#region Constructeurs

		public Photo_5_11()
			: base()
		{
		}
		#endregion




		#region Metadata

		protected override string Table
		{
			get { return "dif.Photo"; }
		}

		protected override decimal Version
		{
			get
			{
				return new decimal(510100, 0, 0, false, 5);
			}
		}

		protected override bool DoTransaction()
		{
			return false;
		}

		public override bool DoDelayed()
		{
			return true;
		}

		#endregion

		#region Conversion

		protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			// Filled by the reader below: sequences gets one entry per row, and photos gets one
			// per non-null no_photo.
			List<long> sequences = new List<long>();
			List<long> photos = new List<long>();

			Progress.Todo = 1;
			RepGestionBase.ContexteMetier cm = GetContexteMetier(ConversionTraitment);

			// The FULL JOIN keeps members whose sequence has no listesequencephoto row, giving a
			// null no_photo, and the WHERE drops rows without a member sequence. A sequence joined
			// to three photos yields three rows, so its number is added three times.
			cm.SQLReader(
			@"SELECT m.no_sequencephoto, no_photo FROM membre AS m FULL JOIN listesequencephoto USING(no_sequencephoto) WHERE m.no_sequencephoto is not null", delegate (SQLReaderResult data)
			{
				sequences.Add(data.DataReader.GetInt64(0));
				if (!data.DataReader.IsDBNull(1))
					photos.Add(data.DataReader.GetInt64(1));
			});

			List<string> listePhoto = new List<string>();
			foreach (long no_photo in photos)
			{
				listePhoto.Add(no_photo.ToString());
				// Sends only once the list passes 10, so full photo batches hold 11 numbers; 25
				// photos go out as 11, 11 and a final 3.
				if (listePhoto.Count > 10)
				{
					Instructions instruction = new Instructions();
					instruction.Add(new InstructionDeleteMasse("photo", listePhoto));
					cm.SendToReplicateur(instruction, RepCommon.Constantes.RepPriorities.Bloquante, RepCommon.Constantes.JobTypes.LibrePublication, null, false);
					listePhoto = new List<string>();
					// Pauses one second after each full batch; the final partial send below has no
					// pause.
					System.Threading.Thread.Sleep(1000);
				}
			}

			if (listePhoto.Count > 0)
			{
				Instructions instruction = new Instructions();
				instruction.Add(new InstructionDeleteMasse("photo", listePhoto));
				cm.SendToReplicateur(instruction, RepCommon.Constantes.RepPriorities.Bloquante, RepCommon.Constantes.JobTypes.LibrePublication, null, false);
				listePhoto = new List<string>();
			}

			// Dropped before the sequencephoto deletes are sent, so membre's reference no longer
			// constrains those rows.
			SQLExecuteNoError("ALTER TABLE membre DROP CONSTRAINT membre_no_sequencephoto_fkey;");

			List<string> listeSequence = new List<string>();
			foreach (long no_sequence in sequences)
			{
				listeSequence.Add(no_sequence.ToString());
				// The list must pass 1000 before sending, so full sequence batches hold 1001
				// numbers.
				if (listeSequence.Count > 1000)
				{
					Instructions instruction = new Instructions();
					instruction.Add(new InstructionDeleteMasse("sequencephoto", listeSequence));
					cm.SendToReplicateur(instruction, RepCommon.Constantes.RepPriorities.Bloquante, RepCommon.Constantes.JobTypes.LibrePublication, null, false);
					listeSequence = new List<string>();
					System.Threading.Thread.Sleep(1000);
				}
			}

			if (listeSequence.Count > 0)
			{
				Instructions instruction = new Instructions();
				instruction.Add(new InstructionDeleteMasse("sequencephoto", listeSequence));
				cm.SendToReplicateur(instruction, RepCommon.Constantes.RepPriorities.Bloquante, RepCommon.Constantes.JobTypes.LibrePublication, null, false);
				listeSequence = new List<string>();
			}

			// Runs after both delete passes have been sent; CASCADE also drops objects that depend
			// on the column.
			SQLExecuteNoError("ALTER TABLE membre DROP COLUMN no_sequencephoto cascade;");
		}

		#endregion
	}
}
