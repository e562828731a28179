/*
 * Panel for a file-based response source, showing a name in its label.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Win32;
using MilaVio.Common;
using MilaVio.Common.Tools;
using System.Collections.Concurrent;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Status;

namespace MilaVio.Observation.Process.Step.CalibY.ResponseBuilder
{
    /// <summary>
    /// Logique d'interaction pour UC_Source_File.xaml
    /// </summary>
    public partial class UC_Source_File : UserControl
    {
        public UC_Source_File()
        {
            InitializeComponent();
        }

        public void SetSource(string name)
        {
            // The text passes through RallazoUiTools.TxtToLabel before display, and the control
            // does not keep the name.
            label_file.Content = RallazoUiTools.TxtToLabel(name);
        }

        
    }
}
