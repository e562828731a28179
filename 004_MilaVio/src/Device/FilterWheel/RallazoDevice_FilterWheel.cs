namespace MilaVio.Device.FilterWheel
{
    using System;
    using System.Windows.Controls;
    using System.Xml;
    using MilaVio.Common.Log;
    using MilaVio.Common.Tools;
    using MilaVio.Resources.Localization;

    /// <summary>
    /// Filter Wheel device
    /// </summary>
    public class RallazoDevice_FilterWheel : RallazoDevice, IRallazoDevice_FilterWheel
    {
        /// <summary>
        /// Lock object
        /// </summary>
        private static new object m_lock = new object();

        /// <summary>
        /// Filename to use
        /// </summary>
        public override string GetFilename(int device_num)
        {
            // Every device number shares the same file name.
            return "Device_filterWheel.xml";
        }

        /// <summary>
        /// Get the text identifier of the device connexion
        /// </summary>
        public string TextIdentifier
        {
            // Null when the connection parameters are not of the text-identifier kind.
            get { return (this.DetectedInfo.ConnexionParameters as MilaVio.Common.Com.ConnexionParameters_TextIdentifier)?.Identifier; }
        }

        /// <summary>
        /// Get the current position of the filter wheel
        /// </summary>
        public virtual int FILTER
        {
            // Base values are placeholders that concrete wheels override.
            get { return 0; }
        }

        /// <summary>
        /// Get the slots count of the filter wheel
        /// </summary>
        public virtual int FILTER_COUNT
        {
            get { return 0; }
        }


        /// <summary>
        /// Default constructor
        /// </summary>
        public RallazoDevice_FilterWheel()
          : base(ERallazoDeviceType.FilterWheel)
        {
            this.DetectedInfo.Class = typeof(RallazoDevice_FilterWheel);
        }

        /// <summary>
        /// Return the parameter control panel
        /// </summary>
        public virtual UserControl GetUserControl()
        {
            return null;
        }

        /// <summary>
        /// Update member from bytes array
        /// </summary>
        protected override void FromBytes(byte[] p_inBytes, int p_inStartIndex)
        {
            base.FromBytes(p_inBytes, p_inStartIndex);
        }

        /// <summary>
        /// Return 'true' if device is in position
        /// </summary>
        public virtual bool IsPositioned()
        {
            return false;
        }

        /// <summary>
        /// See <see cref="Rotate(FilterWheelParams)"/>, this does the same without locking flow (e.g. : one command will start FilterWheel rotation. Then, you need the FilterWheel looping to wait for rotation to be finished before ending the command.)
        /// </summary>
        /// <param name="p_params">Specific device parameters</param>
        /// <returns>'true' on success</returns>
        public virtual bool StartRotate(FilterWheelParams p_params)
        {
            // The base class cannot rotate, so both rotate methods report failure until
            // overridden.
            return false;
        }

        /// <summary>
        /// Set the new position
        /// </summary>
        public virtual bool Rotate(FilterWheelParams p_params)
        {
            return false;
        }

        /// <summary>
        /// A null or non-FilterWheelParams argument yields Succeeded false and FILTER 0 without
        /// touching the device. The initializers run in order, so the two timestamps bracket the
        /// rotation.
        /// </summary>
        public override IDeviceResults Run(IDeviceParams p_params)
        {
            FilterWheelParams p = p_params as FilterWheelParams;
            return new FilterWheelResults() 
                {
                    dtStarted = DateTime.Now,
                    Succeeded = (p != null) ? this.Rotate(p) : false,
                    FILTER = (p != null) ? p.FILTER : 0,
                    dtEnded = DateTime.Now
                };
        }

        /// <summary>
        /// Abort the current movement
        /// </summary>
        public virtual void Abort()
        {
        }

        /// <summary>
        /// Write member values to Xml node
        /// </summary>
        public override bool WriteXml(XmlNode p_nodeParent)
        {
            try
            {
                // The node is named "Rotator" in the XML, and ReadXml looks for that same name, so
                // the two must stay in step.
                var nodeFilterWheel = RallazoXmlTools.FindNode(p_nodeParent, "Rotator", true);
                RallazoXmlTools.SetAttribute(nodeFilterWheel, "Version", "1", true);
                base.WriteXml(nodeFilterWheel);
                return true;
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.Rotator_Save_error, e.Message));
            }

            return false;
        }

        /// <summary>
        /// Read member values from Xml node
        /// </summary>
        public override bool ReadXml(XmlNode p_nodeParent)
        {
            // we not failed
            var success = true;

            try
            {
                var nodeFilterWheel = RallazoXmlTools.FindNode(p_nodeParent, "Rotator", false);
                if (nodeFilterWheel == null)
                    return false;

                int version;
                foreach (XmlAttribute thisAtt in nodeFilterWheel.Attributes)
                {
                    if (thisAtt.Name == "Version")
                    {
                        // The version is parsed but never used afterwards.
                        int.TryParse(thisAtt.Value, out version);
                    }
                }

                // A base read failure is reported as false but does not stop the method.
                if (base.ReadXml(nodeFilterWheel) == false)
                {
                    success = false;
                }

                return success;
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(String.Format(RallazoStrings.Rotator_Load_error, e.Message));
            }

            return false;
        }
    }
}
