/*
 * Brings the report elements and report definitions stored in the database in line with the
 * distribution XML resources embedded in the running assembly. AutoUpdate works only on the master
 * node, and only when the stored elements version differs from the current build date. It loads
 * the element library from the database, then reads every embedded resource whose name ends in
 * "pereport.xml". A distributed element is compared with its library copy by exported XML and
 * becomes an insert or an update. A distributed report is compared with the row read by
 * LoadActualEdition, and AddOrReplaceEMEdition turns it into an upsert or a delete, each executed
 * at once on the shared connection.
 */
using System;
using System.Data.Odbc;
using System.Data;
using System.Reflection;

using LoadResources;
using TemplateObjet;
using RepCommon;
using RepGestionBase;
using ManagedReports;
using ManagedReports.Params;
using ManagedReports.Elements;
using ManagedReports.Fichiers;
using ManagedReports.Constantes;
using IOLicence.Distribution;
using RepGestionSQL;
using RepGestionBase.Replication;
using NetworkLayer.Comm;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class AutoUpdateManagedReporting
    {
        /// <summary>
        /// Création d'une instruction permettant d'ajouter un élément d'édition
        /// </summary>
        protected static Instruction AddEMElement(EMElement Element)
        {
            Fields Champs = new Fields();
            // "original" is stored as "1", since Convert.ToInt32(true) is 1, marking the row as
            // coming from the distribution.
            Champs.Add(new Field("UID", Element.UID)
                   , new Field("xml_def", Element.ExportToXml())
                   , new Field("type_element", Element.GetBaseType().ToString())
                   , new Field("original", Convert.ToInt32(true).ToString())
                 );
            Champs.AddLocalisableField("libelle", Element.Name);
            Champs.AddLocalisableField("loc_titre", Element.Title);
            Champs.AddLocalisableField("loc_legend", Element.Legend);

            // The rights row is attached as a child instruction of the element insert, so it is
            // executed together with it.
            InstructionInsert Instruction = new InstructionInsert("mr_element", Champs);
            Instruction.Instructions.Add(new InstructionInsert("mr_element_right"
                                                        , new Field("no_profil", "16384")
                                                        , new Field("can", "1")
                                                        ));

            return Instruction;
        }

        /// <summary>
        /// Création d'une instruction permettant d'actualiser un élément d'édition
        /// </summary>
        protected static Instruction UpdateEMElement(string reference, EMElement Element)
        {
            // Same columns as AddEMElement except "original", so an update leaves that flag on the
            // existing row as it is.
            Fields Champs = new Fields();
            Champs.Add(new Field("UID", Element.UID)
                  , new Field("xml_def", Element.ExportToXml())
                  , new Field("type_element", Element.GetBaseType().ToString())
                );
            Champs.AddLocalisableField("libelle", Element.Name);
            Champs.AddLocalisableField("loc_titre", Element.Title);
            Champs.AddLocalisableField("loc_legend", Element.Legend);

            // The reference is the InternalNo of the row already in the library, which selects the
            // row to overwrite.
            InstructionUpdate Instruction = new InstructionUpdate("mr_element"
                                                    , Champs
                                                    , reference);

            return Instruction;
        }

        /// <summary>
        /// Returns null when there is nothing to do: the report is marked obsolete and is not in
        /// the database.
        /// </summary>
        protected static Instruction AddOrReplaceEMEdition(ReplicationDaemon daemon, EMEdition Edition, EMEdition Actual)
        {
            // A title containing "(obsolète)" means the report must be removed instead of added or
            // updated.
            if (!Edition.Title.ToString().Contains("(obsolète)"))
            {

                if (Actual == null)
                    daemon.Information(LoadPack.StringFormat("Ajout de l'édition «{0}» ...", Edition.Title));
                else
                    daemon.Information(LoadPack.StringFormat("Mise à jour de l'édition «{0}» ...", Actual.Title));

                Fields Champs = new Fields();

                // The options flags are stored as their integer value, and the whole definition
                // goes into xml_def.
                Champs.Add(new Field("No_Profil", RepGestionBase.TProfilDroits.GroupeDossier.ToString())
                        , new Field("Uid_export", Edition.EditionUID)
                        , new Field("Options", Convert.ToString(Convert.ToInt32(Edition.EMOptions)))
                        , new RefXMLField("xml_def", Edition.ToXml())
                        );
                Champs.AddLocalisableField("libelle", Edition.Title);
                Champs.AddLocalisableField("loc_path", Edition.Path);

                // Uid_export is given as the key column, so this one instruction serves both the
                // add and the update cases logged above.
                return new InstInsToUpdate("mr_report"
                                    , new string[] { "Uid_export" }
                                    , Champs);
            }
            else
            {
                if (Actual != null)
                {
                    daemon.Information(LoadPack.StringFormat("Suppression de l'édition «{0}» ...", Actual.Title));

                    // Braces are stripped on both sides before comparing. For example, a stored
                    // uid_export of "{ABC}" gives substr(...,2,3) = "ABC", which matches an
                    // EditionUID of "{ABC}". Erreur is set to false on this instruction.
                    return new InstructionDeleteWithCondition("mr_report", string.Format("substr(uid_export,2,length(uid_export)-2) = '{0}'", Edition.EditionUID.Replace("{", "").Replace("}", ""))) { Erreur = false };
                }

                return null;
            }
        }
        /// <summary>
        /// Reads the stored xml_def of the report with the given export UID as a single scalar and
        /// deserializes it.
        /// </summary>
        protected static EMEdition LoadActualEdition(ProgressTraitment LoadTraitment, IDbConnection sqlConnection, string UID)
        {
            SQLDirectReader Reader = new SQLDirectReader(sqlConnection, "SELECT xml_def FROM mr_report WHERE uid_export = '" + StringSQL.AddSlash(UID) + "'");
            Reader.DatasTraitment += new SQLDirectReader.DataTraitmentEventHandler(SQLDirectReader.ReadScalarDataTraitment);

            Reader.Execute(LoadTraitment);

            // Stays empty when the query returns no value.
            string Params = "";
            if (Reader.ContextReturnData != null)
                Params = Convert.ToString(Reader.ContextReturnData);

            return SerializableXml<EMEdition>.LoadFromXML(Params);
        }

        /// <summary>
        /// Mise à jour automatique des analyses
        /// </summary>
        public static void AutoUpdate(RepDaemon parentDaemon, ProgressTraitment ConversionTraitment, IDbConnection sqlConnection)
        {
            // Skipped on non-master nodes, and when the stored elements version already equals the
            // current build date.
            if (parentDaemon.Config.IsMasterRep && parentDaemon.SqlPool.GetInternalDataValue(ConversionTraitment, sqlConnection, SqlConnectionsPool.InternalDataTypes.EMElementsVersion, "") != parentDaemon.GetCurrentPolarisBuildDate())
            {
                // The matching Exit is in the finally block, so the log level is restored even if
                // an import or an instruction throws.
                parentDaemon.ALogs.Enter(true, "Recherche des modifications d'éléments de base des analyses, et des modifications d'analyses");

                try
                {
                    RepEnvironment env = parentDaemon.CreateEnvironment();
                    // The library is loaded over the same connection that is later used to execute
                    // the instructions.
                    EMElementLibrary library = EMElementLibrary.CreateFromBdd(ConversionTraitment, new SqlDirectConnection(env.Daemon.SqlPool, sqlConnection));

                    Assembly asm = Assembly.GetExecutingAssembly();

                    foreach (string ressource in asm.GetManifestResourceNames())
                        if (ressource.EndsWith("pereport.xml"))
                        {
                            DistributionFile<ElementsDistribution> datas = DistributionFile<ElementsDistribution>.ImportFromXml(asm.GetManifestResourceStream(ressource));

                            // The collection mixes elements and reports. Any other object leaves
                            // Task null and is skipped.
                            foreach (object data in datas.Data.Collection)
                            {
                                Instruction Task = null;

                                if (data is EMElement)
                                {
                                    EMElement Element = (EMElement)data;
                                    EMElement current = library[Element.UID];

                                    if (current == null)
                                    {
                                        env.Daemon.Information(LoadPack.StringFormat("Ajout de l'élément d'édition «{0}»...", Element.Name));
                                        Task = AddEMElement(Element);
                                        // The new element is added to the in-memory library, so a
                                        // later entry with the same UID is found there instead of
                                        // being inserted a second time.
                                        library.Add(Element);
                                    }
                                    else
                                    {
                                        // The distributed element takes the database row number of
                                        // the existing one before the two are compared.
                                        Element.InternalNo = current.InternalNo;

                                        // The comparison is done on the exported XML text, so an
                                        // unchanged element produces no instruction.
                                        if (current.ExportToXml() != Element.ExportToXml())
                                        {
                                            env.Daemon.Information(LoadPack.StringFormat("Remplacement de l'élément d'édition «{0}»...", current.Name));
                                            Task = UpdateEMElement(current.InternalNo, Element);
                                        }
                                    }
                                }
                                else
                                    if (data is EMEdition)
                                    {
                                        EMEdition Edition = (EMEdition)data;
                                        EMEdition current = LoadActualEdition(ConversionTraitment, sqlConnection, Edition.EditionUID);

                                        // The options and author are set before the comparison.
                                        // The stored copy is written with these same values, so an
                                        // unchanged report compares equal on the next run.
                                        Edition.EMOptions |= EMEditionOptions.HideEditionFile;
                                        Edition.EMOptions |= EMEditionOptions.RegenerateXML;
                                        Edition.Author = "Example Software";

                                        // Only a missing or differing report is handed on. For an
                                        // obsolete title, AddOrReplaceEMEdition may still return
                                        // null.
                                        if (current == null || current.ToXml() != Edition.ToXml())
                                        {
                                            Task = AddOrReplaceEMEdition(env.Daemon, Edition, current);
                                        }
                                    }

                                if (Task != null)
                                {
                                    // Each instruction runs in its own Operation as soon as it is
                                    // built, instead of being batched.
                                    new Operation()
                                    {
                                        Instructions = { Task }
                                    }.TraitementOperation(ConversionTraitment, env, sqlConnection);
                                }
                            }
                        }
                }
                finally
                {
                    // Closes the log section opened before the try.
                    parentDaemon.ALogs.Exit();
                }
            }
        }
    }
}
