using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.IO;
using System.Collections;
using System.Collections.Concurrent;
using logger;




using IOLicence;
using TemplateObjet.ParamsControl;
using LoadResources;
using TemplateObjet.API;



namespace PlugIns
{
	/// <summary>
	/// Registry of loaded plugins, keyed by PluginName. Enumerating it yields Plugin objects from
	/// _PlugInsRef, in dictionary order.
	/// </summary>
	public class PluginManager:IEnumerable
	{

		List<System.Reflection.Assembly> _LoadedAssemblies=new List<Assembly>();
	    Dictionary<string,List<PluginEntry>> _PluginWindowsAddon = new Dictionary<string,List<PluginEntry>>();
        private Rights _Rights;
        private IOLicence.IOLicence _Licence;
        private Dictionary<string, Plugin> _PlugInsRef = new Dictionary<string,Plugin>();

        /// <summary>
        /// Starts empty so CronTasks is never null before ComputePluginsObjects runs.
        /// </summary>
        private PluginCronTache[] _CronTasks = new PluginCronTache[0];

        private Dictionary<string, PluginCronTache> _CronTasksDict = new Dictionary<string, PluginCronTache>();
        private Dictionary<string, PluginSOAP> _SoapDict = new Dictionary<string, PluginSOAP>();
        private Dictionary<string, PluginEntry> _PluginsDict = new Dictionary<string, PluginEntry>();
        private Dictionary<string, PluginMAJTraitment> _MajDict = new Dictionary<string, PluginMAJTraitment>();
        private ConcurrentDictionary<string, PluginWebForm> _WebAppsDict = new ConcurrentDictionary<string, PluginWebForm>();

		/// <summary>
		/// Shared instance. Callers that build their own manager get separate registries.
		/// </summary>
		public static PluginManager DefaultManager=new PluginManager();

        public PluginManager()
        {

        }

        public PluginCronTache[] CronTasks { 
            get { return _CronTasks; }
        }

        /// <summary>
        /// Returns null instead of throwing when the name is unknown.
        /// </summary>
        public Plugin this[string Name]
        {
            get
            {
                if (_PlugInsRef.ContainsKey(Name)) return _PlugInsRef[Name];
                return null;
            }
        }

        /// <summary>
        /// retourne un plugin-entry identifié de façon unique
        /// </summary>
        /// <param name="Identifier"></param>
        /// <returns></returns>
        public PluginEntry GetPluginEntry(string Identifier)
        {
            // A unique identifier is expected as "PluginName|...". Without a '|' there is no
            // plugin part, so the lookup returns null.
            string[] IDs =Identifier.Split(new char[]{'|'});
            if (IDs.Length>1)
            {
                Plugin Plug=this[IDs[0]];
                if (Plug!=null)
                    foreach(PluginEntry Entry in Plug)
                        if (Entry.GetUniqueIdentifier()==Identifier) return Entry;
            }
            return null;
        }

        /// <summary>
        /// Retourne le premier PlugInEntry d'une classe donnée
        /// </summary>
        /// <param name="Identifier"></param>
        /// <returns></returns>
        public PluginEntry GetPluginEntry(Type Identifier)
        {
            // Linear scan. The first entry whose CallEntry is exactly the type wins; subclasses do
            // not match.
            foreach (Plugin Plug in this)
                if (Plug != null)
                    foreach (PluginEntry Entry in Plug)
                        if (Entry.CallEntry == Identifier) return Entry;
            return null;
        }


        /// <summary>
        /// Returns the live dictionary, not a copy. Changes made by the caller alter the registry.
        /// </summary>
        public Dictionary<string, Plugin> GetPluginsRefList()
        {
            return _PlugInsRef;
        }

		/// <summary> Retourne les droits en cours </summary>
		public Rights Rights {get{return _Rights;}}
		/// <summary> Retourne la licence en cours </summary>
		public IOLicence.IOLicence Licence{get{return _Licence;}}

