/*
 * Lets the user pick a wavelength calibration method for one order and edit its parameters, all
 * stored in a ProcessStepParams_CalibrationX_SingleOrder held as the control's DataContext.
 * SetSource fills the combo box with the methods available for a process id and selects the stored
 * one. The selection handler then gets that method's parameters from the running context, shows
 * the matching child editor and hands it the method parameters. Each editor's ParamsChanged copies
 * its values back and enables Set, and pressing Set copies them once more, raises this control's
 * ParamsChanged and disables the button.
 */
using MilaVio.Common.Context;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using MilaVio.Observation.Process.Params;
using MilaVio.Observation.Process.Step.CalibX.SetLine;

namespace MilaVio.Observation.Process.Step.CalibX
{
    /// <summary>
    /// Logique d'interaction pour UC_CalibXAuto_DefaultParams.xaml
    /// </summary>
    public partial class UC_CalibXAuto_DefaultParams : UserControl
    {
        /// <summary>
        /// Backed by DataContext, so bindings and this property see the same object; it reads as
        /// null when DataContext is unset or holds another type.
        /// </summary>
        public ProcessStepParams_CalibrationX_SingleOrder CALIBRATION_PARAMETERS
        {
            get
            {
                return DataContext as ProcessStepParams_CalibrationX_SingleOrder;
            }
            set
            {
                DataContext = value;
            }
        }
        public event EventHandler ParamsChanged;

        /// <summary>
        /// The three editors are built once and reused on every selection, so values typed into one
        /// survive switching to another method and back; only one at a time sits in
        /// uc_method_parameters.
        /// </summary>
        UC_CalibXAuto_Params m_ucCalibXAuto = new UC_CalibXAuto_Params();
        UC_CalibXAutoTwoPass_DefaultParams m_ucCalibXTwoPassAuto = new UC_CalibXAutoTwoPass_DefaultParams();
        UC_CalibXAuto_SetLine m_ucCalibXSetLine = new UC_CalibXAuto_SetLine();
        /// <summary>
        /// Kept for the control's lifetime and passed, keyed by method, to
        /// GetCalibrationDefaultParameters on every selection; the 3 is only an initial capacity.
        /// </summary>
        Dictionary<EWavelengthCalibrationMethod, ProcessStepParams> m_dic_saved_parameters = new Dictionary<EWavelengthCalibrationMethod, ProcessStepParams>(3);


        public UC_CalibXAuto_DefaultParams()
        {
            InitializeComponent();

            m_ucCalibXAuto.ShowDetails(false);
            m_ucCalibXAuto.ParamsChanged += OnAutomaticCalibrationParametersChanged;
            m_ucCalibXTwoPassAuto.ParamsChanged += OnTwoPassesCalibrationParametersChanged;
            m_ucCalibXSetLine.ParamsChanged += OnSetLineCalibrationParametersChanged;
        }

        public void SetSource(ProcessStepParams_CalibrationX_SingleOrder calibration_parameters, RallazoProcessId process_id)
        {
            CALIBRATION_PARAMETERS = calibration_parameters;
            combobox_calibration_type.Items.Clear();

            if (CALIBRATION_PARAMETERS == null)
            {
                uc_method_parameters.Content = null;
                return;
            }

            var lst_methods = ProcessFactory.GetProcessCalibrationMethodAvailable(process_id);
            foreach (var method in lst_methods)
            {
                int index = combobox_calibration_type.Items.Add(new ComboBoxItem() { Content = (new WavelengthCalibrationMethod(method)).UI_Name(), DataContext = method });
                if (method == CALIBRATION_PARAMETERS.Method)
                {
                    // Setting SelectedIndex raises SelectionChanged, which loads the parameters
                    // and shows the editor for the stored method; if the stored method is not in
                    // the available list, nothing is selected and no editor appears.
                    combobox_calibration_type.SelectedIndex = index;
                }
            }
        }

        /// <summary>
        /// Like the other two handlers, this expects SetSource to have stored a non-null object; it
        /// switches Method to match the editor that fired, so the Set click later reads from that
        /// same editor.
        /// </summary>
        void OnAutomaticCalibrationParametersChanged(object sender, EventArgs e)
        {
            CALIBRATION_PARAMETERS.Method = EWavelengthCalibrationMethod.automatic;
            CALIBRATION_PARAMETERS.MethodParams = m_ucCalibXAuto.PARAMETERS_CALIBX_AUTO;

            button_set.IsEnabled = true;
        }

