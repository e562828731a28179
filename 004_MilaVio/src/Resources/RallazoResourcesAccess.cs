/*
 * Builds WPF pack URIs for device images embedded in the executing assembly and loads them as
 * bitmaps, falling back to an empty BitmapImage when the device type is Unknown or loading throws.
 */
using MilaVio.Device;
using System;
using System.Reflection;
using System.Windows.Media.Imaging;

namespace MilaVio.Resources
{
    public class RallazoResourcesAccess
    {
        public static Uri GetUri(ERallazoDeviceType devType, string imageName)
        {
            String folderName = "";
            // Each listed device type maps to its own subfolder under Resources/Devices; any other
            // type leaves folderName empty, so the image is looked up directly in
            // Resources/Devices.
            switch (devType)
            {
                case ERallazoDeviceType.Camera:
                    folderName = @"camera/";
                    break;
                case ERallazoDeviceType.Rotator:
                    folderName = @"rotator/";
                    break;
                case ERallazoDeviceType.FilterWheel:
                    folderName = @"FilterWheel/";
                    break;
                case ERallazoDeviceType.LightSource:
                    folderName = @"LightSourceSelector/";
                    break;
                case ERallazoDeviceType.Usis:
                    folderName = @"Usis/";
                    break;
            }
            return new Uri(@"pack://application:,,,/" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + @";component/" + @"Resources/Devices/" + folderName + imageName, UriKind.RelativeOrAbsolute);
        }


        public static BitmapImage GetBitmapImage(ERallazoDeviceType devType, string imageName)
        {
            if (devType == ERallazoDeviceType.Unknown)
            {
                return new BitmapImage();
            }

            Uri uri = GetUri( devType, imageName);
            try
            {
                return new BitmapImage(uri);
            }
            catch (Exception)
            {
            }

            return new BitmapImage();

        }

    }
}
