/*
 * Hosts the acquisition window. It shows each newly acquired image with analysis tools, flags
 * saturation, links the window to one acquisition source and lets the user turn a selection into a
 * camera crop. New images arrive through AcquisitionEvent and are marshalled to the UI thread.
 * Each is measured for saturation inside the spectrum band of the current extraction parameters,
 * then displayed with a red or orange warning label. SetAcqSource is the single entry point for
 * changing the source and feeds uc_acqPilot, whose start and end events toggle the disconnect
 * button. That button, also invoked from Window_Initialized, switches back to the shared disk
 * source. Window position and size are written to the config as they change, and closing only
 * hides the window unless IsAppClosing is set.
 */
using MilaVio.Config;
using MilaVio.Device.Camera;
using MilaVio.Img;
using MilaVio.Img.WorkingTools;
using MilaVio.Observation;
using MilaVio.Observation.Process;
using MilaVio.Observation.Process.Params;
using MilaVio.Resources.Localization;
using MilaVio.Sequence;
using MilaVio.Sequence.Disk;
using MilaVio.Sequence.Observation;
using System.Windows.Controls;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using MilaVio.Common.Context;
using MilaVio.Common.Tools;
using MilaVio.Common.Log;
using FITS;
using MilaVio.Observation.Process.Common;
using MilaVio.Common.Units;

namespace MilaVio.Acquisition
{
    /// <summary>
    /// Logique d'interaction pour Window_Acquisition.xaml
    /// </summary>
    public partial class Window_Acquisition : Window
    {
        private UserControlWT_Histogram m_histoTool;

        /// <summary>
        /// The link to the acquisition source content.
        /// </summary>
        public IAcqSource CURRENT_ACQSOURCE { get; set; }

        /// <summary>
        /// Camera device
        /// </summary>
        private RallazoDevice_Camera Camera { get { return Device.RallazoDeviceContext.Instance.Camera; } 
            // Reads and writes the shared device context, so a change made here is seen by every
            // other user of that context, and the value is null when no camera is set.
            set { Device.RallazoDeviceContext.Instance.Camera = value; } }


        /// <summary>
        /// Is the application closing ?
        /// </summary>
        public bool IsAppClosing { get; set; }

        public Window_Acquisition()
        {
            this.IsAppClosing = false;

            InitializeComponent();

            Icon = RallazoRunningContext.IconApp;

            this.Left = RallazoConfig.INSTANCE.WindowsAcq_Left;
            this.Top = RallazoConfig.INSTANCE.WindowsAcq_Top;
            // Saved positions below -2000 are replaced with 200, so a stored far-off value does
            // not place the window there.
            if (Left < -2000)
                Left = 200;
            if (Top < -2000)
                Top = 200;
            // Saved sizes of zero or less leave the size from the XAML layout in place.
            if (RallazoConfig.INSTANCE.WindowsAcq_Width > 0)
                Width = RallazoConfig.INSTANCE.WindowsAcq_Width;
            if (RallazoConfig.INSTANCE.WindowsAcq_Height > 0)
                Height = RallazoConfig.INSTANCE.WindowsAcq_Height;
            this.WindowState = RallazoConfig.INSTANCE.WindowsAcq_WinState;

            UserControlWT_Focus tool_focus = new UserControlWT_Focus();
            tool_focus.Init(1024);
            uc_image.AddTools(tool_focus, true, false, false);

            // Stats
            var tool_stats = new UserControlWT_Stats();
            uc_image.AddTools(tool_stats, false, false, false);
            // FWHM
            var tool_FWHM = new UserControlWT_FWHM();
            uc_image.AddTools(tool_FWHM, false, false, false);
            // Histogram
            m_histoTool = new UserControlWT_Histogram();
            uc_image.AddTools(m_histoTool, false, false, false);
            var tool_cmosHisto = new UCWT_CmosHistogram();
            uc_image.AddTools(tool_cmosHisto, false, false, false);

            // Contextual tool menu
            var menuItemSetCrop = new MenuItem() { Header = RallazoStrings.UCWTFCameraTools_SetCropArea };
            // Adds the crop entry to the free selection tool's context menu. It calls menu_crop,
            // which turns the current selection into the camera crop.
            uc_image.m_toolFree.AddContextMenuItem(menuItemSetCrop, menu_crop, null);

            // Analysis
            var tool_spectrumColor = new UserControlWT_SpectrumColor(uc_image);
            uc_image.AddTools(tool_spectrumColor, true, false, false);

            // Edits made in the pilot are saved at once through AcqSourceDataUpdated. While a run
            // is in progress, the start and end events keep the disconnect button disabled.
            uc_acqPilot.OnAcqSourceDataUpdated += AcqSourceDataUpdated;
            uc_acqPilot.OnAcqStart += AcqSourceStart;
            uc_acqPilot.OnAcqEnd += AcqSourceEnd;
            uc_image.Drop += uc_image_Drop;
            // Every image announced by the shared acquisition event is measured and displayed
            // here, whether or not the window is visible.
            AcquisitionEvent.Instance.NewImageAvailable += OnNewImageAcquired;

            LoadStrings();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The saturation warning stays hidden until the first image has been measured.
            label_imgExposureWarning.Visibility = Visibility.Hidden;
        }

