/*
 * Holds the polarimetry result data and the control that runs the polarimetry step over a whole
 * observation. PolarimetryResult keeps a rate, an angle and a set of Stokes parameters, copies
 * them deeply and stores them under one "Polarimetry" XML node, with the Stokes parameters nested
 * inside it. The control's compute button starts the observation's compute process, runs the
 * polarimetry step on a BackgroundWorker and ends the process there. On completion it saves the
 * observation and refreshes the results control on the UI thread.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Threading;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Config;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Results;
using System.Xml;
using MilaVio.Observation.Basket;
using MilaVio.Resources.Localization;
using System.Windows;


namespace MilaVio.Observation.Process.Step.Polarimetry
{
    public class PolarimetryResult
    {
        public StockesParams STOCKES { get; set; }
        public double Rate { get; set; }
        public double Theta { get; set; }

        public PolarimetryResult()
        {
            // A fresh Stokes object is created so a new result never shares parameters with
            // another one.
            STOCKES = new StockesParams();
            Rate = 0;
            Theta = 0;
        }
        public PolarimetryResult Duplicate()
        {
            PolarimetryResult result = new PolarimetryResult();
            // The Stokes parameters are duplicated as well, so editing the copy leaves this result
            // untouched.
            result.STOCKES = STOCKES.Duplicate();
            result.Rate = Rate;
            result.Theta = Theta;
            return result;
        }
        public bool XmlWrite(XmlNode p_xmlRootNode)
        {
            bool result = true;
            try
            {
                XmlNode xmlBasketNode = RallazoXmlTools.AddNode(p_xmlRootNode, "Polarimetry");
                if (xmlBasketNode == null)
                    return false;
                RallazoXmlTools.SetAttribute(xmlBasketNode, "Version", "1.0");
                RallazoXmlTools.SetAttribute(xmlBasketNode, "Rate", Rate);
                RallazoXmlTools.SetAttribute(xmlBasketNode, "Theta", Theta);
                // A failure in the Stokes parameters makes the method return false, though the
                // node with rate and theta has already been added.
                if (!STOCKES.XmlWrite(xmlBasketNode))
                    result = false;
            }
            catch (Exception exc)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.RallazoProcessData_XmlWrite_error, "polarimetry result", exc.Message), LogLevel.Basic);
                return false;
            }
            return result;
        }
        public bool XmlRead(XmlNode p_xmlNodeRoot)
        {
            bool result = true;
            try
            {
                XmlNode xmlBasket = RallazoXmlTools.FindNode(p_xmlNodeRoot, "Polarimetry", false);
                // Without a Polarimetry node the current rate, theta and Stokes values are kept
                // and false is returned.
                if (xmlBasket == null)
                    return false;
                double version;
                RallazoXmlTools.ReadAttribute(xmlBasket, "Version", out version);
                double value;
                if (RallazoXmlTools.ReadAttribute(xmlBasket, "Rate", out value))
                    Rate = value;
                if (RallazoXmlTools.ReadAttribute(xmlBasket, "Theta", out value))
                    Theta = value;
                // The outcome of reading the Stokes parameters does not change this method's
                // return value.
                STOCKES.XmlRead(xmlBasket);
            }
            catch (Exception exc)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.RallazoProcess_XmlRead_error + " (polarimetry result)", exc.Message), LogLevel.Basic);
                return false;
            }
            return result;
        }
    }


    /// <summary>
    /// Interaction logic for UC_Polarimetry.xaml
    /// </summary>
    public partial class UserControl_Polarimetry : UserControl, IUiObsCommons
    {
        private UcCommons m_commons;
        private ObsProcess_Polarimetry m_process;

        public UcCommons Commons
        {
            get { return m_commons; }
            // Only the viewer is copied from the given object; the existing commons and its
            // context are kept.
            set { m_commons.Viewer = value.Viewer; }
        }

        public UserControl_Polarimetry() 
        {
            // The commons is created before InitializeComponent so its accessibility callback
            // targets this control.
            m_commons = new UcCommons(OnObservationAccessibilityChanged);
            InitializeComponent();
            LoadStrings();
        }

        private void LoadStrings()
        {
            button_compute.Content = RallazoStrings.UCPolarimetry_Compute;
        }

        public override string ToString()
        {
            return RallazoStrings.UC_Process_HeaderPolarimetry;
        }

        public void SetContext(UiContext_Observation context, object paramPolarimetry)
        {
            Commons.UiContext = context;
            ProcessResults_Polarimetry results = Commons.UiContext.Observation.Process.Results as ProcessResults_Polarimetry;
            // The results control receives the observation's results cast to the polarimetry type.
            uc_results.SetContext(Commons.UiContext, results);
        }

        public void Refresh()
        {
            uc_results.Refresh();
        }

        public void OnObservationAccessibilityChanged(Object sender, AccessEventArgs args)
        {
            if (IsInitialized)
            {
                // The button is updated through the dispatcher, since accessibility changes can
                // arrive off the UI thread.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                        (Action)(() => { button_compute.IsEnabled = args.Accessible; }));
            }
        }

        private void button_compute_Click(object sender, RoutedEventArgs e)
        {
            ObsProcess_Polarimetry process = Commons.UiContext.Observation.GetComputeProcess() as ObsProcess_Polarimetry;
            // When the process cannot start, nothing is scheduled and the button keeps its current
            // state.
            if (!process.StartProcess())
                return;
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler(Compute);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ProcessFinished);
            bw.RunWorkerAsync(process);
        }

        public void Compute(object sender, DoWorkEventArgs e)
        {
            // The worker thread uses the configured language so any text it produces is localized
            // like the UI.
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Threading.Thread.CurrentThread.CurrentUICulture = RallazoConfig.INSTANCE.Language;
            m_process = e.Argument as ObsProcess_Polarimetry;
            try
            {
                // Unlike the photometry step, no basket image id is given, so the context covers
                // the whole observation.
                e.Result = m_process.ProcessStep(ProcessExecContext.GetContext(ERallazoProcessStep.polarimetry));
            }
            finally
            {
                // EndProcess pairs with StartProcess in button_compute_Click and runs even if
                // ProcessStep throws.
                m_process.EndProcess();
            }
        }
        public void ProcessFinished(object sender, RunWorkerCompletedEventArgs e)
        {
            // e.Result is read only when no error occurred, because reading it after a worker
            // exception throws.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                    (Action)(() => { ProcessFinished(e.Error == null && (bool)e.Result);})
                );
        }
        private void ProcessFinished(bool p_result)
        {
            // The observation is saved and the results refreshed whether or not the step
            // succeeded; p_result is not consulted.
            Commons.UiContext.Observation.Save();
            uc_results.Refresh();
        }
    }
}
