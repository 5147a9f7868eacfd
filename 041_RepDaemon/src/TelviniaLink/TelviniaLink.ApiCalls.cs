/*
 * Wraps each remote endpoint in one blocking call that follows the same sequence. GetCompleteURL
 * builds the address, and any pending shared-key negotiation is finished through Authenticate. An
 * HttpWebRequest is then set up from the shared timeout, user agent and certificate settings, and
 * the current auth header is attached. POST calls write their body with SendRequestBody, and the
 * reply goes to HandleHttpResponse for typed results or to HandleHttpErrors for calls that return
 * nothing. Init must run first, and without credentials the requests go out with no auth header.
 */
using logger;
using Newtonsoft.Json;
using RepDaemon.TelviniaLink.Models;
using System;
using System.Net;
using System.Threading;

namespace RepDaemon.TelviniaLink
{
	public partial class TelviniaLink : IDisposable
	{
		/// <summary>
		/// Informations en cache sur le moyen d'authentification auprès du serveur
		/// </summary>
		/// <returns>Information de connexion</returns>
		public Models.ProfileResponse GetCurrentAuthInfo(CancellationToken ct = default(CancellationToken))
		{
			// Créer la query
			string _url = GetCompleteURL("auth");

			// The using scope logs the call with its URL. The token ct is only handed to
			// Authenticate, where it can cancel the wait for the negotiation lock but not the HTTP
			// exchange itself.
			using (ULog.ThreadLog.Do("Appel API GET {0}", _url))
			{
				// Faire la négo si nécessaire
				if (this._AuthRequestInfo != null)
				{
					// Authenticate checks the pending state again under its lock, so when several
					// threads arrive together only the first runs the negotiation and the others
					// return at once. If the negotiation throws, the pending state is kept and the
					// next call tries again.
					this.Authenticate(ct);
				}

				// Créer la requête
				HttpWebRequest request = WebRequest.CreateHttp(_url);
				request.Method = "GET";
				request.KeepAlive = true;
				// _DefaultTimeout is in milliseconds, 600000 unless SetTimeout changed it. It
				// bounds both the wait for the response and each read or write on the stream.
				request.Timeout = this._DefaultTimeout;
				request.ReadWriteTimeout = this._DefaultTimeout;
				// Zero means the request does not wait for an interim 100 Continue reply before
				// going on.
				request.ContinueTimeout = 0;
				request.UserAgent = this._UserAgent;
				request.Accept = "application/json";
				// Without redirects, a 3xx reply is returned as it is, and since it is not 200,
				// HandleHttpErrors turns it into an ApiException.
				request.AllowAutoRedirect = false;
				// Setup leaves this flag false, so no callback is set and the platform's default
				// certificate check applies. When the flag is true, CustomCertificateValidation
				// accepts only the negotiation paths or the pinned thumbprint.
				if (this._CustomCertValidation) request.ServerCertificateValidationCallback = CustomCertificateValidation;

				// Reading the field once keeps the null check and the header values on the same
				// object, even if Authenticate replaces _AuthInfo on another thread.
				var authInfo = this._AuthInfo;
				if (authInfo != null)
				{
					// The header is one of four kinds: X-API-Auth for plain keys, X-API-Key after
					// negotiation, X-API-Token for session tokens, or X-Comments when only a
					// certificate pin was set.
					request.Headers.Add(authInfo.Header, authInfo.Value);
				}

				// Réponse
				try
				{
					using (var httpResponse = request.GetResponse() as HttpWebResponse)
					{
						// HandleHttpResponse throws ApiException for any status other than 200;
						// otherwise it deserializes the JSON body into a ProfileResponse.
						return HandleHttpResponse<Models.ProfileResponse>(httpResponse);
					}
				}
				catch (WebException ex)
				{
					// ex.Response is set only when the server answered, and HandleHttpErrors then
					// throws an ApiException built from the body. For timeouts or connection
					// failures it is null, HandleHttpErrors returns, and throw rethrows the
					// original WebException.
					HandleHttpErrors(ex.Response as HttpWebResponse);
					throw;
				}
			}
		}

