/*
 * A WPF control that shows one image of a polarimetry basket, chosen through an index control, and
 * passes compute, compute-all and edit requests on as events. SetContext stores the observation
 * and makes the basket the DataContext. It then calls Refresh, which clamps the index to the
 * basket size and runs the index-changed handler. That handler labels the preprocessed file name
 * and raises IndexChanged. SetDataContext keeps a list of per-image spot results and shows the
 * entry at the current index. The control computes nothing itself: its buttons only raise events
 * carrying the basket id and, for a single compute, the image index.
 */
using MilaVio.Common.Tools;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process.Common;
using MilaVio.Resources.Localization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace MilaVio.Observation.Process.Step.Polarimetry
    {
    /// <summary>
    /// Logique d'interaction pour UC_PolPhotometryBasket.xaml
    /// </summary>
    public partial class UC_PolPhotometryBasket : UserControl, IUiObsCommons
        {
        #region Attributes & Properties
        /// <summary>
        /// Created in the constructor. The Commons setter never replaces this object; it only
        /// copies the viewer into it.
        /// </summary>
        UcCommons m_commons;
        public UcCommons Commons
            {
            get { return m_commons; }
            set { this.m_commons.Viewer = value.Viewer; }
            }
        public event BasketImageEventHandler Compute;
        public event BasketImageEventHandler ComputeAll;
        public event BasketImageEventHandler EditParams;
        public event BasketImageEventHandler IndexChanged;
        public RallazoObservation OBSERVATION { get; set; }
        /// <summary>
        /// The basket is whatever SetContext placed in DataContext; any other object gives null
        /// here.
        /// </summary>
        public RallazoBasket BASKET { get { return this.DataContext as RallazoBasket; } }
        public int CURRENT_INDEX { get { return this.uc_imageindex.INDEX; } set { this.uc_imageindex.INDEX = value; } }
        /// <summary>
        /// Null when there is no basket or when its header is not a polarimetry header. The buttons
        /// then do nothing, and Refresh disables the whole control.
        /// </summary>
        BasketHeaderPolarimetry HEADER { get { return this.BASKET != null ? this.BASKET.Header as BasketHeaderPolarimetry : null; } }
        /// <summary>
        /// SetDataContext replaces this with the caller's list; the list is stored as given, not
        /// copied.
        /// </summary>
        public List<SpotsIntensity> m_lstResults = new List<SpotsIntensity>();
        #endregion

        #region Constructors
        public UC_PolPhotometryBasket ()
            {
            // Gives UcCommons the accessibility callback, whose handler below is empty.
            this.m_commons = new UcCommons (new AccessEventHandler (OnObservationAccessibilityChanged));
            InitializeComponent ();
            LoadStrings ();

            // Subscribed after InitializeComponent, because named XAML elements such as
            // uc_imageindex are only assigned there.
            this.uc_imageindex.IndexChanged += new IndexChangedEventHandler (uc_imageindex_IndexChanged);
            }

        private void UserControl_Initialized (object sender, EventArgs e)
            {
            }

        private void LoadStrings ()
            {
            this.button_computeAll.Content = RallazoStrings.UC_NavigateBasketProcess_buttonComputeAll;
            this.button_compute.Content = RallazoStrings.UC_NavigateBasketProcess_buttonCompute;
            }

        public override string ToString ()
            {
            return RallazoStrings.UC_Process_HeaderPhotometry;
            }
        #endregion

        #region External interactions
        /// <summary>
        /// DataContext must be set before Refresh runs, because BASKET and HEADER read it.
        /// </summary>
        public void SetContext (UiContext_Observation context, object basket)
            {
            this.Commons.UiContext = context;
            this.OBSERVATION = context.Observation;

            this.DataContext = basket;

            Refresh ();
            }

        public void SetDataContext (List<SpotsIntensity> arResults)
            {
            m_lstResults = arResults;

            // Shows a result only when the current index is inside the list. For example, index 3
            // with three results updates nothing, so the result shown earlier stays on screen.
            if ((CURRENT_INDEX < arResults.Count) && (CURRENT_INDEX >= 0))
                uc_result.SetDataContext (arResults[CURRENT_INDEX]);
            }

        public void Refresh ()
            {
            if (HEADER == null)
                {
                this.IsEnabled = false;
                this.label_basket.Content = "";
                this.label_image.Content = "-";
                return;
                }
            this.IsEnabled = true;
            this.label_basket.Content = HEADER.Name;
            // The maximum is the last valid position: 4 for five images, and -1 for an empty
            // basket.
            this.uc_imageindex.MAXIMUM = BASKET.Count - 1;
            // An index past the end is pulled back to the last image (7 with five images becomes
            // 4). An index of -1 moves to 0 once images exist. In an empty basket, any index of 0
            // or more becomes -1.
            if (CURRENT_INDEX >= BASKET.Count)
                CURRENT_INDEX = BASKET.Count - 1;
            else if (CURRENT_INDEX == -1 && BASKET.Count > 0)
                CURRENT_INDEX = 0;
            // Called directly so that the image label and IndexChanged subscribers update even
            // when the index value did not change; null is passed as the event args.
            uc_imageindex_IndexChanged (this, null);
            }

        #endregion

        #region event processing
        public void OnObservationAccessibilityChanged (object sender, AccessEventArgs args)
            {
            }
        #endregion

        #region UI callbacks
        void uc_imageindex_IndexChanged (object sender, IndexChangedEventArgs args)
            {
            // Does nothing until the control is initialized and SetContext has supplied both a
            // basket and an observation.
            if (!this.IsInitialized || BASKET == null || OBSERVATION == null)
                return;

            if (CURRENT_INDEX >= 0 && CURRENT_INDEX < BASKET.Count)
                {
                // Shows only the name of the preprocessed image file for this basket id and index,
                // or "-" when that file is not on disk.
                FileInfo fileInfo = new FileInfo (OBSERVATION.Process.GetFilename (BASKET.Header.Id, ERallazoProcessStep.preprocess, CURRENT_INDEX));
                if (fileInfo.Exists)
                    this.label_image.Content = fileInfo.Name;
                else
                    this.label_image.Content = "-";
                }
            else
                this.label_image.Content = "-";

            // Raised even when the index is out of range, in which case the event carries that
            // index, for example -1.
            if (IndexChanged != null)
                IndexChanged (sender, CURRENT_BASKETIMAGE);
            }

        private void button_compute_Click (object sender, RoutedEventArgs e)
            {
            if (HEADER == null)
                return;
            if (Compute != null)
                Compute (sender, CURRENT_BASKETIMAGE);
            }

        private void button_computeAll_Click (object sender, RoutedEventArgs e)
            {
            if (HEADER == null)
                return;
            // Compute-all passes only the basket id, with no image index.
            if (ComputeAll != null)
                ComputeAll (sender, new BasketImageEventArgs (HEADER.Id));
            }

        public void SetButtonEnabledState (bool enabled)
            {
            // Both buttons always share the same enabled state.
            this.button_compute.IsEnabled = this.button_computeAll.IsEnabled = enabled;
            }

        private void label_image_MouseDoubleClick (object sender, MouseButtonEventArgs e)
            {
            // A double-click on the image name asks subscribers to edit parameters for the current
            // image, but only while the control is visible.
            if (!this.IsVisible || BASKET == null)
                return;
            if (EditParams != null)
                EditParams (sender, CURRENT_BASKETIMAGE);
            }

        /// <summary>
        /// Runs on both showing and hiding, so the labels and index are brought up to date whenever
        /// the control appears.
        /// </summary>
        private void UserControl_IsVisibleChanged (object sender, DependencyPropertyChangedEventArgs e)
            {
            Refresh ();
            }

        /// <summary>
        /// Built fresh on every read from the header id and the current index. It reads HEADER.Id,
        /// so it needs a polarimetry header to be present.
        /// </summary>
        BasketImageEventArgs CURRENT_BASKETIMAGE
            {
            get { return new BasketImageEventArgs (HEADER.Id, CURRENT_INDEX); }
            }

        #endregion
        }
    }
