/*
 * Hosts a profile view and the polynomial tool, linking them in the constructor so the tool draws
 * its reference selections on the profile's plot. SetSource takes the observation's calibration
 * basket, fetches its stacked image from the image library and passes it to both the tool and the
 * profile view. A missing basket or image stops early and leaves both views as they were.
 * OnCoefChanged forwards a coefficient event, with its original sender, to CoefficientsChanged
 * listeners.
 */
using System.Windows;
using System.Windows.Controls;

using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Img;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Process.Common;
using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Process.Dispersion
{
    /// <summary>
    /// Logique d'interaction pour UserControl_ViewCalibrationX.xaml
    /// </summary>
    public partial class UserControl_ViewCalibrationX : UserControl 
	{
        private RallazoObservation OBSERVATION { get; set; }

        #region Base
        public UserControl_ViewCalibrationX()
		{
			this.InitializeComponent();

            // Has to follow InitializeComponent, since both controls are created by the XAML.
            ucToolCalib.Init(ucProfil);
		}

        #endregion

        public void SetSource(RallazoObservation p_inObs)
        {
            OBSERVATION = p_inObs;
            RallazoImageProcess img = null;

            RallazoBasket CALIB = OBSERVATION.Baskets.GetBasket_CalibObject();

            if (CALIB == null)
                return;

            // The name of this file is the key used to look up the image in the library and to
            // label it in the profile view.
            System.IO.FileInfo fi = RallazoProcessStep.GetFileInfo(OBSERVATION.Name, CALIB.Header, ERallazoProcessStep.stacked, -1);
            RallazoImageLibrary.Instance.GetImage(fi.Name, out img);

            if (img == null)
                return;

            ucToolCalib.SetSource(img);

            // Earlier images are cleared so that the view shows only this calibration image.
            ucProfil.RemoveAll();
            ucProfil.SetImage(1, img, fi.Name, 0);
        }

        public event CalibXCoefChangedEventHandler CoefficientsChanged;
        private void OnCoefChanged(object sender, CalibXCoefChangedEventArgs args)
        {
            if (CoefficientsChanged != null)
            {
                CoefficientsChanged(sender, args);
            }
        }
    }
}
