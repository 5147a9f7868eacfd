/*
 * On TLR databases, rewrites the layout definition of the etiquette whose label is "etiquette
 * client par défaut". A direct SQL reader first fetches that row's no_etiquette. Only if a value
 * was found does the code build a replicator context, load the etiquettes through
 * MetierEtiquettes, replace their XML definition with a fixed document and save them through the
 * same context. When the row is absent, or the database is not TLR, nothing is written and only
 * the progress step is recorded.
 */
using System;
using System.Text;
using TemplateObjet;
using RepGestionBase;
using RepCommon;
using RepCommon.Constantes;
using RepGestionSQL;
using RepGestionBase.Replication;
using IOLicence;
using norteRo.Metier.BaseSetup;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V4.V4_06
{
    /// <summary>
    /// Mise à jour des étiquettes
    /// </summary>
    public class Etiquette_4_06 : ConversionTable
    {
        /// <summary>
        /// Var table.
        /// </summary>
        /// <value></value>
        protected override string Table
        {
            get
            {
                // The table this conversion is declared for, paired with the version 4.06002
                // returned below.
                return "etiquette";
            }
        }

        /// <summary>
        /// Spécifie la version à joindre
        /// </summary>
        /// <value></value>
        protected override decimal Version { get { return 4.06002m; } }

        /// <summary>
        /// Conversion.
        /// </summary>
        /// <param name="ConversionTraitment">Traitement de la conversion</param>
        /// <param name="Progress">Etat de la conversion</param>
        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            // One progress step in every case, including when no matching etiquette exists.
            Progress.Todo = 1;

            // Only TLR databases get the new default layout; other databases just record progress.
            if (_RepDaemon.IsTLR)
            {
                // Stays empty when the query returns no row, which is the case that skips the
                // update below.
                string noEt = "";
                // The label is a fixed literal formatted into the query text, and the query
                // selects only the key column.
                SQLDirectReader sqlReader = new SQLDirectReader(_SqlConnection,
                                                                String.Format("SELECT no_etiquette FROM etiquette WHERE libelle = '{0}'",
                                                                              "etiquette client par défaut"));
                // The handler assigns noEt only when Read finds a row, so noEt keeps its initial
                // value when the result set is empty.
                sqlReader.DatasTraitment += (Reader, SqlDataResult) =>
                {
                    // Read is called once, so only the first row returned is used; if several rows
                    // carry this label, the query has no ORDER BY to decide which one comes first.
                    if (SqlDataResult.DataReader.Read())
                    {
                        // The key is read as a string and passed unchanged to LoadFromEtiquettes.
                        noEt = SqlDataResult.DataReader.GetString(0);
                    }
                };

                // Runs the query and its handler; noEt is tested only after this call returns.
                sqlReader.Execute(ConversionTraitment);

                // An empty key means no default client etiquette was found, so no context is
                // created and nothing is saved.
                if (noEt != "")
                {
                    // The replicator context is built on the same SQL connection with a fresh
                    // environment and is used both to load and to save the etiquettes.
                    ContexteReplicateur ctxr = new ContexteReplicateur(ConversionTraitment, _RepDaemon.CreateEnvironment(), _SqlConnection);
                    // Loads the etiquettes bound to the key found above.
                    MetierEtiquettes etiquettes = MetierEtiquettes.LoadFromEtiquettes(ctxr, noEt);
                    // The fixed definition has three sections, Normal, Solde and Solde2. Each has
                    // a 70 by 31.75 label, zero label margins, a planche top margin of 11 and zero
                    // paper size. Every field uses Lucida Console 9.75 Regular at X 6: a Client
                    // line at Y 1, 62 by 4.5 and vertically centred, and an address block at Y 8,
                    // 62 by 21. Normal pairs an upper-cased Client with the billing address. Solde
                    // pairs an untransformed Client with the delivery address. Solde2 lists the
                    // billing address before an upper-cased Client, both with Order 1.
                    etiquettes.SetEtiquettesXmlDef("<?xml version='1.0' encoding='utf-16'?><Etiquettes xmlns:xsd='http://www.w3.org/2001/XMLSchema' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'><Libelle /><Normal><BgHelper /><EtiquetteSize><Width>70</Width><Height>31.75</Height></EtiquetteSize><EtiquetteMargins><Left>0</Left><Right>0</Right><Top>0</Top><Bottom>0</Bottom></EtiquetteMargins><PlanchePaperSize><Height>0</Height><PaperName /><RawKind>0</RawKind><Width>0</Width></PlanchePaperSize><PlancheMargins><Left>0</Left><Right>0</Right><Top>11</Top><Bottom>0</Bottom></PlancheMargins><PlancheOrientation>false</PlancheOrientation><PlancheListing>false</PlancheListing><Fields><EtiquetteField><FieldUID>{b8b91ec6-eebd-4601-833f-88c88be8daa0}</FieldUID><FieldUIDLibs>{def23426-de89-4ea1-be55-5d5f725125e5}</FieldUIDLibs><Name>Client</Name><FrameWidth>0</FrameWidth><Orientation>0</Orientation><TextTransformation>Upper</TextTransformation><Symbole>None</Symbole><Alignment>Near</Alignment><LineAlignment>Center</LineAlignment><LibFormat>Longest</LibFormat><Bounds><Location><X>6</X><Y>1</Y></Location><Size><Width>62</Width><Height>4.5</Height></Size><X>6</X><Y>1</Y><Width>62</Width><Height>4.5</Height></Bounds><ForeColorDegradeMode>BackwardDiagonal</ForeColorDegradeMode><BackColorDegradeMode>BackwardDiagonal</BackColorDegradeMode><FrameColorDegradeMode>BackwardDiagonal</FrameColorDegradeMode><AutoCesure>false</AutoCesure><TxtShadow>false</TxtShadow><KeepArticleRef>false</KeepArticleRef><Police>Lucida Console;9.75;Regular</Police><ColorFore1>0;0;0;0;0;0;1;1;1</ColorFore1><ColorFore2>0;0;0;0;0;0;1;1;1</ColorFore2><ColorBack1>255;255;255;0;0;0;0;0;0</ColorBack1><ColorBack2>255;255;255;0;0;0;0;0;0</ColorBack2><ColorFrame1>0;0;0;0;0;0;1;1;1</ColorFrame1><ColorFrame2>0;0;0;0;0;0;1;1;1</ColorFrame2><Order>1</Order></EtiquetteField><EtiquetteField><FieldUID>{48f6b20c-e312-4ac6-bce8-ea55abfdfebf}</FieldUID><FieldUIDLibs>{a36b90c4-b72b-4403-91b8-6c3391590507}</FieldUIDLibs><Name>Adresse de facturation client</Name><FrameWidth>0</FrameWidth><Orientation>0</Orientation><TextTransformation>None</TextTransformation><Symbole>None</Symbole><Alignment>Near</Alignment><LineAlignment>Near</LineAlignment><LibFormat>Longest</LibFormat><Bounds><Location><X>6</X><Y>8</Y></Location><Size><Width>62</Width><Height>21</Height></Size><X>6</X><Y>8</Y><Width>62</Width><Height>21</Height></Bounds><ForeColorDegradeMode>BackwardDiagonal</ForeColorDegradeMode><BackColorDegradeMode>BackwardDiagonal</BackColorDegradeMode><FrameColorDegradeMode>BackwardDiagonal</FrameColorDegradeMode><AutoCesure>false</AutoCesure><TxtShadow>false</TxtShadow><KeepArticleRef>false</KeepArticleRef><Police>Lucida Console;9.75;Regular</Police><ColorFore1>0;0;0;0;0;0;1;1;1</ColorFore1><ColorFore2>0;0;0;0;0;0;1;1;1</ColorFore2><ColorBack1>255;255;255;0;0;0;0;0;0</ColorBack1><ColorBack2>255;255;255;0;0;0;0;0;0</ColorBack2><ColorFrame1>0;0;0;0;0;0;1;1;1</ColorFrame1><ColorFrame2>0;0;0;0;0;0;1;1;1</ColorFrame2><Order>2</Order></EtiquetteField></Fields></Normal><Solde><BgHelper /><EtiquetteSize><Width>70</Width><Height>31.75</Height></EtiquetteSize><EtiquetteMargins><Left>0</Left><Right>0</Right><Top>0</Top><Bottom>0</Bottom></EtiquetteMargins><PlanchePaperSize><Height>0</Height><PaperName /><RawKind>0</RawKind><Width>0</Width></PlanchePaperSize><PlancheMargins><Left>0</Left><Right>0</Right><Top>11</Top><Bottom>0</Bottom></PlancheMargins><PlancheOrientation>false</PlancheOrientation><PlancheListing>false</PlancheListing><Fields><EtiquetteField><FieldUID>{b8b91ec6-eebd-4601-833f-88c88be8daa0}</FieldUID><FieldUIDLibs>{def23426-de89-4ea1-be55-5d5f725125e5}</FieldUIDLibs><Name>Client</Name><FrameWidth>0</FrameWidth><Orientation>0</Orientation><TextTransformation>None</TextTransformation><Symbole>None</Symbole><Alignment>Near</Alignment><LineAlignment>Center</LineAlignment><LibFormat>Longest</LibFormat><Bounds><Location><X>6</X><Y>1</Y></Location><Size><Width>62</Width><Height>4.5</Height></Size><X>6</X><Y>1</Y><Width>62</Width><Height>4.5</Height></Bounds><ForeColorDegradeMode>BackwardDiagonal</ForeColorDegradeMode><BackColorDegradeMode>BackwardDiagonal</BackColorDegradeMode><FrameColorDegradeMode>BackwardDiagonal</FrameColorDegradeMode><AutoCesure>false</AutoCesure><TxtShadow>false</TxtShadow><KeepArticleRef>false</KeepArticleRef><Police>Lucida Console;9.75;Regular</Police><ColorFore1>0;0;0;0;0;0;1;1;1</ColorFore1><ColorFore2>0;0;0;0;0;0;1;1;1</ColorFore2><ColorBack1>255;255;255;0;0;0;0;0;0</ColorBack1><ColorBack2>255;255;255;0;0;0;0;0;0</ColorBack2><ColorFrame1>0;0;0;0;0;0;1;1;1</ColorFrame1><ColorFrame2>0;0;0;0;0;0;1;1;1</ColorFrame2><Order>1</Order></EtiquetteField><EtiquetteField><FieldUID>{f6a0e1b4-231b-429a-aaa8-73fa281f339f}</FieldUID><FieldUIDLibs>{dcae8e50-fd6f-4d9e-b08c-1053892ad4d5}</FieldUIDLibs><Name>Adresse de livraison client</Name><FrameWidth>0</FrameWidth><Orientation>0</Orientation><TextTransformation>None</TextTransformation><Symbole>None</Symbole><Alignment>Near</Alignment><LineAlignment>Near</LineAlignment><LibFormat>Longest</LibFormat><Bounds><Location><X>6</X><Y>8</Y></Location><Size><Width>62</Width><Height>21</Height></Size><X>6</X><Y>8</Y><Width>62</Width><Height>21</Height></Bounds><ForeColorDegradeMode>BackwardDiagonal</ForeColorDegradeMode><BackColorDegradeMode>BackwardDiagonal</BackColorDegradeMode><FrameColorDegradeMode>BackwardDiagonal</FrameColorDegradeMode><AutoCesure>false</AutoCesure><TxtShadow>false</TxtShadow><KeepArticleRef>false</KeepArticleRef><Police>Lucida Console;9.75;Regular</Police><ColorFore1>0;0;0;0;0;0;1;1;1</ColorFore1><ColorFore2>0;0;0;0;0;0;1;1;1</ColorFore2><ColorBack1>255;255;255;0;0;0;0;0;0</ColorBack1><ColorBack2>255;255;255;0;0;0;0;0;0</ColorBack2><ColorFrame1>0;0;0;0;0;0;1;1;1</ColorFrame1><ColorFrame2>0;0;0;0;0;0;1;1;1</ColorFrame2><Order>2</Order></EtiquetteField></Fields></Solde><Solde2><BgHelper /><EtiquetteSize><Width>70</Width><Height>31.75</Height></EtiquetteSize><EtiquetteMargins><Left>0</Left><Right>0</Right><Top>0</Top><Bottom>0</Bottom></EtiquetteMargins><PlanchePaperSize><Height>0</Height><PaperName /><RawKind>0</RawKind><Width>0</Width></PlanchePaperSize><PlancheMargins><Left>0</Left><Right>0</Right><Top>11</Top><Bottom>0</Bottom></PlancheMargins><PlancheOrientation>false</PlancheOrientation><PlancheListing>false</PlancheListing><Fields><EtiquetteField><FieldUID>{48f6b20c-e312-4ac6-bce8-ea55abfdfebf}</FieldUID><FieldUIDLibs>{a36b90c4-b72b-4403-91b8-6c3391590507}</FieldUIDLibs><Name>Adresse de facturation client</Name><FrameWidth>0</FrameWidth><Orientation>0</Orientation><TextTransformation>None</TextTransformation><Symbole>None</Symbole><Alignment>Near</Alignment><LineAlignment>Near</LineAlignment><LibFormat>Longest</LibFormat><Bounds><Location><X>6</X><Y>8</Y></Location><Size><Width>62</Width><Height>21</Height></Size><X>6</X><Y>8</Y><Width>62</Width><Height>21</Height></Bounds><ForeColorDegradeMode>BackwardDiagonal</ForeColorDegradeMode><BackColorDegradeMode>BackwardDiagonal</BackColorDegradeMode><FrameColorDegradeMode>BackwardDiagonal</FrameColorDegradeMode><AutoCesure>false</AutoCesure><TxtShadow>false</TxtShadow><KeepArticleRef>false</KeepArticleRef><Police>Lucida Console;9.75;Regular</Police><ColorFore1>0;0;0;0;0;0;1;1;1</ColorFore1><ColorFore2>0;0;0;0;0;0;1;1;1</ColorFore2><ColorBack1>255;255;255;0;0;0;0;0;0</ColorBack1><ColorBack2>255;255;255;0;0;0;0;0;0</ColorBack2><ColorFrame1>0;0;0;0;0;0;1;1;1</ColorFrame1><ColorFrame2>0;0;0;0;0;0;1;1;1</ColorFrame2><Order>1</Order></EtiquetteField><EtiquetteField><FieldUID>{b8b91ec6-eebd-4601-833f-88c88be8daa0}</FieldUID><FieldUIDLibs>{def23426-de89-4ea1-be55-5d5f725125e5}</FieldUIDLibs><Name>Client</Name><FrameWidth>0</FrameWidth><Orientation>0</Orientation><TextTransformation>Upper</TextTransformation><Symbole>None</Symbole><Alignment>Near</Alignment><LineAlignment>Center</LineAlignment><LibFormat>Longest</LibFormat><Bounds><Location><X>6</X><Y>1</Y></Location><Size><Width>62</Width><Height>4.5</Height></Size><X>6</X><Y>1</Y><Width>62</Width><Height>4.5</Height></Bounds><ForeColorDegradeMode>BackwardDiagonal</ForeColorDegradeMode><BackColorDegradeMode>BackwardDiagonal</BackColorDegradeMode><FrameColorDegradeMode>BackwardDiagonal</FrameColorDegradeMode><AutoCesure>false</AutoCesure><TxtShadow>false</TxtShadow><KeepArticleRef>false</KeepArticleRef><Police>Lucida Console;9.75;Regular</Police><ColorFore1>0;0;0;0;0;0;1;1;1</ColorFore1><ColorFore2>0;0;0;0;0;0;1;1;1</ColorFore2><ColorBack1>255;255;255;0;0;0;0;0;0</ColorBack1><ColorBack2>255;255;255;0;0;0;0;0;0</ColorBack2><ColorFrame1>0;0;0;0;0;0;1;1;1</ColorFrame1><ColorFrame2>0;0;0;0;0;0;1;1;1</ColorFrame2><Order>1</Order></EtiquetteField></Fields></Solde2></Etiquettes>");
                    // Writes the new definition back through the replicator context.
                    etiquettes.Sauvegarde(ctxr, false);
                }
            }
            Progress.Done++;
        }
    }
}
