/*
 * Extends LogItem with a process step, shown in the display text and stored as the third CSV
 * field. ToCsvString writes the timestamp, type, step and message. FromCsvArray reads that layout
 * back and also accepts rows in which the message comes before the step.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;
using MilaVio.Common.Tools;
using MilaVio.Observation.Process.Common;

namespace MilaVio.Common.Log
{
    /// <summary>
    /// Log item
    /// </summary>
    public class LogItemProcess : LogItem
    {
        #region Members

        public ERallazoProcessStep PROCESS_STEP;
        #endregion

        /// <summary>
        /// An item without a step gets ERallazoProcessStep.unknown.
        /// </summary>
        public LogItemProcess()
            :this(ERallazoProcessStep.unknown)
        {

        }

        public LogItemProcess(ERallazoProcessStep step)
        {
            PROCESS_STEP = step;
        }
        public LogItemProcess(ERallazoProcessStep step, string text)
            : base(text)
        {
            PROCESS_STEP = step;
        }
        public LogItemProcess(ERallazoProcessStep step, string text, ELogType type)
            :base(text, type)
        {
            PROCESS_STEP = step;
        }

        public string PROCESS_STEP_STRING
        {
            get
            {
                return RallazoProcessStepId.UiName(PROCESS_STEP);
            }
        }

        public override string ToString()
        {
            return string.Format("{0}-{1} {2} : {3}",
                TIMESTAMP.ToString("yyyy/MM/dd HH:mm:ss"),
                RallazoEnum<ELogType>.GetEnumName(TYPE),
                new RallazoProcessStepId(PROCESS_STEP).Name(),
                LOG);
        }

        /// <summary>
        /// The timestamp uses the invariant culture so it reads back on any locale. Separator
        /// characters inside the message become commas, so the row keeps exactly four fields. A
        /// null LOG produces an empty last field.
        /// </summary>
        public override string ToCsvString()
        {
            return string.Format("{1}{0}{2}{0}{3}{0}{4}",
                s_separator,
                TIMESTAMP.ToString(CultureInfo.InvariantCulture),
                RallazoEnum<ELogType>.GetEnumName(TYPE),
                RallazoEnum<ERallazoProcessStep>.GetEnumName(PROCESS_STEP),
                LOG == null ? null : LOG.Replace(s_separator, ','));
        }

        /// <summary>
        /// return -1 if invalid, or next index after last element read
        /// </summary>
        protected override int FromCsvArray(string[] arElem)
        {
            // Every field is attempted even after an earlier one fails, and any failure makes the
            // result -1. In both accepted layouts a valid row returns 4.
            bool bValid = true;
            int index = 0;
            DateTime dt;
            if(!base.ReadCsvString(arElem, index++, out dt))
            {
                bValid = false;
            }
            else
            {
                TIMESTAMP = dt;
            }

            ELogType type;
            if(!base.ReadCsvString(arElem, index++, out type))
            {
                bValid = false;
            }
            else
            {
                TYPE = type;
            }

            // If element 2 parses as a step, the row uses the current layout and element 3 is the
            // message. Otherwise element 2 is taken as the message and element 3 must be the step.
            if(!ReadCsvString(arElem, index++, out PROCESS_STEP))
            {
                // old log version, without process id, at least set log message
                string txt;
                if (!base.ReadCsvString(arElem, index-1, out txt))
                {
                    bValid = false;
                }
                else
                {
                    LOG = txt;
                }

                if(!ReadCsvString(arElem, index++, out PROCESS_STEP))
                {
                    bValid = false;
                }
            }
            else
            {
                string txt;
                if (!base.ReadCsvString(arElem, index++, out txt))
                {
                    bValid = false;
                }
                else
                {
                    LOG = txt;
                }
            }
            if (bValid)
            {
                return index;
            }
            return -1;
        }

        protected bool ReadCsvString(string[] ar_string, int index, out ERallazoProcessStep step)
        {
            step = ERallazoProcessStep.unknown;
            // A short row returns false here instead of indexing past the end.
            if (ar_string.Length <= index)
            {
                return false;
            }
            // Enum.TryParse also accepts numeric strings, so a number in this field counts as a
            // valid step.
            if(!Enum.TryParse(ar_string[index++], out step))
            {
                return false;
            }
            return true;
        }

        
    }
}