		public void AuthAutoLogin(string body, CancellationToken ct = default(CancellationToken))
		{
			// Créer la query
			string _url = GetCompleteURL("auth/autologin");

			// SendRequestBody sends a string body as text/plain in UTF-8 rather than as JSON, and
			// a null body sends no content.
			using (ULog.ThreadLog.Do("Appel API POST {0}", _url))
			{
				// Faire la négo si nécessaire
				if (this._AuthRequestInfo != null)
				{
					this.Authenticate(ct);
				}

				// Créer la requête
				HttpWebRequest request = WebRequest.CreateHttp(_url);
				request.Method = "POST";
				request.KeepAlive = true;
				request.Timeout = this._DefaultTimeout;
				request.ReadWriteTimeout = this._DefaultTimeout;
				request.ContinueTimeout = 0;
				request.UserAgent = this._UserAgent;
				request.Accept = "application/json";
				request.AllowAutoRedirect = false;
				if (this._CustomCertValidation) request.ServerCertificateValidationCallback = CustomCertificateValidation;

				var authInfo = this._AuthInfo;
				if (authInfo != null)
				{
					request.Headers.Add(authInfo.Header, authInfo.Value);
				}

				// Envoyer les données
				request.ServicePoint.Expect100Continue = false; // sinon ça plante à chaque req, mais ralentit un peu
				ULog.ThreadLog.DoStep("Envoi");
				// Writing the body opens the request stream before GetResponse runs. A network
				// error raised while sending is therefore thrown here, outside the try below, and
				// reaches the caller as a plain WebException.
				SendRequestBody(request, body);

				// Réponse
				ULog.ThreadLog.DoStep("Réception");
				try
				{
					using (var httpResponse = request.GetResponse() as HttpWebResponse)
					{
						// The reply body is never read. A 200 ends the call with nothing returned;
						// any other status, including 201 or 204, raises ApiException.
						HandleHttpErrors(httpResponse);
					}
					return;
				}
				catch (WebException ex)
				{
					HandleHttpErrors(ex.Response as HttpWebResponse);
					throw;
				}
			}
		}

		public void SignCert(string role, string uid, CancellationToken ct = default(CancellationToken))
		{
			// Créer la query
			string _url = GetCompleteURL($"auth/server/{Uri.EscapeUriString(role)}/{Uri.EscapeUriString(uid)}");

			// role and uid go through Uri.EscapeUriString before entering the path; for example,
			// role "ep" and uid "a b" give auth/server/ep/a%20b. The call only checks that the
			// status is 200.
			using (ULog.ThreadLog.Do("Appel API GET {0}", _url))
			{
				// Faire la négo si nécessaire
				if (this._AuthRequestInfo != null)
				{
					this.Authenticate(ct);
				}

				// Créer la requête
				HttpWebRequest request = WebRequest.CreateHttp(_url);
				request.Method = "GET";
				request.KeepAlive = true;
				request.Timeout = this._DefaultTimeout;
				request.ReadWriteTimeout = this._DefaultTimeout;
				request.ContinueTimeout = 0;
				request.UserAgent = this._UserAgent;
				request.Accept = "application/json";
				request.AllowAutoRedirect = false;
				if (this._CustomCertValidation) request.ServerCertificateValidationCallback = CustomCertificateValidation;

				var authInfo = this._AuthInfo;
				if (authInfo != null)
				{
					request.Headers.Add(authInfo.Header, authInfo.Value);
				}

				// Réponse
				try
				{
					using (var httpResponse = request.GetResponse() as HttpWebResponse)
					{
						HandleHttpErrors(httpResponse);
					}
					return;
				}
				catch (WebException ex)
				{
					HandleHttpErrors(ex.Response as HttpWebResponse);
					throw;
				}
			}
		}

