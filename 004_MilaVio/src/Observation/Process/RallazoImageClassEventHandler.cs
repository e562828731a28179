/*
 * Handler signature for image class events carrying RallazoImageClassEventArgs.
 */
namespace MilaVio.Observation.Process
{
    public delegate void RallazoImageClassEventHandler(object sender, RallazoImageClassEventArgs args);
}
