/*
 * Keeps the image given to SetSource in a private field for the automatic geometry computation,
 * and each call replaces the previous image.
 */
using MilaVio.Img;

namespace MilaVio.Observation.Process.Step.Geometry
{
    internal class GeometryAutomatic
    {
        private RallazoImageProcess m_img;

        public GeometryAutomatic()
        {
        }

        public void SetSource(RallazoImageProcess img)
        {
            m_img = img;
        }

        public void Compute1()
        {
        }
    }
}