		public DynDnsIp DynDnsResolveMyIp(CancellationToken ct = default(CancellationToken))
		{
			// Créer la query
			string _url = GetCompleteURL("service/dyndns/myip");

			// The JSON reply is deserialized into a DynDnsIp; there are no query arguments and no
			// body.
			using (ULog.ThreadLog.Do("Appel API GET {0}", _url))
			{
				// Faire la négo si nécessaire
				if (this._AuthRequestInfo != null)
				{
					this.Authenticate(ct);
				}

				// Créer la requête
				HttpWebRequest request = WebRequest.CreateHttp(_url);
				request.Method = "GET";
				request.KeepAlive = true;
				request.Timeout = this._DefaultTimeout;
				request.ReadWriteTimeout = this._DefaultTimeout;
				request.ContinueTimeout = 0;
				request.UserAgent = this._UserAgent;
				request.Accept = "application/json";
				request.AllowAutoRedirect = false;
				if (this._CustomCertValidation) request.ServerCertificateValidationCallback = CustomCertificateValidation;

				var authInfo = this._AuthInfo;
				if (authInfo != null)
				{
					request.Headers.Add(authInfo.Header, authInfo.Value);
				}

				// Réponse
				try
				{
					using (var httpResponse = request.GetResponse() as HttpWebResponse)
					{
						return HandleHttpResponse<DynDnsIp>(httpResponse);
					}
				}
				catch (WebException ex)
				{
					HandleHttpErrors(ex.Response as HttpWebResponse);
					throw;
				}
			}
		}

		public AcmeResponse AcmeGetInfo(CancellationToken ct = default(CancellationToken))
		{
			// Créer la query
			string _url = GetCompleteURL("service/dyndns/acme");

			// This GET and the POST in AcmeSetDns01Validation share the service/dyndns/acme
			// address. Only the method and the presence of a body tell the two operations apart.
			using (ULog.ThreadLog.Do("Appel API GET {0}", _url))
			{
				// Faire la négo si nécessaire
				if (this._AuthRequestInfo != null)
				{
					this.Authenticate(ct);
				}

				// Créer la requête
				HttpWebRequest request = WebRequest.CreateHttp(_url);
				request.Method = "GET";
				request.KeepAlive = true;
				request.Timeout = this._DefaultTimeout;
				request.ReadWriteTimeout = this._DefaultTimeout;
				request.ContinueTimeout = 0;
				request.UserAgent = this._UserAgent;
				request.Accept = "application/json";
				request.AllowAutoRedirect = false;
				if (this._CustomCertValidation) request.ServerCertificateValidationCallback = CustomCertificateValidation;

				var authInfo = this._AuthInfo;
				if (authInfo != null)
				{
					request.Headers.Add(authInfo.Header, authInfo.Value);
				}

				// Réponse
				try
				{
					using (var httpResponse = request.GetResponse() as HttpWebResponse)
					{
						return HandleHttpResponse<AcmeResponse>(httpResponse);
					}
				}
				catch (WebException ex)
				{
					HandleHttpErrors(ex.Response as HttpWebResponse);
					throw;
				}
			}
		}

