/*
 * Keeps the calculation results of each spectral order, keyed by order number, and finds which
 * orders cover a wavelength. Set adds or replaces one order's results, and Get and GetMinMax read
 * them. The Find methods test the wavelength range of each stored order's scaled source spectrum.
 */
using System.Collections.Generic;

namespace MilaVio.Observation.Process.Step.CalibY.ResponseBuilder
{
	/// <summary>
	/// Контейнер отображаемых данных: для одного порядка или мультипорядковый спектр
	/// </summary>
	internal class ResponseEditorTargetData
	{
		public EResponseEditorTargetType TargetType { get; set; }

		public string name { get; }

		public void Init(IResponseEditorSourceData source)
		{
		}

		/// <summary>
		/// Заполнение/перезаполнение
		/// </summary>
		/// <param name="order"></param>
		/// <param name="results"></param>
		public void Set(int order, ResponseEditorProcessResults results)
		{
			// Because Set adds or replaces, recalculating an order overwrites its earlier results.
			if (!ProcessData.ContainsKey(order))
			{
				ProcessData.Add(order, results);
			}
			else
			{
				ProcessData[order] = results;
			}
		}

		public bool Get(int order, out ResponseEditorProcessResults results)
		{
			results = null;
			if (!ProcessData.ContainsKey(order)) return false;
			results = ProcessData[order];
			return true;
		}

		public bool GetMinMax(int order, out double min, out double max)
		{
			if (!ProcessData.ContainsKey(order))
			{
				// A missing order gives a min and max of 1 and returns false.
				min = max = 1;
				return false;
			}
			ProcessData[order].GetMinMax(out min, out max);
			return true;
		}

		public bool FindFirstOrder(double lambda, out int order)
		{
			// First and last follow the dictionary's enumeration order, not the numeric order of
			// the keys. RemoveBandsOnResponse uses these results as its loop bounds.
			foreach (int o in ProcessData.Keys)
			{
				// Both bounds are strict, so a wavelength exactly at the start or end of an
				// order's range does not match that order.
				if (ProcessData[o].m_spectrum_source_scaled.PixelLambdaStart_Angstrom < lambda &&
					ProcessData[o].m_spectrum_source_scaled.PixelLambdaEnd_Angstrom > lambda)
				{
					order = o;
					return true;
				}
			}
			order = -1;
			return false;
		}

		public bool FindLastOrder(double lambda, out int order)
		{
			order = -1;
			foreach (int o in ProcessData.Keys)
			{
				if (ProcessData[o].m_spectrum_source_scaled.PixelLambdaStart_Angstrom < lambda &&
					ProcessData[o].m_spectrum_source_scaled.PixelLambdaEnd_Angstrom > lambda)
				{
					order = o;
				}
			}
			return (order != -1);
		}

		public bool FindOrder(
			double lambda,
			out int order,
			int privilegied_order = -1)
		{
			order = -1;
			foreach (int o in ProcessData.Keys)
			{
				if (ProcessData[o].m_spectrum_source_scaled.PixelLambdaStart_Angstrom < lambda &&
					ProcessData[o].m_spectrum_source_scaled.PixelLambdaEnd_Angstrom > lambda)
				{
					// The first covering order is kept unless the favoured one also covers lambda.
					// With order 5 at 4000–4500 Å and order 6 at 4400–4900 Å, 4450 gives 6 when 6
					// is favoured.
					if (order == -1)
					{
						order = o;
					}
					if (o == privilegied_order)
					{
						order = o;
						return true;
					}
				}
			}
			return (order != -1);
		}

		public bool Save(Img.RallazoImageProcess response, ref string filename) { return false; }

		public Dictionary<int, ResponseEditorProcessResults> ProcessData = new Dictionary<int, ResponseEditorProcessResults>();
	}
}
