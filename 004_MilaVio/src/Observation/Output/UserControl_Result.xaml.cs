/*
 * Hosts the result view matching the observation's process type. SetContext creates the view for a
 * type the first time that type is seen, caches it and reuses it afterwards. It then passes the
 * context and results to the view and shows it in content_control. Refresh and viewer changes made
 * through Commons are forwarded to the view currently shown.
 */
using MilaVio.Common.Tools;
using MilaVio.Observation.Common;
using System.Collections.Generic;
using System.Windows.Controls;

namespace MilaVio.Observation.Output
{
    public partial class UserControl_Result : UserControl, IUiObsCommons
    {       
        private UcCommons m_commons;
        public UcCommons Commons
        {
            get => m_commons;
            set
            {
                m_commons.Viewer = value.Viewer;
                // Only the view currently shown receives the new viewer; cached views for other
                // types keep the one they were given.
                if (m_ucResult != null) m_ucResult.Commons = value;
            }
        }
        /// <summary>
        /// Caching by process type means that switching between observations of the same type
        /// reuses one control and whatever state it holds.
        /// </summary>
        private Dictionary<Process.ERallazoProcessType, IUiObsCommons> m_dicUiProcess = new Dictionary<Process.ERallazoProcessType, IUiObsCommons>();
        IUiObsCommons m_ucResult;      
        public UserControl_Result()
        {
            m_commons = new UcCommons(OnObservationAccessibilityChanged);           
            InitializeComponent();
        }       
        public void SetContext(UiContext_Observation context, object results)
        {           
            Commons.UiContext = context;        
            var procType = context.Observation.Process.ProcessIdentifier.Type;
            if (!m_dicUiProcess.ContainsKey(procType))
            {
                switch (procType)
                {                   
                    case Process.ERallazoProcessType.Alpy600:
                    case Process.ERallazoProcessType.Lisa:
                    case Process.ERallazoProcessType.Uvex:
                        m_ucResult = new UC_ResultGeneric();
                        break;                  
                    case Process.ERallazoProcessType.eShel:
                    case Process.ERallazoProcessType.Whoppshel:
                        m_ucResult = new UC_Output_eShel();
                        break;                   
                    case Process.ERallazoProcessType.Image:
                        m_ucResult = new UC_ResultGeneric();
                        break;
                    case Process.ERallazoProcessType.ImageColor:
                        m_ucResult = new UC_ResultGeneric();
                        break;                 
                    case Process.ERallazoProcessType.Polarimetry:
                        m_ucResult = new UC_ResultPolarimetry();
                        break;
                    // Unknown yields no view, nothing is cached, and the content area becomes
                    // empty.
                    case Process.ERallazoProcessType.Unknown:
                        m_ucResult = null;
                        break;
                }
                if (m_ucResult != null)
                {
                    // A new view gets this control's Commons, and with it the viewer, before its
                    // first SetContext, which writes into its own Commons.
                    m_ucResult.Commons = Commons;
                    m_dicUiProcess.Add(procType, m_ucResult);
                }
            }
            else
            {
                m_ucResult = m_dicUiProcess[procType];
            }
            // The results object is passed through unchanged; UC_ResultGeneric ignores its data
            // argument.
            if(m_ucResult != null) m_ucResult.SetContext(context, results);
            content_control.Content = m_ucResult;                   
        }        
        public void Refresh()
        {
            m_ucResult?.Refresh();
        }
        public void OnObservationAccessibilityChanged(object sender, AccessEventArgs args)
        {
            
        }
    }  
}
