/*
 * Wraps an IndiDeviceBase and funnels its five vector-received events into the single
 * DeviceUpdated event, so subscribers receive every incoming vector as an IVectorProperty.
 * Assigning DeviceBase moves the subscriptions from the old base to the new one. The connection
 * switch and the enableBLOB message both go through the same base.
 */
using System;
using DradaBex.IProperties;
using System.Xml.Linq;

namespace DradaBex.Device
{
	public class IndiDevice
	{
		public event EventHandler<IVectorProperty> DeviceUpdated;

		IndiDeviceBase m_device;
		public IndiDeviceBase DeviceBase
		{
			get
			{
				return m_device;
			}
			set
			{
				// Unsubscribing before replacing stops the old base from forwarding into this
				// wrapper. It also means that assigning the same base again leaves exactly one
				// subscription per event, not two.
				if (m_device != null)
				{
					// remove previously subscribed events
					m_device.BLOBVectorReceived -= OnBlobVectorReceived;
					m_device.NumberVectorReceived -= OnNumberVectorReceived;
					m_device.SwitchVectorReceived -= OnSwitchVectorReceived;
					m_device.TextVectorReceived -= OnTextVectorReceived;
					m_device.LightsVectorReceived -= OnLightsVectorReceived;
				}
				m_device = value;
				// subscribe to events
				m_device.BLOBVectorReceived += OnBlobVectorReceived;
				m_device.NumberVectorReceived += OnNumberVectorReceived;
				m_device.SwitchVectorReceived += OnSwitchVectorReceived;
				m_device.TextVectorReceived += OnTextVectorReceived;
				m_device.LightsVectorReceived += OnLightsVectorReceived;
			}
		}

		private void OnBlobVectorReceived(object sender, IBLOBVectorProperty vector)
		{
			// With no subscribers the vector is dropped.
			if (DeviceUpdated != null)
			{
				DeviceUpdated(sender, vector);
			}
		}

		private void OnSwitchVectorReceived(object sender, ISwitchVectorProperty vector)
		{
			if (DeviceUpdated != null)
			{
				DeviceUpdated(sender, vector);
			}
		}

		private void OnNumberVectorReceived(object sender, INumberVectorProperty vector)
		{
			if (DeviceUpdated != null)
			{
				DeviceUpdated(sender, vector);
			}
		}

		private void OnTextVectorReceived(object sender, ITextVectorProperty vector)
		{
			if (DeviceUpdated != null)
			{
				DeviceUpdated(sender, vector);
			}
		}

		private void OnLightsVectorReceived(object sender, ILightsVectorProperty vector)
		{
			if (DeviceUpdated != null)
			{
				DeviceUpdated(sender, vector);
			}
		}

		public bool Connected
		{
			get
			{
				ISwitch sw;
				// A missing connection switch reads as disconnected.
				if (!DeviceBase.GetSwitch("CONNECTION", "CONNECT", out sw)) return false;
				return sw.State;
			}
			set
			{
				DeviceBase.SetSwitch("CONNECTION", "CONNECT", value);
			}

		}

		public void EnableBLOB(bool enable)
		{
			// Builds an element such as <enableBLOB device="name">Also</enableBLOB>. Passing true
			// sends Also, passing false sends Never.
			var elem = new XElement("enableBLOB",
			new XAttribute("device", DeviceBase.Name),
			enable ? "Also" : "Never"
			);
			var data = elem.ToString();
			// The serialized text is handed to the base to send rather than written here.
			DeviceBase.NotifyMessageToSend(data);
		}
	}



}
