/*
 * Sets its own instance as DataContext so bindings in its markup reach LABEL, a plain property
 * without change notification.
 */
using System.Windows;
using System.Windows.Controls;
using MilaVio;

namespace MilaVio.Common.Tools
{
    /// <summary>
    /// Logique d'interaction pour UserControl_Separator.xaml
    /// </summary>
    public partial class UserControl_Separator : UserControl
    {

        public string LABEL { set; get; }

        public UserControl_Separator()
        {
            InitializeComponent();
            this.DataContext = this;
        }
    }
}
