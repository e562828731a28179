/*
 * Holds the settings for one response calculation: crop limits, Balmer line removal with its width
 * factor, telluric band removal, median filter size and spline smoothing. Duplicate makes an
 * independent copy, and Write and Load move part of these settings to and from attributes of one
 * XML node.
 */
using MilaVio.Common.Tools;
using System.Xml;

namespace MilaVio.Observation.Process.Step.CalibY.ResponseBuilder
{
	/// <summary>
	/// Параметры расчета ИЧ: общие параметры и для каждого порядка
	/// </summary>
	public class ResponseCalculatorOrderParameters
	{
		/// <summary>
		/// Делать копию нужно для создания параметров, отдельных для одного порядка
		/// </summary>
		/// <returns></returns>
		public ResponseCalculatorOrderParameters Duplicate()
		{
			// All nine fields are copied, so ComputeSingle can rescale BalmerLinesWidthCoefficient
			// on the copy of the shared entry under key -1 without changing that entry.
			return new ResponseCalculatorOrderParameters()
			{
				UseCustomParameters = UseCustomParameters,
				Crop = Crop,
				CropThresholdLow = CropThresholdLow,
				CropThresholdHigh = CropThresholdHigh,
				RemoveBalmerLines = RemoveBalmerLines,
				BalmerLinesWidthCoefficient = BalmerLinesWidthCoefficient,
				RemoveTelluricBands = RemoveTelluricBands,
				SmoothCoefficient = SmoothCoefficient,
				FilterSize = FilterSize,
			};
		}

		public bool Write(XmlNode node)
		{
			// Five settings are written; Crop, the two crop thresholds and UseCustomParameters are
			// not. The attribute names here, such as BalmerLineWidthCoefficient, must match those
			// read in Load.
			RallazoXmlTools.SetAttribute(node, "RemoveBalmerLines", RemoveBalmerLines, true);
			RallazoXmlTools.SetAttribute(node, "BalmerLineWidthCoefficient", BalmerLinesWidthCoefficient, true);
			RallazoXmlTools.SetAttribute(node, "RemoveTelluricLines", RemoveTelluricBands, true);
			RallazoXmlTools.SetAttribute(node, "FilterSize", FilterSize, true);
			RallazoXmlTools.SetAttribute(node, "SmoothCoefficient", SmoothCoefficient, true);
			return true;
		}

		public bool Load(XmlNode node)
		{
			bool ret = true;
			// Each attribute is tried even after an earlier one fails, and any single failure
			// makes Load return false.
			if (!RallazoXmlTools.ReadAttribute(node, "RemoveBalmerLines", out RemoveBalmerLines)) ret = false;
			if (!RallazoXmlTools.ReadAttribute(node, "BalmerLineWidthCoefficient", out BalmerLinesWidthCoefficient)) ret = false;
			if (!RallazoXmlTools.ReadAttribute(node, "RemoveTelluricLines", out RemoveTelluricBands)) ret = false;
			if (!RallazoXmlTools.ReadAttribute(node, "FilterSize", out FilterSize)) ret = false;
			if (!RallazoXmlTools.ReadAttribute(node, "SmoothCoefficient", out SmoothCoefficient)) ret = false;
			return ret;
		}

		public bool UseCustomParameters;
		public bool Crop = true;
		public double CropThresholdLow;
		public double CropThresholdHigh;
		public bool RemoveBalmerLines = true;
		public double BalmerLinesWidthCoefficient = 1;
		public bool RemoveTelluricBands;
		/// <summary>
		/// Used as an exponent: ComputeSingle smooths with Math.Exp(3.5), about 33.1, and skips
		/// smoothing when this is 1 or less.
		/// </summary>
		public double SmoothCoefficient = 3.5;
		/// <summary>
		/// ComputeSingle runs the median filter only when this is greater than 1.
		/// </summary>
		public double FilterSize = 10;
	}
}
