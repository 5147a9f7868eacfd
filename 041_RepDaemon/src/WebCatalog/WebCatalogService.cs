/*
 * HTTP server for the web catalogue. Its constructor fills in unset filter flags, sets the listen
 * port and addresses, registers API endpoints under /api/ and serves the embedded static assets.
 * Resolvers supply the arguments for API methods: the parent daemon, a fresh context that is
 * disposed after use, or the request's traitment.
 */
using EmbeddedHttpServer;
using WebServiceCore;
using RepClient.Utilitaires;
using RepDaemon;
using RepDaemon.WebService2.CoreAPI;
using RepGestionBase;
using TemplateObjet;
using WebServiceCore.API;
using EmbeddedHttpServer.Core;
namespace RepDaemon.WebCatalog
{
  internal class WebCatalogService
    : HttpServer
  {
    private RepDaemon ParentDaemon;
    private HttpComponentAPIManager API;

    public WebCatalogConfiguration WebCatalogConfig;

    public WebCatalogService(RepDaemon parentDaemon, WebCatalogConfiguration cfg)
      :
        base("webCatalogService", parentDaemon.LogSystem.CreateLog("catalogd"))
    {
      WebCatalogConfig = cfg;
      // Each unset flag becomes true when the matching global behaviour setting is 0 or more;
      // UCategorie1 = -1 gives false. The passed cfg object is modified, so its owner sees these
      // defaults.
      if (!cfg.filterCategory1.HasValue)
        cfg.filterCategory1 = (parentDaemon.CurrentGlobalParams.Comportement.UCategorie1 >= 0);
      if (!cfg.filterCategory2.HasValue)
        cfg.filterCategory2 = (parentDaemon.CurrentGlobalParams.Comportement.UCategorie2 >= 0);
      if (!cfg.filterCategory3.HasValue)
        cfg.filterCategory3 = (parentDaemon.CurrentGlobalParams.Comportement.UCategorie3 >= 0);
      if (!cfg.filterCategory4.HasValue)
        cfg.filterCategory4 = (parentDaemon.CurrentGlobalParams.Comportement.UCategorie4 >= 0);
      if (!cfg.filterNiveau1.HasValue)
        cfg.filterNiveau1 = (parentDaemon.CurrentGlobalParams.Comportement.UNiveau1 >= 0);
      if (!cfg.filterNiveau2.HasValue)
        cfg.filterNiveau2 = (parentDaemon.CurrentGlobalParams.Comportement.UNiveau2 >= 0);
      if (!cfg.filterNiveau3.HasValue)
        cfg.filterNiveau3 = (parentDaemon.CurrentGlobalParams.Comportement.UNiveau3 >= 0);
      if (!cfg.filterNiveau4.HasValue)
        cfg.filterNiveau4 = (parentDaemon.CurrentGlobalParams.Comportement.UNiveau4 >= 0);
      // Uses the configured listen address when there is one, and the daemon's address otherwise.
      // SSL is not required.
      Configuration = new HttpConfig
      {
        DefaultServicePort = cfg.listenPort,
        BindAddressesList = (cfg.listenAddress != null ? cfg.listenAddress : parentDaemon.Config.ListenAddress),
        SSLOnly = false
      };

      // Must be assigned before the API manager and its resolvers are built, because both use
      // ParentDaemon.
      ParentDaemon = parentDaemon;
      API = new HttpComponentAPIManager(this, ParentDaemon, ParentDaemon._GeneralRepDaemonTraitment);
      // Only the FetchPhoto method of Medias is exposed, while Catalog is registered as a whole
      // type.
      API.AddAPIFromMethod(this, "/api/", typeof(Medias), "FetchPhoto");
      API.AddAPIFromType(this, "/api/", typeof(Catalog));
      API.SetPlugsArgsResolver(typeof(RepDaemon), delegate (HttpComponentAPIManager.ResolvePlugsArgsArgs args) { return ParentDaemon; });
      API.SetPlugsArgsResolver(typeof(RepGestionBase.ReplicationDaemon), delegate (HttpComponentAPIManager.ResolvePlugsArgsArgs args) { return ParentDaemon; });
      // Both context types are served by the same factory.
      API.SetPlugsArgsResolver(typeof(RepGestionBase.ContexteMetier), __CreateContext);
      API.SetPlugsArgsResolver(typeof(RepGestionBase.ContexteReplicateur), __CreateContext);
      API.SetPlugsArgsResolver(typeof(ProgressTraitment), __CreateProgressTraitment);

      // Serve the embedded resources
      string prefix = "";
      AddResourcesFromManifest(prefix + "/css", "RepDaemon.WebCatalog.Assets.css");
      AddResourcesFromManifest(prefix + "/fonts", "RepDaemon.WebCatalog.Assets.fonts");
      AddResourcesFromManifest(prefix + "/img", "RepDaemon.WebCatalog.Assets.img");
      AddResourcesFromManifest(prefix + "/js", "RepDaemon.WebCatalog.Assets.js");
      AddResource(new HttpResourceFromManifest(prefix + "/custom.css", "RepDaemon.WebCatalog.Assets.custom.css"));
      AddResource(new HttpResourceFromManifest(prefix + "/no-photo.jpg", "RepDaemon.WebCatalog.Assets.no-photo.jpg"));
      AddResource(new HttpResourceFromManifest(prefix + "/favicon.ico", "RepDaemon.WebCatalog.Assets.favicon.ico"));
      AddResource(new HttpResourceFromManifest(prefix + "/index.html", "RepDaemon.WebCatalog.Assets.index.html"));
      // "/" and "/index.html" serve the same embedded page.
      AddResource(new HttpResourceFromManifest(prefix + "/", "RepDaemon.WebCatalog.Assets.index.html"));
    }

    private object __CreateProgressTraitment(HttpComponentAPIManager.ResolvePlugsArgsArgs args)
    {
      return args.Traitment;
    }

    private object __CreateContext(HttpComponentAPIManager.ResolvePlugsArgsArgs args)
    {
      // Each resolution creates a new context without a database connection and registers it to be
      // disposed once the call is done.
      DisposableContexteReplicateur ctx = DisposableContexteReplicateur.Init(args.Traitment, ParentDaemon.CreateEnvironment(), null);

      args.DisposeAfterUse(ctx);
      return ctx;
    }

  }
}
