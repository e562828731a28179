/*
 * Groups the observer, site and instrument of an observation session into one context, and gives
 * it deep copying, equality, a completeness status and XML reading and writing under a "Context"
 * node. WriteXml and ReadXml call each part in turn and keep going after one fails, so a single
 * bad part makes the result false while the others are still processed. ReadXml also reads a
 * process definition stored in contexts older than version 3 and hands back its ID. The file also
 * defines a coordinate kept as degrees plus a cardinal direction, converted to and from an
 * hours/minutes/seconds/milliseconds form at 15° per hour.
 */
using System;
using System.Xml;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Device.Software;
using MilaVio.Observation.Common;
using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Definition.Context
{
    public class RallazoContext
    {
        /// <summary>
        /// Public element name. Each part's WriteXml and ReadXml then works on its own child node
        /// inside this one.
        /// </summary>
        public static readonly string s_strNodeName = "Context";

        public RallazoObserver Observer { get; set; }
        public RallazoSite Site { get; set; }
        public RallazoInstrument Instrument { get; set; }

        public RallazoContext()
        {
            // Every part is created up front, so Status, Duplicate and the XML methods can
            // dereference all three without null checks on a fresh context.
            Observer = new RallazoObserver();
            Site = new RallazoSite();
            Instrument = new RallazoInstrument();
        }

        public RallazoContext Duplicate()
        {
            RallazoContext copy = new RallazoContext();
            // Each part is duplicated rather than shared, so editing the copy never changes this
            // context.
            copy.Observer = this.Observer.Duplicate();       
            copy.Site = this.Site.Duplicate();
            copy.Instrument = Instrument.Duplicate();
            return copy;
        }

        public bool IsEqual(RallazoContext obj)
        {
            // Stops at the first part that differs, checking observer, then site, then instrument.
            if (!Observer.IsEqual(obj.Observer))
                return false;

            if (!Site.IsEqual(obj.Site))
                return false;

            if (!Instrument.Equals(obj.Instrument))
                return false;

            return true;
        }

        /// <summary>
        /// Complete only when all three parts have a non-empty name. A fresh context is Incomplete
        /// because Observer.Name starts as "".
        /// </summary>
        public ERallazoStatus Status { get { return (Observer.Name.Length > 0 && Site.Name.Length > 0 && Instrument != null && Instrument.Name.Length > 0) ? ERallazoStatus.Complete : ERallazoStatus.Incomplete; } }

        public bool WriteXml(XmlNode p_xmlRootNode)
        {
            bool bSuccess = true;
            try
            {
                XmlNode xmlNode = RallazoXmlTools.FindNode(p_xmlRootNode, s_strNodeName, true);

                if (xmlNode == null)
                    return false;

                // ReadXml compares this version against 3 to decide whether to read legacy process
                // data, so writing "3.0" keeps that path off for newly saved files.
                RallazoXmlTools.SetAttribute(xmlNode, "Version", "3.0", true);

                // A failing part only clears bSuccess, so the remaining parts are still written.
                if (!Observer.WriteXml(xmlNode))
                    bSuccess = false;

                if (!Site.WriteXml(xmlNode))
                    bSuccess = false;

                if (!Instrument.WriteXml(xmlNode))
                    bSuccess = false;


            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(
                    string.Format(RallazoStrings.RallazoSessionContext_writeXml_error, 
                    ex.Message), LogLevel.Basic, false);
                return false;
            }

            return bSuccess;
        }

        public bool ReadXml(XmlNode p_xmlNodeRoot, out Process.RallazoProcessId old_process_id)
        {
            bool bSuccess = true;
            // Set before the try so the out value has a default on every return, including the
            // early return and the catch.
            old_process_id = new Process.RallazoProcessId();
            try
            {
                XmlNode xmlNode = RallazoXmlTools.FindNode(p_xmlNodeRoot, s_strNodeName, false);
                if (xmlNode == null)
                    return false;

                double version;
                RallazoXmlTools.ReadAttribute(xmlNode, "Version", out version);

                if (!Observer.ReadXml(xmlNode))
                    bSuccess = false;

                if (!Site.ReadXml(xmlNode))
                    bSuccess = false;

                if (!Instrument.ReadXml(xmlNode))
                    bSuccess = false;

                // Contexts below version 3 also hold a process definition inside this node. For
                // example, version 2.5 takes this path, while 3.0 as written by WriteXml does not.
                if (version < 3)
                {
                    Process.ObsProcessDefinition co = new Process.ObsProcessDefinition();
                    // If the legacy read fails, old_process_id keeps its default value and the
                    // overall result becomes false.
                    if (!co.ReadXml(xmlNode, false)) bSuccess = false;
                    else
                    {
                        old_process_id = co.ID;

                    }
                }


            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(
                    string.Format(RallazoStrings.RallazoSessionContext_readXml_error, 
                    ex.Message), LogLevel.Basic, false);
                return false;
            }

            return bSuccess;
        }
        
    }//class

    public class RallazoGeoCoordinate
    {
        public enum CardinalPoint { Unknown, North, Sud, Est, West }
        protected CardinalPoint m_direction;
        protected double m_degree;

        /// <summary>
        /// A full 360° turn spans 24 hours, so one hour is 15°, one minute 0.25° and one second
        /// 1/240°. The Per-degree values below are the reciprocals.
        /// </summary>
        public static double DegPerHour { get { return 360.0/24.0; } }
        public static double DegPerMinute { get { return 360.0/(24.0*60.0); } }
        public static double DegPerSecond { get { return 360.0/(24.0*3600.0); } }
        public static double DegPerMillis { get { return 360.0/(24.0*3600.0*1000.0); } }

        public static double HourPerDeg { get { return 24.0/360.0; } }
        public static double MinutePerDeg { get { return (24.0*60.0)/360.0; } }
        public static double SecondPerDeg { get { return (24.0*3600.0)/360.0; } }
        public static double MillisPerDeg { get { return (24.0*3600.0*1000.0)/360.0; } }

        public CardinalPoint Direction
        {
            get { return m_direction; }
            set { m_direction = value; }
        }

        public double Degrees
        {
            get { return m_degree; }
            // Reduced modulo 360. The C# % operator keeps the sign of the left operand, so 725
            // becomes 5 and -370 becomes -10.
            set { m_degree = value%360.0; }
        }

        public string DegreesString
        {
            // ToString follows the current culture, so the comma is swapped for a dot: "37,5"
            // becomes "37.5".
            get { return m_degree.ToString().Replace(',','.'); }
        }

        public int Hours
        {
            // Whole hours, truncated toward zero. For example, 37.5° / 15 = 2.5 gives 2.
            get { return (int)Math.Abs(m_degree / DegPerHour); }
        }

        public int Minutes
        {
            // Whole minutes left after the hours. For 37.5°, (37.5 - 30) / 0.25 = 30.
            get { return (int)Math.Abs((m_degree - Hours * DegPerHour)/DegPerMinute); }
        }

        public int Seconds
        {
            // Same pattern as Minutes. For 37.5°, nothing is left after 2h30m, so this gives 0.
            get { return (int)Math.Abs((m_degree - Hours * DegPerHour - Minutes * DegPerMinute)/ DegPerSecond); }
        }

        public int MilliSeconds
        {
            // Milliseconds left after hours, minutes and seconds.
            get { return (int)Math.Abs((m_degree - Hours * DegPerHour - Minutes * DegPerMinute - Seconds * DegPerSecond) / DegPerMillis); }
        }


        public bool IsEqual(RallazoGeoCoordinate coords)
        {
            // Exact double comparison, so values built by different arithmetic routes can differ
            // in the last bits and compare unequal.
            if (Degrees != coords.Degrees || Direction != coords.Direction)
                return false;

            return true;
        }

        public RallazoGeoCoordinate Duplicate()
        {
            // Copies the fields directly, skipping the modulo in the Degrees setter.
            RallazoGeoCoordinate duplicate = new RallazoGeoCoordinate();
            duplicate.m_direction = m_direction;
            duplicate.m_degree = m_degree;
            return duplicate;
        }

        public override string ToString()
        {
            // The direction's first letter (U, N, S, E, W) matches what FromString expects, and
            // milliseconds are padded to three digits. For example, Est at 37.5° gives
            // "E2h30m0s000", which FromString parses back.
            return m_direction.ToString()[0] + Hours.ToString() + "h" + Minutes.ToString() + "m" + Seconds.ToString() + "s" + MilliSeconds.ToString("000");
        }

        /// <summary>
        /// Expects a direction letter, then hours, 'd' or 'h', minutes, 'm', seconds, 's', millis. For
        /// example, "E2d30m0s0" gives Est and 2·15 + 30·0.25 = 37.5°. Fields after the fourth are
        /// ignored.
        /// </summary>
        public bool FromString(string p_inCoordinates)
        {
            char[] separators = new char[] {'d', 'h', 'm', 's'};
            // Splits on any of the four letters, so "E2d30m0s0" becomes ["E2", "30", "0", "0"]. An
            // empty input gives a single empty field and returns false just below.
            string [] coordinates = p_inCoordinates.Split(separators);
            if (coordinates.Length < 4)
                return false;

            switch (coordinates[0][0])
            {
                case 'U': Direction = CardinalPoint.Unknown; break;
                case 'N': Direction = CardinalPoint.North; break;
                case 'S': Direction = CardinalPoint.Sud; break;
                case 'E': Direction = CardinalPoint.Est; break;
                case 'W': Direction = CardinalPoint.West; break;
                default: return false;
            }

            int hours;
            // The hours follow the direction letter in the first field.
            if (!int.TryParse(coordinates[0].Substring(1), out hours))
                return false;

            int minutes;
            if (!int.TryParse(coordinates[1], out minutes))
                return false;

            int seconds;
            if (!int.TryParse(coordinates[2], out seconds))
                return false;

            int milliseconds;
            if (!int.TryParse(coordinates[3], out milliseconds))
                return false;

            // Goes through the Degrees setter, so the total is reduced modulo 360. For example,
            // 25h gives 375°, which is stored as 15°.
            Degrees = hours * DegPerHour + minutes * DegPerMinute + seconds * DegPerSecond + milliseconds * DegPerMillis;

            return true;
        }
    }
}
