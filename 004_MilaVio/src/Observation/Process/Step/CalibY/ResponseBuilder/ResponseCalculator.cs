using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Img;
using MilaVio.Observation.Process.Step.CalibY.ResponseBuilder.LinesRemoval;
using MilaVio.Resources.Localization;
using System;
using System.IO;

namespace MilaVio.Observation.Process.Step.CalibY.ResponseBuilder
{
	/// <summary>
	/// Процедуры расчета ИЧ
	/// </summary>
	internal class ResponseCalculator
	{
		/// <summary>
		/// Подготовка отображаемых спектров для просмотра в окне редактора
		///  1. Эталонный спектр (эталонная таблица, таблица Vega)
		///  2. Сопроводительный спектр (пользовательский спектр)
		///  3. Сопроводительный спектр (после применения ИЧ)
		///  4. ИЧ (бывшие спектры ответа)
		/// </summary>
		/// <param name="source_data"></param>
		/// <param name="reference_spectrum"></param>
		/// <param name="process_parameters"></param>
		/// <param name="process_results"></param>
		/// <returns></returns>
		public static bool ComputeSingle(
			IResponseEditorSourceData source_data,
			RallazoImageProcess reference_spectrum,
			int order,
			int reference_order,
			ResponseCalculatorParameters process_parameters,
			out ResponseEditorProcessResults process_results)
		{
			// Инициализация класса с данными для возвращения вызывающей функции
			process_results = new ResponseEditorProcessResults();

			// Null inputs fail with an empty results object already assigned, so the out parameter
			// is never null for the caller.
			if (source_data == null ||
				source_data.Spectrum == null ||
				reference_spectrum == null)
			{
				return false;
			}

			// Parameters[-1] holds the shared defaults; a per-order entry is used only when its
			// UseCustomParameters flag is set.
			ResponseCalculatorOrderParameters parameters = process_parameters.Parameters[order];
			if (!parameters.UseCustomParameters)
			{
				// The defaults are duplicated so the width rescaling below never alters the shared
				// entry used by other orders.
				parameters = process_parameters.Parameters[-1].Duplicate();
				// Line width is scaled by reference_order / order, e.g. coefficient 1.0 with
				// reference order 34 and order 40 gives 0.85. An order of zero would divide by
				// zero.
				parameters.BalmerLinesWidthCoefficient = parameters.BalmerLinesWidthCoefficient * reference_order / order;
			}

			// Подготовка к процессу: это нам потребуется в последующем
			// Рассчитаем спектр сдвигаемого источника
			process_results.m_spectrum_source_scaled = reference_spectrum.Scale(source_data.Spectrum);

			// Копии спектров
			process_results.m_spectrum_source_bounded = new RallazoImageProcess(process_results.m_spectrum_source_scaled);
			// Спектр отображения ИЧ
			process_results.m_spectrum_response = new RallazoImageProcess(process_results.m_spectrum_source_scaled);

			// The reference is stored by reference, not copied, so the caller's spectrum is what
			// m_spectrum_reference_scaled shows.
			process_results.m_spectrum_reference_scaled = reference_spectrum;
			process_results.m_spectrum_reference_bounded = new RallazoImageProcess(process_results.m_spectrum_reference_scaled);

			// Проведем обработку
			{
				// Обрезка спектров
				if (parameters.Crop)
				{
					// Определим нужные границы
					double first_pixel_angstrom = Math.Max(
						Math.Max(parameters.CropThresholdLow, process_results.m_spectrum_response.PixelLambdaStart_Angstrom),
						reference_spectrum.PixelLambdaStart_Angstrom);
					// The crop window is the intersection of the user thresholds, the response
					// range and the reference range, so after Bound both spectra cover the same
					// wavelengths before Divide.
					double last_pixel_angstrom = Math.Min(
						Math.Min(parameters.CropThresholdHigh, process_results.m_spectrum_response.PixelLambdaEnd_Angstrom),
						reference_spectrum.GetWaveLengthForPixel(reference_spectrum.Width));

					// Применим обрезку
					process_results.m_spectrum_response.Bound(first_pixel_angstrom, last_pixel_angstrom);
					// The source copy is cropped too, so the displayed source matches the response
					// window; the corrected spectrum below is rebuilt from the uncropped scaled
					// source.
					process_results.m_spectrum_reference_bounded.Bound(first_pixel_angstrom, last_pixel_angstrom);
					process_results.m_spectrum_source_bounded.Bound(first_pixel_angstrom, last_pixel_angstrom);
				}

				// Уберем звездные линии
				if (parameters.RemoveBalmerLines)
				{
					Balmer balmer = new Balmer();
					// A missing line file is not an error; Apply then runs with whatever a fresh
					// Balmer object holds.
					if (File.Exists(process_parameters.BalmerLinesFilename))
					{
						balmer.Load(process_parameters.BalmerLinesFilename);
					}

					// Lines are removed from both numerator and denominator so that stellar
					// features cancel rather than leave spikes in the ratio.
					balmer.Apply(process_results.m_spectrum_response, parameters.BalmerLinesWidthCoefficient);
					balmer.Apply(process_results.m_spectrum_reference_bounded, parameters.BalmerLinesWidthCoefficient);
				}

				// Если эталонный спектр полностью выходит за границы - exit
				if (process_results.m_spectrum_reference_bounded.Width == 0)
				{
					// An empty overlap returns true with no ResponseSpectrum computed; the caller
					// sees success with only the scaled spectra set.
					return true;
				}

				// Если спектр изучаемого объекта полностью выходит за границы - exit
				if (process_results.m_spectrum_response.Width == 0)
				{
					return true;
				}

				// Основной расчет
				if (!process_results.m_spectrum_response.Divide(process_results.m_spectrum_reference_bounded))
				{
					RallazoLogger.LogError(RallazoStrings.Win_IrToolsCompute_Failure, LogLevel.Basic, true);
					return false;
				}

				// Уберем теллурические линии
				if (parameters.RemoveTelluricBands)
				{
					// Telluric bands are removed after the division, because they belong to the
					// observed spectrum's atmosphere, not to the reference.
					process_results.m_spectrum_response = process_parameters.TelluricRangesDef.Apply(process_results.m_spectrum_response);
				}

				// Уберем шумы
				if (parameters.FilterSize > 1)
				{
					// FilterSize is a double; values of 1 or less skip the median filter, and the
					// unfiltered response is then shared with ResponseSpectrum.
					process_results.ResponseSpectrum = process_results.m_spectrum_response.Filter_Median(parameters.FilterSize);
				}
				else
				{
					process_results.ResponseSpectrum = process_results.m_spectrum_response;
				}

				// Сгладим ИЧ
				if (parameters.SmoothCoefficient > 1 && process_results.ResponseSpectrum.Width > 0)
				{
					// The slider value is logarithmic (see ExponentialScaleConverter), so the
					// spline receives e^SmoothCoefficient, e.g. 3.5 gives about 33.1.
					process_results.ResponseSpectrum = process_results.ResponseSpectrum.Smooth_Spline(Math.Exp(parameters.SmoothCoefficient));
				}

				// Скоррентируем спектр той же ИЧ
				process_results.m_spectrum_source_corrected = new RallazoImageProcess(process_results.m_spectrum_source_scaled);
				// The result of the whole calculation is the success of applying the curve to a
				// fresh copy of the full scaled source.
				return ProcessStep_IR.ApplyIR(
					process_results.m_spectrum_source_corrected,
					process_results.ResponseSpectrum);
			}
		}

