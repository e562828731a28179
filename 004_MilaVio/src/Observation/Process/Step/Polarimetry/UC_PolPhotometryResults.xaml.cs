/*
 * Displays and stores photometry values for the polarimetry step. The results control binds to a
 * SpotsIntensity and shows its two spot intensities with two decimals. SpotsIntensity and
 * PhotomBasketResults hold plain numbers that can be copied, and each writes itself as one XML
 * node with a version attribute and reads it back, logging and returning false on an exception.
 */
using System;
using System.Windows.Controls;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using System.Globalization;
using System.Xml;
using MilaVio.Observation.Basket;
using MilaVio.Resources.Localization;


namespace MilaVio.Observation.Process.Step.Polarimetry
{
    /// <summary>
    /// Interaction logic for UC_PolPhotometryResults.xaml
    /// </summary>
    public partial class UC_PolPhotometryResults : UserControl
    {
        private SpotsIntensity RESULTS { get { return this.DataContext as SpotsIntensity; } }

        public UC_PolPhotometryResults()
        {
            InitializeComponent();
            // The caption is set once, at construction, from the localized strings.
            label_intensity.Content = RallazoStrings.UC_PolPhotometryResults;
        }
        private void UserControl_Initialized(object sender, EventArgs e)
        {
        }
        public void SetDataContext(SpotsIntensity phRes)
        {
            DataContext = phRes;
            // A null or non-SpotsIntensity argument leaves both labels showing their previous
            // text.
            if (RESULTS == null)
                return;
            label_intensity1.Content = RESULTS.SpotA_ADU.ToString("0.00");
            label_intensity2.Content = RESULTS.SpotB_ADU.ToString("0.00");
        }
    }

    public class SpotsIntensity
    {
        /// <summary>
        /// The XML element name used both to write the node and to find it when reading.
        /// </summary>
        public static readonly string s_xmlHeader = "SpotsIntensity";

        public double SpotA_ADU { get; set; }
        public double SpotB_ADU { get; set; }

