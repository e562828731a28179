// Replacement for HidLibrary (not served here) that hands on to HidSharp (served): the members
// MilaVio's Starlight Xpress filter wheel calls - listing HID devices, opening one by its path,
// writing an output report and reading input reports (blocking with a timeout, or through a
// callback). As in HidLibrary, byte 0 of a written buffer is the report ID, and the data of a
// report read leaves the report ID out.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace HidLibrary
{
    public static class HidDevices
    {
        public static IEnumerable<HidDevice> Enumerate()
        {
            return HidSharp.DeviceList.Local.GetHidDevices().Select(d => new HidDevice(d));
        }

        public static IEnumerable<HidDevice> Enumerate(string devicePath)
        {
            return Enumerate().Where(d => d.DevicePath == devicePath);
        }
    }

    public class HidDeviceAttributes
    {
        public int VendorId { get; internal set; }
        public int ProductId { get; internal set; }
    }

    public class HidDeviceData
    {
        public enum ReadStatus { Success, WaitTimedOut, ReadError, NotConnected }
    }

    public class HidReport
    {
        public byte[] Data { get; }
        public HidDeviceData.ReadStatus ReadStatus { get; }

        internal HidReport(byte[] report, HidDeviceData.ReadStatus status)
        {
            ReadStatus = status;
            Data = report.Length > 0 ? report.Skip(1).ToArray() : report;
        }
    }

    public delegate void ReadReportCallback(HidReport report);

    public class HidDevice
    {
        readonly HidSharp.HidDevice m_device;
        HidSharp.HidStream m_stream;

        internal HidDevice(HidSharp.HidDevice device)
        {
            m_device = device;
            Attributes = new HidDeviceAttributes { VendorId = device.VendorID, ProductId = device.ProductID };
        }

        public string DevicePath { get { return m_device.DevicePath; } }
        public HidDeviceAttributes Attributes { get; }

        /// <summary>The device is still attached.</summary>
        public bool IsConnected
        {
            get { return HidSharp.DeviceList.Local.GetHidDevices().Any(d => d.DevicePath == DevicePath); }
        }

        public void OpenDevice()
        {
            if (m_stream == null && m_device.TryOpen(out HidSharp.HidStream stream))
                m_stream = stream;
        }

        public void CloseDevice()
        {
            m_stream?.Dispose();
            m_stream = null;
        }

        public bool Write(byte[] data, int timeout)
        {
            if (m_stream == null)
                return false;
            byte[] report = new byte[Math.Max(m_device.GetMaxOutputReportLength(), data.Length)];
            Array.Copy(data, report, data.Length);
            try
            {
                m_stream.WriteTimeout = timeout;
                m_stream.Write(report);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public HidReport ReadReport(int timeout)
        {
            if (m_stream == null)
                return new HidReport(new byte[0], HidDeviceData.ReadStatus.NotConnected);
            try
            {
                m_stream.ReadTimeout = timeout;
                return new HidReport(m_stream.Read(), HidDeviceData.ReadStatus.Success);
            }
            catch (TimeoutException)
            {
                return new HidReport(new byte[0], HidDeviceData.ReadStatus.WaitTimedOut);
            }
            catch (Exception)
            {
                return new HidReport(new byte[0], HidDeviceData.ReadStatus.ReadError);
            }
        }

        /// <summary>Reads the next report on a worker thread and hands it to the callback.</summary>
        public void ReadReport(ReadReportCallback callback)
        {
            Task.Run(() => callback(ReadReport(System.Threading.Timeout.Infinite)));
        }
    }
}
