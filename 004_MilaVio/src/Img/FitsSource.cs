using System.Windows.Controls;
using MilaVio.Common.Bt;
using MilaVio.Common.Strings;
using MilaVio.Common.Cs;
using OxyPlot;
using OxyPlot.Series;
using MilaVio.Diagnostic;

namespace MilaVio.Img
{
	/// <summary>
	/// Names the reader used to open a FITS file.
	/// </summary>
	internal enum FitsSource
	{
		ISIS,
		CSharpFitsIO,
		Rallazo
	}
}
