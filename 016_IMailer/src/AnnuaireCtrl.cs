/*
 * Lets the user search one directory across client members, shop user profiles, suppliers and
 * supplier contacts, and shows each hit as an HTML block. The class plugs into the SqlSearcher
 * base by overriding four hooks. GetSqlQueries supplies the queries, GetSqlSearchFields picks
 * which columns are searched, GetCSS adds style rules, and FormatAnswer renders one result row.
 * FormatAnswer reads columns by position, so every query must return the same 18 columns in the
 * same order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Net;
using System.Text;
using System.Windows.Forms;
using LienSGBDM.UIs;
using LoadResources;
using RepGestionSQL;

namespace IMailer
{
	public class AnnuaireCtrl : SqlSearcher
	{
		#region Constructor & destructor

		public AnnuaireCtrl()
		{
			InitializeComponent();
		}
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Disposes the designer container only on an explicit dispose, then always lets the base
		/// release its own resources.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Code généré par le Concepteur Windows.Forms
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		}
		#endregion
		#endregion

		/// <summary>
		/// Builds four queries whose columns line up by position: 0 name, 1 first name, 2 ident, 3
		/// mail, 4 and 5 phones, 6 fax, 7 and 8 extra mails, 9 company, 10 to 12 address lines, 13
		/// postal code, 14 city, 15 province, 16 country, 17 row key.
		/// </summary>
		protected override SQLSelectQuery[] GetSqlQueries()
		{
			SQLSelectQuery Clients = new SQLSelectQuery( 0 );	//0==client
			Clients.AddSelectField( "m.nom" );
			Clients.AddSelectField( "m.prenom" );
			Clients.AddSelectField( "m.ident" );
			Clients.AddSelectField( "m.mail" );
			Clients.AddSelectField( "m.tel1" );
			Clients.AddSelectField( "m.tel2" );
			// Empty string literals fill slots that this source has no column for, so that later
			// columns keep their positions.
			Clients.AddSelectField( "''" );
			Clients.AddSelectField( "''" );
			Clients.AddSelectField( "''" );
			Clients.AddSelectField( "a.raisonsociale" );
			Clients.AddSelectField( "a.adresse1" );
			Clients.AddSelectField( "a.adresse2" );
			Clients.AddSelectField( "a.adresse3" );
			Clients.AddSelectField( "a.code_postal" );
			Clients.AddSelectField( "a.ville" );
			Clients.AddSelectField( "pa.province" );
			// The country is upper-cased in SQL, so it shows in capitals in the rendered address.
			Clients.AddSelectField( "UPPER(pa.pays)" );
			Clients.AddSelectField( "m.no_membre" );

			// LEFT JOINs keep members who have no family, address or country row, and the missing
			// columns come back empty.
			Clients.FromClause = "membre AS m"
				+ " LEFT JOIN familleclient AS fc ON (fc.no_familleclient = m.no_familleclient)"
				+ " LEFT JOIN adresses AS a ON (a.no_adresses = fc.no_adresses)"
				+ " LEFT JOIN pays AS pa ON (pa.no_pays = a.no_pays)";


			// In shop profiles, the user name fills the name slot and the extension ("poste")
			// fills the second phone slot.
			SQLSelectQuery Magasins = new SQLSelectQuery( 1 );	//1==magasins
			Magasins.AddSelectField( "p.utilisateur" );
			Magasins.AddSelectField( "''" );
			Magasins.AddSelectField( "''" );
			Magasins.AddSelectField( "p.email" );
			Magasins.AddSelectField( "p.tel" );
			Magasins.AddSelectField( "p.poste" );
			Magasins.AddSelectField( "''" );
			Magasins.AddSelectField( "''" );
			Magasins.AddSelectField( "''" );
			Magasins.AddSelectField( "m.nom" );
			Magasins.AddSelectField( "m.adresse1" );
			Magasins.AddSelectField( "m.adresse2" );
			Magasins.AddSelectField( "m.adresse3" );
			Magasins.AddSelectField( "m.code_postal" );
			Magasins.AddSelectField( "m.ville" );
			Magasins.AddSelectField( "pa.province" );
			Magasins.AddSelectField( "UPPER(pa.pays)" );
			Magasins.AddSelectField( "no_profil" );

			Magasins.FromClause = "profil AS p"
				+ " LEFT JOIN magasin AS m ON (m.no_magasin = p.no_magasin)"
				+ " LEFT JOIN pays AS pa ON (pa.no_pays = m.no_pays)";


			// Suppliers use fax and two more mail columns in slots 6 to 8, and leave slot 9 empty
			// because the supplier name already sits in slot 0.
			SQLSelectQuery CoordFourn = new SQLSelectQuery( 2 );	//2==fourn
			CoordFourn.AddSelectField( "f.nom" );
			CoordFourn.AddSelectField( "''" );
			CoordFourn.AddSelectField( "''" );
			CoordFourn.AddSelectField( "f.mail_sc" );
			CoordFourn.AddSelectField( "f.tel1" );
			CoordFourn.AddSelectField( "f.tel2" );
			CoordFourn.AddSelectField( "f.fax" );
			CoordFourn.AddSelectField( "f.mail_sl" );
			CoordFourn.AddSelectField( "f.mail_su" );
			CoordFourn.AddSelectField( "''" );
			CoordFourn.AddSelectField( "f.adresse1" );
			CoordFourn.AddSelectField( "f.adresse2" );
			CoordFourn.AddSelectField( "f.adresse3" );
			CoordFourn.AddSelectField( "f.code_postal" );
			CoordFourn.AddSelectField( "f.ville" );
			CoordFourn.AddSelectField( "pa.province" );
			CoordFourn.AddSelectField( "UPPER(pa.pays)" );
			CoordFourn.AddSelectField( "no_fournisseur" );

			CoordFourn.FromClause = "fournisseur AS f"
				+ " LEFT JOIN pays AS pa ON (pa.no_pays = f.no_pays)";


			// Shares category code 2 with the supplier query, so supplier contacts are grouped
			// with suppliers.
			SQLSelectQuery CoordFournCom = new SQLSelectQuery( 2 );	//2==fourn 
			CoordFournCom.AddSelectField( "cf.nom" );
			CoordFournCom.AddSelectField( "cf.prenom" );
			CoordFournCom.AddSelectField( "''" );
			CoordFournCom.AddSelectField( "cf.mail1" );
			CoordFournCom.AddSelectField( "cf.tel1" );
			CoordFournCom.AddSelectField( "cf.tel2" );
			CoordFournCom.AddSelectField( "cf.fax" );
			CoordFournCom.AddSelectField( "cf.mail2" );
			CoordFournCom.AddSelectField( "''" );
			CoordFournCom.AddSelectField( "''" );
			CoordFournCom.AddSelectField( "cf.adresse1" );
			CoordFournCom.AddSelectField( "cf.adresse2" );
			CoordFournCom.AddSelectField( "cf.adresse3" );
			CoordFournCom.AddSelectField( "cf.code_postal" );
			CoordFournCom.AddSelectField( "cf.ville" );
			CoordFournCom.AddSelectField( "pa.province" );
			CoordFournCom.AddSelectField( "UPPER(pa.pays)" );
			CoordFournCom.AddSelectField( "no_contactfournisseur" );

			CoordFournCom.FromClause = "contactfournisseur AS cf"
				+ " LEFT JOIN pays AS pa ON (pa.no_pays = cf.no_pays)";

			return new SQLSelectQuery[] { Clients, Magasins, CoordFourn, CoordFournCom };
		}

		#region SQL mapping
		/// <summary>
		/// Only the first nine columns (name through third mail) are searched. Placeholders and
		/// names starting with "no_" are dropped. For Clients, the nine columns include three "''"
		/// entries, so six fields come back. For suppliers, two placeholders leave seven.
		/// </summary>
		protected override string[] GetSqlSearchFields( SQLSelectQuery Query )
		{
			List<string> SelectFields = new List<string>();
			int firstLineFields = 9;
			foreach( string fldName in Query.GetSelectFieldsCopy() )
			{
				if( !fldName.StartsWith( "no_" ) && fldName!="''" )
					SelectFields.Add( fldName );		// copy this field
				// The counter drops for every column, including skipped ones, so the cut is by
				// position and not by how many fields were kept.
				firstLineFields--;
				if( firstLineFields<=0 )
					break;//st lines done
			}
			return SelectFields.ToArray();
		}
		#endregion


		#region HTMLetisation
		/// <summary>
		/// The base rules are written first, so these later rules override base rules of equal
		/// specificity.
		/// </summary>
		protected override void GetCSS( StringBuilder HTMLOut )
		{
			base.GetCSS( HTMLOut );
			HTMLOut.AppendLine( "tr { vertical-align: top; }" );
			HTMLOut.AppendLine( "li { padding: 1ex 0; margin: 0; }" );
			HTMLOut.AppendLine( "td { padding: 0 0.5em; margin: 0 }" );
			HTMLOut.AppendLine( ".re { padding: 0 0.5em; margin: 0 }" );
		}

		/// <summary>
		/// Writes a highlighted title, then a two-column table: contact lines on the left and the
		/// address block on the right.
		/// </summary>
		protected override void FormatAnswer( StringBuilder HTMLOut, Dictionary<string, bool> SearchedWords, IDataReader Result )
		{
			#region Entete 
			HTMLOut.AppendLine( "<div class=\"ipt\">" );

			HTMLOut.AppendLine( "<div class=\"re\">" );
			// The title is ident, name and first name. For example, ident "ab", name "Dupont" and
			// first name "Jean" give "AB DUPONT jean".
			string r_nom = Result.GetString( 2 ).ToUpper() + " " + Result.GetString( 0 ).ToUpper() + " " + Result.GetString( 1 ).ToLower();
			HTMLOut.AppendLine( HighLight( SearchedWords, r_nom ) );
			HTMLOut.AppendLine( "</div>" );

			HTMLOut.AppendLine( "</div>" );
			#endregion


			HTMLOut.AppendLine( "<table width=\"100%\"><tr><td width=\"50%\">" );
			string txt = Result.GetString( 4 );
			if( txt != "" )
			{
				HTMLOut.Append( LoadPack.Translate( "Téléphone :" ) );
				HTMLOut.Append( " " );
				HTMLOut.Append( HighLight( SearchedWords, txt ) );
				HTMLOut.Append( "<br/>" );
			}
			txt = Result.GetString( 5 );
			if( txt != "" )
			{
				HTMLOut.Append( LoadPack.Translate( "Téléphone 2 :" ) );
				HTMLOut.Append( " " );
				HTMLOut.Append( HighLight( SearchedWords, txt ) );
				HTMLOut.Append( "<br/>" );
			}
			txt = Result.GetString( 6 );
			if( txt != "" )
			{
				HTMLOut.Append( LoadPack.Translate( "Fax :" ) );
				HTMLOut.Append( " " );
				HTMLOut.Append( HighLight( SearchedWords, txt ) );
				HTMLOut.Append( "<br/>" );
			}
			txt = Result.GetString( 3 );
			if( txt != "" )
			{
				HTMLOut.Append( LoadPack.Translate( "Email :" ) );
				HTMLOut.Append( " " );
				// The whole mailto value, with the display name and the address in angle brackets,
				// is HTML-encoded so quotes or angle brackets cannot break the attribute.
				HTMLOut.Append( "<a href=\"" + WebUtility.HtmlEncode( "mailto: " + r_nom + " <" + txt + ">" ) + "\" title=\"" + LoadPack.Translate( "Lui envoyer un mail" ) + "\">" );
				HTMLOut.Append( HighLight( SearchedWords, txt ) );
				HTMLOut.AppendLine( "</a>" );
				HTMLOut.Append( "<br/>" );
			}
			txt = Result.GetString( 7 );
			if( txt != "" )
			{
				HTMLOut.Append( LoadPack.Translate( "Email 2 :" ) );
				HTMLOut.Append( " " );
				HTMLOut.Append( "<a href=\"" + WebUtility.HtmlEncode( "mailto: " + r_nom + " <" + txt + ">" ) + "\" title=\"" + LoadPack.Translate( "Lui envoyer un mail" ) + "\">" );
				HTMLOut.Append( HighLight( SearchedWords, txt ) );
				HTMLOut.AppendLine( "</a>" );
				HTMLOut.Append( "<br/>" );
			}
			txt = Result.GetString( 8 );
			if( txt != "" )
			{
				HTMLOut.Append( LoadPack.Translate( "Email 3 :" ) );
				HTMLOut.Append( " " );
				HTMLOut.Append( "<a href=\"" + WebUtility.HtmlEncode( "mailto: " + r_nom + " <" + txt + ">" ) + "\" title=\"" + LoadPack.Translate( "Lui envoyer un mail" ) + "\">" );
				HTMLOut.Append( HighLight( SearchedWords, txt ) );
				HTMLOut.AppendLine( "</a>" );
				HTMLOut.Append( "<br/>" );
			}
			HTMLOut.AppendLine( "</td><td>" );
			// Columns 9 to 16 form the address block; column 17, the row key, is never displayed.
			for( int FieldIndex = 9; FieldIndex < 17; FieldIndex++ )
			{
				txt = Result.GetString( FieldIndex );
				// Empty address parts are skipped, so no blank lines appear in the block.
				if( txt != null && txt.Length > 0 )
				{
					HTMLOut.Append( WebUtility.HtmlEncode( txt ) );
					HTMLOut.AppendLine( "<br/>" );
				}
			}
			HTMLOut.AppendLine( "</td></tr></table>" );
		}
		#endregion
	}
}
