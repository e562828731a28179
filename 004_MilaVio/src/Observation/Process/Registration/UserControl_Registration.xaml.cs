/*
 * Edits an observation's registration settings and launches registration computations for its
 * baskets. SetSource binds the panel to a RallazoObservation, copies its imaging registration
 * parameters into the text boxes and check boxes, and fills the list with one
 * UserControl_NavigateBasketProcess per pre-process basket. Edits flow back into the shared
 * ProcessParams_Imaging and are persisted with OBSERVATION.Save. A compute request from any list
 * item disables the buttons of every item, starts the observation's compute process and runs the
 * registration on a BackgroundWorker, whose completion is passed back to the UI thread through the
 * dispatcher. Accessibility changes of the bound observation switch the items' buttons through the
 * dispatcher too.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Threading;
using System.IO;
using MilaVio.Common.Tools;
using MilaVio.Common.Log;
using MilaVio.Config;
using MilaVio.Common.Context;
using MilaVio.Resources.Localization;
using MilaVio.Img;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Process.Params;
using MilaVio.Observation.Process.Common;

namespace MilaVio.Observation.Process.Registration
{
    /// <summary>
    /// Logique d'interaction pour UserControl_Registration.xaml
    /// </summary>
    public partial class UserControl_Registration : System.Windows.Controls.UserControl
    {
        UserControl_FreeDesk m_clientFrame;
        /// <summary>
        /// The setter pushes the frame to every item already in the list, and SetSource hands the
        /// current frame to each item it creates, so the frame can be set before or after
        /// SetSource.
        /// </summary>
        public UserControl_FreeDesk ClientFrame
        {
            get { return m_clientFrame; }
            set
            {
                m_clientFrame = value;
                foreach (UserControl_NavigateBasketProcess l_craton in listbox_main.Items)
                {
                    l_craton.ClientFrame = value;
                }
            }
        }

        /// <summary>
        /// Kept in a field so that SetSource can remove the same delegate instance from the
        /// previous observation's AccessibilityChanged event.
        /// </summary>
        AccessEventHandler m_observationAccessibilityChangedEventHandler;
        RallazoObservation OBSERVATION { get; set; }
        /// <summary>
        /// Null when there is no observation or its ProcessParams is not a ProcessParams_Imaging;
        /// the handlers below dereference it without a check, so they rely on imaging parameters
        /// being present.
        /// </summary>
        ProcessParams_Imaging ProcessParam { get { return OBSERVATION == null ? null : OBSERVATION.ProcessParams as ProcessParams_Imaging; } }
        public event EventHandler StatusChanged;

        /// <summary>
        /// The placeholder observation with imaging parameters is created before
        /// InitializeComponent, so ProcessParam is not null for any handler raised while the XAML
        /// loads.
        /// </summary>
        public UserControl_Registration()
        {
            m_observationAccessibilityChangedEventHandler = new AccessEventHandler(OnObservationAccessibilityChanged);
            OBSERVATION = new RallazoObservation();
            OBSERVATION.ProcessParams = new ProcessParams_Imaging();
            InitializeComponent();
        }
        /// <summary>
        /// Resets the process status from the geometry step onward, saves the observation, then
        /// raises StatusChanged with null event args.
        /// </summary>
        void NotifyStatusChanged()
        {
            OBSERVATION.ProcessResults.STATUS_MGR.Reset(ERallazoProcessStep.geometry);
            OBSERVATION.Save();
            if (StatusChanged != null)
            {
                StatusChanged(this, null);
            }
        }

        public override string ToString()
        {
            return RallazoStrings.UC_Process_HeaderRegistration;
        }
        /// <summary>
        /// p_inObs must not be null. The accessibility handler is moved only when the observation
        /// changes; removing it from the constructor's placeholder, which never subscribed it, has
        /// no effect. A call with the same observation just refreshes the controls and rebuilds the
        /// list.
        /// </summary>
        public void SetSource(RallazoObservation p_inObs)
        {
            if (OBSERVATION != p_inObs)
            {
                if (OBSERVATION != null)
                {
                    OBSERVATION.ACCESSIBILITY.AccessibilityChanged -= m_observationAccessibilityChangedEventHandler;
                }
                OBSERVATION = p_inObs;
                OBSERVATION.ACCESSIBILITY.AccessibilityChanged += m_observationAccessibilityChangedEventHandler;
            }

            // Assigning Text raises the TextChanged handlers below, which compare the parsed text
            // with the stored parameter and save only when they differ.
            textbox_lesserSquare_delta.Text = ProcessParam.Registration.LesserSquare_DELTA.ToString("0.00");
            textbox_lesserSquare_oversampling.Text = ProcessParam.Registration.LesserSquare_OVERSAMPLING.ToString();
            checkbox_crop.IsChecked = ProcessParam.Registration.Crop;




            // The list is rebuilt from scratch on each call.
            listbox_main.Items.Clear();

            List<RallazoBasket> l_basketList = p_inObs.Baskets.GetBasket_PreProcess();
            foreach (RallazoBasket l_basket in l_basketList)
            {
                UserControl_NavigateBasketProcess l_control = new UserControl_NavigateBasketProcess();
                // Single and all-basket compute requests share one handler; the basket image ID
                // carried by the event args decides what gets computed.
                l_control.ComputeClicked += new BasketImageEventHandler(button_compute_Click);
                l_control.ComputeAllClicked += new BasketImageEventHandler(button_compute_Click);
                l_control.IndexChanged += new BasketImageEventHandler(uc_imageindex_IndexChanged);

                // Each item works from the preprocess output toward the registration step.
                l_control.SetSource(OBSERVATION, l_basket, ERallazoProcessStep.preprocess, ERallazoProcessStep.registration);
                l_control.ClientFrame = ClientFrame;
                listbox_main.Items.Add(l_control);
            }

            // The intercorrelation box ends up checked only when registration is activated and its
            // mode is Intercorrelation; any other mode leaves it unchecked.
            checkbox_interco.IsChecked = false;
            if (ProcessParam.Registration.Activated)
            {
                ERegistrationType l_registrationType = ProcessParam.Registration.Mode;

                switch (l_registrationType)
                {
                    case ERegistrationType.Intercorrelation:
                        checkbox_interco.IsChecked = true;
                        break;
                    default:
                        break;
                }

            }

            checkbox_lesserSquare.IsChecked = ProcessParam.Registration.UseLesserSquare;
        }
        /// <summary>
        /// The update is queued on the dispatcher so the item buttons are changed on the UI thread
        /// whatever thread raises the event; before initialization the event is ignored.
        /// </summary>
        public void OnObservationAccessibilityChanged(object sender, AccessEventArgs args)
        {
            if (IsInitialized)
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    foreach (UserControl_NavigateBasketProcess l_item in listbox_main.Items)
                    {
                        l_item.SetButtonEnabledStates(args.Accessible);
                    }
                }));
            }
        }
        private void UpdateHID()
        {
            if (!IsInitialized)
                return;
        }

        private void uc_imageindex_IndexChanged(object sender, BasketImageEventArgs e)
        {
        }



        /// <summary>
        /// Checking sets Activated to true and forces Mode to Intercorrelation, while unchecking
        /// sets Activated to false and leaves Mode as it was. For example, checking it while
        /// Activated is false and Mode is something else changes both values. Saving and the status
        /// reset happen only when at least one value changed.
        /// </summary>
        private void checkbox_interco_Click(object sender, RoutedEventArgs e)
        {
            bool l_report = false;
            if (ProcessParam.Registration.Activated != checkbox_interco.IsChecked.Value)
            {
                ProcessParam.Registration.Activated = checkbox_interco.IsChecked.Value;
                l_report = true;
            }

            if (checkbox_interco != null)
            {
                if (checkbox_interco.IsChecked.Value && ProcessParam.Registration.Mode != ERegistrationType.Intercorrelation)
                {
                    ProcessParam.Registration.Mode = ERegistrationType.Intercorrelation;
                    l_report = true;
                }
            }



            if (l_report)
            {
                // For processes of any type other than Acquire the observation is saved here;
                // NotifyStatusChanged then saves it again after resetting the status, in every
                // case.
                if (OBSERVATION.Context.Process.ID.Type != EObsProcessType.Acquire)
                {
                    OBSERVATION.Save();
                }
                NotifyStatusChanged();
            }

            UpdateHID();
        }

        /// <summary>
        /// The path is the active session folder, a backslash and e.FILENAME; a missing file
        /// returns without any message. When the image library supplies the image, it becomes the
        /// current image of the shared 2D workspace with this observation as context, and it is
        /// shown in ClientFrame under a title built from the observation name and file name, so
        /// ClientFrame must be set.
        /// </summary>
        private void uc_source_DisplayClicked(object sender, RallazoHandler.FileEventArgs e)
        {
            FileInfo l_file = new FileInfo(RallazoRunningContext.Instance.ActiveSession.Folder.FullName + @"\" + e.FILENAME);
            if (!l_file.Exists)
                return;

            RallazoImageAcq l_img = null;

            if (RallazoImageLibrary.Instance.GetImage(l_file.FullName, out l_img))
            {
                RallazoRunningContext.Instance.IMAGE_WS_2D.SetCurrentImage(l_img);
                RallazoRunningContext.Instance.IMAGE_WS_2D.SetContext(OBSERVATION, null);
                ClientFrame.SetContent(RallazoRunningContext.Instance.IMAGE_WS_2D, String.Format(RallazoStrings.FreeDesk_Registration, OBSERVATION.Name, l_file.Name));
            }

        }

        private void button_compute_Click(object sender, BasketImageEventArgs e)
        {
            foreach (UserControl_NavigateBasketProcess l_item in listbox_main.Items)
            {
                l_item.SetButtonEnabledStates(false);
            }
            ObsProcess p = OBSERVATION.GetComputeProcess(true);

            // The worker reads this BASKET_IMAGE_ID to pick the image to register.
            p.ProcessParam.BASKET_IMAGE_ID = e.ID.Duplicate();


            // When StartProcess returns false, no worker is started.
            if (!p.StartProcess())
                return;

            System.ComponentModel.BackgroundWorker l_BackgroundWorker = new System.ComponentModel.BackgroundWorker();
            l_BackgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(Compute);
            l_BackgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(ProcessFinished);
            l_BackgroundWorker.RunWorkerAsync(p);
        }

        /// <summary>
        /// Runs on the BackgroundWorker thread, so the thread culture is set to the configured
        /// language first. It expects an ObsProcess_Imaging as argument. e.Result is true only when
        /// the registration-step image loads for the basket ID and ComputeRegistration succeeds; an
        /// exception is traced on the observation and yields false.
        /// </summary>
        public void Compute(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Threading.Thread.CurrentThread.CurrentUICulture = RallazoConfig.INSTANCE.Language;
            ObsProcess_Imaging l_process = (ObsProcess_Imaging)e.Argument;

            try
            {
                if (!l_process.LoadProcessedImage(ERallazoProcessStep.registration, l_process.ProcessParam.BASKET_IMAGE_ID))
                {
                    RallazoLogger.LogInfo(RallazoStrings.UC_Registration_Process_SourceImageMissing);
                    e.Result = false;
                    return;
                }

                if (!l_process.ComputeRegistration())
                {
                    RallazoLogger.LogInfo(RallazoStrings.UC_ProcessRegistration_ComputeFailed);
                    e.Result = false;
                }
                else
                {
                    e.Result = true;
                }
            }
            catch (Exception ex)
            {
                l_process.OBSERVATION.ProcessResults.TRACER.Error(String.Format(RallazoStrings.ProcessFailure, RallazoEnum<ERallazoProcessStep>.GetEnumName(ERallazoProcessStep.registration), ex.Message));
                e.Result = false;
            }
            // Reached after the compute and after a caught exception.
            l_process.EndProcess();
        }

        /// <summary>
        /// Raised when the worker ends; the result is unboxed to bool and handled on the dispatcher
        /// thread.
        /// </summary>
        public void ProcessFinished(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                ProcessFinished((bool)e.Result);
            }));
        }
        private void ProcessFinished(bool p_result)
        {
        }

        /// <summary>
        /// Text that does not parse is replaced by the stored delta in two-decimal form, which
        /// raises this handler again. For example, with 0.5 stored, typing "x" resets the text to
        /// "0.50", and nothing is saved when that parses back to 0.5. Typing "0.75" stores 0.75 and
        /// saves.
        /// </summary>
        private void textbox_lesserSquare_delta_TextChanged(object sender, TextChangedEventArgs e)
        {
            Double l_val;
            if (!RallazoConvert.TryParse(textbox_lesserSquare_delta.Text, out l_val))
            {
                textbox_lesserSquare_delta.Text = ProcessParam.Registration.LesserSquare_DELTA.ToString("0.00");
            }
            else
            {
                if (l_val != ProcessParam.Registration.LesserSquare_DELTA)
                {
                    ProcessParam.Registration.LesserSquare_DELTA = l_val;
                    OBSERVATION.Save();
                }
            }
        }
        /// <summary>
        /// Empty or non-integer text, such as after deleting every digit, is replaced by the stored
        /// value, so the box never stays empty. With 2 stored, typing "3" stores 3 and saves.
        /// </summary>
        private void textbox_lesserSquare_oversampling_TextChanged(object sender, TextChangedEventArgs e)
        {
            int l_val;
            if (!int.TryParse(textbox_lesserSquare_oversampling.Text, out l_val))
            {
                textbox_lesserSquare_oversampling.Text = ProcessParam.Registration.LesserSquare_OVERSAMPLING.ToString();
            }
            else
            {
                if (l_val != ProcessParam.Registration.LesserSquare_OVERSAMPLING)
                {
                    ProcessParam.Registration.LesserSquare_OVERSAMPLING = l_val;
                    OBSERVATION.Save();
                }
            }
        }

        /// <summary>
        /// The null check guards against the handler running before the field is assigned. An
        /// indeterminate state with no value is ignored, and saving happens only when the value
        /// actually changes.
        /// </summary>
        private void checkbox_lesserSquare_Checked(object sender, RoutedEventArgs e)
        {
            if (checkbox_lesserSquare != null)
            {
                if (checkbox_lesserSquare.IsChecked.HasValue)
                {
                    if (ProcessParam.Registration.UseLesserSquare != checkbox_lesserSquare.IsChecked.Value)
                    {
                        ProcessParam.Registration.UseLesserSquare = checkbox_lesserSquare.IsChecked.Value;
                        OBSERVATION.Save();
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same pattern as the least-squares box: no value is ignored, and saving
        /// happens only on a real change.
        /// </summary>
        private void checkbox_crop_Click(object sender, RoutedEventArgs e)
        {
            if (checkbox_crop != null)
            {
                if (checkbox_crop.IsChecked.HasValue)
                {
                    if (ProcessParam.Registration.Crop != checkbox_crop.IsChecked.Value)
                    {
                        ProcessParam.Registration.Crop = checkbox_crop.IsChecked.Value;
                        OBSERVATION.Save();
                    }
                }
            }
        }


    }
}