		/// <summary>
		/// informe le plugin du contexte de la session.
		/// </summary>
		/// <param name="UserLicence"></param>
		/// <param name="UserRights"></param>
		public void Attrib(IOLicence.IOLicence UserLicence,Rights UserRights)
		{
			// Null arguments are replaced by default objects so that Control checks in
			// GetAddonsForWindow never see null.
			if (UserLicence!=null)
				_Licence=UserLicence;
			else
				_Licence=new IOLicence.IOLicence();

			if (UserRights!=null) 
				_Rights=UserRights;
			else
				_Rights=new Rights(false);
		}


		/// <summary>
		/// Rafraichit les titres des PlugInEntry pour interpréter les chaines de ressources
        /// en se fiant aux changements de langue de l'appli.
		/// </summary>
		public void RefreshTitles()
		{
			foreach (Plugin Plug in _PlugInsRef.Values)
			{
				foreach (PluginEntry Entry in Plug.PluginEntries)
				{
					Entry.RefreshTitles();
				}
			}
		}


		/// <summary>
        /// Retourne les plugins de type IDIalModule accessibles pour le web
		/// </summary>
		/// <returns></returns>
		public PlugIns.Addons.PluginIDialModule[] GetWebModules()
		{
			List<PlugIns.Addons.PluginIDialModule> Modules=new List<Addons.PluginIDialModule>();
			foreach (Plugin Plug in _PlugInsRef.Values)
			{
				// A plugin whose enumeration throws is skipped so the remaining modules are still
				// returned.
				try 
				{
					foreach(PluginEntry Entry in Plug)
					{
						if (Entry is Addons.PluginIDialModule) Modules.Add((Addons.PluginIDialModule)Entry);
					}
				}
				catch{}
			}
			return Modules.ToArray();
		}


        /// <summary>
        /// calcule l'enchainement des plugins
        /// </summary>
        public void RecomputeLinks()
        {
            //Vidage des relations
            foreach (Plugin Plug in _PlugInsRef.Values)
            { Plug.ChildsPlugins.Clear(); }

            //Reconstruction des liens 

            foreach (Plugin Plug in _PlugInsRef.Values)
            {
                try
                {
                    // An empty PluginDepend means a root plugin. An unknown parent name makes the
                    // indexer throw, and the catch leaves that plugin unlinked.
                    if (Plug.PluginDepend != "")
                    {
                        Plugin PlugParent = _PlugInsRef[Plug.PluginDepend];
                        if (PlugParent != null)
                        {
                            PlugParent.ChildsPlugins.Add(Plug);
                        }
                    }
                }
                catch { }
            }
        }


        /// <summary>
        /// Looks for PluginNameAttribute on the enum member for enum values, otherwise on the type.
        /// Any failure, including a null argument, yields false.
        /// </summary>
        public bool HavePluginNameAttribute(object o)
        {
            try
            {
                object[] Attribs;
                Type T = o.GetType();
                if (o is Enum)
                {
                    // les enums sont spéciaux
                    string name = Enum.GetName(T, o);
                    Attribs = T.GetField(name).GetCustomAttributes(typeof(IOLicence.PluginNameAttribute), false);
                }
                else
                {
                    Attribs = T.GetCustomAttributes(typeof(IOLicence.PluginNameAttribute), false);
                }
                if (Attribs.Length > 0)
                {
                    IOLicence.PluginNameAttribute Att = (IOLicence.PluginNameAttribute)(Attribs[0]);
                    return true;
                }
            }
            catch { }
            return false;
        }


        /// <summary>
        /// Same attribute lookup as HavePluginNameAttribute, then resolves the named plugin. It
        /// returns null when the attribute is absent or the plugin is not loaded.
        /// </summary>
        public Plugin GetPluginByPluginNameAttribute(object o)
        {
            try
            {
                object[] Attribs;
                Type T = o.GetType();
                if (o is Enum)
                {
                    // les enums sont spéciaux
                    string name = Enum.GetName(T, o);
                    Attribs = T.GetField(name).GetCustomAttributes(typeof(IOLicence.PluginNameAttribute), false);
                }
                else
                {
                    Attribs = T.GetCustomAttributes(typeof(IOLicence.PluginNameAttribute), false);
                }
                if (Attribs.Length > 0)
                {
                    IOLicence.PluginNameAttribute Att = (IOLicence.PluginNameAttribute)(Attribs[0]);
                    Plugin plugin;
                    if (_PlugInsRef.TryGetValue(Att.PluginName, out plugin))
                        return plugin;
                    return null;
                }
            }
            catch { }
            return null;
        }


