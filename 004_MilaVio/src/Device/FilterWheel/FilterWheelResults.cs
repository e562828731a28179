namespace MilaVio.Device.FilterWheel
{
    /// <summary>
    /// Equipment FilterWheel rotation results
    /// </summary>
    public class FilterWheelResults : DeviceResults, IDeviceResults
    {
        /// <summary>
        /// filter slot
        /// </summary>
        public int FILTER { get; set; }      

        /// <summary>
        /// Initialize default values
        /// </summary>
        public FilterWheelResults()
        {
            // -1 marks a result that has no slot yet.
            FILTER = -1;
        }
    }
}
