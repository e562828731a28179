/*
 * Holds a vertical list of property rows, one UC_USISP_Property for each added property, and
 * raises their orders and target changes again from its own two events. AddProperty builds a row
 * in the requested mode, binds it to the property, then subscribes to it; Clear removes every row.
 * UpdatePropertyTargetParameters passes new target values to each row whose property name matches.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using USIS.Message;
using USIS.Property;

namespace UsisControl
{
    /// <summary>
    /// Logique d'interaction pour UC_USIS_Properties.xaml
    /// </summary>
    public partial class UC_USIS_Properties : UserControl
    {
        public event EventHandler<USIS_OrderMessage> OrderRequest;
        public event EventHandler<USIS_Property> TargetParameterChanged;
        private List<USIS_Property> Properties = new List<USIS_Property>();

        public UC_USIS_Properties()
        {
            InitializeComponent();

            header_0.Header = UsisControl.Resources.UsisControlResource.Property;
            header_1.Header = UsisControl.Resources.UsisControlResource.Value;
            header_2.Header = UsisControl.Resources.UsisControlResource.Target;
            header_3.Header = UsisControl.Resources.UsisControlResource.Calibration;
            header_4.Header = UsisControl.Resources.UsisControlResource.Description;
            header_5.Header = UsisControl.Resources.UsisControlResource.Infos;
        }

        public void Clear()
        {
            stackpanel_properties.Children.Clear();
            Properties.Clear();
        }

        public void AddProperty(USIS_Property property, bool server_side = false)
        {
            // server_side is passed down so every editor in the row shows its choosing controls
            // even for read-only properties.
            UC_USISP_Property uc = new UC_USISP_Property(server_side);
            if (uc != null)
            {
                // The row is bound before it is subscribed to, so any event raised while binding
                // is not passed on.
                uc.SetSource(property);
                stackpanel_properties.Children.Add(uc);
                uc.OrderRequest += OnOrderRequest;
                uc.TargetParameterChanged += OnTargetParameterChanged;
            }
        }

        public void UpdatePropertyTargetParameters(USIS_Property property)
        {
            // Every child is cast to IUC_USISP, so only rows added by AddProperty may sit in the
            // panel; rows sharing a name are all updated.
            foreach (IUC_USISP upp in stackpanel_properties.Children)
            {
                if (upp.Property.Name != property.Name)
                {
                    continue;
                }
                upp.UpdateTargetParameters(property);
            }
        }

        private void OnOrderRequest(object sender, USIS_OrderMessage request)
        {
            // The sender stays the innermost editor that made the request, not the row.
            OrderRequest?.Invoke(sender, request);
        }

        private void OnTargetParameterChanged(object sender, USIS_Property property)
        {
            // As with orders, the sender and the changed copy are passed on unchanged.
            TargetParameterChanged?.Invoke(sender, property);
        }
    }
}
