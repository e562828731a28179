/*
 * A WPF control that shows the three extraction areas of an Alpy parameter set: the bottom and top
 * background areas and the spectrum area. SetDataContext passes each area to its display control.
 * Each edit button raises its own event, so the owner decides how an area is edited.
 * SetDataContext needs parameters whose Extraction is set.
 */
using MilaVio.Common.Log;
using MilaVio.Config;
using MilaVio.Img;
using MilaVio.Observation.Process.Params;
using System;
using System.Windows;
using System.Windows.Controls;

namespace MilaVio.Observation.Process.Step.Spectrometry
{
	public partial class UC_SpectroParams : System.Windows.Controls.UserControl
	{
		public UC_SpectroParams()
		{
			InitializeComponent();
		}




		private ProcessParams_Alpy m_params;
		public void SetDataContext(ProcessParams_Alpy p_params)
		{
			m_params = p_params;
			uc_skyAreaBottom.Area = m_params.Extraction.BackgndBottom;
			uc_skyAreaTop.Area = m_params.Extraction.BackgndTop;
			uc_spectrum.Area = m_params.Extraction.SpectrumArea;
		}




		private void OnSubAreaChanged_top(object sender, MilaVio.Common.Units.HorizontalAreaChangedEventArgs<double> args)
		{
		}

		private void OnSubAreaChanged_bottom(object sender, MilaVio.Common.Units.HorizontalAreaChangedEventArgs<double> args)
		{
		}




		public event EventHandler OnAreaEdit_Spectrum;

		/// <summary>
		/// The null check makes a click without subscribers do nothing.
		/// </summary>
		private void button_editSpectrum_Click(object sender, RoutedEventArgs e)
		{
			if (OnAreaEdit_Spectrum != null)
				OnAreaEdit_Spectrum.Invoke(this, new EventArgs());
		}

		public event EventHandler OnAreaEdit_Bottom;

		private void button_editBottom_Click(object sender, RoutedEventArgs e)
		{
			if (OnAreaEdit_Bottom != null)
				OnAreaEdit_Bottom.Invoke(this, new EventArgs());
		}

		public event EventHandler OnAreaEdit_Top;

		private void button_editTop_Click(object sender, RoutedEventArgs e)
		{
			if (OnAreaEdit_Top != null)
				OnAreaEdit_Top.Invoke(this, new EventArgs());
		}
	}
}
