namespace Ralritras.MotionControl.Tools.Common
{
    /// <summary>
    /// Which status lines and progress bars the background processing display shows.
    /// </summary>
    public enum BackgroundProcessStates
    {
        NoStatus,
        SingleStatus,
        DoubleStatus,
        SingleProgress,
        DoubleProgress
    }

    /// <summary>
    /// The display BackgroundProcessing reports to: a title, a status line and an overall
    /// percentage.
    /// </summary>
    public interface IBackgroundProcessingUI
    {
        string Title { set; }
        string Data { set; }
        int ProgressUpdate { set; }
    }

    /// <summary>
    /// A display with a step bar (ProgressUpdate1) and a stage bar (ProgressUpdate2).
    /// </summary>
    public interface IBackgroundProcessingUIEx : IBackgroundProcessingUI
    {
        BackgroundProcessStates ProgressDisplay { set; }
        int ProgressUpdate1 { set; }
        int ProgressUpdate2 { set; }
    }
}
