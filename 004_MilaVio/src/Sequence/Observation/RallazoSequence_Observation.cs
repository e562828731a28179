/*
 * An acquisition sequence for observations that records its process type and builds its items from
 * basket headers. One factory works from a process definition. Polarimetry makes rotator items for
 * Object headers. The spectrograph types make light-source items with exposure and count defaults
 * chosen by image class, and they skip Object headers. The other factory works from an observation
 * and makes rotator items for polarimetry baskets only. Every item starts from a duplicate of the
 * running context's camera params. Both WriteXml and ReadXml put a versioned SequenceObs node
 * holding the process id next to the base sequence data.
 */
using System;
using System.Linq;
using MilaVio.Config;
using MilaVio.Common.Tools;
using System.Xml;
using MilaVio.Resources.Localization;
using MilaVio.Common.Log;
using MilaVio.Device;
using MilaVio.Device.Camera;
using MilaVio.Device.Rotator;
using MilaVio.Device.LightSourceSelector;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Process;
using MilaVio.Observation;

namespace MilaVio.Sequence.Observation
{
    ///<summary>Acquisition Sequence pour des observations</summary>
    public class RallazoSequence_Observation : RallazoSequence
    {
        /// <summary>
        /// Name of the element that holds the version and the process id, next to the base sequence
        /// XML.
        /// </summary>
        public static readonly string s_xmlHeader_obs = "SequenceObs";

        /// <summary>
        /// Type of observation Process contained in sequence 
        /// </summary>
        public RallazoProcessId PROCESS_TYPE = new RallazoProcessId();

        public override EnumAcqSourceUserType PILOT_TYPE
        {
            get { return EnumAcqSourceUserType.Observation; }
        }

        public override RallazoSequence CreateInstance()
        {
            return new RallazoSequence_Observation();
        }

        public override RallazoSequence Duplicate()
        {
            RallazoSequence_Observation seq = base.Duplicate() as RallazoSequence_Observation;
            // The process id is assigned by reference, so both sequences share the same
            // RallazoProcessId object.
            seq.PROCESS_TYPE = PROCESS_TYPE;
            return seq;
        }

        public static RallazoSequence CreateSequence(string name, ObsProcessDefinition processDefine)
        {
            // The process id object from the definition is assigned directly to the sequence.
            var prcType = processDefine.ID;
            RallazoSequence_Observation seq = new RallazoSequence_Observation();
            seq.Name = name;
            seq.PROCESS_TYPE = prcType;

            // Each item's ID is dicSequence.Count at the moment it is created, so the ID follows
            // the number of items added before it.
            foreach (var basketH in processDefine.BasketHeader_LIST)
            {
                switch(prcType.Type)
                {
                    case ERallazoProcessType.Polarimetry:
                        {
                            // For polarimetry only Object headers produce an item. Every other
                            // image class breaks out and adds nothing.
                            if (basketH.Id.RallazoType.Value != EnumRallazoImageClass.Object)
                                break;
                            var header = basketH as BasketHeaderPolarimetry;

                            var item = CreateSequenceItem(seq.dicSequence.Count, basketH);
                            var param = item.DicDeviceParams[DeviceIdentifier.Camera1] as CameraParams;
                            // The chained assignment sets all four IsDefined flags to false,
                            // leaving binning, exposure and count undefined.
                            param.IsDefined_BinningRow = param.IsDefined_BinningCol = param.IsDefined_Exposure = param.IsDefined_Count = false;
                            // The rotator angle is half of the basket angle, so ANGLE 90 gives
                            // Angle_deg 45.
                            item.SetDeviceParam(new RotatorParams() { Angle_deg = header.ANGLE / 2 });
                            seq.AddSequenceItem(item);
                            break;
                        }
                    case ERallazoProcessType.Alpy600:
                    case ERallazoProcessType.Lisa:
                    case ERallazoProcessType.eShel:
                    case ERallazoProcessType.Whoppshel:
                        {
                            var item = CreateSequenceItem(seq.dicSequence.Count, basketH);
                            var camParam = item.DicDeviceParams[DeviceIdentifier.Camera1] as CameraParams;
                            // The light source is chosen from the header's image class.
                            var lampParam = new LightSourceSelectorParams(LightSource.FromImageType(basketH.Id.RallazoType.Value));
                            // These are the defaults of 1000 ms and 3 frames. The switch below
                            // then overrides them for each class.
                            camParam.Exposure_ms = 1000;
                            camParam.Count = 3;

                            //Force exposure // Count
                            switch (basketH.Id.RallazoType.Value)
                            {
                                // Offset sets exposure to 0, keeps the count of 3, and marks
                                // binning as undefined.
                                case EnumRallazoImageClass.Offset:
                                    {
                                        camParam.Exposure_ms = 0;
                                        camParam.IsDefined_BinningRow = camParam.IsDefined_BinningCol = false;
                                        break;
                                    }
                                // Dark keeps the 1000 ms default but marks exposure and binning as
                                // undefined.
                                case EnumRallazoImageClass.Dark:
                                    {
                                        camParam.IsDefined_BinningRow = camParam.IsDefined_BinningCol = camParam.IsDefined_Exposure = false;
                                        break;
                                    }
                                // Flat and Calibration both use 10000 ms, keep the count of 3, and
                                // mark binning as undefined.
                                case EnumRallazoImageClass.Flat:
                                    {
                                        camParam.Exposure_ms = 10000;
                                        camParam.IsDefined_BinningRow = camParam.IsDefined_BinningCol = false;
                                        break;
                                    }
                                case EnumRallazoImageClass.Calibration:
                                    {
                                        camParam.Exposure_ms = 10000;
                                        camParam.IsDefined_BinningRow = camParam.IsDefined_BinningCol = false;
                                        break;
                                    }
                                case EnumRallazoImageClass.Object:
                                    // Here continue moves on to the next basket header, so Object
                                    // headers never get a light-source item or get added.
                                    continue;
                                default:
                                    break;
                            }

                            item.SetDeviceParam(lampParam);
                            seq.AddSequenceItem(item);
                            
                            break;
                        }
                    // Other process types add nothing, and the returned sequence then has no
                    // items.
                    default:
                        break;
                }
            }

            return seq;
        }