        public SpotsIntensity Duplicate()
        {
            SpotsIntensity result = new SpotsIntensity();
            result.SpotA_ADU = SpotA_ADU;
            result.SpotB_ADU = SpotB_ADU;
            return result;
        }
        /// <summary>
        /// Scales both spots by the same factor so their sum equals p_intensity while keeping their
        /// ratio; for example 30 and 10 normalized to 1 give a factor of 0.025 and values 0.75 and
        /// 0.25.
        /// </summary>
        public void Normalize(double p_intensity)
        {
            double sum = SpotA_ADU + SpotB_ADU;
            double coef = p_intensity / sum;
            SpotA_ADU *= coef;
            SpotB_ADU *= coef;
        }
        public bool XmlWrite(XmlNode p_xmlRootNode)
        {
            bool result = true;
            try
            {
                XmlNode xmlBasketNode = RallazoXmlTools.AddNode(p_xmlRootNode, s_xmlHeader);
                if (xmlBasketNode == null)
                    return false;
                RallazoXmlTools.SetAttribute(xmlBasketNode, "Version", "1.0");
                // Values are written with the invariant culture, so the decimal separator does not
                // depend on the user's locale.
                RallazoXmlTools.SetAttribute(xmlBasketNode, "SpotA", SpotA_ADU.ToString(CultureInfo.InvariantCulture));
                RallazoXmlTools.SetAttribute(xmlBasketNode, "SpotB", SpotB_ADU.ToString(CultureInfo.InvariantCulture));
            }
            catch (Exception exc)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.RallazoProcessData_XmlWrite_error, "SpotsIntensity", exc.Message), LogLevel.Basic);
                return false;
            }
            return result;
        }
        public bool XmlRead(XmlNode p_root)
        {
            bool result = true;
            try
            {
                XmlNode xmlNodeRes = p_root;
                // Reading accepts either the SpotsIntensity node itself or a parent to search
                // under.
                if (p_root.Name != s_xmlHeader)
                    xmlNodeRes = RallazoXmlTools.FindNode(p_root, s_xmlHeader, false);
                double version;
                RallazoXmlTools.ReadAttribute(xmlNodeRes, "Version", out version);
                // A version that is not above zero skips both values, and any attribute that fails
                // to read keeps the current value.
                if (version > 0)
                {
                    double value;
                    if (RallazoXmlTools.ReadAttribute(xmlNodeRes, "SpotA", out value))
                        SpotA_ADU = value;
                    if (RallazoXmlTools.ReadAttribute(xmlNodeRes, "SpotB", out value))
                        SpotB_ADU = value;
                }
            }
            catch (Exception exc)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.RallazoProcess_XmlRead_error, exc.Message), LogLevel.Basic);
                return false;
            }
            return result;
        }
    }

    public class PhotomBasketResults
    {
        public double MEAN1 { get; set; }
        public double MEAN2 { get; set; }
        public double STANDARD_DEVIATION1 { get; set; }
        public double STANDARD_DEVIATION2 { get; set; }
        /// <summary>
        /// Starts with all four statistics at zero through Reset.
        /// </summary>
        public PhotomBasketResults()
        {
            Reset();
        }
        public PhotomBasketResults Duplicate()
        {
            PhotomBasketResults result = new PhotomBasketResults();
            result.MEAN1 = MEAN1; result.MEAN2 = MEAN2; result.STANDARD_DEVIATION1 = STANDARD_DEVIATION1; result.STANDARD_DEVIATION2 = STANDARD_DEVIATION2;
            return result;
        }
        public void Reset()
        {
            MEAN1 = 0; MEAN2 = 0; STANDARD_DEVIATION1 = 0; STANDARD_DEVIATION2 = 0;
        }
        public bool XmlWrite(XmlNode p_xmlRootNode)
        {
            bool result = true;
            try
            {
                XmlNode xmlBasketNode = RallazoXmlTools.AddNode(p_xmlRootNode, "BasketStack");
                if (xmlBasketNode == null)
                    return false;
                RallazoXmlTools.SetAttribute(xmlBasketNode, "Version", "1.0");
                // Mean and standard deviation pairs are written under one "BasketStack" element
                // that XmlRead looks for.
                RallazoXmlTools.SetAttribute(xmlBasketNode, "Mean1", MEAN1);
                RallazoXmlTools.SetAttribute(xmlBasketNode, "Mean2", MEAN2);
                RallazoXmlTools.SetAttribute(xmlBasketNode, "StandardDev1", STANDARD_DEVIATION1);
                RallazoXmlTools.SetAttribute(xmlBasketNode, "StandardDev2", STANDARD_DEVIATION2);
            }
            catch (Exception exc)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.RallazoProcessData_XmlWrite_error, "PhotomBasketRes", exc.Message), LogLevel.Basic);
                return false;
            }
            return result;
        }
        public bool XmlRead(XmlNode p_xmlNodeRoot)
        {
            bool result = true;
            try
            {
                XmlNode xmlBasket = RallazoXmlTools.FindNode(p_xmlNodeRoot, "BasketStack", false);
                // Without a BasketStack node, reading fails and every current value is kept.
                if (xmlBasket == null)
                    return false;
                double version;
                // The version is read but not used to choose how the attributes are parsed.
                RallazoXmlTools.ReadAttribute(xmlBasket, "Version", out version);
                double value;
                if (RallazoXmlTools.ReadAttribute(xmlBasket, "Mean1", out value))
                    MEAN1 = value;
                if (RallazoXmlTools.ReadAttribute(xmlBasket, "Mean2", out value))
                    MEAN2 = value; 
                if (RallazoXmlTools.ReadAttribute(xmlBasket, "StandardDev1", out value))
                    STANDARD_DEVIATION1 = value;
                if (RallazoXmlTools.ReadAttribute(xmlBasket, "StandardDev2", out value))
                    STANDARD_DEVIATION2 = value;
            }
            catch (Exception exc)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.RallazoProcess_XmlRead_error + " (PhotomBasketRes)", exc.Message), LogLevel.Basic);
                return false;
            }
            return result;
        }
    }
}
