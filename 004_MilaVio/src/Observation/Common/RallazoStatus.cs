/*
 * Wraps a process step result status. It adds parsing, localized names, a merge that only moves
 * upward, and status colors and brushes for display. Evolve depends on the declared order of the
 * status enum, keeping the highest status it has been given. The color helpers map each status to
 * a fill color and a darker text color, and the brush helpers build gradient brushes from those
 * colors.
 */
using System;
using MilaVio.Common.Tools;
using MilaVio.Resources.Localization;
using MilaVio.Resources.Style;

using System.Windows;
using System.Windows.Media;

namespace MilaVio.Observation.Common
{
    // Process step result status
    public class RallazoStatus : RallazoEnum<ERallazoStatus>
    {
        public RallazoStatus() : base(ERallazoStatus.Unknown) { }
        public RallazoStatus(ERallazoStatus status) : base(status) { }

        /// <summary>
        /// On unrecognised text, Value stays as it was and false is returned. Enum.TryParse also
        /// accepts numeric text.
        /// </summary>
        public bool Parse(string str)
        {
            ERallazoStatus val;
            if (!Enum.TryParse(str, out val))
                return false;

            Value = val;
            return true;
        }

        /// <summary>
        /// The parse result is ignored, so unparsable text yields a status of Unknown.
        /// </summary>
        public static RallazoStatus _Parse(string str)
        {
            RallazoStatus status = new RallazoStatus();
            status.Parse(str);
            return status;
        }

        public override string Name()
        {
            switch (Value)
            {
                case ERallazoStatus.Missing: return RallazoStrings.ProcessStepResult_empty;
                case ERallazoStatus.Incomplete: return RallazoStrings.ProcessStepResult_partial;
                case ERallazoStatus.Complete: return RallazoStrings.ProcessStepResult_complete;
                // The default label sits on the Unknown case, so NotApplicable and any other value
                // also show the unknown text.
                default: 
                case ERallazoStatus.Unknown: return RallazoStrings.ProcessStepResult_unknown;
            }
        }

        /// <summary>
        /// Value rises only when statusNew comes later in the enum order. The return value only
        /// tells whether statusNew is Missing, whether or not Value changed. For example, if Value
        /// is already past Missing, Evolve(Missing) keeps Value and still returns true.
        /// </summary>
        public bool Evolve(ERallazoStatus statusNew)
        {
            if (statusNew > Value)
            {
                Value = statusNew;
            }

            return (statusNew == ERallazoStatus.Missing);
        }

        
        /// <summary>
        /// Returns the shared predefined brushes, so callers should not modify them.
        /// </summary>
        public static Brush GetSolidColorBrush(ERallazoStatus p_status)
        {
            switch (p_status)
            {
                case ERallazoStatus.NotApplicable: return Brushes.Transparent;
                case ERallazoStatus.Complete: return Brushes.LimeGreen;
                case ERallazoStatus.Incomplete: return Brushes.Orange;
                case ERallazoStatus.Missing: return Brushes.Red;
                case ERallazoStatus.Unknown: return Brushes.Gray;
                default: return Brushes.Transparent;
            }
        }

        public static Color GetColor(ERallazoStatus p_status)
        {
            switch (p_status)
            {
                case ERallazoStatus.NotApplicable: return Colors.Transparent;
                case ERallazoStatus.Complete: return Colors.LimeGreen;
                case ERallazoStatus.Incomplete: return Colors.Orange;
                case ERallazoStatus.Missing: return Colors.Red;
                case ERallazoStatus.Unknown: return Colors.Gray;
                default: return Colors.Transparent;
            }
        }

        /// <summary>
        /// Darker variants of the fill colors for text. NotApplicable and unlisted values are
        /// transparent.
        /// </summary>
        public static Color GetColorText(ERallazoStatus p_status)
        {
            switch (p_status)
            {
                case ERallazoStatus.NotApplicable: return Colors.Transparent;
                case ERallazoStatus.Complete: return Colors.DarkGreen;
                case ERallazoStatus.Incomplete: return Colors.Chocolate;
                case ERallazoStatus.Missing: return Colors.DarkRed;
                case ERallazoStatus.Unknown: return Colors.Gray;
                default: return Colors.Transparent;
            }
        }

        public static Brush GetBrush(ERallazoStatus p_status, bool p_linearBrush)
        {
            return GetBrush(GetColor(p_status), p_linearBrush);
        }

        public static Brush GetBrush(ERallazoStatus p_status1, ERallazoStatus p_status2, bool p_linearBrush)
        {
            return GetBrush(GetColor(p_status1), GetColor(p_status2), p_linearBrush);
        }

        public static Brush GetBrushText(ERallazoStatus p_status, bool p_linearBrush)
        {
            return GetBrush(GetColorText(p_status), p_linearBrush);
        }


        /// <summary>
        /// A linear brush is built by the right-pointing gradient helper and a non-linear one by
        /// the radial helper, both from the single status color.
        /// </summary>
        public static Brush GetBrush(Color p_color, bool p_linearBrush)
        {
            return (p_linearBrush)? RallazoBrush.CreateGradientBrushRight(p_color, true) : RallazoBrush.CreateRadialGradientBrush(p_color);
        }

        protected static Brush GetBrush(Color p_color1, Color p_color2, bool p_linearBrush)
        {
            return (p_linearBrush) ? RallazoBrush.CreateGradientBrushRight(p_color1, true) : RallazoBrush.CreateRadialGradientBrush(p_color1);
        }
    }
}
