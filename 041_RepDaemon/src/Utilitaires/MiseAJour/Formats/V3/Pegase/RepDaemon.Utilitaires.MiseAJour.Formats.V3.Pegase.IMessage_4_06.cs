/*
 * Conversion step tied to version 4.060002 of the imessage table. When the daemon's IsTLR is set,
 * it posts one announcement to the ANNOUNCE directory describing the new automatic update system.
 * It runs without a transaction and reports its single unit of work as done whether or not a
 * message was sent.
 */
using System;
using System.Text;
using LoadResources;
using RepCommon.Constantes;
using RepGestionBase;
using Npgsql;
using TemplateObjet;
using TemplateObjet.API;
using norroZo.IMail;
using RepGestionBase.Replication;
using norroZo.IMail;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	class IMessage_4_06 : ConversionTable
	{
		protected override string Table { get { return "imessage"; } }
		protected override decimal Version { get { return 4.060002m; } }
		protected override bool DoTransaction() { return false; }
		protected override void Conversion(ProgressTraitment ConversionTraitment, ConversionTable.ProgressConversion Progress)
		{
			Progress.Todo = 1;
			if(_RepDaemon.IsTLR)
			{
				MetierMsg mess = new MetierMsg(LoadPack.Translate("IMPORTANT : nouveau système de mise à jour"));
				StringBuilder boing = new StringBuilder();
				boing.AppendLine(LoadPack.Translate("La fonction de mise à jour a été améliorée, dorénavant le système recherche et télécharge automatiquement les mises à jour."));
				boing.AppendLine(LoadPack.Translate("Vous serez ensuite avertis de leur disponibilité lors de la connexion à votre service de réplication, où vous pourrez programmer leur installation."));
				boing.AppendLine(LoadPack.Translate("Par conséquent la tâche de mise à jour ainsi que l'entrée de menu 'Chercher les mises à jour' ont été supprimées."));
				boing.AppendLine(LoadPack.Translate("Vous pouvez toujours vérifier la présence de mises à jour manuellement à partir de la fenêtre <polaris href=\"%3F|A propos...\">A Propos</polaris>."));
				boing.Append(LoadPack.Translate("Merci de votre attention."));
				// The lines are joined by replacing the newlines that AppendLine added with <br/>,
				// which only matches where AppendLine emits "\r\n".
				mess.MessageBody = boing.Replace("\r\n", "<br/>").ToString();
				mess.TargetDirectory = "ANNOUNCE"; //annonces
				try
				{
					// If the system send throws, the message is sent to the fixed profile list
					// instead. An exception from that second send leaves the conversion.
					mess.SystemSend(new ContexteReplicateur(ConversionTraitment, _RepDaemon.CreateEnvironment(), _SqlConnection), default(norroZo.IMail.TypeInfoSyst));
				}
				catch
				{
					mess.SendToNoProfil(new ContexteReplicateur(ConversionTraitment, _RepDaemon.CreateEnvironment(), _SqlConnection), new string[] {"16384"});
				}
			}
			Progress.Done += 1;
		}
	}
}
