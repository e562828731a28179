/*
 * Builds a semicolon-separated polarimetry report from an observation's process results and writes
 * it to a CSV file. Init accepts only an observation whose process type is Polarimetry, then calls
 * MakeReport, which refills the shared m_csv buffer with four sections: raw spot intensities,
 * normalized intensities, mean and RMS per basket, and the Stokes results. GetReport returns that
 * buffer and SaveToFile writes it, so a report must be built before saving. Numbers are formatted
 * with the culture of the thread that created the object.
 */
using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Observation.Process;
using MilaVio.Observation.Process.Results;
using MilaVio.Observation.Process.Step.Polarimetry;
using MilaVio.Resources.Localization;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;

namespace MilaVio.Observation.Output
{
    /// <summary>
    /// Polarimetry CSV
    /// </summary>
    public class PolarimetryCSV
    {
        /// <summary>
        /// Captured once at construction and used for every number. With a culture whose decimal
        /// separator is a comma, the values still do not clash with the ';' column separator.
        /// </summary>
        private System.Globalization.CultureInfo m_culture = System.Threading.Thread.CurrentThread.CurrentCulture;
        private StringBuilder m_csv = new StringBuilder();

        private RallazoObservation OBSERVATION { get; set; }

        /// <summary>
        /// Initialisation
        /// </summary>
        public bool Init(RallazoObservation obs)
        {
            OBSERVATION = obs;
            // The buffer is cleared before validation, so a rejected observation leaves an empty
            // report.
            m_csv.Clear();

            // Check the observation process 
            if (OBSERVATION == null || OBSERVATION.Process.ProcessIdentifier.Type != ERallazoProcessType.Polarimetry)
            {
                RallazoLogger.LogError(
                    $"Cannot create polarimetry report for a {(OBSERVATION == null ? "null" : OBSERVATION.Process.ProcessIdentifier.ToString())} observation.",
                    LogLevel.Basic, true
                    );
                // Nulling the observation makes any later MakeReport call return false.
                OBSERVATION = null;
                return false;
            }

            OBSERVATION = obs;
            MakeReport();

            return true;
        }

        /// <summary>
        /// MakeReport
        /// </summary>
        public bool MakeReport()
        {
            if (OBSERVATION == null)
                return false;

            try
            {
                // If the results are not polarimetry results, the cast yields null. The next
                // member access then throws, and the catch below logs the error and returns false.
                ProcessResults_Polarimetry procRes = OBSERVATION.Process.Results as ProcessResults_Polarimetry;
                m_csv.Clear();
                m_csv.AppendLine("Raw values;");
                // Every section repeats the same header. Its columns follow the order of
                // DIC_PHOTOMETRY_RESULTS, three per basket.
                AddCsvBasketHeader(procRes, m_csv);
                AddCsvBasketResults(procRes.DIC_PHOTOMETRY_RESULTS, m_csv);
                m_csv.AppendLine();
                m_csv.AppendLine("Normalized values;");
                AddCsvBasketHeader(procRes, m_csv);
                var dicNormBasketRes = procRes.NormalizedPhotometryResults();
                AddCsvBasketResults(dicNormBasketRes, m_csv);
                m_csv.AppendLine();
                m_csv.AppendLine("Mean & RMS;");
                AddCsvBasketHeader(procRes, m_csv);
                // Mean and RMS are written from the normalized values, not the raw ones.
                AddCsvMeanRMS(dicNormBasketRes, m_csv);
                m_csv.AppendLine();
                m_csv.AppendLine("Polarisation;");
                AddCsvPolarimetryResults(procRes.POLARIMETRY_RESULTS, m_csv);

                return true;
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.PolarimetryCSV_MakeReportError, e.Message), LogLevel.Basic, true);

