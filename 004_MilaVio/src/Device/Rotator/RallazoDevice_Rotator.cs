/*
 * Defines the rotator's data types and its base device class. RotatorParams holds one target angle
 * plus a flag saying whether it is defined. It takes part in the shared parameter operations
 * (copy, fill, merge) and in XML persistence. RotatorResults carries the angle reported after a
 * run. RallazoDevice_Rotator gives every rotator a neutral default: no positioning, no rotation,
 * position zero, homed. It also saves and loads its settings under a "Rotator" XML node before
 * handing off to the base device.
 */
using System;
using System.Xml;

using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using System.Windows.Controls;

namespace MilaVio.Device.Rotator
{
    /// <summary>
    /// One rotator step's settings. The angle is only meaningful when IsDefined_Angle is true, and
    /// otherwise it can be filled from a reference.
    /// </summary>
    public class RotatorParams : DeviceParams, IDeviceParams
    {
        public const string s_xmlNodeHeader = "RotatorParams";

        /// <summary>
        /// Angle en degrees
        /// </summary>
        public double Angle_deg { get; set; }

        public bool IsDefined_Angle { get; set; }

        
        public RotatorParams() : base()
        {
            // Each new parameter set targets Rotator1 by default.
            DEVICE_ID = DeviceIdentifier.Rotator1.Duplicate();
            Angle_deg = 0;
            // A fresh parameter set counts as defined, at angle 0.
            IsDefined_Angle = true;
        }

        public override string Summary() 
        {
            string notdefined = Resources.Localization.RallazoStrings.SeqDevParamUndefined;
           
            // Example: 12.5 with the flag set gives "12.50°". With the flag clear, the localized
            // undefined text is shown instead of the number.
            string angle = (IsDefined_Angle ? Angle_deg.ToString("0.00") + "°" : notdefined);

            return string.Format("{0}: Angle={1}", base.Summary(), angle); 
        }

        public override IDeviceParams CreateInstance() 
        {
            return new RotatorParams();
        }

        public override IDeviceParams Duplicate()
        {
            // The cast expects base.Duplicate to hand back a RotatorParams, which CreateInstance
            // provides.
            RotatorParams rotatorParams = (RotatorParams)base.Duplicate();

            rotatorParams.Angle_deg = Angle_deg;
            rotatorParams.IsDefined_Angle = IsDefined_Angle;

            return rotatorParams;
        }                                         
        
        public override bool FillUndefined(IDeviceParams dpRef)
        {
            if (!(dpRef is RotatorParams)) return false;

            if (!base.FillUndefined(dpRef)) return false;

            RotatorParams paramRef = dpRef as RotatorParams;

            // Only the value is taken from the reference. IsDefined_Angle stays false, so
            // HasUndefinedParams still reports it.
            if (!IsDefined_Angle) Angle_deg = paramRef.Angle_deg;

            return true;
        }

        public override bool SetParamsValues(IDeviceParams dpRef) 
        {
            if (!(dpRef is RotatorParams)) return false;

            if (!base.SetParamsValues(dpRef)) return false;

            RotatorParams pRef = dpRef as RotatorParams;

            // Copies the angle whatever the defined flag says, and leaves this object's flag
            // unchanged.
            Angle_deg = pRef.Angle_deg;

            return true;
        }

        /// <summary>
        /// Renvoi true si l'un des parametres est non défini
        /// </summary>
        public override bool HasUndefinedParams 
        {
            get 
            {
                if (base.HasUndefinedParams) return true;

                return !IsDefined_Angle;
            }
        }

        public override void MergeUndefinedParams(IDeviceParams dpSrc)
        {
            base.MergeUndefinedParams(dpSrc);

            if (!(dpSrc is RotatorParams)) return;

            // Can only turn the flag on. An undefined source never clears a defined angle here.
            if ((dpSrc as RotatorParams).IsDefined_Angle) IsDefined_Angle = true;
        }

        public override TimeSpan GetDurationEstimation(bool previewMode) 
        {
            // Both branches give a zero duration. A rotation adds no time to the estimate in
            // preview or in a real run.
            if (previewMode) return new TimeSpan();

            return new TimeSpan(0, 0, 0);
        }

        #region XML

        /// <summary>
        /// Ecrit dans l'objet représentant le noeud xml node les valeurs des attributs de la classe
        /// </summary>
        /// <param name="node">noeud Parent qui contiendra le noeud du Rotator</param>
        override public bool WriteXml(XmlElement node)
        {
            // Attributes are written on the node returned by CreateNode, not on the parent passed
            // in.
            XmlNode nodeParams = this.CreateNode(node);

            RallazoXmlTools.SetAttribute(nodeParams, "ParamVersion", 1);

            RallazoXmlTools.SetAttribute(nodeParams, "Angle_deg", this.Angle_deg);
            RallazoXmlTools.SetAttribute(nodeParams, "IsAngleDefined", this.IsDefined_Angle);

            return true;
        }

