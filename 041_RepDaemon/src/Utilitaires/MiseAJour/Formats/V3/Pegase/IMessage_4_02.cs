/*
 * When the daemon's IsBELLEVIO flag is set, builds a translated announcement, turns its line
 * breaks into HTML breaks and posts it to the announce directory. A failed system send falls back
 * to SendToNoProfil, and a failure there is ignored. The version is 4.02003 (4020030 at scale 6),
 * and the step runs outside a transaction.
 */
using System;
using RepGestionBase;
using TemplateObjet;
using norroZo.IMail;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	/// <summary>
	/// Posts an announcement about the remote maintenance module. It does this only when IsBELLEVIO
	/// is set; otherwise it just marks the step done.
	/// </summary>
	internal class IMessage_4_02 : ConversionTable
	{
		protected override string Table
		{
			get
			{
				return "imessage";
			}
		}
		protected override decimal Version
		{
			get
			{
				return new decimal(4020030, 0, 0, false, 6);
			}
		}
		protected override bool DoTransaction()
		{
			return false;
		}
		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;

			if (this._RepDaemon.IsBELLEVIO)
			{
				// The subject and every paragraph pass through LoadResources.LoadPack.Translate
				// before use.
				MetierMsg msg = new MetierMsg(LoadResources.LoadPack.Translate("IMPORTANT : nouvelles fonctionnalités de télémaintenance"));

				System.Text.StringBuilder message = new System.Text.StringBuilder();
				message.AppendLine(LoadResources.LoadPack.Translate("La version du programme que vous utilisez contient désormais un module de prise de contrôle à distance discret pour faciliter certaines opérations critiques lors d'une télémaintenance."));
				message.AppendLine(LoadResources.LoadPack.Translate("Cette prise de contrôle a été élaborée afin de garantir le maximum de sécurité possible et n'est disponible que pour nos équipes d'experts."));
				message.AppendLine(LoadResources.LoadPack.Translate("Vous serez automatiquement averti par le programme lors de l'utilisation de cette fonction, et l'intégralité de l'échange du technicien avec votre système vous sera envoyée dès sa session terminée."));
				message.AppendLine();
				message.AppendLine(LoadResources.LoadPack.Translate("Par défaut, ce module est activé."));
				message.AppendLine();
				message.AppendLine(LoadResources.LoadPack.Translate("Si vous ne désirez pas exposer votre système à ce type de prise de contrôle, vous disposez d'une option de désactivation qui empêchera quiconque de l'utiliser."));
				message.AppendLine(LoadResources.LoadPack.Translate("Dans ce cas pour réaliser une intervention avec votre accord, vous pourrez l'activer plus tard, et la redésactiver une fois nos sessions finies."));
				message.AppendLine();
				message.AppendLine(LoadResources.LoadPack.Translate("Vous trouverez cette option dans la fenêtre de <polaris href=\"Système|Paramétrages\">Paramétrages</polaris>, onglet 'Paramétrage', ligne 'Options réseau', paramètre 'Autoriser les accès de maintenance à distance'."));
				message.AppendLine();
				// Append, not AppendLine, so the body ends without a trailing break.
				message.Append(LoadResources.LoadPack.Translate("Merci de votre attention."));

				// Only "\r\n" pairs are replaced, which is what AppendLine writes where
				// Environment.NewLine is "\r\n". Each empty AppendLine() therefore becomes a bare
				// <br/>, which gives a blank line between paragraphs.
				msg.MessageBody = message.Replace("\r\n", "<br/>").ToString();
				msg.TargetDirectory = MetierMsg.DirectoryANNOUNCE;
				try
				{
					// Any exception from SystemSend triggers the fallback. Each attempt builds its
					// own ContexteReplicateur from the same progress object, environment and
					// connection.
					msg.SystemSend(new ContexteReplicateur(ConversionTraitment, this._RepDaemon.CreateEnvironment(), this._SqlConnection), TypeInfoSyst.InfoAutome);
				}
				catch
				{
					try
					{
						// Errors here are swallowed, so Progress.Done++ is reached whether or not
						// the message was delivered.
						msg.SendToNoProfil(new ContexteReplicateur(ConversionTraitment, this._RepDaemon.CreateEnvironment(), this._SqlConnection), "16384");
					}
					catch { }
				}
			}
			Progress.Done++;
		}
	}
}
