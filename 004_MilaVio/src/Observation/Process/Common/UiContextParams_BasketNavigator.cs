using MilaVio.Observation.Basket;
using System;

namespace MilaVio.Observation.Process.Common
{    
    /// <summary>
    /// To build ♦Source-->Result♦ UI
    /// </summary>
    public class UiContextParams_BasketNavigator
    {
        /// <summary>
        /// IsSourceSpectrum
        /// </summary>
        public Boolean IsSourceSpectrum { get; set; } = false;

        /// <summary>
        /// IsResultSpectrum
        /// </summary>
        public Boolean IsResultSpectrum { get; set; } = false;

        /// <summary>
        /// The basket on which display is requested
        /// </summary>
        public RallazoBasket Basket { get; set; }


        /// <summary>
        /// Step of the result
        /// </summary>
        public ERallazoProcessStep StepResult { get; set; }

        /// <summary>
        /// Step of the source
        /// </summary>
        public ERallazoProcessStep StepSource { get; set; }

        /// <summary>
        /// Indicate if the order (allowing comupting result) exist for the source
        /// </summary>
        public Boolean HasOrder_Source { get; set; }

        /// <summary>
        /// Indicate if the order (allowing comupting result) exist for the result
        /// </summary>
        public Boolean HasOrder_Result { get; set; }

        /// <summary>
        /// Builds the parameters without order information: both HasOrder flags start false.
        /// </summary>
        public UiContextParams_BasketNavigator(RallazoBasket basket, ERallazoProcessStep stepResult, Boolean isResultSpectrum, ERallazoProcessStep stepSource, Boolean isSourceSpectrum)
        {
            this.Basket = basket;

            this.StepResult = stepResult;
            this.StepSource = stepSource;

            this.HasOrder_Source = false;
            this.HasOrder_Result = false;

            this.IsSourceSpectrum = isSourceSpectrum;
            this.IsResultSpectrum = isResultSpectrum;
        }

        /// <summary>
        /// Same as the other constructor, but the caller states whether an order exists for the
        /// source and for the result.
        /// </summary>
        public UiContextParams_BasketNavigator(RallazoBasket basket, ERallazoProcessStep stepResult, Boolean hasOrderResult, Boolean isResultSpectrum, ERallazoProcessStep stepSource, Boolean hasOrderSource, Boolean isSourceSpectrum)
        {
            this.Basket = basket;

            this.StepResult = stepResult;
            this.StepSource = stepSource;

            this.HasOrder_Source = hasOrderSource;
            this.HasOrder_Result = hasOrderResult;

            this.IsSourceSpectrum = isSourceSpectrum;
            this.IsResultSpectrum = isResultSpectrum;
        }
    }
}
