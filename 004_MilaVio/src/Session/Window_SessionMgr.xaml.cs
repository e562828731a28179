/*
 * Session manager window that shows the session control next to a frame holding either the
 * observation control or the session context control. It restores its position, size and state
 * from RallazoConfig and writes them back whenever it moves or is resized. Change events from the
 * two hosted controls are relayed to uc_session. A change to the context data also saves the
 * session, sites, instrument and process file, and then raises ProcessChanged. Closing the window
 * only hides it, unless IsAppClosing was set first.
 */
using MilaVio.Resources.Localization;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Config;
using MilaVio.Observation;
using MilaVio.Observation.Common;
using MilaVio.Common.Tools;

namespace MilaVio.Session
{

	/// <summary>
	/// Logique d'interaction pour Window_SessionMgr.xaml
	/// </summary>
	public partial class Window_SessionMgr : Window
	{
        /// <summary>
        /// Both controls are created once and swapped in and out of frame_desk, so the event
        /// subscriptions made in the constructor stay attached.
        /// </summary>
        UserControl_observation m_ucObservation = new UserControl_observation();
        UserControl_SessionContext m_ucContext = new UserControl_SessionContext();
        private Double SessionWidth { get; set; }
        /// <summary>
        /// Must be set to true before Close for the window to really close; otherwise
        /// Window_Closing only collapses it.
        /// </summary>
        public bool IsAppClosing { get; set; }

        public Window_SessionMgr()
		{
			IsAppClosing = false;
			SessionWidth = -1;
			InitializeComponent();

			Icon = RallazoRunningContext.IconApp;
			// Stored positions below -2000 are reset to 200: a Left of -3000 becomes 200, while
			// -1500 is kept.
			Left = RallazoConfig.INSTANCE.WindowsSession_Left;
			Top = RallazoConfig.INSTANCE.WindowsSession_Top;

			// when program is used the first time, the window is out of screen, we need to put it in:
			if( Left < -2000 )
				Left = 200;
			if( Top < -2000 )
				Top = 200;

			// A stored size of zero or less leaves the size defined in XAML.
			if( RallazoConfig.INSTANCE.WindowsSession_Width > 0 )
				Width = RallazoConfig.INSTANCE.WindowsSession_Width;
			if( RallazoConfig.INSTANCE.WindowsSession_Height > 0 )
				Height = RallazoConfig.INSTANCE.WindowsSession_Height;
			WindowState = RallazoConfig.INSTANCE.WindowsSession_WinState;

			LoadStrings();

			UcCommons commons = new UcCommons( null );
			commons.Viewer       = uc_client;
			
			m_ucObservation.Commons.DataChanged       += new EventHandler( OnObservationStatusChanged );
			m_ucObservation.OnNameChange              += new EventHandler( OnObservationNameChange );
			m_ucObservation.Commons = commons;

			m_ucContext.OnStatusChanged += new EventHandler( OnSessionContextStatusChanged );
			m_ucContext.OnDataChanged   += new EventHandler( OnSessionContextDataChanged );
		}
		private void LoadStrings()
		{
			this.Title = RallazoStrings.WndMain_newSessionTitle;
		}

		private void UserControl_Loaded( object sender, RoutedEventArgs e )
		{
		}

		private void OnObservationStatusChanged( Object sender, EventArgs args )
		{
			uc_session.RefreshObservationStatus();
		}

		private void OnObservationNameChange( Object sender, EventArgs args )
		{
			uc_session.ChangeCurrentObsevationName();
		}

		private void OnSessionContextStatusChanged( Object sender, EventArgs args )
		{
			uc_session.RefreshSessionContextStatus();
		}

		private void OnSessionContextDataChanged( Object sender, EventArgs args )
		{
			// changement d'ID process
			uc_session.SessionData.ProcessId = m_ucContext.ProcessDefinition.ID;
			// Every save runs before ProcessChanged is raised, so listeners see the persisted
			// state.
			RallazoRunningContext.Instance.Session.SaveXml();
			RallazoRunningContext.Instance.ObservationSites.Save();
			RallazoRunningContext.Instance.DeviceInventory.SetInstrument( RallazoRunningContext.Instance.Session.Context.Instrument );
			RallazoRunningContext.Instance.ProcessInventory.WriteProcessFile();

			// relay event to top window
			ProcessChanged?.Invoke( this, args );
		}

		public event EventHandler ProcessChanged;

		private void uc_session_ButtonContextClick( object sender, EventArgs e )
		{
			// The frame switches to the context control before the check, so an unknown process id
			// leaves that control shown without a new context and logs an error.
			frame_desk.Content = m_ucContext;

			if( !RallazoRunningContext.Instance.ProcessInventory.ContainsKey( RallazoRunningContext.Instance.Session.ProcessId ) )
			{
				RallazoLogger.LogError( "Unkown session process identifier" );
				return;
			}

			m_ucContext.SetSessionContext( RallazoRunningContext.Instance.Session.Context,
				RallazoRunningContext.Instance.ProcessInventory[ RallazoRunningContext.Instance.Session.ProcessId ].Definition );
		}

		private void uc_session_SelectionChanged( object sender, SelectedObservationEventArgs args )
		{
			if( RallazoRunningContext.Instance.ActiveObservation != null )
			{
				frame_desk.Content = m_ucObservation;
				m_ucObservation.SetContext( RallazoRunningContext.Instance.UiGlobalContext.ActiveObservationContext,
					 					  RallazoRunningContext.Instance.ActiveObservation );
				// Only a newly created observation prompts the user to check its object name.
				if( args.IsNewObservation )
					m_ucObservation.InviteUserToCheckObjectName();
			}
			else
			{
				// With no active observation, the control gets an empty context and observation,
				// and the frame is cleared.
				m_ucObservation.SetContext( new UiContext_Observation(), new RallazoObservation() );
				frame_desk.Content = null;
			}
		}

		private void Window_Closing( object sender, CancelEventArgs e )
		{
			if( !IsAppClosing )
			{
				// Cancelling and collapsing keeps the window instance alive so it can be shown
				// again.
				e.Cancel = true;
				((Window)sender).Visibility = System.Windows.Visibility.Collapsed;
			}
		}

		private void Window_LocationChanged( object sender, EventArgs e )
		{
			// The casts truncate fractional coordinates; for example, 200.7 is stored as 200.
			RallazoConfig.INSTANCE.WindowsSession_Left = (int)Left;
			RallazoConfig.INSTANCE.WindowsSession_Top = (int)Top;
		}

		/// <summary>
		/// Width and Height are NaN until they have been set, so nothing is saved before then.
		/// </summary>
		private void Window_SizeChanged( object sender, SizeChangedEventArgs e )
		{
			// cannot save width and height since they are not defined yet.
			if( Double.IsNaN( Width ) || Double.IsNaN( Height ) )
				return;

			RallazoConfig.INSTANCE.WindowsSession_Width = (int)Width;
			RallazoConfig.INSTANCE.WindowsSession_Height = (int)Height;
			RallazoConfig.INSTANCE.WindowsSession_WinState = WindowState;

			// An overview row shorter than 50 is reset to half the window height; for example, a
			// height of 800 gives 400.
			if( row_overview.Height.Value < 50 )
				row_overview.Height = new GridLength( Height / 2 );
		}
	}
}
