using System;
using System.Collections.Generic;

using RepClient.Utilitaires.ExpSchema;
using TemplateObjet;

namespace RepClient.Utilitaires
{
    /// <summary>
    /// Schéma de réplication exporté d'une installation (magasins, profils, paramètres, services),
    /// importé sur un maître par la commande importschrep
    /// </summary>
    [Serializable]
    public class ExportSchema : SerializableXml<ExportSchema>
    {
        /// <summary>Supprimer les profils, groupes et paramètres existants avant l'import</summary>
        public bool DelProfils;

        /// <summary>Supprimer les services et leurs jetons existants avant l'import</summary>
        public bool DelServices;

        /// <summary>Importer monnaies, sociétés, magasins et groupes de magasins</summary>
        public bool traiterMagasins;

        /// <summary>Importer les profils et leurs paramètres</summary>
        public bool traiterProfils;

        public List<ExpSchemaMonnaie> Monnaies = new List<ExpSchemaMonnaie>();
        public List<ExpSchemaSociete> Societes = new List<ExpSchemaSociete>();
        public List<ExpSchemaMagasin> Magasins = new List<ExpSchemaMagasin>();
        public List<ExpSchemaParams> ParamsMagasin = new List<ExpSchemaParams>();
        public List<ExpSchemaGroupeMagasins> GroupesMagasins = new List<ExpSchemaGroupeMagasins>();
        public List<ExpSchemaProfil> Profils = new List<ExpSchemaProfil>();
        public List<ExpSchemaParams> ParamsProfil = new List<ExpSchemaParams>();
        public List<ExpSchemaGroupeProfils> GroupeProfil = new List<ExpSchemaGroupeProfils>();
        public List<ExpSchemaGroupeProfilsComposition> GroupeProfilsCompositions = new List<ExpSchemaGroupeProfilsComposition>();
        public List<ExpSchemaParams> ParamsBase = new List<ExpSchemaParams>();
        public List<ExpSchemaParams> ParamsMagasinProfil = new List<ExpSchemaParams>();
        public List<ExpSchemaService> Services = new List<ExpSchemaService>();
    }
}