		/// <summary>
		/// Scan le répertoire pour trouver les plugins, les instancie, les enregistre et les initialise
		/// les contrôles sont passés au paquetage appelant
		/// </summary>
		/// <param name="PathPlugins"></param>
		/// <param name="PluginsTerm">Descripteur de recherche « *.dll » par exemple</param>
        /// <param name="CleanBefore">Vide au début la liste des extensions... </param>
		/// <param name="Controller">Point de passage pour affichage des plugins paquetage appelant</param>
		/// <param name="exceptions">Débuts de noms de fichiers à ne pas charger</param>
        public void LookForPlugins(string PathPlugins,
            string PluginsTerm,
            bool CleanBefore,
			LoadedPluginEventHandler Controller, bool FullRegister , params string[] exceptions)
		{
			// Clearing happens under the lock, but the loop below adds to _LoadedAssemblies
			// outside it.
			if (CleanBefore)
			{
				lock(this)
				{
                    _PluginWindowsAddon.Clear();
                    _PlugInsRef.Clear();            
					_LoadedAssemblies.Clear();
				}
			}

			try
			{
				foreach(string FileName in Directory.GetFiles(PathPlugins,PluginsTerm))
				{
					// on vérifie que ce n'est pas un plugin "interdit"
					bool loadIt=true;
					// Each exception is matched as a prefix of the full path returned by
					// Directory.GetFiles, not of the bare file name.
					if (exceptions!=null)
					{
						// on regarde chaque nom d'extension interdit et on le recherche
						foreach(string exception in exceptions)
							// si on trouve : interdiction
							if (FileName.StartsWith(exception))
							{
								loadIt=false;
								break;
							}
					}

					// chargement du plugin
					if (loadIt)
					{
                        // The controller is notified before the load, so it is also called for
                        // files that later fail to load.
                        if (Controller != null) 
                           Controller(this, FileName); // Appel du controleur des pluggins global

						// A file that fails to load or to instantiate is silently skipped. Only
						// directory-level errors reach the outer catch.
						try
						{
							// Chargement de la super classe
							Assembly Pluginasm = Assembly.LoadFrom(FileName);
							_LoadedAssemblies.Add(Pluginasm);
							// Recherche et instanciation des classes héritées

							foreach (Type T in Pluginasm.GetExportedTypes())
							{
                                if (T.IsSubclassOf(typeof(Plugin)))
								{
									// Every public subclass of Plugin is instantiated. Creation
									// needs a public parameterless constructor.
									AddPlugin(Activator.CreateInstance(T) as Plugin, FullRegister);
								}
							}					

						} 

						catch
						{} 
					}
				}

                // recompute links list between plugs
				RecomputeLinks();
				
				// computes plugins special objects for fast enumeration (used by jobs, cronjobs, soaps, MAJ...)
                ComputePluginsObjects();
			}

			catch (Exception ex)
			{
				// The original exception type and stack are lost; only the message is kept.
				throw new Exception(LoadPack.Translate("Erreur à l'intégration des plugins : ")+ex.Message);
			}
		}

		
		/// <summary>
		/// Crée et renvoie une instance d'un objet typé
		/// </summary>
		/// <param name="TypeName"></param>
		/// <returns></returns>
		public object CreateInstance(string TypeName)
		{
			return CreateInstance("", TypeName);
		}



		/// <summary>
		/// Crée et retourne une instance d'un objet typé appartenant à un assembly spécifique
		/// les sous-classes ne sont pas reconnues
		/// </summary>
		/// <param name="AssemblyName"></param>
		/// <param name="TypeName"></param>
		/// <returns>null si non reconnu</returns>
		public object CreateInstance(string AssemblyName, string TypeName)
		{
			// The assembly name match is case-insensitive. An empty name searches every loaded
			// assembly in load order, and the first that creates the type wins.
			AssemblyName=AssemblyName.ToLower();
			foreach ( Assembly Asm in _LoadedAssemblies )
			{
				if (AssemblyName==""||AssemblyName==Asm.GetName().Name.ToLower())
				{
					object O= Asm.CreateInstance(TypeName);
					if (O!=null) return O;
				}
			}
			return null;
		}

