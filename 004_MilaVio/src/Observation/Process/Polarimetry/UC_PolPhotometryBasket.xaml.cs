/*
 * Navigates the images of one basket in a polarimetry observation. SetDataContext binds the
 * observation and the basket, and InitUI clamps the image index to the basket size. Each index
 * change refreshes the image label from the preprocessed file on disk. Button clicks and a
 * double-click on the image label become events carrying the basket header id and the current
 * index, so the work is done by whoever subscribes.
 */
using MilaVio.Common.Tools;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Process.Common;
using MilaVio.Resources;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MilaVio.Observation.Process.Polarimetry
{
    public partial class UC_PolPhotometryBasket : UserControl
    {
        #region VAR

        public RallazoObservation OBSERVATION { get; set; }

        /// <summary>
        /// Read from DataContext, so it changes only through SetDataContext or a binding; null when
        /// the context is not a RallazoBasket.
        /// </summary>
        public RallazoBasket BASKET
        {
            get
            {
                return DataContext as RallazoBasket;
            }
        }

        /// <summary>
        /// Backed by the index control rather than a field, so the index shown and the index used
        /// are the same value.
        /// </summary>
        public int CURRENT_INDEX
        {
            get
            {
                return this.uc_imageindex.INDEX;
            }
            set
            {
                this.uc_imageindex.INDEX = value;
            }
        }

        /// <summary>
        /// Null when there is no basket or its header is not a polarimetry header; the compute
        /// handlers return early and InitUI disables the control in that case.
        /// </summary>
        private BasketHeaderPolarimetry HEADER
        {
            get
            {
                if (this.BASKET != null)
                {
                    return this.BASKET.Header as BasketHeaderPolarimetry;
                }
                return null;
            }
        }

        /// <summary>
        /// Per-image results, indexed like the basket images; the list overload of SetDataContext
        /// replaces the whole list.
        /// </summary>
        public List<SpotsIntensity> m_lstResults = new List<SpotsIntensity>();

        #endregion VAR

        #region INIT

        public UC_PolPhotometryBasket()
        {
            InitializeComponent();
            this.LoadStrings();
            this.uc_imageindex.IndexChanged += uc_imageindex_IndexChanged;
        }

        private void UserControl_Initialized(object sender, EventArgs e)
        {
        }

        private void LoadStrings()
        {
            this.button_computeAll.Content = Localization.RallazoStrings.UC_NavigateBasketProcess_buttonComputeAll;
            this.button_compute.Content = Localization.RallazoStrings.UC_NavigateBasketProcess_buttonCompute;
        }

        public override string ToString()
        {
            return Localization.RallazoStrings.UC_Process_HeaderPhotometry;
        }

        #endregion INIT

        #region CONTROLER

        /// <summary>
        /// Stores the observation used for the file lookups, rebinds the basket and then rebuilds
        /// the UI, so the control is inert until this runs.
        /// </summary>
        public void SetDataContext(RallazoObservation observation, RallazoBasket basket)
        {
            this.OBSERVATION = observation;
            this.DataContext = basket;
            this.InitUI();
        }
        public void SetDataContext(List<SpotsIntensity> arResults)
        {
            m_lstResults = arResults;

            // Shows a result only when the current index falls inside the list; with 3 results and
            // index 3 nothing is passed and the previous display stays.
            if (CURRENT_INDEX < arResults.Count && CURRENT_INDEX >= 0)
                this.uc_result.SetDataContext(arResults[CURRENT_INDEX]);
        }
        private void InitUI()
        {
            if (this.HEADER == null)
            {
                this.IsEnabled = false;
                label_basket.Content = "";
                label_image.Content = "-";
                return;
            }
            this.IsEnabled = true;
            label_basket.Content = HEADER.Name;

            // With an empty basket MAXIMUM becomes -1.
            this.uc_imageindex.MAXIMUM = BASKET.Count - 1;

            // Keeps the index inside 0..Count-1: with 5 images an index of 7 becomes 4 and an
            // unset -1 becomes 0; with an empty basket it ends at -1 and the label shows "-".
            if (CURRENT_INDEX >= BASKET.Count)
                CURRENT_INDEX = BASKET.Count - 1;
            else if (CURRENT_INDEX == -1 && BASKET.Count > 0)
                CURRENT_INDEX = 0;

            // Called directly so the label and subscribers refresh even when clamping left the
            // index unchanged.
            this.uc_imageindex_IndexChanged(this, null);
        }

        private void uc_imageindex_IndexChanged(object sender, IndexChangedEventArgs args)
        {
            // Ignores changes that arrive before XAML initialization or before a basket is bound.
            if (!this.IsInitialized || BASKET == null)
                return;

            if (CURRENT_INDEX >= 0 && CURRENT_INDEX < BASKET.Count)
            {
                // Looks up the preprocessed file for this image and shows only its name; "-" marks
                // a missing file or an out-of-range index.
                FileInfo fileInfo = RallazoProcessStep.GetFileInfo(this.OBSERVATION.Name, BASKET.Header, ERallazoProcessStep.preprocess, CURRENT_INDEX);
                if (fileInfo.Exists)
                    label_image.Content = fileInfo.Name;
                else
                    label_image.Content = "-";
            }
            else
                label_image.Content = "-";

            if (IndexChanged != null)
                IndexChanged(sender, CURRENT_BASKETIMAGE);
        }

        #endregion CONTROLER

        #region ACTION

        private void button_compute_Click(object sender, RoutedEventArgs e)
        {
            if (HEADER == null)
                return;

            // Nothing is computed here; the current basket id and index are forwarded to the
            // subscriber.
            if (Compute != null)
                Compute(sender, CURRENT_BASKETIMAGE);
        }

        private void button_computeAll_Click(object sender, RoutedEventArgs e)
        {
            if (HEADER == null)
                return;

            // Carries only the basket id, with no image index.
            if (ComputeAll != null)
                ComputeAll(sender, new BasketImageEventArgs(HEADER.Id));
        }

        public void SetButtonEnabledState(bool enabled)
        {
            button_compute.IsEnabled = button_computeAll.IsEnabled = enabled;
        }

        private void label_image_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (!this.IsVisible || BASKET == null)
                return;

            if (EditParams != null)
                EditParams(sender, this.CURRENT_BASKETIMAGE);
        }
        /// <summary>
        /// Runs on both show and hide, so the display is rebuilt from the current basket whenever
        /// visibility changes.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            InitUI();
        }

        #endregion ACTION

        #region EVENT

        public event BasketImageEventHandler Compute;
        public event BasketImageEventHandler ComputeAll;
        public event BasketImageEventHandler EditParams;
        public event BasketImageEventHandler IndexChanged;

        #endregion EVENT

        #region tools

        /// <summary>
        /// Builds a new argument object on each read from the header id and the current index, so
        /// HEADER must be non-null.
        /// </summary>
        private BasketImageEventArgs CURRENT_BASKETIMAGE
        {
            get
            {
                return new BasketImageEventArgs(this.HEADER.Id, CURRENT_INDEX);
            }
        }

        #endregion tools
    }
}
