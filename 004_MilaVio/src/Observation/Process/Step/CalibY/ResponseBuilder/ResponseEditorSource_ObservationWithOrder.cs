/*
 * Supplies the response editor with one echelle order of the main object spectrum from the calibIR
 * step. The constructor loads the primary calibration order and records its wavelength span and
 * average as the default scaling zone and factor. Setting Order swaps in another order's spectrum
 * and raises Updated. ScaleSpectrum divides a spectrum by its mean over that span, and
 * SaveResponse proposes a FITS file named after the order's spectrum file. For non-echelle
 * processes Spectrum stays null.
 */
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Img;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;
using System;
using System.IO;
using System.Windows.Controls;

namespace MilaVio.Observation.Process.Step.CalibY.ResponseBuilder
{
	public class ResponseEditorSource_ObservationWithOrder : IResponseEditorSourceData
	{
		public RallazoObservation Observation { get; private set; }
		public event EventHandler Updated;
		private int m_order;
		public int Order
		{
			get { return m_order; }
			// The order is stored even when the process is not echelle or loading fails; Updated
			// fires only once a spectrum is found. A missing basket or order key throws from the
			// dictionary indexer, and the exception is logged.
			set
			{
				m_order = value;
				try
				{
					if (Observation.Process.ProcessIdentifier.IsEchelle())
					{
						ObsProcess_eShel echelleProcess = Observation.Process as ObsProcess_eShel;
						ProcessParams_Echelle echelleParams = Observation.Process.Params as ProcessParams_Echelle;

						bool spectrumLoaded = Observation.Process.LoadProcessedImage(ProcessExecContext.GetContext(ERallazoProcessStep.calibIR), false);
						if (!spectrumLoaded) { return; }
						Spectrum = echelleProcess.ResultsEshel.DicBasketOrderSpectrum[BasketId.Object1][m_order];

						Boundarie_Low = Spectrum.PixelLambdaStart_Angstrom;
						Boundarie_High = Spectrum.PixelLambdaEnd_Angstrom;
						Name = String.Format("{0} Order{1}", Observation.Name, m_order);

						if (Updated != null) { Updated.Invoke(this, null); }
					}
				}
				catch (Exception e)
				{
					RallazoLogger.LogError("Response editor failure: " + e.Message);
				}
			}
		}
		public RallazoImageProcess Spectrum { get; private set; }
		public double Boundarie_Low { get; private set; }
		public double Boundarie_High { get; private set; }
		public string Name { get; private set; }

		/// <summary>
		/// Maps the span recorded by the constructor to pixels of the given spectrum, swapping the
		/// ends if reversed. If the span starts before pixel 0 or ends past Width, the
		/// constructor's average is used instead, or 1 if none was computed. Otherwise the mean is
		/// taken over the inclusive range, e.g. pixels 10 to 19 give their sum divided by 10.
		/// </summary>
		public RallazoImageProcess ScaleSpectrum(RallazoImageProcess spectrum)
		{
			int pixelcoef_low = spectrum.GetPixelIndexForLambda(m_scale_lambda_start);
			int pixelcoef_high = spectrum.GetPixelIndexForLambda(m_scale_lambda_end);
			if (pixelcoef_low > pixelcoef_high) { int rev = pixelcoef_low; pixelcoef_low = pixelcoef_high; pixelcoef_high = rev; }

			bool validScaleZone = true;
			if (pixelcoef_low < 0)
			{
				validScaleZone = false;
			}
			else if (pixelcoef_high > spectrum.Width)
			{
				validScaleZone = false;
			}

			double scale_coef = m_scale_coefficient;
			if (validScaleZone)
			{
				if (pixelcoef_low < 0) { pixelcoef_low = 0; }
				// High may equal Width here and is pulled back to the last pixel.
				if (pixelcoef_high >= spectrum.Width) { pixelcoef_high = spectrum.Width - 1; }
				double coef_avg = 0;
				for (int x = pixelcoef_low; x <= pixelcoef_high; x++)
				{
					coef_avg += spectrum.DATA[x];
				}
				scale_coef = coef_avg / (pixelcoef_high - pixelcoef_low + 1);
			}

			RallazoImageProcess rescaledSpectrum = new RallazoImageProcess(spectrum);
			// A zero factor leaves the new spectrum unscaled instead of dividing by zero.
			if (scale_coef != 0)
			{
				rescaledSpectrum.Div(scale_coef);
			}
			
			return rescaledSpectrum;
		}

