/*
 * Handler signature for line identification events carrying LineIdEventArgs.
 */
namespace MilaVio.Observation.Process.Step.CalibX.Manual
{
  public delegate void LineIdEventHandler(object sender, LineIdEventArgs args);
}
