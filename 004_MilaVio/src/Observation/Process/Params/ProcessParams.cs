/*
 * Holds the parameters of a processing sequence: a basket image id, two flags, and a StepParamsMgr
 * that stores ProcessStepParams objects per step, grouped by order. GetProcessStepParameters
 * fetches an entry and, when asked, builds a missing one through the CreateStepParams factory.
 * Settings persist as XML under a ProcessParams node (the older ProcessData name is still found),
 * either in a caller's document or in a default file in the user data folder; reading branches on
 * the stored version and then folds any hot-pixel entry into the master step.
 * ProcessParams_Imaging adds a registration step and an Imaging child node on the same read and
 * write paths.
 */
#region Using

using System;
using System.IO;
using MilaVio.Common.Log;
using MilaVio.Config;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Step.PreProcess;
using MilaVio.Resources.Localization;
using System.Xml;
using MilaVio.Common.Tools;
using System.Collections.Generic;
using MilaVio.Observation.Process.Step.Polarimetry;
using MilaVio.Observation.Process.Step.Registration;
using MilaVio.Observation.Process.Step.Final;

#endregion

namespace MilaVio.Observation.Process.Params
{
    /// <summary>
    /// sequence 
    /// </summary>
    public class ProcessParams
    {
        #region Membres

        public BasketImageId BASKET_IMAGE_ID = new BasketImageId();
        /// <summary>
        /// Both flags are written as attributes but read back only from version 5 or later data;
        /// older data keeps their current values.
        /// </summary>
        public bool SaveStepResults = true;
        public bool KeepRawAduLevel = false;

        /// <summary>
        /// Holds the step parameter objects; the CMOS property, GetProcessStepParameters, the
        /// status queries and the XML read and write all go through it.
        /// </summary>
        public ProcessStepParamsMgr StepParamsMgr = new ProcessStepParamsMgr();

        /// <summary>
        /// Older root name, tried only when no s_xmlHeader node is found while reading; writing
        /// always uses s_xmlHeader.
        /// </summary>
        public static readonly string s_xmlHeaderOld = "ProcessData";
        public static readonly string s_xmlHeader = "ProcessParams";

        #endregion Membres

        #region Constructors

