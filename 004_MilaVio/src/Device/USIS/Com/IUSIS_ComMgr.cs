/*
 * Communication manager for USIS messages. Connect takes connection parameters, orders and replies
 * are sent separately, received frames arrive through FramesReceived, and raw text sent and
 * received is reported through its own events.
 */
using System;
using MilaVio.Common.Com;
using USIS;
using USIS.Message;

namespace MilaVio.Device.USIS.Com
{
	public interface IUSIS_ComMgr
	{
		event EventHandler<USIS_Frame[ ]> FramesReceived;
		event EventHandler<string> TextSent;
		event EventHandler<string> TextReceived;
		bool Connect( IConnexionParameters parameters );
		void Disconnect( );
		void SendRequest( USIS_OrderMessage order_message );
		void SendAnswer( USIS_ReplyMessage reply_message );

	}
}
