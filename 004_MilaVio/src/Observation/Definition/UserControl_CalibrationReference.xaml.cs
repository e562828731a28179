/*
 * Shows and edits the calibration reference image name held in an observation's spectrometry
 * parameters. SetSource attaches the observation and fills the text box. Each text change, typed
 * or set by the browse button, is written back to the parameters, and the observation is saved.
 */
using MilaVio.Common.Tools;
using MilaVio.Observation.Process;
using MilaVio.Observation.Process.Params;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using MilaVio.Graphics.Tools;
using MilaVio.Observation.Process.Dispersion;

namespace MilaVio.Observation.Definition
{
    /// <summary>
    /// Logique d'interaction pour UserControl_CalibrationReference.xaml
    /// </summary>
    public partial class UserControl_CalibrationReference : UserControl
    {
        #region variables membres
        private RallazoObservation OBSERVATION {get;set;}
        /// <summary>
        /// Direct cast, so it throws if the parameters are not spectrometry parameters; it yields
        /// null while no observation is attached.
        /// </summary>
        private ProcessParams_Spectrometry ProcessParam {get{
            return OBSERVATION == null ? null : (ProcessParams_Spectrometry)OBSERVATION.ProcessParams;
        }}
        #endregion

        #region constructeur
        public UserControl_CalibrationReference()
        {
            InitializeComponent();
        }
        #endregion

        #region initialisation gui
        public void SetSource(RallazoObservation p_inObservation)
        {
            OBSERVATION = p_inObservation;
            // Setting Text here raises TextChanged, but the value already matches, so no save
            // happens.
            if (IsInitialized)
            {
                textbox_ri.Text = ProcessParam.CalibrationIR.IMAGENAME;
            }
        }
        #endregion

        #region sauvegarde source
        private void textbox_ri_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Skips edits made before an observation is attached; the save runs only when the name
            // actually differs.
            if(OBSERVATION!=null)
                if (ProcessParam.CalibrationIR.IMAGENAME != textbox_ri.Text)
                {
                    ProcessParam.CalibrationIR.IMAGENAME = textbox_ri.Text;
                    OBSERVATION.Save();
                }
        }
        #endregion
        #region processeur
        private void button_selectRI_Click(object sender, RoutedEventArgs e)
        {
            FileInfo NEW_TARGET_FILE;
            if (!RallazoFileDlg.ShowDialog(true, RallazoFileDlg.Filter_All, false, "", out NEW_TARGET_FILE)) return;
            // Only the file name is kept, not its directory; assigning Text triggers the
            // store-and-save in the TextChanged handler.
            textbox_ri.Text = NEW_TARGET_FILE.Name;
        }
        private void button_changeCoef_Click(object sender, RoutedEventArgs e)
        {
        }
        #endregion
    }
}