        /// <summary>
        /// The master slot starts out holding a hot-pixel parameter object; ProcessParams_Imaging
        /// replaces it in its own constructor, and XmlRead replaces it whenever it has to store a
        /// master threshold.
        /// </summary>
        public ProcessParams()
        {
            StepParamsMgr.Set(ERallazoProcessStep.master, new ProcessStepParams_HotPixels());
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// CMOS step setup
        /// </summary>
        public ProcessStepParams_CMOS CMOS
        {
            // Null both when no CMOS entry exists and when the entry is of another type, because
            // of the as cast.
            get
            {
                if (!StepParamsMgr.ContainsKey(ERallazoProcessStep.CMOS))
                {
                    return null;
                }

                return StepParamsMgr[ERallazoProcessStep.CMOS] as ProcessStepParams_CMOS;
            }
        }

        #region CreateStepParams

        /// <summary>
        /// Factory used only when a missing step is requested with create set. Master depends on
        /// the process type: a Uvex process gets ProcessStepParams_MasterUvex, any other
        /// ProcessStepParams_Master. Both calibration-X steps share one class, the echelle one
        /// built with the automatic method and fresh calibration parameters. Steps mapped to null,
        /// such as flat, stack or sky, have no parameter object, and the caller then returns null
        /// without adding anything.
        /// </summary>
        protected virtual ProcessStepParams CreateStepParams(ERallazoProcessStep step, RallazoProcessId process_id)
        {
            ProcessStepParams ret;

            switch (step)
            {
                case ERallazoProcessStep.master:
                    ret = (process_id.Type == ERallazoProcessType.Uvex) ?
                        ((ProcessStepParams)new ProcessStepParams_MasterUvex()) :
                        ((ProcessStepParams)new ProcessStepParams_Master());
                    break;
                case ERallazoProcessStep.CMOS:
                    ret = new ProcessStepParams_CMOS();
                    break;
                case ERallazoProcessStep.geometry:
                    ret = new ProcessStepParams_Geometry();
                    break;
                case ERallazoProcessStep.extraction:
                    ret = new ProcessStepParams_Extraction();
                    break;
                case ERallazoProcessStep.calibX:
                    ret = new Params.ProcessStepParams_CalibrationX_SingleOrder();
                    break;
                case ERallazoProcessStep.echelleCalibX:
                    ret = new Params.ProcessStepParams_CalibrationX_SingleOrder(EWavelengthCalibrationMethod.automatic, new StepParams_CalibrationParameters(), true);
                    break;
                case ERallazoProcessStep.calibIR:
                    ret = new ProcessStepParams_Intensity();
                    break;
                case ERallazoProcessStep.echelleCalibIR:
                    ret = new ProcessStepParams_Intensity_Echelle();
                    break;
                case ERallazoProcessStep.Scale:
                    ret = new ProcessStepParams_Scaling();
                    break;
                case ERallazoProcessStep.Crop:
                    ret = new ProcessStepParams_Crop();
                    break;
                case ERallazoProcessStep.colorization:
                    ret = new ProcessStepParams_Colorization();
                    break;
                case ERallazoProcessStep.flat:
                    ret = null;
                    break;
                case ERallazoProcessStep.global:
                    ret = null;
                    break;
                case ERallazoProcessStep.hotPixel:
                    ret = new ProcessStepParams_HotPixels();
                    break;
                case ERallazoProcessStep.ordersDetection:
                    ret = new ProcessStepParams_Orders();
                    break;
                case ERallazoProcessStep.geometryEchelle:
                    ret = new ProcessStepParams_GeometryEchelle();
                    break;
                case ERallazoProcessStep.photometry:
                    ret = new ProcessStepParams_Photometry();
                    break;
                case ERallazoProcessStep.polarimetry:
                    ret = new ProcessStepParams_Polarimetry();
                    break;
                case ERallazoProcessStep.preprocess:
                    ret = null;
                    break;
                case ERallazoProcessStep.registration:
                    ret = new ProcessStepParams_Registration();
                    break;
                case ERallazoProcessStep.sky:
                    ret = null;
                    break;
                case ERallazoProcessStep.stack:
                    ret = null;
                    break;
                case ERallazoProcessStep.unknown:
                    ret = null;
                    break;
                default:
                    ret = null;
                    break;
            }

            return ret;
        }

        #endregion CreateStepParams

        /// <summary>
        /// Passes RallazoProcessId.Unknown, so a master entry created here takes whichever branch
        /// that id's Type selects in CreateStepParams.
        /// </summary>
        public virtual ProcessStepParams GetStep(int order, ERallazoProcessStep step, bool create = false)
        {
            return GetProcessStepParameters(order, RallazoProcessId.Unknown, step, create);
        }

        /// <summary>
        /// Returns null when the manager gives no dictionary for the order, when the step is
        /// missing and create is false, or when the factory has nothing for the step. Example: on
        /// fresh parameters, a call for order 0, CMOS, create true asks the manager for the order-0
        /// dictionary, builds a ProcessStepParams_CMOS, stores it and returns it; a later call
        /// returns that same stored object.
        /// </summary>
        public ProcessStepParams GetProcessStepParameters(int order, RallazoProcessId process_id, ERallazoProcessStep step, bool create)
        {
            ProcessStepParamsDictionary dic = StepParamsMgr.Get(order, create);
            if (dic == null)
            {
                return null;
            }

            if (!dic.ContainsKey(step))
            {
                if (!create)
                {
                    return null;
                }

                // Only a non-null product is stored, so unsupported steps never leave null values
                // in the dictionary.
                ProcessStepParams psp = CreateStepParams(step, process_id);
                if (psp != null)
                {
                    dic.Add(step, psp);
                }
                else
                {
                    return null;
                }
            }

            if (!dic.ContainsKey(step))
            {
                return null;
            }

            return dic[step];
        }

        #region Status

        /// <summary>
        /// The three status overloads forward to the manager; ProcessParams_Imaging overrides only
        /// the per-step one.
        /// </summary>
        public virtual ERallazoStatus GetStatus()
        {
            return StepParamsMgr.GetStatus();
        }

        public virtual ERallazoStatus GetStatus(ERallazoProcessStep step)
        {
            return StepParamsMgr.GetStatus(step);
        }

        public virtual ERallazoStatus GetStatus(ERallazoProcessStep step, int order)
        {
            return StepParamsMgr.GetStatus(step, order);
        }

        #endregion Status

        #region Duplicate

        /// <summary>
        /// Overridden by subclasses so that Duplicate keeps the runtime type.
        /// </summary>
        public virtual ProcessParams CreateInstance()
        {
            return new ProcessParams();
        }

        /// <summary>
        /// The copy receives the results of BASKET_IMAGE_ID.Duplicate and StepParamsMgr.Duplicate
        /// in place of the objects its constructor made; only the two flags are copied directly.
        /// </summary>
        public virtual ProcessParams Duplicate()
        {
            ProcessParams pd = CreateInstance();

            pd.BASKET_IMAGE_ID = BASKET_IMAGE_ID.Duplicate();
            pd.StepParamsMgr = StepParamsMgr.Duplicate();

            pd.SaveStepResults = this.SaveStepResults;
            pd.KeepRawAduLevel = this.KeepRawAduLevel;

            return pd;
        }

        #endregion Duplicate


        /// <summary>
        /// Gets the default file name.
        /// </summary>
        protected virtual FileInfo DefaultFileName
        {
            // Builds a new FileInfo on each access by appending the file name to the folder
            // string, which therefore needs its trailing separator; the Imaging subclass points to
            // a separate file.
            get
            {
                return new FileInfo(MilaVio.Config.RallazoConfig.UserApplicationDataFolder + "DefaultsProcessParams.xml");
            }
        }

        /// <summary>
        /// Sauvegarde les paramètres dans un fichier XML
        /// </summary>
        public bool SaveDefault()
        {
            // Any existing default file is deleted before the document is built, so when XmlWrite
            // reports failure the method returns false with no default file left. Exceptions,
            // including I/O errors, are logged and give false.
            try
            {
                if (DefaultFileName.Exists)
                {
                    DefaultFileName.Delete();
                }

                XmlDocument xmlDoc = RallazoXmlTools.CreateXmlDoc();
                if (XmlWrite(xmlDoc))
                {
                    xmlDoc.Save(DefaultFileName.FullName);
                    return true;
                }
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.ProcessParams_SaveDefaultError, DefaultFileName.FullName, ex.Message), LogLevel.Basic, true);
            }

