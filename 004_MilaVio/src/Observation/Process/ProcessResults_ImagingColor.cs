#region Using
using System;
using System.Xml;

using MilaVio.Img;
using MilaVio.Common.Queries;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Process.Common;
using MilaVio.Resources.Localization;
#endregion

namespace MilaVio.Observation.Process
{

    /// <summary>
    /// This object is the container for every result from processes that are used to create a color image.
    /// It must manage :
    /// - images from acquisition
    ///	- master images
    ///	- intermediate images
    /// - progress status
    /// - ...
    /// </summary>
    public class ProcessResults_ImagingColor : ProcessResults_Imaging
    {
        #region Shortcuts

        /// <summary>Stack by consituents LUMINANCE</summary>
        public ProcessResults_Imaging.ProcessResults_Stack Stack_lum
        {
            // Object1 is the luminance stack, created by the ProcessResults_Imaging constructor;
            // this constructor adds Object2 to Object4 for red, green and blue.
            get { return Stack[BasketId.Object1]; }
            set { this.Stack[BasketId.Object1] = value; }
        }
        /// <summary>Stack by consituents RED</summary>
        public ProcessResults_Imaging.ProcessResults_Stack Stack_red
        {
            get { return Stack[BasketId.Object2]; }
            set { this.Stack[BasketId.Object2] = value; }
        }
        /// <summary>Stack by consituents GREEN</summary>
        public ProcessResults_Imaging.ProcessResults_Stack Stack_gre
        {
            get { return Stack[BasketId.Object3]; }
            set { this.Stack[BasketId.Object3] = value; }
        }
        /// <summary>Stack by consituents BLUE</summary>
        public ProcessResults_Imaging.ProcessResults_Stack Stack_blu
        {
            get { return Stack[BasketId.Object4]; }
            set { this.Stack[BasketId.Object4] = value; }
        }
        #endregion

        #region Public Members
        /// <summary>
        /// Colorized image
        /// </summary>
        public RallazoImageProcess imgColorized = new RallazoImageProcess();
        #endregion

        /// <summary>
        /// Constructor that presets process step status for the red, green and blue baskets and the colorization
        /// </summary>
        public ProcessResults_ImagingColor()
            : base()
        {
            //PREPROCESS
            ProcessStatus_Step prepStep = new ProcessStatus_Step();
            // Indexes 2 to 4 only, because the base constructor has already created the Object1
            // stack and its status.
            for (int i = 2; i <= 4; i++)
            {
                var bid = BasketId.GetId(EnumRallazoImageClass.Object, i);
                Stack.Add(bid, new ProcessResults_Stack());
                prepStep.Add(bid, new ProcessStatus_Basket());
            }
            // The base constructor has already registered these three steps for Object1, so they
            // are set here with the red, green and blue baskets rather than added again.
            STATUS_MGR.SetStep(ERallazoProcessStep.preprocess, prepStep);
            // Each step gets its own duplicate so the steps do not share basket status objects.
            STATUS_MGR.SetStep(ERallazoProcessStep.registration, prepStep.Duplicate());
            STATUS_MGR.SetStep(ERallazoProcessStep.stacked, prepStep.Duplicate());

            var colStep = new ProcessStatus_Step();
            // Colorization is tracked once for the whole image, under the id built from the Object
            // class alone.
            colStep.Add(BasketId.GetId(EnumRallazoImageClass.Object), new ProcessStatus_Basket());

            STATUS_MGR.Add(ERallazoProcessStep.colorization, colStep);
        }


        /// <summary>
        /// CreateInstance
        /// </summary>
        /// <returns>ProcessResults</returns>
        public override ProcessResults CreateInstance()
        {
            return new ProcessResults_ImagingColor();
        }

        /// <summary>
        /// Duplicate
        /// </summary>
        /// <returns>An independant copy of the current object</returns>
        public override ProcessResults Duplicate()
        {
            // The cast holds because base.Duplicate builds the copy through CreateInstance, which
            // is overridden here.
            var newObj = (ProcessResults_ImagingColor)base.Duplicate();

            newObj.RegistrationOffset = RegistrationOffset.Duplicate();
            newObj.imgColorized = new RallazoImageProcess(imgColorized);

            return newObj;
        }

        /// <summary>
        /// On reset, clear all status and set processes to NOT_STARTED
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            imgColorized = new RallazoImageProcess();
        }

        /// <summary>
        /// Saves to Xml
        /// </summary>
        /// <param name="p_xmlRootNode"></param>
        /// <returns></returns>
        public override bool XmlWrite(XmlNode p_xmlRootNode)
        {
            // Only the base data goes to XML; this class writes nothing of its own, and XmlRead
            // mirrors that.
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
            bool bRet = true;
            if (!base.XmlRead(p_xmlNodeRoot))
            {
                bRet = false;
            }

            return bRet;
        }
    }
}
