using System;

using MilaVio.Common.Log;
using MilaVio.Common.Tools;

namespace MilaVio.Units
{
    /// <summary>
    /// Coordonnée Déclinaison. Sexagésimal degrés, minute, secondes
    /// </summary>
    public class Declination
    {
        /// <summary>
        /// Degrés
        /// </summary>
        public int Degree { get; set; }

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
        public Declination()
        {
            Degree = 0;
            Minute = 0;
            Second = 0d;
        }

        /// <summary>
        /// Serialisation de la déclinaison au format XXX°YYM.ZZZS
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Minutes are not zero-padded and seconds keep one decimal in the current culture's
            // format. For example, Degree 12, Minute 5 and Second 7.0 give "12°5M7.0S".
            return Degree.ToString() + "°" + Minute.ToString() + "M" +  Second.ToString("0.0") + "S";
        }

        /// <summary>
        /// Duplique l'instance courante
        /// </summary>
        /// <returns></returns>
        public Declination Duplicate()
        {
            // Returns an independent copy, so editing it leaves this instance unchanged.
            return new Declination() { Degree = Degree, Minute = Minute, Second = Second };
        }

        /// <summary>
        /// Désérialise une déclinaison au format XXX°YYM.ZZZS
        /// </summary>
        /// <param name="p_inDec"></param>
        /// <returns></returns>
        public bool FromString(string p_inDec)
        {
            // The text must hold '°', then 'M', then 'S'. If any is missing, the index fails and
            // the method logs and returns false. Fields are assigned one by one, so a failing
            // Minute or Second parse leaves Degree already updated.
            try
            {
                string[] tmp = p_inDec.Split(new char[] { '°' });
                string[] tmp2 = tmp[1].Split(new char[] { 'M' });
                string[] tmp3 = tmp2[1].Split(new char[] { 'S' });
                Degree = int.Parse(tmp[0]);
                Minute = int.Parse(tmp2[0]);
                Second = RallazoConvert.StringToDouble(tmp3[0]);
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format(Resources.Localization.RallazoStrings.Declinaison_FromString_error, p_inDec, e.Message));
                return false;
            }
            return true;
        }
    }
}
