/*
 * Sets up the application when it starts and routes errors and library log messages to the user.
 * On startup it hides the console and applies the configured language to the thread culture and to
 * the default WPF element language. It then initializes the running context and forwards FITS and
 * USIS log events to RallazoLogger, mapping each library's Error, Warning and Information levels
 * one to one. If any startup step throws, the remaining steps are skipped and the failure is shown
 * in a message box. Unhandled exceptions from the app domain and from the dispatcher are also
 * shown in message boxes, and only the dispatcher handler marks them handled.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Markup;
using MilaVio.Common.Context;
using MilaVio.Common.Tools;
using MilaVio.Config;
using MessageBox = System.Windows.MessageBox;
using Application = System.Windows.Application;

namespace MilaVio
{
	/// <summary>
	/// Logique d'interaction pour App.xaml
	/// </summary>
	public partial class App : Application
	{

		/// <summary>
		/// Order matters here: the thread culture has to be set before the language metadata
		/// override, because that override reads CurrentCulture. Because everything runs inside the
		/// try, the Startup event raised by base.OnStartup is skipped if any earlier step throws.
		/// </summary>
		protected override void OnStartup( StartupEventArgs e )
		{
			// This catches all exceptions not caught by the program
			AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

			try
			{
				Common.Tools.RallazoConsole.Hide();

				// Both cultures take the configured language, so a language of fr-FR makes fr-FR
				// the default XmlLanguage of every FrameworkElement and the culture that bindings
				// use to format numbers and dates.
				System.Threading.Thread.CurrentThread.CurrentCulture = System.Threading.Thread.CurrentThread.CurrentUICulture = RallazoConfig.INSTANCE.Language;
				// this MUST be located at the END of the call stack of the UI thread:
				FrameworkElement.LanguageProperty.OverrideMetadata(
					 typeof( FrameworkElement ),
					 new FrameworkPropertyMetadata { DefaultValue = XmlLanguage.GetLanguage( System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag ) } );

				RallazoRunningContext.Instance.Init();

				// hook FITS logs
				FITS.Log.FitsLogger.Log += new FITS.Log.FitsLogEventHandler( OnFitsLog );
				// hook USIS logs
				USIS.Log.USIS_Log.Log += new USIS.Log.USIS_LogEventHandler( OnUsisLog );

				// Called last, so the Startup event is only raised once the context is initialized
				// and the log hooks are attached.
				base.OnStartup( e );
			}
			catch( Exception ex )
			{
				// The localized prefix is joined directly to the exception message, and startup
				// goes on afterwards without shutting down.
				MessageBox.Show( MilaVio.Resources.Localization.RallazoStrings.App_OnStartupFailed + ex.Message );
			}
		}

		/// <summary>
		/// Passes the text and the ShowDialog flag through unchanged. A LogType other than the
		/// three listed falls through the switch and is not logged.
		/// </summary>
		private void OnFitsLog( object sender, FITS.Log.FitsLogEventArgs e )
		{
			switch( e.LogType )
			{
				case FITS.Log.FitsLogType.Error:
					Common.Log.RallazoLogger.INSTANCE.LogText( new Common.Log.LogItem( e.Text, Common.Log.ELogType.Error ), e.ShowDialog );
					break;

				case FITS.Log.FitsLogType.Warning:
					Common.Log.RallazoLogger.INSTANCE.LogText( new Common.Log.LogItem( e.Text, Common.Log.ELogType.Warning ), e.ShowDialog );
					break;

				case FITS.Log.FitsLogType.Information:
					Common.Log.RallazoLogger.INSTANCE.LogText( new Common.Log.LogItem( e.Text, Common.Log.ELogType.Information ), e.ShowDialog );
					break;
			}
		}

		/// <summary>
		/// Same mapping as OnFitsLog, applied to USIS log events.
		/// </summary>
		private void OnUsisLog( object sender, USIS.Log.USIS_LogEventArgs e )
		{
			switch( e.LogType )
			{
				case USIS.Log.USIS_LogType.Error:
					Common.Log.RallazoLogger.INSTANCE.LogText( new Common.Log.LogItem( e.Text, Common.Log.ELogType.Error ), e.ShowDialog );
					break;

				case USIS.Log.USIS_LogType.Warning:
					Common.Log.RallazoLogger.INSTANCE.LogText( new Common.Log.LogItem( e.Text, Common.Log.ELogType.Warning ), e.ShowDialog );
					break;

				case USIS.Log.USIS_LogType.Information:
					Common.Log.RallazoLogger.INSTANCE.LogText( new Common.Log.LogItem( e.Text, Common.Log.ELogType.Information ), e.ShowDialog );
					break;
			}
		}

		/// <summary>
		/// Only shows the message. This event cannot stop the process from terminating after an
		/// exception on a non-UI thread.
		/// </summary>
		private void CurrentDomain_UnhandledException( object sender, UnhandledExceptionEventArgs e )
		{
			MessageBox.Show( ( e.ExceptionObject as Exception ).Message,
				 "Uncaught Thread Exception",
				 MessageBoxButton.OK,
				 MessageBoxImage.Error );
		}

		/// <summary>
		/// When an inner exception exists, it reports that exception instead of the outer one, with
		/// two boxes: the message, then the stack trace.
		/// </summary>
		private void Application_DispatcherUnhandledException( object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e )
		{
			if( e.Exception.InnerException != null )
			{
				MessageBox.Show( e.Exception.InnerException.Message,
					 "Inner Exception",
					 MessageBoxButton.OK,
					 MessageBoxImage.Error );
				MessageBox.Show( e.Exception.InnerException.StackTrace,
					 "Inner Exception stack",
					 MessageBoxButton.OK,
					 MessageBoxImage.Information );
			}
			else
			{
				MessageBox.Show( e.Exception.Message,
					 "RALLAZO: Uncaught Thread Exception",
					 MessageBoxButton.OK,
					 MessageBoxImage.Error );
				MessageBox.Show( e.Exception.StackTrace,
					 "StackTrace",
					 MessageBoxButton.OK,
					 MessageBoxImage.Information );

			}
			// Marking the exception handled keeps the dispatcher running, so the application
			// continues after the message boxes are closed.
			e.Handled = true;
		}
	}
}
