/*
 * On databases whose daemon reports IsTLR, builds one default client label through
 * MetierEtiquettes. The label gets a translated name, the Client label type and an inline XML
 * layout. It is saved with a ContexteReplicateur made from the conversion progress object, a new
 * environment and the conversion's own SQL connection. Other databases get no record. In both
 * cases the step reports a single unit of progress, so the updater sees it finished either way.
 */
using System;
using norteRo.Metier.BaseSetup;
using LoadResources;
using TemplateObjet;
using RepGestionBase;
using RepCommon;
using RepMetier;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V4.V4_05
{
    public class Etiquette_4_05 : ConversionTable
    {
		/// <summary>
		/// Table name given to the ConversionTable base; Conversion below never reads it, because
		/// the record goes through MetierEtiquettes.Sauvegarde rather than SQL on this name.
		/// </summary>
		protected override string Table
		{
			get
			{
				return "etiquette";
			}
		}

		/// <summary>
		/// 4.05000m is the decimal 4.05; the trailing zeros only set the scale, and the cast to
		/// decimal changes nothing since the literal already is one.
		/// </summary>
		protected override decimal Version
		{
			get
			{
				return (decimal)4.05000m;
			}
		}

		protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment,ConversionTable.ProgressConversion Progress)
		{
			// One unit of work; Done is raised after the IsTLR block, so the unit counts as done
			// whether or not a label was created.
			Progress.Todo = 1;
			// Only IsTLR databases receive the default label; no existing label is looked up here
			// before the new one is built.
			if (_RepDaemon.IsTLR)
			{
				var lMetierEtiquette = new MetierEtiquettes ();
				// The French text is the key handed to LoadPack.Translate, so the stored name is
				// whatever translation is active when the conversion runs, not necessarily this
				// wording.
				lMetierEtiquette.SetEtiquettesLibelle(
					LoadResources.LoadPack.Translate ("Etiquette client par défaut")
				);
				// Marks the label as a client label, in line with the Client and client-address
				// fields named in the layout below.
				lMetierEtiquette.SetEtiquettesTypeEtiquette(
					RepCommon.TypeEtiquette.Client
				);
				// Layout with three sections. Normal and Solde share a 70 by 31.75 label with a
				// top sheet margin of 11, a Client field at (1,1) sized 67 by 4.5, and an address
				// field at (1,6) sized 67 by 25. Normal uses 'Adresse de facturation client';
				// Solde uses 'Adresse de livraison client' at X 1.08. Example: 1 + 4.5 = 5.5 ends
				// the name above 6, and 6 + 25 = 31 stays inside 31.75. Solde2 is 97 by 38.5, with
				// sheet margins 5, 5, 15, 15 and only the Client field, 91.5 wide. Every field
				// uses Arial 12 Regular.
				lMetierEtiquette.SetEtiquettesXmlDef("<?xml version='1.0' encoding='utf-16'?><Etiquettes xmlns:xsd='http://www.w3.org/2001/XMLSchema' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'><Libelle /><Normal><BgHelper /><EtiquetteSize><Width>70</Width><Height>31.75</Height></EtiquetteSize><EtiquetteMargins><Left>0</Left><Right>0</Right><Top>0</Top><Bottom>0</Bottom></EtiquetteMargins><PlanchePaperSize><Height>0</Height><PaperName /><RawKind>0</RawKind><Width>0</Width></PlanchePaperSize><PlancheMargins><Left>0</Left><Right>0</Right><Top>11</Top><Bottom>0</Bottom></PlancheMargins><PlancheOrientation>false</PlancheOrientation><PlancheListing>false</PlancheListing><Fields><EtiquetteField><FieldUID>{b8b91ec6-eebd-4601-833f-88c88be8daa0}</FieldUID><FieldUIDLibs>{def23426-de89-4ea1-be55-5d5f725125e5}</FieldUIDLibs><Name>Client</Name><FrameWidth>0</FrameWidth><Orientation>0</Orientation><TextTransformation>None</TextTransformation><Symbole>None</Symbole><Alignment>Near</Alignment><LineAlignment>Center</LineAlignment><LibFormat>Longest</LibFormat><Bounds><Location><X>1</X><Y>1</Y></Location><Size><Width>67</Width><Height>4.5</Height></Size><X>1</X><Y>1</Y><Width>67</Width><Height>4.5</Height></Bounds><ForeColorDegradeMode>BackwardDiagonal</ForeColorDegradeMode><BackColorDegradeMode>BackwardDiagonal</BackColorDegradeMode><FrameColorDegradeMode>BackwardDiagonal</FrameColorDegradeMode><AutoCesure>false</AutoCesure><TxtShadow>false</TxtShadow><KeepArticleRef>false</KeepArticleRef><Police>Arial;12;Regular</Police><ColorFore1>0;0;0;0;0;0;1;1;1</ColorFore1><ColorFore2>0;0;0;0;0;0;1;1;1</ColorFore2><ColorBack1>255;255;255;0;0;0;0;0;0</ColorBack1><ColorBack2>255;255;255;0;0;0;0;0;0</ColorBack2><ColorFrame1>0;0;0;0;0;0;1;1;1</ColorFrame1><ColorFrame2>0;0;0;0;0;0;1;1;1</ColorFrame2><Order>1</Order></EtiquetteField><EtiquetteField><FieldUID>{48f6b20c-e312-4ac6-bce8-ea55abfdfebf}</FieldUID><FieldUIDLibs>{d1d80a8b-244c-4204-b01e-a5c9adcf2d11}</FieldUIDLibs><Name>Adresse de facturation client</Name><FrameWidth>0</FrameWidth><Orientation>0</Orientation><TextTransformation>None</TextTransformation><Symbole>None</Symbole><Alignment>Near</Alignment><LineAlignment>Far</LineAlignment><LibFormat>Longest</LibFormat><Bounds><Location><X>1</X><Y>6</Y></Location><Size><Width>67</Width><Height>25</Height></Size><X>1</X><Y>6</Y><Width>67</Width><Height>25</Height></Bounds><ForeColorDegradeMode>BackwardDiagonal</ForeColorDegradeMode><BackColorDegradeMode>BackwardDiagonal</BackColorDegradeMode><FrameColorDegradeMode>BackwardDiagonal</FrameColorDegradeMode><AutoCesure>false</AutoCesure><TxtShadow>false</TxtShadow><KeepArticleRef>false</KeepArticleRef><Police>Arial;12;Regular</Police><ColorFore1>0;0;0;0;0;0;1;1;1</ColorFore1><ColorFore2>0;0;0;0;0;0;1;1;1</ColorFore2><ColorBack1>255;255;255;0;0;0;0;0;0</ColorBack1><ColorBack2>255;255;255;0;0;0;0;0;0</ColorBack2><ColorFrame1>0;0;0;0;0;0;1;1;1</ColorFrame1><ColorFrame2>0;0;0;0;0;0;1;1;1</ColorFrame2><Order>2</Order></EtiquetteField></Fields></Normal><Solde><BgHelper /><EtiquetteSize><Width>70</Width><Height>31.75</Height></EtiquetteSize><EtiquetteMargins><Left>0</Left><Right>0</Right><Top>0</Top><Bottom>0</Bottom></EtiquetteMargins><PlanchePaperSize><Height>0</Height><PaperName /><RawKind>0</RawKind><Width>0</Width></PlanchePaperSize><PlancheMargins><Left>0</Left><Right>0</Right><Top>11</Top><Bottom>0</Bottom></PlancheMargins><PlancheOrientation>false</PlancheOrientation><PlancheListing>false</PlancheListing><Fields><EtiquetteField><FieldUID>{b8b91ec6-eebd-4601-833f-88c88be8daa0}</FieldUID><FieldUIDLibs>{def23426-de89-4ea1-be55-5d5f725125e5}</FieldUIDLibs><Name>Client</Name><FrameWidth>0</FrameWidth><Orientation>0</Orientation><TextTransformation>None</TextTransformation><Symbole>None</Symbole><Alignment>Near</Alignment><LineAlignment>Center</LineAlignment><LibFormat>Longest</LibFormat><Bounds><Location><X>1</X><Y>1</Y></Location><Size><Width>67</Width><Height>4.5</Height></Size><X>1</X><Y>1</Y><Width>67</Width><Height>4.5</Height></Bounds><ForeColorDegradeMode>BackwardDiagonal</ForeColorDegradeMode><BackColorDegradeMode>BackwardDiagonal</BackColorDegradeMode><FrameColorDegradeMode>BackwardDiagonal</FrameColorDegradeMode><AutoCesure>false</AutoCesure><TxtShadow>false</TxtShadow><KeepArticleRef>false</KeepArticleRef><Police>Arial;12;Regular</Police><ColorFore1>0;0;0;0;0;0;1;1;1</ColorFore1><ColorFore2>0;0;0;0;0;0;1;1;1</ColorFore2><ColorBack1>255;255;255;0;0;0;0;0;0</ColorBack1><ColorBack2>255;255;255;0;0;0;0;0;0</ColorBack2><ColorFrame1>0;0;0;0;0;0;1;1;1</ColorFrame1><ColorFrame2>0;0;0;0;0;0;1;1;1</ColorFrame2><Order>1</Order></EtiquetteField><EtiquetteField><FieldUID>{f6a0e1b4-231b-429a-aaa8-73fa281f339f}</FieldUID><FieldUIDLibs>{05596727-9fa2-4e66-bad7-4e3dfe530acc}</FieldUIDLibs><Name>Adresse de livraison client</Name><FrameWidth>0</FrameWidth><Orientation>0</Orientation><TextTransformation>None</TextTransformation><Symbole>None</Symbole><Alignment>Near</Alignment><LineAlignment>Far</LineAlignment><LibFormat>Longest</LibFormat><Bounds><Location><X>1.08</X><Y>6</Y></Location><Size><Width>67</Width><Height>25</Height></Size><X>1.08</X><Y>6</Y><Width>67</Width><Height>25</Height></Bounds><ForeColorDegradeMode>BackwardDiagonal</ForeColorDegradeMode><BackColorDegradeMode>BackwardDiagonal</BackColorDegradeMode><FrameColorDegradeMode>BackwardDiagonal</FrameColorDegradeMode><AutoCesure>false</AutoCesure><TxtShadow>false</TxtShadow><KeepArticleRef>false</KeepArticleRef><Police>Arial;12;Regular</Police><ColorFore1>0;0;0;0;0;0;1;1;1</ColorFore1><ColorFore2>0;0;0;0;0;0;1;1;1</ColorFore2><ColorBack1>255;255;255;0;0;0;0;0;0</ColorBack1><ColorBack2>255;255;255;0;0;0;0;0;0</ColorBack2><ColorFrame1>0;0;0;0;0;0;1;1;1</ColorFrame1><ColorFrame2>0;0;0;0;0;0;1;1;1</ColorFrame2><Order>2</Order></EtiquetteField></Fields></Solde><Solde2><BgHelper /><EtiquetteSize><Width>97</Width><Height>38.5</Height></EtiquetteSize><EtiquetteMargins><Left>3</Left><Right>0</Right><Top>0</Top><Bottom>0</Bottom></EtiquetteMargins><PlanchePaperSize><Height>0</Height><PaperName /><RawKind>0</RawKind><Width>0</Width></PlanchePaperSize><PlancheMargins><Left>5</Left><Right>5</Right><Top>15</Top><Bottom>15</Bottom></PlancheMargins><PlancheOrientation>false</PlancheOrientation><PlancheListing>false</PlancheListing><Fields><EtiquetteField><FieldUID>{b8b91ec6-eebd-4601-833f-88c88be8daa0}</FieldUID><FieldUIDLibs>{def23426-de89-4ea1-be55-5d5f725125e5}</FieldUIDLibs><Name>Client</Name><FrameWidth>0</FrameWidth><Orientation>0</Orientation><TextTransformation>None</TextTransformation><Symbole>None</Symbole><Alignment>Near</Alignment><LineAlignment>Center</LineAlignment><LibFormat>Longest</LibFormat><Bounds><Location><X>0.999998152</X><Y>3.4729495</Y></Location><Size><Width>91.5</Width><Height>4.5</Height></Size><X>0.999998152</X><Y>3.4729495</Y><Width>91.5</Width><Height>4.5</Height></Bounds><ForeColorDegradeMode>BackwardDiagonal</ForeColorDegradeMode><BackColorDegradeMode>BackwardDiagonal</BackColorDegradeMode><FrameColorDegradeMode>BackwardDiagonal</FrameColorDegradeMode><AutoCesure>false</AutoCesure><TxtShadow>false</TxtShadow><KeepArticleRef>false</KeepArticleRef><Police>Arial;12;Regular</Police><ColorFore1>0;0;0;0;0;0;1;1;1</ColorFore1><ColorFore2>0;0;0;0;0;0;1;1;1</ColorFore2><ColorBack1>255;255;255;0;0;0;0;0;0</ColorBack1><ColorBack2>255;255;255;0;0;0;0;0;0</ColorBack2><ColorFrame1>0;0;0;0;0;0;1;1;1</ColorFrame1><ColorFrame2>0;0;0;0;0;0;1;1;1</ColorFrame2><Order>1</Order></EtiquetteField></Fields></Solde2></Etiquettes>"
				);
				// The context is built on this conversion's _SqlConnection and its
				// ConversionTraitment, so the save runs on the same connection the updater is
				// converting, with a fresh environment from CreateEnvironment.
				lMetierEtiquette.Sauvegarde (new ContexteReplicateur (
					ConversionTraitment,
					this._RepDaemon.CreateEnvironment(),
					this._SqlConnection
				));
			}
			Progress.Done++;
		}    
    }
}
