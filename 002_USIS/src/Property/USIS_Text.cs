/*
 * Represents a free-text property. Text is filled from the YAML key "text", the XML attribute
 * "Text" or the value of a device reply. It is sent unchanged in answers and exported as a string
 * FITS keyword.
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
	public class USIS_Text : USIS_Property
	{
		public string Text = "" ;

		public USIS_Text() : base( USIS_PropertyDataType.Text )
		{

		}

		public override USIS_Property CreateInstance()
		{
			return new USIS_Text() ;
		}

		public override void CopyFrom( USIS_Property property )
		{
			base.CopyFrom( property );
			USIS_Text ut = property as USIS_Text;
			if( ut == null ) {
				return ;
			}
			Text = ut.Text ;
		}

		public override bool IsValidValue( string value )
		{
			// Validity is exact, case-sensitive equality with the current text, so "abc" does not
			// match "ABC".
			return Text == value ;
		}

		public override bool GetFitsKey( out FitsKey fit_key )
		{
			if( !base.GetFitsKey( out fit_key ) ) {
				return false ;
			}
			fit_key.KEYVAL_STR = Text ;
			return true ;
		}

		public override bool Update( USIS_ReplyMessage message )
		{
			if( !base.Update( message ) ) {
				return false ;
			}
			string text = message.Value ;
			// Returns true and notifies listeners only on a real change, so a repeated reply with
			// the same text reports no update.
			if( Text != text )
			{
				Text = text ;
				NotifyDataUpdated();
				return true ;
			}
			return false ;
		}

		public override void Update( USIS_Property property )
		{
			base.Update( property ) ;
			// The cast throws when property is another kind, whereas CopyFrom just skips the text.
			Text = ( (USIS_Text)property ).Text ;
		}

		public override string GetAttributeValue( EUSIS_Attribute attribute )
		{
			string text = "" ;
			switch( attribute ) {
				case EUSIS_Attribute.Value: text = Text ; break ;
			}
			return text ;
		}

		public override byte[] GetAnswerFrameBytes( EUSIS_Command command, EUSIS_Attribute attribute, string error_code, EUSIS_Status status = EUSIS_Status.Ok)
		{
			return USIS_ReplyMessage.Create( command, UsisName, attribute, error_code, status, Text ).GetFrameBytes();
		}

		public override bool Read( YamlMappingNode node )
		{
			if( !base.Read( node ) ) {
				return false ;
			}
			// A missing key keeps the previous text and still returns true.
			if( USIS_PropertyReader.ReadAttribute( node, "text", out string text ) ) {
				Text = text ;
			}
			return true ;
		}

		public override bool Write( XmlNode node ) 
		{
			if( !Write( node, out XmlNode sub_node ) ) {
				return false ;
			}
			UsisXml.AddAttribute( sub_node, "TextVersion", "1" ) ;
			UsisXml.AddAttribute( sub_node, "Text", Text ) ;
			return true ; 
		}

		public override bool Read( XmlNode node ) 
		{
			if( !Read( node, out XmlNode sub_node ) ) {
				return false ;
			}
			bool read_ok = true ;
			UsisXml.ReadAttribute( sub_node, "TextVersion", out int version ) ;
			// Unlike the YAML reader, a missing Text attribute makes the whole read return false.
			if( UsisXml.ReadAttribute( sub_node, "Text", out string text ) ) {
				Text = text ;
			}
			else {
				read_ok = false ;
			}
			return read_ok ;
		}

		public override string ToString()
		{
			return base.ToString() + " " + Text ;
		}

		public override string Summary()
		{
			// The text is shown only when the property is part of the acquisition sequence;
			// otherwise the ParamUndefined resource string is shown.
			return base.Summary() + " " + ( IsDefinedInAcqusitionSequence ? Text : Resources.UsisStrings.ParamUndefined );
		}
	}
}
