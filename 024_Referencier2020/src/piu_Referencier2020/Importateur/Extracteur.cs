using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using logger;
using norteRo.Metier.Import;
using piu_Referencier2020.Common;
using piu_Referencier2020.Utilitaire;
using RepGestionBase;
using TemplateObjet.ParamsControl;

namespace piu_Referencier2020.Importateur
{
    /// <summary>
    /// Extracteur d'un fichier fournisseur: reads the file line by line with the settings of its
    /// type (option "Separateur", ";" by default; option "LigneEntete": the first line names the
    /// columns and is skipped), turns the supplier's codes into the base's references through
    /// the setting's mappings (ref_mapping), and keeps the codes with no mapping so that their
    /// mapping screens open (GetOpens) before FinEnregistrement writes the result. A setting that
    /// names a mapping setting (MetierReferencier.NoMappageReferencier) takes that one's mappings.
    /// </summary>
    public abstract class Extracteur
    {
        protected readonly IEClient _Client;
        protected readonly IParamsValues _UserParams;
        protected readonly InfoImportation _Info;
        private readonly Dictionary<MetierRefMapping.TypeRefMapping, Dictionary<string, long?>> _Mappings = new Dictionary<MetierRefMapping.TypeRefMapping, Dictionary<string, long?>>();

        protected Extracteur(IEClient Client, IParamsValues UserParams, OptionImp OptionImp, string NoReferencier)
        {
            _Client = Client;
            _UserParams = UserParams;
            NoMappageReferencier = _NoReferencier = NoReferencier ?? "";
            _Info = (OptionImp ?? new OptionImp())[TypeImport];
        }

        public abstract TImp TypeImport { get; }

        /// <summary>
        /// Référencier de l'importation
        /// </summary>
        private readonly string _NoReferencier;

        /// <summary>
        /// Référencier whose mappings translate the codes.
        /// </summary>
        public string NoMappageReferencier { get; private set; }

        public IEClient IExtracteur
        {
            get { return _Client; }
        }

        /// <summary>
        /// Reads the whole file; each line is handed to Lire with a way to take its values by
        /// field name.
        /// </summary>
        public void Importer(string Fichier, ContexteMetier Contexte)
        {
            NoMappageReferencier = Contexte.SqlList<long>("SELECT no_mappage_referencier FROM param_referencier WHERE no_mappage_referencier IS NOT NULL AND no_param_referencier = {0}",
                Convert.ToInt64(_NoReferencier)).Select(n => n.ToString()).DefaultIfEmpty(_NoReferencier).First();
            string separateur = Convert.ToString(_Info.Param("Separateur", ";"));
            bool entete = Convert.ToBoolean(_Info.Param("LigneEntete", false));
            string[] lignes = File.ReadAllLines(Fichier, Encoding.UTF8);
            _Empreinte = Empreinte(Fichier);
            _Client.Log.Log(LogLevel.INFO, "Lecture de «{0}» : {1} ligne(s)", Path.GetFileName(Fichier), lignes.Length);
            for (int i = entete ? 1 : 0; i < lignes.Length; i++)
            {
                if (lignes[i].Trim() == "")
                    continue;
                string[] colonnes = lignes[i].Split(new[] { separateur }, StringSplitOptions.None);
                Lire(Contexte, i + 1, nom =>
                {
                    InfoChamp champ = _Info.Champ(nom);
                    return champ == null ? "" : champ.Extraire(colonnes);
                });
            }
        }

        private string _Empreinte;

        /// <summary>
        /// Name under which an imported file is remembered (internaldatas): its import type and
        /// the SHA-1 of its content, so the same content under another name counts as imported.
        /// </summary>
        private string Empreinte(string Fichier)
        {
            using (var sha = SHA1.Create())
                return "ref_" + (int)TypeImport + "_" + BitConverter.ToString(sha.ComputeHash(File.ReadAllBytes(Fichier))).Replace("-", "").ToLower();
        }

        /// <summary>
        /// True when this file was already imported for this type (FinEnregistrement went through).
        /// </summary>
        public bool ControleDuFichier(ContexteMetier Contexte, string Fichier)
        {
            return Contexte.SqlList<string>("SELECT data_name FROM internaldatas WHERE data_name = {0}", Empreinte(Fichier)).Count > 0;
        }

        /// <summary>
        /// Remembers the file read by Importer as imported, with the date (see ControleDuFichier).
        /// </summary>
        protected void MarqueImporte(ContexteMetier Contexte)
        {
            if (_Empreinte != null)
                Contexte.SqlExecute("INSERT INTO internaldatas (data_name, data_value) VALUES ({0}, {1}) ON CONFLICT (data_name) DO UPDATE SET data_value = EXCLUDED.data_value",
                    _Empreinte, DateTime.Now.ToString("s"));
        }

        /// <summary>
        /// One line of the file: NoLigne from 1, Valeur gives a field's value ("" when the
        /// settings do not place it).
        /// </summary>
        protected abstract void Lire(ContexteMetier Contexte, int NoLigne, Func<string, string> Valeur);

        /// <summary>
        /// La référence de la base pour ce code du fournisseur; null when the setting has no
        /// mapping for it yet (the code is then pending, see GetOpens).
        /// </summary>
        protected long? Mappe(ContexteMetier Contexte, MetierRefMapping.TypeRefMapping Type, string Code)
        {
            Dictionary<string, long?> codes;
            if (!_Mappings.TryGetValue(Type, out codes))
                _Mappings[Type] = codes = new Dictionary<string, long?>();
            long? lien;
            if (!codes.TryGetValue(Code, out lien) || lien == null)
                codes[Code] = lien = Contexte.SqlList<long>("SELECT no_lien FROM ref_mapping WHERE quarantaine = 0 AND no_lien IS NOT NULL AND typemapping = {0} AND no_param_referencier = {1} AND code_mapping = {2}",
                    (int)Type, Convert.ToInt64(NoMappageReferencier), Code).Cast<long?>().FirstOrDefault();
            return lien;
        }

        /// <summary>
        /// Kinds of reference that have codes with no mapping, in the order they were met.
        /// </summary>
        public List<MetierRefMapping.TypeRefMapping> GetOpens()
        {
            return _Mappings.Where(m => m.Value.Values.Any(l => l == null)).Select(m => m.Key).ToList();
        }

        /// <summary>
        /// As GetOpens; with Relire, the pending codes are looked up again first (after the user
        /// mapped them).
        /// </summary>
        public List<MetierRefMapping.TypeRefMapping> GetOpens(ContexteMetier Contexte, bool Relire)
        {
            if (Relire)
                foreach (var type in _Mappings.Keys.ToList())
                    foreach (string code in _Mappings[type].Where(c => c.Value == null).Select(c => c.Key).ToList())
                        Mappe(Contexte, type, code);
            return GetOpens();
        }

        /// <summary>
        /// Writes what was read.
        /// </summary>
        public abstract void FinEnregistrement(ContexteMetier Contexte);

        public void WriteException(Exception Exception)
        {
            _Client.Log.Log(LogLevel.ERR, Exception);
        }
    }
}
