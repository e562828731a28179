using MilaVio.Observation.Basket;
using System;

namespace MilaVio.Common.Context
{
    /// <summary>
    /// event to fire when load class statistics
    /// </summary>
    public class SessionContextChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Public field holding the basket passed to the constructor.
        /// </summary>
        public RallazoBasket m_imgClass;

        public SessionContextChangedEventArgs(RallazoBasket p_imgClass)
        {
            m_imgClass = p_imgClass;
        }
    }
}
