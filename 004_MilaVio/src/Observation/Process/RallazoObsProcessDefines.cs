/*
 * Holds a named process definition: its id, the basket headers it uses and the default parameters
 * for each process step. ReadXml loads these from a ProcessBaskets node, accepting older layouts,
 * and then adds any required steps that are missing with their defaults; WriteXml writes them back
 * under the same node. Duplicate builds an independent copy from each part's own Duplicate, Equals
 * compares name, id, headers and step parameters, and CreateImageBasket turns the headers into
 * live baskets keyed by header id.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using MilaVio;
using MilaVio.Common;
using MilaVio.Img;
using MilaVio.Common.Units;
using MilaVio.Common.Tools;
using MilaVio.Observation.Basket;
using MilaVio.Resources.Localization;
using MilaVio.Observation.Process.Params;
using MilaVio.Observation.Process.Common;
namespace MilaVio.Observation.Process
{
    public class RallazoObsProcessDefines
    {
        /// <summary>
        /// Element name that WriteXml and ReadXml look for; when the given node has another name,
        /// the matching node is searched for beneath it.
        /// </summary>
        public static readonly string XmlNodeName = "ProcessBaskets";

        /// <summary>
        /// Grid column captions come from localized resources; only the Id column uses a fixed
        /// text.
        /// </summary>
        public string ColumnName { get => RallazoStrings.UCProcessBaskets_columnName; }
        public string ColumnFreeType { get => RallazoStrings.UCProcessBaskets_columnFreeType; }
        public string ColumnRallazoType { get => RallazoStrings.UCProcessBaskets_columnRallazoType; }
        public string ColumnId { get => "Id"; }
        public string ColumnCalibration { get => RallazoStrings.UCProcessBaskets_columnCalibration; }
        public string ColumnDuplicated { get => RallazoStrings.UCProcessBaskets_columnDuplicated; }

        public string Name { get; set; } = "";

        public RallazoProcessId ID { get; set; } = new RallazoProcessId();

        /// <summary>
        /// Headers of the baskets this process uses; Add skips any entry that List.Contains already
        /// finds, and ReadXml replaces the whole content.
        /// </summary>
        public List<BasketHeader> BasketHeader_LIST { get; set; }

        /// <summary>
        /// Dictionnaire des paramètres par défaut de chaque pas de process (ERallazoProcessStep)
        /// </summary>
        public Dictionary<ERallazoProcessStep, ProcessStepParams> ProcessStepDefaultParams { get; set; }

        public RallazoObsProcessDefines()
        {
            ProcessStepDefaultParams = new Dictionary<ERallazoProcessStep, ProcessStepParams>();
            BasketHeader_LIST = new List<BasketHeader>();
        }

        public override int GetHashCode() => base.GetHashCode();

        public override bool Equals(object obj)
        {
            if (!(obj is RallazoObsProcessDefines Dst)) { return false; }

            if (Name != Dst.Name || !ID.IsEqual(Dst.ID)) { return false; }

            // Each header here must match some header in Dst by IsEqual; headers found only in Dst
            // are not examined, and the two lists may differ in count, so the comparison runs from
            // this instance toward Dst.
            foreach (BasketHeader BH in BasketHeader_LIST)
            {
                bool isOk = false;
                foreach (BasketHeader BH_Head in Dst.BasketHeader_LIST)
                {
                    if (BH.IsEqual(BH_Head)) { isOk = true; }
                }
                if (!isOk) { return false; }
            }

            // Every step key here must exist in Dst with parameters that compare equal through
            // IsEqual; extra steps in Dst are not looked at.
            foreach (ERallazoProcessStep ItemStep in ProcessStepDefaultParams.Keys)
            {
                ProcessStepParams ItemSrc = ProcessStepDefaultParams[ItemStep];

                if (!Dst.ProcessStepDefaultParams.ContainsKey(ItemStep)) { return false; }

                ProcessStepParams ItemDst = Dst.ProcessStepDefaultParams[ItemStep];

                if (!ItemSrc.IsEqual(ItemDst)) { return false; }
            }

            return true;
        }

        /// <summary>
        /// Builds a separate instance whose id, step parameters and headers are each copied with
        /// their own Duplicate, so editing the copy's lists leaves this instance's lists untouched.
        /// </summary>
        public RallazoObsProcessDefines Duplicate()
        {
            RallazoObsProcessDefines ProDst = new RallazoObsProcessDefines();

            ProDst.Name = Name;
            ProDst.ID = ID.Duplicate();

            foreach (ERallazoProcessStep ItemStep in ProcessStepDefaultParams.Keys)
            {
                ProDst.ProcessStepDefaultParams.Add(ItemStep, ProcessStepDefaultParams[ItemStep].Duplicate());
            }

            foreach (BasketHeader BH in BasketHeader_LIST)
            {
                ProDst.BasketHeader_LIST.Add(BH.Duplicate());
            }

            return ProDst;
        }

        public override string ToString()
        {
            return Name;
        }

        public void Add(BasketHeader p_inImageBasket)
        {
            if (BasketHeader_LIST.Contains(p_inImageBasket)) { return; }

            BasketHeader_LIST.Add(p_inImageBasket);
        }

        /// <summary>
        /// Writes version 3.0, the name and the id, then the step parameters under
        /// ProcessStepParams only when there are some and writeParams is true, and finally the
        /// headers under Baskets; returns false on a null node or when the id or a step fails to
        /// write.
        /// </summary>
        public bool WriteXml(XmlNode p_inXmlNode, bool writeParams = true)
        {

            if (p_inXmlNode == null) { return false; }

            XmlNode Node = p_inXmlNode;

            if (Node.Name != XmlNodeName)
            {
                Node = RallazoXmlTools.FindNode(Node, XmlNodeName, true);
            }

            RallazoXmlTools.SetAttribute(Node, "Version", 3.0, true);
            RallazoXmlTools.SetAttribute(Node, "Name", this.Name, true);

            if (!ID.WriteXml(Node)) { return false; }

            if (ProcessStepDefaultParams.Count > 0 && writeParams)
            {
                XmlNode NodeProcessStepDefaultParams = RallazoXmlTools.FindNode(Node, "ProcessStepParams", true);

                foreach (ProcessStepParams ItemStep in ProcessStepDefaultParams.Values)
                {
                    if (!ItemStep.XmlWrite(NodeProcessStepDefaultParams)) { return false; }
                }
            }

            XmlNode NodeBaskets = RallazoXmlTools.FindNode(Node, "Baskets", true);

            foreach (BasketHeader BH in BasketHeader_LIST)
            {
                BH.WriteXml(NodeBaskets);
            }

            return true;
        }

        /// <summary>
        /// Reads in place: Name and ID are set before the step and basket sections are parsed, so a
        /// false result can leave the object partly updated.
        /// </summary>
        public bool ReadXml(XmlNode p_inNode)
        {
            bool isOk = true;

            XmlNode Node = p_inNode;

            if (Node.Name != XmlNodeName)
            {
                Node = RallazoXmlTools.FindNode(p_inNode, XmlNodeName, exactName: false);
                if (Node == null) { return false; }
            }

            // Version decides whether a step parameters section is read; only values above 1.0
            // look for one.
            RallazoXmlTools.ReadAttribute(Node, "Version", out double Version);
            if (RallazoXmlTools.ReadAttribute(Node, "Name", out string Name))
            {
                this.Name = Name;
            }
            else { return false; }

            if (!ID.ReadXml(Node)) { return false; }

            this.ProcessStepDefaultParams.Clear();
            if (Version > 1.0 )
            {
                XmlNode NodeProcessStepDefaultParams = RallazoXmlTools.FindNode(Node, "ProcessStepParams", exactName: false);
                // Sections written under the older name ProcessStepDefaultParams are still
                // accepted when ProcessStepParams is absent.
                if (NodeProcessStepDefaultParams == null) { NodeProcessStepDefaultParams = RallazoXmlTools.FindNode(Node, "ProcessStepDefaultParams", exactName: false); }

                if (NodeProcessStepDefaultParams != null) //previous versions miss the section
                {
                    foreach (XmlNode ItemStep in NodeProcessStepDefaultParams.ChildNodes)
                    {
                        if (!ProcessStepParamsLoader.ReadXml(ItemStep, out ERallazoProcessStep step, out ProcessStepParams Params)) { return false; }
                        // Each child node must yield a step and its parameters; a step listed
                        // twice makes Dictionary.Add throw instead of returning false.
                        ProcessStepDefaultParams.Add(step, Params);
                    }
                }
            }

            //ensuring HotPixels step exists
            if (!ProcessStepDefaultParams.ContainsKey(ERallazoProcessStep.hotPixel)) { ProcessStepDefaultParams.Add(ERallazoProcessStep.hotPixel, ProcessStepParams_HotPixels.Default()); }

            //ensuring crop step exists
            if (RallazoProcessType.IsSpectrumType(this.ID.Type))
            {
                // Spectrum process types need crop, wavelength calibration and scale steps; any
                // that are missing here or just below are added with their Default parameters,
                // whatever the file version.
                if (!ProcessStepDefaultParams.ContainsKey(ERallazoProcessStep.crop)) { ProcessStepDefaultParams.Add(ERallazoProcessStep.crop, ProcessStepParams_Crop.Default()); }
            }

            if (RallazoProcessType.IsSpectrumType(this.ID.Type))
            {
                if (!ProcessStepDefaultParams.ContainsKey(ERallazoProcessStep.calibWavelength)) { ProcessStepDefaultParams.Add(ERallazoProcessStep.calibWavelength, ProcessStepParams_Dispersion.Default()); }
                if (!ProcessStepDefaultParams.ContainsKey(ERallazoProcessStep.Scale)) { ProcessStepDefaultParams.Add(ERallazoProcessStep.Scale, ProcessStepParams_Normalization.Default()); }
            }

            XmlNode NodeBaskets = RallazoXmlTools.FindNode(Node, "Baskets", exactName: true);
            if (NodeBaskets == null) //old version used "Sockets"
            {
                NodeBaskets = RallazoXmlTools.FindNode(Node, "Sockets", exactName: true);
                if (NodeBaskets == null) { return false; }
            }

            // Headers that fail to load are skipped and only turn the result to false, so the rest
            // of the list is still filled.
            BasketHeader_LIST.Clear();
            foreach (XmlNode BasketHeaderNode in NodeBaskets.ChildNodes)
            {
                if (!BasketHeader.CreateFromXml(BasketHeaderNode, out BasketHeader  BH)) { isOk = false; continue; }
                BasketHeader_LIST.Add(BH);
            }

            return isOk;
        }

        /// <summary>
        /// Creates one basket per header through CreateBasket and stores it in a new array keyed by
        /// that basket's header id, in list order.
        /// </summary>
        public RallazoBasketArray CreateImageBasket()
        {
            RallazoBasketArray BAs = new RallazoBasketArray();
            foreach (BasketHeader head in BasketHeader_LIST)
            {
                RallazoBasket BA = head.CreateBasket();
                BAs.Add(BA.Header.Id, BA);
            }
            return BAs;
        }
    }
}