        /// <summary>
        /// Retourne vrai si l'objet typé existe
        /// </summary>
        /// <param name="AssemblyName"></param>
        /// <param name="TypeName"></param>
        /// <returns></returns>
        public bool TypeExists(string AssemblyName, string TypeName)
        {
            // Case-insensitive assembly match. TypeName must equal the full type name exactly.
            AssemblyName = AssemblyName.ToLower();
            foreach (Assembly Asm in _LoadedAssemblies)
            {
                if (AssemblyName == "" || AssemblyName == Asm.GetName().Name.ToLower())
                {
                    Type[] Exports = Asm.GetExportedTypes();
                    foreach (Type T in Exports)
                    {
                        if (T.FullName == TypeName) return true;
                    }
                }
            }
            return false;
        }


		/// <summary>
		/// Retourne la liste des PluginEntry contrôlables qui agissent du le type de contrôle FullQualifiedName
		/// </summary>
		/// <param name="FullQualifiedName"></param>
		/// <returns></returns>
		public PluginEntry[] GetAddonsForWindow(string FullQualifiedName)
		{
			// Window keys are stored lowercased by InitPlugins, so the lookup is case-insensitive.
			string FQualif=FullQualifiedName.ToLower();

			lock(this)
			{
				if (_PluginWindowsAddon.ContainsKey(FQualif))
				{
					List<PluginEntry> W=_PluginWindowsAddon[FQualif];
					List<PluginEntry> Entries=new List<PluginEntry>();
					foreach(PluginEntry Entry in W)
					{
						// Only entries allowed by the current licence and rights are returned, so
						// Attrib must have been called first.
						if (Entry.Control(_Licence, _Rights)) Entries.Add(Entry);
					}

					return Entries.ToArray();
				}
				else
					return NoAddon;
			}

		}

		/// <summary>
		/// Shared empty result, so callers always get an array, never null.
		/// </summary>
		private static PluginEntry[] NoAddon=new PluginEntry[0];




		public Type GetMAJTraitment(string TraitmentName)
		{
            // Not implemented !
            return null;
		}

		public void SignalThemeChange()
		{
			foreach(PluginEntry Item in GetAllEntries())
			{
				Item.OnThemeChanged();
			}
		}

		private  class sortingEntry
		{
			public int PluginPriority;
			public PluginEntry PluginEntry;
			public string FinalSortKey;

			public override string ToString()
			{
				return this.PluginEntry.Name;
			}


			/// <summary>
			/// Orders first by FinalSortKey. Equal keys fall back to plugin priority, then entry
			/// name.
			/// </summary>
			public static int PrioritySorter(sortingEntry entry1, sortingEntry entry2)
			{

				// sort by string which looks like binary, similar order as registration order
				int Sort = entry1.FinalSortKey.CompareTo(entry2.FinalSortKey);
				// Keys are "n" plus an 8-digit hex counter, optionally followed by '+' or '-'
				// suffixes. Ordinal-style comparison keeps registration order. "n00000003+" sorts
				// right after "n00000003".
				if (Sort == 0)
				{
					// equal keys, then sort by priority
					if (entry1.PluginPriority == entry2.PluginPriority)
					{

						// priorities are equals, then sort by name (should not happen : 2 entries with the same name!!)
						Sort = entry1.PluginEntry.Name.CompareTo(entry2.PluginEntry.Name);
					}
					else
					{
						if (entry1.PluginPriority > entry2.PluginPriority) return 1; else return -1;
					}
				}
				return Sort;
			}
		}

		/// <summary>
		/// Enregistre manuellement un plugin
		/// </summary>
		public void AddPlugin(Plugin PlugToAdd, bool FullRegister)
		{
			lock(this)
			{   
                PlugToAdd.SetPluginManager(this);
                // A duplicate PluginName is ignored: the first registered plugin is kept, and the
                // later one is not registered. SetPluginManager still runs on it.
                if (!_PlugInsRef.ContainsKey(PlugToAdd.PluginName))
				{
					PlugToAdd.Registering( this, FullRegister);
                    _PlugInsRef.Add(PlugToAdd.PluginName, PlugToAdd);
				}
			}
		}


