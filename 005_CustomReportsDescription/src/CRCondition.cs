/*
 * Describes one serialisable report condition that compares two operands with an operator. Each
 * operand comes from a data field, a constant string or the id of another condition, and the
 * property-grid attributes and XmlElement names expose these settings to the editor and the saved
 * XML. Cleanup substitutes static super-variables in the constants, and CollectFields copies each
 * detail field onto its data field and reports the fields for a given level. Resolve then
 * evaluates the condition per row, recursing through FetchCondition for operands that name other
 * conditions. The Change operator stores the last seen first value on the instance, so its result
 * depends on the order of calls.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using ManagedReports.DataConnectors;
using VReport;
using VReport.Formulae;
using VReport.Units;
using VReport.Charts;
using CustomReports.Editor;
using CustomReports.Drawing;
using CustomReports.Data;
using ManagedReports.DataConnectors.ConnectorDesc;
using LoadResources;
using RepCommon;

namespace CustomReports.Description {
// ===========================================================
[TypeConverter(typeof(CustomReportPropertyGridConverter<CRCondition>))]
[Editor(typeof(NullifiableValueUITypeEditor<CRCondition>), typeof(UITypeEditor))]
public class CRCondition {
	
	// -------------------------------------------------------
	internal string _Id;
	[XmlElement("id")]						[DefaultValue(null)]
	[Category("Données")]					[DisplayName("Identifiant")]					[Description("Identifiant de la condition")]
	public string Id { get { return _Id; } set { _Id = value; } }

	// -------------------------------------------------------
	internal CustomReportField _Field1;
	/// <summary>
	/// CollectFields copies this onto Field1.DetailBy; Resolve reads only the field's DetailBy,
	/// never this field directly.
	/// </summary>
	internal ManagedReports.DataConnectors.ConnectorDesc.DetailField _DetailField1;
	[XmlElement("field1")]					[DefaultValue(null)]
	[Category("Données")]					[DisplayName("Valeur 1")]						[Description("Valeur 1 de la condition")]
		[TypeConverter(typeof(CustomReportPropertyGridConverter<CustomReportField>))]
		[Editor(typeof(FieldUITypeEditor), typeof(UITypeEditor))]
	public CustomReportField Field1 { get { return _Field1; } set { _Field1 = value; } }
	[XmlElement("field1-detail-by")]		[DefaultValue(null)]
	[Category("Données")]					[DisplayName("Obtenir un détail pour la valeur 1")]
		[TypeConverter(typeof(CustomReportPropertyGridConverter<ManagedReports.DataConnectors.ConnectorDesc.DetailField>))]
		[Editor(typeof(FieldUITypeEditor), typeof(UITypeEditor))]
	public ManagedReports.DataConnectors.ConnectorDesc.DetailField DetailField1 { get { return _DetailField1; } set { _DetailField1 = value; } }

	/// <summary>
	/// CollectFields adds Field1 only when the level passed to it equals this value; the default is
	/// -1.
	/// </summary>
	internal int _Level1 = -1;
	[XmlElement("level1")]					[DefaultValue(-1)]
	[Category("Données")]					[DisplayName("Valeur 1, niveau de calcul")]		[Description("Index du niveau sur lequel est calculée la valeur 1, -1 pour le total général")]
	public int Level1 { get { return _Level1; } set { _Level1 = value; } }

	/// <summary>
	/// Operand 1 when Field1 is null; Cleanup rewrites it in place and Resolve passes it through
	/// formater.SuperVar.
	/// </summary>
	internal string _Field1Cst;
	[XmlElement("field1cst")]				[DefaultValue(null)]
	[Category("Données")]					[DisplayName("Valeur 1 (constante)")]			[Description("Constante à substituer à la valeur 1 si elle n'est pas définie ou indisponible")]
	public string Field1Cst { get { return _Field1Cst; } set { _Field1Cst = value; } }

	/// <summary>
	/// Id of another condition in the same array, looked up by FetchCondition when neither Field1
	/// nor Field1Cst is set; that condition's boolean result becomes operand 1.
	/// </summary>
	internal string _Field1IF;
	[XmlElement("field1IF")]				[DefaultValue(null)]
	[Category("Données")]					[DisplayName("Valeur 1 (condition)")]			[Description("Condition à substituer à la valeur 1 si elle n'est pas définie ou indisponible")]
	public string Field1IF { get { return _Field1IF; } set { _Field1IF = value; } }

	// -------------------------------------------------------
	internal CustomReportField _Field2;
	internal ManagedReports.DataConnectors.ConnectorDesc.DetailField _DetailField2;
	[XmlElement("field2")]					[DefaultValue(null)]
	[Category("Données")]					[DisplayName("Valeur 2")]						[Description("Valeur 2 de la condition")]
		[TypeConverter(typeof(CustomReportPropertyGridConverter<CustomReportField>))]
		[Editor(typeof(FieldUITypeEditor), typeof(UITypeEditor))]
	public CustomReportField Field2 { get { return _Field2; } set { _Field2 = value; } }
	[XmlElement("field2-detail-by")]		[DefaultValue(null)]
	[Category("Données")]					[DisplayName("Obtenir un détail pour la valeur 2")]
		[TypeConverter(typeof(CustomReportPropertyGridConverter<ManagedReports.DataConnectors.ConnectorDesc.DetailField>))]
		[Editor(typeof(FieldUITypeEditor), typeof(UITypeEditor))]
	public ManagedReports.DataConnectors.ConnectorDesc.DetailField DetailField2 { get { return _DetailField2; } set { _DetailField2 = value; } }

	/// <summary>
	/// Same rule as Level1, applied to Field2 in CollectFields.
	/// </summary>
	internal int _Level2 = -1;
	[XmlElement("level2")]					[DefaultValue(-1)]
	[Category("Données")]					[DisplayName("Valeur 2, niveau de calcul")]		[Description("Index du niveau sur lequel est calculée la valeur 2, -1 pour le total général")]
	public int Level2 { get { return _Level2; } set { _Level2 = value; } }

	internal string _Field2Cst;
	[XmlElement("field2cst")]				[DefaultValue(null)]
	[Category("Données")]					[DisplayName("Valeur 2 (constante)")]			[Description("Constante à substituer à la valeur 2 si elle n'est pas définie ou indisponible")]
	public string Field2Cst { get { return _Field2Cst; } set { _Field2Cst = value; } }

	internal string _Field2IF;
	[XmlElement("field2IF")]				[DefaultValue(null)]
	[Category("Données")]					[DisplayName("Valeur 2 (condition)")]			[Description("Condition à substituer à la valeur 2 si elle n'est pas définie ou indisponible")]
	public string Field2IF { get { return _Field2IF; } set { _Field2IF = value; } }

	// -------------------------------------------------------
	internal Constantes.ConditionOperator _Operator;
	[XmlElement("operator")]				[DefaultValue(Constantes.ConditionOperator.Equals)]
	[Category("Données")]					[DisplayName("Opérateur")]						[Description("Fonction mathématique de comparaison des deux valeurs")]
	public Constantes.ConditionOperator Operator { get { return _Operator; } set { _Operator = value; } }

	// -------------------------------------------------------
	private IComparable _LastField1ValueForChangeMonitoring;
	/// <summary>
	/// Sibling conditions, set by FetchCondition on the condition it returns so that its own IF
	/// operands can be looked up in the same array; null until then, and FetchCondition returns
	/// null for a null array.
	/// </summary>
	internal CRCondition[] _Conditions;

	// -------------------------------------------------------
	public override string ToString() {
		// Gives text such as "c1: Amount(-1) > 100" (Id c1, Field1 Amount at level -1, Greater,
		// Field2Cst "100"). Each side falls back to its constant, and falls back to the condition
		// id only when the constant is an empty string.
		String s1 = CRItem.FieldToString(_Field1);
		if (s1 == "") {
			s1 = _Field1Cst;
			if (s1 == "")
				s1 = _Field1IF;
		} else s1 += "(" + _Level1.ToString() + ")";
		String s2 = CRItem.FieldToString(_Field2);
		if (s2 == "") {
			s2 = _Field2Cst;
			if (s2 == "")
				s2 = _Field2IF;
		} else s2 += "(" + _Level2.ToString() + ")";
		// Operators without a symbol here, such as Change, show as "?".
		string op = "?";
		switch (_Operator) {
			case Constantes.ConditionOperator.Equals: op = "="; break;
			case Constantes.ConditionOperator.Different: op = "<>"; break;
			case Constantes.ConditionOperator.GreaterOrEquals: op = ">="; break;
			case Constantes.ConditionOperator.Greater: op = ">"; break;
			case Constantes.ConditionOperator.SmallerOrEquals: op = "<="; break;
			case Constantes.ConditionOperator.Smaller: op = "<"; break;
			case Constantes.ConditionOperator.And: op = "AND"; break;
			case Constantes.ConditionOperator.Or: op = "OR"; break;
		}

		// ----- final result
		return (_Id == null ? "" : _Id) + ": " + s1 + " " + op + " " + s2;
	}

	// -------------------------------------------------------
	internal void Cleanup(CustomReports.Data.CustomBuildArgs args) {
		// Rewrites the constants in place, so a later Resolve sees text whose static
		// super-variables are already substituted; fields and condition ids are left as they are.
		if (_Field1Cst != null)
			_Field1Cst = args.Report.ResolveStaticSuperVars(args, _Field1Cst);
		if (_Field2Cst != null)
			_Field2Cst = args.Report.ResolveStaticSuperVars(args, _Field2Cst);
	}

	// -------------------------------------------------------

	internal void CollectFields(List<ConnectorDesc.Field> fields, int level) {
		if (_Field1 != null) {
			// DetailBy is set even when the level does not match, so after this runs Resolve sees
			// the detail field of every operand.
			_Field1.DetailBy = _DetailField1;
			if (level == _Level1)
				fields.Add(_Field1);
		}
		if (_Field2 != null)	{
			_Field2.DetailBy = _DetailField2;
			if (level == _Level2)
				fields.Add(_Field2);
		}
	}

	// -------------------------------------------------------
	internal bool Resolve(CustomReportFormater formater, CustomReportDrawingPage page, CustomReportDrawingContent content, string detailUid=null, object subKey=null) {
		IComparable f1 = null, f2 = null;
		// An operand gets the sub-key only when its field's DetailBy UID equals detailUid. When
		// detailUid is null, a field with no DetailBy also matches and receives subKey.
		object sk1 = _Field1?.DetailBy?.UID == detailUid ? subKey : null;
		object sk2 = _Field2?.DetailBy?.UID == detailUid ? subKey : null;
		
		if (_Field1 != null) {
			// The first field's info converts both operands, so a constant or a second field is
			// compared in the first field's type; a null info leaves both operands null.
			ConnectorDesc.Field.StaticFieldInfo info = content.Data.GetFieldInfo(_Field1);
			if (info != null) {
				f1 = info.ConvertToComparable(content.Data.GetValue(_Field1, sk1, content.RowIndex));
				if (_Field2 != null)
					f2 = info.ConvertToComparable(content.Data.GetValue(_Field2, sk2, content.RowIndex));
				else if (_Field2Cst != null)
					f2 = info.ConvertToComparable(formater.SuperVar(page, content, _Field2Cst));
				else if (Field2IF != null)
					f2 = (IComparable) FetchCondition(_Conditions, Field2IF)?.Resolve(formater, page, content, detailUid, subKey);
			}
		} else if (_Field2 != null) {
			ConnectorDesc.Field.StaticFieldInfo info = content.Data.GetFieldInfo(_Field2);
			if (info != null) {
				f2 = info.ConvertToComparable(content.Data.GetValue(_Field2, sk2, content.RowIndex));
				if (_Field1 != null)
					f1 = info.ConvertToComparable(content.Data.GetValue(_Field1, sk1, content.RowIndex));
				else if (_Field1Cst != null)
					f1 = info.ConvertToComparable(formater.SuperVar(page, content, _Field1Cst));
				else if (Field1IF != null)
					f1 = (IComparable)FetchCondition(_Conditions, Field1IF).Resolve(formater, page, content, detailUid, subKey);
			}
		} else {
			// With no data field, the constants come straight from SuperVar without conversion, so
			// the comparison uses whatever IComparable SuperVar returns.
			if (_Field1Cst != null)
				f1 = formater.SuperVar(page, content, _Field1Cst);
			else if (Field1IF != null)
				f1 = (IComparable)FetchCondition(_Conditions, Field1IF).Resolve(formater, page, content, detailUid, subKey);
			if (_Field2Cst != null)
				f2 = formater.SuperVar(page, content, _Field2Cst);
			else if (Field2IF != null)
				f2 = (IComparable)FetchCondition(_Conditions, Field2IF).Resolve(formater, page, content, detailUid, subKey);
		}
			
		// When f1 is null, Equals and GreaterOrEquals are true only if f2 is null, and Smaller and
		// Different only if f2 is not null. Greater is then false and SmallerOrEquals true;
		// otherwise f1.CompareTo(f2) decides.
		switch (_Operator) {
			case Constantes.ConditionOperator.Equals: return (f1 == null) ? (f2 == null) : f1.CompareTo(f2) == 0;
			case Constantes.ConditionOperator.Smaller: return (f1 == null) ? (f2 != null) : f1.CompareTo(f2) < 0;
			case Constantes.ConditionOperator.Greater: return (f1 == null) ? false : f1.CompareTo(f2) > 0;
			case Constantes.ConditionOperator.SmallerOrEquals: return (f1 == null) ? true : f1.CompareTo(f2) <= 0;
			case Constantes.ConditionOperator.GreaterOrEquals: return (f1 == null) ? (f2 == null) : f1.CompareTo(f2) >= 0;
			case Constantes.ConditionOperator.Different: return (f1 == null) ? (f2 != null) : f1.CompareTo(f2) != 0;
			// Change ignores f2 and needs Field1. It returns true on the first non-null value and
			// each time the value differs from the stored one; for example, successive rows 5, 5,
			// 7 give true, false, true.
			case Constantes.ConditionOperator.Change:
				if (_Field1 == null || f1 == null) return false;
				if (_LastField1ValueForChangeMonitoring == null || f1.CompareTo(_LastField1ValueForChangeMonitoring) != 0) {
					_LastField1ValueForChangeMonitoring = f1;
					return true;
				}
				return false;
			// A missing operand counts as true: f1 null with f2 false gives false, and both null
			// gives true.
			case Constantes.ConditionOperator.And:
				if (f1 == null) f1 = true;
				if (f2 == null) f2 = true;
				return f1.Equals(true) ? f2.Equals(true) : false;
			// A missing operand counts as false, and only a value equal to boolean true makes an
			// operand true.
			case Constantes.ConditionOperator.Or:
				if (f1 == null) f1 = false;
				if (f2 == null) f2 = false;
				return f1.Equals(true) ? true : f2.Equals(true);
			// Any other operator value throws with a translated message.
			default: throw new NotSupportedException(LoadPack.Translate("Opération non supportée !"));
		}
	}

	// -------------------------------------------------------
	internal static CRCondition FetchCondition(CRCondition[] conditions, string idCondition) {
		// A null or empty id, or a null array, yields null; otherwise the first condition with a
		// matching id is returned after it receives the array.
		if (idCondition == null || idCondition == "")
			return null;
		if (conditions == null)
			return null;
		foreach (CRCondition c in conditions) {
			if (c._Id == idCondition) {
				c._Conditions = conditions;
				return c;
			}
		}
		return null;
	}

}}
