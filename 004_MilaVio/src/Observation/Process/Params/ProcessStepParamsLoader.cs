/*
 * Turns one XML node into a typed process-step parameter object and the step it belongs to.
 * ReadXml tests the node's name against each parameter class's static name check, in a fixed
 * order. It builds a fresh instance of the first class that matches and hands the node to that
 * instance's XmlRead, whose result becomes the return value. A name that matches no class gives
 * the unknown step and a true return without reading anything.
 */
using MilaVio.Common.Log;
using MilaVio.Observation.Process.Common;
using System.Xml;

using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Process.Params
{
    /// <summary>
    /// Has only a static method and keeps no state between calls.
    /// </summary>
    class ProcessStepParamsLoader
    {
        #region ParseXmlParam
        /// <summary>
        /// Parse a single parameter instance using its XML node
        /// </summary>
        /// <param name="p_node"></param>
        /// <param name="p_outProcessStep"></param>
        /// <param name="p_outProcessStepParams"></param>
        /// <returns></returns>
        public static bool ReadXml(XmlNode p_node, out ERallazoProcessStep p_outProcessStep, out ProcessStepParams p_outProcessStepParams)
        {
            // The plain base instance assigned here is what the caller receives when no branch
            // matches, since only the recognized branches replace it.
            p_outProcessStepParams = new ProcessStepParams();

            // Tests run top to bottom and the first match wins, so if two classes ever accept the
            // same name, the earlier branch decides which class reads it.
            if (ProcessStepParams_Master.IsNodeName(p_node.Name))
            {
                p_outProcessStep = ERallazoProcessStep.master;
                p_outProcessStepParams = new ProcessStepParams_Master();
            }
            else if (ProcessStepParams_MasterUvex.IsNodeName(p_node.Name))
            {
                // The plain master node name and the Uvex one both report the master step; only
                // the parameter class that reads the node differs.
                p_outProcessStep = ERallazoProcessStep.master;
                p_outProcessStepParams = new ProcessStepParams_MasterUvex();
            }
            else if (ProcessStepParams_Crop.IsNodeName(p_node.Name))
            {
                p_outProcessStep = ERallazoProcessStep.Crop;
                p_outProcessStepParams = new ProcessStepParams_Crop();
            }
            else if (ProcessStepParams_Scaling.IsNodeName(p_node.Name))
            {
                p_outProcessStep = ERallazoProcessStep.Scale;
                p_outProcessStepParams = new ProcessStepParams_Scaling();
            }
            else if (ProcessStepParams_CalibrationX_SingleOrder.IsNodeName(p_node.Name))
            {
                p_outProcessStep = ERallazoProcessStep.calibX;
                p_outProcessStepParams = new ProcessStepParams_CalibrationX_SingleOrder();
            }
            else if (ProcessStepParams_CalibX_Echelle.IsNode(p_node.Name))
            {
                p_outProcessStep = ERallazoProcessStep.echelleCalibX;
                p_outProcessStepParams = new ProcessStepParams_CalibX_Echelle();
            }
            else if (ProcessStepParams_Extraction.IsNodeName(p_node.Name))
            {
                p_outProcessStep = ERallazoProcessStep.extraction;
                p_outProcessStepParams = new ProcessStepParams_Extraction();
            }
            else if (ProcessStepParams_CMOS.IsNodeName(p_node.Name))
            {
                p_outProcessStep = ERallazoProcessStep.CMOS;
                p_outProcessStepParams = new ProcessStepParams_CMOS();
            }
            else if (ProcessStepParams_Geometry.IsNodeName(p_node.Name))
            {
                p_outProcessStep = ERallazoProcessStep.geometry;
                p_outProcessStepParams = new ProcessStepParams_Geometry();
            }
            else if (ProcessStepParams_GeometryEchelle.IsNodeName(p_node.Name))
            {
                p_outProcessStep = ERallazoProcessStep.geometryEchelle;
                p_outProcessStepParams = new ProcessStepParams_GeometryEchelle();
            }
            else if (ProcessStepParams_Intensity.IsNodeName(p_node.Name))
            {
                p_outProcessStep = ERallazoProcessStep.calibIR;
                p_outProcessStepParams = new ProcessStepParams_Intensity();
            }
            else if (ProcessStepParams_Intensity_Echelle.IsNodeName(p_node.Name))
            {
                p_outProcessStep = ERallazoProcessStep.echelleCalibIR;
                p_outProcessStepParams = new ProcessStepParams_Intensity_Echelle();
            }
            else if (ProcessStepParams_Photometry.IsNodeName(p_node.Name))
            {
                p_outProcessStep = ERallazoProcessStep.photometry;
                p_outProcessStepParams = new ProcessStepParams_Photometry();
            }
            else if (ProcessStepParams_Registration.IsNodeName(p_node.Name))
            {
                p_outProcessStep = ERallazoProcessStep.registration;
                p_outProcessStepParams = new ProcessStepParams_Registration();
            }
            else if (ProcessStepParams_HotPixels.IsNodeName(p_node.Name))
            {
                p_outProcessStep = ERallazoProcessStep.hotPixel;
                p_outProcessStepParams = new ProcessStepParams_HotPixels();
            }
            else if (ProcessStepParams_Orders.IsNodeName(p_node.Name))
            {
                p_outProcessStep = ERallazoProcessStep.ordersDetection;
                p_outProcessStepParams = new ProcessStepParams_Orders();
            }
            else if (ProcessStepParams_CalibrationDetection_eShel.IsNodeName(p_node.Name))
            {
                p_outProcessStep = ERallazoProcessStep.echelleCalibDetection;
                p_outProcessStepParams = new ProcessStepParams_CalibrationDetection_eShel();
            }
            else if (ProcessStepParams_Final_Echelle.IsNodeName(p_node.Name))
            {
                p_outProcessStep = ERallazoProcessStep.echelleFinal;
                p_outProcessStepParams = new ProcessStepParams_Final_Echelle();
            }
            else
            {
                // An unrecognized node is not treated as an error: the step is unknown, no XmlRead
                // runs, and true is returned along with the base instance from the top of the
                // method.
                p_outProcessStep = ERallazoProcessStep.unknown;
                return true;
            }
            // Every recognized branch ends here, so the return value depends only on whether the
            // chosen class's XmlRead succeeds.
            return p_outProcessStepParams.XmlRead(p_node);
        }
        #endregion ParseXmlParam
    }
}
