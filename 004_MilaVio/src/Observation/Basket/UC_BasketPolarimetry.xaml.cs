/*
 * Shows a polarimetry basket header's angle in a label.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace MilaVio.Observation.Basket
{
    /// <summary>
    /// Interaction logic for UC_BasketPolarimetry.xaml
    /// </summary>
    public partial class UC_BasketPolarimetry : UserControl
    {
        public UC_BasketPolarimetry()
        {
            InitializeComponent();
        }

        private void UserControl_Initialized(object sender, EventArgs e)
        {
            

        }

        /// <summary>
        /// The angle is copied as text once, so later changes to ANGLE show only after SetSource is
        /// called again.
        /// </summary>
        public void SetSource(BasketHeaderPolarimetry header)
        {
            label_angle.Content = header.ANGLE.ToString();
        }
    }
}
