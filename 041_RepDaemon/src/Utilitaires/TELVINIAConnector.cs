/*
 * Uploads product parameters as JSON to a remote HTTP service, using a bearer credential built
 * from the licence. SetAuth must run with a licence first; until then every send returns without
 * doing anything. SendParams collects the YAML-stored daemon parameters with their current values,
 * PostJson serialises them with Newtonsoft.Json, and Post uploads either synchronously or through
 * a thread-pool work item. One shared instance is exposed through App.
 */
using EmbeddedHttpServer;
using EmbeddedHttpServer.Core;
using IOLicence;
using logger;
using LoadResources;
using Microsoft.Win32;
using NetworkLayer.Utilitaires;
using Newtonsoft.Json;
using RepClient;
using RepCommon;
using RepGestionBase;
using repmag2.v1;
using repmag2.v6;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using TemplateObjet;
using TemplateObjet.API;
using static TemplateObjet.ParamsControl.Param.OptionCollection;
using System.Xml.Serialization;

namespace RepDaemon.Utilitaires
{
  public class TELVINIAConnector
  {
    public static string TELVINIA_URL = "https://telvinia.example/";

    private HttpClient? _HttpClient;
    /// <summary>
    /// Set when a deferred upload fails and cleared by a successful upload, so only the first error
    /// in a run of failures is logged.
    /// </summary>
    private bool _SendError;

    /// <summary>
    /// A null licence removes the client and turns sending off. The bearer is base64 of a small
    /// JSON object that holds the escaped licence ID and passphrase.
    /// </summary>
    public void SetAuth(IOLicence.IOLicence? licence)
    {
      if (licence == null)
      {
        _HttpClient = null;
        return;
      }

      string bearer = Convert.ToBase64String(Encoding.UTF8.GetBytes(
        $@"{"{"}""type"": ""service"", ""product"": ""polaris"", ""service"": ""{FormatString.Escape(licence.LicenceID)}"", ""passwd"": ""{FormatString.Escape(licence.Passphrase)}""{"}"}"));
      HttpClient client = new HttpClient();
      client.AllowAutoRedirect = true;
      client.BaseAddress = TELVINIA_URL;
      client.SetBearer(bearer);
      _HttpClient = client;
    }

    public static TELVINIAConnector App = new();

    class ProductParamValue
    {
      public string code;
      public string type;
      public string name;
      public string value;
    }

    class ProductParams
    {
      public List<ProductParamValue> product_params = new();
    }

    private string? PostJson(ContexteReplicateur ctx, string operationTitle, string url, object msg, bool differed = false)
    {
      StringBuilder sb = new StringBuilder();
      using (StringWriter sw = new StringWriter(sb))
      {
        JsonSerializer serializer = JsonSerializer.Create();
        serializer.Serialize(sw, msg);
      }

      MemoryStream dstStream = new MemoryStream(Encoding.UTF8.GetBytes(sb.ToString()));

      return Post(ctx, operationTitle, url, dstStream, differed);
    }

    private string? Post(ContexteReplicateur ctx, string operationTitle, string url, Stream srcStream, bool differed = false)
    {
      if (_HttpClient == null)
        return null;

      // Deferred mode queues the same call with differed false and returns null at once, so the
      // caller never sees the response.
      if (differed)
      {
        ThreadPool.QueueUserWorkItem(s =>
        {
          try
          {
            this.Post(ctx, operationTitle, url, srcStream, false);
          }
          catch (Exception ex)
          {
            if (!_SendError)
              ctx.Logs.Error(ex);
            _SendError = true;
          }
        });

        return null;
      }

      using (ctx.Logs.Do("{0}", operationTitle))
      {
        // Rewinds the stream so that it uploads from the start even if it has been read before.
        srcStream.Seek(0, SeekOrigin.Begin);
        var r = _HttpClient.Upload(ctx.ProgressTraitment, _HttpClient.BaseAddress + url, srcStream, -1, true, "application/json");
        _SendError = false;
        return r;
      }
    }


    public void SendParams(ContexteReplicateur ctx)
    {
      if (_HttpClient == null)
        return;

      // liste des paramètres
      ProductParams body = new();
      foreach (var param in ctx.RepEnvironment.Daemon.ParamsSet)
      {
        // Only parameters saved in YAML are reported.
        if (param.SaveMethod != ParamsControl.ParamLocation.Yaml)
          continue;
        ProductParamValue pv = new ProductParamValue();
        pv.code = param.Name;
        pv.name = param.Title;
        // For an enum, the type is reported as the bracketed names of the default value's enum,
        // for example "[Low,High]".
        if (param.Type == ParamsControl.ParamType.Enum)
          pv.type = "[" + string.Join(",", Enum.GetNames(param.DefaultValue.GetType())) + "]";
        else
          pv.type = param.Type.ToString();
        pv.value = Convert.ToString(ctx.UserParams.GetValue(param.Name));
        body.product_params.Add(pv);
      }

      // envoi des params
      PostJson(ctx, "envoi des paramètres", "api/params", body);
    }
  }
}