            return false;
        }

        /// <summary>
        /// Expensive function - creates a new File every time
        /// Charge les paramètres depuis un fichier XML
        /// </summary>
        public virtual bool LoadDefault()
        {
            // A missing file returns false without logging. The document's ProcessParams or
            // ProcessData node goes to the virtual XmlRead, so a subclass reads its own extra
            // settings as well.
            try
            {
                if (DefaultFileName.Exists)
                {
                    XmlDocument xmlDoc = RallazoXmlTools.CreateXmlDoc();
                    xmlDoc.Load(DefaultFileName.FullName);
                    XmlNode xmlNode = FindNode_ProcessParams(xmlDoc);
                    return XmlRead(ref xmlNode);
                }
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.ProcessParams_LoadDefaultError, DefaultFileName.FullName, ex.Message), LogLevel.Basic, true);
            }

            return false;
        }

        /// <summary>
        /// Current name first, then the old one; null when neither is found under rootNode.
        /// </summary>
        public static XmlNode FindNode_ProcessParams(XmlNode rootNode)
        {
            XmlNode nodeProcessData = RallazoXmlTools.FindNode(rootNode, s_xmlHeader, false);

            if (nodeProcessData == null)
            {
                nodeProcessData = RallazoXmlTools.FindNode(rootNode, s_xmlHeaderOld, false);
            }

            return nodeProcessData;
        }

        public virtual bool XmlWrite(XmlNode p_xmlRootNode)
        {
            bool ret = true;

            try
            {
                // Created when absent, so writing into an empty document builds the node.
                XmlNode xmlProcessData = RallazoXmlTools.FindNode(p_xmlRootNode, ProcessParams.s_xmlHeader, true);
                if (xmlProcessData == null)
                {
                    return false;
                }

                // Always stamped 5.0, which sends XmlRead into its newest branch, the one that
                // also reads the two flags.
                RallazoXmlTools.SetAttribute(xmlProcessData, "Version", "5.0", true);

                RallazoXmlTools.SetAttribute(xmlProcessData, "SaveStepResults", SaveStepResults, false);
                RallazoXmlTools.SetAttribute(xmlProcessData, "KeepRawAduLevel", KeepRawAduLevel, false);

                // A manager failure keeps the attributes already written but makes the method
                // report false.
                if (!StepParamsMgr.XmlWrite(xmlProcessData))
                {
                    ret = false;
                }

                
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.RallazoProcessData_XmlWrite_error, "ProcessParams", ex.Message), LogLevel.Basic, false);
                return false;
            }

            return ret;
        }

        public virtual bool XmlRead(ref XmlNode p_xmlNodeRoot)
        {
            bool ret = true;

            try
            {
                // The ref argument is moved onto the found ProcessParams node; the Imaging
                // override relies on this to continue reading beneath that node.
                p_xmlNodeRoot = ProcessParams.FindNode_ProcessParams(p_xmlNodeRoot);
                if (p_xmlNodeRoot == null)
                {
                    return false;
                }

                double versionProcessData;
                RallazoXmlTools.ReadAttribute(p_xmlNodeRoot, "Version", out versionProcessData);

                // Version 2 kept only the hot-pixel sigma as an attribute. The master entry is
                // replaced with a ProcessStepParams_Master when it holds another type, since the
                // base constructor puts a hot-pixel object there.
                if (versionProcessData == 2)
                {
                    int nbSigmaThreshold;
                    if (!RallazoXmlTools.ReadAttribute(p_xmlNodeRoot, "HotPixelDetection_NbSigma", out nbSigmaThreshold))
                    {
                        ret = false;
                    }
                    else
                    {
                        if (!StepParamsMgr.ContainsKey(ERallazoProcessStep.master) || !(StepParamsMgr[ERallazoProcessStep.master] is ProcessStepParams_Master))
                        {
                            StepParamsMgr.Set(ERallazoProcessStep.master, new ProcessStepParams_Master());
                        }
                        ((ProcessStepParams_Master)StepParamsMgr[ERallazoProcessStep.master]).HotPixelNbSigmaThreshold = nbSigmaThreshold;
                    }
                }
                else if (versionProcessData == 3)
                {
                    // Version 3 stored each step as its own child node; a child the loader can't
                    // read marks the result false, but the others are still applied, each
                    // replacing any entry for its step.
                    foreach (XmlNode node in p_xmlNodeRoot.ChildNodes)
                    {
                        ERallazoProcessStep stepId;
                        ProcessStepParams stepParms;
                        if (!ProcessStepParamsLoader.ReadXml(node, out stepId, out stepParms))
                        {
                            ret = false;
                            continue;
                        }

                        StepParamsMgr.Set(stepId, stepParms);
                    }
                }
                else if (versionProcessData > 3)
                {
                    // Any version above 3, including non-integral ones such as 3.5, lets the
                    // manager read its own nodes. Versions below 2, or between 2 and 3 such as
                    // 2.5, match no branch and load no steps.
                    if (!StepParamsMgr.XmlRead(p_xmlNodeRoot))
                    {
                        ret = false;
                    }

                    if (versionProcessData >= 5)
                    {
                        // Flags exist only from version 5; an absent or unreadable attribute
                        // leaves the current value, so reading version 4.0 data into a fresh
                        // object keeps SaveStepResults true and KeepRawAduLevel false.
                        bool tmp;
                        if (RallazoXmlTools.ReadAttribute(p_xmlNodeRoot, "SaveStepResults", out tmp))
                        {
                            this.SaveStepResults = tmp;
                        }
                        if (RallazoXmlTools.ReadAttribute(p_xmlNodeRoot, "KeepRawAduLevel", out tmp))
                        {
                            this.KeepRawAduLevel = tmp;
                        }
                    }
                }

                // handle deprecated hot pixel -> merge with master 
                if (StepParamsMgr.ContainsKey(ERallazoProcessStep.hotPixel))
                {
                    // Runs for every version: a separate hot-pixel entry has its NB_SIGMA copied
                    // into the master's HotPixelNbSigmaThreshold, with a ProcessStepParams_Master
                    // created first if master is missing or of another type. The hot-pixel entry
                    // is then removed, so after a read the sigma is held only by master.
                    ProcessStepParams_HotPixels hot = StepParamsMgr[ERallazoProcessStep.hotPixel] as ProcessStepParams_HotPixels;

                    if (!StepParamsMgr.ContainsKey(ERallazoProcessStep.master) || !(StepParamsMgr[ERallazoProcessStep.master] is ProcessStepParams_Master))
                    {
                        StepParamsMgr.Set(ERallazoProcessStep.master, new ProcessStepParams_Master());
                    }
                    ((ProcessStepParams_Master)StepParamsMgr[ERallazoProcessStep.master]).HotPixelNbSigmaThreshold = hot.NB_SIGMA;

                    StepParamsMgr.Remove(ERallazoProcessStep.hotPixel, -1);
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and returns false, possibly after some settings have
                // already been applied.
                RallazoLogger.LogError(string.Format(RallazoStrings.RallazoProcess_XmlRead_error, ex.Message), LogLevel.Basic, false);
                return false;
            }

            return ret;
        }

        #endregion Methods
    }

    /// <summary>
    /// sequence for imaging process 
    /// </summary>
    public class ProcessParams_Imaging : ProcessParams
    {
        #region Membres

        /// <summary>
        /// Child of the ProcessParams node that holds the imaging block's version.
        /// </summary>
        public static readonly string s_strXmlHeaderImaging = "Imaging";

        #endregion Membres

        protected override FileInfo DefaultFileName
        {
            get
            {
                return new FileInfo(MilaVio.Config.RallazoConfig.UserApplicationDataFolder + "DefaultsProcessParams_Imaging.xml");
            }
        }

        /// <summary>
        /// Registration step setup
        /// </summary>
        public ProcessStepParams_Registration Registration
        {
            // The constructor stores a registration entry, so this returns it unless that entry
            // has since been replaced or removed; the as cast gives null for an entry of another
            // type.
            get
            {
                ProcessStepParams step = StepParamsMgr[ERallazoProcessStep.registration];
                return step as ProcessStepParams_Registration;
            }
        }

        /// <summary>
        /// Runs after the base constructor, so the hot-pixel object the base put under master is
        /// overwritten with a ProcessStepParams_Master.
        /// </summary>
        public ProcessParams_Imaging()
        {
            StepParamsMgr.Set(ERallazoProcessStep.master, new ProcessStepParams_Master());
            StepParamsMgr.Set(ERallazoProcessStep.registration, new ProcessStepParams_Registration());
        }

        public override ProcessParams CreateInstance()
        {
            return new ProcessParams_Imaging();
        }

        /// <summary>
        /// Base Duplicate creates its result through the overridden CreateInstance, so the cast
        /// yields the ProcessParams_Imaging copy.
        /// </summary>
        public override ProcessParams Duplicate()
        {
            return base.Duplicate() as ProcessParams_Imaging;
        }

        #region Status

        /// <summary>
        /// A stored step reports its own status. For a step with no entry, master, preprocess,
        /// stack and Final count as Complete and any other step as Unknown; for instance, a missing
        /// registration entry gives Unknown.
        /// </summary>
        public override ERallazoStatus GetStatus(ERallazoProcessStep step)
        {
            if (StepParamsMgr.ContainsKey(step))
            {
                return StepParamsMgr[step].GetStatus();
            }

            ERallazoStatus ret = ERallazoStatus.Complete;
            switch (step)
            {
                case ERallazoProcessStep.master:
                case ERallazoProcessStep.preprocess:
                case ERallazoProcessStep.stack:
                case ERallazoProcessStep.Final:
                    break;
                default:
                    ret = ERallazoStatus.Unknown;
                    break;
            }

            return ret;
        }

        #endregion Status

        #region Read write parameters

        public override bool XmlWrite(XmlNode p_xmlRootNode)
        {
            bool ret = true;

            try
            {
                // A base failure is remembered, but the Imaging node is still written.
                if (!base.XmlWrite(p_xmlRootNode))
                {
                    ret = false;
                }

                XmlNode xmlProcessData = RallazoXmlTools.FindNode(p_xmlRootNode, ProcessParams.s_xmlHeader, true);
                if (xmlProcessData == null)
                {
                    return false;
                }

                XmlNode xmlImaging = RallazoXmlTools.FindNode(xmlProcessData, ProcessParams_Imaging.s_strXmlHeaderImaging, true);
                if (xmlImaging == null)
                {
                    return false;
                }

                // Stamped 2.0; XmlRead reads registration from this node only for version 1,
                // because newer data carries it in the step manager.
                RallazoXmlTools.SetAttribute(xmlImaging, "Version", "2.0", true);
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.RallazoProcessData_XmlWrite_error, "ProcessParams_Image", ex.Message), LogLevel.Basic, false);
                return false;
            }

            return ret;
        }

        public override bool XmlRead(ref XmlNode p_xmlNodeRoot)
        {
            bool ret = true;

            try
            {
                // The base read must succeed, and through the ref argument it leaves p_xmlNodeRoot
                // on the ProcessParams node, where the Imaging child is looked up.
                if (!base.XmlRead(ref p_xmlNodeRoot))
                {
                    return false;
                }

                XmlNode xmlImaging = RallazoXmlTools.FindNode(p_xmlNodeRoot, ProcessParams_Imaging.s_strXmlHeaderImaging, false);
                if (xmlImaging == null)
                {
                    // No Imaging node means false even when the base settings loaded.
                    return false;
                }

                double version = 0;
                if (!RallazoXmlTools.ReadAttribute(xmlImaging, "Version", out version))
                {
                    ret = false;
                }

                // Only version 1 data kept registration inside the Imaging node; for version 2
                // nothing more is read here. Registration must be non-null for this call, which
                // the constructor's entry provides unless the base read replaced it.
                if (version == 1)
                {
                    if (!Registration.XmlRead(xmlImaging))
                    {
                        ret = false;
                    }
                }
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.RallazoProcess_XmlRead_error, ex.Message), LogLevel.Basic, false);
                return false;
            }

            return ret;
        }

        #endregion Read write parameters
    }
}
