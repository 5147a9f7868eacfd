/*
 * List view items that carry a message attachment with its icon index and display name, for two
 * attachment types. The base constructor is called without text, so the item's own Text stays
 * empty and the name is kept in Txt.
 */
using System.Windows.Forms;
using LoadResources;
using RepGestionBase.Utilitaire;
using RepGestionBase.Utilitaire.IMessage;

namespace IMailer
{
	class AttachmentUItem : ListViewItem
	{
		public UMessageAttachment Attachment;
		/// <summary>
		/// Starts at 0 for each new item.
		/// </summary>
		public int Pourcentage = 0;
		private const int ImgSize = 60;
		public string Txt;
		/// <summary>
		/// Defaults to empty until a path is chosen.
		/// </summary>
		public string ChosenPath = "";
		public AttachmentUItem(string Name, int ImgIndex, UMessageAttachment Attachment) : base() 
		{
			this.Attachment = Attachment;
			this.ImageIndex = ImgIndex;
			this.Txt = Name;
		}
	}

	class AttachmentItem : ListViewItem
	{
		public MetierMsgAttachement Attachment;
		private const int ImgSize = 60;
		public string Txt;
		public string ChosenPath = "";
		public AttachmentItem(string Name, int ImgIndex, MetierMsgAttachement Attachment) : base() 
		{
			this.Attachment = Attachment;
			this.ImageIndex = ImgIndex;
			this.Txt = Name;
		}
	}
}