        private void LoadStrings()
        {
            this.Title = RallazoStrings.WndMain_newAcquisitionTitle;

            this.button_disconnect.Content = RallazoStrings.WinAcq_disconnect;
            this.button_disconnect.ToolTip = RallazoStrings.WinAcq_disconnectToolTip;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // A normal close only hides the window so it can be shown again as it was. Only when
            // the application is closing does the window close, and any running acquisition is
            // stopped immediately.
            if (!this.IsAppClosing)
            {
                e.Cancel = true;
                (sender as Window).Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                if (this.uc_acqPilot.CURRENT_ACQRUNNER != null)
                    this.uc_acqPilot.CURRENT_ACQRUNNER.RequestStop(true);
            }
        }

        private void Window_LocationChanged(object sender, EventArgs e)
        {
            // Written straight to the config on each move; the constructor reads these values back
            // on the next start.
            RallazoConfig.INSTANCE.WindowsAcq_Left = (int)Left;
            RallazoConfig.INSTANCE.WindowsAcq_Top = (int)Top;
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            RallazoConfig.INSTANCE.WindowsAcq_Width = (int)this.Width;
            RallazoConfig.INSTANCE.WindowsAcq_Height = (int)this.Height;
            RallazoConfig.INSTANCE.WindowsAcq_WinState = this.WindowState;
        }

        private void AcqSourceDataUpdated(object sender, EventArgs e)
        {
            // Saves the current source whenever the pilot reports that its data changed, so
            // CURRENT_ACQSOURCE must already be set by then.
            CURRENT_ACQSOURCE.Save();
        }

        private void AcqSourceStart(object sender, EventArgs e)
        {
            // When the event is raised off the UI thread, the call is queued on the window's
            // dispatcher with the same arguments and the method runs again there.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.InvokeAsync(() => { AcqSourceStart(sender, e); });
                return;
            }

            button_disconnect.IsEnabled = false;
        }

