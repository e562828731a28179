/*
 * Drives a Starlight Xpress filter wheel over USB HID through the application's filter-wheel
 * device base. Discovery scans HID devices for one vendor/product id pair and records each match's
 * device path. Connect reopens the device by that path. Every later query or move goes through
 * Request, which writes a short command report and waits for one answer report under a lock.
 * FILTER and FILTER_COUNT are not cached, so each read is a live round trip, and SelectFilter and
 * the user controls that poll them each cost device traffic. Disconnect, Dispose and the finalizer
 * share one disposal path guarded by a flag.
 */
using HidLibrary;
using System;
using System.Collections.Generic;
using System.Linq;

using MilaVio.Common;
using System.Threading;
using MilaVio.Common.Com;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using System.Xml;
using MilaVio.Device.FilterWheel.StarlightXpress;
using MilaVio.Resources.Localization;


namespace MilaVio.Device.FilterWheel.StarlightXpress
{
    public class FilterWheel_StarlightXpress : RallazoDevice_FilterWheel, IRallazoDevice_FilterWheel, IDisposable
    {
        /// <summary>
        /// Set by the attach handler and cleared by the remove handler; once it is false, OnReport
        /// stops re-arming its asynchronous read.
        /// </summary>
        bool attached;
        private bool disposed = false;
        /// <summary>
        /// Open HID handle: null until Connect finds the device by its path, and null again after
        /// Disconnect; every request dereferences it.
        /// </summary>
        HidDevice m_device = null;

        /// <summary>
        /// List filter wheels attached on USB
        /// </summary>
        public static System.Collections.Generic.List<DetectedDeviceItem> GetDetectedItem()
        {
            System.Collections.Generic.List<DetectedDeviceItem> list = new System.Collections.Generic.List<DetectedDeviceItem>();

            try
            {
                foreach (HidDevice dev in HidDevices.Enumerate())
                {
                    // Only this one vendor/product id pair is accepted; every other HID device is
                    // skipped.
                    if (dev.Attributes.VendorId == 0x1278 && dev.Attributes.ProductId == 0x920)
                    {
                        DetectedDeviceItem item = new DetectedDeviceItem();
                        item.Class = typeof(FilterWheel_StarlightXpress);
                        item.DeviceType = ERallazoDeviceType.FilterWheel;
                        item.ImageName = "sxminiwheel.jpg";
                        // string.Format prints the ids as decimal integers, not in the hex form
                        // used in the test above.
                        item.Name = string.Format("venID={0}, devId={1}, name={2}", dev.Attributes.VendorId, dev.Attributes.ProductId, "Starlight Xpress filter wheel");
                        // The HID device path is the only connection data kept; Connect later
                        // enumerates by this path to reopen the same unit.
                        item.ConnexionParameters = new ConnexionParameters_TextIdentifier(dev.DevicePath);
                        // Every detected wheel gets the same fixed serial string, so two wheels
                        // differ only by their device path.
                        item.SerialNumber = "SXMFW-1T";
                        list.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                // An enumeration failure is logged, and the items collected before the exception
                // are still returned, possibly an empty list.
                RallazoLogger.LogError("FilterWheel Starlight Xpress error: " + ex.Message, LogLevel.Basic);
            }

            return list;
        }

        public HidDevice DEVICE
        {
            get { return m_device; }
        }

        public event EventHandler DeviceAttached;
        public event EventHandler DeviceRemoved;

        public override bool Connected
        {
            // Reports the live HID handle state rather than the base flag, so it is false when no
            // handle was opened or after it closes; the setter only forwards to the base.
            get
            {
                try
                {
                    if (m_device != null)
                        return m_device.IsConnected;
                    else
                        return false;
                }
                catch (Exception ex)
                {
                    RallazoLogger.LogError("FilterWheel Starlight Xpress error: " + ex.Message, LogLevel.Expert);
                    return false;
                }
            }
            set
            {
                base.Connected = value;
            }
        }

        /// <summary>
        /// The as-cast yields null when DetectedInfo holds another parameter type; the
        /// NullReferenceException this causes in Connect is caught there and becomes a false
        /// return.
        /// </summary>
        ConnexionParameters_TextIdentifier ConnexionParameters { get { return DetectedInfo.ConnexionParameters as ConnexionParameters_TextIdentifier; } }

        public FilterWheel_StarlightXpress()
            : base()
        {
        }

        public override System.Windows.Controls.UserControl GetUserControl()
        {
            UC_FilterWheel_StarlightXpress uc = new UC_FilterWheel_StarlightXpress();
            uc.SetSource(this);
            return uc;
        }

        /// <summary>
        /// Runs the base connect first, then reopens the HID device by its stored path. It returns
        /// true only when the handle opens and reports connected, and only then copies vendor,
        /// model, serial and image name from the detected item.
        /// </summary>
        public override bool Connect(DetectedDeviceItem p_inDeviceId, bool show_connexion_dialog = false)
        {
            base.Connect(p_inDeviceId, show_connexion_dialog);

            try
            {
                m_device = HidDevices.Enumerate(this.ConnexionParameters.Identifier).FirstOrDefault();

                if (m_device == null)
                {
                    RallazoLogger.LogError(string.Format(RallazoStrings.Rotator_connect_failure, this.Model, ""), LogLevel.Basic);
                    return false;
                }

                m_device.OpenDevice();
                if (!m_device.IsConnected)
                {
                    RallazoLogger.LogError("Starlight Xpress filterwheel connexion failure", LogLevel.Basic);
                    return false;
                }

                this.Vendor = "Starlight Xpress";
                this.Model = p_inDeviceId.Name;
                this.SerialNumber = p_inDeviceId.SerialNumber;

                this.DeviceImageSourceName = p_inDeviceId.ImageName;

                return true;
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.Rotator_connect_failure, this.Model, ex.Message), LogLevel.Basic);
            }
            return false;
        }

