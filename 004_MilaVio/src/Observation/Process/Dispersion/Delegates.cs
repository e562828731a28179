/*
 * Declares three event-handler delegate types; each takes a sender object and its own event-args
 * type.
 */
namespace MilaVio.Observation.Process.Dispersion
{
    public delegate void LineValuesEventHandler(object sender, LineValuesEventArgs args);

    public delegate void LineIdEventHandler(object sender, LineIdEventArgs args);

    public delegate void CalibXCoefChangedEventHandler(object sender, CalibXCoefChangedEventArgs args);
}
