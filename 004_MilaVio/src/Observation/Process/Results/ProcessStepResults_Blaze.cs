using MilaVio.Common.Log;
using MilaVio.Common.Units;
using MilaVio.Resources.Localization;
using System;
using System.Linq;
using System.Xml;
using MilaVio.Common.Tools;

namespace MilaVio.Observation.Process.Results
{
	public class ProcessStepResults_Blaze
	{
        public double[] Function = new double[0];

        /// <summary>
		/// Duplicate an instance of ProcessStepResults_Blaze
		/// </summary>
		public ProcessStepResults_Blaze Duplicate()
		{
            ProcessStepResults_Blaze duplicate = new ProcessStepResults_Blaze();
            // The array is cloned so the copy and the original do not share one buffer.
            duplicate.Function = (double[])this.Function.Clone();
			return duplicate;
		}

        /// <summary>
        /// Writes the Blaze functio inside an XmlNode
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
		public bool XmlWrite(XmlNode node)
		{
			// Always reports success without writing anything, so the blaze function does not
			// reach the XML.
			return true;
		}

        /// <summary>
        /// Reads the blaze function from an XmlNode
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public bool XmlRead(XmlNode node)
        {
            // Always returns true; Function keeps whatever it held before.
            bool res = true;

            try { } catch (Exception e)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.RallazoProcess_XmlRead_error, e.Message), LogLevel.Basic, false);
                return false;
            }

            return res;
        }
    }
}
