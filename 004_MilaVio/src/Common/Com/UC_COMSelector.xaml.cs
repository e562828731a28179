/*
 * WPF control for choosing between IP and serial connexion settings. Index 0 of combobox_connexion
 * shows the uc_ip editor, and index 1 shows uc_serial. The control keeps one parameters object per
 * kind, so switching back and forth keeps each side's values. On each selection change,
 * CONNEXION_PARAMETERS is set to the object of the selected kind.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace MilaVio.Common.Com
{
    /// <summary>
    /// Interaction logic for UC_ComSelector.xaml
    /// </summary>
    public partial class UC_ComSelector : UserControl
    {
        public IConnexionParameters CONNEXION_PARAMETERS { get; set; } = null;
        public event EventHandler<IConnexionParameters> ConnexionChanged = null;

        ConnexionParameters_IP _connexion_ip = new ConnexionParameters_IP();
        ConnexionParameters_SerialPort _connexion_port = new ConnexionParameters_SerialPort();

        public UC_ComSelector()
        {
            InitializeComponent();
        }

        public void SetSource(IConnexionParameters connexion_parameters)
        {
            this.CONNEXION_PARAMETERS = connexion_parameters;
            // Numeric and text identifier parameters match no case. The selection stays as it was,
            // and the handler call below then replaces CONNEXION_PARAMETERS with the cached object
            // for that selection.
            switch(connexion_parameters.CONNEXION_TYPE)
            {
                case ConnexionType.IP:
                    _connexion_ip = (ConnexionParameters_IP)connexion_parameters;
                    combobox_connexion.SelectedIndex = 0;
                    break;
                case ConnexionType.Serial:
                    _connexion_port = (ConnexionParameters_SerialPort)connexion_parameters;
                    combobox_connexion.SelectedIndex = 1;
                    break;
            }
            // Setting SelectedIndex to the index it already has raises no SelectionChanged, so the
            // handler is called directly to load the editor.
            combobox_connexion_SelectionChanged(null, null);
        }

        public IConnexionParameters GetConnexionParameters()
        {
            // Any index other than 0, including no selection at all, takes the serial branch.
            if (combobox_connexion.SelectedIndex == 0)
            {
                _connexion_ip = uc_ip.GetConnexionParameters();
                CONNEXION_PARAMETERS = _connexion_ip;
            }
            else
            {
                _connexion_port = uc_serial.GetConnexionParameters();
                CONNEXION_PARAMETERS = _connexion_port;
            }
            return CONNEXION_PARAMETERS; 
        }

        private void combobox_connexion_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignored until the control is initialized, because the editors are used below.
            if (!IsInitialized)
                return;

            switch (combobox_connexion.SelectedIndex)
            {
                case 0: // by IP address
                    this.CONNEXION_PARAMETERS = _connexion_ip;
                    uc_ip.SetSource(_connexion_ip);
                    uc_ip.Visibility = Visibility.Visible;
                    uc_serial.Visibility = Visibility.Collapsed;
                    break;
                case 1: // serial port
                    this.CONNEXION_PARAMETERS = _connexion_port;
                    uc_serial.SetSource(_connexion_port, true);
                    uc_ip.Visibility = Visibility.Collapsed;
                    uc_serial.Visibility = Visibility.Visible;
                    break;
            }
        }

    }
}
