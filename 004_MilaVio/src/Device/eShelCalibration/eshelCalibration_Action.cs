/*
 * Wraps an EnumEshelCalibration_Action value to give display and invariant names for the four
 * actions and to parse invariant names back. Only the Mirror display name comes from localized
 * resources; the LED, Thorium and Tungsten display names equal their invariant names. Any value
 * outside the four gets an empty name from both methods.
 */
using System;
using System.Xml.Serialization;
using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Resources.Localization;
using MilaVio.Common.Tools;
using MathNet.Numerics.Statistics;
using System.Windows;
using MilaVio.Resources;

namespace MilaVio.Device.eShelCalibration
{
    /// <summary>
    /// Object used to select a light source for the camera or control method in device manager
    /// </summary>
    public class eshelCalibration_Action : RallazoEnum<EnumEshelCalibration_Action>
    {
        /// <summary>
        /// Without an argument the action defaults to Mirror.
        /// </summary>
        public eshelCalibration_Action()
            : base(EnumEshelCalibration_Action.Mirror) { }

        public eshelCalibration_Action(EnumEshelCalibration_Action sourceType) : base(sourceType) { }

        /// <summary>
        /// Each action shows the name of its mirror or lamp: LED, Mirror, Thorium or Tungsten.
        /// </summary>
        public override string Name()
        {
            string name = "";
            switch (Value)
            {
                case EnumEshelCalibration_Action.Led: name = "LED";
                    break;
                case EnumEshelCalibration_Action.Mirror: name = RallazoStrings.UC_eShelCalib_Mirror;
                    break;
                case EnumEshelCalibration_Action.Thorium: name = "Thorium";
                    break;
                case EnumEshelCalibration_Action.Tungsten: name = "Tungsten";
                    break;
            }
            return name;
        }

        /// <summary>
        /// Returns the exact strings FromInvariantName accepts; for example, Led gives "LED", which
        /// parses back to Led.
        /// </summary>
        public override string InvariantName()
        {
            string name = "";

            switch (Value)
            {
                case EnumEshelCalibration_Action.Led: name = "LED";
                    break;
                case EnumEshelCalibration_Action.Mirror: name = "Mirror";
                    break;
                case EnumEshelCalibration_Action.Thorium: name = "Thorium";
                    break;
                case EnumEshelCalibration_Action.Tungsten: name = "Tungsten";
                    break;
            }
            return name;
        }

        /// <summary>
        /// Unmatched names, including other casing such as "led" and null, set Led and return
        /// false. So Led in the output does not by itself mean a match, and only the boolean does.
        /// </summary>
        public static Boolean FromInvariantName(String name, out EnumEshelCalibration_Action light_source)
        {
            switch (name)
            {
                case "LED": light_source = EnumEshelCalibration_Action.Led; break;
                case "Mirror": light_source = EnumEshelCalibration_Action.Mirror; break;
                case "Thorium": light_source = EnumEshelCalibration_Action.Thorium; break;
                case "Tungsten": light_source = EnumEshelCalibration_Action.Tungsten; break;
                default: light_source = EnumEshelCalibration_Action.Led; return false;
            }
            return true;
        }

    }
}
