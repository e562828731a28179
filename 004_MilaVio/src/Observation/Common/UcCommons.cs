/*
 * Holds shared data for the observation view controls: a UI context, a viewer and a DataChanged
 * event. Replacing the context moves the access handler from the old context's Access to the new
 * one, so the handler always follows the current context. The GetProcess_ helpers test the
 * observation's process against one concrete type and return it when it matches.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MilaVio.Common.Tools;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Process;
using MilaVio.Observation.Process.Common;
using MilaVio.Common.Log;

namespace MilaVio.Observation.Common
{
    /// <summary>
    /// ObservationView User Controls common datas
    /// </summary>
    public class UcCommons
    {
        public UiContext_Observation           UiContext    { get { return m_UiContext; }
            set
            {
                // Unregistering first stops the old context's Access from calling the handler
                // after the swap. When a handler is set, the new value and its Access must not be
                // null.
                if (m_ehAccess != null)
                {
                    m_UiContext.Access.Unregister(m_ehAccess); 
                }
                m_UiContext = value;
                if (m_ehAccess != null)
                {
                    m_UiContext.Access.Register(m_ehAccess);
                }
            }}
        public UserControl_FreeDesk Viewer       { get; set; }

        /// <summary>
        /// Starts with a fresh context so members work before any assignment. The constructor's
        /// handler is registered only when UiContext is next assigned, not on this initial context.
        /// </summary>
        private UiContext_Observation m_UiContext = new UiContext_Observation();
        private AccessEventHandler m_ehAccess = null;
        public event EventHandler DataChanged;

        public UcCommons(AccessEventHandler accessEventHandler)
        {
            m_ehAccess = accessEventHandler;
        }

        /// <summary>
        /// args may be null and is passed on unchanged.
        /// </summary>
        public void NotifyDataChanged(EventArgs args = null)
        {
            if (DataChanged != null)
            {
                DataChanged(this, args);
            }
        }

        public bool GetProcess_eShel(out ObsProcess_eShel process)
        {
            // Gives null and false when there is no observation or its process is of another type.
            process = m_UiContext.Observation?.Process as ObsProcess_eShel;
            return process != null;
        }

        public bool GetProcess_WhoppShell(out ObsProcess_WhoppShel process)
        {
            process = m_UiContext.Observation?.Process as ObsProcess_WhoppShel;
            return process != null;
        }

        public bool GetProcess_Alpy(out ObsProcess_Alpy600 process)
        {
            process = m_UiContext.Observation?.Process as ObsProcess_Alpy600;
            return process != null;
        }

        public bool GetProcess_Lisa(out ObsProcess_LISA process)
        {
            process = m_UiContext.Observation?.Process as ObsProcess_LISA;
            return process != null;
        }
        public bool GetProcess_Imaging(out ObsProcess_Imaging process)
        {
            process = m_UiContext.Observation?.Process as ObsProcess_Imaging;
            return process != null;
        }
        public bool GetProcess_ImagingColor(out ObsProcess_ImagingColor process)
        {
            process = m_UiContext.Observation?.Process as ObsProcess_ImagingColor;
            return process != null;
        }
    }
}