        public static RallazoSequence_Observation CreateSequence(string name, RallazoObservation obs)
        {
            RallazoSequence_Observation seq = new RallazoSequence_Observation();
            // The name is the localized sequence title formatted with the observation's name.
            seq.Name = string.Format(RallazoStrings.Sequence_title,obs.Name);

            Int32 iPolariObjectBasket = 0;
            foreach (var basket in obs.Baskets.Values)
            {
                BasketHeader basketHeader = basket.Header;
                // Only polarimetry baskets become items, whatever their image class, and each one
                // gets a rotator angle of half the basket angle.
                if (basketHeader.ClassType.Value == EnumBasketType.Polarimetry)
                {
                    var header = basketHeader as BasketHeaderPolarimetry;
                    var item = CreateSequenceItem(seq.dicSequence.Count, basketHeader);
                    // Unlike the polarimetry branch of the other factory, the camera params here
                    // keep their defined flags as duplicated from the context.
                    item.SetDeviceParam(new RotatorParams() { Angle_deg = header.ANGLE / 2 });
                    seq.AddSequenceItem(item);
                    // add object basket
                    if (basketHeader.Id.RallazoType.Value == EnumRallazoImageClass.Object)
                    {
                        iPolariObjectBasket++;
                    }
                }
            }

            return seq;
        }

        private static SequenceItem CreateSequenceItem(int sequenceId, BasketHeader header)
        {
            SequenceItem_Observation sitem = new SequenceItem_Observation();
            sitem.NAME = header.Name;
            sitem.ID = sequenceId;
            sitem.SetBasket(header.Id);

            // The context's camera params are duplicated and not assigned directly, so the item
            // does not hold the context's own params object.
            sitem.SetDeviceParam(Common.Context.RallazoRunningContext.Instance.PARAMS_CAMERA.Duplicate());
            
            return sitem;
        }
        #region XML

        #region Save
        public override bool WriteXml(XmlNode p_root)
        {
            try
            {
                // The true flag is used on the write path. ReadXml uses false for the same node.
                XmlNode rn = RallazoXmlTools.FindNode(p_root, s_xmlHeader_obs, true);

                RallazoXmlTools.SetAttribute(rn, "Version", "1", true);

                // When the process id fails to write, the method returns false before the base
                // sequence is written.
                if (!PROCESS_TYPE.WriteXml(rn))
                    return false;

                // The base sequence is written from p_root itself, not from inside the SequenceObs
                // node.
                return base.WriteXml(p_root);
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(String.Format(RallazoStrings.SequenceObs_WriteXmlError, ex.Message), LogLevel.Basic);
            }
            return false;
        }

        #endregion

        #region Load
        public override bool ReadXml(XmlNode p_rootNode)
        {
            try
            {
                bool bIsOK = true;

                XmlNode rn = RallazoXmlTools.FindNode(p_rootNode, s_xmlHeader_obs, false);


                int iVer;
                RallazoXmlTools.ReadAttribute(rn, "Version", out iVer);

                // Both the process id and the base sequence are always read. Either one failing
                // makes the result false, and an exception is logged and returns false.
                if (!PROCESS_TYPE.ReadXml(rn))
                    bIsOK = false;

                if (!base.ReadXml(p_rootNode))
                    bIsOK = false;
                
                return bIsOK;
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(String.Format(RallazoStrings.SequenceObs_WriteXmlError, ex.Message), LogLevel.Basic);
            }
            return false;
        }


        #endregion

        #endregion
    }
}
