/*
 * Tracks the remote connections accepted by the daemon's web service, each holding one token taken
 * from the daemon. AddConnection reads the profile's kind from the database, asks the daemon for
 * an available token of that kind, and records the connection under the token's uid.
 * DropConnection and DropAllConnections remove entries and give the tokens back, but only for the
 * supplier that registered them. The dictionary is guarded by locking on itself.
 */
using System;
using System.Collections.Generic;
using System.Data;
using IOLicence;
using LoadResources;
using RepCommon.Main;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionBase.Replication.Utilities;
using RepGestionSQL;
using TemplateObjet;
using TemplateObjet.API;
using WebServiceCore.RepInterconnection;

namespace RepDaemon.WebService
{
	/// <summary>
	/// Représente une connexion avec un réplicateur ou une console distante.
	/// </summary>
	public class WebServiceConnection
	{
		/// <summary>
		/// Identifies the caller. It is compared by reference when connections are dropped.
		/// </summary>
		public readonly object Supplier;
		public string NoProfil;
		public TokenKind TokenKind;
		public Token UsedToken;
		
		public WebServiceConnection(object supplier)
		{
			this.Supplier = supplier;
		}
	}
	
	/// <summary>
	/// Catalogue des différentes connexions établies par le service de réplication.
	/// </summary>
	public class WebServiceConnectionsCatalog
	{
		public readonly RepDaemon ParentDaemon;
		
		/// <summary>
		/// Keyed by token uid, so there is at most one entry per token.
		/// </summary>
		private readonly Dictionary<string,WebServiceConnection> _ConnectionsByTokenUID = new Dictionary<string,WebServiceConnection>();
		
		public WebServiceConnectionsCatalog(RepDaemon parent)
		{
			this.ParentDaemon = parent;
		}
		
		/// <summary>
		/// Informations de liaison avec le service.
		/// </summary>
		public RepServiceConnectInfos GetServiceInfos()
		{
			RepServiceConnectInfos toRet = new RepServiceConnectInfos();
			toRet.BddURL = ParentDaemon.Config.SQLServerROURL;
			toRet.LicenceXML = ParentDaemon.Licence.LicencePartialShareXML;
			toRet.IsTLR = ParentDaemon.IsTLR;
			// Taken without a timeout under the daemon's general process, and returned in the
			// finally even if the lookup throws.
			IDbConnection dbc = ParentDaemon.SqlPool.GetConnection(ParentDaemon._GeneralRepDaemonTraitment);
			try
			{
				toRet.NoReplicator = ParentDaemon.GetNoReplicateur(ParentDaemon._GeneralRepDaemonTraitment, dbc, false, true);
			}
			finally
			{
				ParentDaemon.SqlPool.Delock(dbc);
			}
			return toRet;
		}
		
		/// <summary>
		/// Ajoute une connexion au pool.
		/// </summary>
		public WebServiceConnection AddConnection(ProgressTraitment connectionTraitment, object supplier, string no_profil)
		{
			WebServiceConnection toRet = null;
			//obtention du profil
			IDbConnection dbc = ParentDaemon.SqlPool.GetConnection(connectionTraitment);
			try 
			{
				// Convert.ToInt64 throws on non-numeric text before any query runs. The finally
				// still returns the connection.
				new SQLDirectReader(dbc, string.Format("SELECT type_prog FROM profil WHERE no_profil = {0}", Convert.ToInt64(no_profil)))
					.OnData((SQLDirectReader reader, SQLReaderResult result) => {
						while(result.DataReader.Read())
						{
							// If several rows match, the last one wins. With no rows, toRet stays
							// null and the method returns null.
							toRet = new WebServiceConnection(supplier);
							toRet.TokenKind = (TokenKind)result.DataReader.GetInt32(0);
						}
					}).Execute(connectionTraitment);
	
			} 
			finally 
			{
				ParentDaemon.SqlPool.Delock(dbc);
			}
			
			if(toRet != null)
			{
				toRet.UsedToken = ParentDaemon.GetAvailableToken(connectionTraitment, toRet.TokenKind);
				// When no token is available, the method returns null and records nothing.
				if(toRet.UsedToken != null)
				{
					string uid = toRet.UsedToken.OriginalToken.Uid;
					lock(_ConnectionsByTokenUID)
					{
						// If the uid is already registered, the existing entry is kept, and the
						// new connection is still returned with its token but is not recorded.
						if(!_ConnectionsByTokenUID.ContainsKey(uid))
							_ConnectionsByTokenUID.Add(uid, toRet);
					}
				}
				else
					toRet = null;
			}
			
			return toRet;
		}
		
		/// <summary>
		/// Laisse tomber une connexion du pool.
		/// </summary>
		public void DropConnection(ProgressTraitment dropTraitment, object supplier, Token tokenToGiveBack)
		{
			string uid = tokenToGiveBack.OriginalToken.Uid;
			lock(_ConnectionsByTokenUID)
			{
				if(_ConnectionsByTokenUID.ContainsKey(uid))
				{
					WebServiceConnection servProp = _ConnectionsByTokenUID[uid];
					// Reference comparison. A request from another supplier for the same token is
					// ignored and the token is not given back.
					if(servProp.Supplier == supplier)
					{
						_ConnectionsByTokenUID.Remove(uid);
						ParentDaemon.GiveTokenBack(ref servProp.UsedToken);
					}
				}
			}
		}
		
		/// <summary>
		/// Laisse tomber toutes les connexions légitimes d'un fournisseur.
		/// </summary>
		public void DropAllConnections(ProgressTraitment dropTraitment, object supplier)
		{
			// Tokens are collected first and dropped in a second loop, because removing entries
			// while enumerating the dictionary would throw. DropConnection can take the same lock
			// again here because the lock is reentrant for the same thread.
			List<Token> toRemove = new List<Token>();
			lock(_ConnectionsByTokenUID)
			{
				foreach(KeyValuePair<string,WebServiceConnection> con in _ConnectionsByTokenUID)
				{
					if(con.Value.Supplier == supplier)
						toRemove.Add(con.Value.UsedToken);
				}
				
				foreach(Token t in toRemove)
					DropConnection(dropTraitment, supplier, t);
			}
		}
	}
}
