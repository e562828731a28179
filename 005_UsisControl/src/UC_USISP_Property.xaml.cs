/*
 * Shows one property row: name, description and a details line, plus a child editor picked by the
 * property's data type and placed in a content control. SetSource fills the labels, reuses the
 * current child when it handles the same data type or else builds a new one and subscribes to it,
 * then binds the child to the property. Orders and target changes from the child are raised again
 * from this control with the child as sender. Source updates refresh the name and description on
 * the UI thread, while the details line is set only by SetSource.
 */
using System;
using System.Windows.Controls;
using USIS.Message;
using USIS.Property;

namespace UsisControl
{
    /// <summary>
    /// Logique d'interaction pour UC_USISP_Property.xaml
    /// </summary>
    public partial class UC_USISP_Property : UserControl, IUC_USISP
    {
        public event EventHandler<USIS_OrderMessage> OrderRequest;
        public event EventHandler<USIS_Property> TargetParameterChanged;
        public event EventHandler<USIS_Property> EnabledParameterChanged;
        public USIS_Property Property { get; set; }

        private bool ServerMode = false;

        public UC_USISP_Property(bool server_mode = false)
        {
            ServerMode = server_mode;
            InitializeComponent();
            LoadStrings();
        }

        private void LoadStrings()
        {
            // Any culture other than French gets English; e.g. "fr-CA" gives "fr" and so "Nom".
            // FillUi replaces this text once a property is set.
            bool eng = System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName == "fr" ? false : true;
            label_name.Content = eng ? "Name" : "Nom";
        }

        private void FillUi()
        {
            if (Property == null)
            {
                return;
            }
            label_name.Content = Property.UiName;
            label_description.Content = Property.Description;
            // The description also shows as a tooltip on the name.
            label_name.ToolTip = Property.Description;
        }

        public void SetSource(USIS_Property property)
        {
            Property = property;
            FillUi();
            // Only enumerators and values get a details line: the selected entry's description, or
            // the range as in "Range: 0->100" with the resource's text; switches and texts leave
            // it unchanged.
            switch (property.DataType)
            {
                case USIS_PropertyDataType.Enumerator:
                    USIS_Enumerator enum_source = property as USIS_Enumerator;
                    label_details.Content = enum_source?.SelectedItem?.Description;
                    break;

                case USIS_PropertyDataType.Value:
                    USIS_Value value_source = property as USIS_Value;
                    label_details.Content = $"{UsisControl.Resources.UsisControlResource.Range}: {value_source.Min}->{value_source.Max}";
                    break;
            }
            label_description.Content = Property.Description;

            IUC_USISP target = contentcontrol_property.Content as IUC_USISP;

            // A child of the same data type is reused with the subscriptions it already has, so
            // each child is subscribed to once.
            if (target == null || target.Property.DataType != property.DataType)
            {
                switch (property.DataType)
                {
                    case USIS_PropertyDataType.Enumerator:
                        target = new UC_USISP_Enumerator(ServerMode);
                        break;

                    case USIS_PropertyDataType.Switch:
                        target = new UC_USISP_Switch(ServerMode);
                        break;

                    case USIS_PropertyDataType.Text:
                        target = new UC_USISP_Text(ServerMode);
                        break;

                    case USIS_PropertyDataType.Value:
                        target = new UC_USISP_Value(ServerMode);
                        break;
                }

                target.OrderRequest += OnOrderRequest;
                target.TargetParameterChanged += OnTargetParameterChanged;
            }

            // Makes later source updates refresh the name and description; the child keeps its own
            // subscription for its value display.
            property.DataUpdated += OnSourceDataUpdated;

            // The child is bound before it is put on screen.
            target.SetSource(property);
            contentcontrol_property.Content = target;
        }

        private void OnSourceDataUpdated(object sender, EventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                // DataUpdated may come from another thread, so the call is queued to the
                // dispatcher and re-entered there.
                Dispatcher.InvokeAsync(() => { OnSourceDataUpdated(sender, e); });
                return;
            }
            FillUi();
        }

        private void OnOrderRequest(object sender, USIS_OrderMessage request)
        {
            // The sender stays the child editor that made the request.
            OrderRequest?.Invoke(sender, request);
        }

        private void OnTargetParameterChanged(object sender, USIS_Property property)
        {
            TargetParameterChanged?.Invoke(sender, property);
        }

        private void OnEnabledTargetParameterChanged(object sender, USIS_Property property)
        {
            EnabledParameterChanged?.Invoke(sender, property);
        }

        public void UpdateTargetParameters(USIS_Property target_data)
        {
            // Before the first SetSource there is no child and the call does nothing.
            IUC_USISP target = contentcontrol_property.Content as IUC_USISP;
            if (target == null)
            {
                return;
            }
            target.UpdateTargetParameters(target_data);
        }
    }
}
