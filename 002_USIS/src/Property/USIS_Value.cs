/*
 * Represents a numeric property with a value, a range, a unit and a step. Its fields are read from
 * YAML or XML, refreshed from device replies, and turned into wire text by UsisConvert for answers
 * and attribute queries. It is exported as an integer or double FITS keyword, depending on whether
 * the value is whole. Step serves both as the PREC attribute and as the tolerance when comparing a
 * requested value.
 */
using System;
using System.Xml;
using System.Globalization;
using FITS;

using YamlDotNet ;
using YamlDotNet.RepresentationModel ;
using YamlDotNet.Serialization ;
using YamlDotNet.Serialization.NamingConventions ;

using USIS.Property.Base;
using USIS.Message;
using USIS.Tools;


namespace USIS.Property
{
	public class USIS_Value : USIS_Property
	{
		private double _Value = 0 ;
		public double Value { 
			get {
				return _Value ;
			} 
			set {
				_Value = value ;
			}
		}
		/// <summary>
		/// NaN marks a bound that was never configured; the YAML reader replaces it only when "min"
		/// or "max" parses.
		/// </summary>
		public double Min { get; set; } = double.NaN ;
		public double Max { get; set; } = double.NaN ;
		public string Unit { get; set; } = "" ;
		public double Step { get; set ; }

		public USIS_Value () : base( USIS_PropertyDataType.Value )
		{

		}

		public override string ToString()
		{
			return base.ToString() + string.Format( " {0} Min[{1}] Max[{2}] Unit[{3}]",  Value.ToString(), Min, Max, Unit ) ;
		}

		public override string Summary()
		{
			return base.Summary() + " " + ( IsDefinedInAcqusitionSequence ? Value.ToString() : Resources.UsisStrings.ParamUndefined );
		}

		public override string GetAttributeValue( EUSIS_Attribute attribute )
		{
			string text = "" ;
			switch( attribute ) 
			{
				case EUSIS_Attribute.Value: text = UsisConvert.DoubleToString( Value ) ; break ;
				case EUSIS_Attribute.Min: text = UsisConvert.DoubleToString( Min ) ; break ;
				case EUSIS_Attribute.Max: text =  UsisConvert.DoubleToString( Max ) ; break ;
				case EUSIS_Attribute.Unit: text = Unit ; break ;
				// Step is reported under the PREC attribute; NB, ADDR, SIZE and TYPE fall through
				// and yield an empty string.
				case EUSIS_Attribute.Prec: text = UsisConvert.DoubleToString( Step ) ; break ;
			}
			return text ;
		}

		/// <summary>
		/// A value is valid when it lies within Step of the current one; with Step 0 only an
		/// equal value matches.
		/// </summary>
		public override bool IsValidValue( string value )
		{
			double new_value = UsisConvert.StringToDouble( value ) ;
			// Example: with Value 10 and Step 0.5, "10.4" is accepted (difference 0.4) but "10.6"
			// is rejected.
			return Math.Abs( Value - new_value ) <= Step ;
		}

		/// <summary>
		/// Convert this property to its FITS representation
		/// </summary>
		/// <param name="fit_key">this property as FITS keyword</param>
		/// <returns>true, if data held by this instance could be converted</returns>
		public override bool GetFitsKey( out FitsKey fit_key )
		{
			if( !base.GetFitsKey( out fit_key ) ) {
				return false ;
			}
			// Whole numbers go out as integer keywords, so 5.0 becomes 5, while 5.25 stays a
			// double.
			if( (int)Value == Value )
			{
				fit_key.KEYVAL_INT = (int)Value ;
			}
			else
			{
				fit_key.KEYVAL_DOUBLE = Value ;
			}
			return true ;
		}

		public override void CopyFrom( USIS_Property property )
		{
			base.CopyFrom( property );
			USIS_Value usis_value = property as USIS_Value;
			if( usis_value == null ) {
				return ;
			}
			this.Value = usis_value.Value ;
			this.Min = usis_value.Min ;
			this.Max = usis_value.Max ;
			this.Unit = usis_value.Unit ;
			this.Step = usis_value.Step ;
		}