		public void AcmeSetDns01Validation(AcmeChallengeRequest body, CancellationToken ct = default(CancellationToken))
		{
			// Créer la query
			string _url = GetCompleteURL("service/dyndns/acme");

			using (ULog.ThreadLog.Do("Appel API POST {0}", _url))
			{
				// Faire la négo si nécessaire
				if (this._AuthRequestInfo != null)
				{
					this.Authenticate(ct);
				}

				// Créer la requête
				HttpWebRequest request = WebRequest.CreateHttp(_url);
				request.Method = "POST";
				request.KeepAlive = true;
				request.Timeout = this._DefaultTimeout;
				request.ReadWriteTimeout = this._DefaultTimeout;
				request.ContinueTimeout = 0;
				request.UserAgent = this._UserAgent;
				request.Accept = "application/json";
				request.AllowAutoRedirect = false;
				if (this._CustomCertValidation) request.ServerCertificateValidationCallback = CustomCertificateValidation;

				var authInfo = this._AuthInfo;
				if (authInfo != null)
				{
					request.Headers.Add(authInfo.Header, authInfo.Value);
				}

				// Envoyer les données
				request.ServicePoint.Expect100Continue = false; // sinon ça plante à chaque req, mais ralentit un peu
				ULog.ThreadLog.DoStep("Envoi");
				// AcmeChallengeRequest is not a primitive, so SendRequestBody serializes it as
				// JSON without a byte order mark, under application/json; charset=utf-8.
				SendRequestBody(request, body);

				// Réponse
				ULog.ThreadLog.DoStep("Réception");
				try
				{
					using (var httpResponse = request.GetResponse() as HttpWebResponse)
					{
						// As in AuthAutoLogin, success is a bare 200 and the body is discarded.
						HandleHttpErrors(httpResponse);
					}
					return;
				}
				catch (WebException ex)
				{
					HandleHttpErrors(ex.Response as HttpWebResponse);
					throw;
				}
			}
		}

		public DynDnsInfo DynDnsGetInfo(CancellationToken ct = default(CancellationToken))
		{
			// Créer la query
			string _url = GetCompleteURL("service/dyndns/infos");

			// The JSON reply is deserialized into a DynDnsInfo.
			using (ULog.ThreadLog.Do("Appel API GET {0}", _url))
			{
				// Faire la négo si nécessaire
				if (this._AuthRequestInfo != null)
				{
					this.Authenticate(ct);
				}

				// Créer la requête
				HttpWebRequest request = WebRequest.CreateHttp(_url);
				request.Method = "GET";
				request.KeepAlive = true;
				request.Timeout = this._DefaultTimeout;
				request.ReadWriteTimeout = this._DefaultTimeout;
				request.ContinueTimeout = 0;
				request.UserAgent = this._UserAgent;
				request.Accept = "application/json";
				request.AllowAutoRedirect = false;
				if (this._CustomCertValidation) request.ServerCertificateValidationCallback = CustomCertificateValidation;

				var authInfo = this._AuthInfo;
				if (authInfo != null)
				{
					request.Headers.Add(authInfo.Header, authInfo.Value);
				}

				// Réponse
				try
				{
					using (var httpResponse = request.GetResponse() as HttpWebResponse)
					{
						return HandleHttpResponse<DynDnsInfo>(httpResponse);
					}
				}
				catch (WebException ex)
				{
					HandleHttpErrors(ex.Response as HttpWebResponse);
					throw;
				}
			}
		}

		public DynDnsUpdate DynDnsPublishIP(DynDnsUpdate body, CancellationToken ct = default(CancellationToken))
		{
			// Créer la query
			string _url = GetCompleteURL("service/dyndns");

			using (ULog.ThreadLog.Do("Appel API POST {0}", _url))
			{
				// Faire la négo si nécessaire
				if (this._AuthRequestInfo != null)
				{
					this.Authenticate(ct);
				}

				// Créer la requête
				HttpWebRequest request = WebRequest.CreateHttp(_url);
				request.Method = "POST";
				request.KeepAlive = true;
				request.Timeout = this._DefaultTimeout;
				request.ReadWriteTimeout = this._DefaultTimeout;
				request.ContinueTimeout = 0;
				request.UserAgent = this._UserAgent;
				request.Accept = "application/json";
				request.AllowAutoRedirect = false;
				if (this._CustomCertValidation) request.ServerCertificateValidationCallback = CustomCertificateValidation;

				var authInfo = this._AuthInfo;
				if (authInfo != null)
				{
					request.Headers.Add(authInfo.Header, authInfo.Value);
				}

				// Envoyer les données
				request.ServicePoint.Expect100Continue = false; // sinon ça plante à chaque req, mais ralentit un peu
				ULog.ThreadLog.DoStep("Envoi");
				// The update is serialized with the shared serializer set in Init, which writes
				// dates in ISO format and includes default-valued members. Unset fields are
				// therefore sent with their default values rather than left out.
				SendRequestBody(request, body);

				// Réponse
				ULog.ThreadLog.DoStep("Réception");
				try
				{
					using (var httpResponse = request.GetResponse() as HttpWebResponse)
					{
						// The server's reply is read into a new DynDnsUpdate instance; the object
						// passed in is not changed.
						return HandleHttpResponse<DynDnsUpdate>(httpResponse);
					}
				}
				catch (WebException ex)
				{
					HandleHttpErrors(ex.Response as HttpWebResponse);
					throw;
				}
			}
		}