                return false;
            }
        }

        /// <summary>
        /// GetReport
        /// </summary>
        public string GetReport()
        {
            return m_csv.ToString();
        }

        /// <summary>
        /// SaveToFile
        /// </summary>
        public bool SaveToFile()
        {
            // The path is the session folder, a backslash, the observation name made valid as a
            // file name, and ".csv". If the folder is null, ?. yields null and the path becomes
            // "\name.csv".
            FileInfo fi = new FileInfo(RallazoRunningContext.Instance.Session.Folder?.ToString() + @"\" + RallazoFileDlg.GetValidFileName(OBSERVATION.Name) + ".csv");

            return SaveToFile(fi.FullName);
        }

        /// <summary>
        /// SaveToFile
        /// </summary>
        public bool SaveToFile(string filename, bool show = true)
        {
            try
            {
                FileInfo finfo = new FileInfo(filename);
                // The existing file is deleted first because OpenWrite does not truncate, and a
                // shorter report would otherwise leave old bytes at the end.
                if (finfo.Exists)
                {
                    finfo.Delete();
                }

                FileStream myStream = finfo.OpenWrite();
                using (StreamWriter Bwriter = new StreamWriter(myStream))
                {
                    Bwriter.Write(GetReport());
                }
                myStream.Close();

                // show only controls the info log entry; errors are always logged.
                if (show)
                {
                    RallazoLogger.LogInfo(string.Format(RallazoStrings.PolarimetryCSV_FileSaved, finfo.FullName), LogLevel.Basic, true);
                }

                return true;
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.PolarimetryCSV_MakeReportError, e.Message), LogLevel.Basic, true);

                return false;
            }
        }

        private void AddCsvBasketHeader(ProcessResults_Polarimetry res, StringBuilder csv)
        {
            // The leading ';' leaves the first column for the row labels used by the result
            // sections.
            string head = ";";
            foreach (var basketRes in res.DIC_PHOTOMETRY_RESULTS)
            {
                var basket = OBSERVATION.Baskets[basketRes.Key];
                head = head + basket.Header.Name + " spot A;" + basket.Header.Name + " spot B;" + basket.Header.Name + "Tot;";
            }

            csv.AppendLine(head);
        }

        private void AddCsvBasketResults(Dictionary<Basket.BasketId, PolarimetryBasketResults> dicBasketRes, StringBuilder csv)
        {
            // Rows are numbered from 1 and the loop runs while any basket still has an image at
            // index count. Example: baskets with 3 and 2 images give rows 1 and 2 full, and row 3
            // with ";;;" for the second basket. At index 3 no basket has data, so nothing is
            // written and the loop ends. An empty dictionary writes no row.
            bool exitLoop = true;
            int count = 0;
            do
            {
                exitLoop = false;
                string result = (count + 1).ToString() + ";";
                foreach (var basketValue in dicBasketRes)
                {
                    var basketRes = basketValue.Value;
                    if (basketRes.IMAGES_SPOTS_RESULTS.Count > count)
                    {
                        SpotsIntensity res = basketRes.IMAGES_SPOTS_RESULTS[count];
                        result = result + res.SpotA_ADU.ToString(m_culture) + ";";
                        result = result + res.SpotB_ADU.ToString(m_culture) + ";";
                        // The third column of each basket is the sum of its two spot intensities.
                        result = result + (res.SpotA_ADU + res.SpotB_ADU).ToString(m_culture) + ";";
                        // A row is written only if at least one basket had an image at this index.
                        // A basket with fewer images adds empty cells to the later rows.
                        exitLoop = true;
                    }
                    else
                    {
                        result = result + ";;;";
                    }
                }

                if (exitLoop)
                {
                    csv.AppendLine(result);
                }
                count++;
            }
            while (exitLoop);
        }

        private void AddCsvMeanRMS(Dictionary<Basket.BasketId, PolarimetryBasketResults> dicBasketRes, StringBuilder csv)
        {
            // Three rows are written. The third column of each basket holds the sum of the means
            // in the Mean row and stays empty in both RMS rows.
            string mean = "Mean;";
            foreach (var basketValue in dicBasketRes)
            {
                var basket = basketValue.Value.BASKET_RESULTS;
                mean = mean + basket.MEAN1.ToString(m_culture) + ";";
                mean = mean + basket.MEAN2.ToString(m_culture) + ";";
                mean = mean + (basket.MEAN1 + basket.MEAN2).ToString(m_culture) + ";";
            }
            csv.AppendLine(mean);

            mean = "RMS;";
            foreach (var basketValue in dicBasketRes)
            {
                var basket = basketValue.Value.BASKET_RESULTS;
                mean = mean + basket.STANDARD_DEVIATION1.ToString(m_culture) + ";";
                mean = mean + basket.STANDARD_DEVIATION2.ToString(m_culture) + ";";
                mean = mean + "" + ";";
            }
            csv.AppendLine(mean);

            mean = "RMS %;";
            foreach (var basketValue in dicBasketRes)
            {
                var basket = basketValue.Value.BASKET_RESULTS;
                // The relative deviation is the standard deviation in percent of the mean, for
                // example 2 / 400 · 100 = 0.5.
                mean = mean + (basket.STANDARD_DEVIATION1 * 100 / basket.MEAN1).ToString(m_culture) + ";";
                mean = mean + (basket.STANDARD_DEVIATION2 * 100 / basket.MEAN2).ToString(m_culture) + ";";
                mean = mean + "" + ";";
            }
            csv.AppendLine(mean);
        }

        private void AddCsvPolarimetryResults(PolarimetryResult results, StringBuilder csv)
        {
            // Each result becomes one label;value row: Stokes I, Q and U, then the rate and the
            // angle theta.
            csv.AppendLine("I;" + results.STOCKES.I.ToString(m_culture));
            csv.AppendLine("Q;" + results.STOCKES.Q.ToString(m_culture));
            csv.AppendLine("U;" + results.STOCKES.U.ToString(m_culture));
            csv.AppendLine("Taux;" + results.Rate.ToString(m_culture));
            csv.AppendLine("Theta;" + results.Theta.ToString(m_culture));
        }

    }
}
