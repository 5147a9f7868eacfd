/*
 * Brings the analysis elements, analysis editions and definition files embedded in the running
 * assembly into line with what the database holds. The work happens only on the master replicator,
 * and only when the stored build date differs from the current build date. CheckReports builds 60
 * model and 40 criterion property elements from an XML template. It then reads each manifest
 * resource ending in "pereport.xml". It compares each candidate's XML export with the stored copy
 * and imports it only when it is new or different. CheckDefinitions then compares each embedded
 * definition resource with the stored file of the same UID by MD5, and adds, updates or deletes
 * it.
 */
using GestionBase;
using LoadResources;
using ManagedReports.Elements;

using RepGestionBase;

using norteRo.Metier.BaseSetup;

using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Security.Cryptography;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour {
  class AutoUpdateDefinitions {

    #region Gestion des éléments d'analyses en dur dans le code
    /// <summary>
    /// Fills the XML template by position: {0} is "m" or "c", {1} is the index, {2} and {3} are the
    /// long and short labels, and {4} is the table qualifier. The doubled braces produce literal
    /// braces, so modele=true, i=7 gives UID "{propriete-m7}" and SQL field "modele.propriete7".
    /// </summary>
    private static ManagedReports.Elements.EMElement loadpropriete(bool modele, int i) {
      return ManagedReports.Elements.EMSQLElement.FromXml( string.Format( @"<EMSQLElement>
                        <UID>{{propriete-{0}{1}}}</UID>
                        <Name>
                          <Locales>
                            <LocalizableStringElement>
                              <C>fr</C>
                              <T>{2} {1}</T>
                            </LocalizableStringElement>
                          </Locales>
                        </Name>
                        <Title>
                          <Locales>
                            <LocalizableStringElement>
                              <C>fr</C>
                              <T>{3} {1}</T>
                            </LocalizableStringElement>
                          </Locales>
                        </Title>
                        <Legend>
                          <Locales>
                            <LocalizableStringElement>
                              <C>fr</C>
                              <T>{2} {1}</T>
                            </LocalizableStringElement>
                          </Locales>
                        </Legend>
                         <SQLGetRowLibs />
                        <Type>Texte</Type>
                        <PreferedUsing>Data</PreferedUsing>
                        <ElementClass>Classification</ElementClass>
                        <NeedRight>false</NeedRight>
                        <SQLField>
                          <SQLField>{4}.propriete{1}</SQLField>
                        </SQLField>
                      </EMSQLElement>", modele?"m":"c", i,modele?"Propriété modèle" : "Propriété critère" ,modele?"P.Mod" : "P.Crit",modele?"modele" : "critmod" ) );
    }
    #endregion


    /// <summary>
    /// The element library is loaded once from the database and serves as the UID lookup for every
    /// comparison below. Hard-coded properties are processed first, then the embedded report
    /// resources.
    /// </summary>
    private static void CheckReports(ContexteReplicateur ctx) {
      using (ctx.Doing("Analyses et briques élémentaires")) {
        ManagedReports.Elements.EMElementLibrary libelem = ManagedReports.Elements.EMElementLibrary.CreateFromBdd( ctx, /* Personnel*/false );
        Assembly assembly = Assembly.GetExecutingAssembly();

        // Model properties use indexes 1 to 60 inclusive.
        for(int i=1; i<=60; i++) {
          ManagedReports.Elements.EMElement elemcible = loadpropriete( true, i );
          ManagedReports.Elements.EMElement elem = libelem[elemcible.UID];

          // The candidate is localised and flagged Original before its export is compared. The
          // stored copy was imported in this same state, so an unchanged element compares equal
          // and is not reimported.
          elemcible.TransformToLocal( ctx.UserParams );
          elemcible.Original = true;
          // Any difference in the XML text, however small, triggers a full import of the candidate
          // over the stored element.
          if( elem == null || elemcible.ExportToXml() != elem.ExportToXml() ) {
            if( elem == null )
              ctx.Logs.Info( "Création de l'élément d'analyse {0}", elemcible.Title );
            else
              ctx.Logs.Info( "Mise à jour de l'élément d'analyse {0}", elem.Title );
            norteRo.Metier.BaseSetup.MetierDefinitions.Import( ctx, elemcible );
          }
        }
        // Criterion properties use indexes 1 to 40 inclusive. They otherwise follow the same
        // compare-and-import steps as the model loop.
        for( int i = 1; i <= 40; i++ ) {
          ManagedReports.Elements.EMElement elemcible = loadpropriete( false, i );
          ManagedReports.Elements.EMElement elem = libelem[ elemcible.UID ];

          elemcible.TransformToLocal( ctx.UserParams );
          elemcible.Original = true;
          if( elem == null || elemcible.ExportToXml() != elem.ExportToXml() ) {
            if( elem == null )
              ctx.Logs.Info( "Création de l'élément d'analyse {0}", elemcible.Title );
            else
              ctx.Logs.Info( "Mise à jour de l'élément d'analyse {0}", elem.Title );
            norteRo.Metier.BaseSetup.MetierDefinitions.Import( ctx, elemcible );
          }
        }

        foreach( string ress in assembly.GetManifestResourceNames() ) {
          if( ress.EndsWith( "pereport.xml" ) ) {
            // On charge la liste des éléments d'analyse
            ManagedReports.Fichiers.ElementsDistribution elems = IOLicence.Distribution.DistributionFile<ManagedReports.Fichiers.ElementsDistribution>.ImportFromXml(assembly.GetManifestResourceStream( ress ), new RSACryptoServiceProvider[0]).Data;
            // Collection is cast to object[]. Items that are neither an EMElement nor an EMEdition
            // are ignored.
            foreach (object obj in (object[])elems.Collection) {
              if (obj is ManagedReports.Elements.EMElement) {
                EMElement elemCible = (EMElement)obj;
                EMElement elem = libelem[elemCible.UID];

                elemCible.TransformToLocal(ctx.UserParams);
                elemCible.Original = true;
                if (elem == null || elemCible.ExportToXml() != elem.ExportToXml()) {
                  if (elem == null)
                    ctx.Logs.Info("Création de l'élément d'analyse {0}", elemCible.Title);
                  else
                    ctx.Logs.Info("Mise à jour de l'élément d'analyse {0}", elem.Title);
                  MetierDefinitions.Import(ctx, elemCible);
                }
              } else {
                if (obj is ManagedReports.Params.EMEdition) {
                  ManagedReports.Params.EMEdition ediCible = (ManagedReports.Params.EMEdition)obj;
                  ManagedReports.Params.EMEdition edi = null;
                  // The stored edition is looked up by EditionUID. It is deserialised only when a
                  // definition string comes back, otherwise edi stays null and the edition counts
                  // as new.
                  string defstr = MetierDefinitions.LoadFromDefinitions(ctx, ediCible.EditionUID).GetDefinitionsDef();
                  if (defstr != null)
                    edi = SerializableXml<ManagedReports.Params.EMEdition>.LoadFromXMLWithError(defstr);

                  // Options and author are set before comparing because the imported copy carries
                  // these values. Setting them after the comparison would make every stored
                  // edition look different on each run.
                  ediCible.EMOptions |= ManagedReports.Constantes.EMEditionOptions.VariableSelect | ManagedReports.Constantes.EMEditionOptions.VariableSelectAll;
                  ediCible.Author = "Exemple Editeur";
                  if (edi==null || edi.ToXml()!=ediCible.ToXml()) {
                    if (edi == null)
                      ctx.Logs.Info("Création de l'analyse {0}", ediCible.Title);
                    else
                      ctx.Logs.Info("Mise à jour de l'analyse {0}", edi.Title);
                    MetierDefinitions.Import(ctx, ediCible);
                  }
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// All stored definition files are indexed by UID once, so each embedded resource is checked
    /// against this snapshot.
    /// </summary>
    private static void CheckDefinitions(ContexteMetier ctx) {
      using( ctx.Doing( "Définitions" ) ) {
        Dictionary<string, MetierDefinitions.FileDescriptor> dicofiles = MetierDefinitions.ListAllFilesByUID( ctx );
        Assembly assembly = Assembly.GetExecutingAssembly();

        foreach( string ress in assembly.GetManifestResourceNames() ) {
          if( ress.EndsWith( ".xml" ) && ress.Contains( ".Definitions." ) ) {
            string definition = "";
            using( Stream s = assembly.GetManifestResourceStream( ress ) ) {
              using( StreamReader sr = new StreamReader( s ) ) {
                definition = sr.ReadToEnd();
              }
            }
            // The resource text is parsed into a descriptor that supplies the UID, MD5, category,
            // path and label used below.
            MetierDefinitions.FileDescriptor filedesc = MetierDefinitions.ResolveFileDescription( definition );

            // A definition resource without a UID aborts the whole check with an exception, so
            // later resources are not processed.
            if( filedesc.UID == "" ) throw new Exception( LoadPack.StringFormat( "GUID introuvable pour la ressource de définition «{0}»", ress ) );

            // Nothing is done when a file with this UID already exists and its MD5 matches.
            if( !dicofiles.ContainsKey( filedesc.UID ) || dicofiles[filedesc.UID].MD5 != filedesc.MD5 ) {
              // Non-empty content means add or update. Empty content means the stored definition
              // with this UID is to be removed.
              if( definition != "" ) {
                MetierDefinitions metdef;
                if( !dicofiles.ContainsKey(filedesc.UID) ) {
                  metdef = new MetierDefinitions();
                  ctx.Logs.Info( "Ajout de la définition «{0}» ...", filedesc.Libelle );
                } else {
                  metdef = MetierDefinitions.LoadFromDefinitions(ctx,filedesc.UID);
                  // Only stored definitions at revision 0 are overwritten. Any other revision sets
                  // metdef to null, so the stored version is kept.
                  if(metdef.GetDefinitionsRevision()==0) {
                    ctx.Logs.Info("Mise à jour de la définition «{0}» ...", filedesc.Libelle);
                  } else {
                    metdef = null;
                  }
                }
                if (metdef != null) {
                  metdef.SetDefinitionsCreator("%nil%");
                  metdef.SetDefinitionsUID(filedesc.UID);
                  metdef.SetDefinitionsCategory(filedesc.Category);
                  metdef.SetDefinitionsDef(definition);
                  metdef.SetDefinitionsPath(filedesc.Path);
                  metdef.SetDefinitionsLibelle(filedesc.Libelle);
                  metdef.Sauvegarde(ctx, false);
                }
              } else {
                if( dicofiles.ContainsKey( filedesc.UID ) ) {
                  ctx.Logs.Info( "Suppression de la définition «{0}» ...", filedesc.Libelle );
                  MetierDefinitions metdef = MetierDefinitions.LoadFromDefinitions( ctx, filedesc.UID );
                  // Delete only marks the definition; the following Sauvegarde call persists the
                  // removal.
                  metdef.Delete();
                  metdef.Sauvegarde( ctx, false );
                }
              }
            }
          }
        }
      }
    }
    public static void AutoUpdate(ContexteReplicateur ctx) {

      // When no build date is stored, the default passed here is the value that gets compared.
      if( ctx.Daemon.Config.IsMasterRep && ctx.Daemon.GetInternalValue( InternalDataTypes.BuildDate, "" ) != (ctx.Daemon as RepDaemon).GetCurrentPolarisBuildDate() ) {
        // Reports are checked before definitions, both inside one logged step.
        using( ctx.LogDoing( "Recherche des modifications de définitions" ) ) {
          CheckReports( ctx );
          CheckDefinitions( ctx );
        }
      }
    }
  }
}
