using System;

using MilaVio.Common.Log;
using MilaVio.Common.Tools;

namespace MilaVio.Units
{
    /// <summary>
    /// Ascension droite exprimée en H M S
    /// </summary>
    public class RightAscension
    {
        /// <summary>
        /// Heures
        /// </summary>
        public int Hour { get; set; }
        /// <summary>
        /// Minutes
        /// </summary>
        public int Minute { get; set; }
        /// <summary>
        /// Secondes
        /// </summary>
        public double Second { get; set; }

        /// <summary>
        /// Constructeur
        /// </summary>
        public RightAscension()
        {
            Hour = 0;
            Minute = 0;
            Second = 0.0;
        }

        /// <summary>
        /// Sérialisation de l'ascension droite au format XXXHYYMZZZS
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Minutes are not zero-padded and seconds keep one decimal. For example, Hour 5,
            // Minute 34 and Second 31.9 give "5H34M31.9S".
            return Hour.ToString() + "H" + Minute.ToString() + "M" + Second.ToString("0.0") + "S";
        }

        /// <summary>
        /// Duplication d'une Ascension droite
        /// </summary>
        /// <returns></returns>
        public RightAscension Duplicate()
        {
            // Returns an independent copy of the three fields.
            return new RightAscension() { Hour = Hour, Minute = Minute, Second = Second };
        }
        /// <summary>
        /// Désérialisation de d'une Ascension droite au format XXXHYYMZZZS
        /// </summary>
        /// <param name="p_inRA"></param>
        /// <returns></returns>
        public bool FromString(string p_inRA)
        {
            // The text must hold 'H', then 'M', then 'S', or the method logs and returns false.
            // Fields are assigned in order, so a failure on Minute or Second leaves Hour already
            // updated.
            try
            {
                string[] tmp = p_inRA.Split(new char[] { 'H' });
                string[] tmp2 = tmp[1].Split(new char[] { 'M' });
                string[] tmp3 = tmp2[1].Split(new char[] { 'S' });
                Hour = int.Parse(tmp[0]);
                Minute = int.Parse(tmp2[0]);
                Second = RallazoConvert.StringToDouble(tmp3[0]);
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format(Resources.Localization.RallazoStrings.RightAscension_FromString_error, p_inRA, e.Message));

                return false;
            }
            return true;
        }
    }
}
