/*
 * Lists one UserControl_Master for each master basket of an observation and passes the shared
 * client frame down to each of them. SetSource rebuilds the list when the observation changes. For
 * the same observation, it reconciles the existing controls with the current baskets by position,
 * reusing, trimming or appending them. Selection in the list is cleared as soon as it is made.
 */
namespace MilaVio.Observation.Process.Master
{
    using MilaVio.Common.Tools;
    using MilaVio.Observation.Basket;
    using System.Windows.Controls;
    using MilaVio.Observation.Process.Params;

    /// <summary>
    /// Interaction logic for UserControl_Masters.xaml
    /// </summary>
    public partial class UserControl_Masters : UserControl
    {
        private static MilaVio.Img.RallazoImageAcq s_result = new MilaVio.Img.RallazoImageAcq();
        private UserControl_FreeDesk m_frame;


        #region properties

        private RallazoObservation OBSERVATION { get; set; }

        private ProcessParams ProcessParam { get { if (OBSERVATION == null) { return null; } return OBSERVATION.ProcessParams; } }

        public UserControl_FreeDesk ClientFrame
        {
            get { return m_frame; }
            // Each existing child gets the new frame, and children created later copy it in
            // SetSource.
            set
            {
                m_frame = value;
                foreach (object o in this.listbox_DarkSource.Items)
                {
                    (o as UserControl_Master).ClientFrame = value;
                }
            }
        }
        #endregion

        public UserControl_Masters()
            : base()
        {
            InitializeComponent();
            this.LoadStrings();
        }

        private void LoadStrings()
        {
        }

        public override string ToString()
        {
            return MilaVio.Resources.Localization.RallazoStrings.UC_Process_HeaderMasters;
        }

        /// <summary>
        /// A different observation clears and rebuilds the list. The same observation keeps its
        /// controls: with 5 controls and 3 baskets, the last 2 are removed and the first 3 are
        /// rebound. With 2 controls and 4 baskets, both are rebound and 2 are added.
        /// </summary>
        public void SetSource(RallazoObservation p_inObs)
        {
            if (this.OBSERVATION != p_inObs)
            {
                this.OBSERVATION = p_inObs;
                this.listbox_DarkSource.Items.Clear();
                foreach (RallazoBasket b in p_inObs.Baskets.GetBaskets_Master())
                {
                    UserControl_Master uc_darks = new UserControl_Master();
                    uc_darks.SetSource(p_inObs, b);
                    uc_darks.ClientFrame = this.ClientFrame;

                    this.listbox_DarkSource.Items.Add(uc_darks);
                }
            }
            else
            {
                System.Collections.Generic.List<RallazoBasket> baskets = p_inObs.Baskets.GetBaskets_Master();
                while (this.listbox_DarkSource.Items.Count > baskets.Count)
                {
                    this.listbox_DarkSource.Items.RemoveAt(this.listbox_DarkSource.Items.Count - 1);
                }
                for (int i = 0; i < baskets.Count; i++)
                {
                    if (i < this.listbox_DarkSource.Items.Count)
                    {
                        (this.listbox_DarkSource.Items[i] as UserControl_Master).SetSource(p_inObs, baskets[i]);
                    }
                    else
                    {
                        UserControl_Master uc_darks = new UserControl_Master();
                        uc_darks.SetSource(p_inObs, baskets[i]);
                        uc_darks.ClientFrame = this.ClientFrame;

                        this.listbox_DarkSource.Items.Add(uc_darks);
                    }
                }
            }
        }

        private void listbox_DarkSource_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // Resetting SelectedIndex to -1 means no item stays highlighted after a click.
            this.listbox_DarkSource.SelectedIndex = -1;
        }
    }
}
