/*
 * Panel for an echelle response source. It keeps the source object and shows the name of the
 * source's observation. Call Init after construction; until then Source and Observation are null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Win32;
using MilaVio.Common;
using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using System.Collections.Concurrent;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;
using MilaVio.Observation.Process.Status;

namespace MilaVio.Observation.Process.Step.CalibY.ResponseBuilder
{
    public partial class UC_Source_eShel : UserControl
    {
        ResponseEditorSource_ObservationEchelle Source { get; set; }

        /// <summary>
        /// Null when no source is set or the source has no observation.
        /// </summary>
        RallazoObservation Observation => Source?.Observation;

        public UC_Source_eShel()
        {
            InitializeComponent();
            LoadStrings();
        }

        public void Init(ResponseEditorSource_ObservationEchelle source)
        {
            Source = source;

            // The label is left unchanged when the source has no observation.
            if (Observation != null)
                label_observation.Content = RallazoUiTools.TxtToLabel(Observation.Name);
        }

        void LoadStrings() { }
    }
}
