/*
 * Represents an order sent to a device: a command, a property name, an attribute and an optional
 * value. GetFrameBytes and FromFrameSegments mirror each other. Both leave out the attribute for
 * CALIB and STOP and the value when it is empty, so a decoder infers which segments are present
 * from the command and the segment count.
 */
using System.Collections.Generic;
using System.Text;
using USIS.Property.Base;

namespace USIS.Message
{
	public class USIS_OrderMessage
	{
		/// <summary>
		/// Attribute defaults to Value and value to empty, so Create(Get, name) builds a plain read
		/// of a property's value.
		/// </summary>
		static public USIS_OrderMessage Create( EUSIS_Command command, string property, EUSIS_Attribute attribute=EUSIS_Attribute.Value, string value=""  ) 
		{
			USIS_OrderMessage message = new USIS_OrderMessage() {
				Command = command,
				Property  = property,
				Attribute = attribute,
				Value = value
			}  ; 
			return message ;
		}
		public EUSIS_Command Command { get; set; }
		public string Property { get; set; } = "";
		public EUSIS_Attribute Attribute { get; set; }
		public string Value { get; set; } = "" ;

		public override string ToString()
		{
			return USIS_Command.ToString( Command ) 
				+ " " + Property 
				+ " " + USIS_Attribute.ToString( Attribute )
				+ " '" + Value + "'" ;

		}

		public byte[] GetFrameBytes()
		{
			List<byte[]> binaries = new List<byte[]>() ;
			binaries.Add( Encoding.ASCII.GetBytes( USIS.Property.Base.USIS_Command.ToString( Command ) ) ) ;
			binaries.Add( Encoding.ASCII.GetBytes( Property ) ) ;
			// for CALIB and STOP, no attribute to send
			if( Command != EUSIS_Command.Calib && Command != EUSIS_Command.Stop ) {
				binaries.Add( Encoding.ASCII.GetBytes( USIS_Attribute.ToString( Attribute ) ) ) ;
			}
			// An empty value adds no segment, and the reader falls back to "" when the last
			// segment is missing. Example: SET with value "2" gives four segments, while GET with
			// no value gives three.
			if( Value != null && Value.Length > 0 ) {
				binaries.Add( Encoding.ASCII.GetBytes( Value ) ) ;
			}
			return USIS_Frame.GetBytes( binaries ) ;
		}

		/// <summary>
		/// Needs 3 segments (command, property, attribute); CALIB and STOP carry no attribute, so
		/// 2 segments are enough for them.
		/// </summary>
		public bool FromFrameSegments( List<byte[]> segments ) 
		{
			if( segments.Count < 2 ) {
				return false ;
			}		
			int seg = 0 ;
			string command = Encoding.ASCII.GetString( segments[seg++] ) ;
			Command = USIS.Property.Base.USIS_Command.Parse( command ) ;
			if( segments.Count < 3 && Command != EUSIS_Command.Calib && Command != EUSIS_Command.Stop ) {
				return false ;
			}
			Property = Encoding.ASCII.GetString( segments[seg++] ) ;
			if( Command == EUSIS_Command.Calib || Command == EUSIS_Command.Stop ) {
				Attribute = EUSIS_Attribute.Value ;
			}
			else {
				Attribute = USIS_Attribute.Parse( Encoding.ASCII.GetString( segments[seg++] ) ) ;
			}
			// For CALIB and STOP the segment after the property is taken as the value, so segments
			// CALIB, X, 5 end with Value "5".
			if( segments.Count > seg ) {
				Value = Encoding.ASCII.GetString( segments[seg++] ) ;
			}
			else {
				Value = "" ;
			}
			return true ;
		}

	}
}
