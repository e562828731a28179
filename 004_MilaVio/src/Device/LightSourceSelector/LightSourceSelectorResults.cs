/*
 * Carries the outcome of a light-source selection: the base result fields plus the source that was
 * requested.
 */
using System;

namespace MilaVio.Device.LightSourceSelector
{
    public class LightSourceSelectorResults : DeviceResults, IDeviceResults
    {
        public ELightSource LightSource { get; set; }

        public LightSourceSelectorResults() : base()
        {
            LightSource = ELightSource.Object;
        }

        protected override IDeviceResults CreateInstance()
        {
            return new LightSourceSelectorResults();
        }
        /// <summary>
        /// Adds the light source to the copy made by the base class.
        /// </summary>
        public override IDeviceResults Duplicate()
        {
            LightSourceSelectorResults dr = (LightSourceSelectorResults)base.Duplicate();
            dr.LightSource = LightSource;
            return dr;
        }
    };
}
