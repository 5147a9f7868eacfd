using System;
using System.ComponentModel;
using System.Drawing;
using IOLicence;
using TemplateObjet;
using TemplateObjet.ParamsControl;

// DEFINITION D'UN PLUGIN

namespace PlugIns
{
    /// <summary>
    /// Gère les actions publics et privés d'un plugin (connexion à d'autres plugins)
    /// </summary>
    public abstract class Plugin : System.Collections.IEnumerable
    {
        /// <summary>
        /// L'identifiant de ce plugin (avec l'assembly)
        /// Penser au "." de séparation des noms des propriétés !!
        /// </summary>
        public readonly string PluginName;

        /// <summary>
        /// La priorité de ce plugin. Peu prioritaire = 500. plus à partir de 500 (moins ici)
        /// </summary>
        public readonly int PluginPriority = 500;

        /// <summary>
        /// les liste des autres plugins dont on a besoin
        /// </summary>
        public readonly string[] PluginsNeeded;

        /// <summary>
        /// dépendances d'un plugin (pour le chargement préalable nécessaire d'un plugin)
        /// </summary>
        public readonly string PluginDepend;

        /// <summary>
        /// Filled once from GetEntries in the constructor; the indexer, the enumerator and the
        /// constructor itself iterate it, so GetEntries must not return null.
        /// </summary>
        public readonly PluginEntry[] PluginEntries;

        /// <summary>
        /// Un gestionnaire de plugins qui puisse charger de nouveaux plugins.
        /// </summary>
        internal System.Collections.Generic.List<Plugin> ChildsPlugins = new System.Collections.Generic.List<Plugin>();

        /// <summary>
        /// Trimmed, lower-cased tokens from GetSpecificsNeed, split on ';', ',' or space; for
        /// example "Abc; def,,x" gives {"abc", "def", "x"}. Null means no client-specific
        /// requirement.
        /// </summary>
        private readonly string[] _SpecifiquesClientNeeded;

        /// <summary>
        /// Les options client nécessaire pour utiliser le plugin global. Si le plugin contient plus d'une entrée : c'est à chaque entrée de vérifier.
        /// </summary>
        protected readonly IOLicenceOptions[] _PluginLicenceOptionsNeeded;

        /// <summary>
        /// Ce plugin a-t-il déjà été initialisé (redondance avec les Entries).
        /// </summary>
        private bool _Inited = false;

        /// <summary>
        /// Ensemble des paramètres éditables du plugin. Non instancié si Null : à prendre des extensions ou plugin sans interface utilisateur.
        /// </summary>
        public IParamsValues ParamsValues;

        private PluginManager _Manager = null;

        /// <summary>
        /// Les entrées associées à la classe plugin. Doivent être initialisés dans le constructeur !!! (traitements annexes rapides)
        /// </summary>
        /// <returns>A créer impérativement.</returns>
        protected abstract PluginEntry[] GetEntries();

        /// <summary>
        /// Demander un PluginEntry depuis son nom base uniquement.
        /// </summary>
        public PluginEntry this[string Name]
        {
            get
            {
                // The name is lowered once here, because each entry compares its own lower-cased
                // Name with the argument as given. A null name throws.
                Name = Name.ToLower();

                // The first entry that answers wins, in declaration order. An entry may override
                // SearchPlugEntry to search deeper.
                foreach (PluginEntry P in PluginEntries)
                {
                    PluginEntry CP = P.SearchPlugEntry(Name);
                    if (CP != null)
                        return CP;
                }
                return null;
            }
        }

        public PluginManager Manager
        {
            get
            {
                return _Manager;
            }
        }

        /// <summary>
        /// Liste des options client nécessaires pour l'utilisation du plugin
        /// A appeler dans le constructeur
        /// </summary>
        protected virtual IOLicenceOptions[] GetLicenceNeed()
        {
            return new IOLicenceOptions[] { };
        }

        /// <summary>
        /// Liste des libellés des plugins dont on a besoin & préalable !
        /// Exemple : si on veut utiliser le plugin du LAN, on met "IOLAN.IOLANPlugEntries-LAN"
        /// </summary>
        protected virtual string GetDependPlugin()
        {
            return "";
        }

