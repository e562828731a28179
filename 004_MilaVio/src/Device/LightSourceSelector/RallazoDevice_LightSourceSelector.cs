/*
 * Acts as the base light-source device. Run checks the parameter type and passes the parameters to
 * StartSelectLightSource, which builds a new results object, timestamps it and calls the
 * overridable SelectLightSource. In this class SelectLightSource always returns false, so actual
 * switching comes from subclasses. Rest uses the same path to select Object.
 */
using MilaVio.Common.Log;
using System;
using System.Windows.Controls;


namespace MilaVio.Device.LightSourceSelector
{
    public class RallazoDevice_LightSourceSelector : RallazoDevice
    {
        protected static object m_lock = new object();
        /// <summary>
        /// The same file name is returned whatever device number is passed.
        /// </summary>
        public override string GetFilename(int device_num)
        {
            return "Device_lightSourceSelector.xml";
        }

        public virtual ELightSource LightSource { get; set; }

        /// <summary>
        /// Null unless the detected connection parameters are of the text-identifier kind.
        /// </summary>
        public string TextIdentifier
        {
            get
            {
                return (DetectedInfo.ConnexionParameters as MilaVio.Common.Com.ConnexionParameters_TextIdentifier)?.Identifier;
            }
        }

        public RallazoDevice_LightSourceSelector() : base(ERallazoDeviceType.LightSource)
        {
        }

        /// <summary>
        /// Results record the requested source even when selection fails. A false result sets
        /// Information to the localized check-log message. An exception is logged, and its message
        /// becomes Information without being rethrown.
        /// </summary>
        public void StartSelectLightSource(LightSourceSelectorParams p_inAcqParams, out LightSourceSelectorResults p_outResults)
        {
            // Force to create new results object to make them unique !!!
            p_outResults = new LightSourceSelectorResults();
            p_outResults.dtStarted = DateTime.Now;

            p_outResults.LightSource = p_inAcqParams.LightSource;

            try
            {
                p_outResults.Succeeded = SelectLightSource(p_inAcqParams);
                p_outResults.dtEnded = DateTime.Now;
                if (!p_outResults.Succeeded) { p_outResults.Information = Resources.Localization.RallazoStrings.CheckLog; }
                else
                {
                    p_outResults.Information = "Source light set to " + new LightSource(p_inAcqParams.LightSource).Name();
                }
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format("calibration device failure: {0}", e.Message), LogLevel.Basic, false);
                p_outResults.Information = e.Message;
            }
        }

        public virtual bool SelectLightSource(LightSourceSelectorParams light_source)
        {
            return false;
        }

        /// <summary>
        /// Parameters of another type give an empty base DeviceResults instead of running a
        /// selection.
        /// </summary>
        public override IDeviceResults Run(IDeviceParams p_params)
        {
            LightSourceSelectorParams dp = p_params as LightSourceSelectorParams;
            if (dp == null) { return new DeviceResults(); }

            LightSourceSelectorResults dr;
            StartSelectLightSource(dp, out dr);

            return dr;
        }

        public virtual UserControl GetUserControl()
        {
            return null;
        }

        public override void Rest()
        {
            base.Rest();
            // At boot, turn off all lights
            LightSourceSelectorParams dp = new LightSourceSelectorParams(ELightSource.Object);
            LightSourceSelectorResults dr;
            StartSelectLightSource(dp, out dr);
        }
    };
}
