/*
 * Mutable point with double coordinates that can be copied, rotated about another point, and
 * stored as X and Y attributes on an XML node.
 */
using System;
using System.Xml;

namespace MilaVio.Common.Units
{
    public class PointD
    {
        public double X
        {
            get; set;
        }
        
        public double Y
        {
            get; set;
        }

        public PointD() :
            this(0,0)
        { }
        public PointD(double x, double y)
        {
            X = x;
            Y = y;
        }

        public PointD Duplicate()
        {
            return new PointD() { X = this.X, Y = this.Y };
        }

        /// <summary>
        /// Applies the standard rotation matrix about reference and returns a new point, leaving
        /// this one unchanged; positive angles turn counterclockwise when y points up. Example:
        /// (1,0) about (0,0) by 90° gives X of about 6e-17 (not exactly 0) and Y of 1.
        /// </summary>
        public PointD Rotate(PointD reference, double angle_deg)
        {
            double angle_rad = angle_deg * (MathNet.Numerics.Constants.Pi / 180.0);

            double c = Math.Cos(angle_rad);
            double s = Math.Sin(angle_rad);

            return new PointD() { X = c * (X - reference.X) - s * (Y - reference.Y) + reference.X, Y=  s * (X - reference.X) + c * (Y - reference.Y) + reference.Y };
        }

        /// <summary>
        /// Cette fonction retourne la formulation habituelle du point sous la forme "X=12.3; Y=-23.5"
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // double.ToString() uses the current culture, so the decimal separator may be a comma.
            return "X=" + this.X.ToString() + "; Y=" + this.Y.ToString();
        }

        #region Xml wr/rd

        public bool XmlWrite(XmlNode xmlNode)
        {
            bool r = true;

            try
            {
                MilaVio.Common.Tools.RallazoXmlTools.SetAttribute(xmlNode, "X", this.X, true);
                MilaVio.Common.Tools.RallazoXmlTools.SetAttribute(xmlNode, "Y", this.Y, true);
            }
            catch
            {
                // Any exception from writing an attribute is reported as false instead of being
                // thrown.
                return false;
            }

            return r;
        }
        public bool XmlRead(XmlNode xmlNode)
        {
            bool r = true;

            try
            {
                double tmp = 0;
                // Each attribute is read on its own: a missing X still lets Y be read, the missing
                // coordinate keeps its previous value, and the result is false.
                if (!MilaVio.Common.Tools.RallazoXmlTools.ReadAttribute(xmlNode, "X", out tmp))
                    r = false;
                else
                    X = tmp;

                if (!MilaVio.Common.Tools.RallazoXmlTools.ReadAttribute(xmlNode, "Y", out tmp))
                    r = false;
                else
                    Y = tmp;
            }
            catch
            {
                return false;
            }

            return r;
        }
        #endregion Xml wr/rd
    }
}
