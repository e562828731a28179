/*
 * Shows the processing panel that matches the observation's process type as this control's
 * content. SetContext reads the type from the observation, builds the matching panel the first
 * time that type is seen, caches it per type and reuses it afterwards. It then passes the context
 * on and swaps the displayed content. Each panel's data-change notifications are forwarded through
 * OnChildStatusChanged to this control's own UcCommons, while Refresh and the Commons setter reach
 * only the panel currently shown.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;

using MilaVio.Common.Tools;
using MilaVio.Img;
using MilaVio.Observation.Common;

namespace MilaVio.Observation.Process
{
    /// <summary>
    /// Logique d'interaction pour UserControl_Process.xaml
    /// </summary>
    public partial class UserControl_Process : UserControl, IUiObsCommons
    {
        // Attributes
        private UcCommons m_commons = null;
        /// <summary>
        /// Copies only the Viewer into the existing UcCommons and forwards the full instance to the
        /// current panel, so before the first SetContext it reaches no panel.
        /// </summary>
        public UcCommons Commons
        {
            get
            {
                return m_commons;
            }
            set
            {
                m_commons.Viewer = value.Viewer;
                if (m_ucProcess != null)
                {
                    m_ucProcess.Commons = value;
                }
            }
        }
        /// <summary>
        /// Stored on the shared UiContext, so it needs SetContext to have run and is visible to
        /// every control holding that context.
        /// </summary>
        public int ImageIndex
        {
            get { return Commons.UiContext.CurrentBasketImageIndex; }
            set { Commons.UiContext.CurrentBasketImageIndex = value; }
        }

        /// <summary>
        /// One panel per process type, so switching back to a type reuses its panel and its state;
        /// Unknown is never stored.
        /// </summary>
        private Dictionary<ERallazoProcessType, IUiObsCommons> m_dicUiProcess = new Dictionary<ERallazoProcessType, IUiObsCommons>();

        private IUiObsCommons m_ucProcess;
        private UserControl_WorkshopProfil m_ucProfil = new UserControl_WorkshopProfil();

        static MilaVio.Img.RallazoImageAcq s_result = new Img.RallazoImageAcq();

        public UserControl_Process()
        {
            m_commons = new UcCommons(OnObservationAccessibilityChanged);
            InitializeComponent();
        }

        private void OnProcessStatusChanged(object sender, EventArgs e)
        {
            OnChildStatusChanged(this, e);
        }

        private void OnChildStatusChanged(object sender, EventArgs e)
        {
            Commons.NotifyDataChanged(null);
        }

        public void SetContext(UiContext_Observation context, Object process)
        {
            Commons.UiContext = context;

            // retrieve process type
            ERallazoProcessType type = context.Observation.Process.ProcessIdentifier.Type;

            // already created ?
            if (!m_dicUiProcess.ContainsKey(type))
            {
                // Lisa and Alpy600 share one panel class, as do eShel and Whoppshel, yet each type
                // gets its own cached instance. Unknown leaves no panel and caches nothing.
                switch (type)
                {
                    case (ERallazoProcessType.Lisa): m_ucProcess = new UC_ProcessAlpy600(); break;
                    case (ERallazoProcessType.Alpy600): m_ucProcess = new UC_ProcessAlpy600(); break;
                    case (ERallazoProcessType.eShel): m_ucProcess = new UC_ProcessEShel(); break;
                    case (ERallazoProcessType.Whoppshel): m_ucProcess = new UC_ProcessEShel(); break;
                    case (ERallazoProcessType.Image): m_ucProcess = new UC_ProcessImaging(); break;
                    case (ERallazoProcessType.ImageColor): m_ucProcess = new UC_ProcessImagingColor(); break;
                    case (ERallazoProcessType.Polarimetry): m_ucProcess = new UC_ProcessPolarimetry(); break;
                    case (ERallazoProcessType.Uvex): m_ucProcess = new UC_ProcessUvex(); break;
                    case (ERallazoProcessType.Unknown): m_ucProcess = null; break;
                }

                if (m_ucProcess != null)
                {
                    m_ucProcess.Commons = Commons;
                    // The getter is read after the assignment, so the handler attaches to the
                    // UcCommons the panel exposes; for the echelle and colour panels that is their
                    // own instance.
                    m_ucProcess.Commons.DataChanged += new EventHandler(OnChildStatusChanged);
                    m_dicUiProcess.Add(type, m_ucProcess);
                }
            }
            else
            {
                m_ucProcess = m_dicUiProcess[type];
            }

            if (m_ucProcess != null)
            {
                m_ucProcess.SetContext(context, process);
            }

            // Set even when m_ucProcess is null, which clears the displayed panel.
            Content = m_ucProcess;
        }

        public void Refresh()
        {
            if (m_ucProcess != null)
            {
                m_ucProcess.Refresh();
            }
        }

        public void OnObservationAccessibilityChanged(object sender, AccessEventArgs args)
        {
        }

    }
}
