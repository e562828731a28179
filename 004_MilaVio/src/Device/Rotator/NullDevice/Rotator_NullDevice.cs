/*
 * Simulates a rotator with no hardware behind it, for runs without a real device. Connect fills in
 * the device identity from the detected item and marks it connected. StartRotate is the
 * non-blocking path: it stores the target angle at once and records a move time that IsPositioned
 * later checks against the clock. Rotate is the blocking path: it holds the calling thread for a
 * time derived from the angle change. Run wraps Rotate and packs the outcome into a
 * RotatorResults.
 */
using System;
using System.Threading;

using MilaVio.Common.Log;
using MilaVio.Common.Tools;



namespace MilaVio.Device.Rotator.NullDevice
{
    /// <summary>
    /// Null Rotator Device
    /// </summary>
    public class Rotator_NullDevice : RallazoDevice_Rotator
    {
        //__________________________________________________________________________________________
        private decimal m_currentAngle;
        /// <summary>
        /// Before any rotation the end span is zero, so IsPositioned reports true.
        /// </summary>
        private DateTime m_dtRotateStart = DateTime.Now;
        /// <summary>
        /// Simulated length of the current move, set by StartRotate and measured from
        /// m_dtRotateStart.
        /// </summary>
        private TimeSpan m_tsRotateEnd;

        //__________________________________________________________________________________________
        public static DetectedDeviceItem GetDetectedItem()
        {
            // The selection window lists this item, and creates the device from its Class through
            // reflection.
            return new DetectedDeviceItem
            {
                Class = typeof(Rotator_NullDevice),
                DeviceType = ERallazoDeviceType.Rotator,
                ImageName = "RotatorNull.png",
                Name = Resources.Localization.RallazoStrings.Device_nullDevice,
                SerialNumber = "0000"
            };
        }

        //__________________________________________________________________________________________
        public Rotator_NullDevice()
            : base()
        {
            // The null device claims it can abort a move, even though Abort keeps the base no-op.
            m_CanAbortRotation = true;
            
        }

        //__________________________________________________________________________________________
        override public decimal POSITION
        {
            get
            {
                // Returns the target angle straight away, so POSITION shows the new angle even
                // while IsPositioned is still false.
                return m_currentAngle;
            }
        }

        //__________________________________________________________________________________________
        override public void Disconnect()
        {
            // Only the connection flag is cleared. The stored angle survives a reconnect.
            Connected = false;
        }

        //______________________________________________________________________________________
        override public bool Connect(DetectedDeviceItem p_inDeviceId, bool show_connexion_dialog = false)
        {
            base.Connect(p_inDeviceId, show_connexion_dialog);
            try
            {
                // Whether Connect succeeds depends only on this block. An exception here is logged
                // and Connect returns false.
                Connected = true;
                m_CanAbortRotation = true;
                Vendor = "No vendor";
                Model = p_inDeviceId.Name;
                SerialNumber = p_inDeviceId.SerialNumber;
                this.DeviceImageSourceName = p_inDeviceId.ImageName;

                RallazoLogger.LogInfo(string.Format(Resources.Localization.RallazoStrings.Rotator_connect_success, this.Model, this.SerialNumber));

                return true;
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format(Resources.Localization.RallazoStrings.Rotator_connect_failure, this.Model, e.Message));
            }
            return false;
        }

        //_______________________________________________________________________________________
        override public bool IsPositioned()
        {
            // True once the simulated move time has run out.
            if (DateTime.Now - m_dtRotateStart >= m_tsRotateEnd)
                return true;

            return false;
        }

        //__________________________________________________________________________________________
        override public bool StartRotate(RotatorParams p_params)
        {
            m_dtRotateStart = DateTime.Now;
            
            // Both angles are cut to whole degrees before subtracting. Example: from 10 to 95.7
            // gives 10 - 95 = -85.
            int iDegDelta = (int)this.m_currentAngle - (int)p_params.Angle_deg;
            // Two degrees per second, using integer division: |-85| / 2 = 42 seconds. A change of
            // 0 or 1 degree gives 0, so IsPositioned is true at once.
            int iRotateTime = Math.Abs(iDegDelta) / 2;

            this.m_tsRotateEnd = new TimeSpan(0,0, iRotateTime);
            this.m_currentAngle = (decimal)p_params.Angle_deg;

            RallazoLogger.LogInfo(string.Format(Resources.Localization.RallazoStrings.Rotator_StartRotate, p_params.Angle_deg));

            return true;
        }

        //__________________________________________________________________________________________
        override public bool Rotate(RotatorParams p_params)
        {
            // Eight degrees per second, computed on decimals and then cut to an integer. Example:
            // (95.7 - 10) / 8 = 10.71, which becomes 10 seconds.
            int iTimer = (int) Math.Abs( ((decimal)p_params.Angle_deg - m_currentAngle) / 8);
            this.m_currentAngle = (decimal)p_params.Angle_deg;

            RallazoLogger.LogInfo(string.Format(Resources.Localization.RallazoStrings.Rotator_StartRotate, p_params.Angle_deg));

            // Joining the current thread with a timeout blocks it for iTimer seconds before
            // returning.
            Thread.CurrentThread.Join(iTimer*1000);
            return true;
        }

        //__________________________________________________________________________________________
        override public IDeviceResults Run(IDeviceParams p_params)
        {
            RotatorParams rotateParams = p_params as RotatorParams;

            // The initializer runs in order. dtStarted is taken before Rotate blocks and dtEnded
            // after it returns, so the span covers the simulated wait. Parameters that are not
            // RotatorParams give angle 0 and Succeeded false, with no rotation.
            return new RotatorResults()
            {
                ANGLE_DEG = (rotateParams != null ? rotateParams.Angle_deg : 0),

                dtStarted = DateTime.Now,
                Succeeded = (rotateParams!=null?this.Rotate(rotateParams):false),
                dtEnded = DateTime.Now,
            };
        }

    }
}
