/*
 * Panel that starts the polarimetry computation for one observation and shows its results through
 * uc_results. The compute button follows the observation's accessibility events. A click opens the
 * observation's compute process. The process then runs on a BackgroundWorker, which refuses to
 * compute while detailed photometry results are missing. Afterwards, on the UI thread, the
 * observation is saved and the results view refreshed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Threading;
using System.Windows.Threading;
using System.Collections.Generic;

using MilaVio.Img;
using MilaVio.Resources.Localization;
using MilaVio.Common.Tools;
using MilaVio.Common.Log;
using MilaVio.Common.Context;
using MilaVio.Config;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;

using Microsoft.Win32;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra.Double;
using MathNet.Numerics.Integration;
using MathNet.Numerics.Statistics;


namespace MilaVio.Observation.Process.Polarimetry
{
	public partial class UserControl_Polarimetry : UserControl
	{
		public UserControl_FreeDesk ClientFrame { get; set; }

		//
		private ObsProcess_Polarimetry m_process = null;
		
		// Quelle observation on utilise
		private RallazoObservation OBSERVATION { get; set; }

		// observation accessibility
		AccessEventHandler m_ehObsAccess;

		//
		public UserControl_Polarimetry()
		{
			// acces event
			m_ehObsAccess = OnObservationAccessibilityChanged;

			//
			InitializeComponent();
			LoadStrings();
		}

		//
		private void LoadStrings()
		{
			button_compute.Content = RallazoStrings.UCPolarimetry_Compute;
		}

		public override string ToString()
		{
			return RallazoStrings.UC_Process_HeaderPolarimetry;
		}

		public void SetDataContext(RallazoObservation observation)
		{
			// Subscribes only when the observation actually changes, so calling this again with
			// the same observation does not add a second handler.
			if (OBSERVATION != observation)
			{
				if (OBSERVATION != null)
				{
					OBSERVATION.ACCESSIBILITY.AccessibilityChanged -= m_ehObsAccess;
				}
				observation.ACCESSIBILITY.AccessibilityChanged += m_ehObsAccess;
			}

			OBSERVATION = observation;

			UpdateUI();
		}

		private void UpdateUI()
		{
			if (OBSERVATION == null) { return; }

			uc_results.SetSource(OBSERVATION);
		}

		public void OnObservationAccessibilityChanged(object sender, AccessEventArgs args)
		{
			if (IsInitialized)
			{
				// May be raised off the UI thread, so the button state is set through the
				// Dispatcher.
				Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
				{
					button_compute.IsEnabled = args.Accessible;
				}));
			}
		}

		private void button_compute_Click(object sender, RoutedEventArgs e)
		{
			ObsProcess_Polarimetry process = OBSERVATION.GetComputeProcess(true) as ObsProcess_Polarimetry;

			// If the process cannot start, no worker is created and the button state is left as it
			// is.
			if (!process.StartProcess())
			{
				return;
			}
			BackgroundWorker worker = new BackgroundWorker();
			worker.DoWork += new DoWorkEventHandler(Compute);
			worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ProcessFinished);
			worker.RunWorkerAsync(process);
		}

		public void Compute(object sender, DoWorkEventArgs e)
		{
			// Gives the worker thread the configured language for localized log messages.
			Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = RallazoConfig.INSTANCE.Language;

			m_process = e.Argument as ObsProcess_Polarimetry;
			
			try
			{
				e.Result = true;
                ProcessResults_Polarimetry p_res = m_process.OBSERVATION.ProcessResults as ProcessResults_Polarimetry;

				// make sure detailed Photometry has been done.
				List<RallazoBasket> listBaskets = m_process.OBSERVATION.Baskets.GetBasket_PreProcess();
				// A true return means some pre-processed basket still lacks detailed photometry,
				// so the run is logged as failed and ComputePolarimetry is never called.
				if (p_res.RequestPhotometry(listBaskets))
				{
					// Missing Detailed Photometry results
					OBSERVATION.ProcessResults.TRACER.LogText(ERallazoProcessStep.polarimetry, RallazoStrings.UCPolarimetry_MissingPhotometryRes);
					RallazoLogger.LogError(RallazoStrings.UCPolarimetry_MissingPhotometryRes, LogLevel.Basic, true);
					e.Result = false;
				}
				// compute polarimetry
				else if (!m_process.ComputePolarimetry())
				{
					e.Result = false;
				}
			}
			catch (Exception ex)
			{
				m_process.OBSERVATION.ProcessResults.TRACER.Error(String.Format(RallazoStrings.ProcessFailure, RallazoEnum<ERallazoProcessStep>.GetEnumName(ERallazoProcessStep.polarimetry), ex.Message), LogLevel.Basic, true);
				e.Result = false;
			}

			// Called on every path, including a caught exception, to close the process opened in
			// button_compute_Click.
			m_process.EndProcess();
		}

		public void ProcessFinished(object sender, RunWorkerCompletedEventArgs e)
		{
			Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
			{
				ProcessFinished((bool)e.Result);
			}));
		}

		/// <summary>
		/// The result flag is not checked: the observation is saved and the results view refreshed
		/// after both success and failure.
		/// </summary>
		private void ProcessFinished(bool p_result)
		{
			m_process.OBSERVATION.Save();

			uc_results.UpdateUI();
		}
	}
}
