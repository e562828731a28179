/*
 * Finds the vertical positions of orders on a flat image, then traces one order across the columns
 * and fits a curve to it. DetectOrdersVerticalPosition sums a narrow band of central columns into
 * a vertical profile. It removes the continuum and lets CalibX_auto pick the peaks, which it
 * returns in reverse order as points on the centre column. TrackOrder takes one of those points
 * and walks outward one column at a time to the right and to the left. For each column,
 * TrackNextOrderColumn calls TrackNext to find the row centroid near the previous row, while a
 * MaxAduTrack and an OrderBoundariesManager shared by both directions decide when each side stops.
 * The collected points are then fitted with a weighted degree-5 polynomial.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FITS;
using MilaVio.Algorithms.AutomaticCalibration.Parameters;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Common.Tools.Isis;
using MilaVio.Common.Units;
using MilaVio.Img;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Results;
using MilaVio.Observation.Process.Status;
using MilaVio.Observation.Process.Step.CalibX;
using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Process.Step.OrdersDetection
{
	internal class ProcessStep_OrdersDetection
	{
		#region static public methods
		/// <summary>
		/// Compute an auto-calibration step from the flat image (detection of the average 
		/// line position on the Y axis).
		/// </summary>
		public static bool DetectOrdersVerticalPosition(RallazoImageProcess image, LinesDetectionParameters parameters, RallazoLogger tracer, bool save_control_image,
			string observationName, bool is_step_file, ProcessStatusMgr statusManager,
			out PointD[] ordersPosition)
		{
			// This flag is never cleared, so the method returns true even when no order is found.
			// That outcome shows up only in the status manager and the log.
			bool ok = true;
			tracer.Info(ERallazoProcessStep.ordersDetection, String.Format(RallazoStrings.ProcessStep_Start, new RallazoProcessStepId(ERallazoProcessStep.ordersDetection).Name()), LogLevel.Expert, true);

			// Half-width of the summed band around the centre column. For example, an image 1000
			// pixels wide gives Left 485 and Right 515.
			int setting_lineDetectionWideCount = 15;
			// Top and Bottom span the whole image height, so the profile has one sample per image
			// row.
			RallazoAreaInt vertical_section = new RallazoAreaInt()
			{
				Top = image.Height,
				Bottom = 0,
				Left = image.Width / 2 - setting_lineDetectionWideCount,
				Right = image.Width / 2 + setting_lineDetectionWideCount,
			};

			double[] values = image.GetSubPixel(vertical_section);
			double[] spectrum = new double[vertical_section.Height]; // line on the vertical axis

			// add all the vertical rows
			for (int i = 0; i < spectrum.Length; i++)
				spectrum[i] = 0;
			// The sub-image is row-major with vertical_section.Width values per row, so summing
			// over x collapses each row into one profile value.
			for (int x = 0; x < vertical_section.Width; x++)
			{
				for (int y = 0; y < vertical_section.Height; y++)
				{
					// For example, with a band 30 columns wide, row 2 and column 5 map to index
					// 65.
					int index = y * vertical_section.Width + x;
					spectrum[y] += values[index]; // spectrum size = Height
				}
			}

			// create an image for debug
			RallazoImageProcess spectrumImageToSave = null;
			// The control image is a copy of the input reshaped to a single row holding the
			// profile.
			if (save_control_image)
			{
				spectrumImageToSave = new RallazoImageProcess(image);
				spectrumImageToSave.Height = 1;
				spectrumImageToSave.Width = spectrum.Length;
				spectrumImageToSave.DATA = spectrum;
			}

			// calibration
			int half_width = parameters.SectionWidth_pixel;
			double background_rate = parameters.BackgroundRate;

			double[] continuum;
			// The continuum is estimated with SectionWidth_pixel and BackgroundRate. Peaks are
			// then searched on the profile minus this continuum.
			CalibX_auto.ComputeContinuum(out continuum, spectrum, half_width, background_rate);
			double[] subtracted_spectrum = spectrum.Clone() as double[];
			CalibX_auto.RemoveContinuum(ref subtracted_spectrum, continuum);

			double lines_threshold;
			CalibX_auto.ComputeSpectrumSigma(subtracted_spectrum, 10, subtracted_spectrum.Length - 10, background_rate, out lines_threshold);

			lines_threshold *= parameters.ThresholdSigmaCoef;

			// The minimum peak width in pixels is scaled from the image height by the parameters.
			int minimum_pixelCount = parameters.GetMinPixelCount(image.Height);

			double[] lines_position;

			CalibX_auto.Detection_Raies(
				out lines_position,
				out lines_threshold,
				subtracted_spectrum,
				parameters.ThresholdSigmaCoef,
				background_rate,
				minimum_pixelCount);

			// The threshold stored in the FITS key and logged below is the one returned by
			// Detection_Raies.
			if (save_control_image)
			{
				spectrumImageToSave.DATA = subtracted_spectrum;
				spectrumImageToSave.m_header.SetKey(new FitsKey("THRESHOR", lines_threshold, ""));
				string filename = RallazoProcessStepId.GetFileInfo(ERallazoProcessStep.ordersDetection,
					observationName, BasketId.Flat1,
					-1,
					is_step_file,
					-1).FullName;
				spectrumImageToSave.Save(filename, true, false);
			}
			tracer.Info(ERallazoProcessStep.ordersDetection, $"{RallazoStrings.UcCalibXeShelParam_LinesThreshold}: {lines_threshold}", LogLevel.Expert, true);

			// Positions are written in reverse order: lines_position[0] lands in the last slot.
			// For example, [120, 340, 560] becomes Y values [560, 340, 120], all on the band's
			// centre column.
			ordersPosition = new PointD[lines_position.Length];
			for (int i=0; i< lines_position.Length; i++)
			{
				ordersPosition[lines_position.Length - i -1] = new PointD(vertical_section.GetCenter_X(), lines_position[i]);
			}
			// An empty result is reported as Error, and any found order counts as Ok.
			ERallazoStatus status = (ordersPosition.Length == 0) ? ERallazoStatus.Error : ERallazoStatus.Ok;
			// The status manager is optional, and a null one just skips the status update.
			if (statusManager != null)
			{
				statusManager.Update(ERallazoProcessStep.ordersDetection, new BasketId(), 0,
					status, DateTime.Now, false);
			}

			if (ordersPosition.Length == 0)
			{
				tracer.Error(ERallazoProcessStep.ordersDetection, String.Format(RallazoStrings.ProcessStepCompute_Ko,
					RallazoEnum<ERallazoProcessStep>.GetEnumName(ERallazoProcessStep.ordersDetection),
					""), false);
			}
			else
			{
				tracer.Info(ERallazoProcessStep.ordersDetection, String.Format(RallazoStrings.ProcessStepCompute_Ok,
					RallazoEnum<ERallazoProcessStep>.GetEnumName(ERallazoProcessStep.ordersDetection)), LogLevel.Expert, true);
			}
			return ok;
		}

		/// <summary>
		/// Indicate a sens and a boundary area
		/// </summary>
		public static bool TrackOrder(RallazoImageAcq image, int binning,
			PointD[] positions, int index,
			int wide_y, double boundsCoeficient, int nextColumnMaxYOffset,
			out ProcessStepResults_OrderDetection order)
		{
			// in pixel (not binned) image
			PointD yCdg = positions[index];

			// still in the binned image
			order = new ProcessStepResults_OrderDetection(yCdg);

			// ADU tracker
			MaxAduTrack maxAduTracker = new MaxAduTrack(image.GetAtUnsafe((int)yCdg.X, (int)yCdg.Y),
				(int)yCdg.X, (int)yCdg.Y);

			// boundaries
			OrderBoundariesManager boundaries = new OrderBoundariesManager(positions, index, boundsCoeficient);

			// left or right scan
			bool rightReach = false;
			bool leftReach = false;
			// Each pass of the loop widens both sides by one column, so the left and right scans
			// advance in lockstep until both have stopped.
			int XOffsetFromVerticalAxe = 0;

			// Contains above and below position.
			// in binned image
			order.OrderPoints = new List<OrderPoint>();
			// Each side starts from the detected row and then follows its own most recent tracked
			// row.
			int positionAbove = (int)yCdg.Y;
			int positionBelow = (int)yCdg.Y;
			order.MinX = (int)yCdg.X;
			order.MaxX = (int)yCdg.X;

			OrderPoint nextPoint;
			bool reachBound;

			// When a column yields no point, that side neither stops nor moves its reference row.
			// It just tries the next column, so gaps are tolerated, and the loop still ends at the
			// image edges.
			while (!leftReach || !rightReach)
			{
				XOffsetFromVerticalAxe++;
				if (!rightReach)
				{
					// right scan: (can be searched using a derivate calculation)
					int nextColumnToTrack = (int)yCdg.X + XOffsetFromVerticalAxe;
					if (nextColumnToTrack >= image.Width)
					{ rightReach = true; }
					else
					{
						if (TrackNextOrderColumn(image,
							nextColumnToTrack, positionBelow, wide_y,
							maxAduTracker, boundaries, nextColumnMaxYOffset,
							out nextPoint,
							out reachBound))
						{
							if (reachBound)
							{
								rightReach = true;
							}
							else
							{
								// Only X is scaled to unbinned pixels; Y stays in binned rows. For
								// example, column 400 with binning 2 is stored as X 800.
								nextPoint.X *= binning;
								positionBelow = (int)nextPoint.Y;
								order.OrderPoints.Add(nextPoint);
								order.MaxX = (int)nextPoint.X;
							}
						}
					}
				}
				if (!leftReach)
				{
					// left scan: (can be searched using a derivate calculation)
					int nextColumnToTrack = (int)yCdg.X - XOffsetFromVerticalAxe;
					// Going left, the column index falls below zero at the image edge. That check,
					// or a bound from the manager, ends this side.
					if (nextColumnToTrack < 0 || nextColumnToTrack >= image.Width)
					{ leftReach = true; }
					else
					{
						if (TrackNextOrderColumn(image,
							nextColumnToTrack, positionAbove, wide_y,
							maxAduTracker, boundaries, nextColumnMaxYOffset,
							out nextPoint,
							out reachBound))
						{
							if (reachBound)
							{
								leftReach = true;
							}
							else
							{
								nextPoint.X *= binning;
								positionAbove = (int)nextPoint.Y;
								order.OrderPoints.Add(nextPoint);
								order.MinX = (int)nextPoint.X;
							}
						}
					}
				}
			}

			// store original position (before track) in pixel
			order.VerticalPosition_X *= binning;

			// polynomial fit
			MathLib math = new MathLib();
			// Degree 5 gives six coefficients, which are zeroed before the fit writes them.
			int polynomial_degree = 5;
			order.Polynomial = new double[polynomial_degree + 1];
			for (int i = 0; i < order.Polynomial.Length; i++)
				order.Polynomial[i] = 0;

			double[] X_vals = new double[order.OrderPoints.Count];
			double[] Y_vals = new double[order.OrderPoints.Count];
			double[] Weight = new double[order.OrderPoints.Count];
			for (int i = 0; i < order.OrderPoints.Count; i++)
			{
				X_vals[i] = order.OrderPoints[i].X;
				Y_vals[i] = order.OrderPoints[i].Y;
				// Every weight is 1 here, because TrackNext always creates points with W = 1.
				Weight[i] = order.OrderPoints[i].W;
			}

			double rms = 0;
			// If the fit fails, the error is logged and false is returned. The order out parameter
			// is still assigned and holds the tracked points.
			if (!math.fitPoly(X_vals.Length,
				polynomial_degree,
				X_vals, Y_vals, Weight,
				order.Polynomial, ref rms))
			{
				RallazoLogger.LogError(String.Format(RallazoStrings.TrackOrder_PolynomialAdjustmentError, yCdg));
				return false;
			}

			order.RMS = rms;

			return true;
		}

		/// <summary>
		/// Returns false when no centroid is accepted or an exception is caught. Returns true with
		/// boundReach set when the boundary manager stops this side.
		/// </summary>
		private static bool TrackNextOrderColumn(RallazoImageAcq image,
			int columnToTrack, int previousPosY, int wideY,
			MaxAduTrack maxAduTracker, OrderBoundariesManager boundariesMgr, int nextColumnMaxYOffset,
			out OrderPoint orderPoint, out bool boundReach)
		{
			// The out parameters are preset so that they are assigned even on the exception path.
			orderPoint = new OrderPoint();
			boundReach = false;
			try
			{
				if (!TrackNext(image, columnToTrack, previousPosY, wideY, nextColumnMaxYOffset, out orderPoint))
				{
					return false;
				}

				// Until the ADU tracker reports Found, each point is fed to it and bounds are not
				// checked. After that, every point is checked against the boundaries instead.
				if (!maxAduTracker.Found)
				{
					maxAduTracker.Track(orderPoint);
				}
				else
				{
					if (boundariesMgr.CheckBound(orderPoint, image))
					{ boundReach = true; }
				}
				return true;
			}
			catch(Exception e)
			{
				RallazoLogger.LogError(String.Format(RallazoStrings.TrackingOrderNextColumnError, e.Message));
			}
			return false;
		}

		/// <summary>
		/// Track the center of gravity found at x, around reference y position, within wide range.
		/// </summary>
		private static bool TrackNext(RallazoImageAcq image, int x, int y, int wide,
			int nextColumnMaxYOffset,
			out OrderPoint foundPoint)
		{
			foundPoint = new OrderPoint();
			double c;
			// The centroid is searched from y - wide/2 to y + wide/2 using integer division. For
			// example, y = 200 and wide = 15 give rows 193 to 207.
			if (!IsisEshel.calc_cdg_y2(
				image.DATA, image.Width, image.Height,
				x, y - wide / 2, y + wide / 2,
				out c))
			{ return false; }

			// The centroid is truncated before the check. For example, c = 205.8 and y = 200 give
			// an offset of 5, which is rejected when nextColumnMaxYOffset is 4.
			if (Math.Abs((int)c - y) > nextColumnMaxYOffset)
			{ return false;  }

			// The ADU is read at the truncated centroid row, not at an interpolated position.
			int adu = image.GetAtUnsafe(x, (int)c);
			foundPoint = new OrderPoint(x, c, 1, adu);
			return true;
		}
		#endregion
	}
}