        /// <summary>
        /// Marks the wheel attached, raises DeviceAttached and starts the asynchronous read loop
        /// that OnReport keeps going.
        /// </summary>
        private void DeviceAttachedHandler()
        {
            attached = true;
            if (this.DeviceAttached != null)
                this.DeviceAttached(this, EventArgs.Empty);

            m_device.ReadReport(OnReport);
        }

        private void DeviceRemovedHandler()
        {
            attached = false;

            if (this.DeviceRemoved != null)
                this.DeviceRemoved(this, EventArgs.Empty);
        }

        /// <summary>
        /// Callback of the asynchronous read: it re-arms ReadReport for the next report, so the
        /// loop ends once the remove handler clears the flag or the handle has been dropped.
        /// </summary>
        private void OnReport(HidReport report)
        {
            if (!attached) 
                return;

            var buffer = new byte[report.Data.Length];
            if (m_device != null)
                m_device.ReadReport(OnReport);
        }

        /// <summary>
        /// Refresh from the device an get the number of filter wheel slots
        /// </summary>
        public override int FILTER_COUNT
        {
            get
            {
                return RequestNbFilter();
            }
        }

        /// <summary>
        /// Refresh from the device an get the current filter
        /// 0 : wheel rotating, -1 : error
        /// </summary>
        public override int FILTER
        {
            get
            {
                int filter = RequestCurrentFilter();
                // A negative answer, which here can only be -1 from a failed request, is
                // normalised to -1; 0 passes through and means the wheel is still moving.
                return (filter < 0) ? -1 : filter;
            }
        }

        /// <summary>
        /// Select a filter slot by filter number
        /// </summary>
        /// <param name="num">filter id</param>
        /// <returns>true on success</returns>
        private bool SelectFilter(int num)
        {
            byte[] ans;
            // GetDirection's true maps to a zero direction bit and its false to the 0x80 bit,
            // which is ORed into the slot number of the move command; FILTER and FILTER_COUNT each
            // cost a device round trip here.
            byte down = (byte)((GetDirection(this.FILTER, num, this.FILTER_COUNT)) ? 0 : 0x80);

            // FILTER is read again for this log line, which is one more device request.
            RallazoLogger.LogInfo(string.Format("wheel rotation : cur={0} target={1} dir={2}", this.FILTER, num, down), LogLevel.Basic, false);

            // The move command is three bytes with the target in the middle; an answer shorter
            // than two bytes counts as failure.
            if (!Request(new byte[] { 0, (byte)((num) | down), 0 }, out ans) || ans.Length < 2)
                return false;
            
            DateTime start = DateTime.Now;
            while (true)
            {
                // Waits 100 ms per poll, blocking the calling thread until the wheel settles or 10
                // seconds have passed.
                Thread.CurrentThread.Join(100);
                int currentPosition = RequestCurrentFilter();
                if ((DateTime.Now - start).TotalSeconds > 10)
                { 
                    RallazoLogger.LogError("Filterwheel rotation timeout", LogLevel.Basic);
                    return false;
                }
                // 0 means still rotating and -1 a failed read, so a failed read also ends the loop
                // with false for any real slot. A settled position is compared with the target:
                // landing on 2 when 3 was asked returns false.
                if (currentPosition != 0)
                    return currentPosition == num;
            }
        }

        // true if we rotate down
        private bool GetDirection(int current, int target, int total)
        {
            // Checks whether the target lies within half a turn of the current slot, with both
            // values shifted up by total. With total 5 and current 1 the window is 4..8. Target 3
            // gives 8, which is inside, so the result is 3 >= 1, true. Target 4 gives 9, which is
            // outside, so the result is 4 < 1, false.
            int minValue = total + (current - total / 2);
            int maxValue = total + (current + total / 2);

            if (target + total >= minValue && target + total <= maxValue)
            {
                return target >= current;
            }
            else
            {
                return target < current;
            }
        }

