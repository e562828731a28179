/*
 * Dialog that hosts the calibration control uc_calib and closes with DialogResult true when that
 * control's commons raise DataChanged. SetContext passes the control a duplicate of the
 * observation context.
 */
using System;

using MilaVio.Common.Log;
using MilaVio.Observation.Process;
using MilaVio.Observation.Process.Params;
using MilaVio.Observation.Process.Results;
using MilaVio.Observation.Common;
using MilaVio.Common.Tools;

namespace MilaVio.Observation.Process.Step.CalibrationDetection
{
    public partial class Window_CalibrationDetection : IUiObsCommons
    {
        private UcCommons m_commons;

        public UcCommons Commons
        {
            get { return m_commons; }
            // Only Viewer is copied into the existing m_commons; the instance created in the
            // constructor is never replaced.
            set { m_commons.Viewer = value.Viewer; }
        }

        // ********************************************************************

        public Window_CalibrationDetection()
        {
            // The commons must exist before InitializeComponent, because the Commons getter
            // returns m_commons.
            m_commons = new UcCommons(OnObservationAccessibilityChanged);
            InitializeComponent();
            this.uc_calib.Commons.DataChanged += Uc_calib_OnOk;
        }

        public void SetContext(UiContext_Observation context, object stepParams_calibXeShel)
        {
            this.Commons.UiContext = context.Duplicate(true);
            // The child control is handed the duplicated context that is now stored on this
            // window's commons.
            this.uc_calib.SetContext(this.Commons.UiContext, null);
        }

        public void Refresh()
        {
            this.uc_calib.Refresh();
        }

        /// <summary>
        /// Accessibility changes are not acted on here.
        /// </summary>
        public void OnObservationAccessibilityChanged(object sender, AccessEventArgs args)
        {
        }

        // ********************************************************************

        private void Uc_calib_OnOk(object sender, EventArgs e)
        {
            // In WPF, setting DialogResult closes a window opened with ShowDialog and returns this
            // value to the caller.
            this.DialogResult = true;
        }

        private void Uc_calib_OnCancel(object sender, EventArgs e)
        {
            this.DialogResult = false;
        }
    }


}
