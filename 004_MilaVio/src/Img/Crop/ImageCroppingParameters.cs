/*
 * Holds one crop rectangle and separate horizontal and vertical enable flags, and provides a copy,
 * a value comparison and an XML round trip through a Crop child element. WriteXml writes version
 * "2" with separate Horizontal and Vertical flags. ReadXml also accepts a single Activated
 * attribute and applies it before the separate flags, so those flags win when both are present.
 * Attributes that can't be read leave the current values untouched. Reading into a fresh instance
 * therefore keeps the defaults StartX = StartY = 1 and Width = Height = 0.
 */
using System;
using MilaVio.Common.Tools;
using MilaVio.Common.Log;
using System.Xml;
using MilaVio.Resources.Localization;

namespace MilaVio.Img.Crop
{
    /// <summary>
    /// Parameters for image cropping
    /// </summary>
    public class ImageCroppingParameters
    {
        #region Properties

        /// <summary>
        /// Can image be cropped?
        /// </summary>
        public bool HorizontalCropEnabled { get; set; }
        /// <summary>
        /// Can image be cropped?
        /// </summary>
        public bool VerticalCropEnabled { get; set; }




        /// <summary>
        /// Crop X start coordinate in pixels
        /// </summary>
        public int StartX { get; set; } = 1;
        /// <summary>
        /// Crop Y start coordinate in pixels
        /// </summary>
        public int StartY { get; set; } = 1;

       
        /// <summary>
        /// Crop width in pixels
        /// </summary>
        public int Width { get; set; }
        /// <summary>
        /// Crop height in pixels
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// Duplicate CroppingParameters
        /// </summary>
        /// <returns></returns>
        public ImageCroppingParameters Duplicate()
        {
            // Produces an independent object. Use it before editing a set taken from the
            // inventory, whose Get hands out the shared instance.
            var crop = new ImageCroppingParameters();
            crop.CopyFrom(this);
            return crop;
        }

        /// <summary>
        /// Display it nicely
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // For example, a 100 by 50 crop at the default start prints "H:True V:False Width:100
            // Height:50 StartX:1 StartY:1".
            return string.Format("H:{0} V:{1} Width:{2} Height:{3} StartX:{4} StartY:{5}",
                                    HorizontalCropEnabled,
                                    VerticalCropEnabled,
                                    Width,
                                    Height,
                                    StartX,
                                    StartY
                                    );
        }

        /// <summary>
        /// Copies all six properties; a null argument throws NullReferenceException. A new property
        /// must be added here, in IsEqual and in both XML methods.
        /// </summary>
        public void CopyFrom(ImageCroppingParameters cropping)
        {
            
            HorizontalCropEnabled = cropping.HorizontalCropEnabled;
            VerticalCropEnabled = cropping.VerticalCropEnabled;
            StartX = cropping.StartX;
            StartY = cropping.StartY;
            Width = cropping.Width;
            Height = cropping.Height;
        }
        

        /// <summary>
        /// Compares all six properties by value. There is no null check, and the default Equals is
        /// not overridden, so other code comparing with Equals still compares references.
        /// </summary>
        public bool IsEqual(ImageCroppingParameters crop)
        {
            if (HorizontalCropEnabled == crop.HorizontalCropEnabled
                && VerticalCropEnabled == crop.VerticalCropEnabled
                && StartX == crop.StartX
                && StartY == crop.StartY
                && Width == crop.Width
                && Height == crop.Height)
            {
                return true;
            }
            return false;
        }
        #region XmlIo
        /// <summary>
        /// Write an XML-version of the crop parameters.
        /// </summary>
        /// <param name="parentNode"></param>
        /// <returns></returns>
        public bool WriteXml(XmlNode parentNode)
        {
            try
            {
                // Each value becomes one attribute of the Crop node found or made under
                // parentNode. The flags are passed as bool, and the integers as strings.
                var cropNode = RallazoXmlTools.FindNode(parentNode, "Crop", true);
                // The version is written as the string "2"; ReadXml parses it as a double but
                // never uses it.
                RallazoXmlTools.SetAttribute(cropNode, "Version", "2");
                RallazoXmlTools.SetAttribute(cropNode, "Horizontal", HorizontalCropEnabled);
                RallazoXmlTools.SetAttribute(cropNode, "Vertical", VerticalCropEnabled);
                RallazoXmlTools.SetAttribute(cropNode, "StartX", StartX.ToString());
                RallazoXmlTools.SetAttribute(cropNode, "StartY", StartY.ToString());
                RallazoXmlTools.SetAttribute(cropNode, "Width", Width.ToString());
                RallazoXmlTools.SetAttribute(cropNode, "Height", Height.ToString());
                return true;
            }
            catch (Exception e)
            {
                // The error is logged and false is returned, and any attributes already set before
                // the failure stay on the node.
                RallazoLogger.LogError(string.Format(RallazoStrings.XmlWrite_Error, "ImageCroppingParameters", e.Message), LogLevel.Basic);
            }
            return false;
        }

        /// <summary>
        /// Read an XML-version of the crop parameters.
        /// </summary>
        /// <param name="parentNode"></param>
        /// <returns></returns>
        public bool ReadXml(XmlNode parentNode)
        {
            // Starts at true and only a missing Crop element sets it to false. Absent attributes
            // do not change it.
            var result = true;
            try
            {
                var cropNode = RallazoXmlTools.FindNode(parentNode, "Crop", false);
                // Reading goes on after this, so the attribute reads below receive a null node.
                if (cropNode == null)
                {
                    result = false;
                }
                double version;
                RallazoXmlTools.ReadAttribute(cropNode, "Version", out version);

                // Activated sets both flags at once. Because it is read before Horizontal and
                // Vertical, Activated="true" with Horizontal="false" ends as H false and V true.
                if (RallazoXmlTools.ReadAttribute(cropNode, "Activated", out bool crop))
                {
                    HorizontalCropEnabled = VerticalCropEnabled = crop;
                }

                // Each coordinate is optional. A failed read keeps the current value, so reading
                // into a used object merges values instead of replacing them all.
                if (RallazoXmlTools.ReadAttribute(cropNode, "StartX", out int startX))
                {
                    StartX = startX;
                    
                }

                if (RallazoXmlTools.ReadAttribute(cropNode, "StartY", out int startY))
                {
                    StartY = startY;

                }

                if (RallazoXmlTools.ReadAttribute(cropNode, "Width", out int width))
                {
                    Width = width;

                }

                if (RallazoXmlTools.ReadAttribute(cropNode, "Height", out int height))
                {
                    Height = height;

                }
                if(RallazoXmlTools.ReadAttribute(cropNode, "Horizontal", out bool h))
                {
                    HorizontalCropEnabled = h;
                }

                if (RallazoXmlTools.ReadAttribute(cropNode, "Vertical", out bool v))
                {
                    VerticalCropEnabled = v;
                }


                // True even if some or all attributes were missing, as long as the Crop element
                // exists.
                return result;
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.XmlRead_Error, "ImageCroppingParameters", e.Message), LogLevel.Basic);
            }
            return false;
        }

        #endregion
        #endregion
    }
}
