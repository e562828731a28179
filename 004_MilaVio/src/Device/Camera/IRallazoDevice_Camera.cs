/*
 * Camera contract that extends the general device interface with sensor geometry, binning,
 * cropping, temperatures and cooler control, exposure, guiding and custom properties. The Can* and
 * Has* flags report which optional features the device offers, so callers check them before using
 * the matching members. Exposure time is given in milliseconds, and GetImage hands back the image
 * together with its start time and exposure duration through out parameters.
 */
using System;
using System.Windows;
using MilaVio.Img;
using MilaVio.Img.Crop;
using MilaVio.Common.Units;
using MilaVio.Common.Com;
using MilaVio.Device.Camera.Atik.Base;
using System.Windows.Controls;
using MilaVio.Device;

namespace MilaVio.Device.Camera
{
	internal interface IRallazoDevice_Camera : IRallazoDevice
	{
		event EventHandler DataUpdated;
		/// <summary>
		/// Binning factors accepted on each axis; BinningX and BinningY hold the current choice.
		/// </summary>
		short[ ] BinningCapacityX { get; }
		short[ ] BinningCapacityY { get; }
		short BinningX { get; set; }
		short BinningY { get; set; }
		ushort CCDSizeX { get; }
		ushort CCDSizeY { get; }
		double PixelSizeX { get; }
		double PixelSizeY { get; }
		ushort BitPerPixel { get; }
		bool CanCameraCrop { get; }
		ImageCroppingParameters Crop { get; }
		bool IsCoolerActivated { get; }
		double TemperatureAmbient_deg { get; }
		double TemperatureCCD_deg { get; }
		double CoolerPower { get; }
		// properties from DeviceParams
		bool FlipX { get; set; }
		bool FlipY { get; set; }
		bool CanActivateCooler { get; }
		bool CanGetCoolerPower { get; }
		bool CanSetCoolerPower { get; }
		/// <summary>
		/// Cooling is chosen either by power, in percent, or by temperature, in degrees, and each
		/// mode has its own set point and min/max thresholds.
		/// </summary>
		bool CoolerByPowerSelected { get; set; }
		double CoolerPowerSetPoint_percent { get; set; }
		double CoolerPowerThresholdMin_percent { get; set; }
		double CoolerPowerThresholdMax_percent { get; set; }
		bool CanSetCoolerTemperature { get; }
		bool CoolerByTemperatureSelected { get; set; }
		double CoolerTemperatureSetPoint_deg { get; set; }
		double CoolerTemperature_ThresholdMin_deg { get; set; }
		double CoolerTemperature_ThresholdMax_deg { get; set; }

		bool CanGetCCDTemperature { get; }
		bool CanGetAmbientTemperature { get; }
		bool CanGuide { get; }
		bool CanAbortExposure { get; }
		bool HasCustomProperties { get; }
		// methodes propres à RallazoDevice
		bool ActivateCooler( bool p_inUseTemperature );
		bool DesactivateCooler( );
		RallazoCameraStatus GetCurrentStatus( );
		bool RefreshCoolerStatus( );
		bool Refresh( );
		// Exposure
		bool IsImageReady( );
		bool StartExposure( double p_inExposure_ms );
		void Abort( );
		/// <summary>
		/// Returns false when no image is obtained; the out values carry the image, its start date
		/// and its duration in milliseconds.
		/// </summary>
		bool GetImage( out RallazoImageAcq p_outImage, out DateTime p_outStartDate, out double p_outExposureDuration_ms );
		void Guide( int Direction, int Duration );
		bool EditCustomProperty( );
	}

}