		/// <summary>
		/// utilisé pour l'objet COM IOLicence.
		/// Scanne les répertoires pour charger les plugins
		/// les contrôles sont passés au paquetage appelant
		/// </summary>
		/// <param name="PathPlugins"></param>
		/// <param name="PluginsTerm"></param>
		/// <param name="CleanBefore"></param>
		/// <param name="Controller"></param>
		public void UILookForPlugins(string PathPlugins,string PluginsTerm,bool CleanBefore, LoadedPluginEventHandler Controller, bool FullRegister)
		{
			LookForPlugins(PathPlugins,PluginsTerm,CleanBefore, Controller, FullRegister);
		}


        /// <summary>
        /// Builds fresh tables, then swaps the fields at the end. Readers that copy a field to a
        /// local keep a consistent snapshot.
        /// </summary>
        void ComputePluginsObjects()
        {
            List<PluginCronTache> Croned = new List<PluginCronTache>();
            Dictionary<string, PluginCronTache> CronedStr = new Dictionary<string, PluginCronTache>();
            Dictionary<string, PluginSOAP> SOAP = new Dictionary<string, PluginSOAP>();
            Dictionary<string, PluginMAJTraitment> Maj = new Dictionary<string, PluginMAJTraitment>();
            Dictionary<string, PluginEntry> Plugins = new Dictionary<string, PluginEntry>();
            ConcurrentDictionary<string, PluginWebForm> WebApps = new ConcurrentDictionary<string, PluginWebForm>();

            foreach (Plugin plug in _PlugInsRef.Values)
            {
                try
                {
                    foreach (PluginEntry entry in plug)
                    {
                        // Entries with an empty identifier are left out of every table.
                        if (entry.GetUniqueIdentifier()!="")
                        {
                            // A duplicate identifier or name makes Add throw. The catch then drops
                            // the rest of that plugin's entries, and entries already added stay.
                            Plugins.Add(entry.GetUniqueIdentifier(), entry);
                            if (entry is PluginCronTache)
                            {
                                PluginCronTache Cron = (PluginCronTache)entry;
                                Croned.Add(Cron);
                                CronedStr.Add(Cron.GetUniqueIdentifier(), Cron);
                            }
                            else if (entry is PluginSOAP)
                            {
                                SOAP.Add(entry.Name, (PluginSOAP)entry);
                            }
                            else if (entry is PluginMAJTraitment)
                            {
                                Maj.Add(entry.Name, (PluginMAJTraitment)entry);
                            }
                            else if (entry is PluginWebForm)
                            {
                                // For web apps, TryAdd silently keeps the first entry with a given
                                // name.
                                WebApps.TryAdd(entry.Name, (PluginWebForm)entry);
                            }
                        }
                    }
                }
                catch { }
            }

            _CronTasks = Croned.ToArray();
            _CronTasksDict = CronedStr;
            _SoapDict = SOAP;
            _PluginsDict = Plugins;
            _MajDict = Maj;
            _WebAppsDict = WebApps;
        }

        public PluginWebForm[] GetPluginWebForms()
        {
            ConcurrentDictionary<string, PluginWebForm> toBeListed = _WebAppsDict;
            var list = new PluginWebForm[toBeListed.Count];
            toBeListed.Values.CopyTo(list, 0);
            return list;
        }

        public PluginWebForm GetPluginWebFormForType(string typeString )
        {
            PluginWebForm pluginWebForm = null;
            _WebAppsDict.TryGetValue(typeString, out pluginWebForm);
            return pluginWebForm;
        }

        /// <summary>
        /// Retourne les PluginEntry héritant d'un type donné, pour les plugins autorisés par la licence
        /// </summary>
        /// <returns></returns>
        public PluginEntry[] GetEntriesByType(Type SearchedType, IOLicence.IOLicence Licence)
        {
            List<PluginEntry> MAJ = new List<PluginEntry>();
            foreach (Plugin Plug in _PlugInsRef.Values)
            {
                try
                {
                    // Plugins rejected by the given licence are skipped entirely, whatever their
                    // entries.
                    if (Plug.ControlLicence(Licence))
                    {
                        foreach (PluginEntry Entry in Plug)
                        {
                            if (TypePlus.Herites(Entry.GetType(), SearchedType)) MAJ.Add(Entry);
                        }
                    }
                }
                catch { }
            }
            return MAJ.ToArray();
        }