        /// <summary>
        /// Lit les valeurs dans l'objet représentant le noeud xml node et les assignes aux attributs de la class
        /// </summary>
        /// <param name="node">noeud Parent qui contient le noeud du Rotator</param>
		override public bool ReadXml(XmlElement node)
        {
            try
            {
                // If the base reader succeeds, the values come from its "DeviceParam" node.
                // Otherwise the reader falls back to a node named by s_xmlNodeHeader.
                bool result = base.ReadXml(node);

                XmlNode devNode;
                if(result == false)
                {
                    devNode = RallazoXmlTools.FindNode(node, s_xmlNodeHeader, false);
                    if (devNode == null)
                        return false;
                }
                else
                {
                    devNode = RallazoXmlTools.FindNode(node, "DeviceParam", false);
                    if (devNode == null)
                        return false;
                }


                double dblangle;

                // A missing or unreadable angle makes the method return false, but the defined
                // flag is still read.
                if (!RallazoXmlTools.ReadAttribute(devNode, "Angle_deg", out dblangle))
                    result = false;
                else
                    Angle_deg = dblangle;


                bool bvalue;
                // When the attribute is absent, the angle counts as defined, matching the
                // constructor default.
                if (RallazoXmlTools.ReadAttribute(devNode, "IsAngleDefined", out bvalue))
                    IsDefined_Angle = bvalue;
                else
                    IsDefined_Angle = true;


                // In the fallback path result is already false. The angle is then loaded, yet the
                // call still reports failure.
                return result;
            }
            catch
            {
            }

            // Any exception while reading ends here as false, with nothing logged and possibly
            // some properties already set.
            return false;
        }

        #endregion XML
    }

    public class RotatorResults : DeviceResults, IDeviceResults
    {
        /// <summary>
        /// Angle actually reached, filled by the device's Run.
        /// </summary>
        public double ANGLE_DEG { get; set; }

        public RotatorResults() : base()
        {
            ANGLE_DEG = 0;
        }

        protected override IDeviceResults CreateInstance() 
        {
            return new RotatorResults();
        }

        public override IDeviceResults Duplicate()
        {
            RotatorResults results = (RotatorResults)base.Duplicate();
            results.ANGLE_DEG = ANGLE_DEG;

            return results;
        }
    }

    /// <summary>
    /// Base class for rotator devices
    /// </summary>
    /// <remarks>Rotator devices can implement methods according to thier capabilities.
    /// Rotators can have the abbility to abort rotation.</remarks>
    public class RallazoDevice_Rotator : RallazoDevice, IRallazoDevice_Rotator
    {
        /// <summary>
        /// Set by subclasses in their constructors. Only the CanAbortRotation getter exposes it.
        /// </summary>
        protected bool m_CanAbortRotation;
        public override string GetFilename(int device_num)
        {
            // Every rotator shares the same settings file, whatever device_num is passed.
            return "Device_rotator.xml";
        }

        //__________________________________________________________________________________________
        public bool CanAbortRotation
        {
            get
            {
                return m_CanAbortRotation;
            }
        }

        //__________________________________________________________________________________________
        public bool CanHome { get; protected set;  }

        //__________________________________________________________________________________________
        public virtual bool IsHomed
        {
            get
            {
            
                // Rotators without homing report themselves as homed, so callers that wait for
                // homing do not block.
                return true;
            }
        }
        //__________________________________________________________________________________________
        public RallazoDevice_Rotator() :
            base(ERallazoDeviceType.Rotator)
        {
            CanHome = false;
            // Subclasses pass through this constructor, so DetectedInfo.Class starts as the base
            // type unless changed later.
            this.DetectedInfo.Class = typeof(RallazoDevice_Rotator);
        }
        //__________________________________________________________________________________________

        public virtual UserControl GetUserControl()
        {
            // No device-specific panel by default. Window_Rotator then shows empty details.
            return null;
        }

        //__________________________________________________________________________________________
        override protected void FromBytes(Byte[] p_inBytes, int p_inStartIndex)
        {
            base.FromBytes(p_inBytes, p_inStartIndex);
        }

        //__________________________________________________________________________________________
        public virtual bool IsPositioned()
        {
            // The default never reports positioned, so a polling caller on a rotator that does not
            // override this would wait indefinitely.
            return false;
        }

        //__________________________________________________________________________________________
        public virtual bool StartRotate(RotatorParams p_params)
        {
            return false;
        }

        //__________________________________________________________________________________________
        public virtual bool Rotate(RotatorParams p_params)
        {
            return false;
        }

        //__________________________________________________________________________________________
        public virtual void Abort()
        {
        }

        //__________________________________________________________________________________________
        public virtual decimal POSITION
        {
            get
            {
                return 0.0M;
            }
        }

        //___________________________________________________________________________________________
        public override bool WriteXml(XmlNode p_nodeParent)
        {
            try
            {
                // The find call here passes true, while ReadXml passes false and checks for null.
                XmlNode devicenode = RallazoXmlTools.FindNode(p_nodeParent, "Rotator", true);

                RallazoXmlTools.SetAttribute(devicenode, "Version", "1");

                // The base device settings go inside the Rotator node, which is where ReadXml
                // looks for them.
                base.WriteXml(devicenode);

                return true;
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format(Resources.Localization.RallazoStrings.Rotator_Save_error, e.Message));
            }
            return false;
        }

        //__________________________________________________________________________________________
        public override bool ReadXml(XmlNode p_nodeParent)
        {
            bool result = true;

            try
            {
                // Without a Rotator node nothing is loaded and the result is false.
                XmlNode rotnode = RallazoXmlTools.FindNode(p_nodeParent, "Rotator", false);
                if (rotnode == null)
                    return false;

                Int32 version;
                foreach (XmlAttribute att in rotnode.Attributes)
                {
                    if (att.Name == "Version")
                    {
                        Int32.TryParse(att.Value, out version);
                    }
                }

                // A failure in the base reader turns the result false but is not logged here. Only
                // exceptions reach the error log.
                if (!base.ReadXml(rotnode))
                {
                    result = false; ;
                }


                return result;
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format(Resources.Localization.RallazoStrings.Rotator_Load_error, e.Message));
            }

            return false;
        }

    }
}