        /// <summary>
        /// Send request to get the current filter slot
        /// </summary>
        /// <returns>-1:error</returns>
        private int RequestCurrentFilter()
        {
            byte[] ans;

            // Status query {0,0}; the current slot is the first byte of the answer.
            if (Request(new byte[] { 0x00, 0x00 }, out ans) && ans.Length >= 2)
                return ans[0];

            return -1;
        }

        /// <summary>
        /// Send request to get the total number of filter slots
        /// </summary>
        /// <returns>-1:error</returns>
        private int RequestNbFilter()
        {
            byte[] ans;
            // Query {1,0}; the slot count is read from the second byte of the answer.
            if (Request(new byte[] { 0x01, 0x00 }, out ans) && ans.Length >= 2)
                return ans[1];

            return -1;
        }

        private bool Request(byte[] p_data, out byte[] p_answer)
        {
            // The lock keeps each write together with its matching read, so concurrent callers
            // such as UI refreshes and rotation polling cannot take each other's answers.
            lock ("fwsx")
            {
                // Used for both the write and the read, so a single request can wait up to about
                // two seconds.
                int timeOut = 1000; // 1 sec

                try
                {
                    if (m_device.Write(p_data, timeOut))
                    {
                        HidReport rep = m_device.ReadReport(timeOut);
                        if (rep.ReadStatus == HidDeviceData.ReadStatus.Success)
                        {
                            p_answer = rep.Data;
                            return true;
                        }
                    }
                }
                catch(Exception ex)
                {
                    RallazoLogger.LogError("FilterWheel SX request error: " + ex.Message, LogLevel.Basic);
                }
                // Every failure path ends here: a refused write, a read status other than Success,
                // or an exception such as a null handle before Connect. An empty answer is
                // returned with false, and each caller's length check also rejects it.
                p_answer = new byte[0];
                return false;
            }
        }

        public override bool Rotate(FilterWheelParams p_params)
        {
            try
            {
                return this.SelectFilter(p_params.FILTER);
            }
            catch (Exception ex)
            {
                // Exceptions from the blocking move are logged with vendor and model and reported
                // as false.
                RallazoLogger.LogError("FilterWheel " + this.Vendor + ", " + this.Model + " rotate error: " + ex.Message, LogLevel.Basic, true);
                return false;
            }
        }

        /// <summary>
        /// Closes the handle only while it reports connected, then always drops it and clears the
        /// base flag, so a second call only clears state again.
        /// </summary>
        public override void Disconnect()
        {
            try
            {
                if (this.Connected)
                {
                    m_device.CloseDevice();
                }
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError("FilterWheel Starlight Xpress Device deconnection error: " + ex.Message, LogLevel.Basic);
            }

            m_device = null;

            base.Connected = false;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // Disconnect runs only on an explicit Dispose; the finalizer passes false and just
                // sets the flag, so the finalizer thread does not touch the HID handle.
                if (disposing)
                    Disconnect();

                disposed = true;
            }
        }

        ~FilterWheel_StarlightXpress()
        {
            Dispose(false);
        }


        #region ReadWrite XML

        /// <summary>
        /// Writes the base settings, then adds a Thorlabs child with Version 1 under the Rotator
        /// node; these node names must match the ones ReadXml looks up.
        /// </summary>
        public override bool WriteXml(XmlNode p_nodeParent)
        {
            bool res = true;
            if (!base.WriteXml(p_nodeParent))
                return false;

            XmlNode nodeDevice = RallazoXmlTools.FindNode(p_nodeParent, "Rotator", true);
            if (nodeDevice == null)
                return false;

            XmlNode nodeplugParent = RallazoXmlTools.AddNode(nodeDevice, "Thorlabs");
            if (nodeplugParent == null)
                return false;

            if (!RallazoXmlTools.SetAttribute(nodeplugParent, "Version", "1", true))
                res = false;

            return res;
        }

        public override bool ReadXml(XmlNode p_nodeParent)
        {
            bool res = true;
            XmlNode nodePlugin;

            try
            {
                // A failed base read is remembered in res but does not stop the lookup. A missing
                // Rotator or Thorlabs node returns false at once, and exceptions are logged and
                // return false.
                if (!base.ReadXml(p_nodeParent))
                    res = false;

                XmlNode nodeDevice = RallazoXmlTools.FindNode(p_nodeParent, "Rotator", false);
                if (nodeDevice == null)
                    return false;

                nodePlugin = RallazoXmlTools.FindNode(nodeDevice, "Thorlabs", false);
                if (nodePlugin == null)
                    return false;

                int version = 0;
                RallazoXmlTools.ReadAttribute(nodePlugin, "Version", out version);

                return res;
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.Rotator_Load_error, ex.Message), LogLevel.Basic);
            }

            return false;
        }
        #endregion

    }
}
