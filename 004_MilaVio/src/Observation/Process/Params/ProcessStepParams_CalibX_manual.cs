/*
 * Holds a manual wavelength calibration as polynomial coefficients with an optional RMS, stored
 * under a DispertionManualCoefParams XML node. Coefficients start as {0, 1, 0, 0, 0} and RMS as
 * NaN, which ToString treats as absent. GetStatus grades the coefficients as Missing, Incomplete
 * or Complete and leans on AreCoefsValid. XmlRead uses the same check to fall back to the starting
 * coefficients when the stored ones fail. Equality, duplication and text output all cover both the
 * coefficient array and RMS.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using MilaVio.Resources.Localization;

using MilaVio.Common.Log;
using System.Diagnostics;
using MilaVio.Observation.Common;
using MilaVio.Common.Tools;


namespace MilaVio.Observation.Process.Params
{
    public class ProcessStepParams_CalibX_manual : ProcessStepParams
    {
        /// <summary>
        /// Index i holds the coefficient written as attribute Ai; index 1 must stay positive for
        /// AreCoefsValid to accept the array.
        /// </summary>
        public double[] CalibCoef { get; set; } = new double[] { 0, 1, 0, 0, 0 };
        public double RMS { get; set; } = double.NaN;

        #region Consructors
        public ProcessStepParams_CalibX_manual() : base()
        {
        }

        /// <summary>
        /// The array is kept by reference, so later changes the caller makes to it show up in this
        /// object.
        /// </summary>
        public ProcessStepParams_CalibX_manual(double[] p_calibCoef, double rms) : this()
        {
            this.CalibCoef = p_calibCoef;
            this.RMS = rms;
        }
        #endregion Consructors

        #region CreateInstance
        public override ProcessStepParams CreateInstance()
        {
            return new ProcessStepParams_CalibX_manual();
        }
        #endregion CreateInstance

        #region IsEqual
        public override bool IsEqual(object obj)
        {
            ProcessStepParams_CalibX_manual other = obj as ProcessStepParams_CalibX_manual;
            if (other == null)
            {
                return false;
            }

            // Two NaN RMS values count as equal, so objects with no RMS can still match.
            if (this.RMS.Equals(other.RMS) == false)
            {
                return false;
            }

            // Arrays of different length never match, even when the extra entries are zero: {0, 1}
            // differs from {0, 1, 0, 0, 0}.
            if (this.CalibCoef.Length != other.CalibCoef.Length)
            {
                return false;
            }
            for (int i = 0; i < this.CalibCoef.Length; i++)
            {
                // Coefficients are compared with !=, so unlike RMS a NaN coefficient never equals
                // anything, not even another NaN.
                if (this.CalibCoef[i] != other.CalibCoef[i])
                {
                    return false;
                }
            }

            return true;
        }
        #endregion IsEqual

        #region GetHashCode / Equals
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// The base comparison and IsEqual must both agree; GetHashCode only defers to the base
        /// class.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (base.Equals(obj) == false)
            {
                return false;
            }

            return IsEqual(obj);
        }
        #endregion GetHashCode / Equals

        #region Duplicate
        public override ProcessStepParams Duplicate()
        {
            ProcessStepParams_CalibX_manual res = base.Duplicate() as ProcessStepParams_CalibX_manual;
            // Clone gives the duplicate its own array, so editing the copy's coefficients leaves
            // this object's array unchanged.
            res.CalibCoef = this.CalibCoef.Clone() as double[];
            res.RMS = this.RMS;
            return res;
        }
        #endregion Duplicate

        #region ToString
        public override string ToString()
        {
            // A NaN RMS is left out of the text. Otherwise RMS follows the coefficients with up to
            // three decimals: 0.04567 becomes "RMS=0.046".
            if (double.IsNaN(RMS))
            {
                return RallazoConvert.PolynomialCoefficientsToString(CalibCoef, 4, CalibCoef.Length) ?? "";
            }
            else
            {
                return RallazoConvert.PolynomialCoefficientsToString(CalibCoef, 4, CalibCoef.Length) + ", RMS=" + RMS.ToString("0.###");
            }
        }
        #endregion ToString

        #region GetStatus
        public override ERallazoStatus GetStatus()
        {
            // Grading runs in three passes. Fewer than two coefficients, or all zeros, gives
            // Missing. A lone nonzero at index 1, as in the starting {0, 1, 0, 0, 0}, gives
            // Incomplete. Anything else is Complete only if AreCoefsValid accepts it. Example:
            // {4000, 2, 0.001} is Complete, while {5, 0, 0} fails the slope test and is
            // Incomplete.
            if (CalibCoef.Length < 2)
            {
                return ERallazoStatus.Missing;
            }
            bool hasNonZero = false;
            for (int i = 0; i < CalibCoef.Length; i++)
            {
                if (CalibCoef[i] != 0)
                {
                    hasNonZero = true;
                    break;
                }
            }
            if (hasNonZero == false)
            {
                return ERallazoStatus.Missing;
            }

            // This pass checks whether index 1 is the only nonzero entry; any nonzero entry at
            // another index ends it early.
            bool hasOnlyFirstCoefs = true;
            hasNonZero = false;
            for (int i = 0; i < CalibCoef.Length; i++)
            {
                if (i == 1 && CalibCoef[i] != 0)
                {
                    hasNonZero = true;
                }
                else if (CalibCoef[i] != 0)
                {
                    hasOnlyFirstCoefs = false;
                    break;
                }
            }
            if (hasNonZero && hasOnlyFirstCoefs)
            {
                return ERallazoStatus.Incomplete;
            }
            if (AreCoefsValid())
            {
                return ERallazoStatus.Complete;
            }
            return ERallazoStatus.Incomplete;
        }

        public bool AreCoefsValid()
        {
            // Index 1 must be positive, so a zero or negative slope fails before the loop runs.
            // Once past this test, index 1 is itself the nonzero entry the loop finds first.
            if (CalibCoef.Length < 2 || CalibCoef[1] <= 0)
            {
                return false;
            }
            bool hasNonZero = false;
            for (int i = 1; i < CalibCoef.Length; i++)
            {
                if (CalibCoef[i] != 0)
                {
                    hasNonZero = true;
                    break;
                }
            }
            return hasNonZero;
        }
        #endregion GetStatus

        #region XmlWrite
        public override bool XmlWrite(XmlNode p_node)
        {
            bool res = true;
            try
            {
                XmlNode disperParams = RallazoXmlTools.FindNode(p_node, "DispertionManualCoefParams", true);
                if (disperParams == null)
                {
                    return false;
                }

                // Version 2 is written because XmlRead only reads RMS back at version 2 or above.
                RallazoXmlTools.SetAttribute(disperParams, "Version", "2", true);
                RallazoXmlTools.SetAttribute(disperParams, "RMS", this.RMS, true);
                XmlNode coefsNode = RallazoXmlTools.FindNode(disperParams, "Coefficients", true);
                if (coefsNode != null)
                {
                    for (int i = 0; i < this.CalibCoef.Length; i++)
                    {
                        // Each coefficient becomes an attribute named A plus its index, e.g. A0,
                        // A1 and A2 for a three-entry array.
                        RallazoXmlTools.SetAttribute(coefsNode, "A" + i.ToString(), this.CalibCoef[i], true);
                    }
                }
            }
            catch (Exception exc)
            {
                // Any exception is logged with its message and turned into a false return.
                RallazoLogger.LogError(string.Format("Error while writing wavelength calibration data: {0}", exc.Message));
                return false;
            }
            return res;
        }
        #endregion XmlWrite

        #region XmlRead
        public override bool XmlRead(XmlNode p_node)
        {
            bool res = true;
            try
            {
                // Without this node nothing is changed and false is returned.
                XmlNode disperParams = RallazoXmlTools.FindNode(p_node, "DispertionManualCoefParams", false);
                if (disperParams == null)
                {
                    return false;
                }

                double version = 0;
                // Whether Version was read is not checked. Below version 1 both blocks are
                // skipped, the object is left as it was, and true is still returned.
                RallazoXmlTools.ReadAttribute(disperParams, "Version", out version);
                double temprms;
                if (version >= 2)
                {
                    // RMS changes only when the attribute parses; otherwise the current value, NaN
                    // by default, stays.
                    if (RallazoXmlTools.ReadAttribute(disperParams, "RMS", out temprms))
                    {
                        this.RMS = temprms;
                    }
                }

                if (version >= 1)
                {
                    //read polynomial coefficients
                    Dictionary<int, double> firstReading = new Dictionary<int, double>(5); ;
                    int maxKey = 0;
                    XmlNode coefsNode = RallazoXmlTools.FindNode(disperParams, "Coefficients", false);
                    if (coefsNode != null)
                    {
                        foreach (XmlAttribute attr in coefsNode.Attributes)
                        {
                            // Splitting on 'A' turns "A3" into {"", "3"}, which gives index 3;
                            // names whose second piece is not an integer are skipped.
                            string[] parts = attr.Name.Split('A');
                            int attrIndex;
                            if (parts.Length > 1 && int.TryParse(parts[1], out attrIndex))
                            {
                                if (RallazoConvert.TryParse(attr.Value, out temprms))
                                {
                                    if (maxKey < attrIndex)
                                    {
                                        maxKey = attrIndex;
                                    }
                                    // If two attributes parse to the same index, such as A3 and
                                    // A03, the first one read is kept.
                                    if (firstReading.ContainsKey(attrIndex) == false)
                                    {
                                        firstReading.Add(attrIndex, temprms);
                                    }
                                }
                            }
                        }
                        // The array spans 0 to the highest index read, and gaps are filled with
                        // zero: A0, A1 and A3 give {a0, a1, 0, a3}. With no usable attribute,
                        // maxKey stays 0 and a one-entry array results, which the validity check
                        // below rejects.
                        this.CalibCoef = new double[maxKey + 1];
                        for (int i = 0; i < this.CalibCoef.Length; i++)
                        {
                            if (firstReading.ContainsKey(i) == false)
                            {
                                this.CalibCoef[i] = 0;
                            }
                            else
                            {
                                this.CalibCoef[i] = firstReading[i];
                            }
                        }
                    }
                    // Coefficients that fail the check are replaced by the starting {0, 1, 0, 0,
                    // 0}, and the method still returns true. This includes the ones left untouched
                    // when Coefficients is absent.
                    if (AreCoefsValid() == false)
                    {
                        CalibCoef = new double[] { 0, 1, 0, 0, 0 };
                    }
                }
            }
            catch (Exception exc)
            {
                RallazoLogger.LogError(string.Format("Error while loading X calibration data: {0}", exc.Message));
                return false;
            }

            return res;
        }
        #endregion XmlRead
    }
}
