/*
 * Drives the colorization step of an observation. Refresh shows the file names of the four
 * pre-process stacks (luminance, red, green, blue) and of the colorization result, and fills a
 * three-by-three grid of text boxes from the three coefficient sets in ParamsColor. The compute
 * button starts the observation's compute process, runs the colorization step on a
 * BackgroundWorker, then goes back to the UI thread to show the result image and save the
 * observation. Clicking a file label loads that file into the shared 2D image workspace, and each
 * text box writes its parsed value back into ParamsColor on losing focus. SetContext must supply
 * the observation and parameters before Refresh or the handlers have anything to work with.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MilaVio.Img;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Common;
using MilaVio.Common.Tools;
using MilaVio.Common.Context;
using MilaVio.Observation.Process.Common;
using System.Security;
using MilaVio.Observation.Process.Results;
using MilaVio.Observation.Process.Params;
using MilaVio.Resources.Localization;
using MilaVio.Config;
using System.ComponentModel;
using System.Threading;
using System.IO;
using System.Windows.Input;

namespace MilaVio.Observation.Process.Step.Color
{
    /// <summary>
    /// Logique d'interaction pour UC_Colorize.xaml
    /// </summary>
    public partial class UC_Colorize : UserControl, IUiObsCommons
    {
        private UcCommons m_commons;

        /// <summary>
        /// The getter returns the shared commons object, while the setter copies only the Viewer of
        /// the given value into it.
        /// </summary>
        public UcCommons Commons
        {
            get
            {
                return this.m_commons;
            }
            set
            {
                m_commons.Viewer = value.Viewer;
            }
        }

        /// <summary>
        /// Holds the colorization parameters set by SetContext; it is null when the given object is
        /// not a ProcessStepParams_Colorization.
        /// </summary>
        private ProcessStepParams_Colorization ParamsColor { get; set; }

        #region ctor
        public UC_Colorize()
        {
            // Commons is built before InitializeComponent so it already exists when the
            // Initialized handler runs Refresh.
            m_commons = new UcCommons(OnObservationAccessibilityChanged);
            InitializeComponent();
        }
        public override string ToString()
        {
            return RallazoStrings.UC_Process_HeaderColorize;
        }

        #endregion ctor

        #region Initializations

        private void UserControl_Initialized(object sender, EventArgs e)
        {
            Refresh();
        }

        /// <summary>
        /// Returns early without an observation; the file labels are still updated when ParamsColor
        /// is null, and only the coefficient boxes are skipped.
        /// </summary>
        public void Refresh()
        {
            if (Commons.UiContext.Observation == null)
            {
                return;
            }
            var imgBasket = Commons.UiContext.Observation.Baskets.GetBaskets_PreProcess();
            ObsProcess process = Commons.UiContext.Observation.Process;
            // Baskets 0 to 3 map to the luminance, red, green and blue labels, and the result file
            // name is derived from basket 0's id with the colorization step.
            var file0 = new FileInfo(process.GetFilename(imgBasket[0].Header.Id, ERallazoProcessStep.stack));
            var file1 = new FileInfo(process.GetFilename(imgBasket[1].Header.Id, ERallazoProcessStep.stack));
            var file2 = new FileInfo(process.GetFilename(imgBasket[2].Header.Id, ERallazoProcessStep.stack));
            var file3 = new FileInfo(process.GetFilename(imgBasket[3].Header.Id, ERallazoProcessStep.stack));
            var file4 = new FileInfo(process.GetFilename(imgBasket[0].Header.Id, ERallazoProcessStep.colorization));

            this.label_lum.Content = file0.Exists ? file0.Name : "-";
            this.label_red.Content = file1.Exists ? file1.Name : "-";
            this.label_green.Content = file2.Exists ? file2.Name : "-";
            this.label_blue.Content = file3.Exists ? file3.Name : "-";
            this.label_resultFile.Content = file4.Exists ? file4.Name : "-";

            if (ParamsColor == null)
            {
                return;
            }

            // Rows of the grid are named after the layer (RED, GREEN, BLUE params) and the suffix
            // is the coefficient, so textbox_grered shows GREEN.RED_coef.
            this.textbox_redred.Text = ParamsColor.RED.RED_coef.ToString("0.00");
            this.textbox_grered.Text = ParamsColor.GREEN.RED_coef.ToString("0.00");
            this.textbox_blured.Text = ParamsColor.BLUE.RED_coef.ToString("0.00");
            this.textbox_redgre.Text = ParamsColor.RED.GREEN_coef.ToString("0.00");
            this.textbox_gregre.Text = ParamsColor.GREEN.GREEN_coef.ToString("0.00");
            this.textbox_blugre.Text = ParamsColor.BLUE.GREEN_coef.ToString("0.00");
            this.textbox_redblu.Text = ParamsColor.RED.BLUE_coef.ToString("0.00");
            this.textbox_greblu.Text = ParamsColor.GREEN.BLUE_coef.ToString("0.00");
            this.textbox_blublu.Text = ParamsColor.BLUE.BLUE_coef.ToString("0.00");
        }

        #endregion Initializations

        #region UI updating from App
        /// <summary>
        /// Before initialization no refresh is done here; the Initialized handler performs it later
        /// with the context set now.
        /// </summary>
        public void SetContext(UiContext_Observation context, object paramsColor)
        {
            Commons.UiContext = context;
            this.ParamsColor = paramsColor as ProcessStepParams_Colorization;

            if (this.IsInitialized)
            {
                Refresh();
            }
        }
        #endregion UI updating from App -----------------------------------------------------------------------------------
        #region UI events
        public void OnObservationAccessibilityChanged(object sender, AccessEventArgs args)
        {
            if (!this.IsInitialized)
            {
                return;
            }
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
            {
            }));
         
        }
        #endregion UI events ----------------------------------------------------------------
        #region UI Customization methods
        private void uc_source_DisplayClicked(object sender, RallazoHandler.FileEventArgs e)
        {
        }
        #endregion UI cutomization methods
        #region IUiButton_ProcessListener Membres
        private void button_compute_Click(object sender, RoutedEventArgs e) 
        {
            compute_Click(sender, new BasketImageEventArgs());
        }
        /// <summary>
        /// The default BasketImageEventArgs from the button supplies the id, which is copied into
        /// the process parameters before the process starts.
        /// </summary>
        private void compute_Click(object sender, BasketImageEventArgs e)
        {
            // Demarrage control process
            ObsProcess_ImagingColor process = (ObsProcess_ImagingColor)Commons.UiContext.Observation.GetComputeProcess();

            process.Params.BASKET_IMAGE_ID = e.ID.Duplicate();

            // When the process refuses to start, no worker is created and the UI is left
            // unchanged.
            if (!process.StartProcess())
            {
                return;
            }

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(Compute);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ProcessFinished);
            worker.RunWorkerAsync(process);//start worker
        }

        /// <summary>
        /// Runs on the worker thread. The culture is set from the configuration so that strings and
        /// number formats there follow the chosen language. EndProcess sits in finally so the
        /// process is ended even when ProcessStep throws; such an exception reaches ProcessFinished
        /// as e.Error.
        /// </summary>
        public void Compute(Object sender, DoWorkEventArgs e)
        {
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = RallazoConfig.INSTANCE.Language;
            //Get arg
            ObsProcess process = (ObsProcess)e.Argument;

            try
            {
                // On lance le process
                e.Result = process.ProcessStep(ProcessExecContext.GetContext(ERallazoProcessStep.colorization, process.Params.BASKET_IMAGE_ID));
            }
            finally
            {
                // Stop process
                process.EndProcess();
            }
        }

        /// <summary>
        /// Called when the worker completes; the handler is posted to the UI thread through the
        /// Dispatcher. Error is tested first because reading Result after a failure throws, and the
        /// short-circuit avoids that read.
        /// </summary>
        public void ProcessFinished(object sender, RunWorkerCompletedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
            {
                ProcessFinished(e.Error == null && (bool)e.Result);
            }));
        }

        /// <summary>
        /// The result label and image are updated only on success, while the observation is saved
        /// in both cases.
        /// </summary>
        private void ProcessFinished(bool p_result)
        {
            if (p_result)
            {
                try
                {
                    // Get filename for result
                    var listBasket = Commons.UiContext.Observation.Baskets.GetBaskets_PreProcess();
                    var file = new FileInfo(Commons.UiContext.Observation.Process.GetFilename(listBasket[0].Header.Id, ERallazoProcessStep.colorization));
                    this.label_resultFile.Content = file.Name;

                    // Get result
                    ObsProcess_ImagingColor process = (ObsProcess_ImagingColor)Commons.UiContext.Observation.Process;
                    ProcessResults_ImagingColor result = (ProcessResults_ImagingColor)process.Results;
                    RallazoImageProcess img = result.imgColorized;
                    DisplayImage(img.GetImageAcq(), string.Format(RallazoStrings.FreeDesk_Colorization, Commons.UiContext.Observation.Name, "process result"));

                }
                catch (Exception)
                {
                }
            }

            Commons.UiContext.Observation.Save();
        }

        private void DisplayImage(RallazoImageAcq img, string title)
        {
            var imageWorkSpace = RallazoRunningContext.Instance.IMAGE_WS_2D;
            imageWorkSpace.SetCurrentImage(img);
            // Restitution à l'écran
            imageWorkSpace.SetContext(Commons.UiContext.Observation, true);
            Commons.Viewer.SetContent(imageWorkSpace, title);
        }

        /// <summary>
        /// Coefficients are truncated to int, so for example 0.8 becomes 0; the layer is tinted
        /// only when some coefficient of that set is at least 1.
        /// </summary>
        private void label_red_Click(object sender, RoutedEventArgs e)
        {
            ShowFile(1, ERallazoProcessStep.stack, "red layer", (int)ParamsColor.RED.RED_coef, (int)ParamsColor.RED.GREEN_coef, (int)ParamsColor.RED.BLUE_coef);
        }

        private void label_green_Click(object sender, RoutedEventArgs e)
        {
            ShowFile(2, ERallazoProcessStep.stack, "green layer", (int)ParamsColor.GREEN.RED_coef, (int)ParamsColor.GREEN.GREEN_coef, (int)ParamsColor.GREEN.BLUE_coef);
        }

        private void label_blue_Click(object sender, MouseButtonEventArgs e)
        {
            ShowFile(3, ERallazoProcessStep.stack, "blue layer", (int)ParamsColor.BLUE.RED_coef, (int)ParamsColor.BLUE.GREEN_coef, (int)ParamsColor.BLUE.BLUE_coef);
        }

        /// <summary>
        /// The result file is shown with all three values 0, so no colour layers are added.
        /// </summary>
        private void label_resultFile_Click(object sender, RoutedEventArgs e)
        {
            ShowFile(0, ERallazoProcessStep.colorization, "result", 0, 0, 0);
        }

        /// <summary>
        /// basketNum indexes the pre-process basket list, and the count check returns quietly when
        /// that basket does not exist. Nothing is shown when the file fails to load.
        /// </summary>
        private void ShowFile(int basketNum, ERallazoProcessStep step, string title, int red, int green, int blue)
        {
            var listBasket = Commons.UiContext.Observation.Baskets.GetBaskets_PreProcess();
            // check before access
            if (!(listBasket.Count > basketNum))
                return;

            var file = new FileInfo(Commons.UiContext.Observation.Process.GetFilename(listBasket[basketNum].Header.Id, step));

            RallazoImageAcq img = new RallazoImageAcq();
            if (img.Load(file.FullName, true))
            {
                // Colour layers are filled only when at least one value is positive; each pixel
                // then gets the same given values.
                if ((red > 0) || (green > 0) || (blue > 0))
                {
                    img.COLOR_LAYER.Alloc(img.DATA.Length);
                    for (int i = 0; i < img.DATA.Length; i++)
                    {
                        img.COLOR_LAYER.LAYER_BLUE[i] = blue;
                        img.COLOR_LAYER.LAYER_GREEN[i] = green;
                        img.COLOR_LAYER.LAYER_RED[i] = red;
                    }
                }
                DisplayImage(img, string.Format("Observation {0} {1} (file {2})", Commons.UiContext.Observation.Name, title, file.Name));
            }
        }

        /// <summary>
        /// Shows the luminance stack held in the process results instead of loading the luminance
        /// file from disk.
        /// </summary>
        private void label_lum_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ProcessResults_ImagingColor resultColorize = (ProcessResults_ImagingColor)Commons.UiContext.Observation.Process.Results;
            RallazoImageAcq img = resultColorize.Stack[BasketId.Object1].Img.GetImageAcq();
            DisplayImage(img, "Luminance");
        }

        /// <summary>
        /// coef is passed by ref, so it writes straight into the field of ParamsColor. Unparsable
        /// text is replaced by the current value through plain ToString, not the "0.00" format of
        /// Refresh. The observation is saved only when the exact value changed.
        /// </summary>
        private void TextboxRGB(TextBox target, ref double coef)
        {
            if (!RallazoConvert.TryParse(target.Text, out double value))
            {
                target.Text = coef.ToString();
                return;
            }

            if (coef != value)
            {
                coef = value;
                Commons.UiContext.Observation.Save();
            }
        }

        private void textbox_redred_LostFocus(object sender, RoutedEventArgs e)
        {
            TextboxRGB(textbox_redred, ref ParamsColor.RED.RED_coef);
        }

        private void textbox_grered_LostFocus(object sender, RoutedEventArgs e)
        {
            TextboxRGB(textbox_grered, ref ParamsColor.GREEN.RED_coef);
        }

        private void textbox_blured_LostFocus(object sender, RoutedEventArgs e)
        {
            TextboxRGB(textbox_blured, ref ParamsColor.BLUE.RED_coef);
        }

        private void textbox_redgre_LostFocus(object sender, RoutedEventArgs e)
        {
            TextboxRGB(textbox_redgre, ref ParamsColor.RED.GREEN_coef);
        }

        private void textbox_gregre_LostFocus(object sender, RoutedEventArgs e)
        {
            TextboxRGB(textbox_gregre, ref ParamsColor.GREEN.GREEN_coef);
        }

        private void textbox_blugre_LostFocus(object sender, RoutedEventArgs e)
        {
            TextboxRGB(textbox_blugre, ref ParamsColor.BLUE.GREEN_coef);
        }

        private void textbox_redblu_LostFocus(object sender, RoutedEventArgs e)
        {
            TextboxRGB(textbox_redblu, ref ParamsColor.RED.BLUE_coef);
        }

        private void textbox_greblu_LostFocus(object sender, RoutedEventArgs e)
        {
            TextboxRGB(textbox_greblu, ref ParamsColor.GREEN.BLUE_coef);
        }

        private void textbox_blublu_LostFocus(object sender, RoutedEventArgs e)
        {
            TextboxRGB(textbox_blublu, ref ParamsColor.BLUE.BLUE_coef);
        }
        #endregion 

    }
}
