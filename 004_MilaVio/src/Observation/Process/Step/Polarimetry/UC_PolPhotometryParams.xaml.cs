/*
 * An editing panel for polarimetry parameters. It hands the two spot settings and the photometry
 * settings to three child controls and re-raises any of their DataUpdated events as its own. Until
 * SetDataContext supplies a ProcessParams_Polarimetry, child updates are not forwarded.
 */
using MilaVio.Observation.Process.Params;
using System;
using System.Windows;
using System.Windows.Controls;

namespace MilaVio.Observation.Process.Step.Polarimetry
    {
    /// <summary>
    /// Logique d'interaction pour UC_PolPhotometryParams.xaml
    /// </summary>
    public partial class UC_PolPhotometryParams : UserControl
        {
        #region attributes & properties
        /// <summary>
        /// Null when DataContext is not a ProcessParams_Polarimetry.
        /// </summary>
        ProcessParams_Polarimetry POLARIMETRY_PARAMS { get { return this.DataContext as ProcessParams_Polarimetry; } }

        #endregion

        #region delegates and events
        public event EventHandler DataUpdated;
        #endregion

        #region constructors & initializers
        public UC_PolPhotometryParams ()
            {
            InitializeComponent ();
            }

        private void UserControl_Initialized (object sender, EventArgs e)
            {
            LoadStrings ();

            // All three child controls report through one handler, so a subscriber cannot tell
            // which part changed.
            this.uc_spotA.DataUpdated += new EventHandler (uc_data_DataUpdated);
            this.uc_spotB.DataUpdated += new EventHandler (uc_data_DataUpdated);
            this.uc_data.DataUpdated += new EventHandler (uc_data_DataUpdated);
            }
        #endregion

        #region callback gestion
        /// <summary>
        /// Raises DataUpdated with this panel as the sender. Outside code can call it as well.
        /// </summary>
        public void NotifyDataUpdated ()
            {
            if (DataUpdated != null)
                DataUpdated (this, new EventArgs ());
            }

        private void LoadStrings ()
            {
            }

        #endregion

        #region external functions
        /// <summary>
        /// Passes the same colour choice to each of the three child controls.
        /// </summary>
        public void SetColor (bool workingToolColors)
            {
            this.uc_spotA.SetColor (workingToolColors);
            this.uc_spotB.SetColor (workingToolColors);
            this.uc_data.SetColor (workingToolColors);
            }

        public void SetDataContext (ProcessParams_Polarimetry polarimetryParams)
            {
            this.DataContext = polarimetryParams;
            // With null or another type, the method returns early, so the child controls keep the
            // objects they were given before.
            if (POLARIMETRY_PARAMS == null)
                return;
            this.uc_spotA.SetDataContext (POLARIMETRY_PARAMS.SpotA);
            this.uc_spotB.SetDataContext (POLARIMETRY_PARAMS.SpotB);
            this.uc_data.SetDataContext (POLARIMETRY_PARAMS.PHOTOMETRY);
            }
        #endregion


        private void uc_data_DataUpdated (object sender, EventArgs e)
            {
            if (POLARIMETRY_PARAMS == null)
                return;
            NotifyDataUpdated ();
            }
        }
    }