        public PluginCronTache SearchCronTaskByEntryName(string EntryName)
        {
            // Reads the field once so a concurrent rebuild cannot swap the dictionary between the
            // check and the read.
            Dictionary<string, PluginCronTache> dict = _CronTasksDict;
            if (dict.ContainsKey(EntryName))
                return dict[EntryName];
            return null;
        }

        public PluginSOAP SearchSOAPByEntryName(string ModuleName)
        {
            Dictionary<string, PluginSOAP> dict = _SoapDict;
            if (dict.ContainsKey(ModuleName))
                return dict[ModuleName];
            return null;
        }

        public PluginEntry SearchPluginEntryById(string UniqueIdentifier)
        {
            Dictionary<string, PluginEntry> dict = _PluginsDict;
            if (dict.ContainsKey(UniqueIdentifier))
                return dict[UniqueIdentifier];
            return null;
        }

        public PluginMAJTraitment SearchMAJTraitmentByEntryName(string ModuleName)
        {
            Dictionary<string, PluginMAJTraitment> dict = _MajDict;
            if (dict.ContainsKey(ModuleName))
                return dict[ModuleName];
            return null;
        }

        /// <summary> 
        /// retourne une liste triée des modules de plugins dans un ordre dépendant des priorités choisies par le programmeur du plugin
        /// </summary>
        /// <returns></returns>
        public PluginEntry[] GetSortPlugEntries()
        {
            List<sortingEntry> liste = new List<sortingEntry>();
            List<Plugin> ListePlugins = new List<Plugin>();
            // A global counter across all plugins, so the initial keys follow plugin priority,
            // then entry order.
            int FirstKey = 0;

            // tri chronologique trié sur la priorité des plugs.
            foreach (Plugin Plug in _PlugInsRef.Values) { ListePlugins.Add(Plug); }
            ListePlugins.Sort(Plugin.SortByPriority);

            // Liste simple au premier passage
            foreach (Plugin Plug in ListePlugins)
            {
                foreach (PluginEntry Entry in Plug.PluginEntries )
                {
                    sortingEntry EntryToAdd = new sortingEntry();
                    // The 8-digit hex padding keeps string order equal to numeric order, for
                    // example n0000000A < n00000010.
                    EntryToAdd.FinalSortKey = "n" + String.Format("{0:X8}", FirstKey++);
                    EntryToAdd.PluginEntry = Entry;
                    EntryToAdd.PluginPriority = Plug.PluginPriority;
                    liste.Add(EntryToAdd);
                }
            }

            bool ok=false;
            do
            {
                ok = false;
                foreach (sortingEntry enumEntry in liste)
                {
                    // RefPriority is a '¤'-separated list of entry names. A "+name" or bare "name"
                    // places this entry after the target; "-name" places it just after the
                    // target's predecessor.
                    if (enumEntry.PluginEntry.RefPriority != "")
                    {
                        string[] OthersEntries = enumEntry.PluginEntry.RefPriority.Split(new char[] { '¤' }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (string OtherEntry in OthersEntries)
                        {
                            string ToSearch = OtherEntry;

                            bool after = true;
                            string addChar = "+";
                            // Empty tokens are dropped by the split, so OtherEntry[0] exists.
                            if (OtherEntry[0] == '+')
                                ToSearch = OtherEntry.Substring(1);
                            else if (OtherEntry[0] == '-' & OtherEntry.Length > 1)
                            {
                                ToSearch = OtherEntry.Substring(1);
                                after = false;
                                addChar = "-";
                            }

                            sortingEntry FoundEntry = null;
                            int FoundIndex = 0;
                            foreach (sortingEntry item in liste)
                            {
                                if (item.PluginEntry.Name == ToSearch)
                                {
                                    FoundEntry = item;
                                    break;
                                }
                                FoundIndex++;
                            }
                            if (FoundEntry != null)
                            {
                                // For "-", the key is taken from the item before the target. At
                                // index 0 it clamps to the target itself.
                                if (!after) FoundIndex--;
                                if (FoundIndex < 0) FoundIndex = 0;

                                string NeedKey = liste[FoundIndex].FinalSortKey + addChar;
                                // A key is only extended when it is not already contained in the
                                // needed key. This stops an entry from chaining onto its own key.
                                if (enumEntry.FinalSortKey != NeedKey && NeedKey.IndexOf(enumEntry.FinalSortKey)<0)
                                {
                                    enumEntry.FinalSortKey = NeedKey;
                                    ok = true;
                                }
                                // Only the first resolvable reference in the list is applied per
                                // pass.
                                break;
                            }
                        }
                    }
                }
                // The loop repeats until a pass changes no key. Cyclic references can keep
                // extending keys.
                liste.Sort(sortingEntry.PrioritySorter);
            } while (ok);


            PluginEntry[] SortedEntriesPluginsArray = new PluginEntry[liste.Count];

            int i = 0;
            foreach (sortingEntry enumEntry in liste)
            {
                SortedEntriesPluginsArray[i++] = enumEntry.PluginEntry;
            }

            return SortedEntriesPluginsArray;
        }

        public List<PluginEntry> GetAllEntries()
        {
            List<PluginEntry> liste=new List<PluginEntry>();

			foreach(Plugin plug in this)
			{
				foreach(PluginEntry Entry in plug)
				{
					// Entries whose name ends with '-' are left out of this list, so they do not
					// receive theme notifications.
					if (!Entry.Name.EndsWith("-")) liste.Add(Entry);
				}
			}
            return liste;
        }

		/// <summary>
		/// Informe les plugins des paramètres de configuration
		/// </summary>
		public void SetParamsList(ParamsSet ParamsList)
		{
            foreach (Plugin p in _PlugInsRef.Values)
            {
                p.SetParamsList(ParamsList);
            }		
		}
		

		/// <summary>
		/// Informe les plugins de la configuration 
		/// </summary>
		/// <param name="ParamsValues"></param>
		public void ApplyOptions(IParamsValues ParamsValues)
		{
            foreach (Plugin p in _PlugInsRef.Values)
            {
				// A failing plugin is logged and skipped so the remaining plugins still get their
				// options.
				try
				{
					p.ApplyParams(ParamsValues);
				}
				catch(Exception e) 
				{
					ULog.AppLog.Warning(e, "Erreur à la propagation des paramètres à l'extension «{0}»", p.PluginName);
				}
            }				
		}

		/// <summary>
		/// Informe les plugins qu'une nouvelle session a démarré
		/// </summary>
		public void NewSessionStarted()
		{
			foreach (Plugin p in _PlugInsRef.Values)
			{
				p.NewSessionStarted();
			}
		}

		/// <summary>
		/// Initialisation des plugins après intégration dans l'AD 
		/// </summary>
		public void InitPlugins()
		{
            // add special addons (which are called for each window) to an internal list
            foreach (var PE in GetSortPlugEntries())
            {
                // Window add-ons are stored in sorted-entry order, and GetAddonsForWindow returns
                // them in that order. Calling InitPlugins twice adds them twice.
                if (PE is PluginWindowsAddon)
                {
                    string WindowKey = ((PluginWindowsAddon)PE).WindowToComplete.ToLower();
                    if (!_PluginWindowsAddon.ContainsKey(WindowKey))
                        _PluginWindowsAddon.Add(WindowKey, new List<PluginEntry>());

                    _PluginWindowsAddon[WindowKey].Add(PE);
                }
            }


            // Plugins are initialised after the add-on table is built.
            foreach (Plugin p in _PlugInsRef.Values)
            {
                p.Initialization();
            }

		}

		/// <summary>
		/// Init du contexte de session, appelé à chaque session, après création de lAD dans la singleton des sessions
		/// </summary>
		/// <param name="context"></param>
		public void InitContext(object context)
		{
            foreach (Plugin p in _PlugInsRef.Values)
            {
                p.OnInitContext(context);
            }
		}

		#region IEnumerable Membres

		public IEnumerator GetEnumerator()
		{
			return _PlugInsRef.Values.GetEnumerator();
		}

		#endregion

		/// <summary>
		/// Signature de la méthode appelée lors de la procédure de lecture des plugins
		/// </summary>
		public delegate void LoadedPluginEventHandler(PluginManager Manager, string PluginFileName);

	}
}