		/// <summary>
		/// Расчет скаляра приведения спектра target к масштабу эталонного спектра.
		/// Сам спектр уже не важен. Важнее соотнести линию 6563 в одном спектре с таковой в другом. И не важно, какой спектр двигается.
		/// Если мы просто двигаем спектр Vega в спектр эталона, то именно от эталонного спектра нельзя "отмахнуться",
		/// поэтому от спектров Tagliantini вообще никогда нельзя будет отказаться.
		/// Поэтому мы двигаем сам source-спектр к эталонному, таким образом, чтобы имелась возможность выбора спектра Vega или Tagliantini.
		/// 
		/// Важно: Что представляет из себя данный скаляр?
		///  a) Коэффициент масштаба по длинам волн
		///  б) Коэффициент сдвига по длинам волн
		///  в) Функция, по которой можно осуществить корректировку одной целевой длины волны
		/// </summary>
		/// <param name="reference_spectrum"></param>
		/// <param name="spectrum"></param>
		/// <param name="scaled_spectrum"></param>
		/// <returns></returns>
		public static bool Scale(RallazoImageProcess reference_spectrum, RallazoImageProcess spectrum, out RallazoImageProcess scaled_spectrum)
		{
			// Always reports success; any failure has to surface from Scale itself.
			scaled_spectrum = reference_spectrum.Scale(spectrum);
			return true;
		}

