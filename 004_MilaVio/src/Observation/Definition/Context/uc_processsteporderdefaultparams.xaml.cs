/*
 * Shows the default parameters of an order's process steps as a list of editor controls and writes
 * edits back into a shared parameter dictionary. SetContext clears the list and, for each step key
 * in the dictionary, hands that step's parameters to the matching editor and adds the editor to
 * the list. An editor's change event then updates the dictionary and raises ParamsChanged. Some
 * handlers replace the dictionary entry with the editor's object, while others change the object
 * already stored there. Either way, the dictionary passed to SetContext is modified in place. The
 * handlers read ProcessParams without a null check, so they rely on SetContext having supplied a
 * dictionary.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;
using MilaVio.Observation.Process.Step.CalibrationDetection;
using MilaVio.Observation.Process.Step.CalibX;
using MilaVio.Observation.Process.Step.Crop;
using MilaVio.Observation.Process.Step.Extraction;
using MilaVio.Observation.Process.Step.Geometry;
using MilaVio.Observation.Process.Step.Master;
using MilaVio.Observation.Process.Step.OrdersDetection;
using MilaVio.Observation.Process.Step.Scaling;
using MilaVio.Resources.Localization;
using RallazoProcessId = MilaVio.Observation.Process.RallazoProcessId;

namespace MilaVio.Observation.Definition.Context
{
    public partial class UC_ProcessStepOrderDefaultParams : UserControl
    {
        /// <summary>
        /// Each editor is created once and reused on every SetContext call. Only its source is
        /// replaced, so the event subscriptions made in the constructor stay valid.
        /// </summary>
        private UC_ProcessExtractionParams m_ucExtraction = new UC_ProcessExtractionParams();
        private UC_ParamsDomain m_ucSpectralDomain = new UC_ParamsDomain();
        private UC_ParamsScaleBoundaries m_ucScale = new UC_ParamsScaleBoundaries();
        private UC_ParamsHotPixels_default m_ucHotPixels = new UC_ParamsHotPixels_default();
        private UC_CalibXAuto_DefaultParams m_ucCalibX = new UC_CalibXAuto_DefaultParams();
        private UC_ParamsOrdersToProcess m_ucOrdersDetection = new UC_ParamsOrdersToProcess();
        private UC_ProcessGeometry_Slant m_ucGeometryEshel = new UC_ProcessGeometry_Slant();
        private UC_ParamsCalibrationDetection_eShel m_ucCalibDetection = new UC_ParamsCalibrationDetection_eShel();

        public UC_ProcessStepOrderDefaultParams()
        {
            InitializeComponent();
            // Five editors raise ParamsChanged and three raise DataChanged. Each is wired to the
            // handler for its own step.
            m_ucExtraction.ParamsChanged += OnProcessStepParamsChanged_Extraction;
            m_ucSpectralDomain.ParamsChanged += OnProcessStepParamsChanged_SpectralDomain;
            m_ucScale.ParamsChanged += OnProcessStepParamsChanged_NormalizationDomain;
            m_ucHotPixels.ParamsChanged += OnProcessStepParamsChanged_HotPixels;
            m_ucCalibX.ParamsChanged += OnProcessStepParamsChanged_CalibXAuto;
			m_ucOrdersDetection.DataChanged += OnProcessStepParamsChanged_OrdersDetection;
            m_ucGeometryEshel.DataChanged += OnProcessStepParamsChanged_GeometryEshel;
            m_ucCalibDetection.DataChanged += OnProcessStepParamsChanged_Reference;
		}

        /// <summary>
        /// Raised only after an editor's change has been applied to the dictionary.
        /// </summary>
        public event EventHandler ParamsChanged;

        /// <summary>
        /// The caller's dictionary itself, not a copy, so handler edits are visible to the caller.
        /// </summary>
        private ProcessStepParamsDictionary ProcessParams { get; set; }

        public void SetContext(ProcessStepParamsDictionary processParams, RallazoProcessId process_id)
        {
            ProcessParams = processParams;
            // Clearing first is needed because the same editor instances are added again, which
            // would otherwise list them twice after a second SetContext call.
            listbox_parameters.Items.Clear();
            // The list follows the dictionary's key enumeration order. A null dictionary leaves
            // the list empty.
            if (ProcessParams != null)
                foreach(ERallazoProcessStep processStep in ProcessParams.Keys)
                    switch (processStep)
                    {
                        case ERallazoProcessStep.extraction:
                            // The "as" cast yields null when the entry is not of the type this
                            // editor expects.
                            m_ucExtraction.SetSource(ProcessParams[processStep] as ProcessStepParams_Extraction);
                            m_ucExtraction.SetHeader(RallazoStrings.ProcessStepHeader_Extraction);
                            m_ucExtraction.Padding = new System.Windows.Thickness(5,0,0,0);
                            m_ucExtraction.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                            listbox_parameters.Items.Add(m_ucExtraction);                            
                            break;
                        case ERallazoProcessStep.Crop:
                            m_ucSpectralDomain.SetSource(ProcessParams[processStep] as ProcessStepParams_Crop);
                            m_ucSpectralDomain.SetHeader(RallazoStrings.ProcessStepHeader_Crop);
                            m_ucSpectralDomain.Padding = new System.Windows.Thickness(5, 0, 0, 0);
                            m_ucSpectralDomain.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                            listbox_parameters.Items.Add(m_ucSpectralDomain);
                            break;
                        case ERallazoProcessStep.Scale:
                            m_ucScale.SetSource(ProcessParams[processStep] as ProcessStepParams_Scaling);
                            m_ucScale.SetHeader(RallazoStrings.ProcessStepHeader_Scale);
                            m_ucScale.Padding = new System.Windows.Thickness(5, 0, 0, 0);
                            m_ucScale.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                            listbox_parameters.Items.Add(m_ucScale);
                            break;
                        case ERallazoProcessStep.hotPixel:
                            m_ucHotPixels.SetSource(ProcessParams[processStep] as ProcessStepParams_HotPixels);
                            m_ucHotPixels.Padding = new System.Windows.Thickness(5, 0, 0, 0);
                            m_ucHotPixels.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                            listbox_parameters.Items.Add(m_ucHotPixels);
                            break;
                        case ERallazoProcessStep.calibX:
                            ProcessStepParams_CalibrationX_SingleOrder cparams = ProcessParams[processStep] as ProcessStepParams_CalibrationX_SingleOrder;
                            // The calibration editor is the only one that also receives the
                            // process ID.
                            m_ucCalibX.SetSource(cparams, process_id);
                            m_ucCalibX.Padding = new System.Windows.Thickness(5, 0, 0, 0);
                            m_ucCalibX.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                            listbox_parameters.Items.Add(m_ucCalibX);
                            break;
                        case ERallazoProcessStep.echelleCalibX:
                            ProcessStepParams_CalibrationX_SingleOrder aparams = ProcessParams[processStep] as ProcessStepParams_CalibrationX_SingleOrder;
                            break;

						case ERallazoProcessStep.ordersDetection:
							ProcessStepParams_Orders oparams = ProcessParams[processStep] as ProcessStepParams_Orders;
							// This editor gets plain Min and Max values rather than the parameter
							// object, so OnProcessStepParamsChanged_OrdersDetection copies
							// OrderMin and OrderMax back by hand.
							m_ucOrdersDetection.SetSource(oparams.Min, oparams.Max);
							m_ucOrdersDetection.Padding = new System.Windows.Thickness(5, 0, 0, 0);
							m_ucOrdersDetection.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
							listbox_parameters.Items.Add(m_ucOrdersDetection);
							break;

						case ERallazoProcessStep.geometryEchelle:
                            ProcessStepParams_GeometryEchelle mEchelle = ProcessParams[processStep] as ProcessStepParams_GeometryEchelle;
                            m_ucGeometryEshel.SetContext(mEchelle);
                            m_ucGeometryEshel.Padding = new System.Windows.Thickness(5, 0, 0, 0);
                            m_ucGeometryEshel.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                            listbox_parameters.Items.Add(m_ucGeometryEshel);
                            break;

                        case ERallazoProcessStep.echelleCalibDetection:                            
                            // The calibration detection editor needs the order range from the
                            // ordersDetection entry. If that entry is not a
                            // ProcessStepParams_Orders, the range falls back to 0 to 0.
                            ProcessStepParams_Orders operders = ProcessParams[ERallazoProcessStep.ordersDetection] as ProcessStepParams_Orders;
                            // The range is read once here. Later edits in the orders editor are
                            // written to the dictionary but not passed on to m_ucCalibDetection.
                            int min = operders != null ? operders.Min : 0;
                            int max = operders != null ? operders.Max : 0;
                            ProcessStepParams_CalibrationDetection_eShel refparams = 
                                ProcessParams[processStep] as ProcessStepParams_CalibrationDetection_eShel;
                            m_ucCalibDetection.SetSource(refparams, min, max);
                            m_ucCalibDetection.Padding = new System.Windows.Thickness(5, 0, 0, 0);
                            m_ucCalibDetection.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                            listbox_parameters.Items.Add(m_ucCalibDetection);
                            break;
                    }
        }

        private void NotifyParamsChanged()
        {
            // Does nothing when no one has subscribed.
            if (ParamsChanged != null)
                ParamsChanged(this, new EventArgs());
        }
        
		#region EVENTS

		private void OnProcessStepParamsChanged_Extraction(object sender, EventArgs e)
		{
			// Editors are reused across contexts, so the guard skips any change whose step is
			// absent from the current dictionary.
			if (ProcessParams.ContainsKey(ERallazoProcessStep.extraction))
			{
				// Replaces the dictionary entry with the editor's own parameter object.
				ProcessParams[ERallazoProcessStep.extraction] = m_ucExtraction.PARAMS_EXTRACTION;
				NotifyParamsChanged();
			}
		}

		private void OnProcessStepParamsChanged_SpectralDomain(object sender, EventArgs e)
		{
			if (ProcessParams.ContainsKey(ERallazoProcessStep.Crop))
			{
				ProcessParams[ERallazoProcessStep.Crop] = m_ucSpectralDomain.PARAMS_BOUNDARIES;
				NotifyParamsChanged();
			}
		}

        private void OnProcessStepParamsChanged_NormalizationDomain(object sender, EventArgs e)
        {
            if (ProcessParams.ContainsKey(ERallazoProcessStep.Scale))
            {
                ProcessParams[ERallazoProcessStep.Scale] = m_ucScale.PARAMS_BOUNDARIES;
                NotifyParamsChanged();
            }
        }


        private void OnProcessStepParamsChanged_CalibXAuto(object sender, EventArgs e)
        {
            if (ProcessParams.ContainsKey(ERallazoProcessStep.calibX))
            {
                ProcessParams[ERallazoProcessStep.calibX] = m_ucCalibX.CALIBRATION_PARAMETERS;
                NotifyParamsChanged();
            }
        }

        private void OnProcessStepParamsChanged_GeometryEshel(object sender, EventArgs e)
        {
            if (ProcessParams.ContainsKey(ERallazoProcessStep.geometryEchelle))
            {
                ProcessStepParams_GeometryEchelle geo = ProcessParams[ERallazoProcessStep.geometryEchelle] as ProcessStepParams_GeometryEchelle;
                // Only Slant_deg is updated, and on the object already in the dictionary.
                geo.Slant_deg = m_ucGeometryEshel.Slant_deg;                
                NotifyParamsChanged();
            }
        }

        private void OnProcessStepParamsChanged_OrdersDetection(object sender, EventArgs e)
        {
			if (ProcessParams.ContainsKey(ERallazoProcessStep.ordersDetection))
			{
				ProcessStepParams_Orders currentParams = ProcessParams[ERallazoProcessStep.ordersDetection] as ProcessStepParams_Orders;
                // The existing orders object is updated field by field, since the editor holds
                // only the two numbers.
                currentParams.Min = m_ucOrdersDetection.OrderMin;
                currentParams.Max = m_ucOrdersDetection.OrderMax;
                NotifyParamsChanged();
			}
		}

        private void OnProcessStepParamsChanged_Reference(object sender, EventArgs e)
        {
            if (ProcessParams.ContainsKey(ERallazoProcessStep.echelleCalibDetection))
            {
                ProcessStepParams_CalibrationDetection_eShel currentParams = ProcessParams[ERallazoProcessStep.echelleCalibDetection] as ProcessStepParams_CalibrationDetection_eShel;
                // Keeps the dictionary's own object and copies the editor's values into it,
                // instead of swapping in the editor's object.
                currentParams.Copy(m_ucCalibDetection.Parameters);
                NotifyParamsChanged();
            }
        }

        private void OnProcessStepParamsChanged_HotPixels(object sender, EventArgs e)
        {
            if (ProcessParams.ContainsKey(ERallazoProcessStep.hotPixel))
            {
                // Like extraction, this replaces the entry with the editor's object.
                ProcessParams[ERallazoProcessStep.hotPixel] = m_ucHotPixels.PARAMS_HOT_PIXELS;
                NotifyParamsChanged();
            }
        }
        #endregion
    }
}