        protected virtual string GetSpecificsNeed()
        {
            return null;
        }

        public virtual object[] GetFiltersCategories()
        {
            return null;
        }

        public virtual void Registering(PluginManager Manager, bool FullRegister)
        {
        }

        public virtual bool MsgActionProcess(object msgWindow, string[] args, MsgActionEndCallback endCallback)
        {
            return false;
        }

        public class MsgActionEndCallbackArgs
        {
            public bool Success;

            public MsgActionEndCallbackArgs(bool success)
            {
                Success = success;
            }
        }

        public delegate void MsgActionEndCallback(MsgActionEndCallbackArgs results);

        protected virtual void OnInitialization()
        {
        }

        /// <summary>
        /// Initialisation du plugin : ne peut s'appeler qu'une fois : pour des initialisations volumineuses des documents end-points !
        /// Contrairement aux données de PluginEntries
        /// </summary>
        public void Initialization()
        {
            // Only a run that completes sets the flag, so if OnInitialization throws, the next
            // call runs it again.
            if (!_Inited)
            {
                OnInitialization();
                _Inited = true;
            }
        }

        public virtual void OnInitContext(object context)
        {
        }

        protected virtual int GetPriority()
        {
            return 500;
        }

        protected virtual string GetName()
        {
            // The default name is the assembly full name, then ".", then the type full name.
            return this.GetType().Assembly.FullName + "." + this.GetType().FullName;
        }

        /// <summary>
        /// The Get* virtual methods run here, before any derived constructor body, so overrides
        /// must not rely on fields that the derived constructor sets.
        /// </summary>
        public Plugin()
        {
            PluginName = GetName();
            PluginDepend = GetDependPlugin();
            PluginPriority = GetPriority();

            PluginEntries = GetEntries();
            _PluginLicenceOptionsNeeded = GetLicenceNeed();

            string SP = GetSpecificsNeed();

            // A null or empty specifics string leaves the array null, not empty.
            if (SP != null && SP != "")
            {
                System.Collections.Generic.List<string> NewL = new System.Collections.Generic.List<string>();
                // Consecutive separators yield empty tokens, which are dropped below.
                foreach (string S in SP.Split(';', ',', ' '))
                {
                    string Ssp = S.Trim().ToLower();
                    if (Ssp != "")
                        NewL.Add(Ssp);
                }

                _SpecifiquesClientNeeded = NewL.ToArray();
            }
            else
                _SpecifiquesClientNeeded = null;

            // Entries are created before they are bound, so their own constructors see no parent
            // plugin. Launch, ToString and GetUniqueIdentifier on an entry rely on this binding.
            foreach (PluginEntry P in PluginEntries)
                P.SetParentPlugin(this);
        }

        internal void SetPluginManager(PluginManager Manager)
        {
            _Manager = Manager;
        }

        public virtual void SetParamsList(ParamsSet Params)
        {
        }

        public virtual void ApplyParams(IParamsValues ParamsValues)
        {
            this.ParamsValues = ParamsValues;
        }

        /// <summary>
        /// A redéfinir dans le constructeur des plugins lorsqu'ils ne sont pas autorisés dans le mode multi (via magasin).
        /// </summary>
        protected internal virtual bool PluginMonoBoutique()
        {
            // True allows a single-store licence. False requires Magasins > 1.
            return true;
        }

        public virtual bool ControlLicence(IOLicence.IOLicence Licence)
        {
            // When specifics are needed, a null licence or one missing any listed specific fails
            // before options are checked.
            if (_SpecifiquesClientNeeded != null)
            {
                if (Licence == null)
                    return false;

                if (!Licence.ContainsAllSpecifics(_SpecifiquesClientNeeded))
                    return false;
            }

            // With no options needed, Licence is read only when PluginMonoBoutique() returns
            // false, so a mono-store plugin passes even with a null licence.
            if (_PluginLicenceOptionsNeeded == null || _PluginLicenceOptionsNeeded.Length == 0)
                return (PluginMonoBoutique() || Licence.Magasins > 1);
            else
            {
                if (Licence == null)
                    return false;

                return (Licence.ContainsAll(_PluginLicenceOptionsNeeded) && (PluginMonoBoutique() || Licence.Magasins > 1));
            }
        }

