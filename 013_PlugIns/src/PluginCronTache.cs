/*
 * Describes a plugin entry for a scheduled task. It passes the task's name, type and required
 * rights to the base entry, and adds a category, an image and a visual configuration type name.
 * These are exposed as a categorizable item that is never editable, never always visible and never
 * directly launchable. Its enabled state comes from the entry's rights check.
 */
using System;
using IOLicence;
using TemplateObjet.Interfaces;

namespace PlugIns
{
    public class PluginCronTache : PluginEntry, ICategorizableItem
    {
        /// <summary>
        /// Starts empty; only the constructors taking a category and the CategoryPath setter change
        /// it.
        /// </summary>
        private string _Categorie = "";
        private string _VisualConfigObjectType;
        /// <summary>
        /// Only the overload taking an image sets this; otherwise it stays empty.
        /// </summary>
        private string _Image = "";

        public string Image
        {
            get { return _Image; }
        }

        public string CategoryPath
        {
            get { return this._Categorie; }
            set { this._Categorie = value; }
        }

        public bool AlwaysVisible
        {
            get { return false; }
        }

        public string Id
        {
            // Built by the base entry as parent plugin name, '|', full type name, e.g.
            // 'Asm.Plug|Ns.MyTask'; empty when no type was given, and it needs the parent plugin
            // already set.
            get { return GetUniqueIdentifier(); }
        }

        /// <summary>
        /// The base constructor sets the title to the entry name, since no ReloadTitle handler can
        /// be attached yet; a value set here is replaced by the next RefreshTitles call.
        /// </summary>
        public string Titre
        {
            get { return this._Title; }
            set { this._Title = value; }
        }

        public bool IsEditable
        {
            get { return false; }
        }

        public string TacheCronName
        {
            get
            {
                return this.Name;
            }
        }

        public Type TacheCronObjectType
        {
            get
            {
                return this.CallEntry;
            }
        }

        public string VisualConfigObjectType
        {
            get
            {
                return _VisualConfigObjectType;
            }
        }

        public override bool IsDirectLaunchable()
        {
            return false;
        }

        public PluginCronTache(string TacheCronName, Type TacheCronObjectType, string VisualTCConfigObjectType, string Cat, params CSTRights[] Rights) :
            base(TacheCronName, TacheCronObjectType, Rights)
        {
            this._Categorie = Cat;
            _VisualConfigObjectType = VisualTCConfigObjectType;
        }

        public PluginCronTache(string TacheCronName, Type TacheCronObjectType, string VisualTCConfigObjectType, string Cat, System.String Img, params  CSTRights[] Rights) :
            base(TacheCronName, TacheCronObjectType, Rights)
        {
            this._Categorie = Cat;
            this._Image = Img;
            _VisualConfigObjectType = VisualTCConfigObjectType;
        }

        /// <summary>
        /// Category and image keep their empty defaults.
        /// </summary>
        public PluginCronTache(string TacheCronName, Type TacheCronObjectType, string VisualTCConfigObjectType, params CSTRights[] Rights) :
            base(TacheCronName, TacheCronObjectType, Rights)
        {
            _VisualConfigObjectType = VisualTCConfigObjectType;
        }

        /// <summary>
        /// True when NeededRights is null, false when rights is null, otherwise true if rights
        /// holds at least one needed right.
        /// </summary>
        public bool IsEnabled(Rights rights)
        {
            return ControlRights(rights);
        }
    }
}
