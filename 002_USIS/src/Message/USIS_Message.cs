/*
 * Holds a generic four-field message (command, property, attribute, value) and converts it to and
 * from frame segments. Each field becomes one ASCII segment, and the list goes to USIS_Frame to
 * build the bytes. Unlike the order message, the attribute stays a raw string here.
 */
using System.Collections.Generic;
using System.Text;
using USIS.Property.Base;

namespace USIS.Message
{
	public class USIS_Message
	{
		public EUSIS_Command Command { get; set; }
		public string Property { get; set; } = "" ;
		public string Attribute { get; set; } = "" ;
		public string Value { get; set; } = "" ;

		public byte[] GetFrameBytes() 
		{
			List<byte[]> binaries = new List<byte[]>() ;
			binaries.Add( Encoding.ASCII.GetBytes( USIS.Property.Base.USIS_Command.ToString( Command ) ) ) ;
			binaries.Add( Encoding.ASCII.GetBytes( Property ) ) ;
			binaries.Add( Encoding.ASCII.GetBytes( Attribute ) ) ;
			binaries.Add( Encoding.ASCII.GetBytes( Value ) ) ;
			return USIS_Frame.GetBytes( binaries ) ;
		}

		/// <summary>
		/// Needs the four segments GetFrameBytes writes; extra segments are ignored.
		/// </summary>
		public bool FromFrameSegments( List<byte[]> segments ) 
		{
			if( segments.Count < 4 ) {
				return false ;
			}
			int seg = 0 ;
			string command = Encoding.ASCII.GetString( segments[seg++] ) ;
			// Unrecognised command text yields EUSIS_Command.Unknow rather than a failure, so the
			// method still returns true.
			Command = USIS.Property.Base.USIS_Command.Parse( command ) ;
			Property = Encoding.ASCII.GetString( segments[seg++] ) ;
			Attribute = Encoding.ASCII.GetString( segments[seg++] ) ;
			Value = Encoding.ASCII.GetString( segments[seg++] ) ;
			return true ;
		}
	}
}
