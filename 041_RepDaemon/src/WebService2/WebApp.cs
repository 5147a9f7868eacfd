/*
 * Deploys a NodeJs or Zip web application archive shipped in the WebApps folder next to the
 * executing assembly and serves it from the embedded HTTP server. SetupWebApp registers the
 * routes. Unless the deploy folder already holds an app.version matching the archive's timestamp,
 * it serves a loading page with status 503 and starts DeployWebApp on a background task.
 * DeployWebApp extracts the archive through InstallWebApp, then marks the app Deployed and adds
 * the directory resource, or marks it Error on failure. _State and _Progress are written by that
 * background task, and _InstallLockSyncObj guards starting a deployment.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using EmbeddedHttpServer;
using EmbeddedHttpServer.Core;
using ICSharpCode.SharpZipLib.Zip;
using norroZo.Core;
using LoadResources;

namespace RepDaemon.WebService2
{
	[Description("Statut d'une WebApp sur le système")]
	public class WebApp
	{
		[Description("Etats possibles d'une webapp en cours de déploiement")]
		public enum WebAppStates
		{
			[Description("Non déployée")]
			Undeployed,
			[Description("En cours de déploiement")]
			Deploying,
			[Description("Déployée")]
			Deployed,
			[Description("Erreur fatale de déploiement")]
			Error
		}

		AppInfo _AppInfo;
		string _AppDeployPath;

		[Description("Nom de la WebApp")]
		public string Name => _AppInfo.Id;

		[Description("Etat de la WebApp")]
		public WebAppStates State => _State;

		[Description("Quand l'état est soumis à une progression, progression")]
		public int Progress => _Progress;

		WebAppStates _State;
		int _Progress;

		public string VersionTag { get; private set; } = "";
		private object _InstallLockSyncObj = new object();

		public WebApp()
		{
		}

		public WebApp(string appDeployPath, AppInfo appInfo) : this()
		{
			this._AppInfo = appInfo;

			_AppDeployPath = Path.Combine(appDeployPath, _AppInfo.Id);
		}

		public string GetAppArchiveFilename()
		{
			return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "WebApps", Name + ".zip");
		}

		private void DeployWebApp(HttpServer httpServer)
		{
			try
			{
				InstallWebApp(httpServer, GetAppArchiveFilename());
				_State = WebAppStates.Deployed;
				httpServer.AddResource(new HttpResourceFromDirectory(_AppInfo.Url + "**", _AppDeployPath, false));
			}
			catch (Exception e)
			{
				_State = WebAppStates.Error;
				httpServer.Logs.Critical(e, "Erreur au déploiement de la WebApp {0}", Name);
			}
		}

		public void SetupWebApp(HttpServer httpServer)
		{
			switch (_AppInfo.Type)
			{
				case AppInfo.AppType.NodeJs:
				case AppInfo.AppType.Zip:
					break;
				default:
					return;
			}

			// Retrouve la version de l'application dans le zip.
			string fileName = GetAppArchiveFilename();
			// The archive's last write time in UTC serves as the version tag, or an empty string
			// when the archive is missing.
			VersionTag = File.Exists(fileName) ? File.GetLastWriteTimeUtc(fileName).ToString() : "";

			// Le déploiement peut prendre du temps, on lock sur le verrou
			lock (_InstallLockSyncObj)
			{
				// The URL is normalised to end with "/", and a request for the URL without it is
				// redirected, e.g. "/app" to "/app/".
				if (!_AppInfo.Url.EndsWith("/"))
				{
					_AppInfo.Url = _AppInfo.Url + '/';
				}

				// Ajoute une redirection de l'URL de l'app vers l'URL de l'app avec un / à la fin si absent
				httpServer.AddResource(new HttpResourceRedirection(_AppInfo.Url.Substring(0, _AppInfo.Url.Length - 1), _AppInfo.Url, true));

				// Vérifie si le déploiement est OK
				if (_State != WebAppStates.Deployed)
				{
					var versionFile = Path.Combine(_AppDeployPath, "app.version");
					// A version file equal to the tag means a previous extraction completed for
					// this archive, so it is not extracted again.
					if (File.Exists(versionFile) && File.ReadAllText(versionFile) == VersionTag)
					{
						_State = WebAppStates.Deployed;
					}
				}

				// Si l'application est déjà déployée, on ajoute la ressource à la volée
				if (_State == WebAppStates.Deployed)
				{
					httpServer.AddResource(new HttpResourceFromDirectory(_AppInfo.Url + "**", _AppDeployPath, false));
					return;
				}

				// =============================================
				// L'application n'est pas déployée
				// =============================================

				// Ajoute en premier une ressource qui va intercepter l'accès, et renvoyer a loading, tant que c'est pas déployé

				var repDaemonAssembly = Assembly.GetExecutingAssembly();
				// Each request under the app URL gets the embedded loading page with %%APP_ID%%
				// replaced by the name. A request arriving while the state is Undeployed starts
				// deployment, and the state is checked again under the lock so only one task
				// starts.
				httpServer.AddResource(
					new HttpResourceFromCallback(
						_AppInfo.Url + "**",
						response =>
						{
							using (var rd = new StreamReader(repDaemonAssembly.GetManifestResourceStream("RepDaemon.WebService2.WebApp.Loading.html")))
							{
								var content = new StringBuilder(rd.ReadToEnd());
								content = content.Replace("%%APP_ID%%", Name);
								response.ConfigureResponseString(content, "text/html; charset=utf-8", System.Net.HttpStatusCode.ServiceUnavailable);
							}

							// Relance le déploiement si pas déjà en cours !
							if (_State == WebAppStates.Undeployed)
							{
								lock (_InstallLockSyncObj)
								{
									if (_State == WebAppStates.Undeployed)
									{
										_State = WebAppStates.Deploying;
										_Progress = 0;
										Task.Run(() => DeployWebApp(httpServer));
									}
								}
							}
						}));

				// Relance le déploiement si pas déjà en cours !
				if (_State == WebAppStates.Undeployed)
				{
					// Deployment starts at once here as well. It is not restarted after Error,
					// since both starts require Undeployed.
					_State = WebAppStates.Deploying;
					_Progress = 0;
					Task.Run(() => DeployWebApp(httpServer));
				}
			}
		}

		private void InstallWebApp(HttpServer httpServer, string srcFile)
		{
			string destFolder = _AppDeployPath;
			if (Directory.Exists(destFolder))
			{
				// The previous extraction is removed, including its app.version, before unpacking.
				Directory.Delete(destFolder, true);
			}

			Directory.CreateDirectory(destFolder);

			// on déploie l'archive
			using (FileStream fs = File.OpenRead(srcFile))
			{
				using (var zipInputStream = new ZipInputStream(fs))
				{
					long totalLength = fs.Length;
					long passedLength = 0;

					ZipEntry ent;

					while ((ent = zipInputStream.GetNextEntry()) != null)
					{
						// Progress is the share of the archive's length covered by the compressed
						// sizes of earlier entries, e.g. with a 1000-byte archive and a first
						// entry of 300, it reads 0, then 30 at the second entry.
						_Progress = (int)(passedLength * 100 / totalLength);
						passedLength += ent.CompressedSize;

						var destFilename = Path.Combine(destFolder, ent.Name);
						// On traite des dossiers ?
						if (ent.IsDirectory)
						{
							Directory.CreateDirectory(destFilename);
							continue;
						}

						if (ent.IsFile)
						{
							var destDir = Path.GetDirectoryName(destFilename);
							if (!Directory.Exists(destDir))
							{
								Directory.CreateDirectory(destDir);
							}

							using (var streamWriter = File.Create(destFilename))
							{
								zipInputStream.CopyTo(streamWriter);
							}
						}
					}
				}
			}

			// Progress reaches 100 only once every entry is extracted, and the version file is
			// written after that, so an interrupted extraction never matches the tag at the next
			// setup.
			_Progress = 100;

			// Ecrit le fichier
			File.WriteAllText(Path.Combine(destFolder, "app.version"), VersionTag);
		}
	}
}
