/*
 * Keeps a variable-length coefficient array for manual wavelength calibration, starting as {0, 1,
 * 0, 0, 0}. GetStatus and AreCoefsValid judge the array only by which entries are non-zero.
 * XmlWrite stores each entry as an attribute A0, A1, … of a Coefficients node. XmlRead rebuilds
 * the array from those attributes and falls back to the starting array when no entry from index 1
 * upward is non-zero. Duplicate clones the array, so the copy and the source do not share it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using MilaVio.Observation.Common;
using MilaVio.Common.Log;
using MilaVio.Resources.Localization;
using MilaVio.Common.Tools;

namespace MilaVio.Observation.Process.Params
{
    /// <summary>
    /// Dispersion manual calibration parameters
    /// </summary>
    public class ProcessStepParams_DispersionManual : ProcessStepParams
    {
        /// <summary>
        /// With only entry 1 set, GetStatus reports this starting array as Incomplete.
        /// </summary>
        private double[] m_calibCoef = new double[] { 0, 1, 0, 0, 0 };

        /// <summary>
        /// Polynomial coefficients to calculate lambda point i
        /// </summary>
        public double[] CalibCoef
        {
            get { return m_calibCoef; }
            set { m_calibCoef = value; }
        }

        /// <summary>
        /// Dispersion manual calibration parameters constructor
        /// </summary>
        public ProcessStepParams_DispersionManual()
            : base()
        {
        }

        /// <summary>
        /// The given array is kept as is, not copied, so later changes by the caller show up here;
        /// Duplicate gives a separate array.
        /// </summary>
        public ProcessStepParams_DispersionManual(double[] p_calibCoef)
            : this()
        {
            this.CalibCoef = p_calibCoef;
        }

        //override
        public override ProcessStepParams CreateInstance()
        {
            return new ProcessStepParams_DispersionManual();
        }

        //standard overrides
        public override bool IsEqual(object obj)
        {
            ProcessStepParams_DispersionManual param = obj as ProcessStepParams_DispersionManual;

            if (param == null)
                return false;

            // Arrays of different length differ even when the extra entries are zero, so {0,1} and
            // {0,1,0} are not equal.
            if (m_calibCoef.Length != param.m_calibCoef.Length)
                return false;

            for (int i = 0; i < m_calibCoef.Length; i++)
                if (m_calibCoef[i] != param.m_calibCoef[i])
                    return false;

            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        //standard overrides
        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
                return false;

            return IsEqual(obj);
        }

        public override ProcessStepParams Duplicate()
        {
            ProcessStepParams_DispersionManual sparams = base.Duplicate() as ProcessStepParams_DispersionManual;

            // The array is cloned, so the copy and the source can be edited separately.
            sparams.CalibCoef = this.CalibCoef.Clone() as double[];

            return sparams;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(CalibCoef.Length);
            for (int i = 0; i < CalibCoef.Length; i++)
            {
                // Any value below 0.0001, zero and negatives included, uses exponent notation: 0
                // prints as "a0:0.0000E+000", while 2.5 prints as "a1:2.5".
                string format = CalibCoef[i] < 0.0001 ? "E4" : "0.####";
                sb.Append(String.Format("a{0}:{1} ", i, CalibCoef[i].ToString(format)));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Traced cases: an array shorter than 2 gives Missing; all zeros gives Missing; only entry
        /// 1 non-zero, as in the default {0,1,0,0,0}, gives Incomplete; only entry 0 non-zero, as
        /// in {400,0,0}, gives Incomplete; any non-zero entry at index 2 or above, or entry 1
        /// together with entry 0, as in {400,0.1,0.001}, gives Complete.
        /// </summary>
        public override ERallazoStatus GetStatus()
        {
            // No coefficient is defined
            if (this.CalibCoef.Length < 2)
            {
                return ERallazoStatus.Missing;
            }

            bool bAtLeastOneDefinedCoef = false;
            for (int i = 0; i < this.CalibCoef.Length; i++)
            {
                if (this.CalibCoef[i] != 0)
                {
                    bAtLeastOneDefinedCoef = true;
                    break;
                }
            }
            if (!bAtLeastOneDefinedCoef)
            {
                return ERallazoStatus.Missing;
            }
            else
            {
                // The scan stops at the first non-zero entry other than index 1; reaching the end
                // with entry 1 set means the array holds only the dispersion term.
                bool bOnlyDispersion = true;
                bAtLeastOneDefinedCoef = false;
                for (int i = 0; i < this.CalibCoef.Length; i++)
                {
                    if (i == 1 && this.CalibCoef[i] != 0)
                    {
                        bAtLeastOneDefinedCoef = true;
                    }
                    else if (this.CalibCoef[i] != 0)
                    {
                        bOnlyDispersion = false;
                        break;  // a coef is more than one and not dispersion
                    }
                }
                if (bAtLeastOneDefinedCoef && bOnlyDispersion)
                {
                    return ERallazoStatus.Incomplete;
                }
            }

            // at least one (not only)
            if (this.AreCoefsValid())
            {
                return ERallazoStatus.Complete;
            }
            else
            {
                return ERallazoStatus.Incomplete;
            }
        }

        /// <summary>
        /// Looks only at entries from index 1 upward, so an array whose sole non-zero value is
        /// entry 0 is not valid; XmlRead uses this to decide when to reset to the starting array.
        /// </summary>
        public bool AreCoefsValid()
        {
            bool bAtLeastOneDefinedCoef = false;
            for (int i = 1; i < this.CalibCoef.Length; i++)
            {
                if (this.CalibCoef[i] != 0)
                {
                    bAtLeastOneDefinedCoef = true;
                    break;
                }
            }
            return bAtLeastOneDefinedCoef;
        }

        #region Xml
        public override bool XmlWrite(XmlNode p_node)
        {
            bool bSuccess = true;

            try
            {
                XmlNode xmlNodeProcessStep = RallazoXmlTools.FindNode(p_node, "DispertionManualCoefParams", true);
                if (xmlNodeProcessStep == null)
                {
                    return false;
                }

                RallazoXmlTools.SetAttribute(xmlNodeProcessStep, "Version", "1.0");

                XmlNode xmlNodeAlpha = RallazoXmlTools.FindNode(xmlNodeProcessStep, "Coefficients", true);
                if (xmlNodeAlpha != null)
                {
                    for (int i = 0; i < CalibCoef.Length; i++)
                    {
                        // Each entry becomes an attribute named "A" plus its index, which XmlRead
                        // parses back by splitting the name on 'A'.
                        RallazoXmlTools.SetAttribute(xmlNodeAlpha, "A" + i.ToString(), CalibCoef[i], true);
                    }
                }
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError("Error while writing wavelength calibration data: " + ex.Message, LogLevel.Basic);
                return false;
            }

            return bSuccess;
        }

        public override bool XmlRead(XmlNode p_node)
        {
            bool bSuccess = true;

            try
            {
                XmlNode xNode = RallazoXmlTools.FindNode(p_node, "DispertionManualCoefParams", false);

                if (xNode == null)
                    return false;


                double dVersion = 0d;


                RallazoXmlTools.ReadAttribute(xNode, "Version", out dVersion);


                // A version below 1 leaves the coefficients unchanged and still returns true.
                if(dVersion >= 1)
                {
                    int nCoef = 0;
                    Dictionary<int, double> valus = new Dictionary<int, double>(5);

                    XmlNode xNodeCoeff = RallazoXmlTools.FindNode(xNode, "Coefficients", false);
                    if(xNodeCoeff != null)
                    {
                        foreach(XmlAttribute attribute in xNodeCoeff.Attributes)
                        {
                            // Splitting "A12" on 'A' gives an empty string and "12", so index 12
                            // is parsed; names with no 'A', or with non-numeric text after it, are
                            // skipped.
                            string[] splits = attribute.Name.Split('A');

                            double val;
                            int index;
                            if (splits.Length > 1 && int.TryParse(splits[1], out index) &&
                                RallazoConvert.TryParse(attribute.Value, out val))
                            {
                                // The array length follows the highest index found, and the first
                                // value seen for an index wins over later duplicates.
                                if (nCoef < index)
                                    nCoef = index;
                                if (!valus.ContainsKey(index))
                                {
                                    valus.Add(index, val);
                                }
                            }
                        }
                        // Missing indices become zero: A0=400 and A2=0.001 give {400, 0, 0.001}.
                        // With no usable attribute, nCoef stays 0 and the array has one entry.
                        CalibCoef = new double[nCoef + 1];
                        for(int i=0; i<CalibCoef.Length; i++)
                        {
                            if (!valus.ContainsKey(i))
                            {
                                CalibCoef[i] = 0;
                            }
                            else
                            {
                                CalibCoef[i] = valus[i];
                            }
                        }
                    }
                    // A one-entry array always fails this check and is replaced; the reset also
                    // runs when there is no Coefficients child and the current array has no
                    // non-zero entry from index 1.
                    if(!AreCoefsValid())
                    {
                        m_calibCoef = new double[] { 0, 1, 0, 0, 0 };
                    }
                }
            }

            catch (Exception ex)
            {
                RallazoLogger.LogError("Error while loading X calibration data: " + ex.Message, LogLevel.Basic);
                return false;
            }

            return bSuccess;
        }

        #endregion


    }
}
