/*
 * Light-source selector subclass that adds no members beyond its constructor.
 */
namespace MilaVio.Device.LightSourceSelector.eShelCalibration
{
    public class RallazoDevice_eShelCalibration : RallazoDevice_LightSourceSelector
    {
        public RallazoDevice_eShelCalibration()
        {
        }
    }
}
