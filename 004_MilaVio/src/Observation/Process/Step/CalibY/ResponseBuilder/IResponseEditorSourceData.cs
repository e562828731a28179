/*
 * Source side of the response editor: a spectrum with its low and high bounds and a name, a
 * scaling step, and saving a response, which returns the file name through an out parameter.
 * Updated signals source changes.
 */
using System;
using System.Windows.Controls;
using MilaVio.Img;

namespace MilaVio.Observation.Process.Step.CalibY.ResponseBuilder
{
	public interface IResponseEditorSourceData
	{
		event EventHandler Updated;
		RallazoImageProcess Spectrum {get;}
		double LowBound {get;}
		double HighBound {get;}
		string Name {get;}
		RallazoImageProcess ScaleSpectrum( RallazoImageProcess spectrum );
		bool SaveResponse( RallazoImageProcess response, out string filename);
		UserControl GetUserControl();
	}
}
