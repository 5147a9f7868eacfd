/*
 * Copies a ULog's identifiers and status into an XML-serializable object. It then renders them
 * either as an HTML link that embeds the whole snapshot as Base64URL XML, or as a query URL for
 * the journal page.
 */
using System;
using System.Security.Policy;
using System.Text;
using logger;

namespace TemplateObjet.API
{
	public class ULogInfo: SerializableXml<ULogInfo>
	{
		public ULogInfo()
		{

		}
		public ULogInfo(ULog ULog)
		{
			CtxLogId = ULog.CtxLogId;
			CtxID = ULog.CtxID;
			HasErrors = ULog.HasErrors;
			HasWarning = ULog.HasWarning;
			MaxLogLevel = ULog.MaxLogLevel;
			LogName = ULog.Name;
			User = ULog.User;
			DebugMode = ULog.DebugMode;
			NUR = ULog.NUR;
			// Date is set to today's date when the snapshot is taken; it is not read from the log.
			Date = DateTime.Now.Date;
		}
		public string CtxLogId;
		public string CtxID;
		public bool HasErrors;
		public bool HasWarning;
		public LogLevel MaxLogLevel;
		public string LogName;
		public string User;
		public bool DebugMode;
		public DateTime? Date;
		/// <summary>
		/// -1 marks NUR as unset; GetLienURL adds nurid only when NUR is zero or more.
		/// </summary>
		public int NUR = -1;

		public string GetLien()
		{
			var Lien = $"<a href =\"action=plugin(Utilitaires)do(journal|{Base64URLExtension.ToBase64UrlString(Encoding.UTF8.GetBytes(this.ToXml()))})\">Cliquer ici pour visualiser le journal : {LogName}</a> ";
			return Lien;
		}
		public string GetLienURL(bool AllProcess = false)
		{
			var Lien = "/ijournaux";
			string parcel = AllProcess
				? (this.CtxLogId != null ? $"processid={Uri.EscapeDataString(this.CtxLogId)}" : "")
				: (this.CtxID != null ? $"journalid={Uri.EscapeDataString(this.CtxID)}" : "") + (this.Date != null ? $"&dateid={string.Format("{0:0000}-{1:00}-{2:00}", this.Date.Value.Year, this.Date.Value.Month, this.Date.Value.Day)}" : "") + (this.NUR >= 0 ? $"&nurid={this.NUR}" : "");

			// TrimStart removes the leading '&' left when journalid is absent. For example, a null
			// CtxID with a date and NUR 3 gives "?embedded=yes&dateid=yyyy-MM-dd&nurid=3".
			Lien += "?embedded=yes" + (parcel != "" ? "&" + parcel.TrimStart('&') : "");
			return Lien;
		}

	}
	public static class SUlogInfo
	{
		public static ULogInfo GetUlogInfo(this ULog variable)
		{
			return new ULogInfo(variable);
		}
		public static string GetLien(this ULog variable)
		{
			return new ULogInfo(variable).GetLien();
		}

	}

}
