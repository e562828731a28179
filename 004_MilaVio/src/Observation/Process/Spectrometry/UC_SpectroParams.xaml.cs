/*
 * Shows the spectrum area and the top and bottom background areas of a spectrometry parameter set,
 * and passes edit requests for each area to outside listeners. SetDataContext gives the three area
 * sub-controls their areas from the parameters' Extraction settings. Before that call they hold
 * none of these areas. Each edit button raises its own event with empty arguments, and the actual
 * editing is left to whoever subscribes.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using MilaVio.Session.Model;

using MilaVio.Common.Units;
using MilaVio.Common.Tools;
using MilaVio.Img;
using MilaVio.Img.Maths;

using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Wizard;
using MilaVio.Observation.Process.Params;


namespace MilaVio.Observation.Process.Spectrometry
{
    /// <summary>
    /// Logique d'interaction pour UC_SpectroParams.xaml
    /// </summary>
    public partial class UC_SpectroParams : UserControl
    {
        // INTERFACE AVEC L'EXTERIEUR (SESSION WIZARD)
        // => Edition des zones dans l'image

        public event EventHandler OnAreaEdit_Spectrum;
        /// <summary>
        /// The event carries no payload, so a listener can tell which area to edit only by which
        /// event it handles.
        /// </summary>
        public event EventHandler OnAreaEdit_Top;
        public event EventHandler OnAreaEdit_Bottom;

        // PARAMETRES
        private ProcessParams_Spectrometry m_params;

        public UC_SpectroParams()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Must be called before the user works with the panel, because the sub-control areas are
        /// set only here.
        /// </summary>
        public void SetDataContext(ProcessParams_Spectrometry p_params)
        {
            m_params = p_params;
            uc_skyAreaBottom.Area = m_params.Extraction.BackgndBottom;
            uc_skyAreaTop.Area = m_params.Extraction.BackgndTop;
            uc_spectrum.Area = m_params.Extraction.SpectrumArea;
        }
        private void OnSubAreaChanged_top(object sender, HorizontalAreaChangedEventArgs<double> args)
        {

        }
        private void OnSubAreaChanged_bottom(object sender, HorizontalAreaChangedEventArgs<double> args)
        {

        }


        // OPERATEURS
        private void button_editSpectrum_Click(object sender, RoutedEventArgs e)
        {
            // The null check skips raising the event when nothing has subscribed, because invoking
            // an event with no handlers throws a NullReferenceException.
            if ( OnAreaEdit_Spectrum != null )
            { OnAreaEdit_Spectrum(this, new EventArgs()); }
        }
        private void button_editBottom_Click(object sender, RoutedEventArgs e)
        {
            // The same null-check pattern as the spectrum button, but it raises the bottom
            // background edit request.
            if ( OnAreaEdit_Bottom != null )
            { OnAreaEdit_Bottom(this, new EventArgs()); }
        }
        private void button_editTop_Click(object sender, RoutedEventArgs e)
        {
            // The same null-check pattern again, this time for the top background edit request.
            if ( OnAreaEdit_Top != null )
            { OnAreaEdit_Top(this, new EventArgs()); }
        }

    }
}
