/*
 * Plain data holder for a server error, which can nest another through InnerError.
 */
namespace TemplateObjet.API
{
	public class RestApiError
	{
		public int Error;
		public int[] ErrorCodes;
		public string Module;
		public string StackTrace = "";
		public string Message = "";
		public RestApiError InnerError;
	}
}
