/*
 * Stores the RallazoImageProcess passed to SetSource in a private field that the class's methods
 * can read.
 */
using MilaVio.Config;
using MilaVio.Img;

namespace MilaVio.Observation.Process.Geometry
{
    class GeometryAutomatic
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
