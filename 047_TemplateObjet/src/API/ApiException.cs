/*
 * Exception that carries the HTTP status code and the server's structured error along with its
 * message; the constructor sets both, and they are exposed read-only.
 */
using System;
using System.Net;

namespace TemplateObjet.API
{
	public class ApiException : Exception
	{

		protected HttpStatusCode _HttpResponseCode;
		protected RestApiError _ServerError;

		public HttpStatusCode HttpResponseCode => _HttpResponseCode;
		public RestApiError ServerError => _ServerError;

		public ApiException(HttpStatusCode httpResponseCode, string msg, RestApiError error) : base(msg)
		{
			_HttpResponseCode = httpResponseCode;
			_ServerError = error;
		}
	}
}
