/*
 * Event data that carries a RallazoImageProcess together with an integer ID and a legend string,
 * all set once by the constructor.
 */
using System;

namespace MilaVio.Img
{
    public class RallazoImageProcessEventArgs : EventArgs
    { 
        public RallazoImageProcess Image { get; set; }
        public int ID { get; set; }
        public string LEGEND { get; set; }

        public RallazoImageProcessEventArgs(RallazoImageProcess image, int id, string legend)
        {
            this.Image = image;
            this.ID = id;
            this.LEGEND = legend;
        }
    }
}
