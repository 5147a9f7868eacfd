namespace MReportDesigner.Manager
{
    using System;
    using TemplateObjet.Interfaces;
    using static norteRo.Metier.BaseSetup.MetierDefinitions;
    using IOLicence;

    /// <summary>
    /// Elément affiché dans l'arbre de gestion des état
    /// </summary>
    public class DefinitionItem : ICategorizableItem
    {

        private norteRo.Metier.BaseSetup.MetierDefinitions.Category _Category = Category.Etats;

        private string _NoInterne = "";

        private string _Libelle = "";

        private string _Profil = "";

        private string _Path = "";
        private string _UID = "";
        private string _Image;

        /// <summary>
        /// Only for CreateNewWithImage, so every other entry comes from a descriptor.
        /// </summary>
        private DefinitionItem()
        {
        }





        /// <summary>
        /// Copies the descriptor fields once; the image stays null so the icon comes from the
        /// profile.
        /// </summary>
        public DefinitionItem(FileDescriptor descriptor)
        {
            _Category = descriptor.Category;
            _Libelle = descriptor.Libelle;
            _NoInterne = descriptor.NoInterne;
            _Path = descriptor.Path;
            _Profil = descriptor.Profil;
            _UID = descriptor.UID;
        }


        /// <summary>
        /// Builds an entry with no descriptor, so category stays Etats and path, profile and UID
        /// stay empty, which makes it public.
        /// </summary>
        public static DefinitionItem CreateNewWithImage(string id, string txt, string image)
        {
            return new DefinitionItem()
            {
                _Libelle = txt,
                _NoInterne = id,
                _Image = image
            };
        }

        /// <summary>
        /// Any entry whose internal code starts with "new-" counts as a creation command; the check
        /// is case-sensitive and throws if the code is null.
        /// </summary>
        public bool NewCommand => this._NoInterne.StartsWith("new-");

        #region ICategorizableItem Membres

        /// <summary>
        /// Catégorie de l'objet dans l'arbre
        /// </summary>
        public Category Category => this._Category;

        /// <summary>
        /// Chemin de la catégorie
        /// </summary>
        public string CategoryPath
        {
            get
            {
                return this._Path;
            }
            set
            {
                this._Path = value;
            }
        }

        /// <summary>
        /// ID -> Code interne du rapport
        /// </summary>
        public string Id => this._NoInterne;

        /// <summary>
        /// IsPublic -> le rapport n'a pas de profil
        /// </summary>
        public bool IsPublic => this._Profil == "" || this._Profil == null;

        /// <summary>
        /// Icône du rapport -> Pour le moment c'est soit la version privée ou publique
        /// </summary>
        public string Image
        {
            get
            {
                // An image given at creation takes priority; otherwise the icon follows the
                // profile, matching the IsPublic rule.
                if (_Image != null && _Image != "") return _Image;
                // A null or empty profile means public, so both cases give the public icon.
                if (this._Profil == null || this._Profil == "") return "EditionPublique48";
                return "EditionPrivee48";
            }
        }

        public bool IsEditable => false;

        public bool IsEnabled(Rights Rights)
        {
            return true;
        }

        public string Titre
        {
            get
            {
                return this._Libelle;
            }
            // Assignments are ignored, so the title only ever comes from the label.
            set
            {
            }
        }

        public string UID => this._UID;

        #endregion
    }
}
