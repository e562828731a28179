namespace MilaVio.Acquisition
{
    /// <summary>
    /// The result of an acquisition run, handed to OnRunFinished subscribers.
    /// </summary>
    public interface IAcqResult
    {
    }
}
