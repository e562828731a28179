/*
 * Routes log messages through one static event: each Log* helper wraps the text, a severity and a
 * show-dialog flag in USIS_LogEventArgs and raises Log with the shared singleton as sender. When
 * nothing has subscribed, the calls do nothing, so messages are dropped rather than queued.
 */
using System;

namespace USIS.Log
{
	public enum USIS_LogType { Information, Warning, Error } ;
	public class USIS_LogEventArgs : EventArgs
	{
		/// <summary>
		/// Defaults to an informational entry that asks for no dialog.
		/// </summary>
		public USIS_LogEventArgs( string text ) : this( text, USIS_LogType.Information, false )
		{
		}
		public USIS_LogEventArgs( string text, USIS_LogType type, bool showDialog )
		{
			Text = text ;
			LogType = type ;
			ShowDialog = showDialog ;
		}
        public string Text;
        public USIS_LogType LogType;
        public bool ShowDialog;
    }
    public delegate void USIS_LogEventHandler(object sender, USIS_LogEventArgs args);
    public class USIS_Log
	{
        public static event USIS_LogEventHandler Log ;
        public static void LogWarning( string text, bool showDlg )
		{
			// Raising a null event would throw, so the call is skipped when there are no handlers.
			if( Log != null ) {
				Log( m_instance, new USIS_LogEventArgs( text, USIS_LogType.Warning, showDlg ) ) ;
			}
		}
		public static void LogInformation( string text )
		{
			LogInformation( text, false ) ;
		}
		public static void LogInformation( string text, bool showDlg )
		{
			if( Log != null ) {
				Log( m_instance, new USIS_LogEventArgs( text, USIS_LogType.Information, showDlg ) ) ;
			}
		}
		public static void LogError( string text, bool showDlg )
		{
			if( Log != null ) {
				Log( m_instance, new USIS_LogEventArgs( text, USIS_LogType.Error, showDlg ) ) ;
			}
		}

		public static USIS_Log Instance
		{
			get {
				return m_instance ;
			}
		}

		private static USIS_Log m_instance = new USIS_Log() ;
    }
}
