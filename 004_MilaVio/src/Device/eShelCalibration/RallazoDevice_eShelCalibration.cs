/*
 * Base device for choosing the light source of an eShel calibration unit. Run accepts only
 * eShelCalibrationParams and passes them to StartSelectLightSource. That method timestamps a new
 * eShelCalibrationResults, calls the overridable SelectLightSource, and fills Information with
 * either the localized source name or a pointer to the log. The base SelectLightSource reports
 * failure, so subclasses do the actual switching. Rest calls the base Rest and then requests the
 * Object source through the same path.
 */
using System;
using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Resources;
using MilaVio.Resources.Localization;
using MilaVio.Common.Tools;
using MilaVio.Device.eShelCalibration.eShelSimulator;
using MilaVio.Device.Cameras;
using MilaVio.Device.Cameras.Behaviors;

namespace MilaVio.Device.eShelCalibration
{
    public class RallazoDevice_eShelCalibration : RallazoDevice
    {
        public override string GetFilename()
        {
            return "eShelCalibration.xml";
        }
        /// <summary>
        /// The selected light source
        /// </summary>
        public eShelCalibration_LightSource LightSource { get; set; }

        public RallazoDevice_eShelCalibration()
        {
        }

        /// <summary>
        /// p_outResults is assigned before the try, so callers get a result even when
        /// SelectLightSource throws. In that case the exception is logged, Information holds its
        /// message, dtEnded is not set, and Succeeded keeps the value the new results object
        /// started with.
        /// </summary>
        public void StartSelectLightSource(eShelCalibrationParams p_inAcqParams, out eShelCalibrationResults p_outResults)
        {
            p_outResults = new eShelCalibrationResults();
            p_outResults.dtStarted = DateTime.Now;
            p_outResults.LightSource = p_inAcqParams.LightSource;

            try
            {
                p_outResults.Succeeded = SelectLightSource(p_inAcqParams);
                p_outResults.dtEnded = DateTime.Now;
                if (p_outResults.Succeeded == false)
                {
                   p_outResults.Information = RallazoStrings.CheckLog;
                }
                else
                {
                    // The name comes from the requested source in the params, not from the
                    // LightSource property of the device.
                    p_outResults.Information = "Source light set to " + new RallazoEshelCalibration_LightSource(p_inAcqParams.LightSource).Name();
                }
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format("eShel device failure: {0}", e.Message), LogLevel.Basic, false);
                p_outResults.Information = e.Message;
            }
        }

        /// <summary>
        /// The base class returns false, so StartSelectLightSource reports failure unless a
        /// subclass overrides this.
        /// </summary>
        public virtual bool SelectLightSource(eShelCalibrationParams light_source)
        {
            return false;
        }

        public override IDeviceResults Run(IDeviceParams p_params)
        {
            eShelCalibrationParams empty_param = p_params as eShelCalibrationParams;
            // Any other params type, and null, yields a plain DeviceResults with no selection
            // attempted.
            if (empty_param == null) return new DeviceResults();

            eShelCalibrationResults empty_result;

            StartSelectLightSource(empty_param, out empty_result);

            return empty_result;
        }

        public virtual System.Windows.Controls.UserControl GetUserControl()
        {
            return null;
        }

        public override void Rest()
        {
            base.Rest();
            // Resting puts the lamp back on the Object source after the base rest steps.
            eShelCalibrationParams image_ready_param = new eShelCalibrationParams(eShelCalibration_LightSource.Object);
            eShelCalibrationResults image_ready_result;
            StartSelectLightSource(image_ready_param, out image_ready_result);         
        }

        protected static object m_lock = new object();
    }
}
