/*
 * Simulates a filter wheel without hardware by timing alone: StartRotate checks the target slot,
 * records the start time and a travel time of SlotMoveTime_ms per slot crossed, and stores the
 * target as the current slot at once. IsPositioned compares the elapsed time with that travel
 * time, and FILTER reads 0 until it has passed. Rotate performs the same start and then blocks the
 * calling thread for the travel time. Connect and Disconnect only switch the connected state and
 * copy the detected item's identity.
 */
using System;
using System.Threading;

using MilaVio.Common.Com;
using MilaVio.Common.Log;

namespace MilaVio.Device.FilterWheel.NullDevice
{
    /// <summary>
    /// Null FilterWheel Device: a wheel of FilterCount slots numbered from 1 that takes
    /// SlotMoveTime_ms per slot to turn.
    /// </summary>
    public class FilterWheel_NullDevice : RallazoDevice_FilterWheel
    {
        /// <summary>
        /// Slots run from 1 to FilterCount; StartRotate rejects any other target.
        /// </summary>
        public const int FilterCount = 5;
        private const int SlotMoveTime_ms = 500;

        //__________________________________________________________________________________________
        private int m_currentFilter = 1;
        /// <summary>
        /// Together with m_tsRotateEnd this gives the simulated travel window; the end span starts
        /// at zero, so the wheel counts as positioned from construction.
        /// </summary>
        private DateTime m_dtRotateStart = DateTime.Now;
        private TimeSpan m_tsRotateEnd;

        //__________________________________________________________________________________________
        /// <summary>
        /// The empty text identifier is what the start-up reconnection compares the saved wheel
        /// with.
        /// </summary>
        public static DetectedDeviceItem GetDetectedItem()
        {
            return new DetectedDeviceItem
            {
                Class = typeof(FilterWheel_NullDevice),
                DeviceType = ERallazoDeviceType.FilterWheel,
                ImageName = "FilterWheelNull.png",
                Name = Resources.Localization.RallazoStrings.Device_nullDevice,
                SerialNumber = "0000",
                ConnexionParameters = new ConnexionParameters_TextIdentifier("")
            };
        }

        //__________________________________________________________________________________________
        public FilterWheel_NullDevice()
            : base()
        {
        }

        //__________________________________________________________________________________________
        /// <summary>
        /// Current slot, 0 while the wheel turns (as the real wheels report it).
        /// </summary>
        override public int FILTER
        {
            get { return IsPositioned() ? m_currentFilter : 0; }
        }

        override public int FILTER_COUNT
        {
            get { return FilterCount; }
        }

        //__________________________________________________________________________________________
        override public void Disconnect()
        {
            Connected = false;
        }

        //______________________________________________________________________________________
        override public bool Connect(DetectedDeviceItem p_inDeviceId, bool show_connexion_dialog = false)
        {
            // The base result is ignored; this device always reports success.
            base.Connect(p_inDeviceId, show_connexion_dialog);
            Connected = true;
            Vendor = "No vendor";
            Model = p_inDeviceId.Name;
            SerialNumber = p_inDeviceId.SerialNumber;
            this.DeviceImageSourceName = p_inDeviceId.ImageName;

            RallazoLogger.LogInfo(string.Format(Resources.Localization.RallazoStrings.Rotator_connect_success, this.Model, this.SerialNumber));
            return true;
        }

        //_______________________________________________________________________________________
        override public bool IsPositioned()
        {
            // After a three-slot move this turns true once 1500 ms have passed since StartRotate.
            return DateTime.Now - m_dtRotateStart >= m_tsRotateEnd;
        }

        //__________________________________________________________________________________________
        override public bool StartRotate(FilterWheelParams p_params)
        {
            // A rejected request leaves all state unchanged, so the wheel keeps its slot and
            // timing.
            if (!Connected || p_params.FILTER < 1 || p_params.FILTER > FilterCount)
                return false;

            m_dtRotateStart = DateTime.Now;
            // Travel grows with the slots crossed, with no wrap-around: 1 to 4 takes 3 * 500 =
            // 1500 ms, while the same slot takes 0 and is positioned at once.
            m_tsRotateEnd = TimeSpan.FromMilliseconds(Math.Abs(p_params.FILTER - m_currentFilter) * SlotMoveTime_ms);
            // The target is stored immediately; FILTER hides it behind 0 until the travel time has
            // elapsed.
            m_currentFilter = p_params.FILTER;
            return true;
        }

        //__________________________________________________________________________________________
        override public bool Rotate(FilterWheelParams p_params)
        {
            if (!StartRotate(p_params))
                return false;

            // A thread joining itself cannot finish early, so this waits out the full travel time
            // and blocks the caller.
            Thread.CurrentThread.Join(m_tsRotateEnd);
            return true;
        }
    }
}