        public virtual void NewSessionStarted()
        {
        }

        public override string ToString()
        {
            return LoadResources.LoadPack.Translate(PluginName);
        }

        public virtual object[] GetBaseInstallationObjects()
        {
            return null;
        }

        public virtual string GetFiltersDynamiqueCategories()
        {
            return null;
        }

        #region Members
        public System.Collections.IEnumerator GetEnumerator()
        {
            return PluginEntries.GetEnumerator();
        }

        /// <summary>
        /// Lower priority values sort first, for example 100 before 500. Equal priorities are
        /// ordered by PluginName, so the order stays deterministic.
        /// </summary>
        public static int SortByPriority(Plugin X, Plugin Y)
        {
            if (X.PluginPriority > Y.PluginPriority)
                return 1;

            if (X.PluginPriority < Y.PluginPriority)
                return -1;

            return X.PluginName.CompareTo(Y.PluginName);
        }

        public System.Reflection.Assembly Assembly
        {
            get
            {
                // Returns the assembly that contains this base class, whatever the derived type.
                return System.Reflection.Assembly.GetExecutingAssembly();
            }
        }
        #endregion
    }

    /// <summary>
    /// Description d'un sous-ensemble nécessaire pour découper un plugin.
    /// </summary>
    [TypeConverter(typeof(VTextPluginEntryConverter))]
    public abstract class PluginEntry
    {
        /// <summary>
        /// Handlers are attached after construction, so the RefreshTitles call in the constructor
        /// always finds none and uses Name.
        /// </summary>
        public event PluginEntryAskNameDelegate ReloadTitle;

        public event CustomInfosEventHandler CustomInfos;

        /// <summary>
        /// Envoyer des infos vers les événements Custom
        /// </summary>
        public void RepostCustomInfos()
        {
            // Before the first PostCustomInfos, _LastInfo is null and handlers receive null.
            PostCustomInfos(_LastInfo);
        }

        public void PostCustomInfos(CustomInfosEventArgs Infos)
        {
            _LastInfo = Infos;
            if (CustomInfos != null)
                CustomInfos(this, Infos);
        }

        /// <summary>
        /// Static, so the counter is shared by every entry of every plugin.
        /// </summary>
        private static int NbEntry = 0;

        public class CustomInfosEventArgs
        {
            public string TextInfos = "";
        }

        public delegate void CustomInfosEventHandler(PluginEntry Source, CustomInfosEventArgs Args);

        protected Plugin _ParentPlugin;

        public Plugin ParentPlugin
        {
            get
            {
                return _ParentPlugin;
            }
        }

        /// <summary>
        /// Appel de la classe du plugin (à initialiser impérativement)
        /// </summary>
        public readonly System.Type CallEntry;

        /// <summary>
        /// Informations relatives à l'entrée
        /// </summary>
        public readonly string Name;

        /// <summary>
        /// L'ensemble des droits à appliquer si besoin sur ce plugin
        /// </summary>
        public readonly CSTRights[] NeededRights;

        private CustomInfosEventArgs _LastInfo;

        /// <summary>
        /// Clef de rapatriement d'un nom à partir d'un dictionnaire de traitement de chaîne / ou de lien externe (id ?).. Si -1, pas pris en compte.
        /// </summary>
        public readonly string RefPriority = "";

        protected string _Title = "";

        public PluginEntry(string EntryName, System.Type EntryType, params CSTRights[] Rights) :
            this("", EntryName, EntryType, Rights)
        {
        }

