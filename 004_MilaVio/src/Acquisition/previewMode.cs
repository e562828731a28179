/*
 * Two preview flags: LOOPACTIVED is true only when both are set, and Duplicate copies both into a
 * new instance.
 */
namespace MilaVio.Acquisition
{
    public class PreviewMode
    {
        public bool ACTIVATED = false;
        public bool LOOP = false;
        public bool LOOPACTIVED { get { return ACTIVATED && LOOP; } }

        public PreviewMode Duplicate()
        {
            return new PreviewMode()
            {
                ACTIVATED = this.ACTIVATED,
                LOOP = this.LOOP

            };
        }
    }
}
