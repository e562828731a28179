using System;
using System.Xml;
using System.Windows;
using System.Windows.Controls;

namespace MilaVio.Device
{
	/// <summary>
	/// Contract for a device's settings; each implementation reports its device through DEVICE_ID
	/// and must round-trip through WriteXml and ReadXml.
	/// </summary>
	public interface IDeviceParams
	{
		DeviceIdentifier DEVICE_ID { get; }
		IDeviceParams CreateInstance( );
		// use in multi params environment, filed the empty fields of params with the same filed of the reference param
		bool FillUndefined( IDeviceParams dpRef );
		// check if undefined params
		bool HasUndefinedParams { get; }
		// check if undefined params, use a src params to fill it.
		void MergeUndefinedParams( IDeviceParams dpSrc );
		// set the params to the same values of the src
		bool SetParamsValues( IDeviceParams dpSrc );
		// returns a duplication of the params
		IDeviceParams Duplicate( );
		// returns a summary of params
		string Summary( );

		/// <summary>
		/// The estimate depends on previewMode, so a preview run and a full run of the same params
		/// may report different durations.
		/// </summary>
		TimeSpan GetDurationEstimation( bool previewMode );

		// Xml read/write
		bool WriteXml( XmlElement p_rootNode );
		bool ReadXml( XmlElement p_rootNode );
	}
}
