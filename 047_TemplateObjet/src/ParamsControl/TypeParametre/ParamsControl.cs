/*
 * Option objects for store sales and cash-register settings, plus type converters that let such
 * objects travel as strings. OptionsVenteMagasin creates one ParamCaisse and one
 * OptionsClientMagasin. It re-exposes their voucher options through its own properties and also
 * collects them in an OptionsBons list. TypeConverterXml carries an object as Base64 of its UTF-8
 * XML and RawTypeConverterXml as plain XML text; ParamCaisse uses the Base64 one.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using System.Xml.Serialization;

#pragma warning disable IDE1006 // Styles d'affectation de noms

namespace TemplateObjet.ParamsControl.TypeParametre
{
	[System.Serializable]
	public class OptionsClientMagasin : AutoObject
	{
		/// <summary>
		/// The Description attributes hold the display text for each mode.
		/// </summary>
		public enum TFidelisation
		{
			[Description("Aucune")]
			Aucune,
			[Description("Par chèques cadeaux")]
			Cheque,
			[Description("Par Carte de fidélisation")]
			Carte
		}

		private TFidelisation _Fidelisation = TFidelisation.Aucune;
		public TFidelisation Fidelisation { get => _Fidelisation; set => _Fidelisation = value; }

		public OptionsBonCadeaux BonCadeaux => _BonCadeaux;
		private OptionsBonCadeaux _BonCadeaux = new OptionsBonCadeaux();

	}

	[Serializable]
	public class OptionsVenteMagasin : AutoObject
	{
		public enum TBon
		{
			[Description("Chèques cadeaux")]
			ChequeCadeaux,
			[Description("Avoirs")]
			Avoir,
			[Description("Arrhes")]
			Arrhes,
			[Description("Acomptes")]
			Acompte,	
			[Description("Bons de remise")]
			BonCadeaux,
		}

		/// <summary>
		/// These read the ParamCaisse fields directly, which needs those fields to be internal
		/// rather than private.
		/// </summary>
		public OptionsBon ChequeCadeaux => _ParamCaisse._ChequeCadeaux;
		public OptionsBon Avoir => _ParamCaisse._Avoir;
		public OptionsBon Arrhes => _ParamCaisse._Arrhes;
		public OptionsBon Acompte => _ParamCaisse._Acompte;
		public OptionsBonCadeaux BonCadeaux => _Fidelisation.BonCadeaux;
		public OptionsClientMagasin Fidelisation => _Fidelisation;
		public OptionsBons OptionsBons => _OptionsBons;
		private ParamCaisse _ParamCaisse = new ParamCaisse();
		private OptionsClientMagasin _Fidelisation = new OptionsClientMagasin();
		private OptionsBons _OptionsBons = new OptionsBons();
		/// <summary>
		/// The five options are added in the same order as the TBon members: ChequeCadeaux, Avoir,
		/// Arrhes, Acompte, then BonCadeaux.
		/// </summary>
		public OptionsVenteMagasin()
		{
			_OptionsBons.Add(_ParamCaisse._ChequeCadeaux);
			_OptionsBons.Add(_ParamCaisse._Avoir);
			_OptionsBons.Add(_ParamCaisse._Arrhes);
			_OptionsBons.Add(_ParamCaisse._Acompte);
			_OptionsBons.Add(_Fidelisation.BonCadeaux);

		}
	}

	[Serializable]
	public class OrdreSurCheque : AutoObject
	{
		/// <summary>
		/// The internal backing fields let code in the same assembly set the values without going
		/// through the properties.
		/// </summary>
		internal string _Ordre;
		public string Ordre
		{
			get { return _Ordre; }
			set { _Ordre = value; }
		}

		internal string _Ville;
		public string Ville
		{
			get { return _Ville; }
			set { _Ville = value; }
		}
	}

	/// <summary>
	/// Through this attribute, a ParamCaisse converts to and from a string as Base64 of its UTF-8
	/// XML.
	/// </summary>
	[Serializable]
	[TypeConverter(typeof(TypeConverterXml<ParamCaisse>))]
	public class ParamCaisse : SerializableXml<ParamCaisse>
	{
		public OptionsBon ChequeCadeaux => _ChequeCadeaux;
		public OptionsBon Avoir => _Avoir;
		public OptionsBon Arrhes => _Arrhes;
		public OptionsBon Acompte => _Acompte;
		public OrdreSurCheque OrdreSurCheque => _OrdreSurCheque;
		internal OptionsBon _ChequeCadeaux = new OptionsBon();
		internal OptionsBon _Avoir = new OptionsBon();
		internal OptionsBon _Arrhes = new OptionsBon();
		internal OptionsBon _Acompte = new OptionsBon();
		internal OrdreSurCheque _OrdreSurCheque = new OrdreSurCheque();
		/// <summary>
		/// The rounding settings have no public accessor, unlike the other fields.
		/// </summary>
		internal Arrondi ArrondiSurSolde = new Arrondi();
		internal Arrondi ArrondiSurRemise = new Arrondi();
	}

	public class TypeConverterXml<T> : TypeConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			if (sourceType == typeof(string))
				return true;
			return base.CanConvertFrom(context, sourceType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			// Decoding goes from Base64 to bytes, then bytes to UTF-8 text, then the text through
			// SerializableXml<T>.LoadFromXML. ConvertTo runs the same steps in reverse.
			if (value is string)
				return SerializableXml<T>.LoadFromXML(Encoding.UTF8.GetString(Convert.FromBase64String((string)value)));
			return base.ConvertFrom(context, culture, value);
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			// Left to the base TypeConverter, which accepts string as a target.
			return base.CanConvertTo(context, destinationType);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string))
			{
				// A null object becomes a null string instead of being serialized.
				if (value == null)
					return null;
				return Convert.ToBase64String(Encoding.UTF8.GetBytes(SerializableXml<T>.ToXml((T)value)));
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}

	/// <summary>
	/// Same conversions as TypeConverterXml, but with plain XML text and no Base64 or UTF-8 step.
	/// </summary>
	public class RawTypeConverterXml<T> : TypeConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			if (sourceType == typeof(string))
				return true;
			return base.CanConvertFrom(context, sourceType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if (value is string)
				return SerializableXml<T>.LoadFromXML((string)value);
			return base.ConvertFrom(context, culture, value);
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			return base.CanConvertTo(context, destinationType);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string))
				return SerializableXml<T>.ToXml((T)value);
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}

}

#pragma warning restore IDE1006 // Styles d'affectation de noms