		/// <summary>
		/// Ищет длину волны value в таблице results lambda и возвращает значение y в даннои точке
		/// </summary>
		/// <param name="lambda"></param>
		/// <param name="privilegied_order"></param>
		/// <param name="results"></param>
		/// <param name="initial_value"></param>
		/// <returns></returns>
		private static double FindY(double lambda, int privilegied_order, ResponseEditorTargetData results, double initial_value)
		{
			double res = initial_value;
			// Only a NaN initial value triggers a lookup; a known range endpoint is returned
			// unchanged.
			if (double.IsNaN(res) && results.FindOrder(lambda, out int order, privilegied_order))
			{
				if (results.Get(order, out ResponseEditorProcessResults data))
				{
					// The missing endpoint is read from the response of whichever order covers
					// that wavelength, preferring the current order.
					res = data.m_spectrum_response.GetValueForWaveLength(lambda, 5);
				}
			}
			return res;
		}

		/// <summary>
		/// Включает линии из ranges в ослабление для одного или для всех порядков
		/// </summary>
		public static bool RemoveBandsOnResponse(
			int order, // Если -1, применяется для всех порядков
			ResponseEditorTargetData results,
			ResponseCalculatorParameters parameters,
			SpectralRanges ranges)
		{
			foreach (SpectralRange range in ranges.RANGES)
			{
				// Orders are located by the range ends, so only orders whose scaled source
				// strictly contains X1 or X2 are walked; the loop runs nothing if either search
				// gives -1 for a bound.
				results.FindLastOrder(range.X1, out int last_order);
				results.FindFirstOrder(range.X2, out int first_order);
				for (int i = first_order; i <= last_order; i++)
				{
					if (order == -1 || order == i)
					{
						if (results.Get(i, out ResponseEditorProcessResults data))
						{
							int left_pixel = data.m_spectrum_response.GetPixelIndexForLambda(range.X1);
							// Pixel indices are clamped into the data so a range partly outside
							// this order still edits its edge pixels.
							int left_index = Math.Min(Math.Max(0, left_pixel), data.m_spectrum_response.DATA.Length - 1);
							int right_pixel = data.m_spectrum_response.GetPixelIndexForLambda(range.X2);
							int right_index = Math.Min(Math.Max(0, right_pixel), data.m_spectrum_response.DATA.Length - 1);

							// Для правильного расчета выравнивания нам необходимо определить неизвеснтные Y значения
							double y1 = FindY(range.X1, i, results, range.Y1);
							double y2 = FindY(range.X2, i, results, range.Y2);

							RallazoLinearFunction linear_func = null;
							if (!double.IsNaN(y1) && !double.IsNaN(y2))
							{
								linear_func = new MilaVio.Common.Tools.RallazoLinearFunction(range.X1, range.X2, y1, y2);
							}
							// With an unknown left value the response is cut at X2, with an
							// unknown right value it is cut at X1; only with both values is the
							// band bridged by a straight line.
							if (double.IsNaN(y1))
							{
								data.m_spectrum_response.CutTo(range.X2);
							}
							else if (double.IsNaN(y2))
							{
								data.m_spectrum_response.CutFrom(range.X1);
							}
							else
							{
								for (int j = left_index; j <= right_index && j < data.m_spectrum_response.DATA.Length; j++)
								{
									double this_lambda = data.m_spectrum_response.GetWaveLengthForPixel(j);
									data.m_spectrum_response.DATA[j] = linear_func.Get(this_lambda);
								}
							}
						}
					}
				}
			}
			return true;
		}
	}
}
