using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using RepGestionBase;
using RepMetier;

namespace norteRo.Metier.BaseSetup
{
    /// <summary>
    /// Définition stockée (table definitions): an XML document (report, analysis element...)
    /// known by its UID, with its category, its title (libelle), its path in the tree of
    /// definitions, its creator ("%nil%": shared), its revision, and whether it is protected (came
    /// from the licence server, not made on the site).
    /// </summary>
    public partial class MetierDefinitions : CMetier
    {
        /// <summary>
        /// Catégorie d'une définition (definitions.category): one bit each, since
        /// definitions_4_04_01 moved the categories 0, 1, 2, 3 to 1, 2, 4, 8.
        /// </summary>
        public enum Category
        {
            Etats = 1,
            Analyse = 2,
            Report = 4,
            Editions = 8,
            /// <summary>Éléments d'analyse (the «{propriete-…}» ones among them)</summary>
            Elements = 16,
        }

        /// <summary>
        /// Description d'une définition : by UID, with its category, title, path, creator,
        /// revision and the MD5 of its XML (lowercase hexadecimal of the UTF-8 text).
        /// </summary>
        public class FileDescriptor
        {
            public string UID = "";
            public string NoInterne = "";
            public string Libelle = "";
            public Category Category;
            public string Path = "";
            public string Profil = "";
            public long Revision;
            public string MD5 = "";
        }

        /// <summary>
        /// Date (UTC) du dernier changement de la table definitions seen by the service.
        /// </summary>
        public static DateTime DateChange;

        private TClassTable _Definitions;

        protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
        {
            _Definitions = new TClassTable(Parent, new Ref_Definitions(), ContexteCMetier);
            return new[] { _Definitions };
        }

        public override List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            return new List<int>();
        }

        /// <summary>
        /// Descriptions des définitions de la base (those not in quarantine), by UID.
        /// </summary>
        public static Dictionary<string, FileDescriptor> ListAllFilesByUID(ContexteMetier Contexte)
        {
            var files = new Dictionary<string, FileDescriptor>();
            Contexte.SqlForEach("SELECT uid, libelle, revision, md5(COALESCE(def, '')), category, path, creator FROM definitions WHERE quarantaine = 0", r =>
            {
                files[r.GetString(0)] = new FileDescriptor
                {
                    UID = r.GetString(0),
                    Libelle = r.IsDBNull(1) ? "" : r.GetString(1),
                    Revision = r.IsDBNull(2) ? 0 : Convert.ToInt64(r.GetValue(2)),
                    MD5 = r.GetString(3),
                    Category = (Category)Convert.ToInt32(r.GetValue(4)),
                    Path = r.IsDBNull(5) ? "" : r.GetString(5),
                    Profil = r.IsDBNull(6) ? "" : r.GetString(6),
                };
            });
            return files;
        }

        /// <summary>
        /// Descriptions des définitions de cette catégorie, by number: under this path (null:
        /// any), of this creator (null: any; "" the shared ones), with one of these selectors
        /// (null: any; "" those without one), in the bin too when Corbeille.
        /// </summary>
        public static FileDescriptor[] ListFiles(ContexteMetier Contexte, string Path, Category Category, bool Corbeille, string Profil, string[] Selectors)
        {
            var files = new List<FileDescriptor>();
            Contexte.SqlForEach("SELECT uid, libelle, revision, md5(COALESCE(def, '')), category, path, creator FROM definitions" +
                " WHERE category = {0} AND ({1} OR quarantaine = 0) AND ({2}::text IS NULL OR path = {2}) AND ({3}::text IS NULL OR COALESCE(creator, '') = {3})" +
                " AND ({4}::text[] IS NULL OR selector = ANY({4})) ORDER BY no_definitions", r =>
            {
                files.Add(new FileDescriptor
                {
                    UID = r.GetString(0),
                    Libelle = r.IsDBNull(1) ? "" : r.GetString(1),
                    Revision = r.IsDBNull(2) ? 0 : Convert.ToInt64(r.GetValue(2)),
                    MD5 = r.GetString(3),
                    Category = (Category)Convert.ToInt32(r.GetValue(4)),
                    Path = r.IsDBNull(5) ? "" : r.GetString(5),
                    Profil = r.IsDBNull(6) ? "" : r.GetString(6),
                });
            }, (int)Category, Corbeille, Path, Profil, Selectors);
            return files.ToArray();
        }

