/*
 * Panel for the automatic geometry step. SetSource takes an observation, loads the preprocessed
 * image of its calibration basket and hands that image to a GeometryAutomatic helper. The compute
 * button then calls that helper. If the calibration image cannot be found, SetSource returns
 * before loading anything else or touching the helper. A second image is read from a fixed file
 * name into m_imgSrc, but the image passed on is the calibration one.
 */
using MilaVio.Common.Tools;
using MilaVio.Img;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Process;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Step;
using MilaVio.Observation.Process.Step.Geometry;
using System.Windows;
using System.Windows.Controls;

namespace MilaVio.Observation.Process.Step.Geometry
{

    /// <summary>
    /// Interaction logic for UC_GeometryAutomatic.xaml
    /// Associé à UserControl_WorkshopImage
    /// </summary>
    public partial class UC_GeometryAutomatic : UserControl
    {
        /// <summary>
        /// Set by SetSource. GetImage dereferences it, so SetSource must be given a non-null
        /// observation.
        /// </summary>
        private RallazoObservation OBSERVATION { get; set; }

        private RallazoImageProcess m_imgCalib = new RallazoImageProcess();
        private RallazoImageProcess m_imgSrc = new RallazoImageProcess();
        private RallazoImageProcess m_img;

        private GeometryAutomatic m_geoAuto = new GeometryAutomatic();

        public UC_GeometryAutomatic()
        {
            InitializeComponent();
        }

        public void SetSource(RallazoObservation p_inObs)
        {
            this.OBSERVATION = p_inObs;

            // A null result here means there is no calibration basket or no preprocessed image for
            // it; m_imgCalib then stays null and the display is not refreshed.
            this.m_imgCalib = GetImage(true);
            if (this.m_imgCalib == null)
                return;

            RallazoImageLibrary.Instance.GetImage("ProfilArNe.dat", out m_imgSrc);

            this.m_img = m_imgCalib; //pour override lors du développement

            m_geoAuto.SetSource(m_img);

            UpdateDisplay();

        }

        private RallazoImageProcess GetImage(bool p_Calib)
        {
            RallazoImageProcess outp = null;
            // true selects the calibration basket, false the main basket; the preprocessed image of
            // that basket is read. Null is returned when the basket or the image is missing.
            RallazoBasket basket = (p_Calib) ? this.OBSERVATION.Baskets.GetBasket_CalibObject() : this.OBSERVATION.Baskets.GetBasket_MainObject();
            if (basket != null)
            {
                // FileInfo turns the name built by the process into an absolute path before the
                // library lookup.
                RallazoImageLibrary.Instance.GetImage(new System.IO.FileInfo(this.OBSERVATION.Process.GetFilename(basket.Header.Id, ERallazoProcessStep.preprocess, -1, -1)).FullName, out outp);
            }
            return outp;
        }

        private void UpdateDisplay()
        {
            // Returns at once while the control is hidden, so a call made before the panel is
            // shown has no effect.
            if (!this.IsVisible)
                return;
        }

        private void button_compute_Click_1(object sender, RoutedEventArgs e)
        {
            m_geoAuto.Compute1();
        }



    }
}
