/*
 * Sensor technology of a camera, either CCD or CMOS.
 */
namespace MilaVio.Device.Camera
{
  public enum SensorType {CCD,CMOS}
}
