using System;
using USIS.Message;
using USIS.Property;

namespace UsisControl
{
    /// <summary>
    /// Common contract of the property controls, letting a host treat switch, text and value
    /// controls alike.
    /// </summary>
    public interface IUC_USISP
    {
        event EventHandler<USIS_OrderMessage>  OrderRequest;
        event EventHandler<USIS_Property> TargetParameterChanged;

        /// <summary>
        /// This public member provides a way to access the Data member
        /// </summary>
        USIS_Property Property { get; }

        /// <summary>
        /// Binds the control to a property; a property of the wrong concrete type leaves the
        /// control without a source.
        /// </summary>
        void SetSource(USIS_Property data);

        /// <summary>
        /// Update the target parameters of this UC
        /// </summary>
        /// <param name="target_data"></param>
        void UpdateTargetParameters(USIS_Property target_data);
    }
}
