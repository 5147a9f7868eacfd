using System;
using System.Net;

namespace TemplateObjet.API
{
	public class RestJsonApiArgs
	{
		/// <summary>
		/// Timeout or Null
		/// </summary>
		public int? Timeout;

		/// <summary>
		/// True or false to allow stream read buffering
		/// </summary>
		public bool? AllowReadStreamBuffering;

		/// <summary>
		/// True or false to allow stream write buffering
		/// </summary>
		public bool? AllowWriteStreamBuffering;

		/// <summary>
		/// Output property for transfer info
		/// </summary>
		public RestJsonApiResponseInfo XferInfo;

		/// <summary>
		/// Set the XferInfo prop to a newly allocated transfer info object
		/// </summary>
		/// <returns>The args instance on which this method was called</returns>
		public RestJsonApiArgs WantXferInfo()
		{
			// Returns this so it can be chained while building the args.
			XferInfo = new RestJsonApiResponseInfo();
			return this;
		}

	}

	public class RestJsonApiResponseInfo
	{
		/// <summary>
		/// Response Headers From Server
		/// </summary>
		public WebHeaderCollection Headers;

		/// <summary>
		/// HTTP Response's Content-Type header value
		/// </summary>
		public string ContentType => Headers["Content-Type"];
	}
}
