using System;

namespace MilaVio.Common.Tools
{
    /// <summary>
    /// Tells the access handlers whether the guarded object may be edited now.
    /// </summary>
    public class AccessEventArgs : EventArgs
    {
        public bool Accessible { get; set; }

        public AccessEventArgs(bool accessible)
        {
            Accessible = accessible;
        }
    }
}

namespace MilaVio.Observation.Common
{
    using MilaVio.Common.Tools;

    /// <summary>
    /// Edit access to one shared object (an observation): one user at a time enters edit mode;
    /// the registered handlers hear when the object becomes busy and when it is free again.
    /// </summary>
    public class RallazoAccess
    {
        private readonly object m_lock = new object();
        private bool m_editing = false;

        public event AccessEventHandler AccessibilityChanged;

        public void Register(AccessEventHandler handler)
        {
            AccessibilityChanged += handler;
        }

        public void Unregister(AccessEventHandler handler)
        {
            AccessibilityChanged -= handler;
        }

        /// <summary>
        /// Takes edit access; false when someone already holds it.
        /// </summary>
        public bool TryEnterEdit()
        {
            lock (m_lock)
            {
                if (m_editing)
                    return false;
                m_editing = true;
            }
            Notify(false);
            return true;
        }

        /// <summary>
        /// Gives edit access back.
        /// </summary>
        public void Exit()
        {
            lock (m_lock)
            {
                if (!m_editing)
                    return;
                m_editing = false;
            }
            Notify(true);
        }

        private void Notify(bool accessible)
        {
            AccessibilityChanged?.Invoke(this, new AccessEventArgs(accessible));
        }
    }
}
