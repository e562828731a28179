/*
 * Pairs a basket id with an image index, where -1 stands for all images and the Unknown image
 * class stands for all baskets. BasketImageEventArgs carries such a pair through events.
 */
using System;
using MilaVio.Observation.Process;
using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Basket
{
    public class BasketImageId
    {
        public BasketId Basket_Id { get; set; }
        public int Image { get; set; }

        /// <summary>
        /// Any assignment, true or false, sets Image to -1, the all-images marker.
        /// </summary>
        public bool Image_All { get { return (Image == -1); } set { Image = -1; } }
        /// <summary>
        /// Reads and changes the class held by Basket_Id, so setting it also changes any other
        /// holder of the same BasketId instance. Basket_Id must not be null.
        /// </summary>
        public bool Basket_All { get { return (Basket_Id.RallazoType.Value == EnumRallazoImageClass.Unknown); } set { Basket_Id.RallazoType.Value = EnumRallazoImageClass.Unknown; } }

        public override string ToString()
        {
            string str = string.Format("{0}:{1}", RallazoStrings.BasketImageId_Basket, Basket_Id);
            // The image part is added only for a single image; index 2 gives ", image:2" after the
            // basket text.
            if (!Image_All)
            {
                str += string.Format(", image:{0}", Image);
            }
            return str;
        }

        public static BasketImageId GetId(EnumRallazoImageClass imgClass, int basketNum, int imgNum)
        {
            return new BasketImageId(new BasketId(new ERallazoImageClass(imgClass), basketNum), imgNum);
        }

        public static BasketImageId GetId(BasketId basketId, int imgNum = -1)
        {
            return new BasketImageId(basketId, imgNum);
        }

        public BasketImageId() : this(new BasketId(), -1) { }
        public BasketImageId(BasketId id) : this(id, -1) { }
        public BasketImageId(BasketId id, int imgNum)
        {
            Basket_Id = id;
            Image = imgNum;
        }

        public BasketImageId Duplicate()
        {
            // Copies the basket id too, so the two pairs can be changed independently.
            return new BasketImageId(Basket_Id.Duplicate(), Image);
        }
    }

    public class BasketImageEventArgs : EventArgs
    {
        public BasketImageId ID { get; set; }

        public BasketImageEventArgs() : this(new BasketImageId()) { }
        public BasketImageEventArgs(BasketImageId id)
        {
            ID = id;
        }

        public BasketImageEventArgs(BasketId basketId)
        {
            ID = new BasketImageId(basketId);
        }

        public BasketImageEventArgs(BasketId basketId, int imgId)
        {
            ID = new BasketImageId(basketId, imgId);
        }
    }
}
