using MilaVio.Common.Tools;
using System;
using System.Windows.Controls;

namespace MilaVio.Device.USIS
{
  /// <summary>
  /// Shows the name and the current value of one USIS property, kept up to date as the device
  /// model receives replies.
  /// </summary>
  public partial class UC_UsisMonitorItem : UserControl
  {
    private global::USIS.Property.USIS_Property m_property;

    public UC_UsisMonitorItem()
    {
      InitializeComponent();
    }

    public void SetSource(global::USIS.Property.USIS_Property property)
    {
      if (m_property != null)
        m_property.DataUpdated -= OnDataUpdated;
      m_property = property;
      m_property.DataUpdated += OnDataUpdated;
      label_name.Content = RallazoUiTools.TxtToLabel(property.UiName);
      label_name.ToolTip = property.Description;
      RefreshValue();
    }

    private void RefreshValue()
    {
      string unit = (m_property as global::USIS.Property.USIS_Value)?.Unit ?? "";
      label_value.Content = RallazoUiTools.TxtToLabel((m_property.GetAttributeValueUiName(global::USIS.Property.Base.EUSIS_Attribute.Value) + " " + unit).Trim());
    }

    /// <summary>
    /// Replies arrive on the communication thread; the label is updated on the UI thread.
    /// </summary>
    private void OnDataUpdated(object sender, EventArgs e)
    {
      if (!Dispatcher.CheckAccess())
      {
        Dispatcher.InvokeAsync(RefreshValue);
        return;
      }
      RefreshValue();
    }
  }
}
