/*
 * Models a device reply and converts it to frame bytes or builds it from received segments. A
 * successful reply has five segments: error code, property, attribute, status and value. A
 * two-segment reply carries only an error code and a description, and any other count is rejected.
 * The command is not part of the frame, so a decoded reply keeps the default Unknow command.
 */
using System.Collections.Generic;
using System.Text;
using USIS.Property.Base;

namespace USIS.Message
{
	public class USIS_ReplyMessage
	{
		static public USIS_ReplyMessage Create( EUSIS_Command command, string property, EUSIS_Attribute attribute, string error_code, EUSIS_Status status, string value="")
		{
			USIS_ReplyMessage message = new USIS_ReplyMessage()
			{
				Command = command,
				Property = property,
				Attribute = attribute,
				Value = value,
				ErrorCode = error_code,
				Status = status,
			} ;
			return message ;
		}
		/// <summary>
		/// Returns false for error replies as well as malformed ones, so callers tell them apart
		/// through IsErrorReply or ErrorCode. Status parsing throws on unknown text, so a bad
		/// five-segment frame raises an exception instead of returning false.
		/// </summary>
		static public bool Create( List<byte[]> segments, out USIS_ReplyMessage message) 
		{
			int seg = 0 ;
			message = new USIS_ReplyMessage() ;
			if( segments.Count == 2 ) // => error 
			{
				message.ErrorCode = Encoding.ASCII.GetString( segments[seg++] ) ;
				message.ErrorDescription = Encoding.ASCII.GetString( segments[seg++] ) ;
				return false ;
			}
			else if(segments.Count == 5 )//=> OK
			{
				message.ErrorCode = Encoding.ASCII.GetString( segments[seg++] ) ;
				message.Property = Encoding.ASCII.GetString( segments[seg++] ) ;
				message.Attribute = USIS_Attribute.Parse( Encoding.ASCII.GetString( segments[seg++] ) ) ;
				message.Status = USIS_Status.Parse( Encoding.ASCII.GetString( segments[seg++] ) ) ;
				message.Value = Encoding.ASCII.GetString( segments[seg++] ) ;
			}
			else {
				return false ;
			}
			return true ;
		}

		public string Property { get; set; } = "" ;
		public EUSIS_Command Command { get; set; }
		public EUSIS_Attribute Attribute { get; set; }
		public EUSIS_Status Status { get; set; }
		public string Value { get; set; } = "" ;
		public string ErrorCode  { get; set; } = "";
		public string ErrorDescription { get; set; } = "" ;
		public bool IsErrorReply
		{
			get
			{
				// Only the description decides this, so a two-segment reply whose description
				// segment is empty is not reported as an error.
				return ErrorDescription.Length > 0 ;
			}
		}

		public override string ToString()
		{
			if( IsErrorReply ) {
				return "Error code: " + ErrorCode + ", description: " + ErrorDescription ;
			}
			return USIS_Command.ToString( Command )
			+ " " + Property 
			+ " " + USIS_Attribute.ToString( Attribute )
			+ " '"+ Value + "'"
			+ " ErrorCode: " + ErrorCode 
			+ ", Status: " + USIS_Status.ToString( Status ) ;
		}

		public byte[] GetFrameBytes() 
		{
			List<byte[]> binaries = new List<byte[]>() ;
			binaries.Add( Encoding.ASCII.GetBytes( ErrorCode ) ) ;
			binaries.Add( Encoding.ASCII.GetBytes( Property ) ) ;
			binaries.Add( Encoding.ASCII.GetBytes( USIS_Attribute.ToString( Attribute ) ) ) ;
			binaries.Add( Encoding.ASCII.GetBytes( USIS_Status.ToString( Status ) ) ) ;
			binaries.Add( Encoding.ASCII.GetBytes( Value ) ) ;
			return USIS_Frame.GetBytes( binaries ) ;
		}
	}
}
