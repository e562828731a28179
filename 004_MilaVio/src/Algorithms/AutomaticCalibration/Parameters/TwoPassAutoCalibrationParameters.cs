/*
 * Holds the settings of a two-pass automatic calibration: the base automatic-calibration settings
 * plus a first-pass wavelength span and centre, both in Angström. Assign copies the base settings
 * and then the two first-pass values, and Duplicate builds a fresh instance through Assign. Write
 * and Read keep the two values as attributes of a TwoPassAutoCalibrationParameters child element
 * and pass that same element to the base class, so the base settings sit inside it. Both log any
 * exception and return false.
 */
using System;
using System.Xml;

using MilaVio.Resources.Localization;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using System.Text;


namespace MilaVio.Algorithms.AutomaticCalibration.Parameters
{
    public class TwoPassAutoCalibrationParameters : AutoCalibrationParameters
    {

        #region Properties
        

        /// <summary>
        /// Span of the first pass in Angström; 2000 for a new instance, but Read sets 1000 when the
        /// attribute cannot be read.
        /// </summary>
        public double FirstPassRangeScope_ang { get; set; } = 2000;

        public double FirstPassCentralWavelenght_ang { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Base settings are copied through base.Assign before the two first-pass values, so
        /// afterwards every value IsEqual compares matches o.
        /// </summary>
        public void Assign(TwoPassAutoCalibrationParameters o)
        {
            base.Assign(o);
            FirstPassCentralWavelenght_ang = o.FirstPassCentralWavelenght_ang;
            FirstPassRangeScope_ang = o.FirstPassRangeScope_ang;
        }


        /// <summary>
        /// Any object that is null or not a TwoPassAutoCalibrationParameters gives false; otherwise
        /// both the base comparison and exact equality of the two first-pass values are required.
        /// </summary>
        public bool IsEqual(Object obj)
        {
            TwoPassAutoCalibrationParameters parameters = obj as TwoPassAutoCalibrationParameters;
            if (parameters == null)
                return false;
            if (!base.IsEqual(parameters) ||
                FirstPassRangeScope_ang != parameters.FirstPassRangeScope_ang ||
                FirstPassCentralWavelenght_ang != parameters.FirstPassCentralWavelenght_ang)
                return false;
                
            return true;
        }


        public TwoPassAutoCalibrationParameters Duplicate()
        {
            TwoPassAutoCalibrationParameters result = new TwoPassAutoCalibrationParameters();
            result.Assign(this);

            return result;
        }

        public override string ToString()
        {
            StringBuilder result = new StringBuilder(7);
            result.Append(base.ToString());

            // Appends after the base text, e.g. " first pass scope[2000 Angström] first pass
            // center[0 Angström]" for a new instance.
            result.Append(string.Format(" first pass scope[{0} Angström]", FirstPassRangeScope_ang));
            result.Append(string.Format(" first pass center[{0} Angström]", FirstPassCentralWavelenght_ang));

            return result.ToString();
        }


        public override bool Write(XmlNode node)
        {
            bool result = true;

            try
            {
                // Write passes true as the third argument of FindNode and Read does not; a null
                // result ends Write with false before any attribute is set.
                XmlNode node_two_pass_auto_calib_process = RallazoXmlTools.FindNode(node, "TwoPassAutoCalibrationParameters", true);
                if (node_two_pass_auto_calib_process == null)
                    return false;

                RallazoXmlTools.SetAttribute(node_two_pass_auto_calib_process, "Version", "1.0");
                RallazoXmlTools.SetAttribute(node_two_pass_auto_calib_process, "FirstPassLinesRangeScope_ang", FirstPassRangeScope_ang);
                RallazoXmlTools.SetAttribute(node_two_pass_auto_calib_process, "FirstPassLinesCentralWavelength_ang", FirstPassCentralWavelenght_ang);

                // The base settings go inside the child element, not into node, which is why Read
                // hands the same child to base.Read.
                base.Write(node_two_pass_auto_calib_process);
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.ProcessStepParam_XmlWrite_Error, "Two pass Automatic calibration parameters", ex.Message));
                return false;
            }
            return result;
        }


        public override bool Read(XmlNode node)
        {
            bool result = true;

            try
            {
                XmlNode node_two_pass_auto_calib_process = RallazoXmlTools.FindNode(node, "TwoPassAutoCalibrationParameters");

                if (node_two_pass_auto_calib_process == null)
                    return false;

                double version_double = 0;
                RallazoXmlTools.ReadAttribute(node_two_pass_auto_calib_process, "Version", out version_double);

                Double d;
                // When ReadAttribute reports failure the scope falls back to 1000 and the read
                // still counts as successful.
                if (RallazoXmlTools.ReadAttribute(node_two_pass_auto_calib_process, "FirstPassLinesRangeScope_ang", out d))
                    FirstPassRangeScope_ang = d;
                else
                    FirstPassRangeScope_ang = 1000;

                // A missing centre marks the whole read as failed, keeps the previous centre and
                // still reads the base settings.
                if (RallazoXmlTools.ReadAttribute(node_two_pass_auto_calib_process, "FirstPassLinesCentralWavelength_ang", out d))
                    FirstPassCentralWavelenght_ang = d;
                else
                    result = false;

                if (!base.Read(node_two_pass_auto_calib_process))
                    result = false;
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.ProcessStepParam_XmlRead_Error, "Two pass Automatic calibration parameters", ex.Message));
                return false;
            }

            return result;
        }

    }
    #endregion

}
