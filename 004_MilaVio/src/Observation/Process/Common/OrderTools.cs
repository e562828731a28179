/*
 * Converts a wavelength known at one echelle order into the matching wavelength at another order,
 * and holds two fixed tables that map order numbers to center wavelengths, one table for each of
 * two instruments.
 */
using System.Collections.Generic;
using System.Linq;

namespace MilaVio.Observation.Process.Common
{
    /// <summary>
    /// All members are static. The tables are static readonly, so the dictionary references cannot
    /// be reassigned, but callers can still change their entries.
    /// </summary>
    public class OrderTools
    {
        /// <summary>
        /// The product of order and wavelength is treated as constant across orders, so the result
        /// scales inversely with the target order: a higher target order gives a shorter
        /// wavelength.
        /// </summary>
        public static double OrderLambda(double reference_lambda, int reference_order, int target_order)
        {
            // Multiplying first keeps the math in double. Example: 5611.153844 at order 40 moved
            // to order 20 gives 5611.153844 × 40 / 20 = 11222.30769, which is the order-20 entry
            // of the first table. A target_order of 0 divides a double by zero, giving infinity
            // (or NaN for a zero wavelength) instead of throwing.
            return reference_lambda * reference_order / target_order;
        }

        //From eShel note
        public static readonly Dictionary<int, double> TheoricalOrdersCenterLambda_eShel_ang = new Dictionary<int, double>()
        {
            {20,11222.30769}, {21,10687.91208}, {22,10202.0979}, {23,9758.528424}, {24,9351.923073}, {25,8977.84615},
            {26,8632.544375}, {27,8312.82051}, {28,8015.934063}, {29,7739.522543}, {30,7481.538459}, {31,7240.198508},
            {32,7013.942305}, {33,6801.398599}, {34,6601.357463}, {35,6412.74725}, {36,6234.615382}, {37,6066.112264},
            {38,5906.47773}, {39,5755.029584}, {40,5611.153844}, {41,5474.296433}, {42,5343.956042}, {43,5219.677994},
            {44,5101.048949}, {45,4987.692306}, {46,4879.264212}, {47,4775.45008}, {48,4675.961537}, {49,4580.53375},
            {50,4488.923075}, {51,4400.904976}, {52,4316.272188}, {53,4234.83309}, {54,4156.410255}, {55,4080.839159},
            {56,4007.967031}, {57,3937.65182}, {58,3869.761272}, {59,3804.172098}, {60,3740.769229}
        };

        //Created from a Whoppshel example file
        public static readonly Dictionary<int, double> TheoricalOrdersCenterLambda_Whoppshel_ang = new Dictionary<int, double>()
        {
            {40,8495.674593}, {41,8288.463017}, {42,8091.11866}, {43,7902.95311}, {44,7723.340539}, {45,7551.710749},
            {46,7387.543124}, {47,7230.361356}, {48,7079.728827}, {49,6935.244566}, {50,6796.539674}, {51,6663.27419},
            {52,6535.134302}, {53,6411.829881}, {54,6293.092291}, {55,6178.672431}, {56,6068.338995}, {57,5961.876907},
            {58,5859.085926}, {59,5759.779385}, {60,5663.783062}, {61,5570.934159}, {62,5481.080382}, {63,5394.079107},
            {64,5309.79662}, {65,5228.107442}, {66,5148.893693}, {67,5072.044533}, {68,4997.455643}, {69,4925.028749},
            {70,4854.671196}, {71,4786.295545}, {72,4719.819218}, {73,4655.16416}, {74,4592.256537}, {75,4531.026449},
            {76,4471.40768}, {77,4413.337451}, {78,4356.756201}, {79,4301.607389}, {80,4247.837296}, {81,4195.394861},
            {82,4144.231509}, {83,4094.301009}, {84,4045.55933}, {85,3997.964514}, {86,3951.476555}, {87,3906.057284},
            {88,3861.670269}, {89,3818.280716}, {90,3775.855375}, {91,3734.362458}, {92,3693.771562}, {93,3654.053588},
            {94,3615.180678}, {95,3577.126144}
        };
    }
}
