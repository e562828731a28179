using System;


using System.Windows;
using System.Windows.Controls;


namespace MilaVio.Observation.Process
{
    /// <summary>
    /// Logique d'interaction pour UserControl_CalibrationAndResponse.xaml
    /// </summary>
    public partial class UserControl_CalibrationAndResponse : UserControl
    {
        public event EventHandler OnStatusChanged;
        public UserControl_CalibrationAndResponse()
        {
            InitializeComponent();
            LoadStrings();

            
        }

        private void LoadStrings()
        {
            this.groupbox_calib.Header = MilaVio.Resources.Localization.RallazoStrings.UCCalibAndResp_groupCalib;
            this.groupbox_Inst_response.Header = MilaVio.Resources.Localization.RallazoStrings.UCCalibAndResp_groupResponse;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Subscribing in Loaded means a second Loaded, as after the control is removed and
            // added again, subscribes the handler twice and doubles the events.
            uc_Calib.OnStatusChanged += OnChildStatusChanged;
            uc_Response.OnStatusChanged += OnChildStatusChanged;
        }

      

        /// <summary>
        /// Mise à jour de la source des données
        /// </summary>
        /// <param name="p_inObservation"></param>
        public void SetObservation(RallazoObservation p_inObservation)
        {
        }

        /// <summary>
        /// gestion des changements d'état pour les controles fils
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnChildStatusChanged(object sender, EventArgs args)
        {
            // Relays either child's change under this control as sender, so listeners need no
            // reference to the children.
            if (this.OnStatusChanged != null)
                this.OnStatusChanged(this, new EventArgs());
        }
    }
}
