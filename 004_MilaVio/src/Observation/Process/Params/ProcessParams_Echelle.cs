/*
 * Holds the processing parameters for echelle spectra, keeping them in the inherited
 * StepParamsMgr, a two-level map where order id -1 carries settings shared by all orders and each
 * other order id carries its own per-step settings. Typed properties and shortcut methods read
 * from that map, and the per-order shortcuts create missing entries on demand through
 * GetProcessStepParams. GetDefaultsValues builds a separate, complete default map. SetOrderRange
 * keeps the order range, the per-order map and the calibration orders consistent with each other.
 * Status and XML persistence defer to the base class, except for the steps this class judges
 * itself.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using MilaVio.Config;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Step.Geometry;
using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Process.Params
{
    public class ProcessParams_Echelle : ProcessParams
    {
        /// <summary>
        /// The file name is appended to RallazoConfig.UserApplicationDataFolder by plain string
        /// concatenation, so that folder value needs a trailing separator for the path to land
        /// inside it.
        /// </summary>
        protected override FileInfo DefaultFileName
        {
            get
            {
                return new FileInfo(RallazoConfig.UserApplicationDataFolder + @"DefaultsProcessParams_Echelle.xml");
            }
        }

        // Event
        public event EventHandler         EventReload;

        // Get set
        public ProcessStepParams_CalibrationDetection_eShel CalibrationDetection
        {
            get
            {
                // Reads the general (-1) entry; the manager's step indexer returns null when the
                // step is missing, and the as cast also gives null if the stored object is of
                // another type.
                return StepParamsMgr[ERallazoProcessStep.echelleCalibDetection] as ProcessStepParams_CalibrationDetection_eShel;
            }
            set
            {
                // Setting goes through the manager's step indexer, which upserts into the general
                // (-1) dictionary.
                StepParamsMgr[ERallazoProcessStep.echelleCalibDetection] = value;
            }
        }
        /// <summary>
        /// Orders holds the Min/Max range that SetOrderRange maintains; reading it yields null if
        /// ordersDetection was never stored.
        /// </summary>
        public ProcessStepParams_Orders Orders
        {
            get
            {
                return StepParamsMgr[ERallazoProcessStep.ordersDetection] as ProcessStepParams_Orders;
            }
            set
            {
                StepParamsMgr[ERallazoProcessStep.ordersDetection] = value;
            }
        }

        // Shortcuts
        public ProcessStepParams_GeometryEchelle     Geometry(int order)
        {
            // Geometry, Extraction, CalibrationX and Crop take an order id and create a fresh
            // entry for that order when none exists, so for these steps they do not return null.
            return (GetProcessStepParams(order,ERallazoProcessStep.geometryEchelle) as ProcessStepParams_GeometryEchelle);
        }
        public ProcessStepParams_Extraction         Extraction(int order)
        {
            return (GetProcessStepParams(order, ERallazoProcessStep.extraction) as ProcessStepParams_Extraction);
        }
        public ProcessStepParams_CalibX_Echelle     CalibrationX(int order)
        {
            return (GetProcessStepParams(order, ERallazoProcessStep.echelleCalibX) as ProcessStepParams_CalibX_Echelle);
        }
        public ProcessStepParams_Intensity_Echelle  CalibrationIR()
        {
            // CalibrationIR and Scale read from the general -1 dictionary; GetProcessStepParams
            // has no creation case for these steps, so the entry must already be present there
            // (GetDefaultsValues provides both), or the final dictionary lookup throws
            // KeyNotFoundException.
            return (GetProcessStepParams(-1, ERallazoProcessStep.echelleCalibIR) as ProcessStepParams_Intensity_Echelle);
        }
        public ProcessStepParams_Scaling            Scale()
        {
            return (GetProcessStepParams(-1, ERallazoProcessStep.Scale) as ProcessStepParams_Scaling);
        }
        public ProcessStepParams_Crop               Crop(int order)
        {
            return (GetProcessStepParams(order, ERallazoProcessStep.Crop) as ProcessStepParams_Crop);
        }

        // GetSet for Final step
        public ProcessStepParams_Final_Echelle      Final
        {
            get
            {
                // The getter does not return null: when no Final entry is stored, or it has
                // another type, it stores a new default one through the setter and then reads the
                // property again, which now finds it.
                ProcessStepParams_Final_Echelle param = StepParamsMgr[ERallazoProcessStep.echelleFinal] as ProcessStepParams_Final_Echelle;
                if (param == null)
                {
                    Final = new ProcessStepParams_Final_Echelle();
                    return Final;
                }
                return param;
            }
            set
            {
                // When the key is absent, the setter adds it to the general dictionary directly;
                // otherwise it replaces the entry through the step indexer, so both paths leave
                // the value under order -1.
                if (StepParamsMgr.ContainsKey(ERallazoProcessStep.echelleFinal) == false)
                {
                    StepParamsMgr[-1].Add(ERallazoProcessStep.echelleFinal, value);
                    return;
                }
                StepParamsMgr[ERallazoProcessStep.echelleFinal] = value;
            }
        }

        /// <summary>
        /// Ensures a dictionary exists for the order, creates a default entry for the step types it
        /// knows, then returns StepParamsMgr[order][step]. For example, Crop(40) with no order 40
        /// stored first adds an empty dictionary for 40, then a new ProcessStepParams_Crop, and
        /// returns that object; later calls return the same stored instance, so edits made through
        /// the shortcut persist.
        /// </summary>
        private ProcessStepParams   GetProcessStepParams(int order, ERallazoProcessStep step)
        {
            if (StepParamsMgr.ContainsKey(order) == false)
            {
                StepParamsMgr.Set(order, new ProcessStepParamsDictionary());
            }
            if (StepParamsMgr[order].ContainsKey(step) == false)
            {
                switch (step)
                {
                    case ERallazoProcessStep.geometryEchelle:
                        StepParamsMgr[order].Set(step, new ProcessStepParams_GeometryEchelle()); break;
                    case ERallazoProcessStep.extraction:
                        StepParamsMgr[order].Set(step, new ProcessStepParams_Extraction()); break;
                    case ERallazoProcessStep.echelleCalibX:
                        StepParamsMgr[order].Set(step, new ProcessStepParams_CalibX_Echelle()); break;
                    case ERallazoProcessStep.Crop:
                        StepParamsMgr[order].Set(step, new ProcessStepParams_Crop()); break;
                    case ERallazoProcessStep.Final:
                        StepParamsMgr[ERallazoProcessStep.Final] = new ProcessStepParams_Final_Echelle(); break;
                }
            }
            return StepParamsMgr[order][step];
        }

        /// <summary>
        /// Builds a new default map: the general entry -1 with master, scaling, order range,
        /// calibration detection, intensity and final settings, plus one dictionary per order from
        /// Min to Max inclusive. With Min 30 and Max 52 that gives 23 order dictionaries, each with
        /// geometry, X calibration and crop parameters; extraction is not pre-filled and is created
        /// on demand by Extraction(order).
        /// </summary>
        public static ProcessStepParamsOrderDictionary GetDefaultsValues()
        {
            ProcessStepParamsOrderDictionary defaults = new ProcessStepParamsOrderDictionary();

			// Defaults
			ProcessStepParams_Orders orders = new ProcessStepParams_Orders() { Min = 30, Max = 52 };

            // General defaults
            ProcessStepParamsDictionary defaultsGeneral = new ProcessStepParamsDictionary();
            defaults[-1] = defaultsGeneral;
            defaultsGeneral.Add(ERallazoProcessStep.master, new ProcessStepParams_Master());
            defaultsGeneral.Add(ERallazoProcessStep.Scale, ProcessStepParams_Scaling.Default());
            defaultsGeneral.Add(ERallazoProcessStep.ordersDetection, orders);
            defaultsGeneral.Add(ERallazoProcessStep.echelleCalibDetection, ProcessStepParams_CalibrationDetection_eShel.Default());
            defaultsGeneral.Add(ERallazoProcessStep.echelleCalibIR, new ProcessStepParams_Intensity_Echelle());
            defaultsGeneral.Add(ERallazoProcessStep.echelleFinal, new ProcessStepParams_Final_Echelle());

            // The loop bounds come from the same orders object stored in the general dictionary,
            // so the per-order entries match the stored range.
            for (int i = orders.Min; i <= orders.Max; i++)
            {
                ProcessStepParamsDictionary defaultsOrder = new ProcessStepParamsDictionary();
                defaults.Add(i, defaultsOrder);
                defaultsOrder.Set(ERallazoProcessStep.geometryEchelle, new ProcessStepParams_GeometryEchelle());
                defaultsOrder.Set(ERallazoProcessStep.echelleCalibX, new ProcessStepParams_CalibX_Echelle());
                defaultsOrder.Set(ERallazoProcessStep.Crop, new ProcessStepParams_Crop());
            }
            return defaults;
        }
	    /// <summary>
	    /// Seeds the calibration-detection defaults and an ordersDetection entry whose Min and Max
	    /// are whatever the ProcessStepParams_Orders constructor sets; GetDefaultsValues is what
	    /// supplies the 30 to 52 range.
	    /// </summary>
	    public ProcessParams_Echelle()
	        : base()
	    {
            CalibrationDetection = ProcessStepParams_CalibrationDetection_eShel.Default();
            ProcessStepParams_Orders orders = new ProcessStepParams_Orders();
            StepParamsMgr.Set(ERallazoProcessStep.ordersDetection, orders);
		}

        public override ProcessParams CreateInstance()
        {          
            return new ProcessParams_Echelle();
        }

        /// <summary>
        /// The as cast needs base.Duplicate to return a ProcessParams_Echelle, otherwise dup is
        /// null and the next line throws NullReferenceException; the copy's calibration-detection
        /// entry is then replaced by the result of Duplicate on this instance's entry.
        /// </summary>
        public override ProcessParams Duplicate()
        {
            ProcessParams_Echelle dup = base.Duplicate() as ProcessParams_Echelle;
            dup.CalibrationDetection = CalibrationDetection.Duplicate() as ProcessStepParams_CalibrationDetection_eShel;
            return dup;
        }

        public void NotifyReload()
        {
            // Raises EventReload with empty EventArgs only when at least one handler is
            // subscribed.
            if (EventReload != null)
                EventReload(this, new EventArgs());
        }

        /// <summary>
        /// The one-argument form asks about the general (-1) parameters.
        /// </summary>
        public override ERallazoStatus  GetStatus(ERallazoProcessStep step)
        {
            return GetStatus(step, -1);
        }

		/// <summary>
		/// Steps that have stored parameters for this order id are judged by the base class; the
		/// switch below only covers steps with nothing stored under that id.
		/// </summary>
		public override ERallazoStatus GetStatus(ERallazoProcessStep step, int orderId)
        {
            // Duplicated steps params
            if (StepParamsMgr.ContainsKey(orderId) && StepParamsMgr[orderId].ContainsKey(step))
                return base.GetStatus(step,orderId);
            
            ERallazoStatus status = ERallazoStatus.Complete;
            
            // Own steps management
            switch (step)
            {
                // Steps without parameters of their own count as Complete. echelleFinal, Scale and
                // echelleCalibIR are looked up in the general -1 dictionary whatever orderId was
                // given. Any other step, such as a per-order geometry that was never created,
                // reports Unknown.
                case ERallazoProcessStep.master:          status = ERallazoStatus.Complete; break;
                case ERallazoProcessStep.preprocess:      status = ERallazoStatus.Complete; break;
                case ERallazoProcessStep.extraction:      status = ERallazoStatus.Complete; break;
                case ERallazoProcessStep.stack:           status = ERallazoStatus.Complete; break;
                case ERallazoProcessStep.blaze:           status = ERallazoStatus.Complete; break;
                case ERallazoProcessStep.ordersSeparation:status = ERallazoStatus.Complete; break;
                case ERallazoProcessStep.echelleFinal:    status = StepParamsMgr.GetStatus(ERallazoProcessStep.echelleFinal); break;
                case ERallazoProcessStep.Scale:         status = StepParamsMgr.GetStatus(ERallazoProcessStep.Scale); break;
                case ERallazoProcessStep.echelleCalibIR:    status = StepParamsMgr.GetStatus(ERallazoProcessStep.echelleCalibIR); break;
                default : status = ERallazoStatus.Unknown; break;
            }
            return status;
        }

        /// <summary>
        /// Updates the stored range, applies it to the per-order map through SetRange, then pulls
        /// the primary and secondary calibration orders back inside the range. With min 30 and max
        /// 52, a primary order of 60 becomes 51 and one of 20 becomes 30, while a secondary order
        /// of 20 becomes 31 and one of 60 becomes 52.
        /// </summary>
        public void SetOrderRange(int min, int max)
        {
            // Orders must be non-null here, so the ordersDetection entry has to exist, as the
            // constructor ensures.
            Orders.Min = min;
            Orders.Max = max;
            StepParamsMgr.OrdersStepParams.SetRange(min, max);
            // Protect wavelengths
            if (CalibrationDetection.Primary.Order > max)
                CalibrationDetection.Primary.Order = max - 1;
            if (CalibrationDetection.Primary.Order < min)
                CalibrationDetection.Primary.Order = min;
            if (CalibrationDetection.Secondary.Order < min)
                CalibrationDetection.Secondary.Order = min+1;
            if (CalibrationDetection.Secondary.Order > max)
                CalibrationDetection.Secondary.Order = max;
        }

        // Persistence
        public override bool XmlWrite(XmlNode p_xmlRootNode)
        {
            bool res = true;
            try
            {
                // All serialisation is done by the base class; exceptions it throws are logged
                // under this class's label and turned into a false result instead of propagating.
                if (base.XmlWrite(p_xmlRootNode) == false)
                    res = false;
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(String.Format(RallazoStrings.RallazoProcessData_XmlWrite_error, "ProcessParams_eShel", e.Message), LogLevel.Basic, false);
                return false;
            }
            return res;
        }
        public override bool   XmlRead(ref XmlNode p_xmlNodeRoot)
        {
            bool res = true;
            try
            {
                // A false result from the base read is returned at once; as in XmlWrite,
                // exceptions are logged and reported as false.
                if (base.XmlRead(ref p_xmlNodeRoot) == false)
                { 
                    return false; 
                }
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(String.Format(RallazoStrings.RallazoProcess_XmlRead_error, "ProcessParams_eShel", e.Message), LogLevel.Basic, false);
                return false;
            }
            return res;
        }
    }
}
