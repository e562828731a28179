using MilaVio.Img;

namespace MilaVio.Observation.Process.Step.CalibY.ResponseBuilder
{
	class ResponseEditorProcessResults
	{
		/// <summary>
		/// Исходный спектр - результаты предварительных обработок в нормализованном виде - масштабирован
		/// </summary>
		public RallazoImageProcess m_spectrum_source_bounded;

		/// <summary>
		/// Эталонный спектр - результаты предварительных обработок в нормализованном виде - масштабирован
		/// </summary>
		public RallazoImageProcess m_spectrum_reference_bounded;

		/// <summary>
		/// Спектр, отображающий ИЧ без шума
		/// </summary>
		public RallazoImageProcess m_spectrum_response;

		/// <summary>
		/// Спектр, отображающий ИЧ + Шумы (Это спектр до обрезки границ : Просто отобразим ИЧ, если действительно это необходимо)
		/// </summary>
		public RallazoImageProcess ResponseSpectrum = new RallazoImageProcess();

		/// <summary>
		/// Результат приведения исходного спектра к ИЧ
		/// </summary>
		public RallazoImageProcess m_spectrum_source_corrected;

		/// <summary>
		/// Нормализованный скомпонованный (масштабированный) исходный спектр
		/// </summary>
		public RallazoImageProcess m_spectrum_source_scaled = new RallazoImageProcess();

		/// <summary>
		/// Нормализованный скомпонованный (масштабированный) эталонный спектр
		/// </summary>
		public RallazoImageProcess m_spectrum_reference_scaled = new RallazoImageProcess();

		/// <summary>
		/// Without a response the range is a fixed 0 to 1 so the plot still has a valid scale.
		/// </summary>
		public void GetMinMax(out double min, out double max)
		{
			if (m_spectrum_response == null)
			{
				min = 0;
				max = 1;
				return;
			}

			min = double.MaxValue;
			max = double.MinValue;

			ComputeMinMax(m_spectrum_response.DATA, ref min, ref max);
			// The reference and source spectra are included so every displayed curve fits the same
			// axis; the corrected spectrum may be absent.
			ComputeMinMax(m_spectrum_reference_scaled.DATA, ref min, ref max);
			ComputeMinMax(m_spectrum_reference_bounded.DATA, ref min, ref max);
			ComputeMinMax(m_spectrum_source_bounded.DATA, ref min, ref max);
			ComputeMinMax(m_spectrum_source_corrected?.DATA, ref min, ref max);
		}

		private void ComputeMinMax(double[] spectrum, ref double min, ref double max)
		{
			// If every array is null or empty, min stays double.MaxValue and max double.MinValue.
			if (spectrum == null) return;
			foreach (double val in spectrum)
			{
				if (val > max)
				{
					max = val;
				}
				if (val < min)
				{
					min = val;
				}
			}
		}
	}
}
