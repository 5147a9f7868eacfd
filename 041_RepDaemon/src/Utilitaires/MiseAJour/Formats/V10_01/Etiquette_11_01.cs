/*
 * Adds one predefined label layout to the etiquette table at version 11.0101. Conversion declares
 * one progress step and issues a single INSERT. The whole serialized layout goes into the xml_def
 * column of that row. No script file is run, DoTransaction returns false and CleanUp does nothing.
 */
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V10_01
{
    class etiquette_11_01 : ConversionTable
    {
        /// <summary>
        /// Names the table this step belongs to, which is also the table the INSERT below writes
        /// to.
        /// </summary>
        protected override string Table => "etiquette";

        /// <summary>
        /// At 11.0101, this version falls numerically between fonction_11_01 (11.010) and
        /// app_access_11_01 (11.0106).
        /// </summary>
        protected override decimal Version => 11.0101M;

        protected override bool DoTransaction()
        { return false; }

        /// <summary>
        /// Nothing is dropped or undone for this step.
        /// </summary>
        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {

        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            // A single statement runs, so one step covers the whole conversion.
            Progress.Todo = 1;
            // Inserts row 245760, labelled 'zone', with reduction, debut_edition and decalage set
            // to 0 and typeetiquette set to 2. The XML has three sections. Normal is a 39 by 35
            // label with a left margin of 3 and a top sheet margin of 8. It holds two centred
            // fields that share one FieldUID and the name 'code de zone': the first is Arial 10
            // text at Y 20.3 (Order 1), and the second uses the Code 3 de 9 barcode font at 21.75
            // at Y 12.4 (Order 2). Solde and Solde2 are 50 by 50 layouts with 5-unit sheet margins
            // and no fields. Double quotes are escaped for C#, and the XML holds no single quote,
            // so the SQL literal stays intact.
            SQLExecuteNoError("INSERT INTO etiquette (no_etiquette, libelle, reduction, debut_edition, decalage, xml_def ,typeetiquette) values(245760, 'zone', 0, 0, 0, '<?xml version=\"1.0\" encoding=\"utf - 16\"?><Etiquettes xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"><Libelle /><Normal><BgHelper /><EtiquetteSize><Width>39</Width><Height>35</Height></EtiquetteSize><EtiquetteMargins><Left>3</Left><Right>0</Right><Top>0</Top><Bottom>0</Bottom></EtiquetteMargins><PlanchePaperSize><Height>0</Height><PaperName /><RawKind>0</RawKind><Width>0</Width></PlanchePaperSize><PlancheMargins><Left>0</Left><Right>0</Right><Top>8</Top><Bottom>0</Bottom></PlancheMargins><PlancheOrientation>false</PlancheOrientation><PlancheListing>false</PlancheListing><Fields><EtiquetteField><FieldUID>{1FEABF5A-3503-43EA-9FEE-D274EF73011D}</FieldUID><FieldUIDLibs /><Name>code de zone</Name><FrameWidth>0</FrameWidth><Orientation>0</Orientation><TextTransformation>None</TextTransformation><EmptyIfZero>false</EmptyIfZero><Symbole>None</Symbole><Alignment>Center</Alignment><LineAlignment>Center</LineAlignment><LibFormat>Longest</LibFormat><Bounds><Location><X>2.12913847</X><Y>20.29771</Y></Location><Size><Width>35</Width><Height>5.75000048</Height></Size><X>2.12913847</X><Y>20.29771</Y><Width>35</Width><Height>5.75000048</Height></Bounds><ForeColorDegradeMode>ForwardDiagonal</ForeColorDegradeMode><BackColorDegradeMode>BackwardDiagonal</BackColorDegradeMode><FrameColorDegradeMode>BackwardDiagonal</FrameColorDegradeMode><AutoCesure>false</AutoCesure><TxtShadow>false</TxtShadow><KeepArticleRef>false</KeepArticleRef><Police>Arial;10;Regular</Police><ColorFore1>0;0;0;0;0;0;1;1;1</ColorFore1><ColorFore2>0;0;0;0;0;0;1;1;1</ColorFore2><ColorBack1>255;255;255;0;0;0;0;0;0</ColorBack1><ColorBack2>255;255;255;0;0;0;0;0;0</ColorBack2><ColorFrame1>0;0;0;0;0;0;1;1;1</ColorFrame1><ColorFrame2>0;0;0;0;0;0;1;1;1</ColorFrame2><Order>1</Order></EtiquetteField><EtiquetteField><FieldUID>{1FEABF5A-3503-43EA-9FEE-D274EF73011D}</FieldUID><FieldUIDLibs /><Name>code de zone</Name><FrameWidth>0</FrameWidth><Orientation>0</Orientation><TextTransformation>None</TextTransformation><EmptyIfZero>false</EmptyIfZero><Symbole>None</Symbole><Alignment>Center</Alignment><LineAlignment>Center</LineAlignment><LibFormat>Longest</LibFormat><Bounds><Location><X>2</X><Y>12.416975</Y></Location><Size><Width>35</Width><Height>9</Height></Size><X>2</X><Y>12.416975</Y><Width>35</Width><Height>9</Height></Bounds><ForeColorDegradeMode>BackwardDiagonal</ForeColorDegradeMode><BackColorDegradeMode>BackwardDiagonal</BackColorDegradeMode><FrameColorDegradeMode>BackwardDiagonal</FrameColorDegradeMode><AutoCesure>false</AutoCesure><TxtShadow>false</TxtShadow><KeepArticleRef>false</KeepArticleRef><Police>Code 3 de 9;21.75;Regular</Police><ColorFore1>0;0;0;0;0;0;1;1;1</ColorFore1><ColorFore2>0;0;0;0;0;0;1;1;1</ColorFore2><ColorBack1>255;255;255;0;0;0;0;0;0</ColorBack1><ColorBack2>255;255;255;0;0;0;0;0;0</ColorBack2><ColorFrame1>0;0;0;0;0;0;1;1;1</ColorFrame1><ColorFrame2>0;0;0;0;0;0;1;1;1</ColorFrame2><Order>2</Order></EtiquetteField></Fields></Normal><Solde><BgHelper /><EtiquetteSize><Width>50</Width><Height>50</Height></EtiquetteSize><EtiquetteMargins><Left>0</Left><Right>0</Right><Top>0</Top><Bottom>0</Bottom></EtiquetteMargins><PlanchePaperSize><Height>0</Height><PaperName /><RawKind>0</RawKind><Width>0</Width></PlanchePaperSize><PlancheMargins><Left>5</Left><Right>5</Right><Top>5</Top><Bottom>5</Bottom></PlancheMargins><PlancheOrientation>false</PlancheOrientation><PlancheListing>false</PlancheListing><Fields /></Solde><Solde2><BgHelper /><EtiquetteSize><Width>50</Width><Height>50</Height></EtiquetteSize><EtiquetteMargins><Left>0</Left><Right>0</Right><Top>0</Top><Bottom>0</Bottom></EtiquetteMargins><PlanchePaperSize><Height>0</Height><PaperName /><RawKind>0</RawKind><Width>0</Width></PlanchePaperSize><PlancheMargins><Left>5</Left><Right>5</Right><Top>5</Top><Bottom>5</Bottom></PlancheMargins><PlancheOrientation>false</PlancheOrientation><PlancheListing>false</PlancheListing><Fields /></Solde2></Etiquettes>', 2);");
        }
    }
}
