/*
 * Lets the user edit an IP address and port: SetSource shows an existing connection object and
 * keeps a reference to it, and GetConnexionParameters writes the text boxes back into that same
 * object and returns it.
 */
using System.Windows.Controls;
using System.IO.Ports;
using System.Windows;

namespace MilaVio.Common.Com
{
    /// <summary>
    /// Logique d'interaction pour UC_IP.xaml
    /// </summary>
    public partial class UC_IP : UserControl
    {
        private ConnexionParameters_IP CONNEXION { get; set; } = new ConnexionParameters_IP();

        public UC_IP()
        {
            InitializeComponent();
        }

        public void SetSource(ConnexionParameters_IP connexion)
        {
            CONNEXION = connexion;

            textbox_address.Text = connexion.IpAddress;
            textbox_port.Text = connexion.Port.ToString();
        }

        public ConnexionParameters_IP GetConnexionParameters()
        {
            CONNEXION.IpAddress = textbox_address.Text;
            int res;
            // Port text that does not parse as an integer leaves the previous Port value in place.
            if (int.TryParse(textbox_port.Text, out res)) { CONNEXION.Port = res; }

            return CONNEXION;
        }
    }
}