        /// <summary>
        /// Proposes the calibIR spectrum file name without its extension, placed in that file's
        /// folder or in its parent when temporary files use a subfolder. Returns false if the
        /// dialog is cancelled; on success filename holds only the chosen file's name, not its
        /// path.
        /// </summary>
        public bool SaveResponse(RallazoImageProcess response, out string filename)
		{
            RallazoBasket mainBasket = Observation.Baskets.GetBasket_MainObject();
            FileInfo spectrumFile = new FileInfo(Observation.Process.GetFilename(mainBasket.Header.Id,ERallazoProcessStep.calibIR, -1, Order));

			// Get Name for save file
			filename = spectrumFile.Name.Substring(0, spectrumFile.Name.Length - spectrumFile.Extension.Length);
            if (Observation.Process.UseSubfolderForTemporaryFiles)
            {
                filename = spectrumFile.Directory.Parent.FullName + "\\" + filename;
            }
            else
            {
                filename = spectrumFile.Directory.FullName + "\\" + filename;
            }
			

			// Query user
			FileInfo response_file;
            if (!RallazoFileDlg.ShowDialog(false, RallazoFileDlg.Filter_FITS, true, filename, out response_file))
            {
                return false;
            }
					
			filename = response_file.Name;
			return response.Save(response_file, true, true);
		}

		public UserControl GetUserControl()
		{
			return new UC_Source_eShel(this, Order);
		}

		private double m_scale_lambda_start;
		private double m_scale_lambda_end;
		private double m_scale_coefficient = 1;
		/// <summary>
		/// Returns early, leaving Spectrum null and the scale factor at 1, when the process is not
		/// echelle, loading fails, or Object1 has no entry for the primary order.
		/// </summary>
		public ResponseEditorSource_ObservationWithOrder(RallazoObservation observation)
		{
			Observation = observation;
			if (Observation.Process.ProcessIdentifier.IsEchelle())
			{
				ObsProcess_eShel echelleProcess = Observation.Process as ObsProcess_eShel;
				ProcessParams_Echelle echelleParams = Observation.Process.Params as ProcessParams_Echelle;

                bool spectrumLoaded = Observation.Process.LoadProcessedImage(
                    ProcessExecContext.GetContext(ERallazoProcessStep.calibIR, BasketImageId.GetId(BasketId.Object1, -1), OrderTarget.Get(echelleParams.CalibrationDetection.Primary.Order,false)),
                    false);
                if (!spectrumLoaded) { return; }

                if (!echelleProcess.ResultsEshel.DicBasketOrderSpectrum.ContainsKey(BasketId.Object1) || !echelleProcess.ResultsEshel.DicBasketOrderSpectrum[BasketId.Object1].ContainsKey(echelleParams.CalibrationDetection.Primary.Order))
                {
                    return;
                }

				Spectrum = echelleProcess.ResultsEshel.DicBasketOrderSpectrum[BasketId.Object1][echelleParams.CalibrationDetection.Primary.Order];

				m_scale_lambda_start = Spectrum.PixelLambdaStart_Angstrom;
				m_scale_lambda_end = Spectrum.PixelLambdaEnd_Angstrom;

				// Compute coef to scale rescaled response to 1.0
				RallazoImageStats<double> sp_stats = new RallazoImageStats<double>(Spectrum);
				sp_stats.Compute();
				// The average over the whole primary order, which ScaleSpectrum uses when the span
				// cannot be mapped onto a given spectrum.
				m_scale_coefficient = sp_stats.Average;

				Name = Observation.Name;
			}
		}
	}
}
