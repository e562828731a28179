using MilaVio.Observation.Basket;

namespace MilaVio.Observation.Process.Common
{
    /// <summary>
    /// Hold the parameters that needs to be send to MilaVio.Observation.Process.Core.Controller.ProcessExecutor
    /// </summary>
    public class ProcessExecContext
    {
        /// <summary>
        /// Stays ERallazoProcessStep.unknown unless a factory or caller sets it.
        /// </summary>
        public ERallazoProcessStep Step { get; set; }

        public OrderTarget Order { get; set; }

        public BasketImageId BasketImgId { get; set; }

        public bool DeleteProcessObsoletesFiles { get; set; }

        /// <summary>
        /// Order and BasketImgId are duplicated so the copy can be edited without changing this
        /// context; Step is copied as is. Throws if either of them was set to null.
        /// </summary>
        public ProcessExecContext Duplicate() => new ProcessExecContext()
        {
            Step = Step,
            Order = Order.Duplicate(),
            BasketImgId = BasketImgId.Duplicate(),
            DeleteProcessObsoletesFiles = DeleteProcessObsoletesFiles
        };

        /// <summary>
        /// Defaults describe a full run with no particular step, an empty basket image id and
        /// obsolete files deleted.
        /// </summary>
        public ProcessExecContext()
        {
            this.Order = new OrderTarget();
            this.Step = ERallazoProcessStep.unknown;
            this.BasketImgId = new BasketImageId();
            this.DeleteProcessObsoletesFiles = true;
        }

        public static ProcessExecContext GetContextFullRun()
            => new ProcessExecContext();

        public static ProcessExecContext GetContext(ERallazoProcessStep step)
            => new ProcessExecContext() { Step = step };

        /// <summary>
        /// The basket type is converted from EnumRallazoImageClass to ERallazoImageClass through its
        /// numeric value, so both enums must keep matching values.
        /// </summary>
        public static ProcessExecContext GetContext(ERallazoProcessStep step, EnumRallazoImageClass basketType, int image)
            => new ProcessExecContext()
            {
                Step = step,
                BasketImgId = new BasketImageId(new BasketId((ERallazoImageClass)basketType), image)
            };

        public static ProcessExecContext GetContext(ERallazoProcessStep step, BasketImageId basketImgId)
            => new ProcessExecContext()
            {
                Step = step,
                BasketImgId = basketImgId
            };

        /// <summary>
        /// Stores the given basketImgId and order without duplicating them, so later changes made
        /// by the caller show up in this context.
        /// </summary>
        public static ProcessExecContext GetContext(ERallazoProcessStep step, BasketImageId basketImgId, OrderTarget order)
            => new ProcessExecContext()
            {
                Step = step,
                BasketImgId = basketImgId,
                Order = order
            };
    }
}