        private void AcqSourceEnd(object sender, EventArgs e)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.InvokeAsync(() => { AcqSourceEnd(sender, e); });
                return;
            }

            button_disconnect.IsEnabled = true;
        }

        private void OnNewImageAcquired(object sender, AcquiredImageEventArgs args)
        {
            // Invoke to dispatcher : target is the UI
            this.Dispatcher.InvokeAsync(() =>
            {
                // By the time this runs, the queued call is on the UI thread, so the dispatcher
                // check in ManageNewImage passes directly.
                ComputeSaturation(args.Result.Image);
            });
        }

        private void ComputeSaturation(RallazoImageAcq p_img)
        {
            // Pixels above 95 percent of capacity count as red and above 90 percent as orange.
            // These percentages are also printed in the warning text.
            double red_threshold_pct = 95, 
                orange_threshold_pct = 90;

            double val95 = p_img.MaxPixelAduCapacity * red_threshold_pct / 100.0;
            double val90 = p_img.MaxPixelAduCapacity * orange_threshold_pct / 100.0;

            int n = p_img.DATA.Length;
            int lines = p_img.Height;

            int[] values = p_img.DATA;

            ProcessStepParams_Extraction stepParams_extraction = null;
            // Extraction parameters come from the observation when the source is an observation
            // source. Otherwise they come from the session's process type, where eShel and
            // unlisted types leave them null and spectrum_area stays null.
            if(CURRENT_ACQSOURCE != null && CURRENT_ACQSOURCE as IAcqSource_Obs != null)
            {
                RallazoObservation obs = (this.CURRENT_ACQSOURCE as IAcqSource_Obs).OBSERVATION;
       
                stepParams_extraction = obs.Process.Params.StepParamsMgr[ERallazoProcessStep.extraction] as ProcessStepParams_Extraction;
            }
            else
            {
                switch(RallazoRunningContext.Instance.Session.ProcessId.Type)
                {
                    case ERallazoProcessType.Alpy600: stepParams_extraction = RallazoRunningContext.Instance.PARAMS_ALPY.Extraction; break;
                    case ERallazoProcessType.Lisa: stepParams_extraction = RallazoRunningContext.Instance.PARAMS_LISA.Extraction; break;
                    case ERallazoProcessType.Uvex: stepParams_extraction = RallazoRunningContext.Instance.GetUvexParameters(null).Extraction; break;
                    case ERallazoProcessType.eShel: stepParams_extraction = null; break;
                    default: break;
                }
            }

            RallazoAreaInt spectrum_area = null;

            if(stepParams_extraction != null)
            {
                // bin_y is the image's vertical binning only when IsBin1Reference is set;
                // otherwise it is 1 and SpectrumArea is used unchanged.
                int bin_y = stepParams_extraction.IsBin1Reference ? p_img.BinningY : 1;

                RallazoHorizontalArea<double> payload_area = stepParams_extraction.SpectrumArea / bin_y;

                // The band spans the full image width. Only the vertical bounds come from the
                // extraction area, truncated toward zero by the int casts.
                spectrum_area = new RallazoAreaInt()
                {
                    Left = 0,
                    Right = p_img.Width,
                    Bottom = (int)(payload_area.Bottom),
                    Top = (int)(payload_area.Top)
                };
            }

            RallazoImageStats<int> stats = new RallazoImageStats<int>(p_img, spectrum_area);

            stats.ComputeSaturation(out bool flagRed, out bool flagOrange, out double percent_red, out double percent_orange);

            // The thresholds are passed as percentages so the warning label can show them next to
            // the measured share of pixels.
            ManageNewImage(p_img, flagRed, percent_red, red_threshold_pct, flagOrange, percent_orange, orange_threshold_pct);
        }

        private RallazoObservation GetObservation()
        {
            RallazoObservation ret = null;

            if ((this.CURRENT_ACQSOURCE) as IAcqSource_Obs != null)
            {
                ret = (this.CURRENT_ACQSOURCE as IAcqSource_Obs).OBSERVATION;
            }

            return ret;
        }

        /// <summary>
        /// Manage new acquired image by updating UI
        /// </summary>
        /// <param name="p_img"></param>
        private void ManageNewImage(RallazoImageAcq p_img,
                                    bool red_flag, double pixels_over_red_pct, double red_threshold_pct,
                                    bool orange_flag, double pixels_over_orange_pct, double orange_threshold_pct)
        {
            // When called off the UI thread, the call is queued on the dispatcher with the same
            // arguments and returns at once.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.InvokeAsync(() => { ManageNewImage(p_img, red_flag, pixels_over_red_pct, red_threshold_pct, orange_flag, pixels_over_orange_pct, orange_threshold_pct); });
                return;
            }

            uc_image.SetCurrentImage(p_img);
            UpdateImgWarning(red_flag, pixels_over_red_pct, red_threshold_pct, orange_flag, pixels_over_orange_pct, orange_threshold_pct);
        }

        /// <summary>
        /// UI update of highligh STATUS of acquired image
        /// </summary>
        /// <param name="red_flag"></param>
        private void UpdateImgWarning(bool red_flag, double red_pixel_pct, double red_pixel_threshold_pct, bool orange_flag, double orange_pixel_pct, double orange_pixel_threshold_pct)
        {
            // Red takes precedence, so with both flags set only the red share and its threshold
            // appear, for example 1.2345 and 95 shown as "1.23" and "95". With neither flag set,
            // the label is hidden.
            if (red_flag)
            {
                label_imgExposureWarning.Content = string.Format(RallazoStrings.PageAcquisition_UpdateImgWarning_text, red_pixel_pct.ToString("0.00"), red_pixel_threshold_pct.ToString("0"));
                label_imgExposureWarning.Background = Brushes.Red;
                label_imgExposureWarning.Visibility = Visibility.Visible;
            }
            else if(orange_flag)
            {
                label_imgExposureWarning.Content = string.Format(RallazoStrings.PageAcquisition_UpdateImgWarning_text, orange_pixel_pct.ToString("0.00"), orange_pixel_threshold_pct.ToString("0"));
                label_imgExposureWarning.Background = Brushes.Orange;
                label_imgExposureWarning.Visibility = Visibility.Visible;
            }
            else
            {
                label_imgExposureWarning.Visibility = Visibility.Hidden;
            }
        }


        private void UpdateScreen()
        {
            uc_image.UpdateScreen();
        }

        private void uc_image_Drop(object sender, DragEventArgs e)
        {
            // Only the first dropped file is loaded, and if Load returns false the displayed image
            // is kept.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] fileNames = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (fileNames.Length > 0)
                {
                    RallazoImageAcq img = new RallazoImageAcq();
                    if (img.Load(fileNames[0], true))
                    {
                        uc_image.SetCurrentImage(img);
                        UpdateScreen();
                    }
                }
            }
        }

        /// <summary>
        /// Set currently monitored sequence
        /// </summary>
        /// <param name="p_seqLink"></param>
        public void SetAcqSource(IAcqSource p_seqLink)
        {
            // Setting the same source again, or null, changes nothing, so the pilot and the image
            // context are not reset.
            if (this.CURRENT_ACQSOURCE != null && this.CURRENT_ACQSOURCE.Equals(p_seqLink))
                return;

            if (p_seqLink == null)
                return;

            // Update current item
            this.CURRENT_ACQSOURCE = p_seqLink;

            // Display the pilot label
            label_pilot.Content = EAcqSourceType.Name(p_seqLink.SOURCE_ID.SOURCE_TYPE);
            // The disconnect button is collapsed when the source is the manual disk source, the one it switches back to.
            button_disconnect.Visibility = p_seqLink.SOURCE_ID.SOURCE_TYPE == EnumAcqSourceType.Manual ? Visibility.Collapsed: Visibility.Visible;
            
            // Give content to the acq controller
            uc_acqPilot.SetAcqSource(p_seqLink);

            // Set datacontext of the drawing
            if (p_seqLink.SOURCE_ID.SOURCE_USER.Value == EnumAcqSourceUserType.Observation)
            {
                // Observation sources hand their observation to the image view as context, with
                // ToolObs_DataUpdated called back on edits. Any other source clears that context.
                var seq = p_seqLink as IAcqSource_Obs;
                uc_image.SetContext(seq.OBSERVATION, true, ToolObs_DataUpdated);
            }
            else
            {
                uc_image.SetContext(null, true, null);
            }
        }

        private void ToolObs_DataUpdated(object sender, EventArgs e)
        {
            // Edits made by the image tools are forwarded to an observation source so it can
            // announce the update; other sources ignore them.
            if (this.CURRENT_ACQSOURCE as IAcqSource_Obs != null)
                (this.CURRENT_ACQSOURCE as IAcqSource_Obs).NotifyObservationUpdated();
        }

        private void button_disconnect_Click(object sender, RoutedEventArgs e)
        {
            // Returns to the session's disk source after copying the session camera parameters
            // into its Camera1 entry. A disk item without that entry gets none added. A null
            // source leaves the current one in place, because SetAcqSource ignores null.
            RallazoRunningContext ctx = RallazoRunningContext.Instance;

            AcqSource_ItemDisk src = ctx.SOURCE_ACQ_ITEM_DISK;
            if (src != null)
            {
                SequenceItem_Disk item_disk = src.ITEM_DISK;
                if (item_disk != null && item_disk.DicDeviceParams.ContainsKey(Device.DeviceIdentifier.Camera1))
                {
                    item_disk.DicDeviceParams[Device.DeviceIdentifier.Camera1] = ctx.PARAMS_CAMERA;
                }
            }

            SetAcqSource(src);
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
            // Called with null arguments, which the handler does not use, so the window starts on
            // the disk source.
            button_disconnect_Click(null, null);
        }

        private void menu_crop(object sender, RoutedEventArgs e)
        {
            // Requires a camera, then the user's confirmation, then crop support, in that order.
            // The confirmation dialog therefore appears even when the camera cannot crop.
            if (Camera != null)
            {
                if(MessageBox.Show(RallazoStrings.SetCropConfirm, "", MessageBoxButton.OKCancel) == MessageBoxResult.OK
                    && Camera.CanCameraCrop)
                {
                    // The selection is scaled from binned image pixels to sensor pixels, so Left
                    // 100 at BinningX 2 becomes 200.
                    RallazoAreaInt img_area = uc_image.m_toolFree.GetReversedSelectionArea();
                    img_area.Left *= Camera.BinningX;
                    img_area.Right *= Camera.BinningX;
                    img_area.Top *= Camera.BinningY;
                    img_area.Bottom *= Camera.BinningY;

                    // CROP_X and CROP_Y from the current image's FITS header are added as offsets,
                    // with 0 used when a key is absent.
                    int acc_cropx = 0;
                    if (uc_image.CurrentImage.m_header.GetKey("CROP_X", out FitsKey cropx))
                        acc_cropx = cropx.KEYVAL_INT;
                    int acc_cropy = 0;
                    if (uc_image.CurrentImage.m_header.GetKey("CROP_Y", out FitsKey cropy))
                        acc_cropy = cropy.KEYVAL_INT;

                    // With FlipX, the start is counted from the far sensor edge: CCDSizeX 3000,
                    // Left 200, Width 500 and no offset give StartX 2300.
                    if(Camera.FlipX)
                        Camera.Crop.StartX =(ushort)( Camera.CCDSizeX - img_area.Left - img_area.Width + acc_cropx);
                    else
                        Camera.Crop.StartX = (ushort)(img_area.Left + acc_cropx);

                    // The Y start uses Top alone on a flipped sensor and Top minus Height
                    // otherwise. With CCDSizeY 2000, Top 800, Height 300 and no offset, StartY is
                    // 1200 when flipped and 500 when not.
                    if(Camera.FlipY)
                        Camera.Crop.StartY = (ushort)(Camera.CCDSizeY - img_area.Top + acc_cropy);
                    else
                        Camera.Crop.StartY = (ushort)(img_area.Top - img_area.Height + acc_cropy);
                    Camera.Crop.Width =(ushort) img_area.Width;
                    Camera.Crop.Height =(ushort) img_area.Height;
                    Camera.Crop.HorizontalCropEnabled = true;
                    Camera.Crop.VerticalCropEnabled = true;

                    // Raised only after every crop field and both enable flags are set, so
                    // listeners see the complete crop.
                    Camera.NotifyCropingChanged();
                }
            }
        }
    }
}
