/*
 * Holds serialisable layout settings for a group of cells, mostly options that take effect under
 * automatic placement. Attributes expose them to the property grid and to XML. Apart from the null
 * check in the Id setter, the class only stores values, and ToString shows the id.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Drawing.Design;
using CustomReports.Data;
using CustomReports.Editor;
using ManagedReports.DataConnectors;
using ManagedReports.DataConnectors.ConnectorDesc;
using RepGestionBase;
using Filters;
using VReport.Units;
using VReport;
using Vega.Traceur;
using LoadResources;

namespace CustomReports.Description {
// ===========================================================
[TypeConverter(typeof(CustomReportPropertyGridConverter<CustomReportCellGrouping>))]
[Editor(typeof(NullifiableValueUITypeEditor<CustomReportCellGrouping>), typeof(UITypeEditor))]
public class CustomReportCellGrouping { // CellGrouping

	// -------------------------------------------------------
	internal string _Id = "";
	/// <summary>
	/// The setter turns null into "", so the stored id matches the "" default instead of being
	/// null.
	/// </summary>
	[XmlAttribute("id")] [DefaultValueAttribute("")]
	[Category("Logique de rendu")] [DisplayName("Identifiant")]
	public string Id { get { return _Id; } set { _Id = value; if (_Id == null) _Id = ""; } }

	// -------------------------------------------------------
	internal bool _AutoPlacement;
	[XmlElement("auto-placement")]	[DefaultValue(false)]
	[Category("Style")] [DisplayName("Placement automatique des cellules")] [Description("Trouve une distribution automatique et équilibrée des cellules sur la place disponible")]
	public bool AutoPlacement { get { return _AutoPlacement; } set { _AutoPlacement = value; } }

	// -------------------------------------------------------
	internal double _HSpace;
	[XmlElement("horizontal-space")]	[DefaultValue(0)]
	[Category("Style")] [DisplayName("Espacement horizontal")]
	public double HSpace { get { return _HSpace; } set { _HSpace = value; } }

	// -------------------------------------------------------
	internal int _ComplementIndex = -1;
	/// <summary>
	/// Stored as given with no range check; -1 is the default.
	/// </summary>
	[XmlElement("complement-index")] [DefaultValue(-1)]
	[Category("Style")] [DisplayName("Index de la colonne à étendre en cas de placement automatique")]
	public int ComplementIndex { get { return _ComplementIndex; } set { _ComplementIndex = value; } }

	// -------------------------------------------------------
	internal bool _RightAlign;
	[XmlElement("right-align")] [DefaultValue(false)]
	[Category("Style")] [DisplayName("Aligner le placement à droite en cas de placement automatique")]
	public bool RightAlign { get { return _RightAlign; } set { _RightAlign = value; } }

	// -------------------------------------------------------
	internal bool _PolarisStyle;
	[XmlElement("polaris-style")] [DefaultValue(false)]
	[Category("Style")] [DisplayName("Appliquer le style Polaris")]
	public bool PolarisStyle { get { return _PolarisStyle; } set { _PolarisStyle = value; } }

	// -------------------------------------------------------
	public override string ToString() {
		// Returns the id, which the setter keeps non-null.
		return _Id;
	}

}} // namespace
