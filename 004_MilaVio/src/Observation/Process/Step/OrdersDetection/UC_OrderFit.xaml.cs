/*
 * Shows the fit part of an order detection result: the MinX and MaxX bounds and the polynomial
 * coefficients with their RMS. SetContext stores the observation context and the result, then
 * calls Refresh. Refresh leaves the display unchanged until both a result and an observation are
 * present.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MilaVio.Common.Tools;
using MilaVio.Common.Units;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Results;
using MilaVio.Observation.Process.Step.CalibX;
using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Process.Step.OrdersDetection
{
	/// <summary>
	/// Interaction logic for UC_OrderFit.xaml
	/// </summary>
	public partial class UC_OrderFit : UserControl, IUiObsCommons
	{
		UcCommons m_commons;

		#region constructor
		public UC_OrderFit()
		{
			// The commons object is created before InitializeComponent so that it exists with its
			// accessibility handler from the start.
			m_commons = new UcCommons(new AccessEventHandler(OnObservationAccessibilityChanged));
			
			InitializeComponent();

			LoadString();
		}

		private void LoadString()
		{
			label_boundaries.Content = RallazoStrings.WndRIB_Bounds;
			label_low.Content = RallazoStrings.Low;
			label_high.Content = RallazoStrings.High;
			label_fitPolynomial.Content = RallazoStrings.FitCurvePolynomialCoefficients;
		}
		#endregion

		#region IUiObsCommons
		public UcCommons Commons
		{
			get { return m_commons; }
			// Only the viewer is copied into the existing commons, so this control keeps its own
			// instance and handler.
			set
			{
				m_commons.Viewer = value.Viewer;
			}
		}
		#endregion

		#region referneces
		ProcessStepResults_OrderDetection Results { get; set; }
		#endregion

		#region methods
		public void SetContext(UiContext_Observation context, object orderDetectionResults)
		{
			Commons.UiContext = context;
			// Any object that is not an order detection result becomes null here, and Refresh then
			// leaves the labels as they were.
			this.Results = orderDetectionResults as ProcessStepResults_OrderDetection;

			Refresh();
		}

		public void Refresh()
		{
			if (this.Results == null ||
				Commons.UiContext.Observation == null)
			{ return; }

			label_boundaryLow.Content = this.Results.MinX;
			label_boundaryHigh.Content = this.Results.MaxX;

			// polynom
			uc_polynomial.SetSource(this.Results.Polynomial, this.Results.RMS);
		}
		#endregion

		#region events
		/// <summary>
		/// Changes in observation accessibility currently have no effect on this control.
		/// </summary>
		public void OnObservationAccessibilityChanged(Object sender, AccessEventArgs args)
		{

		}
		#endregion
	}
}