		public override void Update( USIS_Property property )
		{
			base.Update( property );
			// Only Value is taken; Min, Max, Unit and Step stay as they are, whereas CopyFrom
			// copies all five. The cast throws for other property kinds.
			this.Value = ( (USIS_Value)property ).Value ;
		}

		public override bool Update( USIS_ReplyMessage message )
		{
			if( !base.Update( message ) ) {
				return false ;
			}
			double value = UsisConvert.StringToDouble( message.Value ) ;
			// The comparison is exact, so any difference, however small, updates the value,
			// notifies listeners and returns true.
			if( Value != value ) {
				Value = value ;
				NotifyDataUpdated();
				return true ;
			}
			return false ;
		}

		public override byte[] GetAnswerFrameBytes( EUSIS_Command command, EUSIS_Attribute attribute, string error_code, EUSIS_Status status = EUSIS_Status.Ok )
		{
			string text = "" ;
			switch( attribute ) {
				case EUSIS_Attribute.Value: text = UsisConvert.DoubleToString( Value ) ; break ;
				case EUSIS_Attribute.Min: text = UsisConvert.DoubleToString( Min ) ; break ;
				case EUSIS_Attribute.Max: text = UsisConvert.DoubleToString( Max ) ; break ;
				case EUSIS_Attribute.Unit: text = Unit ; break ;
				case EUSIS_Attribute.Prec: text = UsisConvert.DoubleToString( Step ) ; break ;
				// An attribute a value cannot answer sets the error code to "?" and sends an empty
				// value, so the reply still has all five segments.
				default: error_code = "?" ; break ;
			}
			return USIS_ReplyMessage.Create( command, UsisName, attribute, error_code, status, text ).GetFrameBytes();
		}

		public override USIS_Property CreateInstance()
		{
			return new USIS_Value() ;
		}

		public override bool Read( YamlMappingNode node ) 
		{
			if( !base.Read( node ) ) {
				return false ;
			}
			if( USIS_PropertyReader.ReadAttribute( node, "unit", out string unit ) ) {
				Unit = unit ;
			}
			if( USIS_PropertyReader.ReadAttribute( node, "min", out double min ) ) {
				Min = min ;
			}
			if( USIS_PropertyReader.ReadAttribute( node, "max", out double max ) ) {
				Max = max ;
			}
			// Each key is optional and matched without regard to case. A missing or unparsable
			// entry leaves the field unchanged, so Min and Max stay NaN and Value stays 0 unless
			// they are given.
			if( USIS_PropertyReader.ReadAttribute( node, "value", out double value ) )
			{
				Value = value ;
			}
			if( USIS_PropertyReader.ReadAttribute( node, "step", out double step ) ) {
				Step = step ;
			}
			return true ;
		}

		public override bool Write( XmlNode node )
		{
			if( !Write( node, out XmlNode sub_node ) ) {
				return false ;
			}
			Tools.UsisXml.AddAttribute( sub_node, "ValueVersion", "1" ) ;
			// Only the current value is stored in XML, written with the invariant culture so it
			// reads back the same on any machine; the range, unit and step are not saved here.
			Tools.UsisXml.AddAttribute( sub_node, "Value", Value.ToString( CultureInfo.InvariantCulture ) ) ;
			return true ;
		}

		public override bool Read( XmlNode node ) 
		{
			if( !Read( node, out XmlNode sub_node ) ) {
				return false ;
			}
			bool read_ok = true ;
			Tools.UsisXml.ReadAttribute( sub_node, "ValueVersion", out int version ) ;
			// A missing or unreadable Value attribute makes the read return false.
			if( Tools.UsisXml.ReadAttribute( sub_node, "Value", out double val ) ) {
				Value = val ;
			}
			else {
				read_ok = false ;
			}
			return read_ok ;
		}
	}
}
