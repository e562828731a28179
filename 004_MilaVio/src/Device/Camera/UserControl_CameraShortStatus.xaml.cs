/*
 * Shows a compact status panel for the camera held by the device context: model, serial number,
 * picture, and cooler state with colour-coded temperature and power. UpdateAcquisitionDevice
 * builds the whole panel, and it runs at construction and whenever the context announces a new
 * camera. Plain update notices refresh only the cooler labels, through UpdateCoolerInfo. Colours
 * follow one scheme: light green for normal, orange near a limit, light coral for a switched-off
 * cooler or an out-of-range value, and transparent where the camera lacks the feature. The button
 * hands camera selection over to the running context.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using MilaVio.Resources;
using MilaVio.Resources.Localization;
using MilaVio.Common.Context;

namespace MilaVio.Device.Camera
{
    /// <summary>
    /// Partie graphique d'affichage du status d'un dispositif de collection d'images
    /// Permet de suivre le status d'un instrument et la température du détecteur (le cas échéant)
    /// </summary>
    public partial class UserControl_CameraShortStatus : UserControl
    {
        //**** Property
        public RallazoDevice_Camera Camera
        {
            get { return RallazoDeviceContext.Instance.Camera; }
        }        

        /// <summary>
        /// Constructeur de la partie graphique du status de l'instrument
        /// </summary>
        public UserControl_CameraShortStatus()
        {
            InitializeComponent();

            LoadStrings();

            // A new-device notice rebuilds the whole panel, while a plain update only redraws the
            // cooler readings.
            RallazoDeviceContext.Instance.OnNewDevice += OnDeviceChanged;
            RallazoDeviceContext.Instance.OnDeviceUpdated += OnDeviceUpdated;

            // Fills the panel from whatever camera the context already holds, so the control is
            // correct before any notice arrives.
            UpdateAcquisitionDevice();

        }

        private void LoadStrings()
        {
            label_cameraName.Content = RallazoStrings.DeviceCamera_Overview_Nodevice;
            label_cameraRef.Content = RallazoStrings.DeviceCamera_Overview_NoRef;
            label_coolerActivated.Content = RallazoStrings.DeviceCamera_Overview_coolerActivated;
        }

        /// <summary>
        /// Handler d'update d'info caméra
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDeviceUpdated(object sender, DeviceIdentifier e)
        {
            // On ne traite que les messages destinés aux caméras
            if (e.DeviceType != ERallazoDeviceType.Camera) return;

            if (!Dispatcher.CheckAccess())
            {
                // Re-posts the call on the UI thread, because the labels may only be changed
                // there.
                Dispatcher.InvokeAsync(() => OnDeviceUpdated(sender, e));
                return;
            }

            UpdateCoolerInfo();
        }

        /// <summary>
        /// Handler de changement d'instrument
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDeviceChanged(object sender, DeviceIdentifier e)
        {
            if (e.DeviceType != ERallazoDeviceType.Camera) return;

            UpdateAcquisitionDevice();
        }


        /// <summary>
        /// Update Cooler info
        /// </summary>
        private void UpdateCoolerInfo()
        {
            // This reset comes first so that no old temperature colour lingers when the camera can
            // cool but cannot report its temperature.
            label_coolerTemp.Background = Brushes.Transparent;
            if (Camera.CanActivateCooler)
            {
                // Le composant gere le cooler
                bool isCooled = Camera.IsCoolerActivated;
                label_coolerActivated.Content = RallazoStrings.DeviceCamera_Overview_coolerActivated;
                label_coolerActivated.Background = isCooled ? Brushes.LightGreen : Brushes.LightCoral;

                if (Camera.CanGetCCDTemperature)
                    // Le composant gere a temperature
          
                {
                    double ratioTemp = double.NaN;
                    label_coolerTemp.Content = Camera.TemperatureCCD_deg.ToString("0.00") + " °C";
                    Brush brush = Brushes.LightGreen;
                    // A switched-off cooler is flagged whatever the temperature, so the ratio is
                    // only computed while cooling.
                    if (!isCooled)
                        brush = Brushes.LightCoral;
                    else
                    {
                        // This gives the temperature's position inside the allowed cooler range, 0
                        // at the minimum and 1 at the maximum. For example, with a minimum of -20
                        // and a maximum of 0, a reading of -19.5 gives 0.025, which is below 0.05
                        // and shows orange, while -25 gives -0.25 and shows light coral.
                        ratioTemp = (Camera.TemperatureCCD_deg - Camera.CoolerTemperature_ThresholdMin_deg) / (Camera.CoolerTemperature_ThresholdMax_deg - Camera.CoolerTemperature_ThresholdMin_deg);
                        if ((ratioTemp < 0) || (ratioTemp > 1))
                            // On est hors gamme de temperature autorisée
                            brush = Brushes.LightCoral;
                        else if ((ratioTemp < 0.05) || (ratioTemp > 0.95))
                            brush = Brushes.Orange;
                    }
                    label_coolerTemp.Background = brush;
                }

                if (Camera.CanGetCoolerPower)
                {
                    double power = Camera.CoolerPower;
                    label_coolerPower.Content = power.ToString("0.0") + " %";
                    Brush brush = Brushes.LightGreen;
                    if (!isCooled)
                        brush = Brushes.LightCoral;
                    else
                        if ((power <= 0) || (power >= 100))
                            brush = Brushes.LightCoral;
                        else
                            if ((power < Camera.CoolerPowerThresholdMin_percent) || (power > Camera.CoolerPowerThresholdMax_percent))
                                brush = Brushes.Orange;
                    label_coolerPower.Background = brush;
                }
                else
                {
                    // Clears the power label so that no earlier reading stays visible when the
                    // camera cannot report power.
                    label_coolerPower.Content = "";
                    label_coolerPower.Background = Brushes.Transparent;
                }
            }
            else
            {
                // Without a controllable cooler, all cooler labels lose their colour and only the
                // no-cooler text remains.
                label_coolerActivated.Content = RallazoStrings.DeviceCamera_Overview_NoCooler;
                label_coolerActivated.Background = Brushes.Transparent;
                label_coolerPower.Background = Brushes.Transparent;
                label_coolerPower.Content = "";
                label_coolerTemp.Background = Brushes.Transparent;
            }
        }

        private void button_changeLinkedCamera_Click(object sender, RoutedEventArgs e)
        {
            // Asks the running context to select a device for DeviceIdentifier.Camera1 rather than
            // choosing one here.
            RallazoRunningContext.NotifySelectDevice(DeviceIdentifier.Camera1);
        }

        /// <summary>
        /// User control updater
        /// </summary>
        public void UpdateAcquisitionDevice()
        {          
            // A camera whose runtime type is exactly the base RallazoDevice_Camera, not a
            // subclass, is treated the same as no camera at all.
            if ((Camera == null) || (Camera.GetType() == typeof(RallazoDevice_Camera)))
            {
                // no device, empty style
                Background = Brushes.Red;
                label_cameraName.Content = RallazoStrings.DeviceCamera_Overview_Nodevice;
                label_cameraRef.Content = "";
                // A height of 0 collapses the reference row, and NaN below restores automatic
                // sizing once a device is shown.
                label_cameraRef.Height = 0;
                label_coolerActivated.Content = "";
                label_coolerActivated.Background = Brushes.Transparent;
                label_coolerPower.Content = "";
                label_coolerPower.Background = Brushes.Transparent;
                label_coolerTemp.Content = "";
                label_coolerTemp.Background = Brushes.Transparent;
                
                image_camera.Source = null;
            }
            else
            {
                Background = Brushes.Transparent;
                // connected device
                label_cameraName.Content = Camera.Model;
                label_cameraRef.Content = Camera.SerialNumber;
                label_cameraRef.Height = double.NaN;

                // An empty image name means no picture; otherwise the bitmap is loaded from the
                // camera resources under that name.
                if (Camera.DeviceImageSourceName.Length > 0)
                     image_camera.Source = RallazoResourcesAccess.GetBitmapImage(ERallazoDeviceType.Camera, Camera.DeviceImageSourceName);
                else
                    image_camera.Source = null;
                // Cooler info
                UpdateCoolerInfo();
            }
        }
    }
}
