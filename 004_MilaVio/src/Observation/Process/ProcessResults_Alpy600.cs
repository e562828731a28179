#region Using
using System.Xml;

using MilaVio.Common.Queries;
using MilaVio.Img;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Process.Common;
using MilaVio.Resources.Localization;
#endregion

namespace MilaVio.Observation.Process
{
    /// <summary>
    /// This object is the container for every result from processes that are used by the spectroscopy.
    /// 
    /// It inherits from ProcessResults some members contributing to the processing results at every stages of the processes.
    /// It must manage :
    /// - images from acquisition
    ///	- master images
    ///	- intermediate results, extracted images
    /// - progress status
    /// - ...
    /// </summary>
    public class ProcessResults_Alpy600 : ProcessResults
    {

        #region Public Members

        /// <summary>
        /// Extracted calibration master images
        /// </summary>
        public RallazoImageProcess[] MasterCalibration = new RallazoImageProcess[0];

        /// <summary>
        /// Calibrated wavelength X scale
        /// </summary>
        public double[] CalibrationX = new double[0];

        /// <summary>
        /// Wavelength calibrated reference level
        /// </summary>
        public RallazoImageProcess CalibrationIR = new RallazoImageProcess();

        /// <summary>
        /// Wavelength calibrated object spectra
        /// </summary>
        public RallazoImageProcess SpectrumObject = new RallazoImageProcess();

        /// <summary>
        /// Wavelength calibrated calibration spectra
        /// </summary>
        public RallazoImageProcess SpectrumCalibration = new RallazoImageProcess();
        #endregion

        /// <summary>
        /// Constructor that presets process step status for the spectroscopy processes
        /// </summary>
        public ProcessResults_Alpy600()
            : base()
        {
            // all LUMINANCE processes
            ProcessStatus_Step prepStep = new ProcessStatus_Step();
            // Preprocess, geometry, extraction and stacking track both the object basket and the
            // first calibration basket.
            prepStep.Add(BasketId.Object1, new ProcessStatus_Basket());
            prepStep.Add(BasketId.GetId(EnumRallazoImageClass.Calibration, 1), new ProcessStatus_Basket());

            // The first step takes prepStep itself and the others get duplicates, so no two steps
            // share basket status objects.
            STATUS_MGR.Add(ERallazoProcessStep.preprocess, prepStep);
            STATUS_MGR.Add(ERallazoProcessStep.geometry, prepStep.Duplicate());
            STATUS_MGR.Add(ERallazoProcessStep.extraction, prepStep.Duplicate());
            STATUS_MGR.Add(ERallazoProcessStep.stacked, prepStep.Duplicate());

            ProcessStatus_Step calibStep = new ProcessStatus_Step();
            // calibWavelength, calibIR, Scale and crop track the object basket only.
            calibStep.Add(BasketId.Object1, new ProcessStatus_Basket());

            STATUS_MGR.Add(ERallazoProcessStep.calibWavelength, calibStep);
            STATUS_MGR.Add(ERallazoProcessStep.calibIR, calibStep.Duplicate());
            STATUS_MGR.Add(ERallazoProcessStep.Scale, calibStep.Duplicate());
            STATUS_MGR.Add(ERallazoProcessStep.crop, calibStep.Duplicate());
        }

        /// <summary>
        /// CreateInstance
        /// </summary>
        /// <returns></returns>
        public override ProcessResults CreateInstance()
        {
            return new ProcessResults_Alpy600();
        }

        /// <summary>
        /// Duplicate
        /// </summary>
        /// <returns>An independant copy of the current object</returns>
        public override ProcessResults Duplicate()
        {
            var newObj = (ProcessResults_Alpy600)base.Duplicate();

            // The arrays and spectra are copied, so the copy and the original hold separate
            // CalibrationX values, master calibration lists and spectra.
            newObj.MasterCalibration = (RallazoImageProcess[])MasterCalibration.Clone();
            newObj.CalibrationX = (double[])CalibrationX.Clone();
            newObj.CalibrationIR = CalibrationIR;
            newObj.SpectrumObject = new RallazoImageProcess(SpectrumObject);
            newObj.SpectrumCalibration = new RallazoImageProcess(SpectrumCalibration);

            return newObj;
        }

        /// <summary>
        /// On reset, clear all status and set processes to NOT_STARTED
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            // Empty arrays rather than null, so callers can read Length without a null check.
            MasterCalibration = new RallazoImageProcess[0];

            CalibrationX = new double[0];
            CalibrationIR = new RallazoImageProcess();

            SpectrumObject = new RallazoImageProcess();
            SpectrumCalibration = new RallazoImageProcess();
        }


        /// <summary>
        /// Saves to Xml
        /// </summary>
        /// <param name="p_xmlRootNode"></param>
        /// <returns></returns>
        public override bool XmlWrite(XmlNode p_xmlRootNode)
        {
            // Only the base data goes to XML; the spectra and calibration arrays are not written
            // here.
            bool bRet = true;

            // First manage all basic inheritance
            if (!base.XmlWrite(p_xmlRootNode))
            {
                return false;
            }

            return bRet;
        }


        /// <summary>
        /// Loads from Xml
        /// </summary>
        /// <param name="p_xmlNodeRoot"></param>
        /// <returns></returns>
        public override bool XmlRead(XmlNode p_xmlNodeRoot)
        {
            // Fails only when the base read fails.
            if (!base.XmlRead(p_xmlNodeRoot))
            {
                return false;
            }

            return true;
        }
    }
}