        /// <summary>
        /// Créé une entrée réservée pour un plugin
        /// </summary>
        /// <param name="EntryName">Nom de l'entrée (a être munie du nom du plugin au début !! cf classe Plugin.PluginName).</param>
        /// <param name="EntryType">Type à lancer.</param>
        /// <param name="Rights">Droits minimums requis pour les afficher la lancer. new CSTRight(Null) = accès à tout le monde.</param>
        public PluginEntry(string RefPriority, string EntryName, System.Type EntryType, params CSTRights[] Rights)
        {
            this.RefPriority = RefPriority;

            // A null name falls back to the runtime type name of the entry.
            if (EntryName == null)
                EntryName = this.GetType().ToString();

            Name = EntryName;
            // A name ending in "-" gets a unique counter suffix: "X-" becomes "X-0-", and the next
            // such name "Y-" becomes "Y-1-".
            if (Name.EndsWith("-"))
                Name += (NbEntry++).ToString() + "-";

            CallEntry = EntryType;

            // Null means no rights restriction. A params call with no rights passes an empty
            // array, not null.
            NeededRights = Rights;
            RefreshTitles();
        }

        public virtual void SetParentPlugin(Plugin plug)
        {
            _ParentPlugin = plug;
        }

        public virtual PluginEntry SearchPlugEntry(string SearchedName)
        {
            if (Name.ToLower() == SearchedName)
                return this;
            else
                return null;
        }

        public virtual bool IsDirectLaunchable()
        {
            return true;
        }

        public virtual string GetUniqueIdentifier()
        {
            // The result is "PluginName|CallEntry.FullName", which needs a parent plugin. Without
            // CallEntry it is empty.
            if (CallEntry != null)
            {
                return (ParentPlugin.PluginName) + "|" + CallEntry.FullName;
            }
            return "";
        }

        public virtual void OnThemeChanged()
        {
        }

        public bool ControlRights(IOLicence.Rights Rights)
        {
            if (NeededRights == null)
                return true;

            if (Rights == null)
                return false;

            return Rights.ContainsAtLeastOne(NeededRights);
        }

        public bool ControlLicence(IOLicence.IOLicence Licence)
        {
            // An entry not attached to a plugin passes without any licence.
            if (ParentPlugin == null)
                return true;

            // A null licence is rejected here, even when the parent plugin's own rules would
            // accept it.
            if (Licence == null)
                return false;

            return ParentPlugin.ControlLicence(Licence);
        }

        /// <summary>
        /// True, tout va bien
        /// </summary>
        /// <param name="Licence"></param>
        /// <param name="Rights"></param>
        /// <returns></returns>
        public bool Control(IOLicence.IOLicence Licence, IOLicence.Rights Rights)
        {
            // Rights are checked only when the licence check passes.
            return ControlLicence(Licence) && ControlRights(Rights);
        }

        public virtual void Launch()
        {
            Launch(null);
        }

        public virtual object CreatePluginObject()
        {
            // CallEntry needs a public parameterless constructor.
            return System.Activator.CreateInstance(CallEntry);
        }

        /// <summary>
        /// Lancement générique (comme si on double cliquait dessus)
        /// </summary>
        public virtual void Launch(object Param)
        {
            // Every failure, including a missing manager, a refused check or a type that is not
            // IPluggable, is logged here and never reaches the caller.
            try
            {
                if (!this.Control(_ParentPlugin.Manager.Licence, this.ParentPlugin.Manager.Rights))
                    return;

                if (CallEntry == null)
                    return;

                object NewObj = CreatePluginObject();
                if (NewObj is IPluggable)
                    ((IPluggable)NewObj).RunPlug(this, Param);
                else
                    throw new ArgumentException(LoadResources.LoadPack.Translate("Le plugin n'est pas au format IPluggable : point d'entrée non trouvé !!"));
            }
            catch (System.Exception e)
            {
                logger.ULog.AppLog.Error(e, "Lancement du plugin");
            }
        }

        /// <summary>
        /// relancement générique (comme si on double cliquait dessus)
        /// </summary>
        public virtual object reLaunch(object Param)
        {
            // Returns the created object, or null on refusal, on a missing CallEntry or on any
            // logged exception.
            try
            {
                if (!this.Control(_ParentPlugin.Manager.Licence, this.ParentPlugin.Manager.Rights))
                    return null;

                if (CallEntry == null)
                    return null;

                object NewObj = CreatePluginObject();
                if (NewObj is IPluggable)
                    ((IPluggable)NewObj).RunPlug(this, Param);
                else
                    throw new ArgumentException(LoadResources.LoadPack.Translate("Le plugin n'est pas au format IPluggable : point d'entrée non trouvé !!"));

                return NewObj;
            }
            catch (System.Exception e)
            {
                logger.ULog.AppLog.Error(e, "Lancement du plugin");
            }
            return null;
        }

