namespace MilaVio.Device.LightSourceSelector.eShelCalibration
{
    public class RallazoDevice_eShelCalibration : RallazoDevice_LightSourceSelector
    {
        /// <summary>
        /// Every instance, whatever device_num, shares this file name.
        /// </summary>
        public override string GetFilename(int device_num)
        {
            return "Device_eShelCalibration.xml";
        }

        public RallazoDevice_eShelCalibration()
        {
        }
    }
}
