/*
 * Adds one predefined label layout, row 270336 of table etiquette, for version 14.0201. CleanUp
 * deletes exactly that row by the same number, so Conversion and CleanUp must keep the same
 * no_etiquette.
 */
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V10_01
{
    class etiquette_14_02 : ConversionTable
    {
        protected override string Table
        {
            get { return "etiquette"; }
        }

        protected override decimal Version
        {
            get
            {
                return new decimal(14.0201);
            }
        }

        /// <summary>
        /// Returns false here, while dispotaille_14_02 in the same folder returns true from this
        /// override.
        /// </summary>
        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {
            // Deletes only row 270336 and leaves every other label in etiquette untouched. It has
            // no effect if the row is absent.
            SQLExecuteCleanUp(CleanUpTraitment, "DELETE FROM etiquette WHERE no_etiquette IN(270336)");
        }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            // Calcul la progression
            Progress.Todo = 1;

            // Values follow the column list: the label text, zero for reduction, debut_edition and
            // decalage, the layout XML for xml_def, and 5 for typeetiquette. The XML has no single
            // quote, so it fits in one SQL string literal; the C# \" become plain double quotes.
            // Normal is 68 by 36 with two centred, 68-wide fields on the same FieldUID. One uses
            // font Code 3 de 9 at 27.75 and spans Y 2 to 24. The other uses Segoe UI 20.25 and
            // spans Y 21 to 29.75. Solde and Solde2 are 50 by 50 with no fields.
            SQLExecuteNoError("INSERT INTO etiquette (no_etiquette, libelle, reduction, debut_edition, decalage, xml_def ,typeetiquette) values(270336, 'code de référence mouvement', 0, 0, 0, '<?xml version=\"1.0\" encoding=\"utf-16\"?><Etiquettes xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"><Libelle /><Normal><BgHelper /><EtiquetteSize><Width>68</Width><Height>36</Height></EtiquetteSize><EtiquetteMargins><Left>0</Left><Right>0</Right><Top>0</Top><Bottom>0</Bottom></EtiquetteMargins><PlanchePaperSize><Height>0</Height><PaperName /><RawKind>0</RawKind><Width>0</Width></PlanchePaperSize><PlancheMargins><Left>1</Left><Right>5</Right><Top>5</Top><Bottom>1</Bottom></PlancheMargins><PlancheOrientation>false</PlancheOrientation><PlancheListing>false</PlancheListing><Fields><EtiquetteField><FieldUID>{3ADE8FC7-255F-47A8-A51D-E00CB05F3535}</FieldUID><FieldUIDLibs /><Name>Code GUID</Name><FrameWidth>0</FrameWidth><Orientation>0</Orientation><TextTransformation>Upper</TextTransformation><EmptyIfZero>false</EmptyIfZero><Symbole>None</Symbole><Alignment>Center</Alignment><LineAlignment>Center</LineAlignment><LibFormat>Longest</LibFormat><Bounds><Location><X>0</X><Y>2</Y></Location><Size><Width>68</Width><Height>22</Height></Size><X>0</X><Y>2</Y><Width>68</Width><Height>22</Height></Bounds><ForeColorDegradeMode>BackwardDiagonal</ForeColorDegradeMode><BackColorDegradeMode>BackwardDiagonal</BackColorDegradeMode><FrameColorDegradeMode>BackwardDiagonal</FrameColorDegradeMode><AutoCesure>false</AutoCesure><TxtShadow>false</TxtShadow><KeepArticleRef>false</KeepArticleRef><Police>Code 3 de 9;27.75;Regular</Police><ColorFore1>0;0;0;0;0;0;1;1;1</ColorFore1><ColorFore2>0;0;0;0;0;0;1;1;1</ColorFore2><ColorBack1>255;255;255;0;0;0;0;0;0</ColorBack1><ColorBack2>255;255;255;0;0;0;0;0;0</ColorBack2><ColorFrame1>0;0;0;0;0;0;1;1;1</ColorFrame1><ColorFrame2>0;0;0;0;0;0;1;1;1</ColorFrame2><Order>1</Order></EtiquetteField><EtiquetteField><FieldUID>{3ADE8FC7-255F-47A8-A51D-E00CB05F3535}</FieldUID><FieldUIDLibs /><Name>Code GUID</Name><FrameWidth>0</FrameWidth><Orientation>0</Orientation><TextTransformation>Upper</TextTransformation><EmptyIfZero>false</EmptyIfZero><Symbole>None</Symbole><Alignment>Center</Alignment><LineAlignment>Center</LineAlignment><LibFormat>Longest</LibFormat><Bounds><Location><X>0</X><Y>21</Y></Location><Size><Width>68</Width><Height>8.75</Height></Size><X>0</X><Y>21</Y><Width>68</Width><Height>8.75</Height></Bounds><ForeColorDegradeMode>BackwardDiagonal</ForeColorDegradeMode><BackColorDegradeMode>BackwardDiagonal</BackColorDegradeMode><FrameColorDegradeMode>BackwardDiagonal</FrameColorDegradeMode><AutoCesure>false</AutoCesure><TxtShadow>false</TxtShadow><KeepArticleRef>false</KeepArticleRef><Police>Segoe UI;20.25;Regular</Police><ColorFore1>0;0;0;0;0;0;1;1;1</ColorFore1><ColorFore2>0;0;0;0;0;0;1;1;1</ColorFore2><ColorBack1>255;255;255;0;0;0;0;0;0</ColorBack1><ColorBack2>255;255;255;0;0;0;0;0;0</ColorBack2><ColorFrame1>0;0;0;0;0;0;1;1;1</ColorFrame1><ColorFrame2>0;0;0;0;0;0;1;1;1</ColorFrame2><Order>1</Order></EtiquetteField></Fields></Normal><Solde><BgHelper /><EtiquetteSize><Width>50</Width><Height>50</Height></EtiquetteSize><EtiquetteMargins><Left>0</Left><Right>0</Right><Top>0</Top><Bottom>0</Bottom></EtiquetteMargins><PlanchePaperSize><Height>0</Height><PaperName /><RawKind>0</RawKind><Width>0</Width></PlanchePaperSize><PlancheMargins><Left>5</Left><Right>5</Right><Top>5</Top><Bottom>5</Bottom></PlancheMargins><PlancheOrientation>false</PlancheOrientation><PlancheListing>false</PlancheListing><Fields /></Solde><Solde2><BgHelper /><EtiquetteSize><Width>50</Width><Height>50</Height></EtiquetteSize><EtiquetteMargins><Left>0</Left><Right>0</Right><Top>0</Top><Bottom>0</Bottom></EtiquetteMargins><PlanchePaperSize><Height>0</Height><PaperName /><RawKind>0</RawKind><Width>0</Width></PlanchePaperSize><PlancheMargins><Left>5</Left><Right>5</Right><Top>5</Top><Bottom>5</Bottom></PlancheMargins><PlancheOrientation>false</PlancheOrientation><PlancheListing>false</PlancheListing><Fields /></Solde2></Etiquettes>', 5);");
        }
    }
}
