/*
 * Dispatches every request to the embedded web server by unescaping its URL, splitting it on '/'
 * and switching on the first segment. Registered download ids are served first, streamed as a
 * chunked body from a raw packet callback. Next, clients outside the LAN must present a valid
 * 40-character token once, which adds their IP to the daemon's authorised list. The URL, minus any
 * token prefix, is then matched against the keep-alive signal, embedded CSS and images, icons,
 * graph files and finally the plugin pages indexed by the constructor, which are wrapped in a
 * generated head and foot. Anything unmatched gets the embedded 404 page.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using EmbeddedHttpServer;
using Filters;
using logger;
using NetworkLayer.Comm;
using NetworkLayer.Utilitaires;
using Parametre;
using PlugIns;
using PlugIns.Addons;
using LoadResources;
using RepClient.Utilitaires;
using System.Diagnostics;
using IOLicence;
using RepDaemon.Utilitaires;

namespace RepDaemon.EmbeddedWeb
{
	#region WebResponder
	/// <summary>
	/// Holds the plugin menu built once in the constructor; Process only reads it on each request.
	/// </summary>
	public class WebResponder
	{
		/// <summary>
		/// Daemon whose configuration, licence, logs, download manager and file locks the responder
		/// uses; plugin pages reach it through this field too.
		/// </summary>
		public RepDaemon ParentDaemon;

		/// <summary>
		/// Maps each module's full Name, which is also the first URL segment of its page, to its
		/// menu item.
		/// </summary>
		Dictionary<string, PseudoMenuItem> _IndexedWebPlugins = new Dictionary<string, PseudoMenuItem>();
		/// <summary>
		/// Menu groups drawn by PushHead, taken from the constructor's group dictionary.
		/// </summary>
		List<PseudoModuleMenu> _Modules;

		public WebResponder(RepDaemon ParentDaemon, IEnumerable<PluginIDialModule> Modules)
		{
			this.ParentDaemon = ParentDaemon;
			Dictionary<string, PseudoModuleMenu> Buffer = new Dictionary<string, PseudoModuleMenu>();
			foreach (PluginIDialModule UpdateModule in Modules)
			{
				// A module Name is "group|entry", e.g. "Informations Système|Accueil" gives group
				// "Informations Système" and entry "Accueil". With more than two parts, the first
				// is the group and the last the entry name.
				string[] sParts = UpdateModule.Name.Split(new char[]{'|'});

				// A name without '|' is filed under the group "Divers" with the whole name as its
				// entry.
				if(sParts.Length<2)
				{
					sParts = new string[] { "Divers", sParts[0] };
				}

				if (!Buffer.ContainsKey(sParts[0]))
				{
					PseudoModuleMenu newModuleMenu = new PseudoModuleMenu();
					newModuleMenu.MenuName = sParts[0];
					Buffer.Add(newModuleMenu.MenuName, newModuleMenu);
				}

				PseudoMenuItem newMenuItem = new PseudoMenuItem();
				newMenuItem.Module = Buffer[sParts[0]];
				newMenuItem.Name = sParts[sParts.Length - 1];
				newMenuItem.PluginEntry = UpdateModule;
				Buffer[sParts[0]].MenuItems.Add(newMenuItem);

				// The unsplit Name is the lookup key; a second module with the same Name throws
				// and aborts construction of the responder.
				string uniqueID = UpdateModule.Name;
				if(_IndexedWebPlugins.ContainsKey(uniqueID))
					throw new Exception(LoadPack.StringFormat("Conflit de PluginWebModule portant l'id «{0}» !", uniqueID));

				_IndexedWebPlugins.Add(uniqueID, newMenuItem);
			}
			_Modules = new List<PseudoModuleMenu>();
			_Modules.AddRange(Buffer.Values);
		}

		/// <summary>
		/// Sets status 404 and sends the embedded 404 page as the body; every caller returns right
		/// after it.
		/// </summary>
		public void Do404(VNWHTTPResponse Response)
		{
			Response.ResponseCode = System.Net.HttpStatusCode.NotFound;
			Response.PushBinResource("RepDaemon.EmbeddedWeb.Resources.pages.404.html");
		}

		// Entête de la zone de code généré par « PushHead ».
		private void PushHead(VNWHTTPResponse Response, PseudoMenuItem currentPage)
		{
			// The service label is "alias (host:port)" when a remote configuration has a non-blank
			// alias, otherwise "host:port", e.g. host srv1, port 5000 and alias Main give "Main
			// (srv1:5000)".
			string ReplicationServiceName = "";
			if(ParentDaemon.Config.RemoteConfiguration != null && ParentDaemon.Config.RemoteConfiguration.RepAlias.Trim() != "")
			{
				ReplicationServiceName = String.Format("{2} ({0}:{1})", ParentDaemon.Config.HostName, ParentDaemon.Config.ListenPort, ParentDaemon.Config.RemoteConfiguration.RepAlias.Trim());
			}
			else
			{
				ReplicationServiceName = String.Format("{0}:{1}", ParentDaemon.Config.HostName, ParentDaemon.Config.ListenPort);
			}

			Response.WriteLine("<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.1//EN\"");
			Response.WriteLine("\"http://www.w3.org/TR/xhtml11/DTD/xhtml11.dtd\">");
			Response.WriteLine("<html xmlns=\"http://www.w3.org/1999/xhtml\">");
			Response.WriteLine("<head>");
			Response.Write("<title>");
			if (currentPage != null)
				Response.Write(String.Format("«{0}» :: {1} :: {2}",
				                             ReplicationServiceName,
				                             LoadPack.Translate(Response.Request.EndPoint.SlotCulture, currentPage.Module.MenuName),
				                             LoadPack.Translate(Response.Request.EndPoint.SlotCulture, currentPage.Name)));
			else
				Response.Write(ReplicationServiceName);
			Response.WriteLine("</title>");
			Response.WriteLine("<meta http-equiv='Content-Type' content='text/html; charset=utf-8'/>");
			Response.WriteLine("<link href='/common/resources/css/polaris.css' type='text/css' rel='stylesheet' title='Polaris CSS Style'/>");
			// A favicon link is emitted only when the page's module declares a non-empty icon
			// name; it targets the /icons/ branch of Process.
			if(currentPage != null && currentPage.PluginEntry.Icon != "")
			{
				Response.Write("<link rel='shortcut icon' href='/icons/");
				Response.Write(currentPage.PluginEntry.Icon);
				Response.WriteLine("' type='image/png'/>");
			}
			Response.WriteLine("</head><body><div id='mainmenuframe'>");
			Response.WriteLine("<img src=\"/common/resources/imgs/logo_polaris.png\" height=\"64\" width=\"196\" alt=\"Logo Polaris\"/>");
			Response.WriteLine("<div id='mainmenu'>");

			// Each group is written as a translated heading followed by a list of its entries;
			// both branches emit the same markup.
			foreach (PseudoModuleMenu SuperMenu in _Modules)
			{
				if (SuperMenu.MenuName == currentPage.Module.MenuName)
				{
					Response.Write("<p>" + LoadPack.Translate(Response.Request.EndPoint.SlotCulture, SuperMenu.MenuName) + "</p>");
					Response.Write("<ul>");
				}
				else
				{
					Response.Write("<p>" + LoadPack.Translate(Response.Request.EndPoint.SlotCulture, SuperMenu.MenuName) + "</p>");
					Response.Write("<ul>");
				}
				foreach (PseudoMenuItem MenuItem in SuperMenu.MenuItems)
				{
					// Si c'est la page courrante, on surligne
					if (MenuItem == currentPage)
						Response.Write("<li class=\"sousMenuCurrent\">");
					else
						Response.Write("<li class=\"sousMenuNormal\">");

					// Links use the module's full Name, the key of _IndexedWebPlugins, so
					// following one leads back to the plugin branch of Process after unescaping.
					Response.Write("<a href=\"/" + MenuItem.PluginEntry.Name + "/\" title=\"\">");
					Response.Write(LoadPack.Translate(Response.Request.EndPoint.SlotCulture, MenuItem.Name));
					Response.Write("</a></li>");
				}
				Response.WriteLine("</ul>");
			}
			Response.WriteLine("</div></div>");
			Response.WriteLine("<div id=\"page\">");
		}

		// Entête de la zone de code généré par « PushFoot ».
		private void PushFoot(VNWHTTPResponse Response)
		{
			Response.WriteLine("</div><div id='foot'>");
			Response.WriteLine("<p id=\"copyright\">Le <i>service de réplication Polaris</i> est distribué par les sociétés <strong>Orvane Logiciels</strong>, <strong>Talmeo</strong> et <strong>Quenzar</strong> - Tous droits réservés - ");
			Response.WriteLine("<a href=\"http://www.replication-suite.example/\" title=\"Aller sur le site de la solution Polaris\">http://www.replication-suite.example/</a></p></div>");
			Response.WriteLine("</body>");
			Response.WriteLine("</html>");
		}

		/// <summary>
		/// Writes an exception as a list item with its message and stack trace, then recurses into
		/// the inner exception inside a nested list, so a chain of three exceptions gives three
		/// nesting levels. Nothing is HTML-escaped.
		/// </summary>
		private void ProcessInternalError(VNWHTTPResponse Response, Exception e)
		{
			Response.Write("<li>");
			Response.Write(e.Message);
			Response.Write("<br /><i>");
			Response.Write(e.StackTrace);
			Response.Write("</i>");
			if (e.InnerException != null)
			{
				Response.Write("<ul>");
				ProcessInternalError(Response, e.InnerException);
				Response.Write("</ul>");
			}
			Response.Write("</li>");
		}

		/// <summary>
		/// Encodes the image as PNG into memory, rewinds so WriteFromStream reads from the start,
		/// and closes the memory stream even if encoding fails.
		/// </summary>
		public void PushImage(VNWHTTPResponse Response, Image img)
		{
			Response.ContentType = "image/png";
			System.IO.MemoryStream PicStream=new MemoryStream();
			try
			{
				img.Save(PicStream, System.Drawing.Imaging.ImageFormat.Png);
				PicStream.Seek(0, SeekOrigin.Begin);
				Response.WriteFromStream(PicStream);
			}
			finally
			{
				PicStream.Close();
			}
		}

		public void Process(TemplateObjet.ProgressTraitment ProcessTraitment, VNWHTTPResponse Response)
		{
			// URL traitée par le webresponder
			string url=Uri.UnescapeDataString(Response.Request["url"]);
			
			// The URL starts with '/', so processing[0] is empty and the first meaningful segment
			// is processing[1].
			string[] processing = url.Split('/');
			// Registered download ids are served here, before the outside-LAN token check; an
			// unknown id falls through to the checks below.
			if(processing[1]=="downloads" && processing.Length>2)
			{
				// On recherche d'abord si c'est une transmission des fichiers par HTTP
				RepClient.Utilitaires.HttpDownloadArgs toDL;
				if((toDL=ParentDaemon._HttpDownloadsManager.GetDownload(processing[2]))!=null)
				{
					#region Transfert HTTP du fichier
					{
						long resume;
						// A range of zero or less is a fresh download. A positive value resumes at
						// that byte, logs the percentage (resume 250 of size 1000 logs 25%) and
						// sets a range header from resume to Size-1 out of Size.
						if((resume=Response.Request.Range)<=0)
						{
							ParentDaemon.ALogs.Enter(true, "Téléchargement Web du fichier «{0}»", toDL.FileToDownload);
						}
						else
						{
							int pc = (int)Math.Round((double)resume/(double)toDL.Size * 100);
							ParentDaemon.ALogs.Enter(true, "Reprise à {0}% du téléchargement Web du fichier «{1}»", pc.ToString(), toDL.FileToDownload);
							Response.RangeHeader=new VNWHTTPResponse.HttpRangeHeader(resume, toDL.Size-1, toDL.Size);		// Simulate a virtual HTTP download
						}
						try
						{
							VNWPacket packet = VNWPacket.BuildRaw();
							// On push un raw dans le workspace du client pour que la boucle de réception le détecte (si rien n'est envoyé le client sera gelé)
							packet.StreamWrite += (VNWPacket.StreamWriteEventArgs Args) =>
							{
								// The source is opened and the body written only when the packet's
								// StreamWrite event fires; headers and body go straight to
								// Args.OutputStream rather than through Response's buffer.
								Stream SourceFile;
								// A folder is streamed as one MultiFileStreamMaker over its listed
								// files under the zone path; a single file is opened read-only
								// with shared reads. Both are positioned at the resume offset.
								if(toDL.IsFolder)
								{
									SourceFile = new MultiFileStreamMaker(ParentDaemon.Config.ZonePath + toDL.FileToDownload, toDL.FolderFiles);
								}
								else
								{
									SourceFile = File.Open(toDL.FileToDownload, FileMode.Open, FileAccess.Read, FileShare.Read);
								}
								SourceFile.Seek(resume, SeekOrigin.Begin);
								
								// A file lock for this endpoint and offset is requested first;
								// null means the file cannot be sent now, so the client gets a 503
								// with a chunked "ServiceUnavailable" body instead.
								Utilitaires.RepFileLockups.RepFileLock lk = ParentDaemon.FileLockUps.RequestLock(Response.Request.EndPoint, new RepFileLockups.RepFileLock(RepFileLockups.ModeTelechargement.HttpDownload, toDL.FileToDownload, resume, toDL.Size, 0));
								if (lk == null)
								{
									SourceFile.Close();
									Response.ResponseCode = System.Net.HttpStatusCode.ServiceUnavailable;
									Response.WriteLine("ServiceUnavailable");
									Response.ChunkedTransfer = true;
									Args.OutputStream.Write(Response.GetRawHeaders());
									Stream ErrStream = new ChunkedTransfertStreamEncoder(Args.OutputStream);
									byte[] ErrMsg = System.Text.Encoding.ASCII.GetBytes("ServiceUnavailable");
									ErrStream.Write(ErrMsg, 0, ErrMsg.Length);
									ErrStream.Close();
									return;
								}
								try
								{
									// Headers are written before any body bytes. The body stream
									// is the chunk encoder, optionally wrapped by a CryptoStream
									// and then a GZipStream, so data is compressed, then passed
									// through the crypto transform, then chunked.
									Response.ContentType = "application/octet-stream";
									Response.ChunkedTransfer = true;
									try
									{
										long totalFileSize = SourceFile.Length;
										Args.OutputStream.Write(Response.GetRawHeaders());
										Stream DBStream = new ChunkedTransfertStreamEncoder(Args.OutputStream);
										if(toDL.HaveToUnCrypt)
											DBStream = new CryptoStream(DBStream, toDL.CryptoAlg.CreateEncryptor(), CryptoStreamMode.Write);
										if(toDL.OnTheFlyCompress)
											DBStream = new GZipStream(DBStream, CompressionMode.Compress);
										try
										{
											// Copies in 32 KiB blocks. nbTotalLu starts at the
											// resume offset, so progress is absolute: resuming at
											// 500000 of 1000000 and reading one 32768-byte block
											// reports 53%. Each block also renews the lock with
											// the new position.
											byte[] Buffer = new byte[32768];
											int nbLu = 0;
											long nbTotalLu = resume;
											do
											{
												nbLu = SourceFile.Read(Buffer, 0, Buffer.Length);
												if(nbLu>0)
												{
													nbTotalLu += nbLu;
													DBStream.Write(Buffer, 0, nbLu);
													ParentDaemon.ALogs.ChangeStep("{0:P0}", (double)nbTotalLu / totalFileSize);
													ParentDaemon.FileLockUps.RequestLock(Response.Request.EndPoint, new RepFileLockups.RepFileLock(RepFileLockups.ModeTelechargement.HttpDownload, toDL.FileToDownload, nbTotalLu, totalFileSize, Buffer.Length));
												}
											}
											while(nbLu>0);
										}
										finally
										{
											// Closing the outermost stream also closes the ones it
											// wraps, writing the gzip trailer, the final crypto
											// block and the closing chunk.
											DBStream.Close();
										}
									}
									finally
									{
										SourceFile.Close();
									}
								}
								finally
								{
									// The lock is released whether or not the copy succeeded.
									ParentDaemon.FileLockUps.SignalDelock(Response.Request.EndPoint, toDL.FileToDownload, RepFileLockups.ModeTelechargement.HttpDownload);
								}
								
								// After sending, the file is queued for deletion only if its
								// properties mark it for auto-delete after download by this very
								// slot.
								RepFileProperties rfp = RepFileProperties.Get(toDL.FileToDownload);
								if(rfp.AutoDeleteAfterDownloadBySlot == Response.Request.EndPoint.UniqueID)
								{
									ParentDaemon.FileLockUps.RequestFileDelete(ParentDaemon, toDL.FileToDownload);
								}
							};
							// If building or sending the packet throws, the response becomes a 500
							// with the message; the log entry opened above is closed in every
							// case.
							Response.Request.EndPoint.SendPacket(packet);
						}
						catch(Exception e)
						{
							Response.ResponseCode = System.Net.HttpStatusCode.InternalServerError;
							Response.WriteLine("Internal Server Error : " + e.Message);
						}
						finally
						{
							ParentDaemon.ALogs.Exit();
						}
					}
					// A served download ends the request; none of the page branches below run.
					return;
					#endregion
				}
			}
			
			// Si l'endpoint est un accès WAN et qu'il n'est pas dans la liste des accès autorisés...
			string RemoteHostIP = Response.Request.EndPoint.RemoteHostIP.ToString();
			// Outside-LAN clients whose IP is not yet authorised get only the 404 page, unless the
			// URL is /token/ followed by 40 characters matching the expected hash; a match
			// authorises that IP for later requests and processing continues.
			if (Response.Request.EndPoint.EndPointCaps.IsOutsideLAN && !ParentDaemon._AuthorizedAdresses.Contains(RemoteHostIP))
			{
				// On force la chaîne demandée à être...
				if (processing[1] == "token" && processing[2].Length == 40)
				{
					// Vérification que le token est valide
					SHA1 sha1=SHA1.Create();
					// The expected token is the SHA-1 of the product release, a fixed string and
					// the client IP, as hex with the dashes removed; uppercasing the supplied
					// token makes the comparison case-insensitive.
					string strToEncrypt = LoadPack.ProductRelease + "TOKEN_SALT_PLACEHOLDER" + RemoteHostIP;
					if (BitConverter.ToString(sha1.ComputeHash(System.Text.Encoding.ASCII.GetBytes(strToEncrypt))).Replace("-", "") == processing[2].ToUpper())
					{
						ParentDaemon._AuthorizedAdresses.Add(RemoteHostIP);
					}
					else
					{
						Do404(Response);
						return;
					}
				}
				else
				{
					Do404(Response);
					return;
				}
			}

			// "/token/" is 7 characters plus a 40-character token, so Substring(47) drops the
			// prefix: "/token/<40 chars>/Page/" becomes "/Page/", and a bare token URL becomes
			// "/". LAN clients get the same stripping.
			if (processing[1] == "token" && processing[2].Length == 40 && url.Length >= 47)
			{
				url = url.Substring(47);
				if (url == "")
					url = "/";
			}
			
			// Keep-alive call from an active client: the daemon is notified and the reply is the
			// plain text "OK".
			if(url=="/signal_now")
			{
				// Appelé pour indiquer au serveur qu'un client est actif
				ParentDaemon.SignalUsing();
				Response.Write("OK");
				return;
			}

			// Si l'URL est la racine du site
			if (url == "/")
				url = "/Informations Système|Accueil/";

			// Segments are recomputed because the token stripping or the root mapping may have
			// changed the URL.
			processing = url.Split('/');

			// URL inconnue du responder
			#region Fichier d'interface (common)
			if (processing[1] == "common")
			{
				// Only /common/resources/css/<name> and /common/resources/imgs/<name> are served,
				// from embedded resources named by the last segment; images are always labelled
				// image/jpeg. A failure is logged as a warning and falls through to the plugin
				// lookup and then the 404.
				if (processing.Length > 2)
				{
					if (processing[2] == "resources")
					{
						if (processing.Length > 4)
						{
							// On choisi le type MIME en fonction du type de fichier. Tout est inclus statiquement dans le programme.
							try
							{
								if (processing[3] == "css")
								{
									Response.ContentType = "text/css";
									Response.PushBinResource("RepDaemon.EmbeddedWeb.Resources.css."+processing[4]);
									return;
								}
								else if (processing[3] == "imgs")
								{
									Response.ContentType = "image/jpeg";
									Response.PushBinResource("RepDaemon.EmbeddedWeb.Resources.imgs."+processing[4]);
									return;
								}
							}
							catch (Exception e)
							{
								Response.Request.EndPoint.ParentDaemon.AddLogWarning(e);
							}
						}
					}
				}
			}
			#endregion
			#region Icônes
			// Récupération des images
			else if (processing[1] == "icons")
			{
				if (processing.Length > 2)
				{
					// Icons come from LoadPack's images, sent as PNG with Last-Modified set to the
					// daemon's start time; an unknown name throws, is logged and falls through to
					// the plugin lookup.
					try
					{
						// Récupère l'image en mémoire dans LoadPack
						Image img = LoadPack.GetImage(processing[2]);
	
						// Quitte avec une erreur si elle n'existe pas
						if(img==null)
							throw new UEG_Exception(0x02000043, processing[2]);
						Response.ContentType = "image/png";
						Response.LastModified=ParentDaemon.OnlineSince;
						MemoryStream PicStream=new MemoryStream();
						try
						{
							img.Save(PicStream, System.Drawing.Imaging.ImageFormat.Png);
							PicStream.Seek(0, SeekOrigin.Begin);
							Response.WriteFromStream(PicStream);
						}
						finally
						{
							PicStream.Close();
						}
						return;
					}
					catch (Exception e)
					{
						Response.Request.EndPoint.ParentDaemon.AddLogWarning(e);
					}
				}
			}
			#endregion
			#region Graphes
			// Récupération des images
			else if (processing[1] == "graph")
			{
				// Names starting with '.' get 404 at once. Otherwise the name is appended to the
				// zone's graphs folder and the file is sent only if its resolved full path still
				// starts with that folder's full path and the file exists.
				if (processing.Length > 2 && processing[2].StartsWith(".")==false)
				{
					try
					{
						string GraphsFolder = ParentDaemon.Config.ZonePath + "graphs" + Path.DirectorySeparatorChar;
						string GraphicPath = GraphsFolder + processing[2];
						string FullGraphsFolder = Path.GetFullPath(GraphsFolder);
						if(Path.GetFullPath(GraphicPath).StartsWith(FullGraphsFolder, StringComparison.Ordinal)==false || File.Exists(GraphicPath)==false)
						{
							// Page 404 ?
							Do404(Response);
							return;
						}
						Response.ContentType = "image/png";
						Response.PushBinFile(GraphicPath);
						return;
					}
					catch (Exception e)
					{
						Response.Request.EndPoint.ParentDaemon.AddLogWarning(e);
					}
				}
				else
				{
					// Page 404 ?
					Do404(Response);
					return;
				}
			}
			#endregion
			
			// Plugin pages are looked up by the first segment, the module's full Name. The head is
			// written before the plugin runs and the foot in finally, so even an error page is a
			// complete document.
			PseudoMenuItem PluginID=null;
			if(_IndexedWebPlugins.ContainsKey(processing[1]))
				PluginID = _IndexedWebPlugins[processing[1]];
			if (PluginID != null)
			{
				PushHead(Response, PluginID);
				try
				{
					// On charge le plugin
					object obj = PluginID.PluginEntry.CreatePluginObject();
					// The plugin object is created anew for every request; a null object or one
					// that is not a WebPlugin is reported through the catch below.
					if (obj == null)
						throw new Exception(LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Impossible de créer l'extension gérant la page !"));
					if (obj is WebPlugin)
					{
						((WebPlugin)obj).ProcessEntry(ProcessTraitment, this, Response);
						return;
					}
					throw new Exception(LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "L'extension doit être au format «WebPlugin», ce qui n'est pas le cas !"));
				}
				catch (Exception e)
				{
					// The error is logged, then the exception chain is rendered inside the page
					// body.
					Response.Request.EndPoint.ParentDaemon.AddLogError(e);

					// Affichage de l'erreur interne
					Response.Write("<div id=\"internal-error\"><p>");
					Response.Write(LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Une erreur interne est survenue sur le serveur !"));
					Response.Write("</p><p>");
					Response.Write(LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Détails de l'erreur&nbsp;: "));
					Response.Write("</p><ul>");
					ProcessInternalError(Response, e);
					Response.Write("</ul></div>");
				}
				finally
				{
					PushFoot(Response);
				}
				return;
			}
			
			// Unknown first segments, and resource branches whose attempt failed, end here with
			// the 404 page.
			Do404(Response);
		}

		/// <summary>
		/// One side-menu group: the part of a module Name before '|' and its entries in
		/// registration order.
		/// </summary>
		private class PseudoModuleMenu
		{
			public string MenuName = "";
			public List<PseudoMenuItem> MenuItems = new List<PseudoMenuItem>();
		}
		/// <summary>
		/// A menu entry: its group, its display name (the last '|' part) and the module that
		/// creates its page object.
		/// </summary>
		private class PseudoMenuItem
		{
			public PseudoModuleMenu Module;
			public string Name = "";
			public PluginIDialModule PluginEntry;
		}
	}
	#endregion
}
