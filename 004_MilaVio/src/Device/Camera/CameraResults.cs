/*
 * Carries one camera result, the acquired image and a temperature in degrees where NaN means no
 * reading has been set, with CreateInstance and Duplicate overrides for copying through
 * DeviceResults.
 */
using MilaVio.Img;

namespace MilaVio.Device.Camera
{
    public class CameraResults : DeviceResults, IDeviceResults
    {
        public RallazoImageAcq Image { get; set; }
        public double Temperature_deg { get; set; }

        public CameraResults()
        {
            this.Image = new RallazoImageAcq();
            this.Temperature_deg = double.NaN;
        }

        protected override IDeviceResults CreateInstance()
        {
            return new CameraResults();
        }

        public override IDeviceResults Duplicate()
        {
            CameraResults results = (CameraResults)base.Duplicate();
            results.Image = this.Image;
            results.Temperature_deg = this.Temperature_deg;
            return results;
        }
    }
}
