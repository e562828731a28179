/*
 * Lets the user mirror the camera image horizontally or vertically and rotate it, writing each
 * checkbox change straight onto the current camera and persisting it with SaveXml. The control
 * reads the camera through the device context on every access rather than keeping a copy. When
 * that context reports a new or updated camera, the control copies the flip flags back into the
 * checkboxes, first moving onto the UI thread if the notice arrives on another one.
 */
using System.Windows;
using System.Windows.Controls;



using MilaVio.Resources.Localization;
using MilaVio.Common.Context;

namespace MilaVio.Device.Camera
{
    /// <summary>
    /// Partie graphique de contrôle de l'orientation de l'image de la caméra
    /// </summary>
    public partial class UserControl_CameraFlip : UserControl
    {
        //*** Properties
        /// <summary>
        /// Référence sur l'instance du device courant
        /// </summary>
        private RallazoDeviceContext Device
        {
            get
            {
                return RallazoDeviceContext.Instance;
            }
        }

        /// <summary>
        /// Constructeur 
        /// </summary>
        public UserControl_CameraFlip()
        {
            InitializeComponent();
            LoadStrings();
            // A new device and an update to the existing one go through the same handler, since
            // either can change the flip values that need displaying.
            Device.OnNewDevice += OnDeviceUpdated;
            Device.OnDeviceUpdated += OnDeviceUpdated;
        }
        private void LoadStrings()
        {
            groupbox_flip.Header = RallazoStrings.WinCamConf_Geometry;
            checkbox_flipHorizontal.Content = RallazoStrings.WinCamConf_flipHorizontal;
            checkbox_flipVertical.Content = RallazoStrings.WinCamConf_flipVertical;
            checkbox_rotate.Content = RallazoStrings.WinCamConf_Rotate;
        }

        private void checkbox_flip_clicked(object sender, RoutedEventArgs e)
        {
            // Both axes are written on every click, so one handler serves both flip checkboxes.
            Device.Camera.FlipX = checkbox_flipHorizontal.IsChecked.Value;
            Device.Camera.FlipY = checkbox_flipVertical.IsChecked.Value;
            Device.Camera.SaveXml(1);
        }


        private void OnDeviceUpdated(object sender, DeviceIdentifier e)
        {
            // On ne traite que les messages destinés aux caméras
            if (e.DeviceType != ERallazoDeviceType.Camera) return;

            // Notices that arrive before the control is initialized are ignored.
            if (this.IsInitialized == true)
            {
                if (!Dispatcher.CheckAccess())
                {
                    // Re-posts the call on the UI thread, which is the only thread allowed to
                    // change the checkboxes; the re-entered call passes the same checks and then
                    // updates them.
                    Dispatcher.InvokeAsync(() => OnDeviceUpdated(sender, e));
                    return;
                }

                checkbox_flipHorizontal.IsChecked = Device.Camera.FlipX;
                checkbox_flipVertical.IsChecked = Device.Camera.FlipY;                
            }
        }

        private void checkbox_rotate_Click(object sender, RoutedEventArgs e)
        {
            Device.Camera.Rotate = checkbox_rotate.IsChecked.Value;
            Device.Camera.SaveXml(1);
        }
    }
}