        public virtual bool RefreshTitles()
        {
            bool updated = false;

            // Returns true only when _Title actually changed. An empty title from the handler
            // falls back to Name.
            if (ReloadTitle != null)
            {
                string newTitle = "";
                ReloadTitle(this, out newTitle);
                if (newTitle == "")
                    newTitle = Name;

                if (_Title != newTitle)
                {
                    updated = true;
                    _Title = newTitle;
                }
            }
            else if (_Title != Name)
            {
                updated = true;
                _Title = Name;
            }

            return updated;
        }

        public override string ToString()
        {
            return _ParentPlugin.ToString() + ", " + _Title;
        }
    }

    public class VTextPluginEntryConverter : TypeConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                return true;
            }
            return base.CanConvertTo(context, destinationType);
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
            {
                return true;
            }
            return base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                return ((PluginEntry)value).GetUniqueIdentifier();
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    public class PluginIcon
    {
        private string _ImagesName = "";

        /// <summary>
        /// Slots 0 to 3 hold sizes 16, 32, 48 and 64. The array is null when there is no base name.
        /// </summary>
        private Image[] _Images;

        public PluginIcon(string IconBaseName)
        {
            _ImagesName = IconBaseName;
            ReloadIcons();
        }

        private Image GetRawImage(int Size)
        {
            // Index = Size / 16 - 1, so 16 maps to 0, 32 to 1, 48 to 2 and 64 to 3.
            int nSize = Size / 16 - 1;
            if (_Images != null && _Images.Length > nSize)
                return _Images[nSize];
            else
                return null;
        }

        public Image GetImage(int Size)
        {
            Image ImageToReach = null;
            int nS = Size;

            // The request snaps down to the nearest stored size, then steps up by 16 until an
            // image is found or 64 is reached. For Size 40 it tries 32, then 48, then 64. Sizes
            // below 16 snap to 16.
            while (ImageToReach == null)
            {
                if (nS >= 64)
                    nS = 64;
                else if (nS >= 48)
                    nS = 48;
                else if (nS >= 32)
                    nS = 32;
                else
                    nS = 16;

                ImageToReach = GetRawImage(nS);
                if (ImageToReach == null)
                {
                    if (nS >= 64)
                        break;
                    else
                        nS += 16;
                }
            }
            if (ImageToReach == null)
                ImageToReach = GetRawImage(64);
            if (ImageToReach == null)
                return null;

            // An image that already fits is returned as the cached instance itself, so disposing
            // it affects later calls. Larger images are scaled into a new bitmap owned by the
            // caller.
            if ((ImageToReach.Width <= Size) && (ImageToReach.Height <= Size))
                return ImageToReach;

            //On recrée une nouvelle image plus petite.
            Bitmap bit = new Bitmap(Size, Size, System.Drawing.Imaging.PixelFormat.Format32bppArgb); //render transparent PNGs

            using (Graphics grp = System.Drawing.Graphics.FromImage(bit))
            {
                grp.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                grp.Clear(Color.Transparent);

                grp.DrawImage(ImageToReach, new Rectangle(0, 0, Size, Size), new Rectangle(0, 0, ImageToReach.Width, ImageToReach.Height), System.Drawing.GraphicsUnit.Pixel);
            }

            return bit;
        }

        public void ReloadIcons()
        {
            if (_ImagesName != "")
            {
                // Reloaded from resources, which lets OnThemeChanged pick up themed images.
                _Images = new Image[4];

                _Images[0] = LoadResources.LoadPack.Images(_ImagesName, 16);
                _Images[1] = LoadResources.LoadPack.Images(_ImagesName, 32);
                _Images[2] = LoadResources.LoadPack.Images(_ImagesName, 48);
                _Images[3] = LoadResources.LoadPack.Images(_ImagesName, 64);
            }
            else
                _Images = null;
        }
    }
}
