/*
 * Outcome of a device run: success flag, free text, start and end times, a Duration method and a
 * copy method.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace MilaVio.Device
{
	public interface IDeviceResults
	{
		string Information { get; set; }
		bool Succeeded { get; set; }
		DateTime dtStarted { get; set; }
		DateTime dtEnded { get; set; }
		TimeSpan Duration( );
		IDeviceResults Duplicate( );
	}
}