		public MetricsDataResponse SendMetrics(MetricsDataRequest body, string forDate = null, CancellationToken ct = default(CancellationToken))
		{
			// Créer la query
			string _url = GetCompleteURL("service/metrics", new QueryArg { Name = "forDate", Value = forDate });

			// GetCompleteURL skips a null forDate. A non-null forDate passes through
			// GetValueString unchanged and is then escaped with Uri.EscapeDataString.
			using (ULog.ThreadLog.Do("Appel API POST {0}", _url))
			{
				// Faire la négo si nécessaire
				if (this._AuthRequestInfo != null)
				{
					this.Authenticate(ct);
				}

				// Créer la requête
				HttpWebRequest request = WebRequest.CreateHttp(_url);
				request.Method = "POST";
				request.KeepAlive = true;
				request.Timeout = this._DefaultTimeout;
				request.ReadWriteTimeout = this._DefaultTimeout;
				request.ContinueTimeout = 0;
				request.UserAgent = this._UserAgent;
				request.Accept = "application/json";
				request.AllowAutoRedirect = false;
				if (this._CustomCertValidation) request.ServerCertificateValidationCallback = CustomCertificateValidation;

				var authInfo = this._AuthInfo;
				if (authInfo != null)
				{
					request.Headers.Add(authInfo.Header, authInfo.Value);
				}

				// Envoyer les données
				request.ServicePoint.Expect100Continue = false; // sinon ça plante à chaque req, mais ralentit un peu
				ULog.ThreadLog.DoStep("Envoi");
				SendRequestBody(request, body);

				// Réponse
				ULog.ThreadLog.DoStep("Réception");
				try
				{
					using (var httpResponse = request.GetResponse() as HttpWebResponse)
					{
						return HandleHttpResponse<MetricsDataResponse>(httpResponse);
					}
				}
				catch (WebException ex)
				{
					HandleHttpErrors(ex.Response as HttpWebResponse);
					throw;
				}
			}
		}

		public ServiceGetParamResponse GetCurrentServiceParameters(bool autoConfOnly = false, CancellationToken ct = default(CancellationToken))
		{
			// Créer la query
			string _url = GetCompleteURL("service/params", new QueryArg { Name = "autoConfOnly", Value = autoConfOnly });

			// autoConfOnly is a primitive, so GetValueString renders it with Convert.ToString;
			// false becomes autoConfOnly=False. A bool is never null, so the argument is always
			// present.
			using (ULog.ThreadLog.Do("Appel API GET {0}", _url))
			{
				// Faire la négo si nécessaire
				if (this._AuthRequestInfo != null)
				{
					this.Authenticate(ct);
				}

				// Créer la requête
				HttpWebRequest request = WebRequest.CreateHttp(_url);
				request.Method = "GET";
				request.KeepAlive = true;
				request.Timeout = this._DefaultTimeout;
				request.ReadWriteTimeout = this._DefaultTimeout;
				request.ContinueTimeout = 0;
				request.UserAgent = this._UserAgent;
				request.Accept = "application/json";
				request.AllowAutoRedirect = false;
				if (this._CustomCertValidation) request.ServerCertificateValidationCallback = CustomCertificateValidation;

				var authInfo = this._AuthInfo;
				if (authInfo != null)
				{
					request.Headers.Add(authInfo.Header, authInfo.Value);
				}

				// Réponse
				try
				{
					using (var httpResponse = request.GetResponse() as HttpWebResponse)
					{
						return HandleHttpResponse<ServiceGetParamResponse>(httpResponse);
					}
				}
				catch (WebException ex)
				{
					HandleHttpErrors(ex.Response as HttpWebResponse);
					throw;
				}
			}
		}

