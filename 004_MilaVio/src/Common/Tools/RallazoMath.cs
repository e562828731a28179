using System;
using System.Linq;

namespace MilaVio.Common.Tools
{
	/// <summary>
	/// Math tool
	/// </summary>
	class RallazoMath
	{
		/// <summary>
		/// Compute sum of quadratic error from computed polynom to values
		/// </summary>
		public static double RMS(double[] coefficients, double[] initial_values, double[] reference_values, int degree)
		{
			// Coefficients are in ascending order of power and need degree + 1 entries.
			// reference_values must be at least as long as initial_values.
			int count = initial_values.Length;
			double sum = 0.0;
			double diff;

			for (int i = 0; i < count; i++)
			{
				// Polynom value
				double computed_value = coefficients[0];
				for (int d = 1; d <= degree; d++)
				{
					computed_value += coefficients[d] * Math.Pow(initial_values[i], d);
				}
				diff = computed_value - reference_values[i];
				sum += diff * diff;
			}

			// The sum is divided by the degrees of freedom, count - (degree + 1), when there are
			// enough points, and otherwise by the count. Example: 5 points with degree 1 divide by
			// 3. A count of 0 gives NaN.
			double coefficient_count = degree + 1;
			if (count <= coefficient_count)
			{
				sum = Math.Sqrt(sum / count);
			}
			else
			{
				sum = Math.Sqrt(sum / (count - coefficient_count));
			}

			return sum;
		}
	}
}
