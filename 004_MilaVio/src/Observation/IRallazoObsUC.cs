using MilaVio.Common.Tools;

namespace MilaVio.Observation
{
    /// <summary>
    /// Describes an UI for a specific type of observation
    /// </summary>
    public interface IRallazoObsUC
    {
        /// <summary>
        /// Sets the UI frame in which the UC is to be drawn
        /// </summary>
        void SetUIFrame(UserControl_FreeDesk p_control);

        /// <summary>
        /// Sets the object source for the UI
        /// </summary>
        void SetSource(RallazoObservation p_src);
    }
}