		public ProductParamsResponse PostCurrentServiceParameters(ProductParamsRequest body, CancellationToken ct = default(CancellationToken))
		{
			// Créer la query
			string _url = GetCompleteURL("service/params");

			// This call uses the same address as GetCurrentServiceParameters, but as a POST with
			// no query argument. The request is sent as JSON, and the reply is read as
			// ProductParamsResponse, a different type from the GET's ServiceGetParamResponse.
			using (ULog.ThreadLog.Do("Appel API POST {0}", _url))
			{
				// Faire la négo si nécessaire
				if (this._AuthRequestInfo != null)
				{
					this.Authenticate(ct);
				}

				// Créer la requête
				HttpWebRequest request = WebRequest.CreateHttp(_url);
				request.Method = "POST";
				request.KeepAlive = true;
				request.Timeout = this._DefaultTimeout;
				request.ReadWriteTimeout = this._DefaultTimeout;
				request.ContinueTimeout = 0;
				request.UserAgent = this._UserAgent;
				request.Accept = "application/json";
				request.AllowAutoRedirect = false;
				if (this._CustomCertValidation) request.ServerCertificateValidationCallback = CustomCertificateValidation;

				var authInfo = this._AuthInfo;
				if (authInfo != null)
				{
					request.Headers.Add(authInfo.Header, authInfo.Value);
				}

				// Envoyer les données
				request.ServicePoint.Expect100Continue = false; // sinon ça plante à chaque req, mais ralentit un peu
				ULog.ThreadLog.DoStep("Envoi");
				SendRequestBody(request, body);

				// Réponse
				ULog.ThreadLog.DoStep("Réception");
				try
				{
					using (var httpResponse = request.GetResponse() as HttpWebResponse)
					{
						return HandleHttpResponse<ProductParamsResponse>(httpResponse);
					}
				}
				catch (WebException ex)
				{
					HandleHttpErrors(ex.Response as HttpWebResponse);
					throw;
				}
			}
		}

		public Service GetCurrentServiceInfo(CancellationToken ct = default(CancellationToken))
		{
			// Créer la query
			string _url = GetCompleteURL("service");

			using (ULog.ThreadLog.Do("Appel API GET {0}", _url))
			{
				// Faire la négo si nécessaire
				if (this._AuthRequestInfo != null)
				{
					this.Authenticate(ct);
				}

				// Créer la requête
				HttpWebRequest request = WebRequest.CreateHttp(_url);
				request.Method = "GET";
				request.KeepAlive = true;
				request.Timeout = this._DefaultTimeout;
				request.ReadWriteTimeout = this._DefaultTimeout;
				request.ContinueTimeout = 0;
				request.UserAgent = this._UserAgent;
				request.Accept = "application/json";
				request.AllowAutoRedirect = false;
				if (this._CustomCertValidation) request.ServerCertificateValidationCallback = CustomCertificateValidation;

				var authInfo = this._AuthInfo;
				if (authInfo != null)
				{
					request.Headers.Add(authInfo.Header, authInfo.Value);
				}

				// Réponse
				try
				{
					using (var httpResponse = request.GetResponse() as HttpWebResponse)
					{
						return HandleHttpResponse<Service>(httpResponse);
					}
				}
				catch (WebException ex)
				{
					HandleHttpErrors(ex.Response as HttpWebResponse);
					throw;
				}
			}
		}
	}
}
