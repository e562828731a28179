/*
 * Holds the state shared by the observation views: the observation, its access object, the order
 * target, the selected basket and a remembered image index for each basket. Image indices are kept
 * in a dictionary keyed by BasketId, which relies on BasketId's value equality, so a duplicated id
 * finds the same entry; -1 means no image. UpdateBasketIndexes brings every index back into its
 * basket's range, and Duplicate copies the context.
 */
using System.Collections.Generic;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Process;
using MilaVio.Observation.Process.Common;

namespace MilaVio.Observation.Common
{
    /// <summary>
    /// UI Context : Observation - Values
    /// </summary>
    public class UiContext_Observation
    {
        public RallazoObservation   Observation { get; set; }    // Observation

        // Access
        public RallazoAccess        Access  { get; set; }

        // Defined Orders
        public OrderTarget      Order   { get; set; }   // define command context

        // Images Context
        public Dictionary<BasketId, int> ImageIndex { get; set; }    public int GetBasketImageIndex(BasketId id) { return id == null || !ImageIndex.ContainsKey(id) ? -1 : ImageIndex[id]; }
        /// <summary>
        /// Adds the entry or overwrites it. id must not be null, because Dictionary rejects null
        /// keys.
        /// </summary>
        public void SetBasketImageIndex(BasketId id, int index) { if (!ImageIndex.ContainsKey(id)) ImageIndex.Add(id, index); else ImageIndex[id] = index; }
        /// <summary>
        /// Reading with no current basket gives -1. Writing with no current basket fails, because
        /// the null id reaches the dictionary.
        /// </summary>
        public int CurrentBasketImageIndex { get { return GetBasketImageIndex(CurrentBasketId); } set { SetBasketImageIndex(CurrentBasketId, value); } }

        public BasketId CurrentBasketId { get; set; }    // Current user control select
        /// <summary>
        /// Reading gives null when no basket is selected or it cannot be found. Setting only
        /// records the header's id and does not store the basket itself.
        /// </summary>
        public RallazoBasket CurrentBasket { get { RallazoBasket basket; return GetCurrentEditedBasket(out basket) ? basket : null; } set { CurrentBasketId = value.Header.Id; } }

        // Constructor
        public UiContext_Observation()
        {
            Access = new RallazoAccess();
            ImageIndex = new Dictionary<BasketId, int>();
            Order = new OrderTarget() { OrderAll = false };
        }

        public UiContext_Observation Duplicate(bool duplicate_observation = false)
        {
            // The new context creates its own Access rather than copying this one. Its ImageIndex
            // keys are the same BasketId instances as here, and Observation is shared unless
            // duplicate_observation is set.
            UiContext_Observation context = new UiContext_Observation();

            // Access is not duplicated
            // duplicate
            context.ImageIndex = new Dictionary<BasketId, int>();
            foreach (BasketId id in ImageIndex.Keys)
            {
                context.ImageIndex.Add(id, ImageIndex[id]);
            }
            context.Order = Order.Duplicate();
            context.Observation = duplicate_observation ? Observation.Duplicate(Observation.Name, true, true, true) : Observation;

            if (CurrentBasketId == null)
            {
                context.CurrentBasketId = null;
            }
            else
            {
                context.CurrentBasketId = CurrentBasketId.Duplicate();
                // The duplicated current id equals the original by value, so this rewrites the
                // entry just copied with the same index.
                context.CurrentBasketImageIndex = CurrentBasketImageIndex;
            }
            return context;
        }

        // Current Basket
        public bool GetCurrentEditedBasket(out RallazoBasket basket)
        {
            if (CurrentBasketId == null)
            {
                // When nothing is selected, an empty basket is returned instead of null, together
                // with false.
                basket = new RallazoBasket();
                return false;
            }

            return Observation.Baskets.GetImageBasket(CurrentBasketId, out basket);
        }


        public string GetCurrentImageFilename(ERallazoProcessStep step)
        {
            RallazoBasket basket;
            // Gives an empty string when no basket is selected. Otherwise the file name is built
            // from the basket id, the step and the remembered image index.
            return GetCurrentEditedBasket(out basket) ? Observation.Process.GetFilename(basket.Header.Id, step, CurrentBasketImageIndex, -1) : "";
        }

        // Update Basket UI index
        public void UpdateBasketIndexes()
        {
            // For all basket, verify the image index range
            foreach (BasketId id in Observation.Baskets.Keys)
            {
                // For example, with 3 images a stored 5 becomes 2, a missing or -1 entry becomes
                // 0, and an empty basket becomes -1. Entries for baskets that are no longer in the
                // observation are left as they are.
                int basket_img_count = Observation.Baskets[id].Count;
                if (basket_img_count > 0)
                {
                    // has image, index status
                    int img_index = GetBasketImageIndex(id);
                    if (img_index == -1)
                    {   // if -1, set to first image
                        SetBasketImageIndex(id, 0);
                    }
                    else if (img_index >= basket_img_count)
                    {   // if too high, set to last image
                        SetBasketImageIndex(id, basket_img_count - 1);
                    }
                }
                else
                {
                    // no imaging, set to default = -1
                    SetBasketImageIndex(id, -1);
                }
            }
        }
    }
}
