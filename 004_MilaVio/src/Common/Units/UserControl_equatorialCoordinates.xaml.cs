/*
 * Code-behind for a XAML user control. InitializeComponent builds the markup's elements, and only
 * then can LoadStrings fill the label_RA and label_DEC captions from localized strings.
 */
using System.Windows;
using System.Windows.Controls;
using MilaVio.Resources.Localization;

namespace MilaVio.Common.Units
{
    /// <summary>
    /// Logique d'interaction pour UserControl_equatorialCoordinates.xaml
    /// </summary>
    public partial class UserControl_equatorialCoordinates : UserControl
    {
        public UserControl_equatorialCoordinates()
        {
            InitializeComponent();
            LoadStrings();
        }

        void LoadStrings()
        {
            label_RA.Content = RallazoStrings.UCEqCoord_RA;
            label_DEC.Content = RallazoStrings.UCEqCoord_DEC;
        }
    }
}
