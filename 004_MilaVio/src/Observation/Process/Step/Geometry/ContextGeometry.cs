/*
 * Pairs a basket with the geometry parameters for one run. ContextGeometryEshel carries the
 * echelle parameter type and ContextGeometrySubStep carries the general one. Each only holds the
 * two references passed to its constructor, and both can be reassigned through their properties.
 */
using MilaVio.Observation.Basket;
using MilaVio.Observation.Process.Params;

namespace MilaVio.Observation.Process.Step.Geometry
{
    public class ContextGeometryEshel
    {
        public RallazoBasket Basket { get; set; }
        public ProcessStepParams_GeometryEchelle ParamsGeometry { get; set; }

        public ContextGeometryEshel(ProcessStepParams_GeometryEchelle stepParams, RallazoBasket basket)
        {
            this.Basket = basket;
            this.ParamsGeometry = stepParams;
        }
    }

    public class ContextGeometrySubStep
    {
        public RallazoBasket Basket { get; set; }
        public ProcessStepParams_Geometry ParamsGeometry { get; set; }

        public ContextGeometrySubStep(ProcessStepParams_Geometry stepParams, RallazoBasket basket)
        {
            this.Basket = basket;
            this.ParamsGeometry= stepParams;
        }
    }
}
