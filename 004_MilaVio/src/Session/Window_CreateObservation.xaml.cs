/*
 * Modal dialog that asks for an observation name and then builds a RallazoObservation from it.
 * When it is not opened from a session and an observation is active, it embeds a duplication
 * control seeded from that observation. Otherwise it creates a fresh observation from a duplicate
 * of the session context. Create and Cancel only set DialogResult, so the caller must show the
 * dialog with ShowDialog and call GetNewObservation after a true result. The name is tracked from
 * the text box, and an empty name disables Create.
 */
using MilaVio.Common.Context;
using MilaVio.Observation;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MilaVio.Observation.Definition;
using MilaVio.Resources.Localization;

namespace MilaVio.Session
{
	/// <summary>
	/// Logique d'interaction pour Window_CreateObservation.xaml
	/// </summary>
	public partial class Window_CreateObservation : Window
	{
		/// <summary>
		/// When true, the dialog never duplicates, even if an observation is active.
		/// </summary>
		private Boolean m_bCreateFromSession = false;
		UserControl_duplicateObservation ucDuplicateObservation = new UserControl_duplicateObservation();
		/// <summary>
		/// Starts with the same default name that Window_Loaded puts in the text box, and is
		/// updated by ucObsName_TextChanged.
		/// </summary>
		private String m_newObservationName = RallazoObservationObject.NewObservationName;

		public Window_CreateObservation( Boolean p_inFromSession )
		{
			m_bCreateFromSession = p_inFromSession;
			InitializeComponent();
			LoadStrings();

			Icon = RallazoRunningContext.IconApp;

			// focus text field
			ucObsName.Focus();
		}

		private void LoadStrings()
		{
			this.Title = RallazoStrings.WinCreateObs_title;
			label_name.Content = RallazoStrings.WinCreateObs_name;
			button_create.Content = RallazoStrings.WinCreateObs_buttonCreate;
			button_cancel.Content = RallazoStrings.WinCreateObs_buttonCancel;
		}

		private void Window_Loaded( object sender, RoutedEventArgs e )
		{
			// nom de l'observation data
			ucObsName.Text = RallazoObservationObject.NewObservationName;
			// Hidden keeps the panel's layout space, whereas the Collapsed state used for
			// uc_objectDefinition below removes it.
			if( m_bCreateFromSession || RallazoRunningContext.Instance.ActiveObservation == null )
			{
				dockpanel_duplicate_parameters.Visibility = Visibility.Hidden;
			}
			else
			{
				ucDuplicateObservation.Observation = RallazoRunningContext.Instance.ActiveObservation;
				dockpanel_duplicate_parameters.Children.Add( ucDuplicateObservation );

			    // Seeds the object definition from the source observation, so its object type
			    // starts as the source's type.
			    uc_objectDefinition.SetSource(ucDuplicateObservation.Observation.ObsObject);
            }

			if( RallazoRunningContext.Instance.Session.ProcessId.IsEchelle() )
				uc_objectDefinition.Visibility = Visibility.Collapsed;
			else
				uc_objectDefinition.Visibility = Visibility.Visible;
		}

		#region Events
		private void button_create_Click( object sender, RoutedEventArgs e )
		{
			DialogResult = true;
		}

		private void button_cancel_Click( object sender, RoutedEventArgs e )
		{
			DialogResult = false;
		}
		#endregion

		/// <summary>
		/// Uses the same condition as Window_Loaded to decide whether to duplicate. It falls back
		/// to a fresh observation when duplication is not attempted or returns null.
		/// </summary>
		public RallazoObservation GetNewObservation()
		{
			RallazoObservation obs = null;
			if( !m_bCreateFromSession && RallazoRunningContext.Instance.ActiveObservation != null )
			{
				// create a new observation by duplication current observation
				obs = ucDuplicateObservation.GetNewObservation( m_newObservationName );
			}

			if( obs == null )
			{
				obs = RallazoObservation.CreateObservation( m_newObservationName,
					new RallazoObservationObject() { Name = m_newObservationName },
					RallazoRunningContext.Instance.Session.Context.Duplicate(),
					RallazoRunningContext.Instance.Session.ProcessId );

				// Outside session creation the fresh observation keeps the object type set by
				// CreateObservation. In every other case, including a duplicated observation, the
				// type comes from the definition control.
				if( !m_bCreateFromSession )
					obs.ObsObject.Name = m_newObservationName;
				else // only when creating a completely fresh observation, we take the type into account, otherwise take the previous object type
					obs.ObsObject.ObjectType = uc_objectDefinition.ObsObject.ObjectType;
			}
			else
				obs.ObsObject.ObjectType = uc_objectDefinition.ObsObject.ObjectType;


			// update extraction params with object selection (circular vs concentric)
			if( obs.Process.Params.StepParamsMgr.ContainsKey( Observation.Process.Common.ERallazoProcessStep.extraction ) )
			{
				( obs.Process.Params.StepParamsMgr[ Observation.Process.Common.ERallazoProcessStep.extraction ] as Observation.Process.Params.ProcessStepParams_Extraction ).HasBackground =
					 obs.ObsObject.ObjectType == ERallazoObjectType.PointLike;
			}

			// Before this point, if the process has an extraction step, its HasBackground flag is
			// set true only for PointLike objects; for example, any other object type sets it to
			// false.
			return obs;
		}

		private void ucObsName_TextChanged( Object sender, EventArgs e )
		{
			m_newObservationName = ucObsName.Text;

			if( m_newObservationName.Length == 0 )
				button_create.IsEnabled = false;
			else
				button_create.IsEnabled = true;
		}

		private void ucObsName_KeyUp( object sender, KeyEventArgs e )
		{
			// Checking IsEnabled stops Return from submitting an empty name.
			if( e.Key == Key.Return && button_create.IsEnabled )
				button_create_Click( this, null );
		}

		private void Window_KeyUp( object sender, KeyEventArgs e )
		{
			if( e.Key == Key.Escape )
				button_cancel_Click( this, null );
		}
	}
}
