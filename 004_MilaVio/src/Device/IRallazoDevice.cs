/*
 * Common contract for every device: identity strings, connection state, connect, reconnect and
 * disconnect. Work is done with a parameter set, either through Run, which returns the results, or
 * through StartRun, paired with the OnRunEnded event, Stop and Rest. Settings are stored either in
 * a file chosen by device number or in an XmlNode the caller has already opened.
 */
using System.Xml;
using System.Windows;

namespace MilaVio.Device
{
	public interface IRallazoDevice
	{
		ERallazoDeviceType DeviceType { get; set; }
		string Vendor { get; set; }
		string Model { get; set; }
		string SerialNumber { get; set; }
		string DeviceImageSourceName { get; set; }
		bool Connected { get; set; }

		bool Connect( DetectedDeviceItem p_inDeviceId, bool show_connexion_dialog = false );
		bool Reconnect( );
		void Disconnect( );

		IDeviceResults Run( IDeviceParams p_params );

		event DeviceRunEventHandler OnRunEnded;
		bool StartRun( IDeviceParams p_params );
		void Stop( );
		void Rest( );

		// Fonctions d'entrée/sortie des réglages du matériel

		string GetFilename( int device_num );
		bool SaveXml( int device_num );
		bool LoadXml( int device_num );

		// méthode passive, se base sur un XmlNode deja ouvert/fermé
		bool WriteXml( XmlNode p_nodeDevice );
		bool ReadXml( XmlNode p_nodeDevice );
	}
}
