using System;

namespace MilaVio.Device.eShelCalibration
{
    /// <summary>
    /// Values returned by a master device when a light source selection is performed.
    /// </summary>
    public class eShelCalibrationResults : DeviceResults
    {
        /// <summary>
        /// The acquired light source.
        /// </summary>
        public eShelCalibration_LightSource LightSource { get; set; }

        public eShelCalibrationResults()
        {
            // A fresh result reports Object until a selection sets it.
            LightSource = eShelCalibration_LightSource.Object;
        }

        protected override IDeviceResults CreateInstance()
        {
            return new eShelCalibrationResults();
        }

        public override IDeviceResults Duplicate()
        {
            // base.Duplicate builds the copy through CreateInstance, so the cast holds only while
            // CreateInstance returns this type; LightSource is then copied by hand because the
            // base copy does not set it.
            eShelCalibrationResults p = (eShelCalibrationResults)base.Duplicate();
            p.LightSource = LightSource;
            return p;
        }
    }
}