        void OnTwoPassesCalibrationParametersChanged(object sender, EventArgs e)
        {
            CALIBRATION_PARAMETERS.Method = EWavelengthCalibrationMethod.automatic_two_pass;
            CALIBRATION_PARAMETERS.MethodParams = m_ucCalibXTwoPassAuto.PARAMETERS_CALIBX_AUTO;

            button_set.IsEnabled = true;
        }

        void OnSetLineCalibrationParametersChanged(object sender, EventArgs e)
        {
            CALIBRATION_PARAMETERS.Method = EWavelengthCalibrationMethod.set_line;
            CALIBRATION_PARAMETERS.MethodParams = m_ucCalibXSetLine.PARAMETERS_CALIBX_SETLINE;

            button_set.IsEnabled = true;
        }

        private void button_set_Click(object sender, RoutedEventArgs e)
        {
            // Manual has no case, so MethodParams is left as it is and only the event is raised;
            // the automatic editors are read through GetParams, while set_line reuses the property
            // its change handler copies.
            switch (CALIBRATION_PARAMETERS.Method)
            {
                case EWavelengthCalibrationMethod.automatic:
                    {
                        CALIBRATION_PARAMETERS.MethodParams = m_ucCalibXAuto.GetParams();
                    } break;
                case EWavelengthCalibrationMethod.automatic_two_pass:
                    {
                        CALIBRATION_PARAMETERS.MethodParams = m_ucCalibXTwoPassAuto.GetParams();
                    }
                    break;
                case EWavelengthCalibrationMethod.set_line:
                    {
                        CALIBRATION_PARAMETERS.MethodParams = m_ucCalibXSetLine.PARAMETERS_CALIBX_SETLINE;
                    }
                    break;
            }

            // Raised with the button as sender, not this control.
            ParamsChanged?.Invoke(sender, e);
            button_set.IsEnabled = false;
        }

        private void combobox_calibration_type_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (combobox_calibration_type.SelectedItem == null)
            {
                return;
            }

            var selected_item = combobox_calibration_type.SelectedItem as ComboBoxItem;
            EWavelengthCalibrationMethod method = (EWavelengthCalibrationMethod)selected_item.DataContext;

            ProcessStepParams_CalibrationX_SingleOrder new_calibx_params;
            RallazoRunningContext.Instance.GetCalibrationDefaultParameters(CALIBRATION_PARAMETERS, method, m_dic_saved_parameters, out new_calibx_params);

            // Compares the method before replacement with the one returned: switching from
            // automatic to set_line gives true and enables Set, while the selection SetSource
            // makes for the stored method gives false when the returned object keeps that method,
            // so loading alone leaves the button unchanged.
            bool has_changed = CALIBRATION_PARAMETERS.Method != new_calibx_params.Method;

            // From here on DataContext, and so CALIBRATION_PARAMETERS, holds the object
            // GetCalibrationDefaultParameters returned, and every later edit goes into that
            // object.
            CALIBRATION_PARAMETERS = new_calibx_params;
            switch (method)
            {
                case EWavelengthCalibrationMethod.manual:
                    {
                        uc_method_parameters.Content = null;
                    }
                    break;
                case EWavelengthCalibrationMethod.automatic:
                    {
                        uc_method_parameters.Content = m_ucCalibXAuto;

                        m_ucCalibXAuto.SetSource(CALIBRATION_PARAMETERS.MethodParams as ProcessStepParams_CalibrationX_SingleOrder_Auto);
                    }
                    break;
                case EWavelengthCalibrationMethod.automatic_two_pass:
                    {
                        uc_method_parameters.Content = m_ucCalibXTwoPassAuto;

                        m_ucCalibXTwoPassAuto.SetSource(CALIBRATION_PARAMETERS.MethodParams as ProcessStepParams_CalibrationX_TwoPass);
                    }
                    break;
                case EWavelengthCalibrationMethod.set_line:
                    {
                        uc_method_parameters.Content = m_ucCalibXSetLine;

                        m_ucCalibXSetLine.SetSource(CALIBRATION_PARAMETERS.MethodParams as ProcessStepParams_CalibrationX_SetLine);
                    }
                    break;
            }

            if (has_changed)
            {
                button_set.IsEnabled = true;
            }
        }
    }
}
