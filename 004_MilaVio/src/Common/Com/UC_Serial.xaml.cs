/*
 * Edits serial connection settings. SetSource shows a connection's port name and baud rate and
 * keeps a reference to that object, and GetConnexionParameters writes the text boxes back into it.
 * The refresh button fills the combo box with the system's port names, and a selection is copied
 * into the port text box, which is what gets read back.
 */
using System.Windows.Controls;
using System.IO.Ports;
using System.Windows;



namespace MilaVio.Common.Com
{
    /// <summary>
    /// Logique d'interaction pour UC_Serial.xaml
    /// </summary>
    public partial class UC_Serial : UserControl
    {

        private ConnexionParameters_SerialPort CONNEXION { get; set; } = new ConnexionParameters_SerialPort();

        public UC_Serial()
        {
            InitializeComponent();

        }

        public void SetSource(ConnexionParameters_SerialPort connexion, bool show_baudrate)
        {
            CONNEXION = connexion;

            textbox_port.Text = connexion.Port.ToString();
            textbox_baudrate.Text = connexion.Baudrate.ToString();

            // Collapsed rather than Hidden, so the baud rate row takes no layout space.
            if (show_baudrate) { label_baudrate.Visibility = Visibility.Visible; textbox_baudrate.Visibility = Visibility.Visible; }
            else { label_baudrate.Visibility = Visibility.Collapsed; textbox_baudrate.Visibility = Visibility.Collapsed; }
        }

        public ConnexionParameters_SerialPort GetConnexionParameters()
        {
            CONNEXION.Port = textbox_port.Text;

            int res;
            // Baud rate text that does not parse keeps the previous value, while the port name is
            // taken exactly as typed.
            if (int.TryParse(textbox_baudrate.Text, out res)) { CONNEXION.Baudrate = res; }
            
            return CONNEXION;
        }

        private void button_refresh_com_port_Click(object sender, RoutedEventArgs e)
        {
            string[] ports = SerialPort.GetPortNames();
            combobox_port.Items.Clear();
            foreach (string port in ports) { combobox_port.Items.Add(port); }
        }

        private void combobox_port_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Returns early when nothing string-valued is selected, as when the list is cleared by
            // a refresh.
            if (!(combobox_port.SelectedItem is string port)) { return; }
            textbox_port.Text = port;
        }
    }
}
