/*
 * Three FITS source choices, numbered 0 to 2 in declaration order.
 */
using System.Windows.Controls;
using OxyPlot;
using OxyPlot.Series;

namespace MilaVio.Img
{
	internal enum FitsSource
	{
		ISIS,
		CSharpFitsIO,
		Rallazo
	}
}
