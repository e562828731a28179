/*
 * Settings panel for device parameters, fed through SetSource and SetTarget, that raises
 * OnParamChanged with the parameters when a value changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace MilaVio.Device
{
	public interface IUserControl_DeviceParams
	{
		event EventHandler<IDeviceParams> OnParamChanged;

		void SetSource( IDeviceParams param, bool isSequenceDefine = false );
		void SetTarget( IDeviceParams param );
		bool DisplayDeviceName { get; set; }
		bool DisplayDefineCheckBox { get; set; }
		bool PreviewMode { set; }

	}
}
