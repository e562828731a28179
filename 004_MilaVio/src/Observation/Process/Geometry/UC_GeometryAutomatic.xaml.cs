/*
 * Code-behind for an automatic geometry panel that works on an observation's calibration image.
 * SetSource stores the observation, loads the preprocessed calibration image and a fixed profile
 * file from RallazoImageLibrary, then hands the calibration image to a GeometryAutomatic instance.
 * The compute button runs Compute1 on that instance, so it works on whatever source the last
 * successful SetSource gave it. UpdateDisplay only checks visibility and the observation and draws
 * nothing yet.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media;
using System.Diagnostics;
using System.Xaml;

using MilaVio.Img;
using MilaVio.Img.Projection;
using MilaVio.Common.Tools;
using MilaVio.Common.Tools.Isis;
using MilaVio.Common.Log;
using MilaVio.Img.WorkingTools;

using MilaVio.Img;
using MilaVio.Observation.Process.Common;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Axes;
using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Process.Geometry
{
    /// <summary>
    /// Logique d'interaction pour UC_GeometryAutomatic.xaml
    /// </summary>
    public partial class UC_GeometryAutomatic : System.Windows.Controls.UserControl
    {
        #region properties
        /// <summary>
        /// Refers to the same object as m_imgCalib once SetSource has loaded a calibration image.
        /// </summary>
        RallazoImageProcess            m_img = null;
        #region m_img
        /// <summary>
        /// Get and Set observation
        /// </summary>
        private RallazoObservation OBSERVATION
        {
            get;
            set;
        }
        #endregion
        #endregion

        #region variables
        private RallazoImageProcess m_imgCalib  = new RallazoImageProcess();
        private RallazoImageProcess m_imgSrc    = new RallazoImageProcess();
        /// <summary>
        /// Created with the control and kept for its lifetime; SetSource only changes its source
        /// and never replaces it.
        /// </summary>
        GeometryAutomatic       m_geoAuto     = new GeometryAutomatic();
        #endregion

        #region constructors
        public UC_GeometryAutomatic()
        {
            InitializeComponent();
        }


        #endregion
        #region accesseurs
        #endregion

        #region functions

        //---------------------------------------------------------------------------
        // SetSource
        // SETTERS entry point
        //
        // Called when ever the current observation change
        // Retrieve all required properties and render the control
        //---------------------------------------------------------------------------
        public void SetSource(RallazoObservation p_inObs)
        {
            // Stored first because GetImage reads OBSERVATION to find the baskets.
            OBSERVATION = p_inObs;

            // Retrieve all required informations
            m_imgCalib = GetImage(true);
            // With no calibration image the method stops here, so m_imgSrc, m_img and m_geoAuto
            // keep what an earlier call set.
            if (m_imgCalib == null)
                return;
            
            // The library's bool result is ignored and the out argument overwrites m_imgSrc
            // whether or not the file was found.
            RallazoImageLibrary.Instance.GetImage("ProfilArNe.dat", out m_imgSrc);

            m_img = m_imgCalib;

            m_geoAuto.SetSource(m_img);

            UpdateDisplay();
        }

        //---------------------------------------------------------------------------
        // GetImage
        //
        // Get image
        //---------------------------------------------------------------------------
        RallazoImageProcess GetImage(bool p_Calib)
        {
            RallazoImageProcess img = null;

            // OBSERVATION is dereferenced here, so it must be set before this is called.
            Basket.RallazoBasket basket = p_Calib ? OBSERVATION.Baskets.GetBasket_CalibObject() : OBSERVATION.Baskets.GetBasket_MainObject();

            if (basket != null) {
                // The calibration image comes from the preprocess_object step and the main image
                // from the preprocess step.
                FileInfo infoFile = RallazoProcessStep.GetFileInfo(
                    OBSERVATION.Name,
                    basket.Header,
                    (p_Calib) ? ERallazoProcessStep.preprocess_object : ERallazoProcessStep.preprocess,
                    -1);
                // Only the file name, without its directory, is used as the library key; the bool
                // result is ignored, so img keeps whatever the out argument received.
                RallazoImageLibrary.Instance.GetImage(infoFile.Name, out img);
            }
            // Null when the observation has no basket of the requested kind.
            return img;
        }

        //---------------------------------------------------------------------------
        // UpdateDisplay
        //
        // Called when the control is requested to render
        //---------------------------------------------------------------------------
        void UpdateDisplay()
        {
            // Hidden controls and controls without an observation are skipped; past these checks
            // nothing is rendered yet.
            if (!IsVisible)
                return;

            if (OBSERVATION == null)
                return;
        }
        #endregion

        private void button_compute_Click_1(object sender, RoutedEventArgs e)
        {
            // Runs on the source last passed to m_geoAuto.SetSource.
            m_geoAuto.Compute1();
        }
    }
}
