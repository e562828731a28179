/*
 * Maps each spectrum kind to four brushes, picked by whether the order is odd or even and by a
 * generic or specific flag. The shared Default instance is filled by Reset at construction. An
 * instance built without init stays empty until Reset is called.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace MilaVio.Observation.Process.Step.CalibY.ResponseBuilder
{
	/// <summary>
	/// Параметры отображения спектров в зависимости от их типов
	/// </summary>
	internal class ResponseEditorColors
	{
		public static ResponseEditorColors Default = new ResponseEditorColors(true);

		public ResponseEditorColors(bool init = false)
		{
			if (init)
			{
				Reset();
			}
		}

		public void Reset()
		{
			// Clearing first lets Reset run again, since Dictionary.Add throws on a key that is
			// already present.
			Colors.Clear();
			Add(ESpectrumId.Source, C(50, 150, 225), C(225, 150, 50), C(50, 200, 150), C(125, 175, 50));
			Add(ESpectrumId.Response, C(175, 175, 250), C(250, 175, 175), C(175, 250, 150), C(150, 215, 125));
			Add(ESpectrumId.source_result, C(150, 50, 225), C(225, 50, 150), C(150, 200, 50), C(125, 175, 150));
			Add(ESpectrumId.Response_smooth, C(0, 0, 225), C(225, 0, 0), C(115, 115, 0), C(60, 80, 100));
		}

		public static Brush C(byte A, byte R, byte G, byte B)
		{
			return new SolidColorBrush(System.Windows.Media.Color.FromArgb(A, R, G, B));
		}
		public static Brush C(byte R, byte G, byte B)
		{
			// The three-byte overload makes the colour fully opaque, with alpha 255.
			return C(255, R, G, B);
		}

		public void Add(
			ESpectrumId id,
			Brush generic_odd,
			Brush generic_even,
			Brush specific_odd,
			Brush specific_even)
		{
			Colors.Add(id, new SpectrumColors()
			{
				GenericOddBrush = generic_odd,
				GenericEvenBrush = generic_even,
				SpecificOddBrush = specific_odd,
				SpecificEvenBrush = specific_even,
			});
		}

		public Brush Get(ESpectrumId id, bool odd, bool specific)
		{
			if (Colors.ContainsKey(id))
			{
				return Colors[id].GetBrush(odd, specific);
			}
			// Any kind that was never added is drawn black, and so is every kind in an empty
			// instance.
			return Brushes.Black;
		}

		private class SpectrumColors
		{
			public Brush GenericOddBrush;
			public Brush GenericEvenBrush;
			public Brush SpecificOddBrush;
			public Brush SpecificEvenBrush;

			/// <summary>
			/// For example, odd true and specific false returns GenericOddBrush.
			/// </summary>
			public Brush GetBrush(bool odd, bool specific)
			{
				if (odd)
				{
					if (specific)
					{
						return SpecificOddBrush;
					}
					else
					{
						return GenericOddBrush;
					}
				}
				else
				{
					if (specific)
					{
						return SpecificEvenBrush;
					}
					else
					{
						return GenericEvenBrush;
					}
				}
			}
		}

		private Dictionary<ESpectrumId, SpectrumColors> Colors = new Dictionary<ESpectrumId, SpectrumColors>();
	}
}
