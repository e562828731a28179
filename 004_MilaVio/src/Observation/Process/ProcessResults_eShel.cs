/*
 * Holds the results of an eShel processing run, meaning the calibration and spectrum images it
 * keeps, plus a status tree registered in the constructor. The preprocess, geometry, extraction
 * and stacked steps track the object basket and the first calibration basket. The wavelength
 * calibration, IR calibration, scale and crop steps track only the object basket. Duplicate
 * carries over CalibrationX, Reset replaces all five eShel fields, and XML persistence is left
 * entirely to the base class.
 */
using System.Diagnostics;
using System.Xml;

using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Common;
using MilaVio.Observation.Frame;
using MilaVio.Observation.Image;
using MilaVio.Observation.Parameter;
using MilaVio.Observation.Observing;
using MilaVio.Observation.Object;
using MilaVio.Observation.Output;
using MilaVio.Observation.Process.Common;
using MilaVio.Device;
using MilaVio.Img;
using MilaVio.Img.Operators;
using MilaVio.Observation.Manager;
using MilaVio.Observation.Data;
using MilaVio.Observation.Tools.Manager;

namespace MilaVio.Observation.Process
{
    public class ProcessResults_eShel : ProcessResults
    {
        public RallazoImageProcess[] MasterCalibration = new RallazoImageProcess[] {};
        public double[] CalibrationX = new double[] { };
        public RallazoImageProcess CalibrationIR = new RallazoImageProcess();
        public RallazoImageProcess SpectrumObject = new RallazoImageProcess();
        public RallazoImageProcess SpectrumCalibration = new RallazoImageProcess();

        //**********************************************************
        //   CONSTRUCTOR
        //**********************************************************

        public ProcessResults_eShel()
        {
            #region STATUS_MGR

            // Each step registered below must own its own baskets, so step1 is added once as it is
            // and every other step gets a Duplicate; reusing one instance would make an update to
            // one step show up in all of them.
            ProcessStatus_Step step1 = new ProcessStatus_Step();
            step1.Add(BasketId.Object1, new ProcessStatus_Basket());
            step1.Add(BasketId.GetId(EnumRallazoImageClass.Calibration, 1), new ProcessStatus_Basket());

            // The status manager treats its key order as processing order when it resets or
            // evaluates later steps, so these Add calls must stay in pipeline order.
            this.STATUS_MGR.Add(ERallazoProcessStep.preprocess, step1);
            this.STATUS_MGR.Add(ERallazoProcessStep.geometry, step1.Duplicate());
            this.STATUS_MGR.Add(ERallazoProcessStep.extraction, step1.Duplicate());
            this.STATUS_MGR.Add(ERallazoProcessStep.stacked, step1.Duplicate());

            ProcessStatus_Step step2 = new ProcessStatus_Step();
            step2.Add(BasketId.Object1, new ProcessStatus_Basket());

            this.STATUS_MGR.Add(ERallazoProcessStep.calibWavelength, step2);
            this.STATUS_MGR.Add(ERallazoProcessStep.calibIR, step2.Duplicate());
            this.STATUS_MGR.Add(ERallazoProcessStep.Scale, step2.Duplicate());
            this.STATUS_MGR.Add(ERallazoProcessStep.crop, step2.Duplicate());
            
            #endregion
        }

        public override ProcessResults CreateInstance()
        {
            return new ProcessResults_eShel();
        }

        public override ProcessResults Duplicate()
        {
            ProcessResults_eShel res = (ProcessResults_eShel)base.Duplicate();
            
            // Only the array reference is copied, so the duplicate and the original share
            // CalibrationX elements until one of them is Reset, which assigns a fresh array.
            res.CalibrationX = this.CalibrationX;
            return res;
        }

        public override void Reset()
        {
            base.Reset();
            MasterCalibration = new RallazoImageProcess[] { };
            CalibrationX = new double[] { };
            CalibrationIR = new RallazoImageProcess();
            SpectrumObject = new RallazoImageProcess();
            SpectrumCalibration = new RallazoImageProcess();
        }

        //**********************************************************
        //   PERSISTENCE
        //**********************************************************

        public override bool XmlWrite(XmlNode p_xmlRootNode)
        {
            return base.XmlWrite(p_xmlRootNode);
        }

        public override bool XmlRead(XmlNode p_xmlNodeRoot)
        {
            return base.XmlRead(p_xmlNodeRoot);
        }
    }
}
