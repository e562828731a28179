/*
 * Pairs an order number with a wavelength value; the parameterless constructor sets both to zero.
 */
namespace MilaVio.Observation.Process.Common {
    public class OrderPosition {
        public int Order { get; set; }

        public double Wavelength_ang { get; set; }

        public OrderPosition() {
            Order = 0;
            Wavelength_ang = 0;
        }

        public OrderPosition(int order, double wavelength_ang) {
            Order = order;
            Wavelength_ang = wavelength_ang;
        }
    }
}
