/*
 * Relays progress, status text and cancellation between a background job and a UI that implements
 * the callback interfaces. All state is static, so only one job is tracked at a time. Callers set
 * CallbackTarget, call InitializeCancel with the worker and its DoWork arguments, and call
 * InitializeProgress before any UpdateProgress. When the target also implements the extended
 * interface, stage and per-stage progress go to two separate bars. Otherwise they are combined
 * into one percentage.
 */
using System;
using System.ComponentModel;

namespace Ralritras.MotionControl.Tools.Common
{
    public class BackgroundProcessing
    {
        private static IBackgroundProcessingUI _callbackTarget;
        /// <summary>
        /// _stages and _values must be set nonzero by InitializeProgress before progress is
        /// reported, since both are used as divisors.
        /// </summary>
        private static int _total, _values, _stage, _stages;
        private static BackgroundWorker _worker;
        private static DoWorkEventArgs _args;

        public static IBackgroundProcessingUI CallbackTarget
        {
            get { return _callbackTarget; }
            set { _callbackTarget = value; }
        }

        public static void UpdateTitle(String title, String data = null)
        {
            if (_callbackTarget != null)
            {
                _callbackTarget.Title = title;
                // Null or empty data shows as an empty string, but the raw argument still decides
                // the display state, so only a null data keeps a single status line.
                _callbackTarget.Data = String.IsNullOrEmpty(data) ? "" : data;
                SetDisplayState(data);
            }
        }

        private static void SetDisplayState(String data)
        {
            // The display state only moves forward: from no status to single or double, and from
            // single to double, never back.
            if (DisplayState == BackgroundProcessStates.NoStatus)
            {
                DisplayState = data == null ? BackgroundProcessStates.SingleStatus : BackgroundProcessStates.DoubleStatus;
            }
            else if (data != null && DisplayState == BackgroundProcessStates.SingleStatus)
            {
                DisplayState = BackgroundProcessStates.DoubleStatus;
            }
        }

        private static BackgroundProcessStates _displayState;

        public static BackgroundProcessStates DisplayState
        {
            get { return _displayState; }
            set
            {
                _displayState = value;
                // When we have extended UI, pass the request through to progress display.
                var callback = _callbackTarget as IBackgroundProcessingUIEx;
                if (callback != null) callback.ProgressDisplay = value;
            }
        }

        public static void UpdateData(String data)
        {
            if (_callbackTarget != null)
            {
                // While the worker has a pending cancellation, any status text is replaced by a
                // fixed cancelling message.
                _callbackTarget.Data = CancellationPending ? "Cancelling..." : data;
                SetDisplayState(data);
            }
        }

        public static void UpdateValues(int values)
        {
            if (_callbackTarget != null)
            {
                _values = values;
                // The total is rebuilt from the stage count already set, e.g. 3 stages with 20
                // values gives 60.
                _total = _stages * values;
            }
        }

        public static void InitializeCancel(BackgroundWorker worker, DoWorkEventArgs args)
        {
            _worker = worker;
            _args = args;
        }

        public static bool Cancel
        {
            get
            {
                if (_args == null)
                    return false;
                return _args.Cancel;
            }
            set
            {
                // The setter acts only on a change, and setting true also posts a status message
                // through UpdateData.
                if (_args != null && _args.Cancel != value)
                {
                    _args.Cancel = value;
                    if (_args.Cancel) UpdateData("Cancellation Pending...");
                }
            }
        }

        public static bool CancellationPending
        {
            get
            {
                if (_worker == null)
                    return false;
                return _worker.CancellationPending;
            }
        }

        public class ProcessParameters
        {
            private readonly Boolean _canCancel = false;
            private readonly Boolean _hasProgress = true;

            public ProcessParameters()
            {
                // The parameterless form turns off both options, overriding the field initializer
                // that set progress on.
                _canCancel = false;
                _hasProgress = false;
            }

            public ProcessParameters(Boolean canCancel, Boolean hasProgress)
            {
                _canCancel = canCancel;
                _hasProgress = hasProgress;
            }

            public Boolean CanCancel { get { return _canCancel; } }
            public Boolean HasProgress { get { return _hasProgress; } }
        }

        public static void InitializeProgress(int stages, int values, int initialStage = 0)
        {
            if (_callbackTarget != null)
            {
                _stages = stages;
                _values = values;
                _total = stages * values;
                _stage = initialStage;
                _callbackTarget.ProgressUpdate = 0;
                // A single stage uses one progress bar; two or more stages request a second bar.
                DisplayState = stages < 2 ? BackgroundProcessStates.SingleProgress : BackgroundProcessStates.DoubleProgress;
            }
        }

        public static void IncrementStage()
        {
            // The stage is clamped to the last one, e.g. with 3 stages it stops at 2, so the stage
            // bar reads 2*100/3 = 66 rather than 100.
            _stage = Math.Min(_stage + 1, _stages - 1);
            var callback = _callbackTarget as IBackgroundProcessingUIEx;
            if (callback != null)
            {
                callback.ProgressUpdate2 = _stage * 100 / _stages;
                callback.ProgressUpdate1 = 0;
            }
        }

        public static void UpdateProgress(int value)
        {
            if (_callbackTarget != null)
            {
                var callback = _callbackTarget as IBackgroundProcessingUIEx;
                if (callback != null)
                {
                    // The extended UI gets the percentage within the current stage, e.g. value 5
                    // of 10 gives 50.
                    callback.ProgressUpdate1 = value * 100 / _values;
                }
                else
                {
                    // The basic UI gets overall progress clamped to 0..100, e.g. 3 stages of 10
                    // values at stage 1 with value 5 gives 100*(10+5)/30 = 50.
                    _callbackTarget.ProgressUpdate = Math.Max(Math.Min((int)(100.0 * (_stage * _values + value) / _total), 100), 0);
                }
            }
        }

        public static int Stages
        {
            get { return _stages; }
        }
    }
}
