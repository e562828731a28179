/*
 * Extends the imaging results with three more object baskets and a colorized image. Stack_lum,
 * Stack_red, Stack_gre and Stack_blu read and write the inherited Stack dictionary under Object1
 * to Object4, hiding base members of the same names. InitStatusManager adds a colorization step
 * and registers Object2 to Object4 in each processing step and in Stack.
 */
using MilaVio.Common.Log;
using System.Xml;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Status;
using MilaVio.Observation.Basket;
using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Process.Results
{
    public class ProcessResults_ImagingColor : ProcessResults_Imaging
    {

        /// <summary>
        /// Declared new, so code typed as the base class reaches the base property, not this
        /// mapping.
        /// </summary>
        public new Results.ProcessResults_Imaging.ProcessResults_Stack Stack_lum
        {
            get { return Stack[BasketId.Object1]; }
            set { Stack[BasketId.Object1] = value; }
        }

        public new Results.ProcessResults_Imaging.ProcessResults_Stack Stack_red
        {
            get { return Stack[BasketId.Object2]; }
            set { Stack[BasketId.Object2] = value; }
        }

        public new Results.ProcessResults_Imaging.ProcessResults_Stack Stack_gre
        {
            get { return Stack[BasketId.Object3]; }
            set { Stack[BasketId.Object3] = value; }
        }

        public new Results.ProcessResults_Imaging.ProcessResults_Stack Stack_blu
        {
            get { return Stack[BasketId.Object4]; }
            set { Stack[BasketId.Object4] = value; }
        }

        /// <summary>
        /// Copied through its copy constructor in Duplicate and replaced by an empty image on
        /// Reset; the XML methods do not store it.
        /// </summary>
        public Img.RallazoImageProcess imgColorized = new Img.RallazoImageProcess();
        public ProcessResults_ImagingColor():base() { }

        public override void InitStatusManager(bool add_cmos)
        {
            // Passes add_cmos to the base so the CMOS step follows the requested flag.
            base.InitStatusManager(add_cmos);

            // Template step holding the Object1 basket with a one-image node; colorization gets a
            // clone of it relabelled as that step.
            var img_lum = ProcessStatusNode.CreateImageNode(1);
            var bsk_lum = new ProcessStatusNode(EProcessStatusType.Basket, BasketId.Object1, EProcessStatusType.Image, img_lum);

            var stp_master = new ProcessStatusNode(EProcessStatusType.Step, ERallazoProcessStep.master);
            stp_master.AddChild(BasketId.Object1, bsk_lum);

            STATUS_MGR.Set(ERallazoProcessStep.colorization, stp_master.Clone(ERallazoProcessStep.colorization));

            // Each of Object2 to Object4 gets its own Clone call per step; the Get calls expect
            // preprocess, registration and stack to exist after the base call, while CMOS uses ?.
            // so nothing is added when that step is missing.
            for (int i = 2; i <= 4; i++)
            {
                STATUS_MGR.Get(ERallazoProcessStep.preprocess).AddChild(BasketId.GetId(EnumRallazoImageClass.Object, i), stp_master.Clone());
                STATUS_MGR.Get(ERallazoProcessStep.registration).AddChild(BasketId.GetId(EnumRallazoImageClass.Object, i), stp_master.Clone());
                STATUS_MGR.Get(ERallazoProcessStep.stack).AddChild(BasketId.GetId(EnumRallazoImageClass.Object, i), stp_master.Clone());
                STATUS_MGR.Get(ERallazoProcessStep.CMOS)?.AddChild(BasketId.GetId(EnumRallazoImageClass.Object, i), stp_master.Clone());

                var id = BasketId.GetId(EnumRallazoImageClass.Object, i);
                // An id already present (a second call) keeps its stack.
                Stack.TryAdd(id, new ProcessResults_Stack());

            }
        }

        public override Results.ProcessResults CreateInstance()
        {
            return new ProcessResults_ImagingColor();
        }

        public override ProcessResults Duplicate()
        {
            // The cast holds because base.Duplicate builds the copy through CreateInstance, which
            // this class overrides.
            var res = (ProcessResults_ImagingColor)base.Duplicate();

            res.RegistrationOffset = RegistrationOffset.Duplicate();
            res.imgColorized = new Img.RallazoImageProcess(imgColorized);
            return res;
        }

        public override void Reset()
        {
            // base.Reset calls this override of InitStatusManager, so the colour steps are rebuilt
            // with the current HasCmos.
            base.Reset();
            imgColorized = new Img.RallazoImageProcess();

        }


        #region writeandread

        /// <summary>
        /// Only the base data is written and read back; this class adds nothing of its own.
        /// </summary>
        public override bool XmlWrite(XmlNode p_xmlRootNode)
        {

            bool b = true;
            if (!base.XmlWrite(p_xmlRootNode)){return false;}
            return b;

        }

        public override bool XmlRead(XmlNode p_xmlNodeRoot)
        {
            bool b = true;

            if (!base.XmlRead(p_xmlNodeRoot))
            { b = false; }
            return b;
        }


        #endregion

    }
}
