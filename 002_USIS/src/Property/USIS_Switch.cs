/*
 * Represents an on/off property. Its state comes from YAML ("enabled"), XML ("State" as an
 * integer) or device replies, goes on the wire as "1" or "0", and is exported as a boolean FITS
 * keyword. The update and read overrides run the base step first and stop when it fails.
 */
using System.Xml;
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
	public class USIS_Switch : USIS_Property
	{
		public bool State { get; set; }

		public USIS_Switch() : base( USIS_PropertyDataType.Switch )
		{

		}
	
		public override void CopyFrom( USIS_Property property )
		{
			base.CopyFrom( property );
			USIS_Switch s = property as USIS_Switch;
			if( s == null ) {
				return ;
			}
			State = s.State ;
		}

		public override bool IsValidValue( string value )
		{
			// Any text other than "0" counts as on, so with State true both "1" and "2" are valid
			// and "0" is not.
			return State == ( value != "0" );
		}

		public override bool GetFitsKey( out FitsKey fit_key )
		{
			if( !base.GetFitsKey( out fit_key ) ) {
				return false ;
			}
			fit_key.KEYVAL_BOOL = State ;
			return true ;
		}

		public override bool Update( USIS_ReplyMessage message )
		{
			if( !base.Update( message ) ) {
				return false ;
			}
			// Returns true and raises the data-updated notification only when the state actually
			// changes; an identical reply returns false.
			bool state = message.Value != "0" ;
			if( State != state ) {
				State = state ;
				NotifyDataUpdated();
				return true ;
			}
			return false ;
		}

		public override void Update( USIS_Property property )
		{
			base.Update( property ) ;
			// The cast throws if property is not a USIS_Switch, whereas CopyFrom simply skips the
			// state.
			State = ( (USIS_Switch)property ).State ;
		}

		public override string GetAttributeValue( EUSIS_Attribute attribute )
		{
			string text = "" ;
			switch( attribute ) {
				// Switches answer only the Value attribute; any other attribute yields an empty
				// string.
				case EUSIS_Attribute.Value: text = State ? "1" : "0" ; break ;
			}
			return text ;
		}

		public override byte[] GetAnswerFrameBytes( EUSIS_Command command, EUSIS_Attribute attribute, string error_code, EUSIS_Status status = EUSIS_Status.Ok )
		{
			return USIS_ReplyMessage.Create( command, UsisName, attribute, error_code, status, State ? "1" : "0" ).GetFrameBytes();
		}

		public override string ToString()
		{
			return base.ToString() + string.Format( " {0}", State ) ;
		}
		public override string Summary()
		{
			return base.Summary() + " " + ( IsDefinedInAcqusitionSequence ? State.ToString() : Resources.UsisStrings.ParamUndefined ) ;
		}

		public override USIS_Property CreateInstance()
		{
			return new USIS_Switch() ;
		}

		public override bool Read( YamlMappingNode node )
		{
			if( !base.Read( node ) ) {
				return false ;
			}
			if( USIS_PropertyReader.ReadAttribute( node, "enabled", out bool state ) ) {
				State = state ;
			}
			return true ;
		}

		public override bool Write( XmlNode node )
		{
			if( !Write( node, out XmlNode sub_node ) ) {
				return false ;
			}
			UsisXml.AddAttribute( sub_node, "SwitchVersion", "1" ) ;
			UsisXml.AddAttribute( sub_node, "State", State ? "1" : "0" ) ;
			return true ;
		}

		public override bool Read( XmlNode node )
		{
			if( !Read( node, out XmlNode sub_node ) ) {
				return false ;
			}
			bool read_ok = true ;
			UsisXml.ReadAttribute( sub_node, "SwitchVersion", out int version ) ;
			if( UsisXml.ReadAttribute( sub_node, "State", out int state ) ) {
				// Only 1 turns the switch on; any other integer, such as 2, reads as off.
				State = state == 1 ;
			}
			else {
				read_ok = false ;
			}
			return read_ok ;
		}
	}
}