        /// <summary>
        /// Description d'une définition d'après son XML : the UID is the text of the root's UID
        /// element, the title the first text of its Title element, else of its Name element
        /// (localised texts); an EMEdition is an analysis, an EMSQLElement or EMOperationElement
        /// an analysis element. A text that is not XML, or has no UID, gives UID "".
        /// </summary>
        public static FileDescriptor ResolveFileDescription(string Definition)
        {
            var descriptor = new FileDescriptor();
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                descriptor.MD5 = string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(Definition ?? "")).Select(b => b.ToString("x2")));
            }
            XElement root;
            try
            {
                root = XDocument.Parse(Definition ?? "").Root;
            }
            catch (System.Xml.XmlException)
            {
                return descriptor;
            }
            descriptor.UID = ((string)root.Element("UID") ?? "").Trim();
            switch (root.Name.LocalName)
            {
                case "EMEdition":
                    descriptor.Category = Category.Analyse;
                    break;
                case "EMSQLElement":
                case "EMOperationElement":
                    descriptor.Category = Category.Elements;
                    break;
            }
            XElement titre = root.Element("Title") ?? root.Element("Name");
            if (titre != null)
            {
                XElement texte = titre.Descendants("T").FirstOrDefault();
                descriptor.Libelle = ((string)texte ?? titre.Value).Trim();
            }
            return descriptor;
        }

        /// <summary>
        /// La définition de cet UID, or of this number (no_definitions as text: the reports
        /// scheduled by the cron name theirs so); an unknown key leaves the object in creation
        /// (IsCreation).
        /// </summary>
        public static MetierDefinitions LoadFromDefinitions(ContexteMetier Contexte, string UID)
        {
            var definition = new MetierDefinitions();
            long no = Contexte.SqlGet<long>("SELECT no_definitions FROM definitions WHERE uid = {0} OR no_definitions::text = {0} ORDER BY uid = {0} DESC LIMIT 1", UID ?? "");
            if (no != 0)
            {
                definition.Load(Contexte, no);
            }
            return definition;
        }

        /// <summary>
        /// Numéro de la définition ; null in creation.
        /// </summary>
        public long? GetDefinitionsNoDefinitions()
        {
            return (long?)_Definitions["no_definitions"];
        }

        public string GetDefinitionsLibelle()
        {
            return (string)_Definitions["libelle"];
        }

        public Category GetDefinitionsCategory()
        {
            return (Category)Convert.ToInt32(_Definitions["category"]);
        }

        /// <summary>
        /// XML de la définition ; null in creation.
        /// </summary>
        public string GetDefinitionsDef()
        {
            return (string)_Definitions["def"];
        }

        public int GetDefinitionsRevision()
        {
            return Convert.ToInt32(_Definitions["revision"]);
        }

        /// <summary>
        /// Donne à la définition l'UID, la catégorie, le titre et le chemin de la description.
        /// </summary>
        public void SetDefinitionsFileDescriptor(FileDescriptor Descriptor)
        {
            _Definitions["uid"] = Descriptor.UID;
            _Definitions["category"] = (int)Descriptor.Category;
            _Definitions["libelle"] = Descriptor.Libelle;
            _Definitions["path"] = Descriptor.Path;
        }

        public void SetDefinitionsUID(string UID)
        {
            _Definitions["uid"] = UID;
        }

        public void SetDefinitionsCategory(Category Category)
        {
            _Definitions["category"] = (int)Category;
        }

        public void SetDefinitionsLibelle(string Libelle)
        {
            _Definitions["libelle"] = Libelle;
        }

        public void SetDefinitionsPath(string Path)
        {
            _Definitions["path"] = Path;
        }

        /// <summary>
        /// Créateur de la définition : a profile number, or "%nil%" for a shared one.
        /// </summary>
        public void SetDefinitionsCreator(string Creator)
        {
            _Definitions["creator"] = Creator;
        }

        /// <summary>
        /// Met la définition en corbeille (quarantaine); Sauvegarde writes it.
        /// </summary>
        public void Delete()
        {
            _Definitions.Delete();
        }

        public void SetDefinitionsDef(string Def)
        {
            _Definitions["def"] = Def;
        }

        public void SetDefinitionsIsProtected(bool IsProtected)
        {
            _Definitions["protected"] = IsProtected ? 1 : 0;
        }

        public void SetDefinitionsRevision(int Revision)
        {
            _Definitions["revision"] = Revision;
        }

        /// <summary>
        /// Sélecteur de la définition : the main table its analysis reads.
        /// </summary>
        public void SetDefinitionsSelector(string Selector)
        {
            _Definitions["selector"] = Selector;
        }

        /// <summary>
        /// Met la définition en service, or in the bin (quarantaine); Sauvegarde writes it.
        /// </summary>
        public void SetDefinitionsEnabled(bool Enabled)
        {
            if (Enabled)
                _Definitions.Restore();
            else
                _Definitions.Delete();
        }

        class Ref_Definitions : TRefTable
        {
            public Ref_Definitions() : base("definitions")
            {
                TypeRW = TypeRW.Read;
                EvConstruction += (sender, e) =>
                {
                    e.Parent.SetLecture("revision", 0);
                    e.Parent.SetLecture("protected", 0);
                    e.Parent.SetLecture("category", 0);
                };
            }
        }
    }
}
