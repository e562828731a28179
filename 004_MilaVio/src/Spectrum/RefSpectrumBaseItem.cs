/*
 * Holds the text fields that describe one reference star; StarName joins the name and the type,
 * giving "Vega  (A0V)" for nom "Vega" and type "A0V".
 */
using MilaVio.Common.Tools;

namespace MilaVio.Spectrum
{
    /// <summary>
    /// Reference spectrum item
    /// </summary>
    public class RefSpectrumBaseItem
    {
        #region fields

        public string nom = "";
        public string AD = "";
        public string DEC = "";
        public string type = "";
        public string magnitude = "";
        #endregion

        public string StarName()
        {
            return nom + "  (" + type + ")";
        }
    }
}
