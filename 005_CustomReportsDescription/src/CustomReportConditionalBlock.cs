/*
 * Pairs a block with a condition string that governs whether the block is shown, stored for the
 * XML description and the property grid. Enabled, field collection and element callbacks all pass
 * through to the block. Without a block the object reports itself disabled and adds no fields.
 */
using System.ComponentModel;
using System.Drawing.Design;
using System.Collections.Generic;
using System.Xml.Serialization;
using VReport.Units;
using VReport.Utilities;
using VReport;
using RepGestionBase;
using CustomReports.Drawing;
using CustomReports.Data;
using CustomReports.Editor;
using ManagedReports.DataConnectors;
using ManagedReports.DataConnectors.ConnectorDesc;
using LoadResources;

namespace CustomReports.Description {
// ===========================================================
[TypeConverter(typeof(CustomReportPropertyGridConverter<CustomReportConditionalBlock>))]
[Editor(typeof(NullifiableValueUITypeEditor<CustomReportConditionalBlock>), typeof(UITypeEditor))]
public class CustomReportConditionalBlock : IEnableable {

	// -------------------------------------------------------
	internal string _ForShowUseCondition;
	/// <summary>
	/// Kept as plain text; nothing in this class reads or checks it.
	/// </summary>
	[XmlElement("for-show-use-condition")] [DefaultValue(null)]
	[Category("Général")] [DisplayName("Utiliser la condition")] [Description("Inscrire ici la condition à utiliser pour l'affichage de ce bloc")]
	public string ForShowUseCondition { get { return _ForShowUseCondition; } set { _ForShowUseCondition = value; } }

	// -------------------------------------------------------
	internal CustomReportBlock _Block;
	[XmlElement("block")] [DefaultValue(null)]
	[Category("Général")] [DisplayName("Bloc")] [Description("Bloc à rendre si la condition est vérifiée")]
	public CustomReportBlock Block { get { return _Block; } set { _Block = value; } }

	// -------------------------------------------------------
	[Browsable(false)]
	public bool Enabled { get { return _Block != null && _Block._Enabled; } }

	// -------------------------------------------------------
	public CustomReportConditionalBlock() {}

	// -------------------------------------------------------
	internal virtual void CollectFields(List<ConnectorDesc.Field> fields) {
		// Forwards to the block; nothing is added when the block is null.
		if (_Block != null)
			_Block.CollectFields(fields);
	}

	// -------------------------------------------------------
	public void ExecuteCallBackOnElements(CustomReportDesc.OnElementEventHandler callback) {
		// The callback sees this object before any of the block's elements, so the walk is
		// pre-order; with a null block only this object is visited.
		callback(this);
		if (_Block != null)
			_Block.ExecuteCallBackOnElements(callback);
	}

}} // end of namespace CustomReports.Description
